namespace MELROREN.UI.WorldMap {
  using UnityEngine;

  /// <summary>
  /// The decorated map the territories sit on; it covers every territory after the highest
  /// unlocked one with its lock overlay.
  /// </summary>
  public class FancyMapPresenter : MonoBehaviour {
    // One overlay per territory index, shown while the territory is locked.
    [SerializeField] private GameObject[] lockOverlays;

    public void SetHighestTerritory (int highestTerritoryIndex) {
      if (this.lockOverlays == null) {
        return;
      }

      for (int i = 0; i < this.lockOverlays.Length; i++) {
        if (this.lockOverlays[i] != null) {
          this.lockOverlays[i].SetActive (i > highestTerritoryIndex);
        }
      }
    }
  }
}
