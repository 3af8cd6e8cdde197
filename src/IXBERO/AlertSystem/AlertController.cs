using System;
using System.Collections.Generic;

using IXBERO.UI;

using UnityEngine;
using UnityEngine.UI;

namespace IXBERO.AlertSystem {
    /// <summary>
    /// Shows and hides the alerts made from its alert prefabs: one instance of each type, made under
    /// it when first needed and reused. Alerts stack, the last shown on top, with the overlay behind
    /// the top one while any is up; a tap on the overlay hides the top alert if it is Cancellable.
    /// A Show of an alert that is still up waits until it has hidden, and ShowAfterOthers waits until
    /// no alert is up; waiting shows start on the frame after, once the hidden listeners have run.
    /// </summary>
    public class AlertController : UIBehaviourSingleton<AlertController> {
        [SerializeField]
        private List<Alert> alertPrefabs = new List<Alert>();

        [SerializeField]
        private Camera alertCamera = null;

        [SerializeField]
        private GameObject overlay = null;

        private readonly List<Alert> _alerts = new List<Alert>();
        // Bottom to top.
        private readonly List<Alert> _shownAlerts = new List<Alert>();
        private readonly List<ShowRequest> _waitingForAlert = new List<ShowRequest>();
        private readonly List<ShowRequest> _waitingForOthers = new List<ShowRequest>();

        private class ShowRequest {
            public Alert Alert;
            public Action<Alert> OnShowing;
            public Action<Alert> OnShown;
        }

        public Camera AlertCamera {
            get {
                return alertCamera;
            }
        }

        /// <summary>
        /// The dim background behind the top alert. It is turned on and off as alerts show and hide.
        /// </summary>
        public GameObject Overlay {
            get {
                return overlay;
            }
        }

        protected override void Awake() {
            base.Awake();
            if(overlay != null) {
                overlay.SetActive(false);
                Button overlayButton = overlay.GetComponent<Button>();
                if(overlayButton != null) {
                    overlayButton.onClick.AddListener(OnOverlayClicked);
                }
            }
        }

        private void Update() {
            ShowWaitingAlerts();
        }

        /// <summary>
        /// Shows the alert of type T on top of the others. onShowing runs when it becomes active,
        /// before its show animation, and onShown when that animation ends. If the alert is still up,
        /// this show waits until it has hidden.
        /// </summary>
        public void Show<T>(Action<T> onShowing = null, Action<T> onShown = null) where T : Alert {
            ShowRequest request = CreateRequest(onShowing, onShown);
            if(request == null) {
                return;
            }
            if(request.Alert.Status != AlertStatus.Hidden || IsWaiting(request.Alert)) {
                _waitingForAlert.Add(request);
            }
            else {
                ShowNow(request);
            }
        }

        /// <summary>
        /// Shows the alert of type T once no alert is up, in the order of the calls; at once when
        /// none is.
        /// </summary>
        public void ShowAfterOthers<T>(Action<T> onShowing = null) where T : Alert {
            ShowRequest request = CreateRequest<T>(onShowing, null);
            if(request == null) {
                return;
            }
            if(IsAlertShowing() || _waitingForAlert.Count > 0 || _waitingForOthers.Count > 0) {
                _waitingForOthers.Add(request);
            }
            else {
                ShowNow(request);
            }
        }

        /// <summary>
        /// Hides the alert; shows waiting for it follow once it has hidden. Hiding an alert that is
        /// already hiding or hidden drops its waiting shows instead, so a show and hide in quick
        /// succession end hidden.
        /// </summary>
        public void Hide(Alert alert) {
            if(alert == null) {
                return;
            }
            if(alert.Status == AlertStatus.Hiding || alert.Status == AlertStatus.Hidden) {
                _waitingForAlert.RemoveAll(request => request.Alert == alert);
                _waitingForOthers.RemoveAll(request => request.Alert == alert);
                return;
            }
            alert.PerformHideAnimations(OnAlertHidden);
        }

