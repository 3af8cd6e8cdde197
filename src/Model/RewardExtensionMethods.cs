/*
 * Adds helpers for reward lists that total the diamond or coin amounts or pick out the card pack
 * and card rewards, filtering each entry by its runtime type.
 */
using System.Collections.Generic;
using MELROREN.ExtensionMethods;

namespace MELROREN.Model
{
    public static class RewardExtensionMethods
    {
        public static int TotalDiamondReward(this List<Reward> rewards)
        {
            // Sums Amount over DiamondReward entries only, starting at 0: two 5-diamond rewards
            // plus a coin reward give 10.
            return rewards.FoldIf(0, (x, sum) => sum + (x as DiamondReward).Amount, x => x is DiamondReward);
        }

        public static int TotalCoinReward(this List<Reward> rewards)
        {
            return rewards.FoldIf(0, (x, sum) => sum + (x as CoinReward).Amount, x => x is CoinReward);
        }

        public static List<CardPackReward> CardPackRewards(this List<Reward> rewards)
        {
            return rewards.MapIf(x => x as CardPackReward, x => x is CardPackReward);
        }

        public static List<CardReward> CardRewards(this List<Reward> rewards)
        {
            return rewards.MapIf(x => x as CardReward, x => x is CardReward);
        }
    }
}
