using MELROREN.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
	/// <summary>
	/// The Deck selection shows all three decks, a deck selection and the team power a deck has.
	/// Controller handles setting a deck to the active deck.
	/// </summary>
	public class DeckSelectionController : MonoBehaviour
	{
		#region Exposed in Unity

		[SerializeField]
		[Header("Deck buttons")]
		private Button DeckAButton;

		[SerializeField]
		private Button DeckBButton;

		[SerializeField]
		private Button DeckCButton;

		[Header("Button colors")]
		[SerializeField]
		private Color checkedColor;

		[SerializeField]
		private Color uncheckedColor;

		[Header("Deck images")]
		[SerializeField]
		private Image DeckAImage;

		[SerializeField]
		private Image DeckBImage;

		[SerializeField]
		private Image DeckCImage;

		#endregion

		/// <summary>
		/// Indices 0, 1 and 2 map to decks A, B and C and match the values passed to
		/// Player.SelectDeck.
		/// </summary>
		private Button[] _indexToButton = new Button[Constants.DeckCount];
		private Image[] _indexToImage = new Image[Constants.DeckCount];

		/// <summary>
		/// Start at -1 so the first assignment in Awake always differs, applying the active deck
		/// and colouring the buttons.
		/// </summary>
		private int _currentlySelectedIndex = -1;

		/// <summary>
		/// Gets or sets the index of the currently selected deck for the player.
		/// </summary>
		/// <value>The index of the currently selected.</value>
		public int CurrentlySelectedIndex
		{
			get
			{
				return _currentlySelectedIndex;
			}
			set
			{
				// Selecting the deck that is already active does nothing: there is no model call
				// and no recolor.
				if (_currentlySelectedIndex != value)
				{
					_currentlySelectedIndex = value;
					RootController.Instance.Player.SelectDeck(value); // informs controller that the player has selected this deck
					SetCheckedButton();
				}
			}
		}

		private void Awake()
		{
			// The lookup arrays must be filled before the index is set, because SetCheckedButton
			// reads them.
			_indexToButton[0] = DeckAButton;
			_indexToButton[1] = DeckBButton;
			_indexToButton[2] = DeckCButton;

			_indexToImage[0] = DeckAImage;
			_indexToImage[1] = DeckBImage;
			_indexToImage[2] = DeckCImage;

			// This assignment also calls SelectDeck with the player's own active index.
			CurrentlySelectedIndex = RootController.Instance.Player.ActiveDeckIndex;

		}
		/// <summary>
		/// Called when button a has been clicked.
		/// </summary>
		public void OnButtonAClicked()
		{
			CurrentlySelectedIndex = 0;
		}

		/// <summary>
		/// Called when button b has been clicked.
		/// </summary>
		public void OnButtonBClicked()
		{
			CurrentlySelectedIndex = 1;
		}

		/// <summary>
		/// Called when button c has been clicked.
		/// </summary>
		public void OnButtonCClicked()
		{
			CurrentlySelectedIndex = 2;
		}

		/// <summary>
		/// Disables or enables the deck selection buttons.
		/// </summary>
		/// <param name="enabled">Disables buttons if equal to false, otherwise it enables it.</param>
		public void SetButtonsEnabled(bool enabled)
		{
			foreach(var button in _indexToButton)
			{
				button.interactable = enabled;
			}
		}

		private void SetCheckedButton()
		{
			// The loop and both arrays are sized by Constants.DeckCount.
			for(int i = 0; i < Constants.DeckCount; i++)
			{
				Color newColor = i == CurrentlySelectedIndex ? checkedColor : uncheckedColor;
				_indexToImage[i].color = newColor; // Set Image Color
				var buttonColors = _indexToButton[i].colors;
				// Only the normal state color changes; the highlighted and pressed colors stay as
				// set in the inspector.
				buttonColors.normalColor = newColor; // Set Button Color on Release
				_indexToButton[i].colors = buttonColors;
			}
		}
	}
}
