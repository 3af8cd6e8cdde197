/*
 * Builds the world map's territory and checkpoint presenters from a key/value properties text
 * asset, and drives an orthographic camera through `dragTarget`, a RectTransform that is kept the
 * same world size as the camera's view and clamped inside `clampTransform`. Drag input moves
 * `dragTarget` directly, and `Update` adds inertia after release. Pinch input zooms with
 * rubber-band resistance past the size limits, then `CoClampSizeAnimation` pulls the size back
 * inside them. Territory focus and overview mode animate camera size and position, fade
 * territories and fade territory names. Every camera change goes through
 * `SetCameraSizeAndPositionInternal` or `SetCameraPosition`, which clamp, record the state for
 * session storage and raise `OnCameraChangedEvent`. `Awake` computes the size limits from the
 * serialized presenter array before `Start` rebuilds that array from the properties file and binds
 * campaign data.
 */
namespace MELROREN.UI.WorldMap {
  using MELROREN.Controller;
  using MELROREN.Model;
  using MELROREN.Properties;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using MELROREN.MultiTouch;
  using MELROREN.ExtensionMethods;
  using UnityEngine;
  using UnityEngine.EventSystems;
  using UnityEngine.UI;

  using MapViewDirector = MELROREN.Controller.MapViewDirector;
  using Math = System.Math;
  using RootController = MELROREN.Controller.RootController;

  /// <summary>
  /// This class implements some basic methods of the complex world map system. It could be used as:
  /// a) a bridge between the MapController class where we need to call some methods from Campaign Controller and/or Root Controller,
  /// b) base class for map-related operation (if the bridging won't be used) like resource loading,
  /// c) just as class with global static methods (like navigation) which is more wrong then previous ones)
  ///
  /// Now it's more like class that holds some visual aspects and navigation of the world map.
  /// </summary>
  public class MapPresenter : UIBehaviour, IDragHandler, IEndDragHandler, IBeginPinchHandler, IEndPinchHandler, IPinchHandler {
    /// <summary>
    /// Session storage keys. The camera size is read and written under `LastCameraPositionKey`, and
    /// the position components under the literal keys ending in x, y and z.
    /// </summary>
    private const string LastCameraSizeKey = "LastCameraSize";
    private const string LastCameraPositionKey = "LastCameraPosition";

    /// <summary>
    /// Property keys. `{0}` is the 1-based territory number and `{1}` the 1-based checkpoint
    /// number, so territory index 0 reads "worldmap.territory_1_pos_x".
    /// </summary>
    public const string TerritoryCountString = "worldmap.number_of_territories";
    public const string TerritoryPositionXString = "worldmap.territory_{0}_pos_x";
    public const string TerritoryPositionYString = "worldmap.territory_{0}_pos_y";
    public const string TerritoryNamePositionXString = "worldmap.territory_{0}_name_pos_x";
    public const string TerritoryNamePositionYString = "worldmap.territory_{0}_name_pos_y";
    public const string TerritoryWidthString = "worldmap.territory_{0}_width";
    public const string TerritoryHeightString = "worldmap.territory_{0}_height";
    public const string TerritoryPolygonString = "worldmap.territory_{0}_polygon";
    public const string TerritoryCheckpointCountString = "worldmap.territory_{0}_checkpoint_count";
    public const string CheckpointPositionXString = "worldmap.checkpoint_{0}_{1}_pos_x";
    public const string CheckpointPositionYString = "worldmap.checkpoint_{0}_{1}_pos_y";

    [SerializeField] private TextAsset worldmapPropertiesFile;
    [SerializeField] private TerritoryPresenter territoryPrefab;
    [SerializeField] private CheckpointPresenter checkpointPrefab;
    [SerializeField] private MapViewDirector mapViewDirector;
    [SerializeField] private RectTransform dragTarget;
    [SerializeField] private RectTransform clampTransform;
    [SerializeField] private Camera zoomCamera;
    [SerializeField] private FancyMapPresenter fancyMap;
    [SerializeField] private AnimationCurve territorySwitchCurve;
    [SerializeField] private AnimationCurve territoryFadeCurve;
    /// <summary>
    /// Replaced wholesale by `LoadTerritoryPresenters` in `Start`. `Awake` runs first and computes
    /// the camera size limits from whatever array is serialized here.
    /// </summary>
    [SerializeField] private TerritoryPresenter[] territoryPresenters;
    [SerializeField] private CanvasGroup[] territoryNameGroups;

    /// <summary>
    /// Screen-pixel distance between the press position and the current pointer position that must
    /// be exceeded before a drag starts moving the map.
    /// </summary>
    [SerializeField] private float dragThresholdInPx = 30f;
    [SerializeField, Header("Dragging & Pinching Physics")] private float dragFalloffTime;
    [SerializeField] private AnimationCurve dragFalloffCurve;
    [SerializeField] private float maxDragFalloffSpeed;
    [SerializeField] private AnimationCurve pinchFalloffCurve;
    /// <summary>
    /// World units the camera size may go above `_maxCameraSize` (and, below, under
    /// `_overviewMinCameraSize`) during a pinch. `OnPinch` hard-clamps to these widened bounds.
    /// </summary>
    [SerializeField] private float extendedZoomOutRange;
    [SerializeField] private float extendedZoomInRange;
    [SerializeField] private AnimationCurve pinchPullBackCurve;
    [SerializeField] private float pinchPullBackDuration;

