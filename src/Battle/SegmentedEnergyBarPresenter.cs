/*
 * Draws the player's energy as a row of segments plus an optional number. A delayed intro fills
 * the segments one by one, a rise redraws them at once, and a drop plays a staggered disappear
 * from the previous top segment down before redrawing. Every path ends in UpdateSegments, which
 * cuts off the intro if it is still running and records the energy the next drop starts from.
 * Initialize must run first, since every path reads _player.
 */
using System.Collections;
using IXBERO.Localization;
using MELROREN.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MELROREN.Battle
{
    public class SegmentedEnergyBarPresenter : MonoBehaviour
    {
        private const float SecondsBetweenDisappearAnimation = 0.10f;
        private const float InitializeAnimationDuration = 2f;
        
        [SerializeField] 
        private Text text;

        [SerializeField]
        private EnergyBarSegment[] segments;

        private BattlePlayer _player;
        /// <summary>
        /// Set only by UpdateSegments; CoDisappearAnimation uses it as the starting height of a
        /// drop.
        /// </summary>
        private float _lastPlayerEnergy;

        public void Initialize(BattlePlayer player)
        {
            _player = player;
            
            StartCoroutine(_InitializeAnimation = InitializeAnimation((int) _player.CurrentEnergy));
        }

        public void OnEnergyIncreased()
        {
            UpdateSegments();
        }

        public void OnEnergyDecreased()
        {
            StartCoroutine(CoDisappearAnimation());
        }

        private void UpdateSegments()
        {
            TryStopInitializeAnimation();
            
            // A mismatch is only logged; the loop below still draws every segment that exists.
            if (segments.Length != (int) _player.MaxEnergy)
            {
                Debug.LogErrorFormat("The number of fill elements ({0}) doesn't match the player's maximum energy ({1}).",
                    segments.Length, (int) _player.MaxEnergy);
            }

            var intEnergy = (int) _player.CurrentEnergy;

            _lastPlayerEnergy = _player.CurrentEnergy;
          
            if (text != null)
            {
                text.SetOriginalText(Localization.Integer(intEnergy));
            }

            for (var i = 0; i < segments.Length; i++)
            {
                var fillElement = segments[i];

                // Segments below the whole part are full, the one at it shows the fraction, and
                // the rest are empty; e.g. energy 3.4 fills 0 to 2, sets 3 to 0.4 and empties 4
                // and up.
                if (i < intEnergy)
                {
                    fillElement.SetFill(true);
                }
                else if (i > intEnergy)
                {
                    fillElement.SetFill(false, 0);
                }
                else
                {
                    fillElement.SetFill(false, (_player.CurrentEnergy - intEnergy) / 1.0f);
                }
            }
        }

        private void TryStopInitializeAnimation()
        {
            if (_InitializeAnimation != null)
            {
                StopCoroutine(_InitializeAnimation);
            }
        }

        private IEnumerator CoDisappearAnimation()
        {
            // E.g. a drop from 5.0 to 2.3 gives FloorToInt(4.5) = 4 and 2, so segments 4, 3 and 2
            // vanish 0.1 s apart; both ends are clamped to valid indices.
            var lastHighestSegment = Mathf.Clamp(Mathf.FloorToInt(_lastPlayerEnergy - 0.5f), 0, segments.Length - 1);
            var currentHighestSegment = Mathf.Clamp(Mathf.FloorToInt(_player.CurrentEnergy), 0, segments.Length - 1);
            
            for (var i = lastHighestSegment; i >= currentHighestSegment; i--)
            {
                var segment = segments[i];
                
                segment.Disappear();

                yield return new WaitForSeconds(SecondsBetweenDisappearAnimation);
            }

            UpdateSegments();

            yield return null;
        }
        
        private IEnumerator _InitializeAnimation;

        private IEnumerator InitializeAnimation(int energy)
        {
            if (text != null)
            {
                text.SetOriginalText(Localization.Integer(0));
            }
            
            yield return new WaitForSeconds(InitializeAnimationDuration);
            
            // After a 2 s wait the fill time is split over the starting energy, e.g. 4 energy
            // gives 0.5 s per segment while the number counts up.
            var timePerSegment = InitializeAnimationDuration / energy;
            for (var i = 0; i < energy && i < segments.Length; i++)
            {
                var time = 0f;
                var fillElement = segments[i];

                while (time < timePerSegment)
                {
                    time += Time.deltaTime;

                    var full = time >= timePerSegment;
                    var percent = Mathf.Clamp(time / timePerSegment, 0, 1f);
                    fillElement.SetFill(full, percent);
                    
                    yield return null;
                }
                
                if (text != null)
                {
                    text.SetOriginalText(Localization.Integer(i + 1));
                }
            }

            UpdateSegments();
        }
    }
}
