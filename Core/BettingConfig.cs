using UnityEngine;
using ElroDex.Interfaces;

namespace ElroDex.Core
{
    // Shared betting limits and chip values. Optional on JalveLinBetManager and
    // FunRollerTableManager: when assigned its caps win over their inline fallbacks.
    //
    // Backing ScriptableObject: SO_BettingConfig.
    [CreateAssetMenu(fileName = "SO_BettingConfig", menuName = "JalveLin/Config/Betting Config")]
    public sealed class BettingConfig : ScriptableObject, IBettingConfig
    {
        [Tooltip("Most a player may stake on one number (JalveLin) in a round.")]
        [SerializeField] private int maxBetPerNumber = 5000;

        [Tooltip("Most a player may stake on one bet spot (FunRoller) in a round.")]
        [SerializeField] private int maxBetPerSpot = 5000;

        [Tooltip("Chip values offered to the player, smallest first.")]
        [SerializeField] private int[] chipDenominations = { 1, 10, 50, 100, 500, 1000, 5000 };

        public int MaxBetPerNumber => maxBetPerNumber;
        public int MaxBetPerSpot => maxBetPerSpot;
        public int[] ChipDenominations => chipDenominations;
    }
}
