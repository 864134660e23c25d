using System;

namespace ElroDex.Core
{
    /// <summary>
    /// Per-account game flags from the login and profile replies: lt = mode 0 (LuckySpin),
    /// lt1 = mode 1 (LuckySpin1), ro = mode 2 (FunRoller). Field names match the JSON keys.
    /// </summary>
    [Serializable]
    public class GameAccess
    {
        public bool lt;
        public bool lt1;
        public bool ro;

        public bool AnyAllowed => lt || lt1 || ro;

        public bool IsAllowed(int mode)
        {
            switch (mode)
            {
                case 0: return lt;
                case 1: return lt1;
                case 2: return ro;
                default: return false;
            }
        }

        public static GameAccess AllAllowed()
        {
            return new GameAccess { lt = true, lt1 = true, ro = true };
        }

        /// <summary>
        /// JsonUtility fills a missing gameAccess object with false flags, so the raw reply is
        /// checked: a reply with no "gameAccess" key at all keeps every game.
        /// </summary>
        public static GameAccess FromJson(string rawJson, GameAccess parsed)
        {
            return parsed != null && rawJson.Contains("\"gameAccess\"") ? parsed : AllAllowed();
        }
    }
}
