/*
 * Builds the trait icons for one card at one level. Initialize creates a TraitIconList child once,
 * hides all its icons, picks one presenter per shown trait (attack and heal icons chosen by their
 * direction combination), optionally orders them by unlock level, activates and sizes them, and
 * finally applies special handles that move icons under custom parents and swap their sprites.
 * _activeTraitIcons pairs each shown presenter with its trait and is what UpdateTraitIcons and
 * GetActiveIcon read, so both need Initialize to have run.
 */
using System.Collections.Generic;
using IXBERO;
using MELROREN.Properties;
using MELROREN.UI;
using MELROREN.Utilities;
using UnityEngine;

namespace MELROREN.Battle
{
    public class TraitIconController : MonoBehaviour
    {
        [SerializeField] 
        private bool sortIconsOnUnlockLevel;
        
        [SerializeField] 
        private List<SpecialIconHandle> specialIconHandles;
        
        [SerializeField]
        private TraitIconList traitIconsPrefab;
        
        [SerializeField] 
        private bool isClickable;
        
        [SerializeField] 
        private bool showGlowAnimation;

        [SerializeField]
        private int iconSize;

        private CardProperties _cardProperties;
        private int _level;
        private TraitIconList _traitIcons;
        private bool _isOpponent;
        private float _iconSize;
        
        /// <summary>
        /// After a two-sided heal split the Heal trait appears twice in this list.
        /// </summary>
        private readonly List<Tuple<TraitIconPresenter, CardProperties.Trait>> _activeTraitIcons =
            new List<Tuple<TraitIconPresenter, CardProperties.Trait>>();

        public void Initialize(CardProperties cardProperties, int cardLevel, bool isOpponentCard, float iconSizeOverride = -1)
        {
            _cardProperties = cardProperties;
            _level = cardLevel;
            _isOpponent = isOpponentCard;
            // -1 means no override; e.g. a field value of 40 with override -1 gives 40, while an
            // override of 60 gives 60.
            _iconSize = iconSizeOverride == -1 ? iconSize : iconSizeOverride;
            
            // The list is instantiated only once and reused on later calls; SetParent with false
            // keeps its local layout values.
            if (_traitIcons == null)
            {
                _traitIcons = Instantiate(traitIconsPrefab);
                _traitIcons.transform.SetParent(transform, false);
            }
            
            var activeTraits = cardProperties.GetTraitsAtLevel(cardLevel);
            
            // Order matters: the clear must precede the new entries, sorting must precede
            // activation so sibling order is set, and the special handles come last because they
            // look up icons that must already be listed.
            DeactivateAllIcons();
            DetermineActiveIcons(cardLevel, activeTraits, cardProperties);

            if (sortIconsOnUnlockLevel)
            {
                SortIcons(cardProperties);
            }
            
            ActivateIcons();
            
            SetSpecialIconHandles();
        }
        
        public void UpdateTraitIcons(List<CardProperties.Trait> activeTraits)
        {
            // Iterates a copy because matching entries are removed from _activeTraitIcons inside
            // the loop.
            var currentTraitIcons = new List<Tuple<TraitIconPresenter, CardProperties.Trait>>(_activeTraitIcons);
            foreach (var icon in currentTraitIcons)
            {
                // Icons whose trait is no longer active play their use animation and leave the
                // list; traits in activeTraits without an icon are not added.
                if (activeTraits.Contains(icon.Value2))
                {
                    continue;
                }
                
                icon.Value1.PlayUseAnimation();
                _activeTraitIcons.Remove(icon);
            }
        }

        public TraitIconPresenter GetActiveIcon(CardProperties.Trait trait)
        {
            // Find returns null when no entry matches; with duplicate traits the first entry wins.
            var result = _activeTraitIcons.Find(x => x.Value2 == trait);

            return result == null ? null : result.Value1;
        }

        private void DeactivateAllIcons()
        {
            _activeTraitIcons.Clear();

            _traitIcons.DeactivateAllIcons();
        }

        private void ActivateIcons()
        {
            for (int i = 0; i < _activeTraitIcons.Count; i++)
            {
                var presenter = _activeTraitIcons[i].Value1;
                presenter.gameObject.SetActive(true);
                presenter.Initialize(isClickable, showGlowAnimation, _iconSize);
            }
        }

        private void DetermineActiveIcons(int cardLevel, IEnumerable<CardProperties.Trait> activeTraits, CardProperties cardProperties)
        {
            // Traits outside these cases get no icon; multiple attack directions and heal need the
            // level to choose which combined icon to show.
            foreach (var trait in activeTraits)
            {
                switch (trait)
                {
                    case CardProperties.Trait.MultipleAttackDirections:
                        AddAttackIcon(cardLevel, cardProperties);
                        break;
                    case CardProperties.Trait.Heal:
                        AddHealIcon(cardLevel, cardProperties);
                        break;
                    case CardProperties.Trait.StrikeBack:
                    case CardProperties.Trait.Shield:
                    case CardProperties.Trait.Ambush:
                    case CardProperties.Trait.FastAttacker:
                    case CardProperties.Trait.Rampage:
                    case CardProperties.Trait.Revive:
                    case CardProperties.Trait.Energize:
                    case CardProperties.Trait.Drain:
                    case CardProperties.Trait.Stun:
                    case CardProperties.Trait.Poison:    
                        AddActiveIcon(trait);
                        break;
                }
            }
        }
        
        private void AddActiveIcon(CardProperties.Trait trait){
            var icon = _traitIcons.GetTraitIcon(trait, _isOpponent);
            AddActiveIcon(trait, icon);
        }

