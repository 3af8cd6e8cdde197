/*
 * Fills a card detail alert for a card at a given level: a fresh card presenter, name,
 * description, coloured rarity, damage per second, attack time and deploy time. Init can be called
 * again on the same alert, because it replaces the previous card presenter.
 */
using UnityEngine;
using UnityEngine.UI;
using IXBERO.AlertSystem;
using MELROREN.Controller;
using MELROREN.Properties;
using MELROREN.UI;
using IXBERO.Localization;

namespace MELROREN.UI {
    public class CardInfoAlert : Alert {
        [SerializeField] private CardAtLevelPresenter cardPresenterPrefab;
        [SerializeField] private Text title;
        [SerializeField] private Text description;
        [SerializeField] private Text rarityLabel;
        [SerializeField] private RectTransform cardRoot;
        [SerializeField][Space(8)] private CardPropertyPresenter damagePerSecondElement;
        [SerializeField] private CardPropertyPresenter hitSpeedElement;
        [SerializeField] private CardPropertyPresenter deployTimeElement;

        public CardAtLevelPresenter Card { get; private set; }

        public void Init(CardProperties card, int level = 1) {
            // Destroys the presenter from an earlier Init, so only one card is shown under
            // cardRoot.
            if(Card != null) Destroy(Card.gameObject);

            Card = Instantiate(cardPresenterPrefab);
            Card.transform.SetParent(cardRoot, false);

            // The card is sized from cardRoot's current width.
            Card.SetCard(card, level, cardRoot.rect.width);

            float attackSpeedSeconds = card.AttackSpeedInSeconds;
            int damage = card.GetAttackAtLevel(level);
            // Damage per second is the level's attack divided by attack time, shown with one
            // decimal; 120 damage over 1.5 seconds shows 80.0. The int divided by a float gives
            // float division.
            SetCardProperty(damagePerSecondElement, Localization.Key("damage_per_second"), Localization.Float(damage / attackSpeedSeconds, 1));

            TextLocalizer.SetOriginalText(title         , CalrofenLocalizations.GetCardName(card));
            TextLocalizer.SetOriginalText(description   , CalrofenLocalizations.GetCardDescription(card));
            Color rarityColor = GlobalUIColors.GetRarityColor(card.Rarity);
            // Displays as "<card_rarity>: <rarity name>", with the name tinted in the rarity's
            // colour.
            TextLocalizer.SetOriginalText(rarityLabel   , Localization.Format("{0}: {1}", Localization.Key("card_rarity"), Localization.Colored(rarityColor, CalrofenLocalizations.GetRarity(card.Rarity))));

            SetCardProperty(hitSpeedElement, Localization.Key("attack_time"), Localization.Float(attackSpeedSeconds, 1));
            SetCardProperty(deployTimeElement, Localization.Key("deploy_time"), Localization.Float(card.GetDeployTimeAtLevel(level), 1));
        }

        private void SetCardProperty(CardPropertyPresenter presenter, Localization.RawString name, Localization.RawString value) {
            presenter.Init(name, value);
        }

        public void OnCloseClicked() {
            Hide();
        }
    }
}
