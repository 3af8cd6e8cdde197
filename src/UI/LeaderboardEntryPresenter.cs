using IXBERO.Localization;
using MELROREN.Model;
using UnityEngine;

namespace MELROREN.UI
{
	/// <summary>
	/// One row of a leaderboard: rank, name, score and the cards of the player's deck. The
	/// player's own row is highlighted, and for a guest it also shows a prompt to log in.
	/// </summary>
	public class LeaderboardEntryPresenter : MonoBehaviour
	{
		#region Exposed in Unity

		[SerializeField]
		private GameObject selectedUnderlay;

		[SerializeField]
		private GameObject logInHint;

		[SerializeField]
		private TMPro.TextMeshProUGUI rankLabel;

		[SerializeField]
		private TMPro.TextMeshProUGUI playerNameLabel;

		[SerializeField]
		private TMPro.TextMeshProUGUI scoreLabel;

		/// <summary>
		/// One presenter per deck slot; slots beyond the deck's size are hidden.
		/// </summary>
		[SerializeField]
		private UIBareCardPresenter[] deckCards = new UIBareCardPresenter[0];

		#endregion

		private bool _selected;
		private bool _loggedIn;
		private int _primaryScore;
		private string _rank;
		private string _playerName;
		private BattleDeck _deck;

		/// <summary>
		/// The row is the current player's own.
		/// </summary>
		public bool Selected
		{
			get { return _selected; }
			set
			{
				_selected = value;
				selectedUnderlay.SetActive(value);
				UpdateLogInHint();
			}
		}

		/// <summary>
		/// The current player is logged in.
		/// </summary>
		public bool LoggedIn
		{
			get { return _loggedIn; }
			set
			{
				_loggedIn = value;
				UpdateLogInHint();
			}
		}

		public int PrimaryScore
		{
			get { return _primaryScore; }
			set
			{
				_primaryScore = value;
				scoreLabel.SetOriginalText(Localization.Integer(value));
			}
		}

		/// <summary>
		/// The rank as shown, already formatted.
		/// </summary>
		public string Rank
		{
			get { return _rank; }
			set
			{
				_rank = value;
				rankLabel.SetOriginalText(Localization.Literal(value));
			}
		}

		public string PlayerName
		{
			get { return _playerName; }
			set
			{
				_playerName = value;
				playerNameLabel.SetOriginalText(Localization.Literal(value));
			}
		}

		/// <summary>
		/// The deck shown card by card; null shows none.
		/// </summary>
		public BattleDeck Deck
		{
			get { return _deck; }
			set
			{
				_deck = value;
				var count = value == null ? 0 : value.Count;
				for (var i = 0; i < deckCards.Length; i++)
				{
					var show = i < count;
					deckCards[i].gameObject.SetActive(show);
					if (show)
					{
						deckCards[i].SetCard(value[i]);
					}
				}
			}
		}

		/// <summary>
		/// A guest's own row asks to log in, since a guest has no place on the board.
		/// </summary>
		private void UpdateLogInHint()
		{
			logInHint.SetActive(_selected && !_loggedIn);
		}
	}
}