    private Vector3 _persistedCameraPosition;
    /// <summary>
    /// NaN means no size was restored from the session, and `Start` then skips restoring the
    /// camera.
    /// </summary>
    private float _lastCameraSize = float.NaN;
    private CampaignController _campaign;

    /// <summary>
    /// Kept so that a new camera animation or a pinch can stop the one already running.
    /// </summary>
    private IEnumerator _cameraAnimationRoutine;
    private IEnumerator _territoryNameFade;
    /// <summary>
    /// One slot per territory index, filled with nulls in `LoadMap`. `FadeTerritoryToAlpha` indexes
    /// it directly, so it only works after `LoadMap` has run.
    /// </summary>
    private List<IEnumerator> _territoryFades = new List<IEnumerator>();
    private bool _isPinching;
    private bool _isDragging;

    public event System.Action OnCameraChangedEvent;
    public TextAsset WorldmapPropertiesFile { get { return this.worldmapPropertiesFile; } }
    public bool MovementEnabled { get; set; }
    public Camera MapCamera { get { return this.zoomCamera; } }
    /// <summary>
    /// The camera transition lasts as long as the time of the last key of `territorySwitchCurve`.
    /// The curve needs at least one key, or the index becomes -1.
    /// </summary>
    public float TerritoryTransitionDuration {
      get {
        return this.territorySwitchCurve.keys[this.territorySwitchCurve.length - 1].time;
      }
    }

    private void FireOnCameraChangedEvent () {
      if (this.OnCameraChangedEvent != null) {
        this.OnCameraChangedEvent ();
      }
    }

    protected override void Awake () {
      base.Awake ();
      this.LoadSessionVariables ();
      this.MovementEnabled = true;
      this._isPinching = false;

      var maxBounds = this.clampTransform.GetWorldRect ();
      // Largest orthographic size whose view fits inside `clampTransform` both vertically and
      // horizontally. For a 2000x1000 rect and aspect 1.5 this is min(500, 666.7) = 500.
      this._maxCameraSize = Math.Min (maxBounds.height / 2f, maxBounds.width / 2 / this.zoomCamera.aspect);

      // calculate necessary camera sizes
      int territoryCount = this.territoryPresenters.Length;
      // The default overview size becomes the largest per-territory size, and the minimum becomes
      // 1.1 times the average.
      this._overviewDefaultCameraSize = -1f;
      this._overviewMinCameraSize = 0f;

      for (int territoryId = 0; territoryId < territoryCount; territoryId++) {
        var polyCollider = this.territoryPresenters[territoryId].PolygonCollider;
        var bounds = polyCollider.bounds;
        var maxDimensions = Rect.MinMaxRect (bounds.min.x, bounds.min.y, bounds.max.x, bounds.max.y);
        // Orthographic size needed to show the territory's collider bounds, limited by whichever
        // axis is tighter once width is divided by the aspect.
        var size = Math.Max (maxDimensions.height / 2f, maxDimensions.width / 2 / this.zoomCamera.aspect);

        this._overviewMinCameraSize += size;

        if (this._overviewDefaultCameraSize < size) {
          this._overviewDefaultCameraSize = size;
        }
      }

      // With no territories this is 0/0, which yields NaN.
      this._overviewMinCameraSize = (this._overviewMinCameraSize / territoryCount) * 1.1f;
    }

    protected override void Start () {
      base.Start ();

      // Order matters: presenters must exist before `LoadMap` binds campaign data to them and
      // creates the fade slots. Only then can the camera be restored instantly.
      this.LoadMapVisuals ();
      this.LoadMap ();
      if (!float.IsNaN (this._lastCameraSize)) {
        this.SetCameraSizeAndPosition (this._lastCameraSize, this._persistedCameraPosition, animated: false);
      }
    }

    protected void Update () {
      // integrate falloff speed into dragtarget position
      // clamping will be done via changes to dragtarget
      if (this._isDragging) {
        // While a drag is in progress, velocity is measured from how far `dragTarget` moved since
        // the last frame, so inertia starts at the speed the finger last moved the map.
        this._dragTargetVelocity = (this.dragTarget.position - this._lastDragTargetPosition) / Time.deltaTime;
        this._lastDragTargetPosition = this.dragTarget.position;

        float velocityLength = this._dragTargetVelocity.magnitude;
        // Caps the speed while keeping the direction. A speed of 10 with a cap of 5 scales the
        // velocity by 0.5.
        if (velocityLength > this.maxDragFalloffSpeed) {
          this._dragTargetVelocity *= (this.maxDragFalloffSpeed / velocityLength);
        }
      } else if (this.MovementEnabled) {
        // `_dragStoppedTime` starts at 0 and `_dragTargetVelocity` at zero. Before any drag, this
        // branch may run, but it moves the target by nothing.
        float falloffTime = Mathf.Max (Time.time - this._dragStoppedTime, Mathf.Epsilon);
        if (falloffTime <= this.dragFalloffTime) {
          float normalizedFalloffTime = falloffTime / this.dragFalloffTime;
          // Inertia fades out over `dragFalloffTime` seconds. The factor is 1 minus the curve
          // value at the normalized time, then multiplied by `deltaTime` to turn velocity into a
          // per-frame step.
          float curveEvaluation = 1.0f - this.dragFalloffCurve.Evaluate (normalizedFalloffTime);
          this.SetCameraPosition (this.dragTarget.position + this._dragTargetVelocity * curveEvaluation * Time.deltaTime);
        }
      }
    }

