/*
 * Shows a card pack gift together with a localized explanation whose last sentence contains a
 * clickable link. The link is embedded as a TextMeshPro link tag with a fixed ID, and the click
 * handler opens an external page only when the pressed link carries that same ID.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.CardPacks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class LeaderboardTransitionGiftAlert : Alert
    {
		/// <summary>
		/// Shared by the tag written in SetData and the check in OnExplanationClicked; both must
		/// match for the link to react.
		/// </summary>
		private const string TMPLinkId = "forumLink";

		[SerializeField]
		private TextMeshProUGUI explanationText = null;

		[SerializeField]
		private Image cardPackImage = null;

		[SerializeField]
		private CardPackImages cardPackImages = null;

		[SerializeField]
		private Color urlLinkColor;

		public void SetData(CardPack cardPack)
		{
			var link = string.Format("link={0}", TMPLinkId);
			var explanationLine0 = Localization.Key("leaderboard_gift_sentence_0");
			var explanationLine1 = Localization.Key("leaderboard_gift_sentence_1");
			var explanationLine2 = Localization.Key("leaderboard_gift_sentence_2");
			var explanationLine3 = Localization.Format(Localization.Key("leaderboard_gift_sentence_3"),
				Localization.Underlined(Localization.Colored(urlLinkColor, Localization.Tagged(link, Localization.Key("quanotro.forum")))));

			// Sentences 1 and 2 share a line separated by a space; sentences 0 and 3 each get
			// their own line.
			var explanationLines = Localization.Format("{0}\n{1} {2}\n{3}", explanationLine0, explanationLine1, explanationLine2, explanationLine3);
			TextLocalizer.SetOriginalText(explanationText, explanationLines);

			cardPackImage.sprite = cardPackImages.GetLargeSprite(cardPack.Properties.PackType);
		}

		public void OnExplanationClicked(BaseEventData data)
		{
			var eventData = data as PointerEventData;
			// Events that are not pointer events carry no press position, so they are ignored.
			if (eventData == null)
			{
				return;
			}

			var linkIndex = TMP_TextUtilities.FindIntersectingLink(explanationText, eventData.pressPosition, eventData.pressEventCamera);
			// FindIntersectingLink returns -1 when no link lies under the press point, and the
			// upper bound keeps the index inside the link table.
			if (linkIndex >= 0 && linkIndex < explanationText.textInfo.linkCount)
			{
				var linkInfo = explanationText.textInfo.linkInfo[linkIndex];
				if (linkInfo.GetLinkID() == TMPLinkId)
				{
					Application.OpenURL("https://www.gamestudio.example/calrofen_update");
				}
			}
		}
    }
}
