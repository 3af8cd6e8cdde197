using UnityEngine;

namespace MELROREN
{
    //This class is in charge of advertising related events in the animation over to the
    //rest of the game, like the animation end event, for example. Also, it manages the
    //lifecycle of the required animation objects

    public class CardAnimationController : MonoBehaviour
    {
        public delegate void AnimationEndedHandler(CardAnimationController animController);

        /// <summary>
        /// Subscribers get the controller that ended, so one handler can serve several objects.
        /// </summary>
        public AnimationEndedHandler OnAnimationEndedEvent;

        [SerializeField]
        private bool destroyWhenFinished = true;

        /// <summary>
        /// Listeners are told before the object may be destroyed.
        /// </summary>
        public void OnAnimationEnded()
        {
            if (OnAnimationEndedEvent != null)
            {
                OnAnimationEndedEvent(this);
            }

            if (destroyWhenFinished)
            {
                Destroy(gameObject);
            }
        }
    }
}