    protected override void OnDestroy () {
      base.OnDestroy ();

      // Storing the camera here lets the next `MapPresenter` instance restore it in `Awake` and
      // `Start`.
      this.SaveSessionVariables ();
    }

    /// <summary>
    /// Retreive variables from session e.g. last camera position
    /// </summary>
    private void LoadSessionVariables () {
      RootController root = RootController.Instance;
      // Without a `RootController` instance, the fields keep their defaults, and `Start` does not
      // restore the camera.
      if (root != null) {
        var sessionStorage = root.GetSessionStorage ();
        // NaN as the default keeps "nothing stored" apart from any real size.
        this._lastCameraSize = StorageHelpers.DictionaryField.Get (sessionStorage, float.NaN, MapPresenter.LastCameraPositionKey);
        var x = StorageHelpers.DictionaryField.Get (sessionStorage, 0.0f, "LastCameraPositionx");
        var y = StorageHelpers.DictionaryField.Get (sessionStorage, 0.0f, "LastCameraPositiony");
        var z = StorageHelpers.DictionaryField.Get (sessionStorage, 0.0f, "LastCameraPositionz");
        this._persistedCameraPosition = new Vector3 (x, y, z);
      }
    }

    /// <summary>
    /// Save some variables in the session e.g. the last camera position
    /// </summary>
    private void SaveSessionVariables () {
      RootController root = RootController.Instance;
      if (root != null) {
        var sessionStorage = root.GetSessionStorage ();
        StorageHelpers.DictionaryField.Set (sessionStorage, MapPresenter.LastCameraPositionKey, this._lastCameraSize);
        StorageHelpers.DictionaryField.Set (sessionStorage, "LastCameraPositionx", this._persistedCameraPosition.x);
        StorageHelpers.DictionaryField.Set (sessionStorage, "LastCameraPositiony", this._persistedCameraPosition.y);
        StorageHelpers.DictionaryField.Set (sessionStorage, "LastCameraPositionz", this._persistedCameraPosition.z);
      }
    }

    public void OnCheckpointCompleted (CheckpointProperties checkpoint) {
      // A null checkpoint is ignored. Otherwise every territory refreshes its checkpoint data, not
      // only the one holding this checkpoint.
      if (checkpoint == null) {
        return;
      }

      foreach (TerritoryPresenter territory in this.territoryPresenters) {
        territory.SetCheckpointData ();
      }
    }

    public CheckpointPresenter GetCheckpointPresenter (CheckpointData checkpoint) {
      // Returns the first presenter found in territory order, or null when no territory knows the
      // checkpoint.
      foreach (TerritoryPresenter territory in this.territoryPresenters) {
        CheckpointPresenter checkpointPresenter = territory.GetCheckpointPresenter (checkpoint);
        if (checkpointPresenter != null) {
          return checkpointPresenter;
        }
      }

      return null;
    }

    public TerritoryPresenter GetTerritoryPresenter (int index) {
      // Out-of-range indices log an error and return null instead of throwing.
      if (index < 0 || index >= this.territoryPresenters.Length) {
        Debug.LogErrorFormat ("Cannot retrieve territory presenter {0}, only values in the range [{1}, {2}) are valid.", index, 0, this.territoryPresenters.Length);
        return null;
      }

      return this.territoryPresenters[index];
    }

    /// <summary>
    /// Focuses the camera on the territory with the given index
    /// this results in the index territory being focussed
    /// and all others are unfocussed (fading, name fading)
    /// </summary>
    public void FocusOnTerritory (int territoryIndex, int prevTerritoryIndex) {
      // Disabling movement makes drag, pinch, inertia and pull-back input do nothing while a
      // territory is focused.
      this.MovementEnabled = false;

      // A negative previous index means no territory was focused before. Refocusing the same
      // territory does not fade it out.
      if (territoryIndex != prevTerritoryIndex && prevTerritoryIndex >= 0) {
        this.FadeTerritoryToAlpha (prevTerritoryIndex, 0.0f);
      }
      this.FadeTerritoryToAlpha (territoryIndex, 1.0f);
      // `territoryIndex` must be valid; this array access is not range-checked.
      this.FocusCameraOnTerritory (this.territoryPresenters[territoryIndex], animated: true);
      // Names animate out only when coming from overview (no previous territory). When switching
      // between territories they are set directly.
      this.FadeTerritoryNamesToAlpha (0.0f, prevTerritoryIndex < 0);
    }

