using System.Collections.Generic;
using System.Linq;
using MELROREN.Controller;
using MELROREN.MultiTouch;
using MELROREN.Tutorial;
using MELROREN.UI;
using MELROREN.UI.WorldMap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The world map scene: territories and checkpoints laid out from the map's data, and
    /// territory selection.
    /// </summary>
    public class WorldMapTests : System.IDisposable
    {
        private readonly TestGame _game = new TestGame();

        public void Dispose()
        {
            _game.Dispose();
        }

        [Fact]
        public void TheMapShowsTheTerritoriesAndCheckpointsOfItsDataAndSelectingOneTellsItsIndex()
        {
            CampaignController campaign = RootController.Instance.CampaignController;
            MapPresenter map = CreateMap();
            Transform fancyMap = Object.FindObjectOfType<FancyMapPresenter>().transform;
            MapViewDirector director = Object.FindObjectOfType<MapViewDirector>();
            var selected = new List<int>();
            director.OnTerritorySelectedEvent += selected.Add;

            // The scene's baked territories are rebuilt from the data, one of each.
            TerritoryPresenter[] territories = fancyMap.GetComponentsInChildren<TerritoryPresenter>();
            Assert.Equal(new[] { "Territory1", "Territory2" }, territories.Select(t => t.name));
            Assert.Equal(new Vector3(300f, 0f, 0f), territories[1].RectTransform.localPosition);
            Assert.Equal(new Vector2(400f, 400f), territories[1].RectTransform.sizeDelta);
            Assert.Equal(5, territories[1].PolygonCollider.GetPath(0).Length);
            Assert.Same(campaign.GetTerritory(1), territories[1].TerritoryData);
            CheckpointPresenter last = map.GetCheckpointPresenter(campaign.GetCheckpoint(1, 2));
            Assert.Same(territories[1].transform, last.transform.parent);
            Assert.Equal(new Vector3(120f, 50f, 0f), last.RectTransform.localPosition);
            // A new player has reached the first checkpoint of the first territory only.
            Assert.Equal(new[] { true, false, false, false, false, false },
                territories.SelectMany(t => t.CheckpointPresenters).Select(c => c.IsReached));

            // The locked territory cannot be entered; the unlocked one is focused and reported.
            territories[1].OnPointerClick(new PointerEventData(null));
            territories[0].OnPointerClick(new PointerEventData(null));
            EngineLoop.RunSeconds(1.0f);
            Assert.Equal(0, director.CurrentTerritoryIndex);
            Vector3 cameraAt = map.MapCamera.transform.position;
            Assert.Equal(-300f, cameraAt.x, 1);
            Assert.Equal(0f, cameraAt.y, 1);

            director.ShowOverview();
            Assert.Equal(new[] { 0, -1 }, selected);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void APinchZoomsAroundTheFingersWithinStretchedLimitsAndSpringsBackWhenReleased()
        {
            MapPresenter map = CreateMap();
            Camera camera = map.MapCamera;
            map.ZoomOutMaximally();
            Assert.Equal(400f, camera.orthographicSize, 2);

            // Fingers spreading from 100 to 125 px apart zoom in by 1.25, keeping the map point
            // under their centre in place.
            Vector2 centre = new Vector2(740f, 960f);
            Vector3 pointUnderFingers = camera.ScreenToWorldPoint(centre);
            var spread = new PinchEventData(null, centre - new Vector2(50f, 0f), centre + new Vector2(50f, 0f),
                centre - new Vector2(62.5f, 0f), centre + new Vector2(62.5f, 0f));
            map.OnBeginPinch(spread);
            map.OnPinch(spread);
            Assert.Equal(320f, camera.orthographicSize, 2);
            Assert.Equal(pointUnderFingers.x, camera.ScreenToWorldPoint(centre).x, 1);

            // Closing them far zooms out no further than the widest view plus the stretch, and
            // the view springs back to the widest when they lift.
            var close = new PinchEventData(null, centre - new Vector2(100f, 0f), centre + new Vector2(100f, 0f),
                centre - new Vector2(25f, 0f), centre + new Vector2(25f, 0f));
            map.OnPinch(close);
            Assert.Equal(500f, camera.orthographicSize, 2);
            map.OnEndPinch(close);
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(400f, camera.orthographicSize, 2);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void TheBackButtonLeavesTheTerritoryForTheOverviewAndThenTheMapForMain()
        {
            RootController.Delete();
            TestGame.SaveBattleTutorialsFinished(TutorialController.WorldViewTutorialKey);
            TestGame.SaveCurrentVersion();
            TestGame.StartMain();
            TestGame.Press(Object.FindObjectOfType<CampaignViewController>(), "OnBattleClicked");
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(MELROREN.Constants.SCENE_WORLDMAP).isLoaded && SceneManager.sceneCount == 1, 10));
            MapPresenter map = Object.FindObjectOfType<MapPresenter>();
            MapViewDirector director = Object.FindObjectOfType<MapViewDirector>();
            Assert.Equal(400f, map.MapCamera.orthographicSize);
            director.SelectTerritory(0);
            TestGame.Press(map, "BackButton");
            Assert.Equal(MapViewDirector.OverviewIndex, director.CurrentTerritoryIndex);
            // The overview fits the largest territory (size 200), kept above 1.1 times the mean.
            EngineLoop.RunSeconds(1.0f);
            Assert.Equal(220f, map.MapCamera.orthographicSize, 1);
            Assert.True(SceneManager.GetSceneByName(MELROREN.Constants.SCENE_WORLDMAP).isLoaded);
            TestGame.Press(map, "BackButton");
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetSceneByName(MELROREN.Constants.SCENE_MAIN).isLoaded && SceneManager.sceneCount == 1, 10));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>The world map scene as the host composes it, loaded.</summary>
        private static MapPresenter CreateMap()
        {
            Host.Scenes.Register();
            SceneManager.LoadScene(MELROREN.Constants.SCENE_WORLDMAP);
            EngineLoop.Frame();
            EngineLoop.Frame();
            return Object.FindObjectOfType<MapPresenter>();
        }
    }
}
