using System;
using UnityEngine;

namespace ElroDex.Core
{
    // Maps a lobby's `selectedGame` integer to the per-game endpoint strings
    // needed by the socket and REST code.
    //
    // The game modes share mostly-identical socket events and REST endpoints;
    // only the event-name prefix and URL path differ:
    //
    //   selectedGame = 0 (LuckySpin):   eventPrefix = "",    urlPrefix = ""
    //   selectedGame = 1 (LuckySpin1):  eventPrefix = "lt1-", urlPrefix = "lt1/"
    //   selectedGame = 2 (FunRoller):   eventPrefix = "ro-",  urlPrefix = "api/roulette/"
    //
    // Backing ScriptableObject: SO_GameModeConfig.
    [CreateAssetMenu(fileName = "SO_GameModeConfig", menuName = "JalveLin/Config/Game Mode Config")]
    public sealed class GameModeConfig : ScriptableObject
    {
        [Tooltip("Indexed by the lobby's selectedGame: 0 = LuckySpin, 1 = LuckySpin1, 2 = FunRoller.")]
        [SerializeField] private GameModeSettings[] modes = new GameModeSettings[0];

        /// <summary>
        /// A null array from serialization counts as zero modes rather than throwing.
        /// </summary>
        public int Count => modes == null ? 0 : modes.Length;

        /// <summary>
        /// Returns false for an out-of-range index or an empty slot, so callers can reject an
        /// unknown selectedGame instead of indexing blindly.
        /// </summary>
        public bool TryGet(int index, out GameModeSettings settings)
        {
            settings = null;
            if (modes == null || index < 0 || index >= modes.Length) return false;
            settings = modes[index];
            return settings != null;
        }
    }

    [Serializable]
    public sealed class GameModeSettings
    {
        [Tooltip("Label for this mode in the Inspector. Not shown to players.")]
        [SerializeField] private string displayName = "";

        /// <summary>
        /// Prepended to shared event names, e.g. "lt1-" plus an event name gives the LuckySpin1
        /// variant.
        /// </summary>
        [Tooltip("Socket event-name prefix. Empty for LuckySpin, 'lt1-' for LuckySpin1, 'ro-' for FunRoller.")]
        [SerializeField] private string eventStartPoint = "";

        /// <summary>
        /// Joined before a shared REST path, e.g. "api/roulette/" for FunRoller.
        /// </summary>
        [Tooltip("REST path prefix. Empty for LuckySpin, 'lt1/' for LuckySpin1, 'api/roulette/' for FunRoller.")]
        [SerializeField] private string urlEndPoint = "";

        public string DisplayName => displayName;
        public string EventStartPoint => eventStartPoint;
        public string UrlEndPoint => urlEndPoint;
    }
}