    /// <summary>
    /// Enable panning between all territories.
    /// Position to last active territory, if given.
    /// </summary>
    public void EnableOverviewMode (int lastViewedTerritory) {
      this.MovementEnabled = true;

      if (lastViewedTerritory >= 0) {
        // Keeps the current position and animates only the zoom-out to the default overview size.
        // The size is clamped and the position clamped by `SetCameraSizeAndPosition`.
        this.SetCameraSizeAndPosition (this._overviewDefaultCameraSize, this.dragTarget.position, animated: true);
        this.FadeTerritoryToAlpha (lastViewedTerritory, 0f);
      }

      // Names fade in animated after leaving a territory, and are set instantly when there was
      // none.
      this.FadeTerritoryNamesToAlpha (1.0f, lastViewedTerritory >= 0);
    }

    /// <summary>
    /// Focus camera on a territory, and use the provided viewport space 
    /// offset to offset the camera centering
    /// </summary>
    public void NavigateToTerritoryInOverviewMode (int territoryIndex, Vector2 viewportSpaceOffset) {
      // based on this assumption: if viewportSpaceOffset.x == -0.5, the focussed
      // element should be placed leftmost on the viewport

      // need to compute in world space, where the offset should be;
      // so we can compute a world-space vector from the offset and the
      // camera size. we need to separate it into relevant components
      // because later on, there'll be some transformations to be considered
      // (x is scaled by aspect, y is not)
      // (y is inverted: bottom of viewport (-0.5) has larger y values)
      var xOffset = _overviewDefaultCameraSize * 2f * zoomCamera.aspect * viewportSpaceOffset.x;
      // Example: size 5, aspect 2, offset (-0.5, 0.25) gives xOffset = 5*2*2*-0.5 = -10 and
      // yOffset = 5*2*-0.25 = -2.5 world units from the territory's centre.
      var yOffset = _overviewDefaultCameraSize * 2f * -viewportSpaceOffset.y;

      var polyCollider = territoryPresenters[territoryIndex].PolygonCollider;
      var bounds = polyCollider.bounds;
      var maxDimensions = Rect.MinMaxRect (bounds.min.x, bounds.min.y, bounds.max.x, bounds.max.y);
      var newPosition = new Vector3 (maxDimensions.center.x + xOffset, maxDimensions.center.y + yOffset, this.dragTarget.position.z);

      // The final position may still be moved by the clamp in `SetCameraSizeAndPositionInternal`.
      this.SetCameraSizeAndPosition (_overviewDefaultCameraSize, newPosition, animated: true);
    }

    /// <summary>
    /// Zoom out to maximum extend, usually called when map spinup animation ends (and allow some interaction to player, like pinch/zoom in)
    /// </summary>
    public void ZoomOutMaximally () {
      // Jumps instantly to the largest allowed size, centred on `dragTarget`'s local origin in
      // world space.
      this.SetCameraSizeAndPosition (this._maxCameraSize, this.dragTarget.TransformPoint (Vector3.zero), animated: false);
    }

    /// <summary>
    /// Load visual representation of the map (territories and checkpoints)
    /// </summary>
    public void LoadMapVisuals () {
      // The properties text is parsed anew on each call.
      CachedPropertiesManager properties = new CachedPropertiesManager (this.WorldmapPropertiesFile.text);
      properties.Load ();

      // Clearing first means calling this again rebuilds the map instead of adding a second set of
      // territories.
      this.ClearChildren ();
      this.LoadTerritoryPresenters (properties);
      this.LoadCheckpointPresenters (properties);
    }

    /// <summary>
    /// Destroy all territory presenters below the map.
    /// </summary>
    private void ClearChildren () {
      // Only territory presenters under `fancyMap` are found. Checkpoints are their children and
      // go with them.
      var territoryPresenters = this.fancyMap.GetComponentsInChildren<TerritoryPresenter> ();
      foreach (TerritoryPresenter presenter in territoryPresenters) {
        // `DestroyImmediate` removes them at once rather than at the end of the frame as `Destroy`
        // would.
        DestroyImmediate (presenter.gameObject);
      }
    }

