namespace MELROREN.UI.WorldMap {
  using System.Collections;
  using MELROREN.Model;
  using UnityEngine;
  using UnityEngine.EventSystems;

  using MapViewDirector = MELROREN.Controller.MapViewDirector;

  /// <summary>
  /// One territory of the world map: its outline (a polygon collider that also takes the taps),
  /// its checkpoints with the paths between them, and the highlight shown while it is focused.
  /// </summary>
  public class TerritoryPresenter : UIBehaviour, IPointerClickHandler {
    [SerializeField] private CanvasGroup highlight;
    [SerializeField] private float fadeDuration = 0.3f;

    private GameObject[] _paths = new GameObject[0];

    public PolygonCollider2D PolygonCollider { get { return this.GetComponent<PolygonCollider2D> (); } }
    public RectTransform RectTransform { get { return (RectTransform)this.transform; } }
    public int Index { get; set; }
    public MapViewDirector MapViewDirector { get; set; }
    public CheckpointPresenter[] CheckpointPresenters { get; set; }
    public TerritoryData TerritoryData { get; private set; }

    public void SetTerritoryData (TerritoryData territoryData) {
      this.TerritoryData = territoryData;
      this.SetCheckpointData ();
    }

    /// <summary>
    /// Gives each checkpoint presenter its checkpoint, reached up to the territory's highest
    /// checkpoint while the territory is unlocked, and shows the paths leading to reached ones.
    /// </summary>
    public void SetCheckpointData () {
      if (this.TerritoryData == null || this.CheckpointPresenters == null) {
        return;
      }

      for (int i = 0; i < this.CheckpointPresenters.Length; i++) {
        bool reached = this.TerritoryData.IsUnlocked && i <= this.TerritoryData.HighestCurrentCheckpoint;
        this.CheckpointPresenters[i].SetCheckpointData (this.TerritoryData.GetCheckpoint (i), reached);
      }

      for (int i = 0; i < this._paths.Length; i++) {
        this._paths[i].SetActive (this.CheckpointPresenters[i + 1].IsReached);
      }
    }

    /// <summary>
    /// Builds one path piece from each checkpoint to the next: centred between them, as long as
    /// their distance and turned along it.
    /// </summary>
    public void GeneratePaths () {
      foreach (GameObject path in this._paths) {
        DestroyImmediate (path);
      }

      int count = this.CheckpointPresenters == null ? 0 : Mathf.Max (this.CheckpointPresenters.Length - 1, 0);
      this._paths = new GameObject[count];
      for (int i = 0; i < count; i++) {
        Vector3 from = this.CheckpointPresenters[i].RectTransform.localPosition;
        Vector3 to = this.CheckpointPresenters[i + 1].RectTransform.localPosition;
        Vector3 direction = to - from;

        var path = new GameObject ("Path" + (i + 1), typeof (RectTransform));
        var pathTransform = (RectTransform)path.transform;
        pathTransform.SetParent (this.transform, false);
        pathTransform.localPosition = (from + to) * 0.5f;
        pathTransform.sizeDelta = new Vector2 (direction.magnitude, pathTransform.sizeDelta.y);
        pathTransform.localRotation = Quaternion.AngleAxis ((float)System.Math.Atan2 (direction.y, direction.x) * Mathf.Rad2Deg, Vector3.forward);
        this._paths[i] = path;
      }

      this.SetCheckpointData ();
    }

    public CheckpointPresenter GetCheckpointPresenter (CheckpointData checkpoint) {
      if (checkpoint == null || this.CheckpointPresenters == null) {
        return null;
      }

      foreach (CheckpointPresenter presenter in this.CheckpointPresenters) {
        CheckpointData data = presenter.CheckpointData;
        if (data != null && data.TerritoryIndex == checkpoint.TerritoryIndex && data.CheckpointIndex == checkpoint.CheckpointIndex) {
          return presenter;
        }
      }

      return null;
    }

    public void SetAlpha (float alpha) {
      if (this.highlight != null) {
        this.highlight.alpha = alpha;
      }
    }

    public IEnumerator FadeTerritoryAnimation (float endAlpha) {
      float startAlpha = this.highlight != null ? this.highlight.alpha : endAlpha;
      float time = 0f;

      while (time < this.fadeDuration) {
        this.SetAlpha (Mathf.Lerp (startAlpha, endAlpha, time / this.fadeDuration));
        yield return null;
        time += Time.deltaTime;
      }

      this.SetAlpha (endAlpha);
    }

    /// <summary>
    /// A tap on an unlocked territory selects it; locked territories cannot be entered.
    /// </summary>
    public void OnPointerClick (PointerEventData eventData) {
      if (this.MapViewDirector != null && this.TerritoryData != null && this.TerritoryData.IsUnlocked) {
        this.MapViewDirector.SelectTerritory (this.Index);
      }
    }
  }
}
