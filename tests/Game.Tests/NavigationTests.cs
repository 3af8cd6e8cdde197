/*
 * Drives one bare view through its statuses and open transitions without a scene. The view gets a
 * child object holding three disabled UI animations, two keyed as open animations and one as a
 * close animation, wired in through Host.Scenes.SetField as a scene asset would be. The test then
 * checks the status events, which animation ends the open transition, how a second transition and
 * fast-forwarding treat callbacks, and what happens when there is no transitions object.
 */
using System.Collections.Generic;
using IXBERO.AlertSystem.Animation;
using MELROREN.UI;
using UnityEngine;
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
            // Each animation is disabled when it is created, and the test later expects the slow
            // one to be disabled again after fast-forwarding.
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
            // A 2-second close animation is present to show that only open keys count towards the
            // open transition.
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
            // The repeated Showing status must raise the showing event only once, as the log below
            // shows.
            view.SetViewStatus(ViewStatus.Showing);
            List<UIAnimation> ended = new List<UIAnimation>();
            view.ShowOpenTransition(a => ended.Add(a));
            Assert.True(view.IsShowingOpenAnimation);
            // After 0.35 seconds the 0.25-second slide is done but the 0.5-second fade is not, so
            // nothing has ended yet. By 0.55 seconds the fade ends, and only the fade is reported.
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
            // Fast-forwarding calls only the latest callback and disables the animations; a second
            // fast-forward and a further second of running add no further call.
            view.FastForwardTransitionsToEnd();
            Assert.Equal(new[] { "kept" }, callbacks);
            Assert.False(slow.enabled);
            view.FastForwardTransitionsToEnd();
            EngineLoop.RunSeconds(1.0f);
            Assert.Equal(new[] { "kept" }, callbacks);

            // Without open animations the transition ends inside the call.
            Host.Scenes.SetField(view, "transitionsObject", null);
            UIAnimation none = slow;
            // With no transitions object, the callback runs inside ShowOpenTransition with null as
            // the animation.
            view.ShowOpenTransition(a => none = a);
            Assert.Null(none);
            Assert.False(view.IsShowingOpenAnimation);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
