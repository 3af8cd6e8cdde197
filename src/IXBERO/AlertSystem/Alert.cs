/*
 * A UI alert window whose show and hide are driven by UIAnimation components found under
 * animationsObject, tracked through an AlertStatus that moves from Hidden to Showing to Shown to
 * Hiding. Initialize must run first: it links the alert to its AlertController and camera and
 * sorts the animations into show and hide lists by key. Each transition waits only on the longest
 * animation in its list. It then updates the status, toggles the GameObject, calls the optional
 * callback and raises ShownEvent or HiddenEvent. Hide asks the controller to hide the alert rather
 * than animating directly.
 */
using IXBERO.AlertSystem.Animation;
using System.Collections.Generic;

using MELROREN.Audio;

using UnityEngine;
using UnityEngine.EventSystems;

namespace IXBERO.AlertSystem {
    [DisallowMultipleComponent]
    public class Alert : UIBehaviour
    {
        [Header("Alert")]
        [SerializeField]
        private Canvas canvas = null;

        [SerializeField]
        private CanvasGroup canvasGroup = null;

        [SerializeField]
        private RectTransform windowRect = null;

        [SerializeField]
        private GameObject animationsObject = null;

        /// <summary>
        /// Starts Hidden so that the first PerformShowAnimations call is not skipped.
        /// </summary>
        private AlertStatus _status = AlertStatus.Hidden;
        private AlertController _alertController = null;
        /// <summary>
        /// Null until Initialize runs, and the Perform methods iterate these lists, so calling
        /// those methods earlier throws.
        /// </summary>
        private IList<UIAnimation> _showAnimations;
        private IList<UIAnimation> _hideAnimations;

        public event HiddenEventHandler HiddenEvent;
        public event ShownEventHandler ShownEvent;

        public void FireHiddenEvent() {
            if(HiddenEvent != null) {
                HiddenEvent(this);
            }
        }

        public void FireShownEvent() {
            if(ShownEvent != null) {
                ShownEvent(this);
            }
        }

        public void Initialize(AlertController alertController) {
            _alertController = alertController;
            canvas.worldCamera = _alertController.AlertCamera; 
            _status = AlertStatus.Hidden;

            List<UIAnimation> showAnimations = new List<UIAnimation>();
            List<UIAnimation> hideAnimations = new List<UIAnimation>();
            UIAnimation[] allAnimations = UIAnimation.GetAllAnimations(animationsObject, "Alert.*");
            foreach(var animation in allAnimations) {
                // Keys look like Alert.Show or Alert.Show.Fade. After the six-character prefix,
                // the part up to the next dot picks the list, so Alert.Hide.Slide yields Hide.
                string secondLevelKey = animation.Key.Substring(6); // Cut away "Alert."
                int idxDot = secondLevelKey.IndexOf('.');
                if(idxDot >= 0) {
                    secondLevelKey = secondLevelKey.Substring(0, idxDot);
                }
                if(secondLevelKey.Equals("Show")) {
                    showAnimations.Add(animation);
                }
                else if(secondLevelKey.Equals("Hide")) {
                    hideAnimations.Add(animation);
                }
                else {
                    Debug.LogWarning("Unknown alert animation key: " + animation.Key + " (expected either Alert.Show, Alert.Hide or Alert.ShowHide)");
                }
            }
            // Exposed read-only so that callers can't change which animations a transition waits
            // on.
            _showAnimations = showAnimations.AsReadOnly();
            _hideAnimations = hideAnimations.AsReadOnly();
        }

        #region Properties
        public Canvas Canvas {
            get {
                return canvas;
            }
        }

        public CanvasGroup CanvasGroup {
            get {
                return canvasGroup;
            }
        }

        public AlertStatus Status {
            get {
                return _status;
            }
        }

        public IList<UIAnimation> ShowAnimations {
            get {
                return _showAnimations;
            }
        }

        public IList<UIAnimation> HideAnimations {
            get {
                return _hideAnimations;
            }
        }

        public virtual bool Cancellable {
            get {
                return true;
            }
            set {
            }
        }

        #endregion

