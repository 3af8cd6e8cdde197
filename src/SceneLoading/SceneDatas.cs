/*
 * Payloads that a loader carries to the target scene's entry points. Battle data is fixed at
 * construction, and end-of-battle data is filled in through setters. Error data holds a localized
 * message, such as the one PvpLoader passes when the server is unavailable.
 */
using IXBERO.Localization;
using MELROREN.Battle;
using MELROREN.Model;

namespace MELROREN.SceneLoading
{
    public class BattleSceneData : ISceneData
    {
        public BattleSceneData(BattlePlayer player, BattlePlayer opponent, CheckpointData checkpoint)
        {
            Player = player;
            Opponent = opponent;
            Checkpoint = checkpoint;
        }

        public BattlePlayer Player { get; private set; }

        public BattlePlayer Opponent { get; private set; }

        public CheckpointData Checkpoint { get; private set; }
    }

    public class EndOfBattleSceneData : ISceneData
    {
        public BattleResult BattleResult { get; set; }

        public bool ImmediatelyOpenPack { get; set; }

        public string TargetView { get; set; }

        public bool AskForLocalNotificationPermission { get; set; }
    }

    public class ErrorTextSceneData : ISceneData
    {
        public ErrorTextSceneData(Localization.RawString errorText)
        {
            ErrorText = errorText;
        }

        public Localization.RawString ErrorText { get; private set; }
    }
}
