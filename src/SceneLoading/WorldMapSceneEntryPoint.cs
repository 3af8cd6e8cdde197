/*
 * Records, when the world map loads, whether the player arrived from a lost battle and which
 * checkpoint that battle was at; any other scene data clears both values. A won battle sets the
 * flag to false but still stores its checkpoint.
 */
using MELROREN.Model;

namespace MELROREN.SceneLoading
{
    public class WorldMapSceneEntryPoint : SceneEntryPoint
    {
        public bool NavigatedFromLostBattle { get; private set; }
        public CheckpointData LostBattleCheckpoint { get; private set; }

        public override void OnSceneLoaded(ISceneData data)
        {
            if (data is EndOfBattleSceneData)
            {
                var eosd = data as EndOfBattleSceneData;
                NavigatedFromLostBattle = !eosd.BattleResult.PlayerWon;
                LostBattleCheckpoint = eosd.BattleResult.Checkpoint;
            }
            else
            {
                NavigatedFromLostBattle = false;
                LostBattleCheckpoint = null;
            }
        }
    }
}
