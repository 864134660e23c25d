namespace ElroDex.Interfaces
{
    /// <summary>
    /// Inputs for deciding whether the TAKE button should be visible and clickable.
    /// </summary>
    public interface ITakeButtonState
    {
        /// <summary>
        /// Only a positive value lets the TAKE button appear.
        /// </summary>
        long PendingWinningCoins { get; }
        bool IsClaimInProgress { get; }
        bool IsHiddenByLayout { get; }
    }
}
