/*
 * Drives the registration form in the same way as the login panel. Start wires the register, back
 * and two eye buttons, and OnEnable attaches the register handler to SubmitPressed and clears all
 * four fields and their error labels. OnRegisterClicked checks the mobile number, email, password
 * and confirmation locally and, only when all four pass, calls RegisterAPI, which posts a JSON
 * body to api/users/register. On success the parsed token is stored with the email as the login
 * identifier, the socket is connected and DashManager fetches the profile. On failure the loading
 * overlay is hidden, and a duplicate-email reply is shown under the email field.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using UnityEngine.Events;
using System.Text.RegularExpressions;
using ElroDex.Core;
using ElroDex.Managers;
using ElroDex.UI;

namespace ElroDex.Dash
{
    public class RegistrationManager : MonoBehaviour
    {
        /// <summary>
        /// Used to return to the login page, toggle the loading overlay and start the profile
        /// request after registration.
        /// </summary>
        [FormerlySerializedAs("dashManager")]
        [SerializeField] private DashManager _dashManager;

        [FormerlySerializedAs("mobileInput")]
        [SerializeField] private InputField _mobileInput;
        [FormerlySerializedAs("emailInput")]
        [SerializeField] private InputField _emailInput;
        [FormerlySerializedAs("passwordInput")]
        [SerializeField] private InputField _passwordInput;
        [FormerlySerializedAs("confirmPasswordInput")]
        [SerializeField] private InputField _confirmPasswordInput;

        [FormerlySerializedAs("mobileError")]
        [SerializeField] private Text _mobileError;
        [FormerlySerializedAs("emailError")]
        [SerializeField] private Text _emailError;
        [FormerlySerializedAs("passwordError")]
        [SerializeField] private Text _passwordError;
        [FormerlySerializedAs("confirmPasswordError")]
        [SerializeField] private Text _confirmPasswordError;

        [FormerlySerializedAs("registerButton")]
        [SerializeField] private Button _registerButton;
        [FormerlySerializedAs("backButton")]
        [SerializeField] private Button _backButton;

        [FormerlySerializedAs("passwordEyeButton")]
        [SerializeField] private Button _passwordEyeButton;
        [FormerlySerializedAs("confirmPasswordEyeButton")]
        [SerializeField] private Button _confirmPasswordEyeButton;

        [FormerlySerializedAs("passwordEyeImage")]
        [SerializeField] private Image _passwordEyeImage;
        [FormerlySerializedAs("confirmPasswordEyeImage")]
        [SerializeField] private Image _confirmPasswordEyeImage;

        [FormerlySerializedAs("eyeOpenSprite")]
        [SerializeField] private Sprite _eyeOpenSprite;
        [FormerlySerializedAs("eyeCloseSprite")]
        [SerializeField] private Sprite _eyeCloseSprite;

        /// <summary>
        /// Visibility flags for the two password fields, toggled independently; both start false to
        /// match the masked content type set in Start.
        /// </summary>
        private bool showPassword = false;
        private bool showConfirmPassword = false;

        void Start()
        {

            _registerButton.onClick.AddListener(OnRegisterClicked);
            _backButton.onClick.AddListener(OnBackClicked);

            _passwordEyeButton.onClick.AddListener(TogglePassword);
            _confirmPasswordEyeButton.onClick.AddListener(ToggleConfirmPassword);

            // Start both password fields masked.
            _passwordInput.contentType = InputField.ContentType.Password;
            _confirmPasswordInput.contentType = InputField.ContentType.Password;
            _passwordInput.ForceLabelUpdate();
            _confirmPasswordInput.ForceLabelUpdate();
        }

        /// <summary>
        /// Removes the handler attached in OnEnable, so a hidden page ignores submit presses and
        /// each activation leaves exactly one subscription.
        /// </summary>
        void OnDisable()
        {
            InputManager.Instance.SubmitPressed -= OnRegisterClicked;
        }

        void OnEnable()
        {
            InputManager.Instance.SubmitPressed += OnRegisterClicked;
            ClearFields();
            ClearErrors();
        }

        void ClearFields()
        {
            _mobileInput.text = "";
            _emailInput.text = "";
            _passwordInput.text = "";
            _confirmPasswordInput.text = "";
        }

        void ClearErrors()
        {
            _mobileError.text = "";
            _emailError.text = "";
            _passwordError.text = "";
            _confirmPasswordError.text = "";
        }

        private void OnBackClicked()
        {
            SoundManager.instance.PlayClick();
            Debug.Log("Back clicked!");
            // The login page is shown through DashManager before this object is deactivated;
            // deactivating also runs OnDisable and detaches the submit handler.
            _dashManager.SetLoginPageVisible(true);
            gameObject.SetActive(false);
        }

        void TogglePassword()
        {
            SoundManager.instance.PlayClick();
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
        /// Same logic as TogglePassword but with its own flag, so either field can be revealed
        /// without affecting the other.
        /// </summary>
        void ToggleConfirmPassword()
        {
            SoundManager.instance.PlayClick();
            showConfirmPassword = !showConfirmPassword;

            _confirmPasswordInput.contentType = showConfirmPassword
                ? InputField.ContentType.Standard
                : InputField.ContentType.Password;

            _confirmPasswordEyeImage.sprite = showConfirmPassword
                ? _eyeOpenSprite
                : _eyeCloseSprite;

            _confirmPasswordInput.ForceLabelUpdate();
        }


        /// <summary>
        /// Runs from the register button and SubmitPressed. Every check runs even after one fails,
        /// so several fields can show errors together.
        /// </summary>
        private void OnRegisterClicked()
        {
            SoundManager.instance.PlayClick();
            ClearErrors();

            // Mobile and email are trimmed before they are checked and sent, so surrounding spaces
            // do not fail the patterns; both passwords are used exactly as typed.
            string mobile = _mobileInput.text.Trim();
            string email = _emailInput.text.Trim();
            string password = _passwordInput.text;
            string confirmPassword = _confirmPasswordInput.text;

            bool isValid = true;

            // Mobile validation: not empty and exactly 10 digits
            if (string.IsNullOrEmpty(mobile))
            {
                _mobileError.text = "Please enter mobile number";
                isValid = false;
            }
            else if (!Regex.IsMatch(mobile, @"^[0-9]{10}$"))
            {
                _mobileError.text = "Please enter 10-digit mobile number";
                isValid = false;
            }

            // Email validation: not empty and matches a basic email pattern
            if (string.IsNullOrEmpty(email))
            {
                _emailError.text = "Please enter email ID";
                isValid = false;
            }
            else if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                _emailError.text = "Please enter valid email ID";
                isValid = false;
            }

            // Password validation: not empty and at least 6 characters
            if (string.IsNullOrEmpty(password))
            {
                _passwordError.text = "Please enter password";
                isValid = false;
            }
            else if(password.Length < 6 && password.Length < 10)
            {
                _passwordError.text = "Please enter atleast 6 characters password";
                isValid = false;
            }

            // Confirm Password validation: not empty and matches password
            if (string.IsNullOrEmpty(confirmPassword))
            {
                _confirmPasswordError.text = "Please enter confirm password";
                isValid = false;
            }
            else if (confirmPassword != password)
            {
                _confirmPasswordError.text = "Password must be match";
                isValid = false;
            }

            // Only proceed if all validations pass
            if (!isValid)
            {
                return;
            }

            // If validation passes, proceed to next step
            RegisterAPI(mobile, email, password);
        }

        /// <summary>
        /// Same escaping as the login panel: backslashes are doubled before double quotes are
        /// escaped, and null becomes an empty string.
        /// </summary>
        private static string EscapeJson(string value)
        {
            return value == null ? "" : value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// When there is no connection, this shows the internet alert popup and returns before the
        /// loading overlay is turned on.
        /// </summary>
        private async Awaitable RegisterAPI(string mobile, string email, string password)
        {
            // Internet check
            if (!GS.instance.IsInternetAvailable())
            {
                Instantiate(GS.instance.InternetAlertPopup, transform);
                return;
            }

            _dashManager.SetLoadingVisible(true);

            string url = GS.instance.URL + "api/users/register";
            string deviceId = SystemInfo.deviceUniqueIdentifier;
            // Mobile, email and password pass through EscapeJson; the device identifier is
            // concatenated directly.
            string bodyJson = "{\"mobile\":\"" + EscapeJson(mobile) + "\",\"email\":\"" + EscapeJson(email) + "\",\"password\":\"" + EscapeJson(password) + "\",\"deviceId\":\"" + deviceId + "\"}";

            byte[] body = System.Text.Encoding.UTF8.GetBytes(bodyJson);

            // Disposing through using releases the request and its handlers on every exit from the
            // block.
            using (UnityWebRequest www = new UnityWebRequest(url, "POST"))
            {
                www.uploadHandler = new UploadHandlerRaw(body);
                www.downloadHandler = new DownloadHandlerBuffer();
                www.SetRequestHeader("Content-Type", "application/json");

                await www.SendWebRequest();

                // Stops if the component was destroyed while awaiting, so no destroyed UI is
                // touched.
                if (destroyCancellationToken.IsCancellationRequested) return;

                if (www.result == UnityWebRequest.Result.Success)
                {
                    // Response carries the access token; withhold it from logs.
                    Debug.Log("✔ Registration Success (response withheld: contains access token)");
                    // The reply is parsed with the same LoginResult type as login, and the token
                    // is read from result.data without the status check used on the login path.
                    var result = JsonUtility.FromJson<LoginResult>(www.downloadHandler.text);
                    string accessToken = result.data.accessToken;
                    // The email, not the mobile number, is saved as the login identifier. The
                    // overlay stays on while DashManager loads the profile.
                    GS.instance.SaveLoginData(email, accessToken);
                    GS.instance.ConnectGlobalSocket();
                    _dashManager.CallGetProfileAPI(accessToken);
                }
                else
                {
                    Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);
                    // When CheckSessionExpired returns true, the method only hides the overlay and
                    // returns.
                    if (GS.instance.CheckSessionExpired(www))
                    {
                        _dashManager.SetLoadingVisible(false);
                        return;
                    }

                    // Only a response containing the exact text Email already exists produces a
                    // field error; any other failure just hides the overlay, with no message
                    // shown.
                    if(www.downloadHandler.text.Contains("Email already exists"))
                        _emailError.text = "Email already exists!";

                    _dashManager.SetLoadingVisible(false);
                }

                
           }
        }

    }
}
