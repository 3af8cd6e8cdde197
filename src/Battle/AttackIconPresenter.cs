using UnityEngine;

namespace MELROREN.Battle
{
    /// <summary>
    /// Multiple-attack-directions trait icon that adds which directions the attack reaches.
    /// </summary>
    public class AttackIconPresenter : TraitIconPresenter
    {
        public bool Left { get { return this.left; } }
        [SerializeField]
        private bool left;

        public bool Middle { get { return this.middle; } }
        [SerializeField]
        private bool middle;

        public bool Right { get { return this.right; } }
        [SerializeField]
        private bool right;
    }
}
