/*
 * Runs a campaign checkpoint battle on top of the regular battle controller. SetupBattle stores
 * the checkpoint and applies its opponent energy rate and background; it must run before the other
 * members, which all read CheckPoint. On a win, FillBattleResult picks a reward: a specific
 * first-victory pack for a boss not yet beaten, otherwise a tutorial pack once, otherwise a random
 * pack type weighted by reward chance, plus optional goody coins. ApplyBattleResults then grants
 * the pack or a pack promise, sends campaign win or loss events, updates the player and the
 * checkpoint and saves. A restart rebuilds both battle players and reloads the battle scene.
 */
using System.Collections.Generic;
using IXBERO.Core.Utilities;
using MELROREN.Battle;
using MELROREN.CardPacks;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.SceneLoading;
using MELROREN.Track;
using MELROREN.Tutorial;
using UnityEngine;

namespace MELROREN.Controller
{
    public class BattleControllerCheckpoint : BattleControllerRegular
    {
        public CheckpointData CheckPoint { get; private set; }

        public override void PlayerGivesUp()
        {
            base.PlayerGivesUp();

            Tracking.Instance.TrackEvent(EventIDs.ArenaGiveUp, CheckPoint.GlobalCheckpointIndex);
        }

        public override void PlayerRestarts()
        {
            base.PlayerRestarts();

            Tracking.Instance.TrackEvent(EventIDs.ArenaRestart, CheckPoint.GlobalCheckpointIndex);

            // Fresh players are built from the root player and the same checkpoint, so the restart
            // begins a new battle scene rather than rewinding this one.
            var battlePlayer = BattlePlayer.CreatePlayerBattlePlayer(RootController.Instance.Player);
            var battleOpponent = BattlePlayer.CreateOpponentForCheckpoint(CheckPoint);

            ISceneData sceneData = new BattleSceneData(battlePlayer, battleOpponent, CheckPoint);
            RegularLoader.LoadScene("BattleView", sceneData);
        }

        public void SetupBattle(BattleSceneData battle)
        {
            // Only logs; the existing players are then overwritten.
            if (Player != null)
                Debug.LogError("Player is set more than once. Overriding existing Player.");

            SetupBattleWithPlayers(battle.Player, battle.Opponent);
            CheckPoint = battle.Checkpoint;

            // Runs after SetupBattleWithPlayers has set the default rate, so the checkpoint's own
            // rate takes precedence.
            Opponent.EnergyGainPerSecond = CheckPoint.Properties.OpponentEnergyGainPerSecond;
            battlePresenter.SetBackgroundIndex(CheckPoint.TerritoryIndex);
        }

        protected override void FillBattleResult()
        {
            _result.Checkpoint = CheckPoint;
            if (_result.PlayerWon)
            {
                var isBoss = CheckPoint.IsBossCheckpoint();
                // The first-victory reward needs a boss checkpoint, no earlier wins and a reward
                // configured in its properties.
                if (isBoss && CheckPoint.TimesWon == 0 && CheckPoint.Properties.HasFirstVictoryReward)
                {
                    var cardName = CheckPoint.Properties.FirstVictoryRewardCard;
                    var cardCoins = CheckPoint.Properties.FirstVictoryRewardCoins;
                    _result.InstantiatedReward = CardPackRootController.CreateSingleCardCardPack(cardName, cardCoins, CardFoundSource.Campaign);

                    _result.RewardType = _result.InstantiatedReward.Properties.PackType;
                }
                else
                {
                    var tutorialController = RootController.Instance.TutorialController;
                    if (!tutorialController.IsTutorialCardPack2Given)
                    {
                        tutorialController.IsTutorialCardPack2Given = true;
                        _result.RewardType = CardPackType.Tutorial2;
                    }
                    else
                    {
                        // Each pack type is added RewardChance times: chances 3 and 1 give four
                        // entries, so the first type is picked with a 3 in 4 chance.
                        var weightedPackTypes = new List<CardPackType>();
                        var winnablePacks = (isBoss ? CardPack.WinnablePacksBoss : CardPack.WinnablePacksRegular);
                        foreach (var packType in winnablePacks)
                        {
                            var packPropertiesForChance = new CardPackProperties(packType);
                            for (int i = 0; i < packPropertiesForChance.RewardChance; i++)
                            {
                                weightedPackTypes.Add(packType);
                            }
                        }

                        _result.RewardType = weightedPackTypes.PickRandom();
                    }
                }

                if (CheckPoint.ClaimGoody())
                {
                    var campaignProperties = new CampaignProperties();
                    // Example: a percentage of 0.25 on a 200 coin reward gives 50 goody coins.
                    var percentage = UnityEngine.Random.Range(campaignProperties.GoodyCoinMinPercentage,
                        campaignProperties.GoodyCoinMaxPercentage);
                    _result.GoodyCoins = Mathf.RoundToInt(percentage * _result.Checkpoint.Properties.CoinRewardAmount);
                }
            }
        }

        protected override void ApplyBattleResults()
        {
            if (_result.PlayerWon)
            {
                var cardPackController = RootController.Instance.CardPackController;
                cardPackController.AddFreeVictoryPackProgress();

                // A concrete pack is applied right away; otherwise only a promise for the pack
                // type is added, and its return value is stored as DidHaveUnusedSlot.
                if (_result.InstantiatedReward != null)
                {
                    _result.InstantiatedReward.Apply();
                }
                else
                {
                    _result.DidHaveUnusedSlot = cardPackController.AddCardPackPromise(_result.RewardType,
                        CheckPoint.Properties.TerritoryNumber);
                }

                RootController.Instance.GameSparksControllerGame.SendCampaignBattleWonEvent(CheckPoint.TerritoryNumber,
                    CheckPoint.CheckpointNumber, RootController.Instance.Player.ActiveBattleDeck);
            }
            else
            {
                RootController.Instance.GameSparksControllerGame.SendCampaignBattleLostEvent(
                    CheckPoint.TerritoryNumber, CheckPoint.CheckpointNumber,
                    RootController.Instance.Player.ActiveBattleDeck);
            }

            // Runs after both wins and losses, before everything is saved.
            RootController.Instance.Player.OnBattleEnded(_result);
            CheckPoint.BattleEnded(_result.PlayerWon);

            RootController.Instance.SaveAll();
        }

        protected override void FillSceneData(EndOfBattleSceneData sceneData)
        {
            base.FillSceneData(sceneData);
            // && binds tighter than ||: a win in a territory beyond the first asks, and so does
            // any result from checkpoint index 2 on.
            sceneData.AskForLocalNotificationPermission =
                (_result.PlayerWon && CheckPoint.TerritoryIndex > 0 || CheckPoint.CheckpointIndex >= 2);
        }
    }
}