    private void LoadTerritoryPresenters (CachedPropertiesManager properties) {
      // A missing count property yields 0 and empty arrays.
      int territoryCount = properties.GetProperty (TerritoryCountString, 0);
      this.territoryPresenters = new TerritoryPresenter[territoryCount];
      this.territoryNameGroups = new CanvasGroup[territoryCount];

      for (int i = 0; i < territoryCount; i++) {
        int territory = i + 1;

        var posX = properties.GetProperty<float> (string.Format (TerritoryPositionXString, territory), 0f);
        var posY = properties.GetProperty<float> (string.Format (TerritoryPositionYString, territory), 0f);
        var width = properties.GetProperty<float> (string.Format (TerritoryWidthString, territory), 0f);
        var height = properties.GetProperty<float> (string.Format (TerritoryHeightString, territory), 0f);
        // Each territory needs a polygon entry. The null default would fail in
        // `Vector2ArrayFromFloatList`.
        var polygon = properties.GetProperty<List<float>> (string.Format (TerritoryPolygonString, territory), null);

        var polygonPathsData = this.Vector2ArrayFromFloatList (polygon);

        var territoryPresenter = GameObject.Instantiate<TerritoryPresenter> (this.territoryPrefab);
        territoryPresenter.transform.SetParent (this.fancyMap.transform);
        territoryPresenter.name = "Territory" + territory;

        // `Index` is 0-based while the object name and property keys use the 1-based number.
        territoryPresenter.Index = i;
        territoryPresenter.MapViewDirector = this.mapViewDirector;
        // Local position and size are set after parenting, so they are relative to `fancyMap`.
        territoryPresenter.RectTransform.localPosition = new Vector3 (posX, posY, 0f);
        territoryPresenter.RectTransform.sizeDelta = new Vector2 (width, height);
        territoryPresenter.PolygonCollider.SetPath (0, polygonPathsData);
        this.territoryPresenters[i] = territoryPresenter;

        // The territory prefab must contain a direct child named "Name". Its `CanvasGroup` is what
        // the name fades drive.
        var nameTransform = territoryPresenter.gameObject.transform.FindChild ("Name");
        var namePosX = properties.GetProperty<float> (string.Format (TerritoryNamePositionXString, territory), 0f);
        var namePosY = properties.GetProperty<float> (string.Format (TerritoryNamePositionYString, territory), 0f);
        nameTransform.localPosition = new Vector3 (namePosX, namePosY, 0f);
        this.territoryNameGroups[i] = nameTransform.GetComponent<CanvasGroup> ();
      }
    }

    private void LoadCheckpointPresenters (CachedPropertiesManager properties) {
      // Reads the same count again and relies on `territoryPresenters` having been filled for
      // every index by `LoadTerritoryPresenters`.
      int territoryCount = properties.GetProperty (TerritoryCountString, 0);

      for (int i = 0; i < territoryCount; i++) {
        int territory = i + 1;

        int checkpointCount = properties.GetProperty (string.Format (TerritoryCheckpointCountString, territory), 0);
        this.territoryPresenters[i].CheckpointPresenters = new CheckpointPresenter[checkpointCount];

        for (int j = 0; j < checkpointCount; j++) {
          int checkpoint = j + 1;

          var checkpointPosX = properties.GetProperty<float> (string.Format (CheckpointPositionXString, territory, checkpoint), 0f);
          var checkpointPosY = properties.GetProperty<float> (string.Format (CheckpointPositionYString, territory, checkpoint), 0f);
          var checkpointPresenter = Instantiate (this.checkpointPrefab);
          checkpointPresenter.transform.SetParent (this.territoryPresenters[i].transform);
          checkpointPresenter.name = "Checkpoint" + territory + "_" + checkpoint;
          this.territoryPresenters[i].CheckpointPresenters[j] = checkpointPresenter;
          // Checkpoint positions are local to their territory, because parenting happens first.
          this.territoryPresenters[i].CheckpointPresenters[j].RectTransform.localPosition = new Vector3 (checkpointPosX, checkpointPosY, 0.0f);
        }
      }
    }

    private Vector2[] Vector2ArrayFromFloatList (List<float> data) {
      // Consecutive floats become x,y pairs. Integer division drops a trailing odd value, so
      // [1,2,3,4,5] gives (1,2) and (3,4).
      var result = new Vector2[data.Count / 2];

      for (int i = 0; i < result.Length; i++) {
        result[i] = new Vector2 (data[i * 2], data[i * 2 + 1]);
      }

      return result;
    }

    public void OnDrag (PointerEventData eventData) {
      // Drags are ignored during a pinch or while movement is disabled.
      if (this._isPinching || !this.MovementEnabled) {
        return;
      }

      // Once past the threshold, `_isDragging` stays true until `OnEndDrag`.
      if (Vector2.Distance (eventData.pressPosition, eventData.position) > this.dragThresholdInPx) {
        this._isDragging = true;
      }

      if (this._isDragging) {
        // The previous screen position is the current one minus this frame's delta.
        var screenToWorldDelta = (Vector3)eventData.position - (Vector3)eventData.delta;
        var prevWorldPos = this.zoomCamera.ScreenToWorldPoint (screenToWorldDelta);

        var screenToWorld = (Vector3)eventData.position;
        var curWorldPos = this.zoomCamera.ScreenToWorldPoint (screenToWorld);

        var worldDelta = curWorldPos - prevWorldPos;

        // Moving the target by the negative world delta makes the map content follow the finger.
        this.SetCameraPosition (this.dragTarget.position - worldDelta);
      }
    }

    public void OnEndDrag (PointerEventData eventData) {
      this._isDragging = false;
      // Starts the inertia timeline that `Update` reads.
      this._dragStoppedTime = Time.time;
    }

    public void OnBeginPinch (PinchEventData pinchEvent) {
      if (!this.MovementEnabled) {
        return;
      }
      this._isPinching = true;
      // Stops camera animation and pull-back so they do not fight the pinch for camera size.
      if (this._cameraAnimationRoutine != null) {
        StopCoroutine (this._cameraAnimationRoutine);
      }
      if (this._clampSizeRoutine != null) {
        StopCoroutine (this._clampSizeRoutine);
      }
    }

