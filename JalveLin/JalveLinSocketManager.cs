/*
 * Keeps one Socket.IO connection for the JalveLin game and turns its server events into calls on
 * the bet, UI, wheel, sound and API managers. Start builds the socket with the login token,
 * attaches the connection handlers and the event handlers, and only then connects. Each event
 * handler parses its payload where the socket raises it, then enqueues the Unity-side work into a
 * concurrent queue that Update drains on the main thread. Fetching a previous bet is a round trip:
 * GetUserLastBid emits a request, and the userLastBidResponse handler passes the parsed reply to
 * ApplyPreviousBetResponse. OnDestroy and OnApplicationQuit tear the socket down; Connect and
 * Disconnect reopen or close the same socket.
 */
using System;
using System.Collections.Concurrent;
using SocketIOClient;
using SocketIOClient.Newtonsoft.Json;
using UnityEngine;
using ElroDex.Core;
using ElroDex.Managers;

namespace ElroDex.JalveLin
{
    public class JalveLinSocketManager : MonoBehaviour
    {
        /// <summary>
        /// Socket callbacks only add closures here, and Update runs them, so Unity objects and the
        /// manager singletons are touched only from the main thread. A concurrent queue lets the
        /// socket side enqueue while Update dequeues.
        /// </summary>
        private readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();
        [Header("DEBUG DATA (See in Inspector)")]
        [SerializeField] private TimerData debugTimerData;
        [SerializeField] private PhaseChangeData debugPhaseData;
        /// <summary>
        /// Replaced by each parsed playSpin payload, so the latest spin preview can be inspected in
        /// the editor.
        /// </summary>
        [SerializeField] private WinnerPreviewData debugWinnerPreview;
        [SerializeField] private RoundResultData debugRoundResult;
        /// <summary>
        /// Only its lastTenWinners field is written, on the main thread, by each newRound event.
        /// </summary>
        [SerializeField] private NewRoundData debugNewRound;
        /// <summary>
        /// Created once in Start and set back to null by OnDestroy or OnApplicationQuit;
        /// GetUserLastBid, Connect and Disconnect each check for null before using it.
        /// </summary>
        private SocketIOUnity socket;

        #region Unity lifecycle
        /// <summary>
        /// Declared async void so Unity can call it as a lifecycle method. The connect is awaited
        /// last, after every handler is attached, so events arriving right after the connect
        /// already have handlers.
        /// </summary>
        private async void Start()
        {
            // The server URL and the login token both come from the GS singleton, so GS must be
            // set up before this component starts.
            var uri = new Uri(GS.instance.URL);

            // Socket.IO options: WebSocket transport, reconnection enabled,
            // login token sent in the handshake auth.
            var opts = new SocketIOOptions
            {
                Transport = SocketIOClient.Transport.TransportProtocol.WebSocket,
                Reconnection = true,
                ReconnectionAttempts = 9999,
                ReconnectionDelay = 2000,
                Auth = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "token", GS.instance.LoginData.token }
                }
            };
            socket = new SocketIOUnity(uri, opts);

            // Payloads are read with GetValue<T> through Newtonsoft, so the data classes have to
            // match the JSON field names the server sends.
            socket.JsonSerializer = new NewtonsoftJsonSerializer();

            // Connected
            socket.OnConnected += (sender, e) =>
            {
                Debug.Log("🟢 Connected to Socket.IO server!");
            };

            // Disconnected
            socket.OnDisconnected += (sender, e) =>
            {
                Debug.Log($"🔴 Disconnected from Socket.IO server: {e}");
                // A disconnect this client asked for (Disconnect, teardown) stays disconnected.
                if (e == DisconnectReason.IOClientDisconnect) return;
                // The loading overlay stays up until a reconnect or welcome event hides it. After a
                // lost connection the library's own reconnection runs; only a disconnect by the
                // server, which the library does not retry, is reconnected here, on the next frame.
                mainThreadActions.Enqueue(() =>
                {
                    if (JalveLinUIManager.instance != null) JalveLinUIManager.instance.ShowLoading(true);
                    if (e != DisconnectReason.IOServerDisconnect) return;

                    Debug.Log("🔄 Attempting auto reconnect...");
                    socket.ConnectAsync();
                });
            };

