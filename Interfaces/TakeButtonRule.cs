/*
 * Turns button state inputs into a visibility and interactability pair: a pending win that is not
 * already being claimed enables the button, while layout hiding affects only visibility.
 */
namespace ElroDex.Interfaces
{
    public readonly struct TakeButtonDecision
    {
        public bool IsVisible { get; }
        public bool IsInteractable { get; }

        public TakeButtonDecision(bool isVisible, bool isInteractable)
        {
            IsVisible = isVisible;
            IsInteractable = isInteractable;
        }
    }

    public static class TakeButtonRule
    {
        public static TakeButtonDecision Evaluate(ITakeButtonState state)
        {
            if (state == null)
                return new TakeButtonDecision(false, false);

            bool hasPendingWin = state.PendingWinningCoins > 0 && !state.IsClaimInProgress;
            // Example: 50 pending coins, no claim in progress and hidden by layout gives invisible
            // but interactable.
            return new TakeButtonDecision(hasPendingWin && !state.IsHiddenByLayout, hasPendingWin);
        }
    }
}
