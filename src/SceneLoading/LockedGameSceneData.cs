/*
 * Scene data for the locked-game scene, holding why the game is locked. Two factory methods build
 * it for an ended beta or a required update.
 */
namespace MELROREN.SceneLoading
{
    public class LockedGameSceneData : ISceneData
    {
        public LockReason Reason { get; set; }

        public static LockedGameSceneData BetaEnded()
        {
            return new LockedGameSceneData
            {
                Reason = LockReason.BetaEnded
            };
        }

        public static LockedGameSceneData UpdateRequired()
        {
            return new LockedGameSceneData
            {
                Reason = LockReason.NewVersionAvailable
            };
        }
    }
}
