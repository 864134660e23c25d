/*
 * String constants for stored values: a chip amount per game and a token key.
 */
namespace ElroDex.Core
{
    // Centralised PlayerPrefs keys.
    public static class PrefsKeys
    {
        public const string JalveLinChipAmount = "CurrentBetAmount";
        public const string FunRollerChipAmount = "FunRoller_ChipAmount";

        public const string LegacyToken = "token";
    }
}
