using System.Collections;
using IXBERO.Localization;
using MELROREN.Audio;
using IXBERO.UI;
using MELROREN.Battle;
using MELROREN.Controller;
using MELROREN.Effects;
using MELROREN.Model;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	/// <summary>
	/// Used to handle card logic in card collections.
	/// </summary>
	public class CollectionCardPresenter : MonoBehaviour
	{
		#region Exposed in Unity

		[SerializeField]
		private Material foundMaterial;

		[SerializeField]
		private Material grayScaleMaterial;

		[SerializeField]
		private Image frontFrame;

		[SerializeField]
		private Image backFrame;

		[SerializeField]
		private CardFrameImages cardRarityImages;

		[SerializeField]
		private Image frontImage;

		[SerializeField]
		private GameObject lockOverlay;

		[SerializeField]
		private GameObject selectedUnderlay;

		[SerializeField]
		private Button cardButton;

		[SerializeField]
		private GameObject useButton;

		[SerializeField]
		private GameObject infoButton;

		[SerializeField]
		private GameObject upgradeButton;

		[SerializeField]
		private CardProgressBar progressBar;

		[SerializeField]
		private TMPro.TextMeshProUGUI energyPropertyLabel;

		[SerializeField]
		private GameObject energyPropertyLabelRoot;

		[SerializeField]
		private TMPro.TextMeshProUGUI damagePropertyLabel;

		[SerializeField]
		private GameObject damageIconGameObject;

		[SerializeField]
		private TMPro.TextMeshProUGUI healthPropertyLabel;

		[SerializeField]
		private TMPro.TextMeshProUGUI dpsPropertyLabel;

		[SerializeField]
		private GameObject dpsIconGameObject;

		[SerializeField]
		private GameObject healthDamagePropertiesLabelRoot;

		[SerializeField]
		private TMPro.TextMeshProUGUI levelLabel;

		[SerializeField]
		private GameObject levelLabelRoot;

		[SerializeField]
		private TraitIconController _traitIconController;

		[SerializeField]
		private WiggleElement wiggler;

		[SerializeField]
		private Animation newCardAnimation;

		[SerializeField]
		private CardRaysPresenter rays;

		#endregion

		private CardCollectionViewController _parentView;

		public Button CardClickHandler { get { return cardButton; } }
		public Model.PlayerCard Card { get; private set; }
		private bool _canBeClicked;
		private bool _playerOwnsCard;

		/// <summary>
		/// Set the reference to the view that owns this card.
		/// </summary>
		/// <param name="parentView">The parent view.</param>
		public void Init(CardCollectionViewController parentView)
		{
			_parentView = parentView;
		}

		/// <summary>
		/// Sets the card.
		/// </summary>
		/// <param name="card">The card.</param>
		public void SetCard(Model.PlayerCard card)
		{
			// Drop the handlers from the previous card first; otherwise a reused presenter keeps
			// reacting to the old card's progress and level events.
			UnSubscribe();
			Card = card;
			progressBar.SetCard(card);
			frontImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardHeadSprite(card.Properties.SpriteIdentifier);
			frontFrame.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);
			backFrame.sprite = cardRarityImages.GetBackImage2D(card.Rarity);
			SetTraits();
			SetProperties();
			// Handlers are attached only after the labels and progress bar show the new card, and
			// are removed again in UnSubscribe.
			Card.ProgressChangedEvent += progressBar.SetProgressBar;
			Card.LevelChangedEvent += OnCardLevelChanged;
		}

		/// <summary>
		/// Without this unsubscribe, the card model would keep a reference to the destroyed
		/// presenter and invoke its handlers.
		/// </summary>
		private void OnDestroy()
		{
			UnSubscribe();
		}

		private void UnSubscribe()
		{
			if (Card != null)
			{
				Card.ProgressChangedEvent -= progressBar.SetProgressBar;
				Card.LevelChangedEvent -= OnCardLevelChanged;
			}
		}

		/// <summary>
		/// Yields a new card animation to be played.
		/// </summary>
		/// <returns>The coroutine.</returns>
		public IEnumerator PlayNewCardAnimation()
		{
			newCardAnimation.Play();
			rays.FadeIn();
			// The rays appear at once when the animation starts instead of waiting for their
			// fade-in delay.
			rays.SkipFadeInDelay();
			// The rays fade out only after the whole new-card clip has played.
			yield return new WaitForSeconds(newCardAnimation.clip.length);
			rays.FadeOut();
		}

		/// <summary>
		/// Toggles the wiggle.
		/// </summary>
		/// <param name="enable">If set to <c>true</c> enable.</param>
		public void ToggleWiggle(bool enable)
		{
			wiggler.enabled = enable;
		}

		/// <summary>
		/// Toggles the dps icon.
		/// </summary>
		/// <param name="enable">If set to <c>true</c>, the dps icon is shown instead of the damage icon.</param>
		public void ToggleDpsIcon(bool enable)
		{
			dpsIconGameObject.SetActive(enable);
			damageIconGameObject.SetActive(!enable);
		}

		/// <summary>
		/// Sets the availability of a card. If found equals to false, the card is shown in grayscale or hidden.
		/// </summary>
		/// <param name="found">If the user already has the card.</param>
		/// <param name="canBeFound">If the user can already find this card by winning a battle.</param>
		/// <param name="canBeFoundInNextTerritory">If the user needs to open a new territory to find this card.</param>
		public void SetAvailable(bool found, bool canBeFound, bool canBeFoundInNextTerritory)
		{
			// Call this after SetCard: the progress rule and the unlock territory lookup both read
			// Card.
			_playerOwnsCard = found;
			// The art shows for owned cards, for cards found by winning battles, and for cards in
			// the next territory; otherwise only the back frame is shown.
			frontImage.enabled = found || canBeFound || canBeFoundInNextTerritory;
			frontFrame.gameObject.SetActive(frontImage.enabled);
			backFrame.gameObject.SetActive(!frontImage.enabled);
			frontImage.material = found ? foundMaterial : grayScaleMaterial;
			levelLabelRoot.SetActive(found);
			energyPropertyLabelRoot.SetActive(found);
			healthDamagePropertiesLabelRoot.SetActive(found);
			// The lock appears only for a card that is neither owned nor findable now but can be
			// found in the next territory.
			lockOverlay.SetActive(!canBeFound && !found && canBeFoundInNextTerritory);
			_traitIconController.gameObject.SetActive(found);
			progressBar.SetProgressBar(ShouldShowProgress());
			// Clicks still reach the parent view when this is false; it only changes which sound
			// plays.
			_canBeClicked = found;
			if (found)
			{
				SetLevelLabel();
			}
			else
			{
				// For a findable but unowned card the level label keeps its previous text.
				if (!canBeFound)
				{
					var nextTerritoryNumber = Card.Properties.UnlockTerritory;
					var battlegroundName = CalrofenLocalizations.GetBattlegroundName(nextTerritoryNumber);
					levelLabel.SetOriginalText(battlegroundName);
				}
			}
		}

		/// <summary>
		/// Opens the menu.
		/// </summary>
		/// <param name="useButtonOn">If set to <c>true</c> the use buttonGameObject is active.</param>
		/// <param name="infoButtonOn">If set to <c>true</c> the info buttonGameObject is active.</param>
		/// <param name="upgradeButtonOn">If set to <c>true</c> the upgrade buttonGameObject is active.</param>
		public void OpenMenu(bool useButtonOn, bool infoButtonOn, bool upgradeButtonOn)
		{
			useButton.SetActive(useButtonOn);
			infoButton.SetActive(infoButtonOn);
			upgradeButton.SetActive(upgradeButtonOn);
			// The open menu hides the progress bar; CloseMenu brings it back only for an owned
			// card below max level.
			progressBar.SetProgressBar(false);
			SetSelected(true);
		}

		/// <summary>
		/// Closes the menu.
		/// </summary>
		public void CloseMenu()
		{
			useButton.SetActive(false);
			infoButton.SetActive(false);
			upgradeButton.SetActive(false);
			progressBar.SetProgressBar(ShouldShowProgress());
			SetSelected(false);
		}

		/// <summary>
		/// Sets the selected.
		/// </summary>
		/// <param name="selected">If set to <c>true</c> selected.</param>
		public void SetSelected(bool selected)
		{
			selectedUnderlay.SetActive(selected);
		}

		/// <summary>
		/// Called when a card is clicked.
		/// </summary>
		public void OnCardClicked()
		{
			// The parent view is notified even for unowned cards, so it decides what a click on a
			// locked card does.
			_parentView.CardClicked(this);
			if (_canBeClicked)
			{
				AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.ButtonClick);
			}
			else
			{
				AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.ClickNotAllowed);
			}
		}

		/// <summary>
		/// Called when the info button has been clicked.
		/// </summary>
		public void OnInfoClicked()
		{
			_parentView.OpenCardPopup(this);
		}

		/// <summary>
		/// Called when the use button has been clicked.
		/// </summary>
		public void OnUseClicked()
		{
			_parentView.CardUseClicked(this);
		}

		/// <summary>
		/// Called when the upgrade buttonGameObject has been clicked.
		/// </summary>
		public void OnUpgradeClicked()
		{
			_parentView.OpenCardPopup(this);
		}

		/// <summary>
		/// Called at the end of the use animation..
		/// </summary>
		public void OnUseAnimationFinish()
		{
			// The use animation ends by hiding the preview and refreshing the presenters after the
			// deck switch.
			_parentView.TurnOffPreview();
			_parentView.UpdatePresentersAfterSwitch();
		}

		/// <summary>
		/// Traits, stats and the level label depend on the level, so they are rebuilt on every
		/// level change; the from and to values are not used.
		/// </summary>
		private void OnCardLevelChanged(PlayerCard card, int from, int to)
		{
			SetTraits();
			SetProperties();
		}

		private bool ShouldShowProgress()
		{
			// Unowned cards and cards at max level show no progress bar.
			return _playerOwnsCard && !Card.ReachedMaxLevel;
		}

		private void SetTraits()
		{
			_traitIconController.Initialize(Card.Properties, Card.Level, false);
		}

		private void SetProperties()
		{
			SetPropertyValues();
			SetLevelLabel();
			// Rays follow the card's rarity and are updated with every property refresh.
			progressBar.SetProgressBar(ShouldShowProgress());
			rays.SetRarity(Card.Rarity);
		}

		private void SetLevelLabel()
		{
			levelLabel.SetOriginalText(Localization.Integer(Card.Level));
		}

		private void SetPropertyValues()
		{
			energyPropertyLabel.SetOriginalText(Localization.Integer(Card.EnergyCost));
			damagePropertyLabel.SetOriginalText(Localization.Integer(Card.Attack));
			healthPropertyLabel.SetOriginalText(Localization.Integer(Card.Health));
			// Damage per second is shown with one decimal place, and the other stats as integers.
			dpsPropertyLabel.SetOriginalText(Localization.Float(Card.DamagePerSecond, 1));
		}
	}
}
