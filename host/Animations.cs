// The animator controllers of the game's presenters, in place of the controller assets: the states
// each presenter's code waits for, the states they go on to and the triggers that lead to them.
using System;
using System.Collections.Generic;
using MELROREN.Battle;
using MELROREN.RewardsScreen;
using MELROREN.UI;
using UnityEngine;

namespace Host
{
    public static class Animations
    {
        private static readonly Dictionary<Type, RuntimeAnimatorController> Controllers = new Dictionary<Type, RuntimeAnimatorController>
        {
            {
                typeof(PackPresenter), new RuntimeAnimatorController("CardPackDelay").Then("CardPackDelay", "enter").Then("enter", "idle")
                    .On("DrawCard", "draw").Then("draw", "idle").On("Exit", "exit")
            },
            {
                typeof(PackCardPresenter), new RuntimeAnimatorController("enter").Then("enter", "idle").On("Skip", "idle").On("Leave", "leave")
            },
            {
                typeof(CardRaysPresenter), new RuntimeAnimatorController("Hidden").On("FadeIn", "FadeInDelay").Then("FadeInDelay", "FadeIn")
                    .Then("FadeIn", "Shown").On("SkipFadeInDelay", "FadeIn").On("FadeOut", "FadeOut").Then("FadeOut", "Hidden")
            },
            {
                typeof(ChestPresenter), new RuntimeAnimatorController("chest_idle").On("Press", "chest_press").Then("chest_press", "chest_idle")
                    .On("Open", "chestOpen").Then("chestOpen", "chestOpen_idle").On("Exit", "chestExit").Then("chestExit", "ChestDisable")
            },
            {
                typeof(ChestEffectPresenter), new RuntimeAnimatorController("Idle").On("Enter", "Entered").On("Exit", "Exiting").Then("Exiting", "Exited")
            },
            {
                typeof(TraitIconPresenter), new RuntimeAnimatorController("TraitIconIdle").On("Use", "TraitIconUse").Then("TraitIconUse", "TraitIconIdle")
                    .On("Reset", "TraitIconIdle")
            },
        };

        /// <summary>The controller of the animator a presenter of the type plays, if its code waits for states.</summary>
        public static RuntimeAnimatorController For(Type presenter)
        {
            RuntimeAnimatorController controller;
            return Controllers.TryGetValue(presenter, out controller) ? controller : null;
        }
    }
}
