/*
 * Checks the alert system end to end. Each test builds an AlertController from prefabs made by
 * Host.Alerts and reads the alert instances it holds. It then shows and hides them, presses their
 * buttons through the click handler and advances the engine with EngineLoop frames or seconds.
 * Every test starts with EngineLoop.Reset, so the quit flag and the exception list it asserts on
 * belong to that test alone. The class owns a fresh temporary folder per test, which Dispose
 * removes after a good save under it. The cases cover the storage warning alert, queued and
 * stacked shows, hidden subscribers, animated shows and hides, and how cancelling answers a yes/no
 * alert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using IXBERO.AlertSystem;
using IXBERO.AlertSystem.Animation;
using IXBERO.Storage;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Localization = IXBERO.Localization.Localization;

namespace Game.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so the folder field
    /// and the constructor give each test its own directory.
    /// </summary>
    public class AlertTests : IDisposable
    {
        /// <summary>
        /// An Alert with no behaviour of its own, used as a second alert type so that shows of the
        /// same type and of different types can be told apart.
        /// </summary>
        private class PlainAlert : Alert
        {
        }

        /// <summary>
        /// The Guid in N format is 32 hex digits with no hyphens, so no two instances share a
        /// folder name under the temp path.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "alert-tests-" + Guid.NewGuid().ToString("N"));

        public AlertTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // A good save clears the storage warning a test left behind.
            Application.persistentDataPath = Path.Combine(_folder, "data");
            Storage.Save(StorageLifecycle.Game, new Dictionary<string, object>());
            // Removed last and with its contents, so whatever the save above wrote under data goes
            // with the folder.
            Directory.Delete(_folder, true);
        }

        private static void Press(Button button)
        {
            // Calls the button's own click handler. The press still has to pass the Clickable
            // check of the Selectable stub (active, interactable, no disabling CanvasGroup above),
            // but it needs no event system.
            button.OnPointerClick(new PointerEventData(null));
        }

        private static string MessageOf(GenericAlert alert)
        {
            // A generic alert is expected to have a child named Message with a Text on it, and
            // this reads the text it shows.
            return alert.transform.Find("Message").GetComponent<Text>().text;
        }

        private static List<Button> ButtonsOf(GenericAlert alert)
        {
            List<Button> buttons = new List<Button>();
            // Iterating a Transform walks its direct children in sibling order. Only active ones
            // count, so buttons a layout turns off are left out and index 0 is the first visible
            // button.
            foreach (Transform child in alert.transform.Find("Buttons"))
            {
                if (child.gameObject.activeSelf)
                    buttons.Add(child.GetComponent<Button>());
            }
            return buttons;
        }

        private static string LabelOf(Button button)
        {
            // The first Text on the button or below it is taken as its label.
            return button.GetComponentInChildren<Text>().text;
        }

        [Fact]
        public void StorageCheckerShowsTheWriteFailureAlertAndItsButtonQuitsTheApp()
        {
            // Clears the shared loop state first, so QuitRequested and Exceptions asserted at the
            // end reflect only this test.
            EngineLoop.Reset();
            AlertController controller = Host.Alerts.MakeController(Host.Alerts.MakeGenericAlertPrefab());
            // The alert instance exists as soon as the controller does, before anything shows it.
            GenericAlert alert = controller.GetAlert<GenericAlert>();
            // A data folder under a plain file cannot be created, so saving fails.
            string blocker = Path.Combine(_folder, "blocker");
            File.WriteAllText(blocker, "");
            Application.persistentDataPath = blocker;
            // The save must fail here, and the assert pins the exact warning Storage records for a
            // folder it cannot create.
            Storage.Save(StorageLifecycle.Game, new Dictionary<string, object> { { "Coins", 5 } });
            Assert.Equal(StorageWarning.CreateDirectoryUnauthorizedException, Storage.StorageWarning);

            // Only the checker shows the alert. The assert needs RunUntil to report that the
            // status reached Shown within its 3.0f limit.
            new GameObject("StorageChecker").AddComponent<StorageChecker>();
            Assert.True(EngineLoop.RunUntil(() => alert.Status == AlertStatus.Shown, 3.0f));

            // The wording speaks of full storage, though the warning is about creating the folder;
            // the test pins that this warning maps to this message.
            Assert.Equal("The game can't save: your device's storage is full. Free some space and start the game again.", MessageOf(alert));
            List<Button> buttons = ButtonsOf(alert);
            // Exactly one active button, labelled Exit.
            Assert.Single(buttons);
            Assert.Equal("Exit", LabelOf(buttons[0]));
            Assert.True(controller.Overlay.activeSelf);
            Assert.False(EngineLoop.QuitRequested);

            Press(buttons[0]);

            // No frame runs after the press, so hiding, dropping the overlay and asking the engine
            // to quit all happen inside the click.
            Assert.Equal(AlertStatus.Hidden, alert.Status);
            Assert.False(controller.Overlay.activeSelf);
            Assert.True(EngineLoop.QuitRequested);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ASecondShowWaitsForItsAlertToHideAndShowAfterOthersWaitsForEveryAlert()
        {
            EngineLoop.Reset();
            // Two alert types on one controller, so same-type waiting and different-type stacking
            // can both be seen.
            AlertController controller = Host.Alerts.MakeController(Host.Alerts.MakeGenericAlertPrefab(), Host.Alerts.MakeAlertPrefab<PlainAlert>("PlainAlert"));
            GenericAlert generic = controller.GetAlert<GenericAlert>();
            PlainAlert plain = controller.GetAlert<PlainAlert>();
            List<string> log = new List<string>();

            // Four shows are queued back to back before any frame: two of GenericAlert, one of
            // PlainAlert and one ShowAfterOthers of GenericAlert.
            controller.Show<GenericAlert>(a =>
            {
                a.LookLikeOkAlert(Localization.Literal("first"));
                // The hidden handler is added in the configure callback, so it is tied to this
                // show.
                a.AddOnHiddenEvent(x => log.Add("first hidden"));
            });
            controller.Show<GenericAlert>(a =>
            {
                a.LookLikeOkAlert(Localization.Literal("second"), () => log.Add("second ok"));
                a.AddOnHiddenEvent(x => log.Add("second hidden"));
            });
            controller.Show<PlainAlert>();
            controller.ShowAfterOthers<GenericAlert>(a => a.LookLikeOkAlert(Localization.Literal("third")));

            // Another type shows at once on top, with the overlay right behind it.
            Assert.Equal(AlertStatus.Shown, generic.Status);
            Assert.Equal("first", MessageOf(generic));
            Assert.Equal(AlertStatus.Shown, plain.Status);
            // The overlay's sibling index is one below the plain alert's, so it sits directly
            // under the topmost alert.
            Assert.Equal(plain.transform.GetSiblingIndex() - 1, controller.Overlay.transform.GetSiblingIndex());
            Assert.True(controller.IsAlertShowing());

            // The first button of an OK alert hides it at once, while the second GenericAlert show
            // is still waiting.
            Press(ButtonsOf(generic)[0]);
            Assert.Equal(AlertStatus.Hidden, generic.Status);
            EngineLoop.Frame();

            // The waiting show comes the frame after, and its hidden handler missed the first hide.
            Assert.Equal(AlertStatus.Shown, generic.Status);
            Assert.Equal("second", MessageOf(generic));
            Assert.Equal(new[] { "first hidden" }, log);

            Press(ButtonsOf(generic)[0]);
            EngineLoop.Frame();
            // The OK callback runs before the hidden handler, and first hidden is not logged
            // again, so each handler fires only for the show that added it.
            Assert.Equal(new[] { "first hidden", "second ok", "second hidden" }, log);
            Assert.Equal(AlertStatus.Hidden, generic.Status);

            // Hiding the last shown alert clears IsAlertShowing and the overlay at once, although
            // the ShowAfterOthers request is still pending.
            plain.Hide();
            Assert.False(controller.IsAlertShowing());
            Assert.False(controller.Overlay.activeSelf);
            EngineLoop.Frame();

            // That request needed both generic shows and the plain alert to be gone. It appears
            // one frame later with the overlay back on.
            Assert.Equal(AlertStatus.Shown, generic.Status);
            Assert.Equal("third", MessageOf(generic));
            Assert.True(controller.Overlay.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AHideWithoutACallbackStillTellsTheHiddenSubscribers()
        {
            EngineLoop.Reset();
            AlertController controller = Host.Alerts.MakeController(Host.Alerts.MakeAlertPrefab<PlainAlert>("PlainAlert"));
            PlainAlert alert = controller.GetAlert<PlainAlert>();
            // The subscriber is added after the show, on the alert itself rather than in a
            // configure callback.
            controller.Show<PlainAlert>();
            bool hidden = false;
            alert.AddOnHiddenEvent(a => hidden = true);
            // Called directly, with no hide callback and no animations. Status and subscriber are
            // checked without running a frame, so both happen inside the call.
            alert.PerformHideAnimations();
            Assert.Equal(AlertStatus.Hidden, alert.Status);
            Assert.True(hidden);
        }

        [Fact]
        public void AnimatedAlertsAreUpUntilTheirAnimationEndsAndAShowBetweenTwoHidesIsDropped()
        {
            EngineLoop.Reset();
            PlainAlert prefab = Host.Alerts.MakeAlertPrefab<PlainAlert>("Spinner");
            // A child object holds one UIAnimation per key, and the alert is pointed at it through
            // the animationsObject field below.
            GameObject animations = new GameObject("Animations");
            animations.transform.SetParent(prefab.transform);
            foreach (string key in new[] { "Alert.Show.Fade", "Alert.Hide.Fade" })
            {
                UIAnimation animation = animations.AddComponent<UIAnimation>();
                // The fields are written by name through Host.Scenes.SetField. Each fade takes 0.5
                // s and drives the alpha of the prefab's own CanvasGroup.
                Host.Scenes.SetField(animation, "key", key);
                Host.Scenes.SetField(animation, "duration", 0.5f);
                Host.Scenes.SetField(animation, "canvasGroup", prefab.CanvasGroup);
                // Show fades alpha from 0 to 1, hide from 1 to 0.
                Host.Scenes.SetField(animation, "fromAlpha", key.Contains("Show") ? 0.0f : 1.0f);
                Host.Scenes.SetField(animation, "toAlpha", key.Contains("Show") ? 1.0f : 0.0f);
                animation.enabled = false;
            }
            Host.Scenes.SetField(prefab, "animationsObject", animations);
            AlertController controller = Host.Alerts.MakeController(prefab);
            // Listeners may subscribe before the first show, as the tutorials do.
            PlainAlert alert = controller.GetAlert<PlainAlert>();
            int shownEvents = 0;
            alert.ShownEvent += a => shownEvents++;
            bool shownCallback = false;

            // No configure callback is given, and the second argument runs once the alert is fully
            // shown.
            controller.Show<PlainAlert>(null, a => shownCallback = true);
            // At 0.25 s, half of the 0.5 s fade, the alert is still Showing, alpha lies strictly
            // inside 0.1 to 0.9 and no callback has run.
            EngineLoop.RunSeconds(0.25f);

            Assert.Equal(AlertStatus.Showing, alert.Status);
            Assert.InRange(alert.CanvasGroup.alpha, 0.1f, 0.9f);
            Assert.False(shownCallback);
            // 0.25 + 0.3 = 0.55 s passes the 0.5 s fade. The alert is Shown with alpha exactly 1,
            // and callback and event have each fired once.
            EngineLoop.RunSeconds(0.3f);
            Assert.Equal(AlertStatus.Shown, alert.Status);
            Assert.Equal(1.0f, alert.CanvasGroup.alpha);
            Assert.True(shownCallback);
            Assert.Equal(1, shownEvents);

            // Hidden, shown and hidden again while the hide animation plays: it ends hidden.
            controller.Hide(alert);
            // With a hide animation, Hide leaves the alert Hiding rather than Hidden.
            Assert.Equal(AlertStatus.Hiding, alert.Status);
            controller.Show<PlainAlert>();
            controller.Hide(alert);
            // One second is more than the 0.5 s fade needs.
            EngineLoop.RunSeconds(1.0f);

            Assert.Equal(AlertStatus.Hidden, alert.Status);
            Assert.False(alert.gameObject.activeSelf);
            Assert.False(controller.IsAlertShowing());
            Assert.False(controller.Overlay.activeSelf);
            // Still one shown event, so the show issued between the two hides never reached Shown.
            Assert.Equal(1, shownEvents);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ClosingAYesNoAlertWithoutAPressAnswersNoAndOnlyCancellableAlertsCloseOnTheOverlay()
        {
            EngineLoop.Reset();
            AlertController controller = Host.Alerts.MakeController(Host.Alerts.MakeGenericAlertPrefab());
            GenericAlert alert = controller.GetAlert<GenericAlert>();
            // The overlay carries a Button, which the test presses like the alert's own buttons.
            Button overlay = controller.Overlay.GetComponent<Button>();
            Button close = alert.transform.Find("Close").GetComponent<Button>();
            List<string> answers = new List<string>();

            controller.Show<GenericAlert>(a =>
            {
                a.LookLikeYesNoAlert(Localization.Literal("sure?"), () => answers.Add("yes"), () => answers.Add("no"));
                // Set inside the configure callback, after the yes/no layout.
                a.Cancellable = false;
            });
            // The close button is off for this alert.
            Assert.False(close.gameObject.activeSelf);
            // A press on the overlay does nothing while the alert is not cancellable.
            Press(overlay);
            Assert.Equal(AlertStatus.Shown, alert.Status);
            // Changed while shown, the flag counts on the very next overlay press.
            alert.Cancellable = true;
            Press(overlay);
            Assert.Equal(AlertStatus.Hidden, alert.Status);
            // Closing by the overlay runs the No callback once.
            Assert.Equal(new[] { "no" }, answers);

            // A press answers once: the cancel answer does not follow the hide.
            controller.Show<GenericAlert>(a => a.LookLikeYesNoAlert(Localization.Literal("again?"), () => answers.Add("yes"), () => answers.Add("no")));
            Assert.True(alert.Cancellable);
            List<Button> buttons = ButtonsOf(alert);
            // Two active buttons, Yes before No.
            Assert.Equal(new[] { "Yes", "No" }, buttons.ConvertAll(LabelOf));
            Press(buttons[0]);
            Assert.Equal(AlertStatus.Hidden, alert.Status);
            // Only yes is added.
            Assert.Equal(new[] { "no", "yes" }, answers);

            // The close button hides an alert that is not cancellable; a single button is no cancel answer.
            controller.Show<GenericAlert>(a =>
            {
                // The arguments are the message, the button label and the button action.
                a.ConfigureAsSingleButtonAlert(Localization.Literal("store?"), Localization.Literal("visit"), () => answers.Add("visit"));
                a.Cancellable = false;
                a.CloseButtonEnabled = true;
            });
            // Not cancellable, so the overlay press is ignored, while the enabled close button
            // still hides the alert.
            Press(overlay);
            Assert.Equal(AlertStatus.Shown, alert.Status);
            Press(close);
            Assert.Equal(AlertStatus.Hidden, alert.Status);
            // The list is unchanged: neither visit nor a cancel answer ran.
            Assert.Equal(new[] { "no", "yes" }, answers);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
