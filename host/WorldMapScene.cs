// What the WorldMap scene holds, in place of its scene asset: the map with its camera, drag target,
// prefabs and territories, the view director with its back button and the scene's entry point.
using MELROREN.Controller;
using MELROREN.SceneLoading;
using MELROREN.UI.WorldMap;
using UnityEngine;
using static Host.Scenes;

namespace Host
{
    public static class WorldMapScene
    {
        public static void Compose()
        {
            GameObject root = new GameObject("WorldMap", typeof(RectTransform));
            root.AddComponent<WorldMapSceneEntryPoint>();
            GameObject territoryPrefab = Child(Child(root, "Prefabs"), "TerritoryPrefab");
            territoryPrefab.transform.parent.gameObject.SetActive(false);
            territoryPrefab.AddComponent<PolygonCollider2D>();
            Child(territoryPrefab, "Name").AddComponent<CanvasGroup>();

            RectTransform clamp = (RectTransform)Child(root, "Clamp").transform;
            clamp.sizeDelta = new Vector2(1400f, 800f);
            GameObject dragTarget = Child(root, "DragTarget");
            Camera camera = Child(dragTarget, "Camera").AddComponent<Camera>();
            camera.aspect = 1.5f;
            // The whole clamp rect, 1400 by 800, in view when the map first opens.
            camera.orthographicSize = 400f;

            MapViewDirector director = Child(root, "Director").AddComponent<MapViewDirector>();
            MapPresenter map = root.AddComponent<MapPresenter>();
            SetField(director, "mapPresenter", map);
            SetField(map, "worldmapPropertiesFile", Resources.Load<TextAsset>("worldmap"));
            SetField(map, "territoryPrefab", Wire(territoryPrefab.AddComponent<TerritoryPresenter>()));
            SetField(map, "mapViewDirector", director);
            SetField(map, "dragTarget", (RectTransform)dragTarget.transform);
            SetField(map, "clampTransform", clamp);
            SetField(map, "zoomCamera", camera);
            SetField(map, "territorySwitchCurve", AnimationCurve.EaseInOut(0f, 0f, 0.5f, 1f));
            SetField(map, "territoryFadeCurve", AnimationCurve.Linear(0f, 0f, 0.3f, 1f));
            SetField(map, "extendedZoomOutRange", 100f);
            SetField(map, "pinchPullBackCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
            SetField(map, "pinchPullBackDuration", 0.25f);
            Wire(map);
            // The scene holds the territories the map builds from its data, in place before it awakes.
            map.LoadMapVisuals();
            Join(Child(root, "BackButton"), director.OnBackClicked);
        }
    }
}