        private void AddActiveIcon(CardProperties.Trait trait, TraitIconPresenter icon)
        {
            _activeTraitIcons.Add(new Tuple<TraitIconPresenter, CardProperties.Trait>(icon, trait));
        }

        private void AddAttackIcon(int cardLevel, CardProperties props)
        {
            var left = props.CanAttackDirectionAtLevel(CardProperties.Direction.Left, cardLevel);
            var middle = props.CanAttackDirectionAtLevel(CardProperties.Direction.Middle, cardLevel);
            var right = props.CanAttackDirectionAtLevel(CardProperties.Direction.Right, cardLevel);
            
            // E.g. a card able to attack left and right but not middle at this level gets the icon
            // flagged left true, middle false, right true, mirrored for an opponent.
            AddActiveIcon(CardProperties.Trait.MultipleAttackDirections, _traitIcons.GetAttackIcon(left, middle, right, _isOpponent));
        }

        private void AddHealIcon(int cardLevel, CardProperties props)
        {
            var left = props.CanHealDirectionAtLevel(CardProperties.Direction.Left, cardLevel);
            var right = props.CanHealDirectionAtLevel(CardProperties.Direction.Right, cardLevel);
            AddActiveIcon(CardProperties.Trait.Heal, _traitIcons.GetHealIcon(left, right, _isOpponent));
        }

        private void SortIcons(CardProperties cardProperties)
        {
            // Ascending unlock level; the reverse loop then moves each icon to the front, so index
            // 0 ends first. E.g. levels 3, 1, 2 sort to 1, 2, 3, then 3, 2 and 1 are moved to the
            // front in turn, giving 1, 2, 3.
            _activeTraitIcons.Sort(
                (lhs, rhs) =>
                    cardProperties.GetUnlockLevel(lhs.Value2) - cardProperties.GetUnlockLevel(rhs.Value2));

            for (var i = _activeTraitIcons.Count - 1; i >= 0; i--)
            {
                _activeTraitIcons[i].Value1.GetComponent<RectTransform>().SetAsFirstSibling();
            }
        }

        private void SetSpecialIconHandles()
        {
            // Walks all of the card's traits, not just those unlocked; traits without a handle or
            // without an active icon are skipped.
            for (var i = 0; i < _cardProperties.Traits.Count; i++)
            {
                var cardTrait = _cardProperties.Traits[i];
                var handle = specialIconHandles.Find(t => t.trait == cardTrait);
                if (handle == null)
                {
                    continue;
                }

                var traitPresenter = GetActiveIcon(handle.trait);

                if (traitPresenter == null)
                {
                    continue;
                }

                // Either check that fails logs and returns, so traits after this one get no
                // special handling either.
                if (handle.traitParent.Length <= 0 ||
                    handle.traitImage.Length <= 0)
                {
                    Debug.LogErrorFormat(
                        "A special icon handle has been defined, but no handles have been set for trait '{0}'!",
                        cardTrait);
                    return;
                }

                if (handle.traitParent.Length != handle.traitImage.Length)
                {
                    Debug.LogErrorFormat(
                        "A special icon handle has been defined, but the parents and images count don't match for trait '{0}'!",
                        cardTrait);
                    return;
                }

                // Heal uses the first two parents and sprites, for the left and right icons; any
                // other trait uses only the first pair.
                if (handle.trait == CardProperties.Trait.Heal)
                {
                    SetSpecialHealSprites(traitPresenter as HealIconPresenter, handle.traitParent, handle.traitImage);
                }
                else
                {
                    SetSpecialSprite(traitPresenter, handle.traitParent[0], handle.traitImage[0]);
                }

            }
        }

        private void SetSpecialSprite(TraitIconPresenter traitToSet, Transform parent, Sprite sprite)
        {
            traitToSet.transform.SetParent(parent, false);
            traitToSet.SetImage(sprite);
        }

        /// <summary>
        /// The single-sided left and right heal icons are always reparented and given new sprites,
        /// but they replace the combined icon only when it covers both sides: its entry is removed
        /// and it is hidden, and the two singles are listed and shown. Both arrays need at least
        /// two entries.
        /// </summary>
        private void SetSpecialHealSprites(HealIconPresenter traitToSet, Transform[] parents, Sprite[] sprites)
        {
            var leftIcon = _traitIcons.GetHealIcon(true, false, _isOpponent);
            SetSpecialSprite(leftIcon, parents[0], sprites[0]);
            var rightIcon = _traitIcons.GetHealIcon(false, true, _isOpponent);
            SetSpecialSprite(rightIcon, parents[1], sprites[1]);

            if (traitToSet.Left && traitToSet.Right)
            {
                _activeTraitIcons.Remove(_activeTraitIcons
                    .Find(x => x.Value2 == CardProperties.Trait.Heal));
                _activeTraitIcons.Add(new Tuple<TraitIconPresenter, CardProperties.Trait>(leftIcon, CardProperties.Trait.Heal));
                _activeTraitIcons.Add(new Tuple<TraitIconPresenter, CardProperties.Trait>(rightIcon, CardProperties.Trait.Heal));
                traitToSet.gameObject.SetActive(false);
                leftIcon.gameObject.SetActive(true);
                rightIcon.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Inspector data for one trait: traitParent and traitImage are parallel arrays, the parent
        /// at index i paired with the sprite at index i.
        /// </summary>
        [System.Serializable]
        private class SpecialIconHandle
        {
            [SerializeField]
            public CardProperties.Trait trait;

            [SerializeField]
            public Transform[] traitParent;

            [SerializeField]
            public Sprite[] traitImage;
        }
    }
}
