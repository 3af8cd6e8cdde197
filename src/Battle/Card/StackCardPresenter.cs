/*
 * Shows the card lying on the draw stack through a Generic3DCardPresenter and fires the animator's
 * take-card trigger on request. Passing null data clears the stored card but leaves the current
 * visuals unchanged.
 */
using MELROREN.Model;
using MELROREN.UI;
using UnityEngine;

namespace MELROREN.Battle.Card
{
    public class StackCardPresenter : MonoBehaviour
    {
        [SerializeField]
        private Generic3DCardPresenter cardPresenter = null;

        [SerializeField]
        private Animator animator = null;

        private PlayerCard _card;

        protected void Update()
        {
            if (this._card == null)
            {
                return;
            }
        }

        public void SetData(PlayerCard data, Texture cardTexture)
        {
            this._card = data;

            if (data == null)
            {
                return;
            }

            this.cardPresenter.SetCard(this._card.Properties, cardTexture);
        }

        public void PlayTakeCardAnimation()
        {
            this.animator.SetTrigger("PlayerTakesCard");
        }
    }
}
