// The intro scene's GameStart with the prefab of the tutorials' overlay (TutorialPresenter) it
// makes, in place of their assets: the text with its animation, the pointer, the badge template,
// the drag animations, the highlight mask, the click overlay and the positions the tutorials name.
using System.Reflection;
using MELROREN;
using MELROREN.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using static Host.Scenes;

namespace Host
{
    public static class TutorialOverlay
    {
        private static readonly string[] TextPositionKeys =
        {
            "center", "battleViewCenter", "onOpponentTableCards", "onPlayerTableCards", "belowInfoCard", "belowDeck"
        };

        private static readonly string[] PositionKeys =
        {
            "cardInfoViewEnergy", "cardInfoViewAttack", "cardInfoViewHealth", "opponentHealthBar", "playerEnergyBar", "battleTimer",
            "battleButtonWorldMap", "worldMapOverviewButton", "deckViewDeck", "deckViewNewCards", "cardPackSlot", "coinsCounter",
            "levelupAlertHealth", TutorialPresenter.StoreButtonBadgeKey, TutorialPresenter.StoreButtonPointerKey,
            TutorialPresenter.CardCollectionButtonBadgeKey, TutorialPresenter.CardCollectionButtonPointerKey,
            TutorialPresenter.CampaignButtonBadgeKey, TutorialPresenter.CampaignButtonPointerKey
        };

        /// <summary>The intro scene's start object, its fields set before it wakes.</summary>
        public static GameStart GameStart()
        {
            GameObject start = new GameObject("GameStart");
            start.SetActive(false);
            GameStart gameStart = start.AddComponent<GameStart>();
            GameObject prefabs = Child(start, "Prefabs");
            prefabs.SetActive(false);
            SetField(gameStart, "tutorialPresenterPrefab", Presenter(prefabs));
            start.SetActive(true);
            return gameStart;
        }

        /// <summary>The overlay as its prefab holds it; its click overlay and its text raise the screen click.</summary>
        private static TutorialPresenter Presenter(GameObject parent)
        {
            GameObject root = Child(parent, "TutorialPresenter");
            root.AddComponent<RectTransform>();
            TutorialPresenter presenter = root.AddComponent<TutorialPresenter>();
            Canvas canvas = root.AddComponent<Canvas>();
            canvas.worldCamera = Child(root, "TutorialCamera").AddComponent<Camera>();
            SetField(presenter, "canvas", canvas);
            SetField(presenter, "canvasGroup", root.AddComponent<CanvasGroup>());

            GameObject text = Child(root, "Text");
            text.SetActive(false);
            TutorialTextPresenter textPresenter = text.AddComponent<TutorialTextPresenter>();
            SetField(textPresenter, "animator", text.AddComponent<Animator>());
            Wire(textPresenter);
            text.AddComponent<TextAnimation>().text = textPresenter;
            text.AddComponent<Button>();
            text.AddComponent<ScreenClick>().presenter = presenter;
            SetField(presenter, "text", textPresenter);

            Button click = Alerts.MakeButton("ClickOverlay", root.transform);
            click.gameObject.AddComponent<ScreenClick>().presenter = presenter;
            click.gameObject.SetActive(false);
            SetField(presenter, "clickOverlay", click.gameObject);
            Wire(presenter);
            foreach (string hidden in new[] { "pointer", "badge", "dragAnimationToSlot1", "dragAnimationToSlot2" })
                ((GameObject)Field(presenter, hidden)).SetActive(false);
            ((Component)Field(presenter, "mask")).gameObject.SetActive(false);

            TutorialPresenter.Position[] positions = new TutorialPresenter.Position[PositionKeys.Length];
            for (int i = 0; i < positions.Length; ++i)
                positions[i] = new TutorialPresenter.Position { key = PositionKeys[i] };
            TutorialPresenter.TextPosition[] textPositions = new TutorialPresenter.TextPosition[TextPositionKeys.Length];
            for (int i = 0; i < textPositions.Length; ++i)
                textPositions[i] = new TutorialPresenter.TextPosition { key = TextPositionKeys[i], pivot = new Vector2(0.5f, 0.5f) };
            SetField(presenter, "positions", positions);
            SetField(presenter, "textPositions", textPositions);
            return presenter;
        }

        private static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>The button's click, as the prefab's persistent listener: the overlay's screen click.</summary>
        private class ScreenClick : MonoBehaviour
        {
            public TutorialPresenter presenter;

            private void Awake()
            {
                GetComponent<Button>().onClick.AddListener(presenter.OnScreenClicked);
            }
        }

        /// <summary>
        /// The text's animation clips: their events tell the text presenter, a frame after each
        /// trigger, that its enter or exit animation has finished.
        /// </summary>
        private class TextAnimation : MonoBehaviour
        {
            public TutorialTextPresenter text;

            private void Update()
            {
                Animator animator = GetComponent<Animator>();
                foreach (string trigger in new[] { "Enter", "EnterImmediately", "Exit", "ExitImmediately" })
                {
                    if (!animator.GetBool(trigger))
                        continue;
                    animator.ResetTrigger(trigger);
                    string message = trigger.StartsWith("Enter") ? "EnterAnimationFinished" : "ExitAnimationFinished";
                    typeof(TutorialTextPresenter).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(text, new object[] { trigger.EndsWith("Immediately") ? 1 : 0 });
                }
            }
        }
    }
}
