/*
 * Switches a card slot between its normal look and a buy-slot look. In the buy-slot look the stats
 * panel and front image are hidden and the back image shows buySlotSprite; switching back restores
 * the sprite that was saved.
 */
#region

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#endregion

namespace MELROREN.UI
{
public class BuySlotPresenter : UIBehaviour
{
    #region Editor fields

    [SerializeField]
    private GameObject statsPanel;

    [SerializeField]
    private Image frontImage;

    [SerializeField]
    private Image backImage;

    [SerializeField]
    private Sprite buySlotSprite;

    #endregion

    #region Private fields

    private Sprite _backgroundSprite;
    private bool _isBuySlotCard;

    #endregion

    #region Public methods

    public void SetAsBuySlotCard(bool isBuySlotCard)
    {
        // Returning early on an unchanged value matters: a second true call would otherwise save
        // buySlotSprite as the background and lose the real one.
        if (isBuySlotCard == _isBuySlotCard)
        {
            return;
        }

        _isBuySlotCard = isBuySlotCard;

        statsPanel.SetActive(!isBuySlotCard);
        frontImage.enabled = !isBuySlotCard;

        if (isBuySlotCard)
        {
            _backgroundSprite = backImage.sprite;
            backImage.sprite = buySlotSprite;
        }
        else if (_backgroundSprite != null)
        {
            // A background is saved only on a switch to true, so restoring is skipped if no switch
            // to true has happened.
            backImage.sprite = _backgroundSprite;
        }
    }

    #endregion
}
}