    public void OnPinch (PinchEventData pinchEvent) {
      if (!this.MovementEnabled) {
        return;
      }
      var initialWorldPosition = this.zoomCamera.ScreenToWorldPoint (pinchEvent.Center);
      var initialViewportPosition = this.zoomCamera.ScreenToViewportPoint (pinchEvent.Center);
      // The screen point where the pinch centre was last frame. Its world offset from the current
      // centre is applied below, so moving both fingers also pans.
      var previousWorldPosition = this.zoomCamera.ScreenToWorldPoint (pinchEvent.Center - pinchEvent.Delta);
      var previousDragPositionOffset = previousWorldPosition - initialWorldPosition;

      // Analytic inverse of the the standard falloff function f : ℝ → [0,1].
      // Using a falloff function f the extended range, i.e. values below
      // _overviewMinCameraSize and above _maxCameraSize, can be determined by
      // the formula:
      //
      //   v = F(t) * delta + (1 - F(t)) * size
      //
      // where size = zoomCamera.orthographicSize * deltaScale, F is the
      // inverse, v identifies the new camera size in the extended range,
      // and t = f(delta).
      var newSize = this.zoomCamera.orthographicSize;
      // A `ScaleDelta` below 1 means the fingers moved together and the size grows (zooming out).
      // Beyond `_maxCameraSize` that growth is damped.
      if (newSize > this._maxCameraSize && pinchEvent.ScaleDelta < 1.0f) {
        // How far into the extended range the camera already is, from 0 to 1.
        float fallOffTime = Mathf.Clamp01 ((newSize - this._maxCameraSize) / this.extendedZoomOutRange);
        float cFalloff = this.pinchFalloffCurve.Evaluate (fallOffTime);

        // Example: size 12, max 10, range 4, `ScaleDelta` 0.9 gives falloff time 0.5. If the curve
        // gives 0.5 there, the divisor is Lerp(0.9, 1, 0.5) = 0.95, so the size becomes 12.63
        // instead of 13.33.
        newSize /= Mathf.Lerp (pinchEvent.ScaleDelta, 1.0f, cFalloff);
      } else if (newSize < this._overviewMinCameraSize && pinchEvent.ScaleDelta > 1.0f) {
        // The same damping applies when zooming in below the overview minimum.
        float fallOffTime = Mathf.Clamp01 ((this._overviewMinCameraSize - newSize) / this.extendedZoomInRange);
        float cFalloff = this.pinchFalloffCurve.Evaluate (fallOffTime);

        newSize /= Mathf.Lerp (pinchEvent.ScaleDelta, 1.0f, cFalloff);
      } else {
        newSize /= pinchEvent.ScaleDelta;
      }

      // Hard bounds: even with damping, the size never leaves the extended range.
      this.zoomCamera.orthographicSize = Mathf.Clamp (newSize, this._overviewMinCameraSize - this.extendedZoomInRange, this._maxCameraSize + this.extendedZoomOutRange);
      // Resizes `dragTarget` before it is clamped in `SetCameraPosition`, so the clamp uses the
      // new size.
      this.SyncDragTargetSizeWithCamera ();

      // keep the centroid of the pinch centered
      var newViewportCentroidPosition = zoomCamera.ViewportToWorldPoint (initialViewportPosition);
      // Shifts the target by how far the world point under the pinch centre moved when the size
      // changed, so the same map point stays under the fingers.
      var newPosition = this.dragTarget.position + (initialWorldPosition - newViewportCentroidPosition) + previousDragPositionOffset;

      this.SetCameraPosition (newPosition);
    }

    public void OnEndPinch (PinchEventData pinchEvent) {
      // Cleared unconditionally, so a pinch that began while movement was disabled still ends
      // cleanly.
      this._isPinching = false;
      if (this._clampSizeRoutine != null) {
        StopCoroutine (this._clampSizeRoutine);
      }
      if (this.MovementEnabled) {
        // Pulls the size back into [min, max] after a rubber-band pinch, but only while movement
        // is enabled.
        this._clampSizeRoutine = StartCoroutine (CoClampSizeAnimation ());
      }
    }

    private void LoadMap () {
      // Unlike the session helpers, this requires `RootController.Instance` to be set.
      this._campaign = RootController.Instance.CampaignController;

      TerritoryData highestUnlockedTerritoryData = this._campaign.GetHighestUnlockedTerritory ();

      TerritoryPresenter highestUnlockedTerritory = null;
      for (int i = 0; i < this.territoryPresenters.Length; i++) {
        var territoryPresenter = this.territoryPresenters[i];
        // Binds each presenter to the campaign territory with the same 0-based index before
        // generating its paths.
        territoryPresenter.SetTerritoryData (this._campaign.GetTerritory (territoryPresenter.Index));
        territoryPresenter.GeneratePaths ();

        // Reference comparison. If no presenter matches the highest unlocked territory,
        // `highestUnlockedTerritory` stays null and the `Index` access below throws.
        if (territoryPresenter.TerritoryData == highestUnlockedTerritoryData) {
          highestUnlockedTerritory = territoryPresenter;
        }

        // Fills one null fade slot per territory, in index order.
        this._territoryFades.Insert (i, null);
      }

      if (this.fancyMap != null) {
        this.fancyMap.SetHighestTerritory (highestUnlockedTerritory.Index);
      }
    }

