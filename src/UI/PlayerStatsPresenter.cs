/*
 * Writes the player's experience, level and coins as integers into whichever text fields are
 * assigned, each time the component is enabled.
 */
using MELROREN.Controller;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using IXBERO.Localization;

namespace MELROREN.UI
{
	public class PlayerStatsPresenter : UIBehaviour
	{
		[SerializeField]
		private Text experienceTextField;

		[SerializeField]
		private Text levelTextField;

		[SerializeField]
		private Text coinsTextField;

		/// <summary>
		/// Values are read once per enable, so later changes appear only after the object is
		/// re-enabled.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();

			RootController root = RootController.Instance;
			Model.Player player = root.Player;

			if (experienceTextField != null) { TextLocalizer.SetOriginalText(experienceTextField, Localization.Integer(player.Experience)); }
			if (levelTextField != null) { TextLocalizer.SetOriginalText(levelTextField, Localization.Integer(player.Level)); }
			if (coinsTextField != null) { TextLocalizer.SetOriginalText(coinsTextField, Localization.Integer(player.Coins)); }
		}
	}
}
