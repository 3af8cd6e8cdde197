/*
 * Turns on the compass markers around a card that show where it attacks and heals. For an
 * opponent's card the lower half is used and the sides are swapped: attacks Left, Middle and Right
 * light SE, S and SW, and heals Left and Right light E and W. For the player's own card the upper
 * half is used without swapping: attacks Left, Middle and Right light NW, N and NE, and heals Left
 * and Right light W and E. Only Left and Right heals have markers.
 */
using System.Collections.Generic;
using System.Linq;
using MELROREN.Properties;
using UnityEngine;
using static MELROREN.Properties.CardProperties;

namespace MELROREN.Battle
{
    public class CardDirectionMarkers : MonoBehaviour
    {
        [SerializeField]
        private MeshRenderer attackMarkerN = null;

        [SerializeField]
        private MeshRenderer attackMarkerNE = null;

        [SerializeField]
        private MeshRenderer attackMarkerE = null;

        [SerializeField]
        private MeshRenderer attackMarkerSE = null;

        [SerializeField]
        private MeshRenderer attackMarkerS = null;

        [SerializeField]
        private MeshRenderer attackMarkerSW = null;

        [SerializeField]
        private MeshRenderer attackMarkerW = null;

        [SerializeField]
        private MeshRenderer attackMarkerNW = null;

        /// <summary>
        /// Every marker is assigned on each call, so a card set up again keeps nothing from its
        /// previous setup.
        /// </summary>
        public void Init(bool isOpponentCard, List<Direction> attackDirections, List<Direction> healDirections)
        {
            if (isOpponentCard)
            {
                this.attackMarkerN.enabled = false;
                this.attackMarkerNE.enabled = false;
                this.attackMarkerE.enabled = healDirections.Contains(Direction.Left);
                this.attackMarkerSE.enabled = attackDirections.Contains(Direction.Left);
                this.attackMarkerS.enabled = attackDirections.Contains(Direction.Middle);
                this.attackMarkerSW.enabled = attackDirections.Contains(Direction.Right);
                this.attackMarkerW.enabled = healDirections.Contains(Direction.Right);
                this.attackMarkerNW.enabled = false;
            }
            else
            {
                this.attackMarkerN.enabled = attackDirections.Contains(Direction.Middle);
                this.attackMarkerNE.enabled = attackDirections.Contains(Direction.Right);
                this.attackMarkerE.enabled = healDirections.Contains(Direction.Right);
                this.attackMarkerSE.enabled = false;
                this.attackMarkerS.enabled = false;
                this.attackMarkerSW.enabled = false;
                this.attackMarkerW.enabled = healDirections.Contains(Direction.Left);
                this.attackMarkerNW.enabled = attackDirections.Contains(Direction.Left); 
            }
        }
    }
}
