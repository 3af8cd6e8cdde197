using System.Collections.Generic;
using MELROREN.Properties;
using UnityEngine;

namespace MELROREN.Battle
{
    /// <summary>
    /// Looks up trait icon presenters from a serialized list, by trait alone or, for heal and
    /// attack icons, by their direction flags, and hands back the mirrored counterpart when asked
    /// for an opponent's icon.
    /// </summary>
    public class TraitIconList : MonoBehaviour
    {
        [SerializeField]
        private List<TraitIconPresenter> traitPresenters;

        public TraitIconPresenter GetTraitIcon(CardProperties.Trait trait, bool mirror)
        {
            // Find yields the first presenter with this trait, or null when none exists;
            // GetMirroredPresenter falls back to the presenter itself when it has no mirror.
            var icon = traitPresenters.Find(x => x.Trait == trait);
            return mirror ? icon.GetMirroredPresenter() : icon;
        }
        
        public TraitIconPresenter GetHealIcon(bool left, bool right, bool mirror)
        {
            var icon = traitPresenters.Find(x =>
            {
                if (x.Trait == CardProperties.Trait.Heal)
                {
                    // Heal entries are treated as HealIconPresenter so the exact left/right
                    // combination can be matched, e.g. left true and right false for a left-only
                    // icon.
                    var healPresenter = x as HealIconPresenter;
                    return healPresenter.Left == left && healPresenter.Right == right;
                }

                return false;
            });
            return mirror ? icon.GetMirroredPresenter() : icon;
        }

        public TraitIconPresenter GetAttackIcon(bool left, bool middle, bool right, bool mirror)
        {
            var icon = traitPresenters.Find(x =>
            {
                if (x.Trait == CardProperties.Trait.MultipleAttackDirections)
                {
                    var attackPresenter = x as AttackIconPresenter;
                    return attackPresenter.Left == left && attackPresenter.Middle == middle && attackPresenter.Right == right;
                }

                return false;
            });
            return mirror ? icon.GetMirroredPresenter() : icon;
        }

        public void DeactivateAllIcons()
        {
            for (int i = 0; i < traitPresenters.Count; i++)
            {
                traitPresenters[i].gameObject.SetActive(false);
            }
        }
    }
}
