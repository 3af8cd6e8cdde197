// What the Main scene holds for the card screens, in place of its scene asset: the card collection
// (the cards tab, where decks are built), the card info and the card compare views, each wired as
// Scenes.Wire leaves a scene, with what wiring cannot tell set here.
using IXBERO.AlertSystem.Animation;
using MELROREN.Battle;
using MELROREN.Effects;
using MELROREN.Properties;
using MELROREN.UI;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;
using static Host.Scenes;

namespace Host
{
    public static class CollectionViews
    {
        /// <summary>Seconds the used card flies into the deck slot tapped before its clip's end event.</summary>
        private const float SwitchSeconds = 0.5f;

        /// <summary>Seconds a view's open transition lasts; the view is shown at its end.</summary>
        private const float OpenSeconds = 0.25f;

        /// <summary>The card rows' stick strength: the offset from the card chosen shrinks to a hundredth a second.</summary>
        private const float ScrollStickStrength = 100f;

        /// <summary>
        /// The deck builder: the list (deck rows, found cards not in the deck, one section per territory)
        /// scrolled by the component beside it, and the used card's preview with its flight clip.
        /// </summary>
        public static CardCollectionViewController CardCollectionView(GameObject navigation)
        {
            CardCollectionViewController controller = View<CardCollectionViewController>(navigation, "CardCollectionView");
            GameObject view = controller.gameObject;
            ScrollRect list = Child(view, "cardsList").AddComponent<ScrollRect>();
            SetField(controller, "cardsList", list);
            SetField(controller, "scrollToPositionComponent", list.gameObject.AddComponent<ScrollToPosition>());
            CardCollectionSection[] territories = new CardCollectionSection[new CampaignProperties().TerritoryCount];
            for (int i = 0; i < territories.Length; ++i)
            {
                territories[i] = Add<CardCollectionSection>(view, "Battleground" + (i + 1));
            }
            SetField(controller, "battlegroundSections", territories);

            GameObject preview = Child(view, "previewCardParent");
            preview.SetActive(false);
            preview.AddComponent<Animator>();
            preview.AddComponent<SwitchAnimation>();
            PreviewCard previewCard = preview.AddComponent<PreviewCard>();
            SetField(previewCard, "collectionView", controller);
            SetField(controller, "previewCardParent", preview);
            Join(previewCard, previewCard.OnCancelClicked);

            // The card presenter wiggles only while a deck slot is to be tapped; its new-card clip lasts a second.
            CollectionCardPresenter card = Child(Prefabs(controller), "cardPrefab").AddComponent<CollectionCardPresenter>();
            WiggleElement wiggle = (WiggleElement)Wire(card.gameObject.AddComponent<WiggleElement>());
            wiggle.enabled = false;
            SetField(card, "wiggler", wiggle);
            Animation newCard = Child(card.gameObject, "newCardAnimation").AddComponent<Animation>();
            newCard.clip = new AnimationClip { name = "NewCard", length = 1.0f };
            SetField(card, "newCardAnimation", newCard);
            SetField(controller, "cardPrefab", Wire(card));
            Join(card.CardClickHandler.gameObject, card.OnCardClicked);
            Join(GetField<GameObject>(card, "useButton"), card.OnUseClicked);
            Join(GetField<GameObject>(card, "infoButton"), card.OnInfoClicked);
            Join(GetField<GameObject>(card, "upgradeButton"), card.OnUpgradeClicked);
            Wire(controller);
            Join(controller, controller.OnShowNewCardsClicked);
            DeckSelectionController decks = controller.GetComponentInChildren<DeckSelectionController>(true);
            Join(GetField<Button>(decks, "DeckAButton").gameObject, decks.OnButtonAClicked);
            Join(GetField<Button>(decks, "DeckBButton").gameObject, decks.OnButtonBClicked);
            Join(GetField<Button>(decks, "DeckCButton").gameObject, decks.OnButtonCClicked);
            SortOrderController sorting = controller.SortOrderController;
            foreach (string field in new[] { "energyCostButton", "deployTimeButton", "healthButton", "attackTimeButton", "damageButton", "damagePerSecondButton" })
            {
                Button button = GetField<Button>(sorting, field);
                UnityEventTools.AddObjectPersistentListener<Button>(button.onClick, sorting.OnButtonClicked, button);
            }
            return controller;
        }

