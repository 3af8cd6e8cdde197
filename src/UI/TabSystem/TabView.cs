/*
 * Keeps a row of tab buttons and their content panels in step by index, where -1 means no tab is
 * active. Awake picks the starting tab and toggles the buttons and panels to match. That tab comes
 * from the preference saved under savedTabKey when a key is set, and otherwise from the default
 * tab. Later changes go through UpdateActiveTab, which closes the old tab, opens the new one,
 * saves the index and raises TabIndexChangedEvent. Disabling the active tab moves the selection to
 * the nearest interactable tab. The CanvasGroup gates the whole bar.
 */
using System;
using System.Collections.Generic;
using MELROREN.Controller;
using UnityEngine;

namespace MELROREN.UI.TabSystem
{
    [RequireComponent(typeof(CanvasGroup))]
    public class TabView : MonoBehaviour
    {
        public delegate void TabIndexChangedEventHandler(int oldIndex, int newIndex);

        [SerializeField] private TabButtonView defaultTab;
        [Tooltip("Storage key for persisting the selected tab. Set to null or \"\" to not persist the selected tab.")]
        [SerializeField] private string savedTabKey;
        [SerializeField] private List<TabButtonView> orderedTabButtonViews;
        /// <summary>
        /// Read with the same indices as orderedTabButtonViews, so it needs at least as many
        /// entries. A null entry stands for a tab that has no content panel.
        /// </summary>
        [SerializeField] private List<TabContentView> orderedTabContentViews;

        /// <summary>
        /// Raised with the old and new index only when the active tab really changes.
        /// </summary>
        public event TabIndexChangedEventHandler TabIndexChangedEvent;

        public bool Awoken { get; private set; }
        public int ActiveTabIndex { get; private set; }

        private CanvasGroup _canvasGroup;

        private void FireTabIndexChangedEvent(int oldIndex)
        {
            if (TabIndexChangedEvent != null)
            {
                TabIndexChangedEvent(oldIndex, ActiveTabIndex);
            }
        }

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            // Worked out before the loop so each button and panel can be compared with it.
            ActiveTabIndex = GetInitiallyActiveTabIndex();

            var count = orderedTabButtonViews.Count;
            for (var i = 0; i < count; ++i)
            {
                var tabButtonView = orderedTabButtonViews[i];
                var isActive = i == ActiveTabIndex;

                // Only buttons whose state differs from the chosen tab are toggled, which leaves
                // ones already correct untouched.
                if (tabButtonView.IsActive != isActive)
                {
                    tabButtonView.Toggle(false);
                }

                var tabContentView = orderedTabContentViews[i];
                if (tabContentView != null)
                {
                    var showContent = i == ActiveTabIndex;
                    if (tabContentView.IsShown != showContent)
                    {
                        tabContentView.ShowContent(showContent);
                    }
                }
            }

            Awoken = true;
        }

        public void SelectTab(int index)
        {
            // -1 is accepted and clears the selection. Any other out-of-range index is ignored
            // without effect.
            if (index < -1 || index >= orderedTabButtonViews.Count)
            {
                return;
            }

            if (index == -1)
            {
                UpdateActiveTab(null);
            }
            else
            {
                UpdateActiveTab(orderedTabButtonViews[index]);
            }
        }

        public void SetTabEnabled(int index, bool enabled)
        {
            if (index < 0 || index >= orderedTabButtonViews.Count)
            {
                return;
            }

            orderedTabButtonViews[index].interactable = enabled;

            // Enabling a tab while none is active selects it. Disabling the active tab hands the
            // selection to the nearest enabled neighbour, or to none if there is no such tab.
            if (enabled && ActiveTabIndex == -1)
            {
                UpdateActiveTab(orderedTabButtonViews[index]);
            }
            else if (!enabled && index == ActiveTabIndex)
            {
                var closestEnabledTabIndex = FindClosestEnabledTab(index);
                UpdateActiveTab(closestEnabledTabIndex < 0 ? null : orderedTabButtonViews[closestEnabledTabIndex]);
            }
        }

        public void OnTabButtonClicked(TabButtonView tabButtonView)
        {
            UpdateActiveTab(tabButtonView);
        }

