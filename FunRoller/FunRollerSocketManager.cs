/*
 * A Unity component that opens a Socket.IO connection to the server URL held by GS.instance, sends
 * the login token in the handshake, and relays the server's game events to FunRollerManager.
 * Socket handlers may run off Unity's main thread, so each one parses its payload where it arrives
 * and enqueues a closure in mainThreadActions; Update drains that queue every frame, so all
 * manager and GS calls run on the main thread. Event names are built by GetEventName from a
 * configurable prefix. Connecting and reconnecting both hide the loading screen and request the
 * last-ten-winners list and the user's last bid, while disconnecting shows the loading screen
 * again. OnDestroy and OnApplicationQuit both tear the socket down through DisposeSocketAsync.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElroDex.Core;
using Newtonsoft.Json.Linq;
using SocketIOClient;
using SocketIOClient.Newtonsoft.Json;
using SocketIOClient.Transport;
using UnityEngine;

namespace ElroDex.FunRoller
{
    public class FunRollerSocketManager : MonoBehaviour
    {
        /// <summary>
        /// Used only when GS.instance.EventStartPoint is blank; with the default value, the suffix
        /// "welcome" becomes "ro-welcome".
        /// </summary>
        [Header("Roulette Socket Settings")]
        [SerializeField] private string eventPrefix = "ro-";
        [SerializeField] private bool requestLastTenOnConnect = true;

        /// <summary>
        /// Snapshots of the latest parsed payloads, overwritten by the socket handlers so they can
        /// be inspected in the editor; the handlers write them from the socket's thread.
        /// </summary>
        [Header("Debug Data")]
        [SerializeField] private RoTimerData debugTimerData;
        [SerializeField] private RoPhaseChangeData debugPhaseData;
        [SerializeField] private RoWinnerPreviewData debugWinnerPreview;
        [SerializeField] private RoRoundResultData debugRoundResult;
        [SerializeField] private RoRoundResultData debugRoundCompleted;
        [SerializeField] private RoNewRoundData debugNewRound;
        [SerializeField] private PlaceBidSocketResponse debugPlaceBid;
        [SerializeField] private UserLastBidSocketResponse debugUserLastBidResponse;

        private SocketIOUnity socket;
        /// <summary>
        /// Concurrent because socket handlers enqueue from their own threads while Update dequeues
        /// on the main thread.
        /// </summary>
        private readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();

        /// <summary>
        /// Handlers are attached before ConnectAsync, so no event sent right after the handshake is
        /// missed. GS.instance must already hold the URL, LoginData and EventStartPoint, because
        /// they are read here and event names are fixed at registration time.
        /// </summary>
        private async void Start()
        {
            var uri = new Uri(GS.instance.URL);

            // Starts with HTTP long-polling and lets the client upgrade to WebSocket. It retries
            // up to 9999 times, 2000 ms apart, and sends the token as the handshake auth payload.
            socket = new SocketIOUnity(uri, new SocketIOOptions
            {
                Path = "/socket.io",
                Transport = TransportProtocol.Polling,
                AutoUpgrade = true,
                EIO = EngineIO.V4,
                Reconnection = true,
                ReconnectionAttempts = 9999,
                ReconnectionDelay = 2000,
                Auth = new Dictionary<string, object>
                {
                    { "token", GS.instance.LoginData.token }
                }
            });

            // Json.NET serialization lets GetValue return JToken as well as the typed classes
            // below, which the playSpin, roundResult and lastTenWinners handlers rely on.
            socket.JsonSerializer = new NewtonsoftJsonSerializer(); 

            // Only the log runs on the socket's thread. The manager is notified and loading hidden
            // before the two requests are emitted, and both requests still go out when no manager
            // exists.
            socket.OnConnected += (sender, e) =>
            {
                Debug.Log("[FunRollerSocketManager] Connected to socket server.");
                mainThreadActions.Enqueue(() =>
                {
                    if (FunRollerManager.instance != null)
                    {
                        FunRollerManager.instance.HandleSocketConnected();
                        FunRollerManager.instance.HideLoading();
                    }

                    if (requestLastTenOnConnect)
                    {
                        RequestLastTenWinners();
                    }

                    RequestUserLastBid();
                });
            };

            // The manager shows loading on disconnect; the socket's reconnection option, not this
            // handler, brings the connection back.
            socket.OnDisconnected += (sender, e) =>
            {
                Debug.LogWarning($"[FunRollerSocketManager] Disconnected from socket server: {e}");
                mainThreadActions.Enqueue(() =>
                {
                    if (FunRollerManager.instance != null)
                    {
                        FunRollerManager.instance.HandleSocketDisconnected();
                        FunRollerManager.instance.ShowLoading();
                    }
                });
            };

            // Repeats the connect sequence, so the winner list and last bid are fetched again
            // after a dropped connection.
            socket.OnReconnected += (sender, attempt) =>
            {
                Debug.Log($"[FunRollerSocketManager] Reconnected. Attempt {attempt}");
                mainThreadActions.Enqueue(() =>
                {
                    if (FunRollerManager.instance != null)
                    {
                        FunRollerManager.instance.HandleSocketConnected();
                        FunRollerManager.instance.HideLoading();
                    }

                    if (requestLastTenOnConnect)
                    {
                        RequestLastTenWinners();
                    }

                    RequestUserLastBid();
                });
            };

            // Errors are only logged; recovery is left to the reconnection settings.
            socket.OnError += (sender, e) =>
            {
                Debug.LogError($"[FunRollerSocketManager] Socket error: {e}");
            };

            RegisterEvents();

            try
            {
                // Failures are logged rather than rethrown, since an exception escaping an async
                // void Start would go unobserved by callers.
                await socket.ConnectAsync();
            }
            catch (Exception ex)
            {
                Debug.LogError($"[FunRollerSocketManager] Connection failed: {ex.Message} | URL: {uri} | Path: /socket.io");
            }
        }

        /// <summary>
        /// Runs every action queued since the last frame, in arrival order. The per-action catch
        /// keeps one failing action from stopping the rest of this frame's batch.
        /// </summary>
        private void Update()
        {
            while (mainThreadActions.TryDequeue(out var action))
            {
                try
                {
                    action?.Invoke();
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"[FunRollerSocketManager] Main-thread socket action failed: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Both teardown callbacks route to DisposeSocketAsync. That method nulls the field after
        /// disposing, so later Request calls return early.
        /// </summary>
        private async void OnDestroy()
        {
            await DisposeSocketAsync();
        }

        private async void OnApplicationQuit()
        {
            await DisposeSocketAsync();
        }

        /// <summary>
        /// Sends the request with no payload; the answer arrives as the prefixed lastTenWinners
        /// event handled in RegisterEvents. The null guard ignores calls made before Start creates
        /// the socket or after disposal.
        /// </summary>
        public void RequestLastTenWinners()
        {
            if (socket == null) return;
            Debug.Log($"[FunRollerSocketManager] EVENT => {GetEventName("lastTenWinners")}");
            socket.Emit(GetEventName("lastTenWinners"));
        }

        /// <summary>
        /// The reply comes back as userLastBidResponse, which is only stored in a debug field and
        /// logged.
        /// </summary>
        public void RequestUserLastBid()
        {
            if (socket == null) return;
            Debug.Log($"[FunRollerSocketManager] EVENT => {GetEventName("getUserLastBid")}");
            socket.Emit(GetEventName("getUserLastBid"));
        }

        /// <summary>
        /// Each handler parses inside its own try/catch, so a malformed payload logs an error
        /// instead of throwing into the socket client. Only the manager or GS calls are deferred to
        /// the main thread. Names are resolved once here, so changing EventStartPoint later does
        /// not rename the handlers.
        /// </summary>
        private void RegisterEvents()
        {
            // The only event without the prefix. A logout is queued only when the flag is true.
            socket.On("device-forceLogout", response =>
            {
                try
                {
                    ForceLogoutData data = response.GetValue<ForceLogoutData>();
                    if (!data.forceLogout) return;
                    mainThreadActions.Enqueue(() => GS.instance.HandleForceLogout(data));
                }
                catch (Exception e) { Debug.LogError($"[FunRollerSocketManager] device-forceLogout parse error: {e.Message}"); }
            });
            // The payload is logged but not parsed; this event only hides loading.
            socket.On(GetEventName("welcome"), response =>
            {
                Debug.Log($"[FunRollerSocketManager] EVENT <= {GetEventName("welcome")} | payload: {response}");
                mainThreadActions.Enqueue(() =>
                {
                    if (FunRollerManager.instance != null)
                        FunRollerManager.instance.HideLoading();
                });
            });

            // No log here, as this event carries the per-tick timer.
            socket.On(GetEventName("timerUpdate"), response =>
            {
                try
                {
                    var data = response.GetValue<RoTimerData>();
                    debugTimerData = data;
                    mainThreadActions.Enqueue(() =>
                    {
                        if (FunRollerManager.instance != null)
                            FunRollerManager.instance.UpdateServerTimer(data.timeLeft, data.phase);
                    });
                }
                catch (Exception e) { Debug.LogError($"[FunRollerSocketManager] timerUpdate parse error: {e.Message}"); }
            });

            socket.On(GetEventName("phaseChange"), response =>
            {
                try
                {
                    var data = response.GetValue<RoPhaseChangeData>();
                    debugPhaseData = data;
                    Debug.Log($"[FunRollerSocketManager] EVENT <= {GetEventName("phaseChange")} | phase={data.phase} duration={data.duration}");
                    mainThreadActions.Enqueue(() =>
                    {
                        if (FunRollerManager.instance != null)
                            FunRollerManager.instance.ApplyPhase(data.phase, data.duration);
                    });
                }
                catch (Exception e) { Debug.LogError($"[FunRollerSocketManager] phaseChange parse error: {e.Message}"); }
            });

            // Accepts several shapes. The payload may be wrapped in an array (the first element is
            // used) and in a "data" object, and the number may sit under winningNumber, number or
            // result, where the first key present wins. Example:
            // [{"data":{"number":7,"timeLeft":5}}] gives winningNumber "7", duration 0 and
            // timeLeft 5, so the manager receives 5.
            socket.On(GetEventName("playSpin"), response =>
            {
                try
                {
                    JToken token = response.GetValue<JToken>();
                    string winningNumber = string.Empty;
                    int duration = 0;
                    int timeLeft = 0;

                    if (token != null)
                    {
                        JToken data = token;
                        // An empty array keeps the array itself. Indexing it by key then throws,
                        // so that payload, like a bare primitive, ends in the catch and no spin is
                        // started.
                        if (token.Type == JTokenType.Array && token.HasValues)
                        {
                            data = token.First;
                        }

                        if (data["data"] != null)
                        {
                            data = data["data"];
                        }

                        if (data["winningNumber"] != null)
                            winningNumber = data["winningNumber"].ToString();
                        else if (data["number"] != null)
                            winningNumber = data["number"].ToString();
                        else if (data["result"] != null)
                            winningNumber = data["result"].ToString();

                        // TryParse leaves 0 when the text is not an integer, such as "12.5", so
                        // such a value counts as absent.
                        if (data["duration"] != null)
                            int.TryParse(data["duration"].ToString(), out duration);

                        if (data["timeLeft"] != null)
                            int.TryParse(data["timeLeft"].ToString(), out timeLeft);
                    }

                    Debug.Log($"[FunRollerSocketManager] EVENT <= {GetEventName("playSpin")} | winningNumber={winningNumber} duration={duration} timeLeft={timeLeft}");

                    mainThreadActions.Enqueue(() =>
                    {
                        if (FunRollerManager.instance != null)
                        {
                            // A positive duration is preferred; otherwise timeLeft is passed,
                            // which may be 0.
                            FunRollerManager.instance.HandleSocketPlaySpin(winningNumber, duration > 0 ? duration : timeLeft);
                        }
                    });
                }
                catch (Exception e) { Debug.LogError($"[FunRollerSocketManager] playSpin parse error: {e.Message}"); }
            });

            // Unlike playSpin, this payload is neither unwrapped from an array nor from "data".
            // Missing keys leave empty strings, which are still forwarded to the manager.
            socket.On(GetEventName("roundResult"), response =>
            {
                try
                {
                    JToken data = response.GetValue<JToken>();
                    string winningNumber = "";
                    string winningColor = "";
                    if (data != null)
                    {
                        if (data["winningNumber"] != null) winningNumber = data["winningNumber"].ToString();
                        else if (data["number"] != null) winningNumber = data["number"].ToString();
                        if (data["winningColor"] != null) winningColor = data["winningColor"].ToString();
                        else if (data["color"] != null) winningColor = data["color"].ToString();
                    }
                    Debug.Log($"[FunRollerSocketManager] EVENT <= {GetEventName("roundResult")} | winner={winningNumber} color={winningColor}");
                    mainThreadActions.Enqueue(() =>
                    {
                        if (FunRollerManager.instance != null)
                            FunRollerManager.instance.HandleRoundResult(winningNumber, winningColor);
                    });
                }
                catch (Exception e) { Debug.LogError($"[FunRollerSocketManager] roundResult parse error: {e.Message}"); }
            });

            // Parsed the same way as roundResult and sent to the same HandleRoundResult, so the
            // manager handles both events identically.
            socket.On(GetEventName("roundCompleted"), response =>
            {
                try
                {
                    JToken data = response.GetValue<JToken>();
                    string winningNumber = "";
                    string winningColor = "";
                    if (data != null)
                    {
                        if (data["winningNumber"] != null) winningNumber = data["winningNumber"].ToString();
                        else if (data["number"] != null) winningNumber = data["number"].ToString();
                        if (data["winningColor"] != null) winningColor = data["winningColor"].ToString();
                        else if (data["color"] != null) winningColor = data["color"].ToString();
                    }
                    Debug.Log($"[FunRollerSocketManager] EVENT <= {GetEventName("roundCompleted")} | winner={winningNumber} color={winningColor}");
                    mainThreadActions.Enqueue(() =>
                    {
                        if (FunRollerManager.instance != null)
                            FunRollerManager.instance.HandleRoundResult(winningNumber, winningColor);
                    });
                }
                catch (Exception e) { Debug.LogError($"[FunRollerSocketManager] roundCompleted parse error: {e.Message}"); }
            });

            socket.On(GetEventName("newRound"), response =>
            {
                try
                {
                    var data = response.GetValue<RoNewRoundData>();
                    debugNewRound = data;
                    Debug.Log($"[FunRollerSocketManager] EVENT <= {GetEventName("newRound")} | round={data.roundNumber} duration={data.duration}");
                    mainThreadActions.Enqueue(() =>
                    {
                        if (FunRollerManager.instance != null)
                            FunRollerManager.instance.HandleNewRound(data);
                    });
                }
                catch (Exception e) { Debug.LogError($"[FunRollerSocketManager] newRound parse error: {e.Message}"); }
            });

            // Finds the list in {"data":{"lastTenWinners":[...]}}, in {"lastTenWinners":[...]} or
            // in a bare array. When "data" is present, every field is read only from it and
            // top-level keys are ignored.
            socket.On(GetEventName("lastTenWinners"), response =>
            {
                try
                {
                    JToken jtoken = response.GetValue<JToken>();
                    string[] winners = null;
                    // Used when the payload has no currentPhase.
                    string phase = "bidding";
                    
                    if (jtoken != null)
                    {
                        // The as-cast yields null for an array payload, so a bare array reaches
                        // the check below with both lookups empty.
                        var dataToken = (jtoken as JObject)?["data"];
                        JToken winnersToken = dataToken != null ? dataToken["lastTenWinners"] : (jtoken as JObject)?["lastTenWinners"];
                        if (winnersToken == null && jtoken.Type == JTokenType.Array)
                        {
                            winnersToken = jtoken;
                        }
                        
                        if (winnersToken != null && winnersToken.Type == JTokenType.Array)
                        {
                            List<string> result = new List<string>();
                            foreach (var item in winnersToken)
                            {
                                // Object items use the same key fallback as playSpin; an object
                                // carrying none of the three keys is skipped, so the result can be
                                // shorter than the received array. Any other item is kept as text.
                                if (item.Type == JTokenType.Object)
                                {
                                    if (item["winningNumber"] != null) result.Add(item["winningNumber"].ToString());
                                    else if (item["number"] != null) result.Add(item["number"].ToString());
                                    else if (item["result"] != null) result.Add(item["result"].ToString());
                                }
                                else
                                {
                                    result.Add(item.ToString());
                                }
                            }
                            winners = result.ToArray();
                        }
                        var phaseToken = dataToken != null ? dataToken["currentPhase"] : (jtoken as JObject)?["currentPhase"];
                        if (phaseToken != null) phase = phaseToken.ToString();

                        // Returns the first listed field that is a non-negative integer or text
                        // parsing to one. For example, "timeLeft":"12" gives 12, while -3 or "abc"
                        // are passed over; if nothing matches it returns 0.
                        int TryGetInt(params string[] names)
                        {
                            foreach (string name in names)
                            {
                                var token = dataToken != null ? dataToken[name] : (jtoken as JObject)?[name];
                                if (token != null)
                                {
                                    if (token.Type == JTokenType.Integer && token.Value<int>() >= 0)
                                        return token.Value<int>();
                                    if (int.TryParse(token.ToString(), out var v) && v >= 0)
                                        return v;
                                }
                            }

                            return 0;
                        }

                        // Returns the first listed field whose text is not blank, else an empty
                        // string; "roundWinningNumber" is tried when winningNumber is missing or
                        // blank.
                        string TryGetString(params string[] names)
                        {
                            foreach (string name in names)
                            {
                                var token = dataToken != null ? dataToken[name] : (jtoken as JObject)?[name];
                                if (token != null)
                                {
                                    var value = token.ToString();
                                    if (!string.IsNullOrWhiteSpace(value))
                                        return value;
                                }
                            }

                            return string.Empty;
                        }

                        // These run whether or not a winners array was found, so the manager is
                        // still called with null winners; only the final log tells the two cases
                        // apart.
                        int timeLeft = TryGetInt("timeLeft");
                        int duration = TryGetInt("duration");
                        int roundNumber = TryGetInt("roundNumber");
                        string winningNumber = TryGetString("winningNumber", "roundWinningNumber");

                        // Overwrites the newRound and timer snapshots with the values gathered
                        // here.
                        debugNewRound = new RoNewRoundData
                        {
                            roundNumber = roundNumber,
                            phase = phase,
                            duration = duration,
                            lastTenWinners = winners
                        };

                        debugTimerData = new RoTimerData
                        {
                            roundNumber = roundNumber,
                            phase = phase,
                            timeLeft = timeLeft,
                            winningNumber = winningNumber
                        };

                        mainThreadActions.Enqueue(() =>
                        {
                            if (FunRollerManager.instance != null)
                            {
                                // Built inside the queued closure. fetchedAt and count are left at
                                // their defaults.
                                var payload = new RoLastTenWinnersData
                                {
                                    lastTenWinners = winners,
                                    currentPhase = phase,
                                    timeLeft = timeLeft,
                                    duration = duration,
                                    roundNumber = roundNumber,
                                    winningNumber = winningNumber
                                };

                                FunRollerManager.instance.HandleLastTenWinners(payload);
                            }
                        });
                    }

                    // Null here means no array was found, including when the payload itself was
                    // null, in which case nothing was queued.
                    if (winners != null)
                    {
                        Debug.Log($"[FunRollerSocketManager] EVENT <= {GetEventName("lastTenWinners")} | count={winners.Length}");
                    }
                    else
                    {
                        Debug.LogError($"[FunRollerSocketManager] lastTenWinners parsing failed. Raw: {response}");
                    }
                }
                catch (Exception e) { Debug.LogError($"[FunRollerSocketManager] lastTenWinners outer catch error: {e.Message}"); }
            });

            // The log uses null-conditionals so a null payload or data logs blanks rather than
            // throwing; the queued closure checks the same nulls again before calling the manager.
            socket.On(GetEventName("balanceUpdate"), response =>
            {
                try
                {
                    var data = response.GetValue<RoBalanceUpdateData>();
                    Debug.Log($"[FunRollerSocketManager] EVENT <= {GetEventName("balanceUpdate")} | type={data?.data?.type} coins={data?.data?.coins}");
                    mainThreadActions.Enqueue(() =>
                    {
                        if (data != null && data.data != null && FunRollerManager.instance != null)
                            FunRollerManager.instance.HandleBalanceUpdate(data);
                    });
                }
                catch (Exception e) { Debug.LogError($"[FunRollerSocketManager] balanceUpdate parse error: {e.Message}"); }
            });

            // A success with a blank message falls back to a default text. A failure with a blank
            // message calls neither callback, so the manager hears nothing.
            socket.On(GetEventName("placeBid"), response =>
            {
                try
                {
                    var data = response.GetValue<PlaceBidSocketResponse>();
                    debugPlaceBid = data;
                    Debug.Log($"[FunRollerSocketManager] EVENT <= {GetEventName("placeBid")} | success={data?.success} totalBet={data?.totalBetAmount} msg={data?.message}");
                    mainThreadActions.Enqueue(() =>
                    {
                        if (FunRollerManager.instance == null || data == null)
                            return;

                        if (data.success)
                        {
                            string message = string.IsNullOrWhiteSpace(data.message)
                                ? "Bets placed successfully"
                                : data.message;
                            FunRollerManager.instance.OnBetSubmitSucceeded(message);
                        }
                        else if (!string.IsNullOrWhiteSpace(data.message))
                        {
                            FunRollerManager.instance.OnBetSubmitFailed(data.message);
                        }
                    });
                }
                catch (Exception e) { Debug.LogError($"[FunRollerSocketManager] placeBid parse error: {e.Message}"); }
            });

            // Nothing is forwarded to the manager; the response is stored, and it is logged only
            // when a bets list is present.
            socket.On(GetEventName("userLastBidResponse"), response =>
            {
                try
                {
                    var data = response.GetValue<UserLastBidSocketResponse>();
                    debugUserLastBidResponse = data;
                    if (data?.bets != null)
                    {
                        Debug.Log($"[FunRollerSocketManager] EVENT <= {GetEventName("userLastBidResponse")} | bets={data.bets.Count} success={data.success} msg={data.message}");
                    }
                }
                catch (Exception e) { Debug.LogError($"[FunRollerSocketManager] userLastBidResponse parse error: {e.Message}"); }
            });
        }

        /// <summary>
        /// EventStartPoint wins whenever it has non-whitespace text; if it is "x-", the suffix
        /// "placeBid" becomes "x-placeBid", and otherwise the serialized eventPrefix is used.
        /// </summary>
        private string GetEventName(string suffix)
        {
            var prefix = !string.IsNullOrWhiteSpace(GS.instance.EventStartPoint)
                ? GS.instance.EventStartPoint
                : eventPrefix;
            return prefix + suffix;
        }

        /// <summary>
        /// Disconnects only when connected, then disposes and clears the field. If DisconnectAsync
        /// throws, Dispose and the null assignment are skipped and the socket stays set; the catch
        /// keeps errors from escaping the async void callers.
        /// </summary>
        private async Task DisposeSocketAsync()
        {
            try
            {
                if (socket != null)
                {
                    if (socket.Connected)
                    {
                        await socket.DisconnectAsync();
                    }

                    socket.Dispose();
                    socket = null;
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[FunRollerSocketManager] Dispose error: {e.Message}");
            }
        }

        /// <summary>
        /// The payload classes are Serializable so the debug fields show in the inspector, and
        /// their field names match the JSON keys that Json.NET binds to.
        /// </summary>
        [Serializable]
        public class RoTimerData
        {
            public int roundNumber;
            public string phase;
            public int timeLeft;
            public string status;
            public string winningNumber;
        }

        [Serializable]
        public class RoPhaseChangeData
        {
            public int roundNumber;
            public string phase;
            public int duration;
            public bool isJoker;
        }

        [Serializable]
        public class RoWinnerPreviewData
        {
            public int roundNumber;
            public string winningNumber;
            public string phase;
            public int timeLeft;
            public int duration;
            public string timestamp;
        }

        [Serializable]
        public class RoRoundResultData
        {
            public int roundNumber;
            public string winningNumber;
            public string winningColor;
            public int multiplier;
        }

        [Serializable]
        public class RoNewRoundData
        {
            public int roundNumber;
            public string phase;
            public int duration;
            public string[] lastTenWinners;
            public bool isCheckLastBid;
        }

        /// <summary>
        /// Filled by hand in the lastTenWinners handler rather than deserialized.
        /// </summary>
        [Serializable]
        public class RoLastTenWinnersData
        {
            public string[] lastTenWinners;
            public string fetchedAt;
            public string currentPhase;
            public int count;
            public int timeLeft;
            public int duration;
            public int roundNumber;
            public string winningNumber;
        }

        [Serializable]
        public class RoLastTenWinnersResponse
        {
            public bool success;
            public RoLastTenWinnersData data;
            public string timestamp;
        }

        /// <summary>
        /// Coin amounts use long.
        /// </summary>
        [Serializable]
        public class RoBalanceData
        {
            public long coins;
            public long pendingWinningCoins;
            public long totalBalance;
            public long rewardAmount;
            public string roundWinningNumber;
            public bool isManualWinner;
            public string type;
            public long winningAmount;
            public long winningEntries;
        }

        [Serializable]
        public class RoBalanceUpdateData
        {
            public bool success;
            public string message;
            public RoBalanceData data;
            public string timestamp;
        }

        /// <summary>
        /// Private because only this class's handlers deserialize these responses.
        /// </summary>
        [Serializable]
        private class PlaceBidSocketResponse
        {
            public bool success;
            public string message;
            public float totalBetAmount;
            public string roundId;
        }

        [Serializable]
        private class UserLastBidItem
        {
            public string betType;
            public string betValue;
            public float amount;
        }

        [Serializable]
        private class UserLastBidSocketResponse
        {
            public bool success;
            public string message;
            public List<UserLastBidItem> bets;
        }
    }
}
