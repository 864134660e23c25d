/*
 * Sends roulette bets, winnings claims and winning-balance requests to the game server over HTTP,
 * and reports each outcome back to FunRollerManager. Raw bet JSON from the table is parsed into
 * table-format entries and rebuilt by hand into a {"gameType":"RO","bets":[...]} body. That body
 * is POSTed to a list of candidate URLs, and the next URL is tried only after a 404. A claim posts
 * an empty form, applies any balance found in the reply, then refetches the winning balance and
 * the profile. Each request reads the login token and base URL from GS.instance and sends the
 * token in three headers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EasyUI.Toast;
using ElroDex.Core;
using UnityEngine;
using UnityEngine.Networking;

namespace ElroDex.FunRoller
{
    /// <summary>
    /// The class is a MonoBehaviour so that its async request methods can check
    /// destroyCancellationToken after each await. It keeps no fields of its own, so each public
    /// call starts an independent request, and results travel only through FunRollerManager
    /// callbacks.
    /// </summary>
    public class FunRollerApiManager : MonoBehaviour
    {
        // -----------------------------------------------------------------------
        // Inner classes
        // -----------------------------------------------------------------------

        [Serializable]
        private class BetEntry
        {
            /// <summary>
            /// ConvertLabel and ConvertFormatA set type to a lowercase name such as straight, dozen
            /// or column, and fill only the fields that name needs. The other fields keep their
            /// defaults of 0 or null.
            /// </summary>
            public string type;
            public int number;
            /// <summary>
            /// Holds the covered numbers as strings, and is filled only for split, street, corner
            /// and line bets.
            /// </summary>
            public List<string> numbers;
            /// <summary>
            /// dozen and column use 1 to 3, and 0 means the bet type does not use them.
            /// </summary>
            public int dozen;
            public int column;
            public float amount;
        }

        [Serializable]
        private class BetPayload
        {
            public string gameId;
            public List<BetEntry> bets;
        }

        /// <summary>
        /// Matches the data object of both the winning-balance reply and the claim reply.
        /// JsonUtility fills only the fields whose names match JSON keys, and any missing key stays
        /// 0.
        /// </summary>
        [Serializable]
        private class RoWinningBalanceData
        {
            public int coins;
            public int pendingWinningCoins;
            public int totalBalance;
        }

        [Serializable]
        private class RoWinningBalanceResponse
        {
            /// <summary>
            /// Callers never read success; they decide on whether data is non-null.
            /// </summary>
            public bool success;
            public string message;
            public RoWinningBalanceData data;
        }

        /// <summary>
        /// Reads only the message field, so ExtractMessage can take the server text from success
        /// and error bodies alike.
        /// </summary>
        [Serializable]
        private class RoApiMessageResponse
        {
            public bool success;
            public string message;
        }

        // Format A: numbers array + chipValue
        [Serializable]
        private class RawBet_A
        {
            /// <summary>
            /// ConvertTableFormat builds an instance of this in memory before passing it on to
            /// ConvertFormatA.
            /// </summary>
            public string betType;
            public List<string> numbers;
            public float chipValue;
            public int dozen;
            public int column;
        }
        [Serializable]
        private class RawBetPayload_A { public List<RawBet_A> bets; }

        // Format B: label + amount
        [Serializable]
        private class RawBet_B
        {
            /// <summary>
            /// The label is free text in the forms ConvertLabel matches, such as "1st 12" or "red".
            /// </summary>
            public string label;
            public float amount;
        }
        [Serializable]
        private class RawBetPayload_B { public List<RawBet_B> bets; }

        // Format C: type/value + amount
        [Serializable]
        private class RawBet_C
        {
            public string type;
            public string value;
            public float amount;
        }
        [Serializable]
        private class RawBetPayload_C { public List<RawBet_C> bets; }

        /// <summary>
        /// This is the only raw shape that BuildSwaggerBetPayload parses. When betValues is
        /// non-empty it takes priority over betValue, both in BuildBetValueJson and in
        /// GetNumbersFromTableBet.
        /// </summary>
        [Serializable]
        private class RawBet_Table
        {
            /// <summary>
            /// The value is trimmed and upper-cased before use, so " split" and "SPLIT" count as
            /// the same type.
            /// </summary>
            public string betType;
            public string betValue;
            public List<string> betValues;
            public float amount;
        }
        [Serializable]
        private class RawBetPayload_Table { public List<RawBet_Table> bets; }

        // -----------------------------------------------------------------------
        // Public API
        // -----------------------------------------------------------------------

        /// <summary>
        /// Submits the bet JSON.
        /// isAutoSubmit = true  → no submitting state is shown.
        /// isAutoSubmit = false → shows the submitting state.
        /// </summary>
        public void SubmitBetJson(string betJson, bool isAutoSubmit = false)
        {
            // Whitespace-only input counts as empty here. The failure is reported before any
            // network work, and no submitting state has been raised at this point.
            if (string.IsNullOrWhiteSpace(betJson))
            {
                Debug.LogError("[FunRollerApiManager] SubmitBetJson called with empty payload.");
                // If no FunRollerManager instance exists, the null-conditional call skips it and
                // the failure is only logged.
                FunRollerManager.instance?.OnBetSubmitFailed("Empty bet payload.", isAutoSubmit);
                return;
            }

            // Starts the async submit without awaiting it, so this returns before the server
            // answers. The outcome arrives later through OnBetSubmitSucceeded or
            // OnBetSubmitFailed.
            SubmitBetAPI(betJson, isAutoSubmit);
        }

        public void RefreshProfile()
        {
            // The profile fetch is delegated, and nothing happens when there is no manager
            // instance.
            if (FunRollerManager.instance != null)
                FunRollerManager.instance.GetProfileFromServer();
        }

        public void CallClaimWinnings()
        {
            // Missing login data yields an empty token. ClaimWinningsAPI rejects an empty token
            // with a toast, but only after its internet check passes.
            string authToken = GS.instance.LoginData != null ? GS.instance.LoginData.token : string.Empty;
            // The discard drops the returned Awaitable, so the claim runs in the background and
            // this method returns at once.
            _ = ClaimWinningsAPI(authToken);
        }

        public void CallWinningBalanceAPI()
        {
            // An empty token here makes GetWinningBalanceAPI log an error and hide the loading
            // indicator instead of sending a request.
            string authToken = GS.instance.LoginData != null ? GS.instance.LoginData.token : string.Empty;
            _ = GetWinningBalanceAPI(authToken);
        }

        // -----------------------------------------------------------------------
        // Bet submission
        // -----------------------------------------------------------------------

        private async Awaitable SubmitBetAPI(string rawBetJson, bool isAutoSubmit)
        {
            // The guards run in this order: payload normalisation, connectivity, then token. Each
            // one calls OnBetSubmitFailed with the autoSubmit flag and returns before
            // SetSubmittingBet. The submitting state is therefore raised only once a request is
            // about to be sent.
            Debug.Log(
                $"[FunRollerApiManager] SubmitBet start | autoSubmit={isAutoSubmit}");
            Debug.Log($"[FunRollerApiManager] RAW JSON received: {rawBetJson}");

            // Returns null when the JSON cannot be parsed as table-format bets, or when no bet has
            // both a type and a value.
            string betJson = BuildSwaggerBetPayload(rawBetJson);

            if (string.IsNullOrWhiteSpace(betJson))
            {
                Debug.LogWarning(
                    $"[FunRollerApiManager] SubmitBet blocked: normalized payload is empty. autoSubmit={isAutoSubmit}");
                FunRollerManager.instance?.OnBetSubmitFailed("Invalid bet payload.", isAutoSubmit);
                return;
            }

            Debug.Log(
                $"[FunRollerApiManager] Normalized submit payload | autoSubmit={isAutoSubmit} => {betJson}");

            if (!GS.instance.IsInternetAvailable())
            {
                Debug.LogWarning(
                    $"[FunRollerApiManager] SubmitBet blocked: no internet. autoSubmit={isAutoSubmit}");
                Instantiate(GS.instance.InternetAlertPopup, FunRollerManager.instance.transform);
                FunRollerManager.instance?.OnBetSubmitFailed("No internet connection.", isAutoSubmit);
                return;
            }

            // The token is read here, after the internet check, rather than passed in by the
            // caller.
            string authToken = GS.instance.LoginData != null ? GS.instance.LoginData.token : string.Empty;
            if (string.IsNullOrWhiteSpace(authToken))
            {
                Debug.LogError(
                    $"[FunRollerApiManager] Missing auth token before bet submit. autoSubmit={isAutoSubmit}");
                FunRollerManager.instance?.OnBetSubmitFailed("Session token missing. Please login again.", isAutoSubmit);
                return;
            }

            // Auto submissions skip the submitting state. This class never calls
            // SetSubmittingBet(false) itself, so only the succeeded or failed callback is left to
            // clear it.
            if (!isAutoSubmit)
                FunRollerManager.instance?.SetSubmittingBet(true);

            // The body is encoded once and reused for every URL. Each request is disposed by its
            // using declaration at the end of its iteration, so a fresh upload handler is built
            // for each attempt.
            byte[] bodyRaw = Encoding.UTF8.GetBytes(betJson);
            // Order matters here: /api/ro/bets is always tried first, and a later URL is reached
            // only through 404 replies.
            List<string> endpointCandidates = BuildBetSubmitUrls();
            bool submitSucceeded = false;
            // These keep the error and body of the most recent failed attempt, which become the
            // failure reason after the loop.
            string lastError = "Unknown error";
            string lastResponseBody = string.Empty;

            foreach (string url in endpointCandidates)
            {
                using UnityWebRequest request = new UnityWebRequest(url, "POST");
                request.uploadHandler   = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();
                // Content-Type must be application/json, because the body is the raw JSON bytes
                // with no form encoding.
                request.SetRequestHeader("Content-Type",      "application/json");
                request.SetRequestHeader("Authorization",     $"Bearer {authToken}");
                request.SetRequestHeader("x-access-token",    authToken);
                request.SetRequestHeader("token",             authToken);

                Debug.Log(
                    $"[FunRollerApiManager] Trying bet endpoint | autoSubmit={isAutoSubmit} " +
                    $"url={url}");

                await request.SendWebRequest();
                // If the component was destroyed during the await, the method stops without
                // reporting anything. The using declaration still disposes the request.
                if (destroyCancellationToken.IsCancellationRequested) return;

                // A missing handler or body becomes an empty string, so the later blank-body
                // checks treat it as no response.
                string responseText = request.downloadHandler?.text ?? "";
                Debug.Log(
                    $"[FunRollerApiManager] Bet endpoint response | autoSubmit={isAutoSubmit} " +
                    $"url={url} code={request.responseCode} result={request.result} " +
                    $"error={request.error} body={responseText}");

                // Success means the transfer finished without a connection or HTTP error. The
                // body's own success field is not read, so an error message inside a 200 reply
                // still counts as accepted.
                if (request.result == UnityWebRequest.Result.Success)
                {
                    Debug.Log($"[FunRollerApiManager] Bet accepted | autoSubmit={isAutoSubmit}: {responseText}");
                    FunRollerManager.instance?.OnBetSubmitSucceeded(responseText, isAutoSubmit);
                    submitSucceeded = true;
                    break;
                }

                // The failure details are recorded before deciding whether to retry, so a run of
                // 404s ends up reporting the last URL's reply.
                lastError = request.error;
                lastResponseBody = responseText;

                // Keep trying alternative routes when current endpoint is wrong.
                if (request.responseCode == 404)
                {
                    // Only a 404 moves on to the next URL. For example, a 401 from /api/ro/bets is
                    // reported at once and the other candidates are never tried.
                    Debug.LogWarning(
                        $"[FunRollerApiManager] Bet endpoint returned 404, trying next candidate. autoSubmit={isAutoSubmit}");
                    continue;
                }

                // Any failure that is not a 404, including a connection error, ends the loop.
                break;
            }

            if (!submitSucceeded)
            {
                // Locked-round detection applies only to auto submits. A manual submit that gets
                // the same server message is logged as an ordinary error.
                bool isLockedRound = isAutoSubmit && IsLockedRoundResponse(lastResponseBody);
                if (isAutoSubmit)
                {
                    string autoSubmitMessage = $"[FunRollerApiManager] Autosubmit skipped by server: {ExtractMessage(lastResponseBody, lastError)}";

                    // A locked round during auto submit is logged at info level with the server's
                    // message. Other auto-submit failures log a warning and also log the raw body.
                    if (isLockedRound)
                        Debug.Log(autoSubmitMessage);
                    else
                        Debug.LogWarning($"[FunRollerApiManager] Autosubmit bet failed: {lastError}");

                    if (!isLockedRound)
                        Debug.LogWarning($"[FunRollerApiManager] Autosubmit server response: {lastResponseBody}");
                }
                else
                {
                    Debug.LogError(
                        $"[FunRollerApiManager] Bet submit failed | autoSubmit={isAutoSubmit}: {lastError}");
                    Debug.LogError(
                        $"[FunRollerApiManager] Server response | autoSubmit={isAutoSubmit}: {lastResponseBody}");
                }

                // The reason passed on is the whole response body when there is one, otherwise the
                // transport error. For example, a 400 reply with {"message":"Insufficient
                // balance"} passes the full JSON string, not just the message.
                FunRollerManager.instance?.OnBetSubmitFailed(
                    string.IsNullOrWhiteSpace(lastResponseBody) ? lastError : lastResponseBody,
                    isAutoSubmit
                );
                return;
            }
        }

        // -----------------------------------------------------------------------
        // Claim winnings
        // -----------------------------------------------------------------------

        private async Awaitable ClaimWinningsAPI(string token)
        {
            // Connectivity is checked before the token, and both early returns happen before the
            // loading indicator is shown.
            if (!GS.instance.IsInternetAvailable())
            {
                Instantiate(GS.instance.InternetAlertPopup, FunRollerManager.instance.transform);
                return;
            }

            if (string.IsNullOrWhiteSpace(token))
            {
                Debug.LogError("[FunRollerApiManager] Missing auth token before claim winnings.");
                Toast.Show("Session token missing. Please login again.", 2f);
                return;
            }

            // The success path never hides this indicator directly; it is left to the follow-up
            // winning-balance request, which calls HideLoading.
            FunRollerManager.instance?.ShowLoading();

            // TrimEnd stops a base URL that ends in "/" from producing a double slash before
            // "api".
            string url = (GS.instance.URL ?? string.Empty).TrimEnd('/') + "/api/ro/users/claim-winnings";
            using UnityWebRequest request = UnityWebRequest.PostWwwForm(url, string.Empty);
            // PostWwwForm with an empty string sends a form-encoded POST with an empty body. Only
            // the headers carry data here.
            request.SetRequestHeader("accept",            "*/*");
            request.SetRequestHeader("Authorization",     $"Bearer {token}");
            request.SetRequestHeader("x-access-token",    token);
            request.SetRequestHeader("token",             token);
            Debug.Log($"[FunRollerApiManager] Claim winnings endpoint: {url}");

            await request.SendWebRequest();
            if (destroyCancellationToken.IsCancellationRequested) return;

            string responseText = request.downloadHandler?.text ?? string.Empty;

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log($"[FunRollerApiManager] Claim winnings success: {responseText}");
                // Shows the server's message when the reply has one, otherwise the default text.
                Toast.Show(ExtractMessage(responseText, "Winnings claimed successfully."), 1.5f);
                // The order is: clear the claim flag, apply any balance in the claim reply right
                // away, then refetch the winning balance and the profile.
                FunRollerManager.instance?.SetClaimInProgress(false);
                ApplyClaimWinningsResponse(responseText);
                CallWinningBalanceAPI();
                RefreshProfile();
            }
            else
            {
                Debug.LogError($"[FunRollerApiManager] Claim winnings failed: {request.error}");
                Debug.LogError($"[FunRollerApiManager] Server response: {responseText}");
                // When CheckSessionExpired returns true, only the loading indicator is hidden, and
                // the failure toast and balance refetch are skipped.
                if (GS.instance.CheckSessionExpired(request))
                {
                    FunRollerManager.instance?.HideLoading();
                    return;
                }

                // On failure the balance is still refetched and loading is hidden here. The
                // refetch also hides loading when it finishes, so HideLoading can run twice.
                Toast.Show(ExtractMessage(responseText, "Failed to claim winnings."), 2f);
                FunRollerManager.instance?.SetClaimInProgress(false);
                CallWinningBalanceAPI();
                FunRollerManager.instance?.HideLoading();
            }
        }

        // -----------------------------------------------------------------------
        // Winning balance
        // -----------------------------------------------------------------------

        private async Awaitable GetWinningBalanceAPI(string token)
        {
            if (!GS.instance.IsInternetAvailable())
            {
                Instantiate(GS.instance.InternetAlertPopup, FunRollerManager.instance.transform);
                return;
            }

            if (string.IsNullOrWhiteSpace(token))
            {
                Debug.LogError("[FunRollerApiManager] Missing auth token before winning balance.");
                // Hiding loading here stops a loading indicator left by a claim from staying on
                // screen when no request can be made.
                FunRollerManager.instance?.HideLoading();
                return;
            }

            string url = (GS.instance.URL ?? string.Empty).TrimEnd('/') +
                         "/api/ro/users/winning-balance";

            using UnityWebRequest request = UnityWebRequest.Get(url);
            request.SetRequestHeader("accept",         "*/*");
            request.SetRequestHeader("Authorization",  $"Bearer {token}");
            request.SetRequestHeader("x-access-token", token);
            request.SetRequestHeader("token",          token);
            Debug.Log($"[FunRollerApiManager] Winning balance endpoint: {url}");

            await request.SendWebRequest();
            if (destroyCancellationToken.IsCancellationRequested) return;

            string responseText = request.downloadHandler?.text ?? string.Empty;

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log($"[FunRollerApiManager] Winning balance success: {responseText}");

                // A parse exception leaves response null. Malformed JSON and a reply without data
                // both end up in the warning branch.
                RoWinningBalanceResponse response = null;
                try { response = JsonUtility.FromJson<RoWinningBalanceResponse>(responseText); }
                catch { /* keep null and fallback below */ }

                if (response?.data != null)
                {
                    Debug.Log(
                        $"[FunRollerApiManager] Winning balance parsed | " +
                        $"coins={response.data.coins} " +
                        $"pendingWinningCoins={response.data.pendingWinningCoins} " +
                        $"totalBalance={response.data.totalBalance}");
                    // Passes the three values in the order coins, pendingWinningCoins,
                    // totalBalance.
                    FunRollerManager.instance?.HandleWinningBalance(
                        response.data.coins,
                        response.data.pendingWinningCoins,
                        response.data.totalBalance);
                }
                else
                {
                    Debug.LogWarning("[FunRollerApiManager] Winning balance response parsed with empty data.");
                }

                // Loading is hidden after every successful HTTP reply, whether or not the data
                // parsed.
                FunRollerManager.instance?.HideLoading();
            }
            else
            {
                Debug.LogError($"[FunRollerApiManager] Winning balance failed: {request.error}");
                Debug.LogError($"[FunRollerApiManager] Server response: {responseText}");
                if (GS.instance.CheckSessionExpired(request))
                {
                    FunRollerManager.instance?.HideLoading();
                    return;
                }
                Toast.Show(ExtractMessage(responseText, "Failed to fetch winning balance."), 2f);
                FunRollerManager.instance?.HideLoading();
            }
        }

        // -----------------------------------------------------------------------
        // Response helpers
        // -----------------------------------------------------------------------

        private static void ApplyClaimWinningsResponse(string responseText)
        {
            // Applies the balance only when the claim reply carries a data object shaped like the
            // balance reply. A blank or data-less body does nothing, and only a parse exception
            // logs the warning.
            if (string.IsNullOrWhiteSpace(responseText)) return;
            try
            {
                RoWinningBalanceResponse response = JsonUtility.FromJson<RoWinningBalanceResponse>(responseText);
                if (response?.data != null)
                    FunRollerManager.instance?.HandleWinningBalance(
                        response.data.coins,
                        response.data.pendingWinningCoins,
                        response.data.totalBalance);
            }
            catch { Debug.LogWarning("[FunRollerApiManager] Claim winnings response did not include balance data."); }
        }

        /// <summary>
        /// Returns the message field when the body is JSON with a non-blank message, otherwise the
        /// fallback. For example, {"message":"Round closed"} gives "Round closed", while a
        /// plain-text body makes JsonUtility throw and the fallback is returned.
        /// </summary>
        private static string ExtractMessage(string responseText, string fallback)
        {
            if (string.IsNullOrWhiteSpace(responseText)) return fallback;
            try
            {
                RoApiMessageResponse r = JsonUtility.FromJson<RoApiMessageResponse>(responseText);
                if (!string.IsNullOrWhiteSpace(r?.message)) return r.message;
            }
            catch { /* keep fallback below */ }
            return fallback;
        }

        private static bool IsLockedRoundResponse(string responseText)
        {
            // The empty fallback means a body with no message yields "", which contains neither
            // phrase and returns false.
            string message = ExtractMessage(responseText, string.Empty);
            // Matching is a case-insensitive substring search, so "Betting is LOCKED for this
            // round" counts as a locked round.
            return message.IndexOf("betting is locked", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   message.IndexOf("wait for the next round", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // -----------------------------------------------------------------------
        // Payload normalisation — wraps raw bets in the {gameType,bets} envelope
        // -----------------------------------------------------------------------

        private string BuildSwaggerBetPayload(string rawBetJson)
        {
            // Expects {"bets":[{"betType","betValue" or "betValues","amount"}]}. JSON that parses
            // but has no bets array, or an empty one, is treated the same as unparseable input.
            RawBetPayload_Table tablePayload = null;
            try { tablePayload = JsonUtility.FromJson<RawBetPayload_Table>(rawBetJson); }
            catch { /* fall through to failure branch below */ }

            if (tablePayload?.bets == null || tablePayload.bets.Count == 0)
            {
                Debug.LogError("[FunRollerApiManager] Could not parse table-format bets.");
                return null;
            }

            StringBuilder payloadBuilder = new StringBuilder();
            // The envelope is fixed to gameType "RO", and every bet is written as betType,
            // betValue and amount, in that order.
            payloadBuilder.Append("{\"gameType\":\"RO\",\"bets\":[");

            int writtenBetCount = 0;
            foreach (RawBet_Table rawBet in tablePayload.bets)
            {
                // Entries without a type are skipped here. Entries without any value are skipped
                // after BuildBetValueJson returns null.
                if (rawBet == null || string.IsNullOrWhiteSpace(rawBet.betType))
                    continue;

                string normalizedBetType = rawBet.betType.Trim().ToUpperInvariant();
                string betValueJson = BuildBetValueJson(rawBet, normalizedBetType);
                if (string.IsNullOrWhiteSpace(betValueJson))
                    continue;

                // A comma goes only between bets that were actually written, so skipped entries
                // leave no stray commas.
                if (writtenBetCount > 0)
                    payloadBuilder.Append(",");

                payloadBuilder.Append("{\"betType\":\"").Append(EscapeJson(normalizedBetType)).Append("\",");
                payloadBuilder.Append("\"betValue\":").Append(betValueJson).Append(",");
                // The amount is clamped at 0 and then rounded to an integer. For example, 12.6
                // becomes 13 and -5 becomes 0.
                payloadBuilder.Append("\"amount\":").Append(Mathf.RoundToInt(Mathf.Max(0f, rawBet.amount))).Append("}");
                writtenBetCount++;
            }

            payloadBuilder.Append("]}");

            // If every entry was skipped, the builder holds an empty bets array, but null is
            // returned so the caller reports an invalid payload.
            if (writtenBetCount <= 0)
            {
                Debug.LogError("[FunRollerApiManager] No valid bets after normalization.");
                return null;
            }

            return payloadBuilder.ToString();
        }

        /// <summary>
        /// When betValues is non-empty it wins over betValue. SPLIT, CORNER, STREET and LINE always
        /// become arrays, so SPLIT ["17"] gives ["17"]. Other types with a single value become a
        /// plain string, so STRAIGHT ["17"] gives "17", and with several values they become arrays.
        /// Without betValues, a non-blank betValue becomes a string, and otherwise the result is
        /// null.
        /// </summary>
        private static string BuildBetValueJson(RawBet_Table rawBet, string normalizedBetType)
        {
            if (rawBet.betValues != null && rawBet.betValues.Count > 0)
            {
                bool usesCompoundBetValue =
                    normalizedBetType == "SPLIT" ||
                    normalizedBetType == "CORNER" ||
                    normalizedBetType == "STREET" ||
                    normalizedBetType == "LINE";

                if (!usesCompoundBetValue && rawBet.betValues.Count == 1)
                    return "\"" + EscapeJson(rawBet.betValues[0]) + "\"";

                StringBuilder arrayBuilder = new StringBuilder();
                arrayBuilder.Append("[");
                for (int valueIndex = 0; valueIndex < rawBet.betValues.Count; valueIndex++)
                {
                    if (valueIndex > 0)
                        arrayBuilder.Append(",");
                    arrayBuilder.Append("\"").Append(EscapeJson(rawBet.betValues[valueIndex])).Append("\"");
                }
                arrayBuilder.Append("]");
                return arrayBuilder.ToString();
            }

            if (!string.IsNullOrWhiteSpace(rawBet.betValue))
                return "\"" + EscapeJson(rawBet.betValue) + "\"";

            return null;
        }

        /// <summary>
        /// Backslashes are escaped before quotes. The other order would double the backslash just
        /// added in front of each quote, so the quote would end the JSON string. A null or empty
        /// value becomes "".
        /// </summary>
        private static string EscapeJson(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Candidates run from /api/ro/bets through to /bet, with the endpoint-segment URL second
        /// and only when the segment is non-empty. For example, URLEndPoint "/game/" becomes base +
        /// "/game/bet". Distinct keeps the first of any duplicates, so the segment "api/roulette"
        /// makes /api/roulette/bet second and drops its later copy.
        /// </summary>
        private List<string> BuildBetSubmitUrls()
        {
            string baseUrl = (GS.instance.URL ?? string.Empty).TrimEnd('/');
            string endpointSegment = (GS.instance.URLEndPoint ?? string.Empty).Trim('/');

            List<string> urls = new List<string>();
            urls.Add(baseUrl + "/api/ro/bets");

            if (!string.IsNullOrEmpty(endpointSegment))
                urls.Add(baseUrl + "/" + endpointSegment + "/bet");

            urls.Add(baseUrl + "/api/roulette/bet");
            urls.Add(baseUrl + "/roulette/bet");
            urls.Add(baseUrl + "/api/bet");
            urls.Add(baseUrl + "/bet");

            // Remove duplicates and empty entries.
            return urls.Where(u => !string.IsNullOrWhiteSpace(u)).Distinct().ToList();
        }

        // -----------------------------------------------------------------------
        // Format converters
        // -----------------------------------------------------------------------

        private BetEntry ConvertTableFormat(RawBet_Table b)
        {
            // Maps a table bet onto RawBet_A and reuses the ConvertFormatA switch. The result is
            // null when the type is blank or ConvertFormatA does not recognise it.
            if (b == null || string.IsNullOrWhiteSpace(b.betType))
                return null;

            RawBet_A converted = new RawBet_A
            {
                betType = b.betType,
                numbers = GetNumbersFromTableBet(b),
                chipValue = b.amount,
                dozen = ParseDozenFromTableBet(b),
                column = ParseColumnFromTableBet(b)
            };

            return ConvertFormatA(converted);
        }

        private static List<string> GetNumbersFromTableBet(RawBet_Table b)
        {
            // Returns the bet's own betValues list, not a copy, so a BetEntry built from it shares
            // that list.
            if (b.betValues != null && b.betValues.Count > 0)
                return b.betValues;

            if (!string.IsNullOrWhiteSpace(b.betValue))
                return new List<string> { b.betValue };

            return new List<string>();
        }

        private static int ParseDozenFromTableBet(RawBet_Table b)
        {
            // Uses a substring match on the upper-cased betValue, so "1st12" and "1st 12" both
            // give 1. Anything else gives 0, which ConvertFormatA turns into dozen 1 for a plain
            // DOZEN type.
            string value = (b.betValue ?? string.Empty).Trim().ToUpperInvariant();
            if (value.Contains("1ST")) return 1;
            if (value.Contains("2ND")) return 2;
            if (value.Contains("3RD")) return 3;
            return 0;
        }

        private static int ParseColumnFromTableBet(RawBet_Table b)
        {
            // This is an exact, case-sensitive comparison, so "2to1_top" gives 0.
            string value = (b.betValue ?? string.Empty).Trim();
            if (value == "2TO1_TOP") return 1;
            if (value == "2TO1_MID") return 2;
            if (value == "2TO1_BOT") return 3;
            return 0;
        }

        /// <summary>
        /// Matching is on the trimmed, lower-cased label. "0" and "00" are matched before the
        /// numeric default; otherwise "00" would parse as straight 0. Any other integer label, such
        /// as "17", becomes a straight bet on that number, and unmatched text returns null.
        /// </summary>
        private BetEntry ConvertLabel(string label, float amount)
        {
            if (string.IsNullOrWhiteSpace(label)) return null;
            label = label.Trim();

            var bet = new BetEntry { amount = amount };

            switch (label.ToLowerInvariant())
            {
                case "1 to 18": case "low":         bet.type = "low";                       return bet;
                case "19 to 36": case "high":       bet.type = "high";                      return bet;
                case "even":                        bet.type = "even";                      return bet;
                case "odd":                         bet.type = "odd";                       return bet;
                case "red":                         bet.type = "red";                       return bet;
                case "black":                       bet.type = "black";                     return bet;
                case "1st12": case "1st 12":        bet.type = "dozen"; bet.dozen = 1;      return bet;
                case "2nd12": case "2nd 12":        bet.type = "dozen"; bet.dozen = 2;      return bet;
                case "3rd12": case "3rd 12":        bet.type = "dozen"; bet.dozen = 3;      return bet;
                // A bare "2 to 1" label is treated as column 1.
                case "col1": case "2 to 1":
                case "2 to 1 (col1)":               bet.type = "column"; bet.column = 1;    return bet;
                case "col2": case "2 to 1 (col2)":  bet.type = "column"; bet.column = 2;  return bet;
                case "col3": case "2 to 1 (col3)":  bet.type = "column"; bet.column = 3;  return bet;
                case "0":                           bet.type = "zero";                      return bet;
                case "00":                          bet.type = "double_zero";               return bet;
                default:
                    if (int.TryParse(label, out int num))
                    { bet.type = "straight"; bet.number = num; return bet; }
                    return null;
            }
        }

        private BetEntry ConvertFormatA(RawBet_A b)
        {
            var bet = new BetEntry { amount = b.chipValue };
            // A null betType becomes an empty string, which falls through to default and returns
            // null.
            string t = (b.betType ?? "").Trim().ToUpperInvariant();

            switch (t)
            {
                case "NUMBER": case "STRAIGHT":
                    bet.type = "straight";
                    // Only the first number is used. If it does not parse, number keeps its
                    // default of 0, so ["x"] gives straight 0.
                    if (b.numbers != null && b.numbers.Count > 0 && int.TryParse(b.numbers[0], out int n)) bet.number = n;
                    return bet;
                // Multi-number types get an empty list instead of null when numbers is missing.
                case "SPLIT":   bet.type = "split";   bet.numbers = b.numbers ?? new List<string>(); return bet;
                case "STREET":  bet.type = "street";  bet.numbers = b.numbers ?? new List<string>(); return bet;
                case "CORNER": case "SQUARE": bet.type = "corner"; bet.numbers = b.numbers ?? new List<string>(); return bet;
                case "LINE": case "SIXLINE":  bet.type = "line";   bet.numbers = b.numbers ?? new List<string>(); return bet;
                case "EVEN": bet.type = "even"; return bet;
                case "ODD":  bet.type = "odd";  return bet;
                case "RED":  bet.type = "red";  return bet;
                case "BLACK": bet.type = "black"; return bet;
                case "1TO18": case "LOW":  bet.type = "low";  return bet;
                case "19TO36": case "HIGH": bet.type = "high"; return bet;
                case "DOZEN1": case "1STDOZEN": bet.type = "dozen"; bet.dozen = 1; return bet;
                case "DOZEN2": case "2NDDOZEN": bet.type = "dozen"; bet.dozen = 2; return bet;
                case "DOZEN3": case "3RDDOZEN": bet.type = "dozen"; bet.dozen = 3; return bet;
                // A dozen or column of 0 or below falls back to 1, so a DOZEN entry without a 1ST,
                // 2ND or 3RD marker becomes dozen 1.
                case "DOZEN":   bet.type = "dozen";   bet.dozen = b.dozen > 0 ? b.dozen : 1;   return bet;
                case "COLUMN1": bet.type = "column"; bet.column = 1; return bet;
                case "COLUMN2": bet.type = "column"; bet.column = 2; return bet;
                case "COLUMN3": bet.type = "column"; bet.column = 3; return bet;
                case "COLUMN":  bet.type = "column";  bet.column = b.column > 0 ? b.column : 1; return bet;
                case "ZERO": bet.type = "zero"; return bet;
                case "DOUBLEZERO": case "00": bet.type = "double_zero"; return bet;
                default: return null;
            }
        }
    }
}
