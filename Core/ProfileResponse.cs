using System;

namespace ElroDex.Core
{
    /// <summary>
    /// Reply of api/users/profile. Plain serializable fields so JsonUtility can fill them; the
    /// field names must match the JSON keys.
    /// </summary>
    [Serializable]
    public class ProfileResponse
    {
        public ProfileData data;
    }

    [Serializable]
    public class ProfileData
    {
        public ProfileUser user;
    }

    /// <summary>
    /// The user object of the profile reply, also carried by the login reply (LoginResultData).
    /// </summary>
    [Serializable]
    public class ProfileUser
    {
        public string acnumber;
        public int coins;
        public GameAccess gameAccess;
    }
}
