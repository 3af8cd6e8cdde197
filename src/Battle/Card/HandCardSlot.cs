/*
 * Creates its card from a prefab in Awake as a child, keeping the prefab's local transform, and
 * exposes that card's HandCardPresenter as Card.
 */
using UnityEngine;

namespace MELROREN.Battle.Card
{
    public class HandCardSlot : MonoBehaviour
    {
        [SerializeField]
        private GameObject cardPrefab = null;

        public HandCardPresenter Card { get; private set; }

        private void Awake()
        {
            var cardObject = GameObject.Instantiate(this.cardPrefab);
            cardObject.transform.SetParent(this.transform, false);
            this.Card = cardObject.GetComponent<HandCardPresenter>();
        }
    }
}