    private void FadeTerritoryToAlpha (int index, float alpha, bool animated = true) {
      // Any running fade for this territory is stopped first, so two fades never drive the same
      // alpha.
      if (this._territoryFades[index] != null) {
        StopCoroutine (this._territoryFades[index]);
        this._territoryFades[index] = null;
      }

      if (animated == true) {
        var animation = FadeTerritoryAnimation (index, alpha);
        this._territoryFades[index] = animation;
        this.StartCoroutine (animation);
      } else {
        // Setting the alpha directly leaves the slot null, so nothing can be stopped later.
        this.territoryPresenters[index].SetAlpha (alpha);
      }
    }

    private void FadeTerritoryNamesToAlpha (float alpha, bool animated = true) {
      if (this._territoryNameFade != null) {
        StopCoroutine (this._territoryNameFade);
        this._territoryNameFade = null;
      }

      if (animated == true) {
        // The assignment inside the call stores the routine so a later call can stop it.
        this.StartCoroutine (this._territoryNameFade = FadeTerritoryNamesAnimation (alpha));
      } else {
        this.SetTerritoryNamesAlpha (alpha);
      }
    }

    private void FocusCameraOnTerritory (TerritoryPresenter territoryPresenter, bool animated) {
      // Logs and ignores a null territory.
      if (territoryPresenter == null) {
        Debug.LogError ("Can't zoom in on a NULL territory.");
        return;
      }

      //get the bounds of the territory's polygon
      var polyCollider = territoryPresenter.PolygonCollider;
      var bounds = polyCollider.bounds;
      var maxDimensions = Rect.MinMaxRect (bounds.min.x, bounds.min.y, bounds.max.x, bounds.max.y);

      var rect = this.dragTarget.GetWorldRect ();

      //compute the necessary camera size to get the territory visible without black frame
      var cameraSizeScaleFactor = 1.0f / maxDimensions.ScaleToFit (rect);
      var cameraSize = this.dragTarget.rect.height * 0.5f * cameraSizeScaleFactor;

      // focus on the range's center
      var cameraPosition = new Vector3 (maxDimensions.center.x, maxDimensions.center.y, this.dragTarget.position.z);

      this.SetCameraSizeAndPosition (cameraSize, cameraPosition, animated);
    }

    private void SetCameraSizeAndPosition (float sizeTarget, Vector3 positionTarget, bool animated) {
      // Any running camera animation is stopped, so the newest request always wins.
      if (this._cameraAnimationRoutine != null) {
        StopCoroutine (this._cameraAnimationRoutine);
      }

      // Targets are clamped to the normal range only. The extended pinch range never applies to
      // programmatic moves.
      sizeTarget = Mathf.Clamp (sizeTarget, this._overviewMinCameraSize, this._maxCameraSize);

      // animate viewportchange
      // zoomCamera.orthographicSize (from zoomCamera.orthographicSize to sizeTarget over some AnimationCurve time)
      // dragTarget.position (from dragTarget.position to positionTarget over some AnimationCurve time)
      if (animated) {
        this.StartCoroutine (this._cameraAnimationRoutine = AnimateCameraInternal (sizeTarget, positionTarget));
      } else {
        this.SetCameraSizeAndPositionInternal (sizeTarget, positionTarget);
      }
    }

    private IEnumerator AnimateCameraInternal (float sizeTarget, Vector3 positionTarget) {
      // The animation starts from the current size and position, so an interrupted animation
      // continues smoothly from where it stopped.
      float initialOrthographicSize = this.zoomCamera.orthographicSize;
      float finalOrthographicSize = sizeTarget;
      Vector3 initialPosition = this.dragTarget.position;
      Vector3 finalPosition = positionTarget;

      float startTime = Time.time;
      float duration = TerritoryTransitionDuration;
      float endTime = startTime + duration;
      float currentTime = startTime;

      while (currentTime < endTime) {
        // The curve is evaluated at elapsed seconds, not at a normalized time, because the
        // duration equals the time of its last key. Its value is the interpolation factor.
        float t = this.territorySwitchCurve.Evaluate (Mathf.Clamp (currentTime - startTime, 0f, duration));
        this.SetCameraSizeAndPositionInternal (Mathf.Lerp (initialOrthographicSize, finalOrthographicSize, t),
                                               Vector3.Lerp (initialPosition, finalPosition, t));
        yield return null;

        currentTime = Time.time;
      }

      // The final exact values are applied after the loop, so a frame hitch past `endTime` still
      // lands on the target.
      this.SetCameraSizeAndPositionInternal (finalOrthographicSize, finalPosition);
      this._cameraAnimationRoutine = null;
    }

