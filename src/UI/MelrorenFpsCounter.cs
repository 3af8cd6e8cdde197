/*
 * Extends the base frame counter's immediate-mode GUI. After the base draws, a red boxed label is
 * added below it whenever _usesOverriddenProperties is set.
 */
using IXBERO.Core;
using MELROREN.Controller;
using MELROREN.Model;
using UnityEngine;

namespace MELROREN.UI
{
    public class MelrorenFpsCounter : FPSCounter
    {
        private static MelrorenFpsCounter _instance;
        private bool _usesOverriddenProperties;

        public static void Create(bool usesOverriddenProperties)
        {
        }

        protected override void OnGUI()
        {
            base.OnGUI();

            if (_usesOverriddenProperties)
            {
                GUI.contentColor = Color.red;
                // The group's origin at 10,50 makes the box and label rects below relative to that
                // point.
                GUI.BeginGroup(Rect.MinMaxRect(10, 50, 260, 80));
                GUI.Box(Rect.MinMaxRect(0, 0, 250, 30), string.Empty);
                GUI.Label(Rect.MinMaxRect(10, 0, 240, 20), "using local properties file", _style);
                GUI.EndGroup();
            }
        }
    }
}
