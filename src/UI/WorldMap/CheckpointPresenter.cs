namespace MELROREN.UI.WorldMap {
  using IXBERO.AlertSystem;
  using MELROREN.Model;
  using UnityEngine;
  using UnityEngine.EventSystems;

  using RootController = MELROREN.Controller.RootController;

  /// <summary>
  /// One checkpoint on a territory of the world map, placed by the map's layout and showing
  /// whether the player has reached it. A tap on a reached checkpoint opens the checkpoint alert.
  /// </summary>
  public class CheckpointPresenter : UIBehaviour, IPointerClickHandler {
    /// <summary>
    /// The checkpoint the open alert shows; its previous and next buttons move it to the current
    /// checkpoint of the neighbouring territory.
    /// </summary>
    private CheckpointData _shownCheckpoint;

    /// <summary>
    /// The alert while it is up. It belongs to the map: when the map goes (a battle started from
    /// it loads), the alert goes with it.
    /// </summary>
    private CheckpointAlert _alert;

    public RectTransform RectTransform { get { return (RectTransform)this.transform; } }
    public CheckpointData CheckpointData { get; private set; }
    public bool IsReached { get; private set; }

    public void SetCheckpointData (CheckpointData checkpoint, bool reached) {
      this.CheckpointData = checkpoint;
      this.IsReached = reached;
    }

    /// <summary>
    /// Shows the checkpoint with its opponent and its territory's name; the alert's buttons are
    /// followed until it hides.
    /// </summary>
    public void OnPointerClick (PointerEventData eventData) {
      if (!this.IsReached) {
        return;
      }

      AlertController.Instance.Show<CheckpointAlert> (alert => {
        this._alert = alert;
        this.ShowCheckpoint (alert, this.CheckpointData);
        alert.PreviousClickedEvent += this.OnPreviousClicked;
        alert.NextClickedEvent += this.OnNextClicked;
        alert.AddOnHiddenEvent (hidden => {
          this._alert = null;
          alert.PreviousClickedEvent -= this.OnPreviousClicked;
          alert.NextClickedEvent -= this.OnNextClicked;
        });
      });
    }

    protected override void OnDestroy () {
      base.OnDestroy ();
      if (this._alert != null) {
        this._alert.Hide ();
      }
    }

    private void OnPreviousClicked () {
      this.ShowTerritory (this._shownCheckpoint.TerritoryIndex - 1);
    }

    private void OnNextClicked () {
      this.ShowTerritory (this._shownCheckpoint.TerritoryIndex + 1);
    }

    private void ShowTerritory (int territoryIndex) {
      TerritoryData territory = RootController.Instance.CampaignController.GetTerritory (territoryIndex);
      this.ShowCheckpoint (this._alert, territory.CurrentCheckpointData);
    }

    private void ShowCheckpoint (CheckpointAlert alert, CheckpointData checkpoint) {
      this._shownCheckpoint = checkpoint;
      alert.SetData (checkpoint, BattlePlayer.CreateOpponentForCheckpoint (checkpoint), CalrofenLocalizations.GetBattlegroundName (checkpoint.TerritoryNumber));
    }
  }
}
