/*
 * Shows a card's energy cost, damage at its level, health, deploy time, hit speed and damage per
 * second, and colors each value against another card. SetStats stores the card that CompareStats
 * later compares with, so it must run first. Equal values get equalColor; for the other stats a
 * larger value on the compared card gives worseColor, while for deploy time and hit speed a
 * smaller value does.
 */
using IXBERO.Localization;
using MELROREN.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	public class CardStatsPresenter : MonoBehaviour
	{
		[SerializeField]
		private Text energyCostText;
		[SerializeField]
		private Text damageText;
		[SerializeField]
		private Text healthText;
		[SerializeField]
		private Text deployTimeText;
		[SerializeField]
		private Text hitSpeedText;
		[SerializeField]
		private Text dpsText;
		[SerializeField, Space(8f)]
		private Color betterColor;
		[SerializeField]
		private Color worseColor;
		[SerializeField]
		private Color equalColor;

		private PlayerCard _card;

		public void SetStats(PlayerCard card)
		{
			_card = card;

			energyCostText.SetOriginalText(Localization.Integer(_card.EnergyCost));
			damageText.SetOriginalText(Localization.Integer(_card.Properties.GetAttackAtLevel(_card.Level)));
			healthText.SetOriginalText(Localization.Integer(_card.Health));
			// Durations and damage per second are shown with one decimal place.
			deployTimeText.SetOriginalText(Localization.Float(_card.DeploymentDurationInSeconds, 1));
			hitSpeedText.SetOriginalText(Localization.Float(_card.AttackCooldownDurationInSeconds, 1));
			dpsText.SetOriginalText(Localization.Float(_card.DamagePerSecond, 1));
		}

		public void CompareStats(PlayerCard card)
		{
			// Reading the first case: if the passed card costs 4 and the stored card 3, the energy
			// text turns worseColor; at 2 it turns betterColor.
			energyCostText.color = (card.EnergyCost == _card.EnergyCost) ? equalColor : (card.EnergyCost > _card.EnergyCost) ? worseColor : betterColor;
			damageText.color = (card.Properties.GetAttackAtLevel(card.Level) == _card.Properties.GetAttackAtLevel(_card.Level)) ? equalColor : (card.Properties.GetAttackAtLevel(card.Level) > _card.Properties.GetAttackAtLevel(_card.Level)) ? worseColor : betterColor;
			healthText.color = (card.Health == _card.Health) ? equalColor : (card.Health > _card.Health) ? worseColor : betterColor;
			// For these two durations the test is reversed: a passed card taking 1.0 seconds
			// against a stored 2.0 seconds gives worseColor.
			deployTimeText.color = (card.DeploymentDurationInSeconds == _card.DeploymentDurationInSeconds) ? equalColor : (card.DeploymentDurationInSeconds < _card.DeploymentDurationInSeconds) ? worseColor : betterColor;
			hitSpeedText.color = (card.AttackCooldownDurationInSeconds == _card.AttackCooldownDurationInSeconds) ? equalColor : (card.AttackCooldownDurationInSeconds < _card.AttackCooldownDurationInSeconds) ? worseColor : betterColor;
			dpsText.color = (card.DamagePerSecond == _card.DamagePerSecond) ? equalColor : (card.DamagePerSecond > _card.DamagePerSecond) ? worseColor : betterColor;
		}
	}
}
