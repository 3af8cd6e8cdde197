/*
 * Scene data for a PvP battle: both players, whether it is a tournament match, and a previous
 * league value.
 */
using MELROREN.ExtensionMethods;
using MELROREN.Model;

namespace MELROREN.SceneLoading
{
    public class PvpBattleSceneData : ISceneData
    {
        public OnlinePlayer Player { get; set; }
        public OnlinePlayer Opponent { get; set; }
        public bool IsTournamentBattle { get; set; }
        public int PreviousLeague { get; set; }
    }
}
