/*
 * Static helpers that keep a running stake or single amount within an integer cap.
 */
namespace ElroDex.Interfaces
{
    public static class BetCapRule
    {
        public static bool CanPlace(int alreadyStaked, int chipAmount, int cap)
        {
            // A total exactly equal to the cap is still allowed.
            return alreadyStaked + chipAmount <= cap;
        }

        public static int Clamp(int amount, int cap)
        {
            return amount <= cap ? amount : cap;
        }
    }
}
