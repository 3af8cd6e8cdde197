/*
 * Shows a PlayerCard's progress toward its next level as a fill, a localized "current / required"
 * label, an icon and a highlight. The bar is hidden when there is no card or the required progress
 * is negative. Reaching the requirement switches the color and icon and turns the periodic
 * highlight on.
 */
#region

using MELROREN.Effects;
using MELROREN.Model;
using IXBERO.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace MELROREN.UI
{
public class CardProgressBar : MonoBehaviour
{
    #region Public properties

    public PlayerCard Card { get; private set; }

    #endregion

    #region Editor fields

    [SerializeField]
    private GameObject progressBarRoot;

    [SerializeField]
    private PeriodicHighlight progressBarHighlight;

    [SerializeField]
    private Image progressBarFill;

    [SerializeField]
    private TextMeshProUGUI progressBarLabel;

    [SerializeField]
    private Image progressBarIcon;

    [SerializeField]
    private Color fullColour;

    [SerializeField]
    private Color notFullColour;

    [SerializeField]
    private Sprite incompleteProgressIcon;

    [SerializeField]
    private Sprite completeProgressIcon;

    #endregion

    #region Public methods

    public void SetCard(PlayerCard card)
    {
        Card = card;
        SetProgressBar();
    }

    public void SetProgressBar()
    {
        bool showProgressBar = ShouldShowProgressBar();
        SetProgressBar(showProgressBar);
    }

    /// <summary>
    /// Passing true shows the bar without checking the card, so Card must be non-null in that case.
    /// </summary>
    public void SetProgressBar(bool showProgress)
    {
        progressBarRoot.SetActive(showProgress);

        if (showProgress)
        {
            int requiredProgress = Card.RequiredProgressForNextLevel;

            SetProgress(Card.Progress, requiredProgress);
            // A requirement of -1 never counts as full, even though any progress is at least -1.
            SetProgressBarState(requiredProgress != -1 && Card.Progress >= requiredProgress);
        }
    }

    #endregion

    #region Private methods

    private bool ShouldShowProgressBar()
    {
        return Card != null && Card.RequiredProgressForNextLevel >= 0;
    }

    private void SetProgress(long current, long nextMax)
    {
        // A requirement of 0 or less is replaced with the current value, so the bar reads full.
        // For example, progress 7 with requirement 0 shows 7/7.
        if (nextMax <= 0)
        {
            nextMax = current;
        }

        // Example: 30 of 50 fills 0.6, and progress over the requirement stays at 1.
        progressBarFill.fillAmount = Mathf.Clamp01(((float)current) / nextMax);
        IXBERO.Localization.TextLocalizer.SetOriginalText(progressBarLabel, Localization.Format(Localization.Key("progress"), Localization.Integer(current), Localization.Integer(nextMax)));
    }

    private void SetProgressBarState(bool barIsFull)
    {
        progressBarFill.color = barIsFull ? fullColour : notFullColour;
        progressBarIcon.sprite = barIsFull ? completeProgressIcon : incompleteProgressIcon;
        progressBarHighlight.enabled = barIsFull;
    }

    #endregion
}
}
