// Jobs 9-13: a JalveLin round, stakes and Bet OK, the previous bet, Take, F11 and click sounds.
using System.Linq;
using UnityEngine;
using Xunit;

namespace ElroDex.Tests
{
    /// <summary>
    /// Plays JalveLin rounds on the slots screen: staking by click and key, caps and balance
    /// checks, Bet OK, the previous bet, Take, F11 and click sounds.
    /// </summary>
    public class JalveLinTests : GameTest
    {
        private const string Game = "Canvas/Game/";
        private const string Balance = "Canvas/Game/TopBar/Balance";

        public JalveLinTests(ServerFixture server) : base(server) { }

        /// <summary>Logs in, plays LuckySpin and waits for the balance the server holds.</summary>
        private void EnterJalveLin(string acnumber, string password, string coins)
        {
            ToLoginPage();
            LogIn(acnumber, password);
            // No tile is clicked; the dashboard starts with LuckySpin checked, so Play opens its
            // slots screen.
            Click("Canvas/Home/PlayButton");
            // coins is compared as text, so callers pass the string the top bar shows.
            WaitFor(() => Text(Balance) == coins, "the JalveLin screen with the balance");
        }

        /// <summary>Waits for betting to close and open again: the start of a fresh round.</summary>
        private static void WaitForNewRound()
        {
            // Shown is checked first because Interactable would throw on a missing slot; a missing
            // slot must not count as closed betting.
            WaitFor(() => Shown(Game + "Slots/Slot1") && !Interactable(Game + "Slots/Slot1"), "betting to close", 12);
            WaitFor(() => Interactable(Game + "Slots/Slot1"), "a new round", 12);
        }

        /// <summary>
        /// The rim's z rotation in degrees, in the range 0 to 360 that eulerAngles gives.
        /// </summary>
        private static float RimAngle()
        {
            return Find(Game + "Wheel/Rim").transform.eulerAngles.z;
        }

        [Fact]
        public void Round_opens_betting_locks_it_by_phase_and_spins_to_the_servers_number()
        {
            var account = Server.Register();
            EnterJalveLin(account.acnumber, account.password, "1000");
            WaitForNewRound();
            // The 5 key stakes on Slot5; with no chip chosen, the amount shown is 1.
            EngineHost.PressKey("5");
            EngineHost.RunFrame();
            Assert.Equal("1", Text(Game + "Slots/Slot5/Amount"));

            int seen = Server.Events.Count;
            WaitFor(() => !Interactable(Game + "Slots/Slot1"), "the phase to lock betting", 8);
            // Once the phase has locked betting, the 3 key adds nothing and Slot3 stays 0.
            EngineHost.PressKey("3");
            EngineHost.RunFor(0.1f);
            Assert.Equal("0", Text(Game + "Slots/Slot3/Amount"));

            WaitFor(() => Server.EventsNamed("playSpin", seen).Count > 0, "the server's spin", 8);
            // The rim must stop at number × 36 degrees, e.g. 7 → 252.
            int number = (int)Server.EventsNamed("playSpin", seen)[0]["winningNumber"];
            // still counts consecutive polls whose angle moved under 0.001°, using DeltaAngle to
            // handle the 0/360 wrap. Ten still polls within 0.01° of the target count as a stop.
            int still = 0;
            float last = RimAngle();
            WaitFor(() =>
            {
                float angle = RimAngle();
                still = Mathf.Abs(Mathf.DeltaAngle(angle, last)) < 0.001f ? still + 1 : 0;
                last = angle;
                return still >= 10 && Mathf.Abs(Mathf.DeltaAngle(angle, number * 36f)) < 0.01f;
            }, "the wheel to stop on " + number, 8);
        }

        [Fact]
        public void Stakes_respect_cap_and_balance_Cancel_clears_and_Bet_OK_takes_the_coins()
        {
            // The seed account with 10000 coins: enough to reach the per-number cap. Only this test bets with it.
            EnterJalveLin("1000000001", "allgames1", "10000");
            const int coins = 10000;
            WaitForNewRound();

            // One 5000 chip fills Slot1 to the per-number cap, so the extra 1 below is refused
            // with a toast.
            Click(Game + "Chips/Chip5000");
            Click(Game + "Slots/Slot1");
            Assert.Equal("5000", Text(Game + "Slots/Slot1/Amount"));
            Click(Game + "Chips/Chip1");
            Click(Game + "Slots/Slot1");
            Assert.Equal("5000", Text(Game + "Slots/Slot1/Amount"));
            Assert.True(ToastSeen("Maximum bet on one number is 5000."));
            // Only the accepted 5000 leaves the shown balance: 10000 − 5000.
            Assert.Equal((coins - 5000).ToString(), Text(Balance));

            // Slot2 takes the remaining 5000, leaving 0, so Slot3 is refused for insufficient
            // balance.
            Click(Game + "Chips/Chip5000");
            Click(Game + "Slots/Slot2");
            Click(Game + "Slots/Slot3");
            Assert.True(ToastSeen("Insufficient Balance!"));
            Assert.Equal("0", Text(Game + "Slots/Slot3/Amount"));

            // Cancel clears every staged slot and gives the full 10000 back to the display.
            Click(Game + "CancelButton");
            Assert.Equal("0", Text(Game + "Slots/Slot1/Amount"));
            Assert.Equal("0", Text(Game + "TotalBet"));
            Assert.Equal(coins.ToString(), Text(Balance));

            Click(Game + "Chips/Chip100");
            Click(Game + "Slots/Slot7");
            Assert.Equal((coins - 100).ToString(), Text(Balance));
            // After Bet OK the server balance is 9900, and the staged total goes back to 0.
            Click(Game + "BetOkButton");
            WaitFor(() => ToastSeen("Bid placed successfully"), "the bid accepted");
            WaitFor(() => Text(Balance) == (coins - 100).ToString() && Text(Game + "TotalBet") == "0", "the server's balance");
        }

