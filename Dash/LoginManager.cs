/*
 * Drives the login form. Start wires the enter, register, close and eye buttons, and OnEnable
 * attaches the same enter handler to InputManager's SubmitPressed event and wipes the fields and
 * error labels each time the panel is shown. OnEnterClicked validates the account and password
 * locally and, only when both pass, hands them to LoginAPI, which posts a JSON body to the
 * api/users/login endpoint. An accepted reply is parsed into LoginResult: the token and account
 * are stored, the socket is connected and the profile fetch is handed to DashManager. A rejected
 * or failed reply is shown as a toast or under the account field, with the loading overlay hidden
 * again.
 */
using ElroDex.Core;
using ElroDex.Managers;
using ElroDex.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.Events;
using EasyUI.Toast;

namespace ElroDex.Dash
{
    public class LoginManager : MonoBehaviour
    {
        /// <summary>
        /// Receives the loading overlay toggles and, after an accepted login, the profile request
        /// with the new token.
        /// </summary>
        [FormerlySerializedAs("dashManager")]
        [SerializeField] private DashManager _dashManager;

        [FormerlySerializedAs("accountInput")]
        [SerializeField] private InputField _accountInput;
        [FormerlySerializedAs("passwordInput")]
        [SerializeField] private InputField _passwordInput;

        [FormerlySerializedAs("accountErrorText")]
        [SerializeField] private Text _accountErrorText;
        [FormerlySerializedAs("passwordErrorText")]
        [SerializeField] private Text _passwordErrorText;

        [FormerlySerializedAs("registerButton")]
        [SerializeField] private Button _registerButton;
        [FormerlySerializedAs("enterButton")]
        [SerializeField] private Button _enterButton;
        [FormerlySerializedAs("closeButton")]
        [SerializeField] private Button _closeButton;

        /// <summary>
        /// Activated in place of this panel when the register button is clicked.
        /// </summary>
        [FormerlySerializedAs("Registration_Page")]
        [SerializeField]  private GameObject _registrationPage;

        [FormerlySerializedAs("passwordEyeButton")]
        [SerializeField] private Button _passwordEyeButton;
        [FormerlySerializedAs("passwordEyeImage")]
        [SerializeField] private Image _passwordEyeImage;
        [FormerlySerializedAs("eyeOpenSprite")]
        [SerializeField] private Sprite _eyeOpenSprite;
        [FormerlySerializedAs("eyeCloseSprite")]
        [SerializeField] private Sprite _eyeCloseSprite;

        /// <summary>
        /// True while the password is shown as plain text; it starts false to match the masked
        /// content type set in Start.
        /// </summary>
        private bool showPassword = false;

        void Start()
        {
            _enterButton.onClick.AddListener(OnEnterClicked);
            _registerButton.onClick.AddListener(OnRegisterClicked);
            _closeButton.onClick.AddListener(OnCloseClicked);
            _passwordEyeButton.onClick.AddListener(TogglePassword);

            // Start with the password masked.
            _passwordInput.contentType = InputField.ContentType.Password;
            // Forces the label to redraw, so already typed text takes on the new masking right
            // away rather than at the next edit.
            _passwordInput.ForceLabelUpdate();
        }
        /// <summary>
        /// Paired with the subscription in OnEnable, so each activation leaves exactly one handler
        /// attached and a hidden panel ignores submit presses.
        /// </summary>
        void OnDisable()
        {
            InputManager.Instance.SubmitPressed -= OnEnterClicked;
        }

        void OnEnable()
        {
            InputManager.Instance.SubmitPressed += OnEnterClicked;
            ClearFields();
            ClearErrors();
        }

        void ClearFields()
        {
            _accountInput.text = "";
            _passwordInput.text = "";
        }

        void ClearErrors()
        {
            _accountErrorText.text = "";
            _passwordErrorText.text = "";
        }
        private void OnRegisterClicked()
        {
            SoundManager.instance.PlayClick();

            // Deactivating this object runs OnDisable, so this panel's submit handler is detached
            // before the registration page activates and attaches its own.
            gameObject.SetActive(false);
            _registrationPage.SetActive(true);
        }

        private void OnCloseClicked()
        {
            SoundManager.instance.PlayClick();
            // IsClose is set right after instantiation, so it is in place before the popup's Start
            // runs; the popup is parented under this panel.
            QuitPopup popup = Instantiate(GS.instance.QuitPopupPrefab, transform);
            popup.IsClose = true;
        }

        void TogglePassword()
        {
            SoundManager.instance.PlayClick();
            // Flips between the Standard and Password content types and swaps the sprite to match:
            // open eye while the text is visible, closed eye while it is masked.
            showPassword = !showPassword;

            _passwordInput.contentType = showPassword
                ? InputField.ContentType.Standard
                : InputField.ContentType.Password;

            _passwordEyeImage.sprite = showPassword
                ? _eyeOpenSprite
                : _eyeCloseSprite;

            _passwordInput.ForceLabelUpdate();
        }
        /// <summary>
        /// Runs from both the enter button and SubmitPressed. Every check runs even after one
        /// fails, so both fields can show an error at once: account "12345" with an empty password
        /// shows "Please enter atleast 10 characters" and "Please enter password", and no request
        /// is sent.
        /// </summary>
        void OnEnterClicked()
        {
            SoundManager.instance.PlayClick();

            ClearErrors();

            string acnumber = _accountInput.text;
            string password = _passwordInput.text;

            bool isValid = true;

            // Account validation: not empty and at least 10 characters
            if (string.IsNullOrEmpty(acnumber))
            {
                _accountErrorText.text = "Please enter account number";
                isValid = false;
            }
            else if (acnumber.Length < 10)
            {
                _accountErrorText.text = "Please enter atleast 10 characters";
                isValid = false;
            }

            // Password validation: not empty and at least 6 characters
            if (string.IsNullOrEmpty(password))
            {
                _passwordErrorText.text = "Please enter password";
                isValid = false;
            }
            else if(password.Length < 6 && password.Length < 10)
            {
                _passwordErrorText.text = "Please enter atleast 6 characters password";
                isValid = false;
            }

            // Only proceed if all validations pass
            if (!isValid)
            {
                return;
            }

            Debug.Log("accno = " + acnumber);

            // If validation passes, proceed to next step
            LoginAPI(acnumber, password);
        }

