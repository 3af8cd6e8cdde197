/*
 * Shows one card at a given level, with its localized name as the title.
 */
using IXBERO.AlertSystem;
using IXBERO.Localization;
using MELROREN.Properties;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.UI
{
    public class MinimalCardInfoAlert : Alert
    {
        [SerializeField]
        private CardAtLevelPresenter cardPresenterPrefab = null;

        [SerializeField]
        private Text title = null;

        [SerializeField]
        private RectTransform cardRoot = null;

        private CardAtLevelPresenter _cardPresenter;

        public override bool Cancellable
        {
            get { return false; }
        }
        public void Init(CardProperties card, int level)
        {
            // Each Init replaces the previous presenter, so only one card is shown at a time.
            if (_cardPresenter != null)
            {
                Destroy(_cardPresenter.gameObject);
            }
            _cardPresenter = Instantiate<CardAtLevelPresenter>(cardPresenterPrefab);
            _cardPresenter.transform.SetParent(cardRoot, false);
            // The root's current width is passed so the card is sized to fit its container.
            _cardPresenter.SetCard(card, level, cardRoot.rect.width);
            TextLocalizer.SetOriginalText(title, CalrofenLocalizations.GetCardName(card));
        }
    }
}