            // Reconnected — hide the loading overlay and request the latest winners.
            socket.OnReconnected += (sender, attempt) =>
            {
                Debug.Log($"🟢 Reconnected to Socket.IO server! Attempt © {attempt}");
                mainThreadActions.Enqueue(() =>
                {
                    if (JalveLinUIManager.instance != null) JalveLinUIManager.instance.ShowLoading(false);
                    // EventStartPoint is a prefix on every game event name. The reply comes back
                    // through the lastTenWinners handler, which restores the bet state from the
                    // server's current phase.
                    var winnersEvent = GS.instance.EventStartPoint + "lastTenWinners";
                    socket.Emit(winnersEvent);
                });
            };

            // Errors
            socket.OnError += (sender, e) =>
            {
                Debug.LogError($"❌ Socket.IO Error: {e}");
            };

            // Register all server events
            RegisterEvents();

            // Connect
            try
            {
                // Only an exception from this first connect is caught here; later retries are
                // governed by the reconnection options set above.
                await socket.ConnectAsync();
            }
            catch (Exception ex)
            {
                Debug.LogError($"❌ Connection failed: {ex.Message}");
            }
        }
        /// <summary>
        /// Runs queued closures in the order they were enqueued. The loop keeps going until the
        /// queue is empty, so closures added while it drains also run this frame.
        /// </summary>
        private void Update()
        {
            while (mainThreadActions.TryDequeue(out var action))
            {
                action?.Invoke();
            }
        }
        /// <summary>
        /// Awaits a graceful disconnect only when connected, then disposes and clears the socket.
        /// Any exception is swallowed so that teardown never throws.
        /// </summary>
        private async void OnDestroy()
        {
            try
            {
                if (socket != null)
                {
                    if (socket.Connected) await socket.DisconnectAsync();

                    socket.Dispose();
                    socket = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does the same teardown as OnDestroy. Once the socket has been cleared, the null check
        /// makes a later call do nothing.
        /// </summary>
        private async void OnApplicationQuit()
        {
            try
            {
                if (socket != null)
                {
                    if (socket.Connected) await socket.DisconnectAsync();

                    socket.Dispose();
                    socket = null;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        // Request last bet
        public void GetUserLastBid(int clickCount)
        {
            // When offline, the request is never sent, so the bet manager rolls back the click it
            // already counted. When online, the answer arrives later as userLastBidResponse.
            if (socket == null || !socket.Connected)
            {
                Debug.LogWarning("[JalveLinSocketManager] Cannot request previous bet - socket not connected.");
                EasyUI.Toast.Toast.Show("Connection lost. Please try again.", 1.5f);
                if (JalveLinBetManager.instance != null)
                {
                    JalveLinBetManager.instance.RollbackPreviousBetClick();
                }
                return;
            }

            var request = new PreviousBetRequest { clickCount = clickCount };
            GameLog.Log($"EMIT {GS.instance.EventStartPoint}getUserLastBid {{ clickCount: {clickCount} }}");
            socket.Emit(GS.instance.EventStartPoint + "getUserLastBid", request);
        }

        // Can be called from any button or UI event
        public async void Disconnect()
        {
            // Closes only a connected socket. Errors are logged rather than rethrown, because an
            // exception escaping an async void method would surface on Unity's context.
            try
            {
                if (socket != null && socket.Connected)
                    await socket.DisconnectAsync();
            }
            catch (Exception e)
            {
                Debug.LogWarning("?? Manual disconnect error: " + e.Message);
            }
        }

        public async void Connect()
        {
            try
            {
                // Does nothing after teardown has set the socket to null; a new socket is only
                // built in Start.
                if (socket != null && !socket.Connected)
                    await socket.ConnectAsync();
            }
            catch (Exception e)
            {
                Debug.LogError("? Manual connection failed: " + e.Message);
            }
        }

        // Centralized server event registration
        private void RegisterEvents()
        {
            // Registered under a fixed name without the EventStartPoint prefix, unlike every other
            // event here. Only a payload with forceLogout true is acted on, and a parse failure is
            // logged and dropped.
            socket.On("device-forceLogout", response =>
            {
                Debug.Log("🔔 [JalveLin] Received device-forceLogout socket event: " + response.ToString());
                try
                {
                    var logoutData = response.GetValue<ForceLogoutData>(0);
                    if (logoutData.forceLogout)
                    {
                        mainThreadActions.Enqueue(() =>
                        {
                            GS.instance.HandleForceLogout(logoutData);
                        });
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Error parsing device-forceLogout in JalveLin: " + e);
                }
            });

            socket.On(GS.instance.EventStartPoint + "welcome", (response) =>
            {
                // The payload is never read; the event's arrival alone hides the overlay.
                Debug.Log("?? welcome");
                mainThreadActions.Enqueue(() =>
                {
                    if (JalveLinUIManager.instance != null) JalveLinUIManager.instance.ShowLoading(false);
                });
            });

            // Timer update
            socket.On(GS.instance.EventStartPoint + "timerUpdate", response =>
            {
                try
                {
                    // Parsing happens before anything is enqueued, so a malformed payload is
                    // logged here and never reaches the UI. Each valid update also plays the
                    // per-second tick sound.
                    var data = response.GetValue<TimerData>(0);
                    mainThreadActions.Enqueue(() =>
                    {
                        if (JalveLinUIManager.instance != null)
                            JalveLinUIManager.instance.UpdateServerTimer(data.timeLeft);
                        if (SoundManager.instance != null)
                            SoundManager.instance.PlaySecond();
                    });
                    
                }
                catch (Exception e)
                {
                    Debug.LogError("? TimerUpdate Parse Error: " + e.Message);
                }
            });

            // Winner preview (Play Spin)
            socket.On(GS.instance.EventStartPoint + "playSpin", response =>
            {
                try
                {
                    var data = response.GetValue<WinnerPreviewData>(0);
                    debugWinnerPreview = data;
                    mainThreadActions.Enqueue(() =>
                    {
                        // The wheel is looked up on each event, so a scene without a
                        // JalveLinWheelManager simply skips the spin.
                        var wheel = GameObject.FindAnyObjectByType<JalveLinWheelManager>();
                        if (wheel != null)
                        {
                            wheel.WheelResultVal = data.winningNumber;
                            wheel.Spin();
                        }
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError("? WinnerPreview Parse Error: " + e.Message);
                }
            });

            // Round result
            socket.On(GS.instance.EventStartPoint + "roundResult", response =>
            {
                try
                {
                    var data = response.GetValue<RoundResultData>(0);
                    // Round results are only logged. Wheel and balance changes come from the
                    // playSpin and balanceUpdate handlers.
                    mainThreadActions.Enqueue(() => { Debug.Log("?? Round Result: " + data.winningNumber); });
                }
                catch (Exception e)
                {
                    Debug.LogError("? RoundResult Parse Error: " + e.Message);
                }
            });

            // New round
            socket.On(GS.instance.EventStartPoint + "newRound", response =>
            {
                try
                {
                    var data = response.GetValue<NewRoundData>(0);
                    // Reopens betting for the new round: buttons are enabled, submitted bets
                    // cleared and visuals reset. ResetPreviousBetForNewRound then sets the
                    // previous-bet state from isCheckLastBid.
                    mainThreadActions.Enqueue(() =>
                    {
                        if (SoundManager.instance != null)
                            SoundManager.instance.PlayNewRound();
                            
                        if (JalveLinBetManager.instance != null)
                        {
                            JalveLinBetManager.instance.ManageBetButtons(true);
                            JalveLinBetManager.instance.IsCanBet = true;
                            JalveLinBetManager.instance.SubmittedBetData.Clear();
                            JalveLinBetManager.instance.ResetAllBetButtons(); // Clear visuals!
                        }

                        if (JalveLinBetManager.instance != null)
                        {
                            JalveLinBetManager.instance.ResetPreviousBetForNewRound(data.isCheckLastBid);
                        }

                        if (JalveLinUIManager.instance != null)
                        {
                            JalveLinUIManager.instance.UpdateLastWinRounds(data.lastTenWinners);

                            // Disable Bet OK button at start of new round if server says it's already placed
                            if (data.isCheckLastBid)
                            {
                                JalveLinUIManager.instance.BetOkButton.gameObject.SetActive(false);
                            }
                        }

                        debugNewRound.lastTenWinners = data.lastTenWinners;
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError("? NewRound Parse Error: " + e.Message);
                }
            });

            // Last ten winners
            socket.On(GS.instance.EventStartPoint + "lastTenWinners", response =>
            {
                try
                {
                    // Arrives after the request sent on reconnect, among other times, and resyncs
                    // bet availability with the server's phase.
                    var res = response.GetValue<LastTenWinnersResponse>(0);
                    mainThreadActions.Enqueue(() =>
                    {
                        // During calculating/playSpin/hold/autosubmit, block betting immediately
                        if (res.data.currentPhase == "calculating" ||
                            res.data.currentPhase == "playSpin" ||
                            res.data.currentPhase == "hold" ||
                            res.data.currentPhase == "autosubmit")
                        {
                            if (JalveLinBetManager.instance != null)
                            {
                                JalveLinBetManager.instance.IsCanBet = false;
                                JalveLinBetManager.instance.ManageBetButtons(false);
                            }
                        }
                        else if (res.data.currentPhase == "bidding")
                        {
                            if (JalveLinBetManager.instance != null)
                            {
                                JalveLinBetManager.instance.IsCanBet = true;
                                JalveLinBetManager.instance.ManageBetButtons(true);
                            }
                        }

                        if (JalveLinUIManager.instance != null)
                            JalveLinUIManager.instance.UpdateLastWinRounds(res.data.lastTenWinners);
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError("? lastTenWinners Parse Error ? " + e.Message);
                }
            });

            // Phase change
            socket.On(GS.instance.EventStartPoint + "phaseChange", response =>
            {
                try
                {
                    var data = response.GetValue<PhaseChangeData>(0);
                    mainThreadActions.Enqueue(() =>
                    {
                        // Disable bet buttons by default
                        if (JalveLinBetManager.instance != null)
                            JalveLinBetManager.instance.ManageBetButtons(false);

                        if (data.phase == "calculating" ||
                            data.phase == "playSpin" ||
                            data.phase == "hold" ||
                            data.phase == "autosubmit")
                        {
                            if (JalveLinBetManager.instance != null)
                            {
                                JalveLinBetManager.instance.IsCanBet = false;
                                JalveLinBetManager.instance.ResetPreviousBetForNewRound(false);
                            }

                            var wheel = GameObject.FindAnyObjectByType<JalveLinWheelManager>();
                            if (wheel != null)
                            {
                                // The joker flag on the wheel is refreshed on each change into one
                                // of the closed phases.
                                wheel.IsJokerRound = data.isJoker;
                            }
                            // Re-activate Bet OK button
                            if (JalveLinUIManager.instance != null)
                                JalveLinUIManager.instance.BetOkButton.gameObject.SetActive(true);

                            // Autosubmit phase: place the current bet
                            if (data.phase == "autosubmit" && JalveLinApiManager.instance != null && JalveLinBetManager.instance != null)
                            {
                                // Sends whatever BetData holds at that moment through the API
                                // manager. Both managers must exist; otherwise nothing is placed.
                                JalveLinApiManager.instance.CallPlaceBid(JalveLinBetManager.instance.BetData);
                            }

                            if (JalveLinBetManager.instance != null)
                            {
                                // Disable bet buttons
                                JalveLinBetManager.instance.ManageBetButtons(false);
                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError("? PhaseChange Parse Error: " + e.Message);
                }
            });

            socket.On(GS.instance.EventStartPoint + "balanceUpdate", response =>
            {
                try
                {
                    var balanceUpdate = response.GetValue<BalanceUpdateData>(0);
                    
                    mainThreadActions.Enqueue(() =>
                    {
                        // Only a round_won update triggers a balance fetch. Updates of any other
                        // type are parsed and then ignored.
                        if (balanceUpdate.data.type == "round_won") // Fetch balance after Round won
                        {
                            if (JalveLinApiManager.instance != null)
                            {
                                JalveLinApiManager.instance.CallWinningBalanceAPI();
                            }                        
                        }
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError("? balanceUpdate Parse Error: " + e.Message);
                }
            });

            // Previous-bid response (Request Last Bid)
            socket.On(GS.instance.EventStartPoint + "userLastBidResponse", response =>
            {
                try
                {
                    // Diagnostic: dump the raw response so the next failure is self-explanatory.
                    GameLog.Log("RAW userLastBidResponse => " + response.ToString());

                    var res = response.GetValue<PreviousBetResponse>(0);
                    mainThreadActions.Enqueue(() =>
                    {
                        ApplyPreviousBetResponse(res);
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError("? userLastBidResponse Parse Error ? " + e.Message);
                    // A reply that fails to parse undoes the click on the main thread, just as a
                    // rejected reply does in ApplyPreviousBetResponse.
                    mainThreadActions.Enqueue(() =>
                    {
                        if (JalveLinBetManager.instance != null) JalveLinBetManager.instance.RollbackPreviousBetClick();
                    });
                }
            });

        }

        // Single resolution point for a previous-bid response. Handles:
        //   - Rejection            (success=false)
        //   - Empty history        (no bets resolvable)
        //   - No earlier bid left  (hasLastBid=false) so we hide the button
        private void ApplyPreviousBetResponse(PreviousBetResponse res)
        {
            var bm = JalveLinBetManager.instance;
            if (bm == null) return;

            // A null or unsuccessful reply rolls the click back, so the bet manager's click count
            // only advances on a usable answer.
            if (res == null || !res.success)
            {
                Debug.LogWarning("[JalveLinSocketManager] Previous bet request failed: " + (res != null ? res.message : "null response"));
                EasyUI.Toast.Toast.Show("Could not load previous bet. Please try again.", 1.5f);
                bm.RollbackPreviousBetClick();
                return;
            }

            // An empty or null bet list means nothing further back remains. The history is then
            // marked exhausted instead of the click being rolled back.
            var bets = res.ResolveBets();
            if (bets == null || bets.Count == 0)
            {
                GameLog.Log("PrevBet REJECTED: response parsed but carried no bets. msg=" + res.message);
                EasyUI.Toast.Toast.Show("No older bet found.", 1.5f);
                bm.OnPreviousBetHistoryExhausted();
                return;
            }

            // The bets are applied before the hasLastBid check, so the oldest available bet is
            // still shown even when the button is about to be hidden.
            bm.ApplyPreviousBet(bets);

            // If there's still an earlier bid in the history, hasLastBid stays true and the
            // button remains; otherwise we explicitly hide it so the player can place a fresh bid.
            if (!res.ResolveHasLastBid())
            {
                bm.IsPreviousBetAvailable = false;
                bm.ApplyPreviousBetButtonState();
            }
        }
    }
}
