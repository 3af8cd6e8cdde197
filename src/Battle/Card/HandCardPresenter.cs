/*
 * Drives one card in the player's hand: it renders the card, shades it each frame by whether the
 * player can afford it, and lets the player drag it onto a table slot to play it. Pointer down
 * lifts the card, OnDrag makes it follow the pointer and highlights the nearest slot found with a
 * physics box overlap, and pointer up either places it on an unlocked slot and passes that slot to
 * the play callback or springs it back into the hand. The draw, move and snap-back motions are
 * coroutines that share one _animationRoutine field, and each one stops the previous one before it
 * starts. DefaultPosition and DefaultScale are recorded in Start, so every reset returns the card
 * to where it sat when it first became active.
 */
using System;
using System.Collections;
using System.Linq;
using IXBERO.Localization;
using MELROREN.Audio;
using MELROREN.ExtensionMethods;
using MELROREN.Model;
using MELROREN.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELROREN.Battle.Card
{
    public class HandCardPresenter : MonoBehaviour, IPointerClickHandler, IDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private Generic3DCardPresenter cardPresenter = null;

        [SerializeField]
        private TraitIconController traitIcons = null;

        [SerializeField]
        private MeshRenderer grayScaleImage = null;

        [SerializeField]
        private Text energy = null;

        [SerializeField]
        private AnimationCurve stackToHandMovementCurve = null;

        [SerializeField]
        private AnimationCurve stackToHandScalingCurve = null;

        [SerializeField, Header("Snap back to Hand Parameters")]
        private AnimationCurve snapToHandMovementCurve = null;

        [SerializeField]
        private AnimationCurve snapToHandScalingCurve = null;

        [SerializeField]
        private AnimationCurve moveCurve = null;

        public delegate void DrawAnimationFinishedEventHandler(HandCardPresenter presenter);
        /// <summary>
        /// Raised only when the stack-to-hand animation runs to its end; if a drag or another
        /// animation stops that coroutine first, no event is sent.
        /// </summary>
        public event DrawAnimationFinishedEventHandler DrawAnimationFinishedEvent;
        public void FireDrawAnimationFinishedEvent()
        {
            if (this.DrawAnimationFinishedEvent != null)
            {
                this.DrawAnimationFinishedEvent(this);
            }
        }

        /// <summary>
        /// Captured in Start from the editor placement; ResetTransform and every snap-back return
        /// the card here.
        /// </summary>
        public Vector3 DefaultPosition { get; private set; }
        public Vector3 DefaultScale { get; private set; }
        private bool IsAnimating { get { return this._animationRoutine != null; } }

        private BattlePlayer _player;
        private BattlePresenter _battlePresenter;
        private PlayerCard _card;
        private Action<BattleCardSlot> _playCardCallback;

        private Vector2[] _throwTargets;
        private BattleCardSlot[] _tableSlots;

        private GrayscaleShader _grayscaleShader;

        [Header("Drag Parameters"), Tooltip("Used to ensure this card is in front of all other cards while dragging."), SerializeField]
        private float dragZDistance = 0.05f;

        [SerializeField, Tooltip("Used to create a 'pickup' feeling.")]
        private Vector3 dragBeginScale = new Vector3(1.4f, 1.4f, 1.4f);

        [SerializeField, Tooltip("Used to create a 'drop' feeling.")]
        private Vector3 dragEndScale = new Vector3(1.35f, 1.35f, 1.35f);

        [Tooltip("Used to check whether the card hovers over a slot."), SerializeField]
        private Vector3 dragBoxExtents = new Vector3(1, 1, 1);

        [SerializeField, Header("Stack -> Hand Parameters")]
        [Tooltip("Used to ensure this card is in front of all other cards while moving.")]
        private float stackToHandZDistance = 0.05f;

        [SerializeField]
        private Vector3 stackToHandStartScale = new Vector3(0.93f, 0.93f, 0.93f);

        [SerializeField]
        private float stackToHandDurationInSeconds = 0.3f;

        [SerializeField]
        private float snapToHandDurationInSeconds = 0.1f;

        [SerializeField, Header("Move Animation")]
        private float moveDurationInSeconds = 0.4f;

        private bool _isDragging;
        private BattleCardSlot _hoveringSlot;

        private IEnumerator _animationRoutine;

        public PlayerCard Card { get { return this._card; } }
        public TraitIconController TraitIcons { get { return this.traitIcons; } }

        private void Awake()
        {
            // Wraps the material at index 1, so grayScaleImage needs at least two materials.
            this._grayscaleShader = new GrayscaleShader(this.grayScaleImage.materials[1]);
        }

        protected void Start() //since this is executed after everything else was configured/setup
        {
            this.DefaultPosition = this.gameObject.transform.position;
            this.DefaultScale = this.gameObject.transform.localScale;
            // Table slots are found by climbing three parents to an ancestor that has a child
            // named TableCards, so the hand card must sit at exactly that depth in the hierarchy.
            this._tableSlots = this.transform.parent.parent.parent.Find("TableCards").GetComponentsInChildren<BattleCardSlot>();
            this._throwTargets = new Vector2[this._tableSlots.Length];
            for (var i = 0; i < this._tableSlots.Length; ++i)
            {
                this._throwTargets[i] = new Vector2(this._tableSlots[i].transform.position.x, this._tableSlots[i].transform.position.y);
            }

            this._grayscaleShader.SetOffsets(Constants.CardHeadSpriteRect);
            this._grayscaleShader.SetDarken(true);

            // Hidden until SetData or PlayerTakesCard gives it a card; Start runs only once, so
            // the defaults recorded above are kept from then on.
            this.gameObject.SetActive(false);
        }

        protected void Update()
        {
            if (this._player == null || this._card == null)
            {
                return;
            }

            // Progress is the ratio of current energy to the card's cost, clamped to 0..1, so the
            // shading stops changing once the player has at least the cost.
            this._grayscaleShader.SetProgress(Mathf.Clamp01(this._player.CurrentEnergy / this._card.EnergyCost));
        }

        protected void OnDrawGizmosSelected()
        {
            // Editor view of the overlap box used in OnDrag; the cube takes a full size, so the
            // half extents are doubled.
            Gizmos.DrawWireCube(this.transform.position, this.dragBoxExtents * 2.0f);
        }

        public void Initialize(BattlePlayer player, BattlePresenter presenter)
        {
            this._player = player;
            this._battlePresenter = presenter;
        }

        public void SetData(PlayerCard data, UnityEngine.Texture cardTexture, Action<BattleCardSlot> playCardCallback)
        {
            this._card = data;
            this._playCardCallback = playCardCallback;

            this.gameObject.SetActive(data != null); //disable card-hand when the data is 'null'
            // The reset also runs for null data, so a hidden card returns to its resting place,
            // scale and default layer.
            this.ResetTransform();

            if (data == null)
            {
                return;
            }

            this.energy.SetOriginalText(data.EnergyCost.Integer());
            this.cardPresenter.SetCard(this._card.Properties, cardTexture);
            this.traitIcons.Initialize(this._card.Properties, this._card.Level, false);
        }

        /// <summary>
        /// Clearing the data hides this hand position and drops its callback.
        /// </summary>
        public void PlayCard()
        {
            this.SetData(null, null, null);
        }

        /// <summary>
        /// Springs back from wherever the card was dropped; InsufficientEnergy does the same.
        /// </summary>
        public void BattleSlotTaken()
        {
            this.CoSnapBackAnimation(this.gameObject.transform.position, this.gameObject.transform.localScale);
        }

        public void InsufficientEnergy()
        {
            this.CoSnapBackAnimation(this.gameObject.transform.position, this.gameObject.transform.localScale);
        }

        public void PlayerTakesCard(StackCardSlot stackCardSlot, PlayerCard playerCard, UnityEngine.Texture cardTexture, Action<BattleCardSlot> playCardCallback)
        {
            // SetData activates the object and resets its transform first; the lines below then
            // replace that with the start pose at the stack.
            this.SetData(playerCard, cardTexture, playCardCallback);

            Vector3 sourcePosition = stackCardSlot.transform.position;
            // The card is pulled forward by stackToHandZDistance so it stays in front of other
            // cards while flying; PlayerTakesCardAnimation removes the offset when the card lands.
            sourcePosition.z -= this.stackToHandZDistance;
            this.gameObject.transform.position = sourcePosition;
            this.gameObject.transform.localScale = this.stackToHandStartScale; //'SetData' enables the game object ('GetComponent' and other stuff does not work with uninitialized / disabled game objects) -> SLOW!
            this.gameObject.SetActive(true);
            var destinationPosition = this.DefaultPosition;
            destinationPosition.z -= this.stackToHandZDistance;

            this.CoPlayerTakesCardAnimation(
                this.gameObject.transform.position,
                this.gameObject.transform.localScale,
                destinationPosition,
                this.DefaultScale);
            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.CardMoved);
        }

        public void PlayerMovesCard(Vector3 fromPosition)
        {
            // Only the position is animated; the scale stays as it is.
            this.CoMoveAnimation(fromPosition, this.DefaultPosition);
        }

        public void AbortDrag()
        {
            // Only a card that is shown and being dragged reacts, and the hover glow is cleared so
            // no slot stays highlighted.
            if (this.gameObject.activeInHierarchy && this._isDragging)
            {
                this.CoSnapBackAnimation(this.gameObject.transform.position, this.gameObject.transform.localScale);
                this._isDragging = false;
                if (this._hoveringSlot != null)
                {
                    this._hoveringSlot.SetGlow(false);
                    this._hoveringSlot = null;
                }
            }
        }

        public void OnDrag(PointerEventData pointerData)
        {
            // A drag counts only after OnPointerDown has lifted the card.
            if (!this._isDragging)
            {
                return;
            }

            // Stops any running snap-back or move so it can't fight the pointer for the transform.
            this.StopAnimationRoutineIfRunning();
            //apply movement, make sure to use 'worldPosition'
            var newPosition = pointerData.pointerCurrentRaycast.worldPosition;
            // x and y follow the pointer, while z keeps the lifted depth set in OnPointerDown.
            this.gameObject.transform.position = new Vector3(newPosition.x, newPosition.y, this.gameObject.transform.position.z);

            //search for a card slot

            var intersectingObjs = new Collider[3];
            // The buffer holds three colliders, so at most three overlaps are seen; the box is
            // centred on the card, uses dragBoxExtents as half extents and checks only the slot
            // layer.
            int intersectingObjsCount = Physics.OverlapBoxNonAlloc(
                this.transform.position,
                this.dragBoxExtents,
                intersectingObjs,
                Quaternion.identity,
                LayerMask.GetMask("Player Battle Cards Slots"));

            if (intersectingObjsCount > 0) //only applies the hover effect to card slots in the same row (left to right), to their closest neighbor
            {
                BattleCardSlot newHoverSlot = null;
                float currentDistance = float.MaxValue;
                // Picks the slot closest along x. Only strictly greater distances are skipped, so
                // a tie goes to the later collider in the buffer; null entries are unfilled buffer
                // places.
                for (var i = 0; i < intersectingObjs.Length; ++i)
                {
                    if (intersectingObjs[i] == null)
                    {
                        continue;
                    }
                    var slot = intersectingObjs[i].gameObject.GetComponent<BattleCardSlot>();
                    if (slot == null)
                    {
                        Debug.LogWarningFormat("A GameObject without BattleCardSlot is part of the 'Player Battle Cards' layer: {0}", intersectingObjs[i].gameObject.name);
                        continue;
                    }
                    var distance = Mathf.Abs(intersectingObjs[i].transform.position.x - this.transform.position.x);
                    if (distance > currentDistance)
                    {
                        continue;
                    }

                    currentDistance = distance;
                    newHoverSlot = slot;
                }

                if (newHoverSlot != null)
                {
                    //only change the hovered slot if it differs from the current one (OnDrag is getting called at each frame)
                    if (newHoverSlot != this._hoveringSlot)
                    {
                        if (this._hoveringSlot != null)
                        {
                            this._hoveringSlot.SetGlow(false);
                        }

                        this._hoveringSlot = newHoverSlot;
                        // A locked slot is still remembered as hovered but gets no glow, so
                        // OnPointerUp can see it and send the card back.
                        if (!this._hoveringSlot.IsLocked)
                        {
                            this._hoveringSlot.SetGlow(true);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("Couldn't find a battle card slot in the intersection results.");
                    // Overlaps that contained no BattleCardSlot send the card back toward the
                    // hand.
                    this.CoSnapBackAnimation(this.gameObject.transform.position, this.gameObject.transform.localScale);
                }
            }
            else if (this._hoveringSlot != null)
            {
                // Leaving every slot clears the glow and the target, so a drop now springs back.
                this._hoveringSlot.SetGlow(false);
                this._hoveringSlot = null;
            }
        }

        public void OnPointerClick(PointerEventData pointerData)
        {
            this._battlePresenter.ShowInfo(this._card);
        }

        public void OnPointerDown(PointerEventData pointerData)
        {
            // A second press during a drag is ignored, so the lift offset is not applied twice.
            if (this._isDragging)
            {
                return;
            }

            this.StopAnimationRoutineIfRunning();
            var position = this.gameObject.transform.position;
            position.z -= this.dragZDistance;
            this.gameObject.transform.position = position; //bring the card in front of any other card
            this.gameObject.transform.localScale = this.dragBeginScale; //'pickup' animation
            // This layer is undone on a successful drop or by ResetTransform at the end of a
            // snap-back.
            this.gameObject.SetLayer(Constants.LayerDraggedHandCard);
            this._isDragging = true;
        }

        public void OnPointerUp(PointerEventData pointerData)
        {
            if (!this._isDragging)
            {
                return;
            }

            this.StopAnimationRoutineIfRunning();
            //important: do not change the scaling if the card can't be placed onto the table (natural transition to hand)
            var position = this.gameObject.transform.position;
            position.z += this.dragZDistance; //reset z position (i.e. align the card with all other cards in the hand)
            this.gameObject.transform.localScale = this.dragEndScale; //'drop' animation
            if (this._hoveringSlot != null) //only apply attack logic if the card was dropped onto a table card
            {
                // Only x and y snap to the slot centre; z keeps the hand depth restored above.
                position.x = this._hoveringSlot.transform.position.x;
                position.y = this._hoveringSlot.transform.position.y;
                this._hoveringSlot.SetGlow(false);
                if (this._hoveringSlot.IsLocked)
                {
                    // On a locked slot the card springs back from where it was dropped, starting
                    // at the drop scale just set; the computed position is not applied.
                    this.CoSnapBackAnimation(this.gameObject.transform.position, this.gameObject.transform.localScale);
                }
                else
                {
                    this.gameObject.transform.position = position;
                    this.gameObject.SetLayer(Constants.LayerDefault);
                    // Without a callback the card just stays on the slot.
                    if (this._playCardCallback != null)
                    {
                        this._playCardCallback(this._hoveringSlot);
                    }
                }
                // Cleared in both branches so the next drag starts with no target.
                this._hoveringSlot = null;
            }
            else //spring back into the hand (i.e. no card was dropped onto the table)
            {
                this.CoSnapBackAnimation(this.gameObject.transform.position, this.gameObject.transform.localScale);
            }

            this._isDragging = false;
        }

        private void ResetTransform()
        {
            // Also puts the card back on the default layer, which ends the dragged-layer state.
            this.gameObject.transform.position = this.DefaultPosition;
            this.gameObject.transform.localScale = this.DefaultScale;
            this.gameObject.SetLayer(Constants.LayerDefault);
        }

        /// <summary>
        /// passedTime / duration can go past 1 on the last frame; the curve is evaluated at that
        /// value and the loop then ends with no separate final placement. At 0.4 s and 60 frames
        /// per second this takes about 24 frames.
        /// </summary>
        private IEnumerator MoveAnimation(Vector3 sourcePosition, Vector3 targetPosition)
        {
            float passedTime = 0.0f;
            while (passedTime < this.moveDurationInSeconds)
            {
                passedTime += Time.deltaTime;
                var time = passedTime / this.moveDurationInSeconds;
                this.gameObject.transform.position = Vector3.Lerp(sourcePosition, targetPosition, this.moveCurve.Evaluate(time));
                yield return null;
            }
            this._animationRoutine = null;
        }

        /// <summary>
        /// Lerps position and scale from the drop pose toward the resting pose, each on its own
        /// curve, and then ResetTransform sets the exact resting values and the default layer.
        /// </summary>
        private IEnumerator SnapBackAnimation(Vector3 sourcePosition, Vector3 sourceScale)
        {
            float passedTime = 0.0f;
            while (passedTime < this.snapToHandDurationInSeconds)
            {
                passedTime += Time.deltaTime;
                var time = passedTime / this.snapToHandDurationInSeconds;
                this.gameObject.transform.position = Vector3.Lerp(sourcePosition, this.DefaultPosition, this.snapToHandMovementCurve.Evaluate(time));
                this.gameObject.transform.localScale = Vector3.Lerp(sourceScale, this.DefaultScale, this.snapToHandScalingCurve.Evaluate(time));
                yield return null;
            }
            this.ResetTransform();
            this._animationRoutine = null;
        }

        private IEnumerator PlayerTakesCardAnimation(Vector3 sourcePosition, Vector3 sourceScale, Vector3 destinationPosition, Vector3 destinationScale)
        {
            float passedTime = 0.0f;
            while (passedTime < this.stackToHandDurationInSeconds)
            {
                passedTime += Time.deltaTime;
                var time = passedTime / this.stackToHandDurationInSeconds;
                this.gameObject.transform.position = Vector3.Lerp(sourcePosition, destinationPosition, this.stackToHandMovementCurve.Evaluate(time));
                this.gameObject.transform.localScale = Vector3.Lerp(sourceScale, destinationScale, this.stackToHandScalingCurve.Evaluate(time));
                yield return null;
            }
            // Removes the stackToHandZDistance offset added in PlayerTakesCard, then raises the
            // draw-finished event.
            var endPosition = destinationPosition;
            endPosition.z += this.stackToHandZDistance;
            this.gameObject.transform.position = endPosition; //reset the z position
            this.gameObject.transform.localScale = destinationScale; //just in case they do not match perfectly
            this._animationRoutine = null;
            this.FireDrawAnimationFinishedEvent();
        }

        /// <summary>
        /// Each Co helper stops the current routine before starting its own and stores it in
        /// _animationRoutine, so only one animation moves the card at a time.
        /// </summary>
        private void CoMoveAnimation(Vector3 sourcePosition, Vector3 targetPosition)
        {
            this.StopAnimationRoutineIfRunning();
            this.StartCoroutine(this._animationRoutine = this.MoveAnimation(sourcePosition, targetPosition));
        }

        private void CoSnapBackAnimation(Vector3 sourcePosition, Vector3 sourceScale)
        {
            this.StopAnimationRoutineIfRunning();
            this.StartCoroutine(this._animationRoutine = this.SnapBackAnimation(sourcePosition, sourceScale));
        }

        private void CoPlayerTakesCardAnimation(Vector3 sourcePosition, Vector3 sourceScale, Vector3 destinationPosition, Vector3 destinationScale)
        {
            this.StopAnimationRoutineIfRunning();
            this.StartCoroutine(this._animationRoutine = this.PlayerTakesCardAnimation(sourcePosition, sourceScale, destinationPosition, destinationScale));
        }

        /// <summary>
        /// StopCoroutine needs the same IEnumerator instance that was started, which is why each
        /// routine is kept in _animationRoutine.
        /// </summary>
        private void StopAnimationRoutineIfRunning()
        {
            if (this._animationRoutine != null)
            {
                this.StopCoroutine(this._animationRoutine);
            }
        }
    }
}
