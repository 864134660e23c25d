/*
 * Sends the JalveLin bet, claim, profile and winning-balance requests to the server and passes
 * each result to JalveLinUIManager and JalveLinBetManager. Each public Call method starts an async
 * Awaitable without awaiting it. Each request first checks GS.instance.IsInternetAvailable(),
 * sends the login token as a Bearer header and, after the await, stops if this component has been
 * destroyed. A successful bid or claim chains into GetProfileAPI, and a claim also chains into the
 * winning-balance request; on success, those follow-up requests are what hide the loading
 * indicator. Failures log the server response, and GS.instance.CheckSessionExpired decides whether
 * to stop early.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ElroDex.Core;
using ElroDex.Managers;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using ElroDex.Interfaces;
using EasyUI.Toast;

namespace ElroDex.JalveLin
{
    /// <summary>
    /// Mirrors the "data" object of the winning-balance response, and JsonUtility fills these
    /// public fields by name; of them, only pendingWinningCoins is read in this file.
    /// </summary>
    [Serializable]
    public class WinningBalanceData
    {
        public int coins;
        public int pendingWinningCoins;
        public int totalBalance;
    }

    [Serializable]
    public class WinningBalanceResponse
    {
        public bool success;
        public string message;
        public WinningBalanceData data;
    }

    /// <summary>
    /// JsonUtility cannot serialize a bare List at the top level, so bets are wrapped and produce
    /// JSON shaped like {"bids":[{"bidNumber":..,"amount":..}]}.
    /// </summary>
    [Serializable]
    public class BetListWrapper
    {
        public List<BetData> bids;
    }

    public class JalveLinApiManager : MonoBehaviour
    {
        public static JalveLinApiManager instance;

        /// <summary>
        /// Whichever instance runs Awake last becomes the static instance that the other managers
        /// call into.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }

        public void CallPlaceBid(List<BetData> bets)
        {
            // An empty list sends nothing and leaves the UI untouched.
            if (bets.Count > 0)
            {
                string token = GS.instance.LoginData.token;
                _ = PlaceBidAPI(token, bets);
            }
        }

        private async Awaitable PlaceBidAPI(string token, List<BetData> bets)
        {
            // When offline, an instance of GS.instance.InternetAlertPopup is created under this
            // object and nothing is sent; the loading indicator has not been shown yet at this
            // point.
            if (!GS.instance.IsInternetAvailable())
            {
                Instantiate(GS.instance.InternetAlertPopup, transform);
                return;
            }
            JalveLinUIManager.instance.ShowLoading(true);

            string url = GS.instance.URL + GS.instance.URLEndPoint + "api/bid";

            // Convert DART values back to WHEEL values for the server
            BetListWrapper wrapper = new BetListWrapper();
            // New BetData objects are built so the caller's list keeps its original numbers; only
            // the copy sent to the server holds the values returned by
            // WheelNumberMap.ToWheelNumber.
            List<BetData> convertedBets = new List<BetData>();
            foreach (var bet in bets)
            {
                int wheelNumber = WheelNumberMap.ToWheelNumber(bet.bidNumber);
                convertedBets.Add(new BetData { bidNumber = wheelNumber, amount = bet.amount });
            }
            wrapper.bids = convertedBets;
            string json = JsonUtility.ToJson(wrapper);

            Debug.Log("📤 Sending JSON → " + json);

            byte[] jsonToSend = Encoding.UTF8.GetBytes(json);
            using UnityWebRequest req = new UnityWebRequest(url, "POST");
            req.uploadHandler = new UploadHandlerRaw(jsonToSend);
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("Authorization", "Bearer " + token);

            await req.SendWebRequest();

            // The request can finish after the scene object is gone, so the method stops before
            // touching any singleton UI or bet state.
            if (destroyCancellationToken.IsCancellationRequested)
                return;

            if (req.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("✔ BID SUCCESS → " + req.downloadHandler.text);
                string responseString = req.downloadHandler.text;
                // The toast text is whatever lies between the first "message":" key and the next
                // double quote in the raw response.
                int startIndex = responseString.IndexOf("\"message\":\"") + "\"message\":\"".Length;
                int endIndex = responseString.IndexOf("\"", startIndex);
                Toast.Show(responseString.Substring(startIndex, endIndex - startIndex), 1.5f);

                JalveLinBetManager.instance.ManageBetButtons(false);

                // SubmittedBetData gets fresh copies of the unconverted bets, taken before BetData
                // is cleared, so they survive even if the caller passed that same list.
                JalveLinBetManager.instance.SubmittedBetData = new List<BetData>();
                foreach (var bet in bets)
                {
                    JalveLinBetManager.instance.SubmittedBetData.Add(
                        new BetData { bidNumber = bet.bidNumber, amount = bet.amount }
                    );
                }

                JalveLinBetManager.instance.BetData.Clear();
                JalveLinBetManager.instance.IsCanBet = false;

                // The loading indicator is left on here; GetProfileAPI hides it when the refreshed
                // balance arrives.
                _ = GetProfileAPI(token);
            }
            else
            {
                Debug.LogError("❌ BID FAILED → " + req.error);
                Debug.LogError("SERVER RESPONSE → " + req.downloadHandler.text);

                // When CheckSessionExpired reports true, only the loading indicator is cleared and
                // the bets are not reset.
                if (GS.instance.CheckSessionExpired(req))
                {
                    JalveLinUIManager.instance.ShowLoading(false);
                    return;
                }

                // Try to extract a user-friendly message from the server response
                string responseText = req.downloadHandler.text;
                if (req.responseCode == 400)
                {
                    string serverMessage = "";
                    // Parse "message" field from JSON response
                    string msgKey = "\"message\":\"";
                    // If the key or its closing quote is missing, serverMessage stays empty and an
                    // empty toast is shown in the non-matching branch.
                    int msgStart = responseText.IndexOf(msgKey);
                    if (msgStart != -1)
                    {
                        msgStart += msgKey.Length;
                        int msgEnd = responseText.IndexOf("\"", msgStart);
                        if (msgEnd != -1)
                            serverMessage = responseText.Substring(msgStart, msgEnd - msgStart);
                    }

                    Debug.Log("⚠️ SERVER ERROR (400) → " + serverMessage);

                    // Matching is case-insensitive on any of three words, so a message such as
                    // "Not enough coins" takes the reset branch through "coin".
                    if (serverMessage.Contains("insufficient", StringComparison.OrdinalIgnoreCase)
                        || serverMessage.Contains("coin", StringComparison.OrdinalIgnoreCase)
                        || serverMessage.Contains("balance", StringComparison.OrdinalIgnoreCase))
                    {
                        // Insufficient coins: reset all bets and show toast
                        JalveLinBetManager.instance.ResetAllBetButtons();
                        Toast.Show("Insufficient coins! Bet has been reset.", 2.0f);
                    }
                    else
                    {
                        Toast.Show(serverMessage, 2.0f);
                    }
                }
                else
                {
                    // Generic error: reset bets
                    JalveLinBetManager.instance.ResetAllBetButtons();
                }

                JalveLinUIManager.instance.ShowLoading(false);
            }
        }

        public void CallClaimWinnings()
        {
            _ = ClaimWinningsAPI(GS.instance.LoginData.token);
        }

        private async Awaitable ClaimWinningsAPI(string token)
        {
            if (!GS.instance.IsInternetAvailable())
            {
                Instantiate(GS.instance.InternetAlertPopup, transform);
                return;
            }

            JalveLinUIManager.instance.ShowLoading(true);
            // The claim-in-progress flag is raised before the token check, so the empty-token path
            // must lower it again.
            JalveLinUIManager.instance.SetClaimInProgress(true);

            if (string.IsNullOrEmpty(token))
            {
                Debug.LogError("❌ No token found!");
                JalveLinUIManager.instance.SetClaimInProgress(false);
                JalveLinUIManager.instance.ShowLoading(false);
                return;
            }

            string url = GS.instance.URL + GS.instance.URLEndPoint + "api/users/claim-winnings";
            // PostWwwForm with an empty form sends a POST with no body fields; the server
            // identifies the user from the Authorization header alone.
            using var req = UnityWebRequest.PostWwwForm(url, "");
            req.SetRequestHeader("Authorization", "Bearer " + token);

            await req.SendWebRequest();

            if (destroyCancellationToken.IsCancellationRequested)
                return;

            if (req.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("✔ CLAIM SUCCESS → " + req.downloadHandler.text);
                JalveLinUIManager.instance.SetClaimInProgress(false);
                // Both follow-up requests run at the same time, and whichever finishes last turns
                // the loading indicator off.
                _ = GetProfileAPI(token);
                CallWinningBalanceAPI();
            }
            else
            {
                Debug.LogError("❌ CLAIM FAILED → " + req.error);
                Debug.LogError("SERVER RESPONSE → " + req.downloadHandler.text);
                JalveLinUIManager.instance.SetClaimInProgress(false);
                if (GS.instance.CheckSessionExpired(req))
                {
                    JalveLinUIManager.instance.ShowLoading(false);
                    return;
                }
                // Even after a failed claim, the pending winnings are fetched again so the
                // displayed amount matches the server.
                CallWinningBalanceAPI();
                JalveLinUIManager.instance.ShowLoading(false);
            }
        }

        public void CallGetProfile()
        {
            _ = GetProfileAPI(GS.instance.LoginData.token);
        }

        private async Awaitable GetProfileAPI(string token)
        {
            if (!GS.instance.IsInternetAvailable())
            {
                Instantiate(GS.instance.InternetAlertPopup, transform);
                return;
            }

            // Unlike the other requests in this file, this URL is built from GS.instance.URL
            // without GS.instance.URLEndPoint.
            string url = GS.instance.URL + "api/users/profile";

            using UnityWebRequest req = UnityWebRequest.Get(url);
            req.SetRequestHeader("Authorization", "Bearer " + token);

            await req.SendWebRequest();

            if (destroyCancellationToken.IsCancellationRequested)
                return;

            if (req.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("✔ PROFILE SUCCESS → " + req.downloadHandler.text);
                ProfileResponse rep = JsonUtility.FromJson<ProfileResponse>(req.downloadHandler.text);
                // Only the user's coin total from the profile response is applied to the UI.
                JalveLinUIManager.instance.UpdateTotalCoins(rep.data.user.coins);
            }
            else
            {
                Debug.LogError("❌ PROFILE FAILED → " + req.error);
                Debug.LogError("SERVER RESPONSE → " + req.downloadHandler.text);
                if (GS.instance.CheckSessionExpired(req))
                {
                    // On a session-expired failure this returns before refreshing the take button
                    // and before hiding the loading indicator.
                    return;
                }
            }

            // Reached after success and after non-session failures, so the take button is
            // re-evaluated even when the profile request failed.
            JalveLinUIManager.instance.RefreshTakeButtonState();
            JalveLinUIManager.instance.ShowLoading(false);
        }

        public void CallWinningBalanceAPI()
        {
            _ = GetWinningBalanceAPI(GS.instance.LoginData.token);
        }

        private async Awaitable GetWinningBalanceAPI(string token)
        {
            if (!GS.instance.IsInternetAvailable())
            {
                Instantiate(GS.instance.InternetAlertPopup, transform);
                return;
            }

            string url = GS.instance.URL + GS.instance.URLEndPoint + "api/users/winning-balance";

            using UnityWebRequest req = UnityWebRequest.Get(url);
            req.SetRequestHeader("Authorization", "Bearer " + token);

            await req.SendWebRequest();

            if (destroyCancellationToken.IsCancellationRequested)
                return;

            if (req.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("✔ WINNING BALANCE SUCCESS → " + req.downloadHandler.text);
                WinningBalanceResponse rep = JsonUtility.FromJson<WinningBalanceResponse>(req.downloadHandler.text);
                // The pending winning coins, not the total balance, are what the UI shows and what
                // the take button state then depends on.
                JalveLinUIManager.instance.UpdateWinningCoins(rep.data.pendingWinningCoins);
            }
            else
            {
                Debug.LogError("❌ WINNING BALANCE FAILED → " + req.error);
                Debug.LogError("SERVER RESPONSE → " + req.downloadHandler.text);
                if (GS.instance.CheckSessionExpired(req))
                {
                    JalveLinUIManager.instance.ShowLoading(false);
                    return;
                }
            }

            JalveLinUIManager.instance.RefreshTakeButtonState();
            JalveLinUIManager.instance.ShowLoading(false);
        }

        /// <summary>
        /// SubsystemRegistration runs before the first scene loads, so a stale instance is cleared
        /// when Play mode is entered with domain reload disabled.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStaticsForDomainReload()
        {
            instance = null;
        }
    }
}
