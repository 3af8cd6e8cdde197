/*
 * Renders one card at a given level: its art, rarity frame and back, trait icons, and
 * level-dependent energy, damage and health values. SetCard must run before the other members,
 * since SetTraitIcons and SetProperties read the Card and CardLevel it stores. SetRotation flips
 * the card by choosing which face is active while keeping the transform's actual turn within a
 * quarter turn. The remaining methods switch all six images between color and grayscale materials,
 * fade the canvas group out over time, and open an alert with a localized explanation of one stat.
 */
#region

using System;
using System.Collections;
using MELROREN.Battle;
using MELROREN.Controller;
using MELROREN.Effects;
using MELROREN.Properties;
using MELROREN.Utilities;
using IXBERO.AlertSystem;
using IXBERO.Localization;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace MELROREN.UI
{
public class CardAtLevelPresenter : MonoBehaviour
{
    #region Editor fields

    [SerializeField]
    private Image backImage;

    [SerializeField]
    private Image frontImage;

    [SerializeField]
    private Image cardImage;

    [SerializeField]
    private Image energyImage;

    [SerializeField]
    private Image healthImage;

    [SerializeField]
    private Image damageImage;

    [SerializeField]
    private CardFrameImages cardRarityImages;

    [SerializeField]
    private Text levelLabel;

    [SerializeField]
    private TraitIconController icons;

    [SerializeField]
    private GameObject stats;

    [SerializeField]
    private Material colorMaterial;

    [SerializeField]
    private Material grayscaleMaterial;

    [SerializeField]
    private Text energyStat;

    [SerializeField]
    private Text damageStat;

    [SerializeField]
    private Text healthStat;

    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private LayoutElement layoutElement;

    [SerializeField]
    private Transform cardRoot;

    #endregion

    #region Public properties

    public CardProperties Card { get; private set; }
    public int CardLevel { get; private set; }
    public TraitIconController TraitIcons { get { return icons; } }

    #endregion

    #region Public methods

    /// <summary>
    /// The width sizes the trait icon strip and, when a layout element is assigned, becomes its
    /// minimum width.
    /// </summary>
    public void SetCard(CardProperties card, int level, float width)
    {
        Card = card;
        CardLevel = level;

        cardImage.sprite = RootController.Instance.CardSpriteLoadingController.GetCardFullSprite(card.SpriteIdentifier);
        frontImage.sprite = cardRarityImages.GetFrameImage2D(card.Rarity);
        backImage.sprite = cardRarityImages.GetBackImage2D(card.Rarity);

        SetTraitIcons(width);
        SetProperties();

        if (layoutElement != null)
        {
            layoutElement.minWidth = width;
        }
    }

    public void SetRotation(float degrees)
    {
        // The front face is active only for angles strictly between -90 and 90. For example, 120
        // and -90 both show the back.
        bool isInFront = (degrees > -90f) && (degrees < 90f);
        backImage.gameObject.SetActive(!isInFront);
        frontImage.gameObject.SetActive(isInFront);
        icons.gameObject.SetActive(isInFront);
        stats.SetActive(isInFront);

        // Folds the angle into [-90, 90) in steps of 180, so the transform never turns past
        // edge-on. For example, 120 becomes -60 and -150 becomes 30, while the back image is
        // active.
        float normalizedRotation = degrees;

        while (normalizedRotation < -90f)
        {
            normalizedRotation += 180f;
        }

        while (normalizedRotation >= 90f)
        {
            normalizedRotation -= 180f;
        }

        transform.rotation = Quaternion.AngleAxis(normalizedRotation, Vector3.up);

        // Scale uses the unfolded angle: 0 gives 1, 90 gives 0.95, and ±180 gives 0.9. Angles
        // beyond 180 keep shrinking it.
        float scale = 1f - 0.1f * Mathf.Abs(degrees / 180f);
        transform.localScale = new Vector3(scale, scale, scale);
    }

    /// <summary>
    /// This scales cardRoot rather than this transform, so it does not overwrite the localScale
    /// that SetRotation sets.
    /// </summary>
    public void SetScale(float scale)
    {
        cardRoot.localScale = Vector3.one * scale;
    }

    /// <summary>
    /// The same material goes on all six images, so the card is never partly gray.
    /// </summary>
    public void SetColored(bool colored)
    {
        if (colored)
        {
            cardImage.material = colorMaterial;
            frontImage.material = colorMaterial;
            backImage.material = colorMaterial;
            energyImage.material = colorMaterial;
            healthImage.material = colorMaterial;
            damageImage.material = colorMaterial;
        }
        else
        {
            cardImage.material = grayscaleMaterial;
            frontImage.material = grayscaleMaterial;
            backImage.material = grayscaleMaterial;
            energyImage.material = grayscaleMaterial;
            healthImage.material = grayscaleMaterial;
            damageImage.material = grayscaleMaterial;
        }
    }

    /// <summary>
    /// The optional callback runs after the alpha reaches 0.
    /// </summary>
    public void FadeOut(float seconds, Action callback = null)
    {
        StartCoroutine(FadeOutRoutine(seconds, callback));
    }

    public void ExplainEnergy()
    {
        ExplainStat(Localization.Key("energy_explanation"));
    }

    public void ExplainDamagePerSecond()
    {
        // The damage, damage-per-second and health texts are formatted with the singular creature
        // type name.
        ExplainStat(Localization.Format(Localization.Key("damage_per_second_explanation"), SharedKeys.GetCreatureTypeSingular()));
    }

    public void ExplainDamage()
    {
        ExplainStat(Localization.Format(Localization.Key("damage_explanation"), SharedKeys.GetCreatureTypeSingular()));
    }

    public void ExplainHealth()
    {
        ExplainStat(Localization.Format(Localization.Key("health_explanation"), SharedKeys.GetCreatureTypeSingular()));
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Alpha falls linearly with elapsed time; Lerp clamps the fraction if the last frame
    /// overshoots. When seconds is 0 or less the loop is skipped, so alpha is set to 0 and the
    /// callback runs on the first step.
    /// </summary>
    private IEnumerator FadeOutRoutine(float seconds, Action callback = null)
    {
        float currentTime = 0f;

        while (currentTime < seconds)
        {
            currentTime += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(1f, 0f, currentTime / seconds);
            yield return null;
        }

        canvasGroup.alpha = 0f;
        callback.Fire();
    }

    private void SetTraitIcons(float width)
    {
        // Example: width 300 gives icons 100 wide and 300 tall, shifted 75 down.
        float iconWidth = width / 3f;
        float offset = width / 4f;
        float height = width;

        RectTransform rectTransform = icons.transform as RectTransform;
        rectTransform.sizeDelta = new Vector2(iconWidth, height);
        rectTransform.anchoredPosition = Vector3.down * offset;
        icons.Initialize(Card, CardLevel, false, iconWidth);
    }

    private void SetProperties()
    {
        // Damage and health come from the card's per-level getters for the stored CardLevel;
        // energy cost does not depend on level.
        TextLocalizer.SetOriginalText(levelLabel, Localization.Integer(CardLevel));
        TextLocalizer.SetOriginalText(energyStat, Localization.Integer(Card.EnergyCost));
        TextLocalizer.SetOriginalText(damageStat, Localization.Integer(Card.GetAttackAtLevel(CardLevel)));
        TextLocalizer.SetOriginalText(healthStat, Localization.Integer(Card.GetHealthAtLevel(CardLevel)));
    }

    private void ExplainStat(Localization.RawString localization)
    {
        // The text is handed to the alert inside the setup lambda that Show receives.
        AlertController.Instance.Show<TraitExplanationAlert>(x => x.ShowExplanation(localization));
    }

    #endregion
}
}