        /// <summary>
        /// The instance of type T, made from its prefab on first use; it may be hidden. Null when no
        /// prefab is of that type.
        /// </summary>
        public T GetAlert<T>() where T : Alert {
            foreach(var alert in _alerts) {
                T found = alert as T;
                if(found != null) {
                    return found;
                }
            }
            foreach(var prefab in alertPrefabs) {
                if(prefab is T) {
                    T alert = (T)Instantiate<Alert>(prefab, transform);
                    alert.gameObject.SetActive(false);
                    alert.Initialize(this);
                    _alerts.Add(alert);
                    return alert;
                }
            }
            Debug.LogErrorFormat("[AlertController] No alert prefab of type {0}.", typeof(T).Name);
            return null;
        }

        /// <summary>
        /// True while any alert is showing, shown or hiding.
        /// </summary>
        public bool IsAlertShowing() {
            foreach(var alert in _alerts) {
                if(alert != null && alert.Status != AlertStatus.Hidden) {
                    return true;
                }
            }
            return false;
        }

        private ShowRequest CreateRequest<T>(Action<T> onShowing, Action<T> onShown) where T : Alert {
            T alert = GetAlert<T>();
            if(alert == null) {
                return null;
            }
            ShowRequest request = new ShowRequest();
            request.Alert = alert;
            if(onShowing != null) {
                request.OnShowing = shownAlert => onShowing((T)shownAlert);
            }
            if(onShown != null) {
                request.OnShown = shownAlert => onShown((T)shownAlert);
            }
            return request;
        }

        private bool IsWaiting(Alert alert) {
            foreach(var request in _waitingForAlert) {
                if(request.Alert == alert) {
                    return true;
                }
            }
            return false;
        }

        private void ShowNow(ShowRequest request) {
            Alert alert = request.Alert;
            _shownAlerts.Remove(alert);
            _shownAlerts.Add(alert);
            alert.transform.SetAsLastSibling();
            UpdateOverlay();
            alert.PerformShowAnimations(request.OnShowing, request.OnShown);
        }

        private void OnAlertHidden(Alert alert) {
            _shownAlerts.Remove(alert);
            UpdateOverlay();
        }

        /// <summary>
        /// First the oldest waiting show of each alert that is hidden again, then, when no alert is
        /// up, the oldest show waiting for the others.
        /// </summary>
        private void ShowWaitingAlerts() {
            List<Alert> passed = new List<Alert>();
            foreach(var request in _waitingForAlert.ToArray()) {
                if(request.Alert == null) {
                    // An alert destroyed meanwhile is forgotten.
                    _waitingForAlert.Remove(request);
                    continue;
                }
                if(passed.Contains(request.Alert)) {
                    continue;
                }
                passed.Add(request.Alert);
                if(request.Alert.Status == AlertStatus.Hidden) {
                    _waitingForAlert.Remove(request);
                    ShowNow(request);
                }
            }
            _waitingForOthers.RemoveAll(request => request.Alert == null);
            if(_waitingForOthers.Count > 0 && _waitingForAlert.Count == 0 && !IsAlertShowing()) {
                ShowRequest request = _waitingForOthers[0];
                _waitingForOthers.RemoveAt(0);
                ShowNow(request);
            }
        }

        /// <summary>
        /// The overlay is on while any alert is up, just below the top one.
        /// </summary>
        private void UpdateOverlay() {
            if(overlay == null) {
                return;
            }
            _shownAlerts.RemoveAll(alert => alert == null);
            overlay.SetActive(_shownAlerts.Count > 0);
            if(_shownAlerts.Count > 0 && overlay.transform.parent == transform) {
                Transform top = _shownAlerts[_shownAlerts.Count - 1].transform;
                overlay.transform.SetAsLastSibling();
                top.SetAsLastSibling();
            }
        }

        private void OnOverlayClicked() {
            if(_shownAlerts.Count == 0) {
                return;
            }
            Alert top = _shownAlerts[_shownAlerts.Count - 1];
            if(top.Status == AlertStatus.Shown && top.Cancellable) {
                Hide(top);
            }
        }
    }
}
