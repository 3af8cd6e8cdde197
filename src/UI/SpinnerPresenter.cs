/*
 * Holds a spinner's rotation speed and writes it to the animator's RotationSpeed float on Start
 * and on inspector edits, but only while active and enabled.
 */
using UnityEngine;

namespace MELROREN.UI
{
    public class SpinnerPresenter : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;

        [SerializeField]
        private float speed = 1;

        private static readonly int RotationSpeedHash = Animator.StringToHash("RotationSpeed");

        private void Start()
        {
            SetSpeed(speed);
        }

        private void OnValidate()
        {
            SetSpeed(speed);
        }

        public void SetSpeed(float rotationsPerSecond)
        {
            speed = rotationsPerSecond;
            if (isActiveAndEnabled) animator.SetFloat(RotationSpeedHash, speed);
        }
    }
}
