namespace MELROREN.UI.WorldMap {
  using MELROREN.Model;
  using UnityEngine;
  using UnityEngine.EventSystems;

  /// <summary>
  /// One checkpoint on a territory of the world map, placed by the map's layout and showing
  /// whether the player has reached it.
  /// </summary>
  public class CheckpointPresenter : UIBehaviour {
    public RectTransform RectTransform { get { return (RectTransform)this.transform; } }
    public CheckpointData CheckpointData { get; private set; }
    public bool IsReached { get; private set; }

    public void SetCheckpointData (CheckpointData checkpoint, bool reached) {
      this.CheckpointData = checkpoint;
      this.IsReached = reached;
    }
  }
}
