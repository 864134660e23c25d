namespace ElroDex.Interfaces
{
    /// <summary>
    /// Exposes betting limits and chip values for presentation code.
    /// </summary>
    public interface IBettingConfig
    {
        /// <summary>
        /// CanPlace accepts a stake only if existing plus new chip is at most this cap.
        /// </summary>
        int MaxBetPerNumber { get; }
        int MaxBetPerSpot { get; }
        int[] ChipDenominations { get; }
    }
}
