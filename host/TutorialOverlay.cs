// The intro scene's GameStart with the prefabs it makes, in place of their assets: the audio player
// with its sources and clips, and the tutorials' overlay (TutorialPresenter) with its text and the
// text's animation, the pointer, the badge template, the drag animations, the highlight mask, the
// click overlay and the positions the tutorials name.
using System;
using System.Collections;
using System.Reflection;
using MELROREN;
using MELROREN.Audio;
using MELROREN.Settings;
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
            SetField(gameStart, "audioPlayerPrefab", AudioPlayerPrefab(prefabs));
            start.SetActive(true);
            return gameStart;
        }

        /// <summary>
        /// The audio player as its prefab holds it: a source for the sounds and one for the music,
        /// each turned on and off by its setting, and a blank clip for each clip the player names.
        /// </summary>
        private static AudioPlayer AudioPlayerPrefab(GameObject parent)
        {
            GameObject root = Child(parent, "AudioPlayer");
            AudioPlayer player = root.AddComponent<AudioPlayer>();
            SetField(player, "soundSource", Source(root, "SoundSource", "SoundFX"));
            SetField(player, "musicSource", Source(root, "MusicSource", "Music"));
            BlankClips(player, "clips", typeof(AudioPlayer.Clip));
            BlankClips(player, "backgroundClips", typeof(AudioPlayer.BackgroundClip));
            return player;
        }

        /// <summary>An audio source with the listener that enables it while its setting is on.</summary>
        private static AudioSource Source(GameObject parent, string name, string setting)
        {
            GameObject source = Child(parent, name);
            AudioSettingListener listener = source.AddComponent<AudioSettingListener>();
            SetField(listener, "clip", source.AddComponent<AudioSource>());
            SetField(listener, "setting", Enum.Parse(typeof(AudioSettingListener).GetNestedType("AudioSetting", BindingFlags.NonPublic), setting));
            return listener.Clip;
        }

        /// <summary>Assigns a blank clip to each value of the clip enum, in the player's list of assignments.</summary>
        private static void BlankClips(AudioPlayer player, string list, Type clips)
        {
            IList assignments = GetField<IList>(player, list);
            foreach (object clip in Enum.GetValues(clips))
            {
                object assignment = Activator.CreateInstance(assignments.GetType().GetGenericArguments()[0], true);
                SetField(assignment, "clip", clip);
                SetField(assignment, "audioClip", Resources.Load<AudioClip>(clip.ToString()));
                assignments.Add(assignment);
            }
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
            Join(text, presenter.OnScreenClicked);
            SetField(presenter, "text", textPresenter);

            Button click = Alerts.MakeButton("ClickOverlay", root.transform);
            Join(click.gameObject, presenter.OnScreenClicked);
            click.gameObject.SetActive(false);
            SetField(presenter, "clickOverlay", click.gameObject);
            // The positions the overlay works out are in its own space, where its pointer and mask lie.
            SetField(presenter, "uiRoot", root.transform);
            Wire(presenter);
            StartInactive(presenter, "pointer", "badge", "dragAnimationToSlot1", "dragAnimationToSlot2");
            GetField<Component>(presenter, "mask").gameObject.SetActive(false);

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
