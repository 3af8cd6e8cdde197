using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Battle;
using MELROREN.Controller;
using MELROREN.Model;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	/// <summary>
	/// Presents a card with its level and trait icons in a Unity UI canvas.
	/// </summary>
	public class UICardPresenter : UIBareCardPresenter
	{
		#region Exposed in Unity

		[SerializeField]
		private Text LevelLabel;
		[SerializeField]
		private TraitIconController icons;

		#endregion

		/// <summary>
		/// Sets a new  <see cref="Model.PlayerCard"/>. Sets if the users owns that card and sets the properties in the presenter.
		/// </summary>
		/// <param name="card">Card.</param>
		public override void SetCard(PlayerCard card)
		{
			// The base call must run first because SetProperties reads Card.Level.
			base.SetCard(card);
			// Traits are built for the card's current level; later level changes are not tracked
			// here.
			icons.Initialize(card.Properties, card.Level, false);
			SetProperties();
		}

		/// <summary>
		/// Called when the card has been clicked; Opens the card info alert that presents more detail info about the card.
		/// </summary>
		public virtual void OnCardClicked()
		{
			// The alert gets the properties and level taken from Card when the click happens.
			AlertController.Instance.Show<CardInfoAlert>(alert => {
				alert.Init(Card.Properties, Card.Level);
			});
		}

		private void SetProperties() {
			// Produces text such as "Level 5": the localized word with its first letter made
			// uppercase, then the number.
			var levelWord = IXBERO.Localization.Localization.FirstCharToUpper(IXBERO.Localization.Localization.Key("level"));
			LevelLabel.SetOriginalText(IXBERO.Localization.Localization.Format("{0} {1}", levelWord, IXBERO.Localization.Localization.Integer(Card.Level)));
		}
	}
}