        /// <summary>One card: its stats per level in a row of the card at each level, upgrade, use and compare.</summary>
        public static CardInfoViewController CardInfoView(GameObject navigation)
        {
            CardInfoViewController controller = View<CardInfoViewController>(navigation, "CardInfoView");
            SetField(controller, "scrollStickStrength", ScrollStickStrength);
            Wire(controller);
            controller.GetComponentInChildren<ScrollRect>(true).onValueChanged.AddListener(controller.OnScrollChanged);
            Join(GetField<Button>(controller, "useButton").gameObject, controller.OnUseClicked);
            Join(GetField<Button>(controller, "upgradeButton").gameObject, controller.OnUpgradeClicked);
            Join(GetField<GameObject>(controller, "redUpgradeButton"), controller.OnUpgradeClicked);
            Join(controller, controller.OnCompareClicked);
            Join(controller, controller.OnCloseClicked);
            Join(controller, controller.ScrollLeft);
            Join(controller, controller.ScrollRight);
            // A card's stats explain themselves when tapped, and so do its trait icons.
            CardAtLevelPresenter card = GetField<CardAtLevelPresenter>(controller, "cardAtLevelPrefab");
            Join(card, card.ExplainDamage);
            Join(card, card.ExplainDamagePerSecond);
            Join(card, card.ExplainEnergy);
            Join(card, card.ExplainHealth);
            SetField(card.GetComponentInChildren<TraitIconController>(true), "isClickable", true);
            return controller;
        }

        /// <summary>A card beside each other found card in turn, stat by stat, the better and worse in their colours.</summary>
        public static CardCompareViewController CardCompareView(GameObject navigation)
        {
            CardCompareViewController controller = View<CardCompareViewController>(navigation, "CardCompareView");
            SetField(controller, "scrollStickStrength", ScrollStickStrength);
            foreach (string name in new[] { "cardStats", "compareStats" })
            {
                CardStatsPresenter stats = Add<CardStatsPresenter>(controller.gameObject, name);
                SetField(stats, "betterColor", Color.green);
                SetField(stats, "worseColor", Color.red);
                SetField(stats, "equalColor", Color.white);
                SetField(controller, name, stats);
            }
            Wire(controller);
            controller.GetComponentInChildren<ScrollRect>(true).onValueChanged.AddListener(controller.OnScrollChanged);
            Join(GetField<Button>(controller, "swapButton").gameObject, controller.OnSwitchClicked);
            Join(controller, controller.OnCloseClicked);
            Join(controller, controller.ScrollLeft);
            Join(controller, controller.ScrollRight);
            return controller;
        }

        /// <summary>
        /// Gives each trait icon list among the root's prefabs an icon for each trait, and for attack
        /// and heal one for each set of directions (BattleScene.FillTraitIcons).
        /// </summary>
        public static void AddTraitIcons(GameObject root)
        {
            foreach (TraitIconList list in root.transform.Find("Prefabs").GetComponentsInChildren<TraitIconList>(true))
                BattleScene.FillTraitIcons(list);
        }

        /// <summary>A view under the navigation, inactive until the navigation shows it, with the open transition it plays then.</summary>
        private static T View<T>(GameObject navigation, string name) where T : ViewController
        {
            GameObject view = Child(navigation, name);
            view.SetActive(false);
            UIAnimation open = Child(view, "transitionsObject").AddComponent<UIAnimation>();
            SetField(open, "key", "View.Open.Fade");
            SetField(open, "duration", OpenSeconds);
            open.enabled = false;
            T controller = view.AddComponent<T>();
            SetField(controller, "transitionsObject", open.gameObject);
            return controller;
        }

        /// <summary>
        /// The preview card's animator: a ToSlot trigger starts the flight into that deck slot, whose
        /// clip ends with the event telling the preview card the switch is over.
        /// </summary>
        private class SwitchAnimation : MonoBehaviour
        {
            private float _endTime = -1f;

            private void Update()
            {
                Animator animator = GetComponent<Animator>();
                for (int slot = 0; slot < 8; ++slot)
                {
                    if (animator.GetBool("ToSlot" + slot))
                    {
                        animator.ResetTrigger("ToSlot" + slot);
                        _endTime = Time.time + SwitchSeconds;
                    }
                }
                if (_endTime >= 0f && Time.time >= _endTime)
                {
                    _endTime = -1f;
                    GetComponent<PreviewCard>().OnUseAnimationFinish();
                }
            }
        }
    }
}