        public void EnableTabs(int activateIndex = -1)
        {
            // The previous interactable flag shows whether the tabs were disabled. Only in that
            // case, and with no explicit index, is the initial tab selected again, because
            // DisableTabs cleared the selection.
            var interactable = _canvasGroup.interactable;
            _canvasGroup.interactable = true;
            if (activateIndex != -1)
            {
                SelectTab(activateIndex);
            }
            else if (!interactable)
            {
                SelectTab(GetInitiallyActiveTabIndex());
            }
        }

        public void DisableTabs()
        {
            _canvasGroup.interactable = false;
            UpdateActiveTab(null);
        }

        private int GetDefaultTabIndex()
        {
            var lastTabIndex = orderedTabButtonViews.Count - 1;
            if (defaultTab != null)
            {
                // IndexOf gives -1 when defaultTab is not in the list, and the clamp turns that
                // into tab 0.
                return Mathf.Clamp(orderedTabButtonViews.IndexOf(defaultTab), 0, lastTabIndex);
            }
            return lastTabIndex;
        }

        private int GetInitiallyActiveTabIndex()
        {
            var lastTabIndex = orderedTabButtonViews.Count - 1;
            if (!string.IsNullOrEmpty(savedTabKey))
            {
                var preferencedTabIndex = RootController.Instance.GamePreferences.GetLastSelectedTab(savedTabKey);
                // A stored -1 falls back to the default tab.
                if (preferencedTabIndex == -1)
                {
                    return GetDefaultTabIndex();
                }
                // Pulls a saved index back into range when the list has shrunk. For example, a
                // saved 5 with three tabs becomes 2.
                var tabIndex = Mathf.Clamp(preferencedTabIndex, -1, lastTabIndex);
                if (!orderedTabButtonViews[tabIndex].interactable)
                {
                    tabIndex = FindClosestEnabledTab(tabIndex);
                }
                // Writes back the corrected index so the stored preference matches the tab
                // actually shown.
                if (preferencedTabIndex != tabIndex)
                {
                    RootController.Instance.GamePreferences.SetLastSelectedTab(savedTabKey, tabIndex);
                }
                return tabIndex;
            }
            return GetDefaultTabIndex();
        }

        private int FindClosestEnabledTab(int index)
        {
            var minIndex = 0;
            var maxIndex = orderedTabButtonViews.Count - 1;
            // Searches outward from index and, at each distance, checks the lower neighbour before
            // the upper one, so ties go to the left. For example, with five tabs and 1 and 3
            // enabled, index 2 returns 1. The index itself is never checked, and -1 means no other
            // tab is interactable.
            for (var offset = 1; index - offset >= minIndex || index + offset <= maxIndex; ++offset)
            {
                if (index - offset >= minIndex && orderedTabButtonViews[index - offset].interactable)
                {
                    return index - offset;
                }

                if (index + offset <= maxIndex && orderedTabButtonViews[index + offset].interactable)
                {
                    return index + offset;
                }
            }

            return -1;
        }

        private void UpdateActiveTab(TabButtonView newTab)
        {
            var oldTabIndex = ActiveTabIndex;
            var newTabIndex = newTab == null ? -1 : orderedTabButtonViews.IndexOf(newTab);

            // Picking the tab that is already active does nothing: no event fires and nothing is
            // saved.
            if (oldTabIndex == newTabIndex)
            {
                return;
            }

            if (oldTabIndex != -1)
            {
                orderedTabButtonViews[oldTabIndex].Toggle(true);

                // If view is null do nothing
                if (orderedTabContentViews[oldTabIndex] != null)
                {
                    orderedTabContentViews[oldTabIndex].ShowContent(false);
                }
            }

            // If the new tab is null, just close the old tab
            if (newTab != null)
            {
                ActiveTabIndex = newTabIndex;
                newTab.Toggle(true);

                // If view is null do nothing
                if (orderedTabContentViews[newTabIndex] != null)
                {
                    orderedTabContentViews[newTabIndex].ShowContent(true);
                }

                // Only real selections are persisted. Clearing to -1 leaves the last saved tab in
                // storage.
                if (!string.IsNullOrEmpty(savedTabKey))
                {
                    RootController.Instance.GamePreferences.SetLastSelectedTab(savedTabKey, newTabIndex);
                }
            }
            else
            {
                ActiveTabIndex = -1;
            }

            // Runs after ActiveTabIndex has been updated, so handlers already see the new value.
            FireTabIndexChangedEvent(oldTabIndex);
        }
    }
}