    private void SetCameraSizeAndPositionInternal (float size, Vector3 position) {
      this.zoomCamera.orthographicSize = size;
      // Size is set before sync and clamp, so the clamp uses the new view size. Persisting comes
      // after the clamp, so the stored values are the clamped ones.
      this.dragTarget.position = position;
      SyncDragTargetSizeWithCamera ();

      this.dragTarget.ClampRectTransform (this.clampTransform);
      this.PersistCameraState ();
      this.FireOnCameraChangedEvent ();
    }

    private void SetCameraPosition (Vector3 position) {
      // A position-only change used by drag, inertia and pinch. The size stays as it is.
      this.dragTarget.position = position;

      this.dragTarget.ClampRectTransform (this.clampTransform);
      this.PersistCameraState ();
      this.FireOnCameraChangedEvent ();
    }

    private void SyncDragTargetSizeWithCamera () {
      // `dragTarget` spans exactly the camera's visible world area: height 2×size and width
      // height×aspect. Size 5 at aspect 1.5 gives 10×15.
      this.dragTarget.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, this.zoomCamera.orthographicSize * 2f);
      this.dragTarget.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, this.zoomCamera.orthographicSize * 2f * this.zoomCamera.aspect);
    }

    private void PersistCameraState () {
      // Only fields are updated here. `OnDestroy` writes them to session storage.
      this._persistedCameraPosition = this.dragTarget.position;
      this._lastCameraSize = this.zoomCamera.orthographicSize;
    }

    private IEnumerator FadeTerritoryAnimation (int index, float endAlpha) {
      // The fade itself is run by the territory presenter.
      return this.territoryPresenters[index].FadeTerritoryAnimation (endAlpha);
    }

    /// <summary>
    /// Fades territory names (for all territories) to the given alpha
    /// matching the territoryFadeCurve.
    /// </summary>
    private IEnumerator FadeTerritoryNamesAnimation (float endAlpha) {
      if (this.territoryNameGroups == null || this.territoryNameGroups.Length == 0) {
        yield break;
      }

      // All names fade from the first group's alpha, so groups that differ jump to a common value
      // on the first frame.
      float startAlpha = this.territoryNameGroups[0].alpha;

      float currentTime = 0f;
      // Length is the time of the last curve key. Time advances by `deltaTime` rather than being
      // read from `Time.time`.
      float animationLength = this.territoryFadeCurve.keys[this.territoryFadeCurve.length - 1].time;

      while (currentTime < animationLength) {
        float t = this.territoryFadeCurve.Evaluate (currentTime);

        SetTerritoryNamesAlpha (Mathf.Lerp (startAlpha, endAlpha, t));
        yield return null;
        currentTime += Time.deltaTime;
      }

      SetTerritoryNamesAlpha (endAlpha);
    }

    private void SetTerritoryNamesAlpha (float alpha) {
      for (int i = 0, count = this.territoryNameGroups.Length; i < count; i++) {
        // Locked territories always keep alpha 0. This needs `_campaign` from `LoadMap` and a
        // campaign territory for every name group index.
        this.territoryNameGroups[i].alpha = this._campaign.GetTerritory (i).IsUnlocked ? alpha : 0f;
      }
    }

    /// <summary>
    /// Set in `Awake`: the normal camera size range and the default overview size.
    /// </summary>
    private float _maxCameraSize;
    private float _overviewMinCameraSize;
    private float _overviewDefaultCameraSize;
    /// <summary>
    /// Drag inertia state, written by `OnDrag`, `OnEndDrag` and `Update`.
    /// </summary>
    private float _dragStoppedTime;
    private Vector3 _dragTargetVelocity;
    private Vector3 _lastDragTargetPosition;
    private Coroutine _clampSizeRoutine;
    private IEnumerator CoClampSizeAnimation () {
      float targetSize;
      // Pulls back to the nearest violated bound, or keeps the current size when it is already in
      // range.
      if(this.zoomCamera.orthographicSize > _maxCameraSize) {
        targetSize = _maxCameraSize;
      } else if (this.zoomCamera.orthographicSize < _overviewMinCameraSize) {
        targetSize = _overviewMinCameraSize;
      } else {
        // no pull-back needed
        targetSize = this.zoomCamera.orthographicSize;
      }

      var startTime = Time.time;
      // With a duration of 0 the loop never runs, so there is no division by zero, and the final
      // set applies the target at once.
      var endTime = Time.time + this.pinchPullBackDuration;
      var startSize = this.zoomCamera.orthographicSize;

      // Even when no pull-back is needed, the loop runs for the full duration. Each frame
      // re-applies the size, re-clamps the position and raises the camera event.
      while (Time.time < endTime) {
        // Stays below 1 inside the loop, because it exits once `Time.time` reaches `endTime`.
        var normalizedT = (Time.time - startTime) / this.pinchPullBackDuration;
        var curvedT = this.pinchPullBackCurve.Evaluate(normalizedT);
        var currentSize = Mathf.Lerp (startSize, targetSize, curvedT);
        this.SetCameraSizeAndPositionInternal (currentSize, this.dragTarget.position);
        yield return null;
      }

      // Lands exactly on the target size, keeping whatever position the clamp last produced.
      this.SetCameraSizeAndPositionInternal (targetSize, this.dragTarget.position);
    }
  }
}
