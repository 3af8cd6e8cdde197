/*
 * Lets the player choose one of the given cards to request, then sends the request through the
 * feed controller. Each card is a prefab instance that needs a RequestCardPresenter, which calls
 * back into SelectCard. The OK button is only interactable while a card is selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IXBERO.AlertSystem;
using MELROREN.Controller;
using MELROREN.Model;

namespace MELROREN.UI {
    public class CardRequestAlert : Alert {
        [SerializeField] private UICardPresenter cardPrefab;
        [SerializeField] private Transform       cardsParent;
        [SerializeField] private ScrollRect      scrollRect;
        [SerializeField] private Button          okButton;

        public event Action OnRequestSent;

        /// <summary>
        /// Instances created by the last SetData; they are destroyed when SetData runs again.
        /// </summary>
        private List<GameObject> _cardObjects = new List<GameObject>();

        private RequestCardPresenter _selectedPresenter;

        public void SetData(List<PlayerCard> cards) {
            for(int i = _cardObjects.Count - 1; i >= 0; i--) {
                Destroy(_cardObjects[i]);
            }
            _cardObjects.Clear();

            for(int i = 0; i < cards.Count; i++) {
                GameObject cardObject = Instantiate(cardPrefab.gameObject);
                _cardObjects.Add(cardObject);
                cardObject.transform.SetParent(cardsParent, false);

                // The index matches the object just added, because the list was emptied before
                // this loop.
                RequestCardPresenter presenter = _cardObjects[i].GetComponent<RequestCardPresenter>();
                if(presenter == null) {
                    Debug.LogError("[CardsAlert] RequestCardPresenter component is missing on card prefab.");
                    continue;
                }
                presenter.SetCard(cards[i], this);
            }
            // A normalized vertical position of 1 scrolls the list to the top.
            scrollRect.verticalNormalizedPosition = 1.0f;
            SelectCard(null);
        }

        public void SelectCard(RequestCardPresenter presenter) {
            if(_selectedPresenter != null) {
                _selectedPresenter.SetSelected(false);
                // Selecting the already selected card again deselects it and disables OK.
                if(_selectedPresenter == presenter) {
                    SelectCard(null);
                    return;
                }
            }

            _selectedPresenter = presenter;
            okButton.interactable = _selectedPresenter != null;
        }

        public void OnOkClicked() {
            // The card is sent by name. OnRequestSent is passed as the callback; its handlers are
            // read at this point.
            RootController.Instance.GameSparksControllerForever.FeedController.NotifyCardRequested(_selectedPresenter.Card.Name, OnRequestSent);
            Hide();
        }
    }
}