        /// <summary>
        /// Doubles backslashes before escaping double quotes, so the backslashes added for quotes
        /// are not doubled again. For example, c\d becomes c\\d and a"b becomes a\"b; null becomes
        /// an empty string.
        /// </summary>
        private static string EscapeJson(string value)
        {
            return value == null ? "" : value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// When there is no connection, this shows the internet alert popup and returns before the
        /// loading overlay is turned on.
        /// </summary>
        private async Awaitable LoginAPI(string acnumber, string password)
        {
            // Internet check
            if (!GS.instance.IsInternetAvailable())
            {
                Instantiate(GS.instance.InternetAlertPopup, transform);
                return;
            }

            _dashManager.SetLoadingVisible(true);

            string url = GS.instance.URL + "api/users/login";
            string deviceId = UnityEngine.SystemInfo.deviceUniqueIdentifier;
            // The body is assembled by concatenation: the account and password pass through
            // EscapeJson, while the device identifier is inserted directly.
            string bodyJson = "{\"acnumber\":\"" + EscapeJson(acnumber) + "\",\"password\":\"" + EscapeJson(password) + "\",\"deviceId\":\"" + deviceId + "\"}";

            GameLog.Log("Login attempt: acnumber=" + acnumber + " deviceId=" + deviceId);

            byte[] body = System.Text.Encoding.UTF8.GetBytes(bodyJson);

            // The using block disposes the request and its handlers when the method leaves it,
            // including on each early return.
            using (UnityWebRequest www = new UnityWebRequest(url, "POST"))
            {
                www.uploadHandler = new UploadHandlerRaw(body);
                www.downloadHandler = new DownloadHandlerBuffer();
                www.SetRequestHeader("Content-Type", "application/json");

                await www.SendWebRequest();

                // The component can be destroyed while the request is in flight; returning here
                // keeps the code below from touching destroyed UI.
                if (destroyCancellationToken.IsCancellationRequested) return;

                if (www.result == UnityWebRequest.Result.Success)
                {
                    // Response contains the access token; never log it raw.
                    Debug.Log("✔ LOGIN SUCCESS (response withheld: contains access token)");

                    var result = JsonUtility.FromJson<LoginResult>(www.downloadHandler.text);

                    // A transport success can still be a rejection. Status 0 with statusCode 200
                    // is handled as a failed login: its message is shown as a toast for 3 seconds
                    // and the method stops before any token is read.
                    if (result.status == 0 && result.statusCode == 200)
                    {

                        string response = www.downloadHandler.text;

                        string cleanMsg = "Something went wrong!";
                        // The message is taken by text search rather than JSON parsing. The search
                        // starts 10 characters past the match, which is the length of "message":,
                        // then finds the next quote and takes the text up to the following quote.
                        // For {"message":"Wrong password"}, cleanMsg becomes Wrong password.
                        int msgIndex = response.IndexOf("\"message\":");
                        if (msgIndex != -1)
                        {
                            int start = response.IndexOf("\"", msgIndex + 10) + 1;
                            int end = response.IndexOf("\"", start);
                            cleanMsg = response.Substring(start, end - start);
                        }
                        Toast.Show(cleanMsg, 3);
                        _dashManager.SetLoadingVisible(false);

                        return;
                    }
                    string accessToken = result.data.accessToken;

                    Debug.Log("acnumber = " + acnumber);

                    // Game access is built from the raw response text plus the user's gameAccess
                    // field, or null when the reply has no user object.
                    GS.instance.SetGameAccess(GameAccess.FromJson(
                        www.downloadHandler.text,
                        result.data.user != null ? result.data.user.gameAccess : null));

                    // The account and token are stored first, then the socket is connected, then
                    // DashManager loads the profile with the same token; the overlay is not hidden
                    // on this path.
                    GS.instance.SaveLoginData(acnumber, accessToken);
                    GS.instance.ConnectGlobalSocket();
                    _dashManager.CallGetProfileAPI(accessToken);
                }
                else
                {

                    Debug.LogError("❌ LOGIN FAILED → " + www.error);
                    Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);
                    // When CheckSessionExpired returns true, the method only hides the overlay and
                    // skips the error message below.
                    if (GS.instance.CheckSessionExpired(www))
                    {
                        _dashManager.SetLoadingVisible(false);
                        return;
                    }

                    // Uses the same quote-search extraction as the rejected-login branch, and
                    // keeps the default text when there is no "message" key. The result always
                    // goes under the account field, whatever the cause.
                    string response = www.downloadHandler.text;

                    // Default message
                    string errorMsg = "Something went wrong!";

                    // Extract only the message part
                    int msgIndex = response.IndexOf("\"message\":");
                    if (msgIndex != -1)
                    {
                        int start = response.IndexOf("\"", msgIndex + 10) + 1;
                        int end = response.IndexOf("\"", start);
                        errorMsg = response.Substring(start, end - start);
                    }

                    // Show the cleaned message under the account field
                    _accountErrorText.text = errorMsg;
                    _dashManager.SetLoadingVisible(false);
                }
            }
        }
        
    }
}
