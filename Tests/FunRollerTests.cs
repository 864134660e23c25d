// Jobs 14-17: the FunRoller table, submitting bets, a round, Take.
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ElroDex.Tests
{
    /// <summary>
    /// Drives the FunRoller table: placing and cancelling bets, submitting them, a full round's
    /// spin and reset, and claiming winnings.
    /// </summary>
    public class FunRollerTests : GameTest
    {
        /// <summary>
        /// Board and Table end with a slash, so spot names are appended to them directly.
        /// </summary>
        private const string Board = "Canvas/Game/Board/";
        private const string Table = "Canvas/Game/Board/Table/";
        /// <summary>
        /// Total is the summed stake text on the table; Balance is the coins shown in the top bar.
        /// </summary>
        private const string Total = "Canvas/Game/Board/Buttons/TotalBit/Value";
        private const string Balance = "Canvas/Game/TopBar/Balance";

        public FunRollerTests(ServerFixture server) : base(server) { }

        /// <summary>A fresh account in FunRoller at the start of a round.</summary>
        private (string acnumber, string password, string token, JObject data) EnterFunRollerRound()
        {
            var account = Server.Register();
            ToLoginPage();
            LogIn(account.acnumber, account.password);
            // A fresh account has every game, so the FunRoller tile is there to select before
            // Play.
            Click("Canvas/Home/FunRoller");
            Click("Canvas/Home/PlayButton");
            WaitFor(() => Text(Balance) == "1000", "the FunRoller screen with the balance");
            // Waiting for betting to close and then reopen puts the test at the start of a full
            // round rather than partway through one.
            WaitFor(() => !Interactable(Table + "Number/1"), "betting to close", 12);
            WaitFor(() => Interactable(Table + "Number/1"), "a new round", 12);
            return account;
        }

        /// <summary>
        /// Chooses the chip, then clicks the spot. Each Click runs one frame.
        /// </summary>
        private void Bet(int chip, string spot)
        {
            Click(Board + "Coin/Chip" + chip);
            Click(Table + spot);
        }

        /// <summary>
        /// Reads the coins the server holds, apart from what the client displays.
        /// </summary>
        private int Coins(string token)
        {
            return (int)Server.Call("GET", "api/users/profile", null, token).body["data"]["user"]["coins"];
        }

        /// <summary>
        /// Counts exact matches, so repeated identical toasts can be told apart; ToastSeen only
        /// tests for a substring.
        /// </summary>
        private int ToastCount(string text)
        {
            return EngineHost.Toasts.Count(t => t == text);
        }

        /// <summary>
        /// 0 and 00 sit under zeroColumn and every other number under Number, e.g. "00" →
        /// Table/zeroColumn/00 and "17" → Table/Number/17.
        /// </summary>
        private static string Cell(string number)
        {
            return Table + (number == "0" || number == "00" ? "zeroColumn/" : "Number/") + number;
        }

        [Fact]
        public void Table_places_number_split_and_outside_bets_caps_cancels_and_writes_the_payload()
        {
            EnterFunRollerRound();
            Bet(10, "Number/17");
            Bet(50, "GeneratedHotspots/SPLIT_17_20");
            Bet(100, "Bottom/Red");
            // 10 + 50 + 100 = 160 staked, and the shown balance drops to 1000 − 160 = 840 before
            // any submit.
            Assert.Equal("160", Text(Total));
            Assert.Equal("840", Text(Balance));

            // 17 already holds 10, so a 5000 chip would pass the per-spot cap. It is refused with
            // a toast, and the total stays 160.
            Bet(5000, "Number/17");
            Assert.True(ToastSeen("Maximum bet on one spot is 5000."));
            Assert.Equal("160", Text(Total));

            // Rereads funroller-bets.json from the test's data folder on every call, so each check
            // sees the latest write.
            JArray Bets() => (JArray)JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "funroller-bets.json")))["bets"];
            // Each bet is flattened to type:values:amount, e.g. SPLIT:17,20:50, in placement
            // order.
            Assert.Equal(new[] { "NUMBER:17:10", "SPLIT:17,20:50", "COLOR:RED:100" },
                Bets().Select(b => b["betType"] + ":" + string.Join(",", b["betValues"]) + ":" + b["amount"]).ToArray());

            // CancelSpecific removes the last bet, the 100 on Red: the total goes from 160 to 60
            // and two bets remain.
            Click(Board + "Buttons/CancelSpecific");
            Assert.Equal("60", Text(Total));
            Assert.Equal(2, Bets().Count);
            // Cancel clears every bet, brings the balance back to 1000 and writes an empty list.
            Click(Board + "Buttons/Cancel");
            Assert.Equal("0", Text(Total));
            Assert.Equal("1000", Text(Balance));
            Assert.Empty(Bets());
        }

        [Fact]
        public void Bet_OK_is_confirmed_pending_bets_autosubmit_and_Previous_repeats_the_round()
        {
            var account = EnterFunRollerRound();
            Bet(10, "Number/17");
            // Bet OK sends the staged bet now, and the server then holds 1000 − 10 = 990.
            Click(Board + "Buttons/BetOk");
            WaitFor(() => ToastCount("Bets placed successfully") == 1, "the bet confirmed");
            Assert.Equal(990, Coins(account.token));

            // This bet is not sent by hand; the server's autosubmit must send it, taking the coins
            // to 980.
            Bet(10, "Bottom/Red");
            WaitFor(() => ToastCount("Bets placed successfully") == 2, "the pending bet sent at autosubmit", 8);
            Assert.Equal(980, Coins(account.token));

            // At the result the Previous button shows but stays disabled until betting opens in
            // the next round.
            WaitFor(() => Shown(Board + "Buttons/Previous"), "the repeat button at the result", 10);
            Assert.False(Interactable(Board + "Buttons/Previous"));
            WaitFor(() => Shown(Board + "Buttons/Previous") && Interactable(Table + "Number/1"), "the repeat button next round", 15);
            // Previous resubmits last round's two bets of 10: 980 − 20 = 960, and the table total
            // reads 20.
            Click(Board + "Buttons/Previous");
            WaitFor(() => ToastCount("Bets placed successfully") == 3, "the previous round resubmitted");
            Assert.Equal(960, Coins(account.token));
            Assert.Equal("20", Text(Total));
        }

        [Fact]
        public void Round_spins_shows_and_highlights_the_number_then_resets_with_the_last_winners()
        {
            EnterFunRollerRound();
            Bet(10, "Number/17");
            Click(Board + "Buttons/BetOk");
            WaitFor(() => ToastSeen("Bets placed successfully"), "the bet confirmed");
            // Events broadcast from here on are the only ones searched below.
            int seen = Server.Events.Count;

            WaitFor(() => Server.EventsNamed("ro-playSpin", seen).Count > 0, "the server's spin", 10);
            // FunRoller numbers are strings, which keeps "00" distinct from "0" in Cell.
            string number = (string)Server.EventsNamed("ro-playSpin", seen)[0]["winningNumber"];
            // The shader float _PixelOffsetTexels is above 0 while the wheel spins and exactly 0
            // once it stops.
            Material wheel = Find("Canvas/Game/Wheel/Diamond").GetComponent<Image>().material;
            WaitFor(() => Shown("Canvas/Game/WheelZoom") && wheel.GetFloat("_PixelOffsetTexels") > 0f, "the wheel spinning");
            WaitFor(() => Text("Canvas/Game/Wheel/Result") == number && wheel.GetFloat("_PixelOffsetTexels") == 0f, "the wheel stopped on the number", 5);
            // The winning cell counts as lit in either of these two colours.
            Color32[] lit = { new Color32(255, 230, 0, 255), new Color32(0, 255, 15, 255) };
            WaitFor(() => lit.Contains((Color32)Find(Cell(number)).GetComponent<Image>().color), "the winning cell lit", 5);

            WaitFor(() => Server.EventsNamed("ro-newRound", seen).Count > 0, "the next round", 8);
            // The next round's lastTenWinners must end with this round's number.
            JArray winners = (JArray)Server.EventsNamed("ro-newRound", seen)[0]["lastTenWinners"];
            // After the reset the total is 0, the zoom view is gone and the lit cell is white
            // again.
            WaitFor(() => Text(Total) == "0" && !Shown("Canvas/Game/WheelZoom"), "the table reset");
            Assert.Equal(Color.white, Find(Cell(number)).GetComponent<Image>().color);
            Assert.Equal(number, (string)winners.Last);
            // Winner i must appear in LastWins/Win i, in the same order.
            for (int i = 0; i < winners.Count; i++)
                Assert.Equal((string)winners[i], Text("Canvas/Game/LastWins/Win" + i));
        }

        [Fact]
        public void Take_claims_the_winnings()
        {
            var account = EnterFunRollerRound();
            // Red or Black covers every number except 0 and 00, which have their own bets, so any
            // result is a win.
            Bet(10, "zeroColumn/0");
            Bet(10, "zeroColumn/00");
            Bet(10, "Bottom/Red");
            Bet(10, "Bottom/Black");
            Click(Board + "Buttons/BetOk");
            WaitFor(() => Shown("Canvas/Game/TopBar/TakeButton"), "the Take button after a win", 15);
            int won = int.Parse(Text("Canvas/Game/TopBar/Winnings"));
            // The winnings come to either 20 or 360, depending on the drawn number.
            Assert.True(won == 20 || won == 360, "winnings " + won);

            // A Take tapped offline shows the popup and claims nothing; after Reconnect it is shown again.
            EngineHost.Offline = true;
            Click("Canvas/Game/TopBar/TakeButton");
            const string alert = "Canvas/InternetAlertPopup(Clone)";
            WaitFor(() => Shown(alert) && Find(alert + "/Panel/ReconnectButton").transform.localScale.x > 0.99f, "the internet alert");
            EngineHost.Offline = false;
            Click(alert + "/Panel/ReconnectButton");
            WaitFor(() => Shown("Canvas/Game/TopBar/TakeButton"), "the Take button after Reconnect", 5);
            // The server still holds 1000 − 40 = 960, so the offline Take claimed nothing.
            Assert.Equal(960, Coins(account.token));

            Click("Canvas/Game/TopBar/TakeButton");
            // The second Take must add the winnings to both the shown and the server balance and
            // hide the button.
            WaitFor(() => Text(Balance) == (960 + won).ToString() && !Shown("Canvas/Game/TopBar/TakeButton"), "the winnings in the balance");
            Assert.Equal(960 + won, Coins(account.token));
        }
    }
}