        [Fact]
        public void Previous_bet_is_offered_and_applied_in_the_next_round()
        {
            var account = Server.Register();
            EnterJalveLin(account.acnumber, account.password, "1000");
            WaitForNewRound();
            Click(Game + "Chips/Chip10");
            Click(Game + "Slots/Slot3");
            Click(Game + "BetOkButton");
            WaitFor(() => ToastSeen("Bid placed successfully"), "the bid accepted");
            // Previous stays hidden in the round its bet was placed in.
            Assert.False(Shown(Game + "PreviousButton"));

            WaitFor(() => Shown(Game + "PreviousButton") && Interactable(Game + "PreviousButton"), "the previous-bet button next round", 15);
            Click(Game + "PreviousButton");
            WaitFor(() => Text(Game + "Slots/Slot3/Amount") == "10", "the previous bet staged");
            Assert.Equal("10", Text(Game + "TotalBet"));
            // 1000 − 10 from the first round − 10 staged now = 980.
            Assert.Equal("980", Text(Balance));

            // A disconnect asked for stays: no phase event comes to close betting.
            Object.FindAnyObjectByType<ElroDex.JalveLin.JalveLinSocketManager>().Disconnect();
            // Until returns false on timeout instead of failing the test. Here, six seconds with
            // betting still open is the expected outcome.
            Assert.False(Until(() => !Interactable(Game + "Slots/Slot1"), 6), "betting closed after Disconnect");
        }

        [Fact]
        public void Take_claims_the_winnings()
        {
            var account = Server.Register();
            EnterJalveLin(account.acnumber, account.password, "1000");
            WaitForNewRound();
            Click(Game + "Chips/Chip10");
            // A 10 chip on every slot 0 to 9 guarantees a win: 90 in winnings, then 1000 − 100 +
            // 90 = 990 after Take.
            for (int n = 0; n <= 9; n++)
                Click(Game + "Slots/Slot" + n);
            Click(Game + "BetOkButton");
            WaitFor(() => Shown(Game + "TakeButton"), "the Take button after a win", 15);
            Assert.Equal("90", Text("Canvas/Game/TopBar/Winnings"));

            Click(Game + "TakeButton");
            WaitFor(() => Text(Balance) == "990" && !Shown(Game + "TakeButton"), "the winnings added to the balance");
            // After Take, the server must report no pending winnings.
            Assert.Equal(0, (int)Server.Call("GET", "api/users/winning-balance", null, GS().LoginData.token).body["data"]["pendingWinningCoins"]);
        }

        /// <summary>
        /// Shorthand for the GS singleton, used for the token in the Take test.
        /// </summary>
        private static ElroDex.Core.GS GS() => ElroDex.Core.GS.instance;

        [Fact]
        public void F11_toggles_fullscreen_and_plain_buttons_click()
        {
            var account = Server.Register();
            EnterJalveLin(account.acnumber, account.password, "1000");
            // finally restores a windowed 1920×1080 mode even if a check fails, so later tests do
            // not start in full screen.
            try
            {
                EngineHost.PressKey("f11");
                EngineHost.RunFrame();
                Assert.True(Screen.fullScreen);
                Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);
                EngineHost.PressKey("f11");
                EngineHost.RunFrame();
                Assert.False(Screen.fullScreen);
                Assert.Equal(1280, Screen.width);
            }
            finally
            {
                Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
            }

            // sounds lists the one-shot clips of the SoundManager's AudioSource. Counting after
            // 0.3 s means only the stake button's click is counted as new.
            var sounds = Find("SoundManager").GetComponent<AudioSource>().oneShots;
            EngineHost.RunFor(0.3f);
            int before = sounds.Count(c => c.name == "Click");
            Click(Game + "StakeButton");
            Assert.True(Shown(Game + "SelectBetPanel"));
            // Exactly one more Click clip, and the press also opens the bet panel.
            Assert.Equal(before + 1, sounds.Count(c => c.name == "Click"));
        }
    }
}
