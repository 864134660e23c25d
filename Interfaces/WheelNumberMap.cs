namespace ElroDex.Interfaces
{
    /// <summary>
    /// The wheel uses 0..9, while the bet table renders numbers 1..9 followed by 0.
    /// Keeping the conversion in one place keeps all callers in agreement about which visible
    /// chip belongs to a wheel number.
    /// </summary>
    public static class WheelNumberMap
    {
        /// <summary>
        /// Returned for out-of-range input, so callers must check before indexing.
        /// </summary>
        public const int Invalid = -1;
        public const int Min = 0;
        public const int Max = 9;

        public static bool IsValid(int value)
        {
            return value >= Min && value <= Max;
        }

        public static int ToUiIndex(int wheelNumber)
        {
            // Wheel 0 sits in the last table slot, index 9.
            if (wheelNumber == 0)
                return 9;

            // Wheel numbers 1..9 shift down by one to table slots 0..8.
            if (wheelNumber >= 1 && wheelNumber <= 9)
                return wheelNumber - 1;

            return Invalid;
        }

        public static int ToWheelNumber(int uiIndex)
        {
            // This is the inverse of ToUiIndex; anything outside 0..9 yields Invalid.
            if (uiIndex == 9)
                return 0;

            if (uiIndex >= 0 && uiIndex <= 8)
                return uiIndex + 1;

            return Invalid;
        }
    }
}
