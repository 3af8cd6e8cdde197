using System;
using MELROREN.SceneLoading;
using MELROREN.UI.WorldMap;
using UnityEngine;

namespace MELROREN.Controller
{
    /// <summary>
    /// Decides which territory of the world map is selected: focuses the map on it, or goes back
    /// to the overview, and tells listeners the selected index (-1 for the overview).
    /// </summary>
    public class MapViewDirector : MonoBehaviour
    {
        /// <summary>
        /// The index reported when no territory is selected.
        /// </summary>
        public const int OverviewIndex = -1;

        [SerializeField] private MapPresenter mapPresenter;

        public event Action<int> OnTerritorySelectedEvent;

        public MapPresenter MapPresenter { get { return mapPresenter; } }

        public int CurrentTerritoryIndex { get; private set; }

        private void Awake()
        {
            CurrentTerritoryIndex = OverviewIndex;
        }

        private void FireOnTerritorySelectedEvent()
        {
            if (OnTerritorySelectedEvent != null)
            {
                OnTerritorySelectedEvent(CurrentTerritoryIndex);
            }
        }

        /// <summary>
        /// Focuses the map on the territory and reports it; selecting the selected one again does
        /// nothing.
        /// </summary>
        public void SelectTerritory(int territoryIndex)
        {
            if (territoryIndex == CurrentTerritoryIndex || mapPresenter.GetTerritoryPresenter(territoryIndex) == null)
            {
                return;
            }

            int previousIndex = CurrentTerritoryIndex;
            CurrentTerritoryIndex = territoryIndex;
            mapPresenter.FocusOnTerritory(territoryIndex, previousIndex);
            FireOnTerritorySelectedEvent();
        }

        /// <summary>
        /// The map's back button: from a selected territory to the overview, and from the overview
        /// back to Main.
        /// </summary>
        public void OnBackClicked()
        {
            if (CurrentTerritoryIndex == OverviewIndex)
            {
                RegularLoader.LoadScene(Constants.SCENE_MAIN);
            }
            else
            {
                ShowOverview();
            }
        }

        /// <summary>
        /// Leaves the selected territory for the overview of all territories.
        /// </summary>
        public void ShowOverview()
        {
            if (CurrentTerritoryIndex == OverviewIndex)
            {
                return;
            }

            int lastIndex = CurrentTerritoryIndex;
            CurrentTerritoryIndex = OverviewIndex;
            mapPresenter.EnableOverviewMode(lastIndex);
            FireOnTerritorySelectedEvent();
        }

        /// <summary>
        /// Centres the overview on a territory without selecting it, shifted by the viewport
        /// offset.
        /// </summary>
        public void NavigateToTerritoryInOverviewMode(int territoryIndex, Vector2 viewportSpaceOffset)
        {
            mapPresenter.NavigateToTerritoryInOverviewMode(territoryIndex, viewportSpaceOffset);
        }
    }
}
