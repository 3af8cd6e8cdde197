using System;
using System.Collections;
using IXBERO.AlertSystem;
using MELROREN.Battle.Card;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Properties;
using MELROREN.SceneLoading;
using MELROREN.UI;
using UnityEngine;

namespace MELROREN.Battle
{
    /// <summary>
    /// Hub of the battle scene: the battle controller reports every change here, and the presenter
    /// runs the start countdown and the end-of-battle pause before handing over to the end screen.
    /// The visual reactions have no scene objects in this build and only keep the flow going.
    /// </summary>
    public class BattlePresenter : MonoBehaviour
    {
        private BattleControllerBase _battleController;

        #region Setup

        public void SetBattleController(BattleControllerBase battleController)
        {
            _battleController = battleController;
        }

        public void InitializePlayer()
        {
        }

        public void InitializeOpponent()
        {
        }

        public void SetInteractionEnabled(bool interactionEnabled)
        {
        }

        public void UpdateBattleTime()
        {
        }

        public void SetRandomBackgroundIndex()
        {
        }

        public void SetBackgroundIndex(int territoryIndex)
        {
        }

        /// <summary>
        /// Counts Constants.BattleStartTimerSeconds of unpaused time, then starts the battle through
        /// OnTimerPassed.
        /// </summary>
        public void StartTimer()
        {
            StartCoroutine(CountDownRoutine());
        }

        private IEnumerator CountDownRoutine()
        {
            float localTime = 0;
            while (localTime < Constants.BattleStartTimerSeconds)
            {
                yield return null;
                if (!_battleController.IsPaused)
                    localTime += Time.deltaTime;
            }
            _battleController.OnTimerPassed();
        }

        public void UpdateUI()
        {
        }

        #endregion

        #region Hand and Table

        public void PlayerTakesCard(int handIndex, PlayerCard card, PlayerCard[] stack)
        {
        }

        public void PlayerMovesHandCard(int fromIndex, int toIndex, PlayerCard card)
        {
        }

        public void InsufficientEnergy(int handIndex)
        {
        }

        public void PlayPlayerCard(int handIndex, int tableIndex, BattleCard card, bool canAttack)
        {
        }

        public void PlayOpponentCard(int handIndex, int tableIndex, BattleCard card, bool canAttack)
        {
        }

        /// <summary>
        /// Opens the card info alert for a clicked hand or table card, unless the battle controller
        /// forbids it (e.g. during a tutorial step).
        /// </summary>
        public void ShowInfo(PlayerCard card)
        {
            if (!_battleController.MayShowCardInfoAlert)
                return;

            AlertController.Instance.Show<CardInfoAlert>(alert =>
            {
                alert.Init(card.Properties, card.Level);
            });
        }

        #endregion

        #region Combat

        public void DoDamage(BattlePlayer attacker, int fromIndex, int toIndex)
        {
        }

        public void DoPoisonDamage(BattlePlayer attacker, int fromIndex, int toIndex)
        {
        }

        public void DoStrikeBackDamage(BattlePlayer attacker, int fromIndex, int toIndex)
        {
        }

        public void TakeDamage(BattlePlayer defender, int tableIndex, float damage)
        {
        }

        public void PlayerTakesDamage(BattlePlayer defender, float damage, int column)
        {
        }

        public void KillCard(BattlePlayer owner, int tableIndex)
        {
        }

        public void ShowRampageAttack(BattlePlayer defender, int tableIndex)
        {
        }

        public void UseShield(bool isPlayer, int tableIndex)
        {
        }

        public void ReceiveStun(BattlePlayer defender, int tableIndex, float durationInSeconds)
        {
        }

        public void ReceivePoison(BattlePlayer defender, int tableIndex, float durationInSeconds)
        {
        }

        public void ReceiveRecurringEffect(BattlePlayer defender, int tableIndex, CardProperties.Trait trait)
        {
        }

        public void GiveHeal(BattlePlayer owner, int healerIndex, int targetIndex)
        {
        }

        public void ReceiveHeal(BattlePlayer owner, int tableIndex, float amount)
        {
        }

        public void UpdateHealMarkers(bool isPlayer, int tableIndex)
        {
        }

        public void UpdateSpecialPowerMarkers(bool isPlayer, int tableIndex)
        {
        }

        public void ReceivePlayerHealth(BattlePlayer player)
        {
        }

        public void RemovePlayerEnergy(BattlePlayer player)
        {
        }

        public void EnergizePlayed()
        {
        }

        #endregion

        #region End of Battle

        /// <summary>
        /// The end screen follows after the death animation of the last cards, through
        /// BattleEndAnimationEnded.
        /// </summary>
        public void BattleEnded(BattleResult result)
        {
            StartCoroutine(BattleEndRoutine());
        }

        private IEnumerator BattleEndRoutine()
        {
            yield return new WaitForSeconds(Constants.BattleCardDeathAnimationTimeInSeconds);
            _battleController.BattleEndAnimationEnded();
        }

        public void ShowBattleResult(EndOfBattleSceneData sceneData)
        {
            _battleController.EndOfBattlePresenter.Show(sceneData);
        }

        #endregion

        #region Tutorial hooks

        [SerializeField]
        private BattleSceneLinks links;

        /// <summary>
        /// Raised once an opponent's card has landed on its table slot (presenter, table index).
        /// </summary>
        public event Action<BattleCardPresenter, int> OpponentPlayAnimationFinishedEvent;

        /// <summary>
        /// Raised once a drawn card has reached its hand slot (presenter, hand index).
        /// </summary>
        public event Action<HandCardPresenter, int> HandCardDrawAnimationFinishedEvent;

        /// <summary>
        /// A locked slot takes no card from the player's hand.
        /// </summary>
        public void SetPlayerTableSlotLocked(int tableIndex, bool locked)
        {
            links.playerTableCardSlots[tableIndex].SetLocked(locked);
        }

        public BattleCardSlot GetPlayerTableSlot(int tableIndex)
        {
            return links.playerTableCardSlots[tableIndex];
        }

        #endregion
    }
}
