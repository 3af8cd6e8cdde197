/*
 * A trait icon that stores, as inspector flags, whether the heal applies to the left side, the
 * right side, or both.
 */
using UnityEngine;

namespace MELROREN.Battle
{
    public class HealIconPresenter : TraitIconPresenter
    {
        public bool Left { get { return this.left; } }
        [SerializeField]
        private bool left;

        public bool Right { get { return this.right; } }
        [SerializeField]
        private bool right;
    }
}
