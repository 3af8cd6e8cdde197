using System;
using System.Collections.Generic;

using IXBERO.Localization;

using UnityEngine;
using UnityEngine.UI;

using RawString = IXBERO.Localization.Localization.RawString;

namespace IXBERO.AlertSystem {
    /// <summary>
    /// An alert with a message and a row of buttons made from a button prefab. A press runs the
    /// button's action and then, if its info says so, hides the alert. Hiding it any other way (the
    /// close button, a tap on the overlay) counts as the cancel answer: the action of its Cancel
    /// button, or the cancel action it was configured with.
    /// </summary>
    public class GenericAlert : Alert {
        public enum ButtonType {
            Default,
            /// <summary>Its action is also the answer when the alert is hidden without a press.</summary>
            Cancel
        }

        /// <summary>
        /// What a button shows and does. A null sprite keeps the prefab's, and a null prefab uses
        /// the alert's button prefab.
        /// </summary>
        public class ButtonInfo {
            public ButtonInfo(ButtonType type, Sprite sprite, RawString label, Action onClick, bool hideOnClick, Button prefab) {
                Type = type;
                Sprite = sprite;
                Label = label;
                OnClick = onClick;
                HideOnClick = hideOnClick;
                Prefab = prefab;
            }

            public ButtonType Type { get; private set; }

            public Sprite Sprite { get; private set; }

            public RawString Label { get; private set; }

            public Action OnClick { get; private set; }

            public bool HideOnClick { get; private set; }

            public Button Prefab { get; private set; }
        }

        [Header("Generic Alert")]
        [SerializeField]
        private Text messageText = null;

        [SerializeField]
        private Transform buttonContainer = null;

        [SerializeField]
        private Button buttonPrefab = null;

        [SerializeField]
        private Button closeButton = null;

        private readonly List<Button> _buttons = new List<Button>();
        private bool _cancellable = true;
        private Action _onCancel;
        private bool _answered;

        /// <summary>
        /// Whether a tap on the overlay hides the alert. Each configuration sets it back to true.
        /// </summary>
        public override bool Cancellable {
            get {
                return _cancellable;
            }
            set {
                _cancellable = value;
            }
        }

        /// <summary>
        /// Shows the close button, which hides the alert even when it is not Cancellable. Each
        /// configuration turns it off.
        /// </summary>
        public bool CloseButtonEnabled {
            get {
                return closeButton != null && closeButton.gameObject.activeSelf;
            }
            set {
                if(closeButton != null) {
                    closeButton.gameObject.SetActive(value);
                }
            }
        }

        protected override void Awake() {
            base.Awake();
            HiddenEvent += OnHidden;
            if(closeButton != null) {
                closeButton.onClick.AddListener(Hide);
            }
        }

        /// <summary>
        /// One OK button; onOk runs on it and also when the alert is hidden otherwise.
        /// </summary>
        public void LookLikeOkAlert(RawString message, Action onOk = null) {
            Configure(message, null);
            AddButton(new ButtonInfo(ButtonType.Cancel, null, Localization.Localization.Key("ok"), onOk, true, null));
        }

        /// <summary>
        /// Yes and No buttons; onNo also runs when the alert is hidden otherwise.
        /// </summary>
        public void LookLikeYesNoAlert(RawString message, Action onYes, Action onNo) {
            Configure(message, null);
            AddButton(new ButtonInfo(ButtonType.Default, null, Localization.Localization.Key("yes"), onYes, true, null));
            AddButton(new ButtonInfo(ButtonType.Cancel, null, Localization.Localization.Key("no"), onNo, true, null));
        }

        public void ConfigureAsSingleButtonAlert(RawString message, RawString buttonLabel, Action onClick = null) {
            Configure(message, null);
            AddButton(new ButtonInfo(ButtonType.Default, null, buttonLabel, onClick, true, null));
        }

        /// <param name="onCancel">Runs when the alert is hidden without a press.</param>
        public void ConfigureAsDoubleButtonAlert(RawString message, RawString firstLabel, RawString secondLabel, Action onFirst, Action onSecond, Action onCancel = null) {
            Configure(message, onCancel);
            AddButton(new ButtonInfo(ButtonType.Default, null, firstLabel, onFirst, true, null));
            AddButton(new ButtonInfo(ButtonType.Default, null, secondLabel, onSecond, true, null));
        }

        /// <summary>
        /// Also forgets the cancel answer and starts a new question.
        /// </summary>
        public void RemoveAllButtons() {
            foreach(var button in _buttons) {
                if(button != null) {
                    button.gameObject.SetActive(false);
                    Destroy(button.gameObject);
                }
            }
            _buttons.Clear();
            _onCancel = null;
            _answered = false;
        }

        public void AddButton(ButtonInfo info) {
            Button prefab = info.Prefab != null ? info.Prefab : buttonPrefab;
            Button button = Instantiate(prefab, buttonContainer);
            button.gameObject.SetActive(true);
            if(info.Sprite != null && button.image != null) {
                button.image.sprite = info.Sprite;
            }
            Text label = button.GetComponentInChildren<Text>(true);
            if(label != null) {
                label.SetOriginalText(info.Label);
            }
            button.onClick.AddListener(() => OnButtonClicked(info));
            _buttons.Add(button);
            if(info.Type == ButtonType.Cancel) {
                _onCancel = info.OnClick;
            }
        }

        private void Configure(RawString message, Action onCancel) {
            messageText.SetOriginalText(message);
            RemoveAllButtons();
            _onCancel = onCancel;
            Cancellable = true;
            CloseButtonEnabled = false;
        }

        /// <summary>
        /// After a hiding press the other buttons do nothing, so a double tap answers once.
        /// </summary>
        private void OnButtonClicked(ButtonInfo info) {
            if(_answered) {
                return;
            }
            if(info.HideOnClick) {
                _answered = true;
            }
            if(info.OnClick != null) {
                info.OnClick();
            }
            if(info.HideOnClick) {
                Hide();
            }
        }

        private void OnHidden(Alert alert) {
            if(_answered) {
                return;
            }
            _answered = true;
            if(_onCancel != null) {
                _onCancel();
            }
        }
    }
}
