// Jobs 1-8: splash, update popup, login, registration, dashboard, routing, popups, session end.
using ElroDex.Core;
using ElroDex.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ElroDex.Tests
{
    public class DashTests : GameTest
    {
        /// <summary>
        /// xUnit passes in the run-wide ServerFixture through the "game" collection. The GameTest
        /// constructor then resets the engine and points ELRODEX_DATA_DIR at a new temp folder, so
        /// each test starts as a fresh install.
        /// </summary>
        public DashTests(ServerFixture server) : base(server) { }

        [Fact]
        public void Splash_loads_the_dashboard_or_waits_offline_for_Reconnect()
        {
            StartGame();
            // The first start is online and must reach the login page within 12 s.
            WaitFor(() => Shown("Canvas/LoginPage"), "the dashboard's login page", 12);

            // Reset discards the first run's scenes so the next StartGame begins at Splash again.
            // DataDir is left as it is.
            EngineHost.Reset();
            EngineHost.Offline = true;
            StartGame();
            const string alert = "Canvas/InternetAlertPopup(Clone)";
            // Waits until the Reconnect button's x scale has passed 0.99, that is until it is full
            // size, before clicking it.
            WaitFor(() => Shown(alert) && Find(alert + "/Panel/ReconnectButton").transform.localScale.x > 0.99f, "the internet alert");
            Click(alert + "/Panel/ReconnectButton");
            // A Reconnect pressed while still offline must leave the game on the splash after 1.5
            // s of engine time, with no login page object at all.
            EngineHost.RunFor(1.5f);
            Assert.True(Shown("Canvas/Splash"), "still on the splash while offline");
            Assert.Null(Find("Canvas/LoginPage"));

            // Back online, the engine runs 0.4 s before Reconnect is clicked again, and the login
            // page must then appear within 12 s.
            EngineHost.Offline = false;
            EngineHost.RunFor(0.4f);
            Click(alert + "/Panel/ReconnectButton");
            WaitFor(() => Shown("Canvas/LoginPage"), "the dashboard after Reconnect", 12);
        }

        [Fact]
        public void Update_popup_shows_once_per_install_and_runs_to_100_percent()
        {
            // Offline keeps the splash (and the popup over it) on screen for the whole update.
            EngineHost.Offline = true;
            StartGame();
            const string popup = "AppUpdatePopup(Clone)";
            // The popup must first read 0%, so the test starts from the untouched state before
            // Update is pressed.
            WaitFor(() => Shown(popup) && Text(popup + "/Panel/ProgressText") == "0%", "the update popup");
            Click(popup + "/Panel/UpdateButton");
            // Click runs one frame, so the Update button must already be disabled on that frame.
            Assert.False(Interactable(popup + "/Panel/UpdateButton"));
            // Both 50% and 51% are accepted, so the check does not depend on which frame the
            // half-way value is read on.
            WaitFor(() => Text(popup + "/Panel/ProgressText") == "50%" || Text(popup + "/Panel/ProgressText") == "51%", "progress half way", 5);
            // Shown only turns false here because the popup is inactive; its object still exists,
            // so its final text and a bar fill of exactly 1 can be read below.
            WaitFor(() => !Shown(popup), "the popup closing itself at 100 %", 5);
            Assert.Equal("Update Complete!", Text(popup + "/Panel/ProgressText"));
            Assert.Equal(1f, Find(popup + "/Panel/ProgressBar").GetComponent<Image>().fillAmount);

            // Restart keeps the data folder, so a second start on the same install must not create
            // the popup at all.
            Restart();
            EngineHost.RunFor(0.5f);
            Assert.Null(Find(popup));
        }

        [Fact]
        public void Login_checks_the_account_number_then_the_password_then_logs_in()
        {
            // A fresh account over REST, so this test shares no login state with the others.
            var account = Server.Register();
            ToLoginPage();

            // Nine characters of the account number must give the length error under the account
            // field.
            Type("Canvas/LoginPage/AccountInput", account.acnumber.Substring(0, 9));
            Type("Canvas/LoginPage/PasswordInput", account.password);
            Click("Canvas/LoginPage/LoginButton");
            Assert.Equal("Please enter atleast 10 characters", Text("Canvas/LoginPage/AccountError"));

            Type("Canvas/LoginPage/AccountInput", account.acnumber);
            // A correct account number with a wrong password gets the server's toast and stays on
            // the login page.
            Type("Canvas/LoginPage/PasswordInput", "wrongpass");
            Click("Canvas/LoginPage/LoginButton");
            WaitFor(() => ToastSeen("Invalid password"), "the wrong-password toast");
            Assert.True(Shown("Canvas/LoginPage"));

            Type("Canvas/LoginPage/PasswordInput", account.password);
            // Only the enter key submits here; there is no Login click. The dashboard must show
            // this account.
            EngineHost.PressKey("enter");
            WaitFor(() => !Shown("Canvas/LoginPage") && Text("Canvas/Home/AccountId") == account.acnumber, "the dashboard");
            // The saved login JSON must hold the account number after a successful login.
            Assert.Contains(account.acnumber, GS.instance.SavedLoginJson);
        }

        [Fact]
        public void Registration_checks_the_confirmation_and_the_email_then_registers()
        {
            ToLoginPage();
            Click("Canvas/LoginPage/RegisterButton");
            Assert.True(Shown("Canvas/RegistrationPage"));
            const string page = "Canvas/RegistrationPage/";

            // Fill types all four fields and presses Register. Mobile and password are fixed, and
            // only the email and the confirmation change between attempts.
            void Fill(string email, string confirm)
            {
                Type(page + "MobileInput", "9876543210");
                Type(page + "EmailInput", email);
                Type(page + "PasswordInput", "secret123");
                Type(page + "ConfirmPasswordInput", confirm);
                Click(page + "RegisterButton");
            }

            // Eight hex characters from a new Guid keep the email unused on the shared server.
            string email = System.Guid.NewGuid().ToString("N").Substring(0, 8) + "@new.example";
            // secret124 against secret123 must give the mismatch error under the confirmation
            // field.
            Fill(email, "secret124");
            Assert.Equal("Password must be match", Text(page + "ConfirmPasswordError"));

            // This email is expected to be taken on the server, so the server's answer shows as
            // the email error.
            Fill("allgames@example.com", "secret123");
            WaitFor(() => Text(page + "EmailError") == "Email already exists!", "the taken-email error");

            Fill(email, "secret123");
            // The ?. is needed because Text returns null until Home exists. A new account number
            // is expected to be 10 characters long.
            WaitFor(() => !Shown("Canvas/RegistrationPage") && Text("Canvas/Home/AccountId")?.Length == 10, "the dashboard of the new account");
            // A new account starts with 1000 coins, as in Register's summary.
            WaitFor(() => Text("Canvas/Home/Coins") == "1000", "the new account's coins");
        }

        [Fact]
        public void Dashboard_shows_the_account_hides_its_closed_games_and_restores_the_session()
        {
            ToLoginPage();
            // A fixed account whose dashboard, per the checks below, shows 5000 coins, no
            // FunRoller tile and both LuckySpin tiles.
            LogIn("1000000002", "noroller2");
            // Waits for the exact text because the coins are typed out over several frames.
            WaitFor(() => Text("Canvas/Home/Coins") == "5000", "the coins typed out");
            Assert.False(Shown("Canvas/Home/FunRoller"));
            Assert.True(Shown("Canvas/Home/LuckySpin") && Shown("Canvas/Home/LuckySpin1"));
            // With FunRoller hidden, the two remaining tiles sit at x −200 and 200, and the first
            // one starts checked.
            Assert.Equal(-200f, ((RectTransform)Find("Canvas/Home/LuckySpin").transform).anchoredPosition.x);
            Assert.Equal(200f, ((RectTransform)Find("Canvas/Home/LuckySpin1").transform).anchoredPosition.x);
            Assert.True(Shown("Canvas/Home/LuckySpin/Checkmark"));

            // Restart keeps the data folder, so the saved login must bring the same account back
            // without showing the login page.
            Restart();
            WaitFor(() => Text("Canvas/Home/AccountId") == "1000000002", "the restored session", 12);
            Assert.False(Shown("Canvas/LoginPage"));
            Assert.False(Shown("Canvas/Home/FunRoller"));
        }

        [Fact]
        public void Play_routes_each_game_and_loads_its_scene()
        {
            // One fresh account serves all three games. Each loop restarts and comes back through
            // its saved login.
            NewPlayerOnDash();
            // Each tuple holds the tile, the expected EventStartPoint prefix, the expected
            // URLEndPoint, and an object its scene shows. LuckySpin expects both strings to be
            // empty.
            var modes = new[] { ("LuckySpin", "", "", "Canvas/Game/Slots"), ("LuckySpin1", "lt1-", "lt1/", "Canvas/Game/Slots"),
                ("FunRoller", "ro-", "api/roulette/", "Canvas/Game/Board") };
            foreach (var (tile, events, url, sceneObject) in modes)
            {
                // Restarting before each game puts every loop at the same dashboard state,
                // whatever the previous game left.
                Restart();
                WaitFor(() => Shown("Canvas/Home/" + tile) && Text("Canvas/Home/AccountId")?.Length == 10, "the dashboard", 12);
                Click("Canvas/Home/" + tile);
                // Clicking a tile must show its Checkmark child before Play is pressed.
                Assert.True(Shown("Canvas/Home/" + tile + "/Checkmark"));
                Click("Canvas/Home/PlayButton");
                WaitFor(() => Shown(sceneObject), tile + "'s scene");
                // After Play, GS must hold this game's event prefix and REST path.
                Assert.Equal(events, GS.instance.EventStartPoint);
                Assert.Equal(url, GS.instance.URLEndPoint);
            }
        }

        [Fact]
        public void Exit_logout_delete_and_close_popups_do_what_they_ask()
        {
            var account = Server.Register();
            ToLoginPage();
            LogIn(account.acnumber, account.password);

            // Play is pressed without choosing a tile; the test only needs a game screen with an
            // Exit button.
            Click("Canvas/Home/PlayButton");
            WaitFor(() => Shown("Canvas/Game/TopBar/ExitButton"), "the game");
            Click("Canvas/Game/TopBar/ExitButton");
            Assert.Equal("Are you sure you want to exit the game?", Text("Canvas/QuitPopup(Clone)/Panel/Message"));
            Click("Canvas/QuitPopup(Clone)/Panel/YesButton");
            // Yes on the exit popup returns to the dashboard, and the loading overlay must be gone
            // too.
            WaitFor(() => Shown("Canvas/Home/PlayButton") && !Shown("Canvas/Loading"), "the dashboard after exit");

            // Dashboard popups are created under Canvas/Home, so their path runs through Home.
            const string popup = "Canvas/Home/QuitPopup(Clone)";
            Click("Canvas/Home/LogoutButton");
            Assert.Equal("Are you sure you want to logout?", Text(popup + "/Panel/Message"));
            Click(popup + "/Panel/NoButton");
            // No removes the popup object entirely (Find returns null) and keeps the session.
            WaitFor(() => Find(popup) == null, "the popup closing on No", 3);
            Assert.False(Shown("Canvas/LoginPage"));

            Click("Canvas/Home/LogoutButton");
            Click(popup + "/Panel/YesButton");
            // Yes logs out at once: the login page shows within the same click frame and the saved
            // login is emptied. The popup itself may take up to 3 s to go.
            Assert.True(Shown("Canvas/LoginPage"));
            Assert.Equal("", GS.instance.SavedLoginJson);
            WaitFor(() => Find(popup) == null, "the popup closing on Yes", 3);

            LogIn(account.acnumber, account.password);
            Click("Canvas/Home/DeleteAccountButton");
            Assert.Equal("Are you sure you want to delete this account?", Text(popup + "/Panel/Message"));
            Click(popup + "/Panel/YesButton");
            WaitFor(() => Shown("Canvas/LoginPage"), "the login page after delete");
            // Deletion is checked on the server: a direct REST login with the same credentials
            // must answer Account not found.
            Assert.Equal("Account not found", (string)Server.Call("POST", "api/users/login",
                new { acnumber = account.acnumber, password = account.password, deviceId = "x" }).body["message"]);

            Click("Canvas/LoginPage/CloseButton");
            Assert.Equal("Are you sure you want to close the app?", Text("Canvas/LoginPage/QuitPopup(Clone)/Panel/Message"));
            Click("Canvas/LoginPage/QuitPopup(Clone)/Panel/YesButton");
            WaitFor(() => EngineHost.QuitRequested, "the app quitting", 3);
        }

        [Fact]
        public void Another_device_or_an_expired_session_brings_the_login_page_back()
        {
            var account = Server.Register();
            ToLoginPage();
            LogIn(account.acnumber, account.password);

            EngineHost.RunFor(1f);
            // A REST login of the same account with another deviceId must push this client back to
            // the login page with a toast and clear the saved login.
            Server.Call("POST", "api/users/login", new { acnumber = account.acnumber, password = account.password, deviceId = "other-device" });
            WaitFor(() => Shown("Canvas/LoginPage"), "the login page after a login elsewhere");
            Assert.True(ToastSeen("another device"));
            Assert.Equal("", GS.instance.SavedLoginJson);

            LogIn(account.acnumber, account.password);
            // Deleting the account over REST with this client's token makes its next request fail.
            // Pressing Play must lead to the expired-session toast and the login page.
            Server.Call("DELETE", "api/users/me", null, GS.instance.LoginData.token);
            Click("Canvas/Home/PlayButton");
            WaitFor(() => ToastSeen("Your session has expired"), "the expired-session toast");
            WaitFor(() => Shown("Canvas/LoginPage"), "the login page after 401");
            Assert.Equal("", GS.instance.SavedLoginJson);
        }
    }
}