        /// <summary>
        /// Sounds play only on entering Showing or Hiding, not on reaching Shown or Hidden.
        /// </summary>
        public void UpdateStatus(AlertStatus status) {
            _status = status;
            if(_status == AlertStatus.Showing) {
                AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.ScreenOpens, 0);
            }
            else if(_status == AlertStatus.Hiding) {
                AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.ScreenCloses, 0);
            }
        }

        public void Hide() {
            // Goes through the controller, which must have been set by Initialize.
            _alertController.Hide(this);
        }

        /// <summary>
        /// Registers a one-shot listener: the wrapper removes itself before calling handler, so it
        /// runs only on the next hide. If handler subscribes again, it is not called twice for the
        /// same hide.
        /// </summary>
        public void AddOnHiddenEvent(HiddenEventHandler handler) {
            HiddenEventHandler onHidden = null;
            onHidden = delegate(Alert alert) {
                HiddenEvent -= onHidden;
                handler(alert);
            };

            HiddenEvent += onHidden;
        }

        public void PerformShowAnimations(System.Action<Alert> onShowingCallback = null, System.Action<Alert> onShownCallback = null) {
            // Repeated calls while already Showing or Shown are ignored; a call made while Hiding
            // is not.
            if(Status == AlertStatus.Showing || Status == AlertStatus.Shown) {
                return;
            }

            UpdateStatus(AlertStatus.Showing);
            // Activated and made interactable before animating, so the window is visible and
            // usable throughout the show.
            gameObject.SetActive(true);
            if(canvasGroup != null) {
                canvasGroup.interactable = true;
            }
            if(onShowingCallback != null) {
                onShowingCallback(this);
            }

            // Only the longest show animation is enabled and reset here, and its completion marks
            // the show finished. With durations 0.2 and 0.5, the alert becomes Shown after the 0.5
            // one; on a tie, the first in the list is kept.
            UIAnimation longestAnimation = null;
            foreach(var animation in ShowAnimations) {
                if(longestAnimation == null || animation.Duration > longestAnimation.Duration) {
                    longestAnimation = animation;
                }
            }
            if(longestAnimation != null) {
                longestAnimation.enabled = true;
                longestAnimation.ResetToBegin();

                UIAnimation.AnimationEventHandler onCompletionHandler = null;
                // The handler unsubscribes itself so that a later replay of the same animation
                // doesn't raise Shown again.
                onCompletionHandler = delegate(UIAnimation animation) {
                    animation.AnimationCompletedEvent -= onCompletionHandler;
                    UpdateStatus(AlertStatus.Shown);
                    if(onShownCallback != null) {
                        onShownCallback(this);
                    }
                    FireShownEvent();
                };
                longestAnimation.AnimationCompletedEvent += onCompletionHandler;
            }
            else {
                // With no show animations the alert becomes Shown at once, keeping the same order
                // of status, callback and event.
                UpdateStatus(AlertStatus.Shown);
                if(onShownCallback != null) {
                    onShownCallback(this);
                }
                FireShownEvent();
            }
        }

        public void PerformHideAnimations(System.Action<Alert> onHiddenCallback = null) {
            if(Status == AlertStatus.Hiding || Status == AlertStatus.Hidden) {
                return;
            }

            UpdateStatus(AlertStatus.Hiding);
            // Input is cut off as soon as hiding starts, while the window is still visible.
            if(canvasGroup != null) {
                canvasGroup.interactable = false;
            }

            UIAnimation longestAnimation = null;
            foreach(var animation in HideAnimations) {
                if(longestAnimation == null || animation.Duration > longestAnimation.Duration) {
                    longestAnimation = animation;
                }
            }
            if(longestAnimation != null) {
                longestAnimation.enabled = true;
                longestAnimation.ResetToBegin();

                UIAnimation.AnimationEventHandler onCompletionHandler = null;
                onCompletionHandler = delegate(UIAnimation animation) {
                    animation.AnimationCompletedEvent -= onCompletionHandler;
                    UpdateStatus(AlertStatus.Hidden);
                    // Deactivated only after the hide animation completes, so the window stays
                    // visible while it animates.
                    gameObject.SetActive(false);
                    if(onHiddenCallback != null) {
                        onHiddenCallback(this);
                    }
                    FireHiddenEvent();
                };
                longestAnimation.AnimationCompletedEvent += onCompletionHandler;
            }
            else {
                UpdateStatus(AlertStatus.Hidden);
                gameObject.SetActive(false);
                if(onHiddenCallback != null) {
                    onHiddenCallback(this);
                }
                FireHiddenEvent();
            }
        }

        /// <summary>
        /// Maps the window's local corners to world space; only x and y are kept in the returned
        /// Rect.
        /// </summary>
        public Rect GetAlertWorldRect() {
            Rect rect = new Rect();
            rect.min = windowRect.TransformPoint(windowRect.rect.min);
            rect.max = windowRect.TransformPoint(windowRect.rect.max);
            return rect;
        }

        public delegate void HiddenEventHandler(Alert alert);
        public delegate void ShownEventHandler(Alert alert);
    }
}
