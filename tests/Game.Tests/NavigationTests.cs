using System.Collections.Generic;
using IXBERO.AlertSystem.Animation;
using MELROREN.Effects;
using MELROREN.UI;
using Tweening;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class NavigationTests
    {
        /// <summary>A screen as the game's views are, with nothing but its name.</summary>
        private class PlainView : ViewController
        {
            public override string ViewName { get { return "PlainView"; } }
        }

        private static UIAnimation AddAnimation(GameObject owner, string key, float duration)
        {
            UIAnimation animation = owner.AddComponent<UIAnimation>();
            Host.Scenes.SetField(animation, "key", key);
            Host.Scenes.SetField(animation, "duration", duration);
            animation.enabled = false;
            return animation;
        }

        [Fact]
        public void AViewPassesEachStatusOnceAndItsOpenTransitionEndsWithItsLongestOpenAnimation()
        {
            EngineLoop.Reset();
            GameObject root = new GameObject("PlainView", typeof(RectTransform));
            GameObject transitions = new GameObject("Transitions");
            transitions.transform.SetParent(root.transform);
            UIAnimation slow = AddAnimation(transitions, "View.Open.Fade", 0.5f);
            AddAnimation(transitions, "View.Open.Slide", 0.25f);
            AddAnimation(transitions, "View.Close.Fade", 2.0f);
            ViewController view = root.AddComponent<PlainView>();
            Host.Scenes.SetField(view, "transitionsObject", transitions);
            List<string> log = new List<string>();
            view.OnShowingEvent += v => log.Add("showing");
            view.OnShownEvent += v => log.Add("shown");
            view.OnHidingEvent += v => log.Add("hiding");
            view.OnHiddenEvent += v => log.Add("hidden");

            // The pager sets the status every frame: a status already held raises nothing.
            Assert.Equal(ViewStatus.Hidden, view.ViewStatus);
            view.SetViewStatus(ViewStatus.Showing);
            view.SetViewStatus(ViewStatus.Showing);
            List<UIAnimation> ended = new List<UIAnimation>();
            view.ShowOpenTransition(a => ended.Add(a));
            Assert.True(view.IsShowingOpenAnimation);
            EngineLoop.RunSeconds(0.35f);
            Assert.Empty(ended);
            EngineLoop.RunSeconds(0.2f);
            Assert.Equal(new[] { slow }, ended);
            Assert.False(view.IsShowingOpenAnimation);
            view.SetViewStatus(ViewStatus.Shown);
            view.SetViewStatus(ViewStatus.Hiding);
            view.SetViewStatus(ViewStatus.Hidden);
            Assert.Equal(new[] { "showing", "shown", "hiding", "hidden" }, log);

            // A second transition drops the first one's callback; fast-forwarding ends it at once, once.
            List<string> callbacks = new List<string>();
            view.ShowOpenTransition(a => callbacks.Add("dropped"));
            view.ShowOpenTransition(a => callbacks.Add("kept"));
            view.FastForwardTransitionsToEnd();
            Assert.Equal(new[] { "kept" }, callbacks);
            Assert.False(slow.enabled);
            view.FastForwardTransitionsToEnd();
            EngineLoop.RunSeconds(1.0f);
            Assert.Equal(new[] { "kept" }, callbacks);

            // Without open animations the transition ends inside the call.
            Host.Scenes.SetField(view, "transitionsObject", null);
            UIAnimation none = slow;
            view.ShowOpenTransition(a => none = a);
            Assert.Null(none);
            Assert.False(view.IsShowingOpenAnimation);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ATweenerMovesItsTrackOverGameTimeAndRaisesFinishedPlayingOncePerPlay()
        {
            EngineLoop.Reset();
            GameObject coin = new GameObject("Coin");
            GameObject counter = new GameObject("Counter");
            counter.transform.position = new Vector3(100f, 0f, 0f);
            TransformToTargetTweenerTrack track = coin.AddComponent<TransformToTargetTweenerTrack>();
            Host.Scenes.SetField(track, "delay", 0.2f);
            Host.Scenes.SetField(track, "duration", 0.4f);
            Host.Scenes.SetField(track, "curve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            track.SetToValue(counter.transform);
            Tweener tweener = coin.AddComponent<Tweener>();
            int finished = 0;
            tweener.FinishedPlaying += t => finished++;

            // It waits for the track's delay, then moves; the end comes once.
            tweener.Play();
            EngineLoop.RunSeconds(0.15f);
            Assert.Equal(0f, coin.transform.position.x);
            EngineLoop.RunSeconds(0.25f);
            Assert.InRange(coin.transform.position.x, 30f, 70f);
            Assert.True(tweener.IsPlaying);
            EngineLoop.RunSeconds(0.3f);
            Assert.Equal(100f, coin.transform.position.x);
            Assert.False(tweener.IsPlaying);
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(1, finished);

            // Backwards at twice the speed it is back at the start in half the time.
            tweener.Play(true, 2f);
            EngineLoop.RunSeconds(0.35f);
            Assert.Equal(0f, coin.transform.position.x);
            Assert.Equal(2, finished);

            // A stop keeps the track where it is, without the event; Reset(true) puts it at the end.
            tweener.Play(false);
            EngineLoop.RunSeconds(0.4f);
            tweener.Stop();
            float stoppedAt = coin.transform.position.x;
            Assert.InRange(stoppedAt, 1f, 99f);
            EngineLoop.RunSeconds(1.0f);
            Assert.Equal(stoppedAt, coin.transform.position.x);
            tweener.StopAndReset(true);
            Assert.Equal(100f, coin.transform.position.x);
            tweener.Reset(false);
            Assert.Equal(0f, coin.transform.position.x);
            Assert.Equal(2, finished);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AFaderRaisesTheEventOfTheFadeThatEndsAndNoneForOneCutShort()
        {
            EngineLoop.Reset();
            GameObject overlay = new GameObject("Overlay");
            CanvasGroup group = overlay.AddComponent<CanvasGroup>();
            CanvasGroupFader fader = overlay.AddComponent<CanvasGroupFader>();
            Host.Scenes.SetField(fader, "duration", 0.3f);
            fader.Curve.keys = AnimationCurve.Linear(0f, 0f, 1f, 1f).keys;
            List<string> log = new List<string>();
            fader.FadeInCompletedEvent += f => log.Add("in");
            fader.FadeOutCompletedEvent += f => log.Add("out");

            fader.SetFadeImmediately(false);
            Assert.Equal(0f, group.alpha);
            fader.FadeIn(1.0f);
            EngineLoop.RunSeconds(0.5f);
            Assert.InRange(group.alpha, 0.4f, 0.6f);
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(1f, group.alpha);
            Assert.Equal(new[] { "in" }, log);

            // The serialized duration is used by default; a fade out cut short by a fade in raises nothing.
            fader.FadeOut();
            EngineLoop.RunSeconds(0.1f);
            Assert.InRange(group.alpha, 0.5f, 0.8f);
            fader.FadeIn(0f);
            EngineLoop.RunSeconds(1.0f);
            Assert.Equal(new[] { "in", "in" }, log);

            // A faded-out group stops catching clicks.
            fader.FadeOut();
            EngineLoop.RunSeconds(0.4f);
            Assert.Equal(0f, group.alpha);
            Assert.False(group.blocksRaycasts);
            Assert.Equal(new[] { "in", "in", "out" }, log);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void AScrollReachesItsTargetOverTimeUnlessThePlayerMovesTheList()
        {
            EngineLoop.Reset();
            GameObject list = new GameObject("List", typeof(RectTransform));
            ((RectTransform)list.transform).sizeDelta = new Vector2(100f, 200f);
            GameObject content = new GameObject("Content", typeof(RectTransform));
            content.transform.SetParent(list.transform);
            ((RectTransform)content.transform).sizeDelta = new Vector2(100f, 1000f);
            GameObject card = new GameObject("Card", typeof(RectTransform));
            card.transform.SetParent(content.transform);
            ((RectTransform)card.transform).sizeDelta = new Vector2(100f, 100f);
            card.transform.localPosition = new Vector3(0f, 300f, 0f);
            ScrollRect scrollRect = list.AddComponent<ScrollRect>();
            scrollRect.content = (RectTransform)content.transform;
            scrollRect.horizontal = false;
            ScrollToPosition scroller = list.AddComponent<ScrollToPosition>();
            int finished = 0;
            scroller.ScrollAnimationFinishedEvent += () => finished++;
            Assert.Equal(0.5f, scrollRect.verticalNormalizedPosition, 3);

            // A card 300 above the middle of an 800 longer list is centered at 0.5 + 300 / 800.
            Assert.Equal(0.875f, scroller.GetCenterTarget((RectTransform)card.transform).y, 3);
            scroller.ScrollToCenter((RectTransform)card.transform);
            EngineLoop.RunSeconds(0.2f);
            Assert.InRange(scrollRect.verticalNormalizedPosition, 0.55f, 0.85f);
            Assert.Equal(0, finished);
            EngineLoop.RunSeconds(0.3f);
            Assert.Equal(0.875f, scrollRect.verticalNormalizedPosition, 3);
            Assert.Equal(1, finished);

            // A duration of 0 jumps there; a move of the list by the player cancels a scroll and its event.
            scroller.ScrollTo(Vector2.zero, 0f);
            Assert.Equal(0f, scrollRect.verticalNormalizedPosition, 3);
            Assert.Equal(2, finished);
            scroller.ScrollTo(Vector2.up, 1.0f);
            EngineLoop.RunSeconds(0.2f);
            scrollRect.verticalNormalizedPosition = 0.3f;
            EngineLoop.RunSeconds(1.0f);
            Assert.Equal(0.3f, scrollRect.verticalNormalizedPosition, 3);
            Assert.Equal(2, finished);
            scroller.CancelOnUserScroll = false;
            scroller.ScrollTo(Vector2.up, 1.0f);
            EngineLoop.RunSeconds(0.2f);
            scrollRect.verticalNormalizedPosition = 0.3f;
            EngineLoop.RunSeconds(1.0f);
            Assert.Equal(1f, scrollRect.verticalNormalizedPosition, 3);
            Assert.Equal(3, finished);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
