/*
 * Groups card objects under one titled container. Each added card is moved under cardsParent, and
 * the section switches itself on, so an empty section can stay hidden until its first card
 * arrives.
 */
using IXBERO.Localization;
using TMPro;
using UnityEngine;

public class CardCollectionSection : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private GameObject cardsParent;

    public void SetTitle(Localization.RawString localization)
    {
        TextLocalizer.SetOriginalText(title, localization, true, true);
    }

    public void AddCard(GameObject card)
    {
        // Passing false keeps the card's local position, rotation and scale, so it is laid out in
        // the parent's space.
        card.transform.SetParent(cardsParent.transform, false);

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    public void SetVisible(bool visible)
    {
        if (gameObject.activeSelf == visible) return;

        gameObject.SetActive(visible);
    }
}
