/*
 * Drives the tutorial overlay, which is made of a fading canvas, a text bubble, a pointing hand,
 * badges on tab bar buttons, a highlight mask and two drag animations. Loader events attach
 * navigation and tab bar handlers only while the "Main" scene is loaded. The canvas fades in
 * whenever a view is shown and fades out only when that same view starts hiding. Badges are
 * created per key and tracked in a dictionary. Pointer targets are turned into world points,
 * passed through the camera's viewport onto the canvas, and then into uiRoot's local space. A new
 * text waits for the current text's exit animation before it appears.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using MELROREN.Controller;
using MELROREN.Track;
using MELROREN.UI;
using MELROREN.ExtensionMethods;
using MELROREN.SceneLoading;

using IXBERO.UI;
using IXBERO.Localization;

namespace MELROREN.Tutorial
{
	public sealed class TutorialPresenter : MonoBehaviourSingleton<TutorialPresenter>
	{
		/// <summary>
		/// Depth of the canvas's world camera: 92 when the tutorial sorts before alerts and 89 when
		/// it sorts behind them; see SortBeforeAlerts.
		/// </summary>
		private const int NormalCanvasCameraDepth = 92;
		private const int BehindAlertsCanvasCameraDepth = 89;

		/// <summary>
		/// Keys passed to ShowBadge, which looks up the badge location with GetPosition, so each
		/// badge key must match a key in the positions array.
		/// </summary>
		public const string StoreButtonBadgeKey = "storeButtonBadge";
		public const string StoreButtonPointerKey = "storeButtonPointer";
		public const string CardCollectionButtonBadgeKey = "cardCollectionButtonBadge";
		public const string CardCollectionButtonPointerKey = "cardCollectionButtonPointer";
		public const string CampaignButtonBadgeKey = "campaignButtonBadge";
		public const string CampaignButtonPointerKey = "campaignButtonPointer";

		#region Inspector Exposed

		[SerializeField]	Transform uiRoot;
		[SerializeField]	Transform badgesRoot;
		[SerializeField]	Canvas canvas;
		[SerializeField]	CanvasGroup canvasGroup;

		[SerializeField]	TutorialTextPresenter text;

		[Space(8)]

		[SerializeField]	GameObject pointer;
		[SerializeField]	GameObject badge;

		[SerializeField]	GameObject dragAnimationToSlot1;
		[SerializeField]	GameObject dragAnimationToSlot2;

		[SerializeField]	MaskedOverlayPresenter mask;
		[SerializeField]	GameObject clickOverlay;

		/// <summary>
		/// Inspector-authored entries that GetPosition, GetTextPosition and GetHighlightRect search
		/// by key.
		/// </summary>
		[SerializeField]	Position[] positions;
		[SerializeField]	HighlighRect[] highlightRects;
		[SerializeField]	TextPosition[] textPositions;

		#endregion

		#region Events

		public event Action ScreenClickedEvent;
		
		void FireScreenClickedEvent()
		{
			if (ScreenClickedEvent != null)
				ScreenClickedEvent();
		}

		#endregion

		/// <summary>
		/// Read in Awake; OnSceneLoaded, OnTabBarDidShow and OnViewShown take their badge and shop
		/// flags from it.
		/// </summary>
		TutorialController _controller;
		/// <summary>
		/// Name of the last view passed to FadeInIfNeeded; only a hiding view with this name fades
		/// the canvas out.
		/// </summary>
		string _shownView;
		/// <summary>
		/// The running fade, kept so that a new fade can stop it first; it is null when no fade is
		/// running.
		/// </summary>
		IEnumerator _fadeRoutine;
		/// <summary>
		/// Handler subscribed to the text's exit event that shows a queued text; a non-null value
		/// means a show is waiting.
		/// </summary>
		Action<bool> _pendingShow;

		/// <summary>
		/// Badge key to live badge instance; a key is present only while its badge exists.
		/// </summary>
		Dictionary<string, GameObject> _shownBadges = new Dictionary<string, GameObject>();

		#region Init

		protected override void Awake()
		{
			base.Awake();

			_controller = RootController.Instance.TutorialController;
		}

		void OnEnable()
		{
			Loader.InitializingEntryPointsEvent += OnSceneLoading;
			Loader.SceneLoadedEvent += OnSceneLoaded;
			Loader.UnloadingSceneEvent += OnSceneUnloading;
		}

		void OnDisable()
		{
			Loader.InitializingEntryPointsEvent -= OnSceneLoading;
			Loader.SceneLoadedEvent -= OnSceneLoaded;
			Loader.UnloadingSceneEvent -= OnSceneUnloading;
		}

		void OnSceneLoading(string sceneName)
		{
			if (sceneName == "Main")
			{
				// OnSceneLoading, because view controllers may call FadeIn
				NavigationController.Instance.ViewShownEvent += OnViewShown;
				NavigationController.Instance.ViewHidingEvent += OnViewHiding;
			}
		}

		/// <summary>
		/// Badges are set for every loaded scene. For any scene other than Main all three flags
		/// stay false, so leftover badges are destroyed. In Main each badge needs both a fully
		/// shown tab bar and its controller flag.
		/// </summary>
		void OnSceneLoaded(string sceneName)
		{
			bool showCampaignBadge = false;
			bool showStoreBadge = false;
			bool showCardCollectionBadge = false;
			
			if (sceneName == "Main")
			{
				// OnSceneLoaded, because we need TabBarController.Instance to be initialized
				TabBarController.Instance.OnWillHideEvent += OnTabBarWillHide;
				TabBarController.Instance.OnDidShowEvent += OnTabBarDidShow;
				showCampaignBadge = TabBarController.Instance.IsFullyShown && _controller.ShouldShowCampaignViewBadge;
				showStoreBadge = TabBarController.Instance.IsFullyShown && _controller.ShouldShowStoreBadge;
				showCardCollectionBadge = TabBarController.Instance.IsFullyShown && _controller.ShouldShowCardCollectionBadge;
			}
			
			ShowBadge(CampaignButtonBadgeKey, showCampaignBadge);
			ShowBadge(StoreButtonBadgeKey, showStoreBadge);
			ShowBadge(CardCollectionButtonBadgeKey, showCardCollectionBadge);
		}

		/// <summary>
		/// Removes the handlers that OnSceneLoading and OnSceneLoaded added, then destroys all
		/// three badges.
		/// </summary>
		void OnSceneUnloading(string sceneName)
		{
			if (sceneName == "Main")
			{
				TabBarController.Instance.OnWillHideEvent -= OnTabBarWillHide;
				TabBarController.Instance.OnDidShowEvent -= OnTabBarDidShow;

				NavigationController.Instance.ViewShownEvent -= OnViewShown;
				NavigationController.Instance.ViewHidingEvent -= OnViewHiding;
				
				ShowBadge(CampaignButtonBadgeKey, false);
				ShowBadge(StoreButtonBadgeKey, false);
				ShowBadge(CardCollectionButtonBadgeKey, false);
			}
		}
		
		/// <summary>
		/// After the tab bar finishes showing, each badge follows its controller flag again.
		/// </summary>
		void OnTabBarDidShow()
		{
			ShowBadge(CampaignButtonBadgeKey, _controller.ShouldShowCampaignViewBadge);
			ShowBadge(StoreButtonBadgeKey, _controller.ShouldShowStoreBadge);
			ShowBadge(CardCollectionButtonBadgeKey, _controller.ShouldShowCardCollectionBadge);
		}
		
		/// <summary>
		/// Removes all badges before the tab bar hides.
		/// </summary>
		void OnTabBarWillHide()
		{
			ShowBadge(CampaignButtonBadgeKey, false);
			ShowBadge(StoreButtonBadgeKey, false);
			ShowBadge(CardCollectionButtonBadgeKey, false);
		}
		
		/// <summary>
		/// Every shown view fades the overlay in, and opening a tab's view clears that tab's badge.
		/// </summary>
		void OnViewShown(ViewController view)
		{
			FadeInIfNeeded(view.name);

			if (view.name == "ShopView")
			{
				ShowBadge(StoreButtonBadgeKey, false);
				
				// The one-time scroll to card packs needs discounts to be available; the flag is
				// set before scrolling so it is not repeated.
				if (!_controller.HasScrolledToCardPacksInShop && RootController.Instance.CardPackDiscountController.DiscountsAreAvailable)
				{
					Tracking.Instance.TrackEvent(EventIDs.TutorialLevelupStoreSale);
					
					_controller.HasScrolledToCardPacksInShop = true;
					
					(view as ShopViewController).ScrollToCardPacks();
				}
			}
			else if (view.name == "CampaignView")
			{
				ShowBadge(CampaignButtonBadgeKey, false);
			}
			else if (view.name == "CardCollectionView")
			{
				ShowBadge(CardCollectionButtonBadgeKey, false);
			}
		}

		void OnViewHiding(ViewController view)
		{
			FadeOutIfNeeded(view.name);
		}

		/// <summary>
		/// Always fades in, whatever the name suggests, and records the view so that only its
		/// hiding fades out. The curve starts from the current alpha, so an interrupted fade-out
		/// reverses from where it stopped; for example, alpha 0.4 rises to 1 over 0.3 seconds.
		/// </summary>
		void FadeInIfNeeded(string shownView)
		{
			_shownView = shownView;

			CancelCrossFade();

			// Prevent the fade-in to interact with anything underneath
			canvasGroup.blocksRaycasts = true;

			AnimationCurve curve = AnimationCurve.EaseInOut(0, canvasGroup.alpha, 0.3f, 1);
			StartCoroutine(_fadeRoutine = CrossFadeCanvasGroup(curve));
		}

		/// <summary>
		/// Hiding views other than the recorded one are ignored, so a view hiding beneath the
		/// current one leaves the overlay visible.
		/// </summary>
		void FadeOutIfNeeded(string hidingView)
		{
			if (!hidingView.Equals(_shownView))
				return;

			CancelCrossFade();

			// Prevent the fade-out to interact with anything underneath
			canvasGroup.blocksRaycasts = false;

			AnimationCurve curve = AnimationCurve.EaseInOut(0, canvasGroup.alpha, 0.3f, 0);
			StartCoroutine(_fadeRoutine = CrossFadeCanvasGroup(curve));
		}

		#endregion

		/// <summary>
		/// The duration is the time of the curve's last key, which is 0.3 for both fade curves.
		/// Each frame the curve is evaluated at the elapsed time. The final evaluation at the exact
		/// duration sets the end alpha even when the last frame falls past endTime.
		/// </summary>
		IEnumerator CrossFadeCanvasGroup(AnimationCurve curve)
		{
			// We use start & end time so that we could alter the speed/duration by altering those two
			// rather than rebuilding the curve :)

			float now = Time.time;
			float startTime = now;
			float duration = curve.keys[curve.length - 1].time;
			float endTime = startTime + duration;

			while (now < endTime)
			{
				canvasGroup.alpha = curve.Evaluate(now - startTime);
				yield return null;

				now = Time.time;
			}

			canvasGroup.alpha = curve.Evaluate(duration);
		
			_fadeRoutine = null;
		}	

		/// <summary>
		/// Stopping leaves alpha where it was, and the next curve starts from that value.
		/// </summary>
		void CancelCrossFade()
		{
			if (_fadeRoutine != null)
			{
				StopCoroutine(_fadeRoutine);
				_fadeRoutine = null;
			}
		}

		/// <summary>
		/// Places the text by the given local position and pivot before showing it.
		/// </summary>
		void ShowTextInternal(Localization.RawString rawString, TextPosition position, bool showOverlay, bool animateIn)
		{
			text.transform.localPosition = position.localPosition;
			text.GetComponent<RectTransform>().pivot = position.pivot;

			text.Show(rawString, showOverlay, animateIn);
		}

		/// <summary>
		/// Unsubscribes the queued handler so that a later exit event cannot show stale text.
		/// </summary>
		void CancelPendingShow()
		{
			if (_pendingShow != null)
			{
				text.OnTextExitedEvent -= _pendingShow;
				_pendingShow = null;
			}
		}

		public void OnScreenClicked()
		{
			FireScreenClickedEvent();
		}

		/// <summary>
		/// When text is showing or a show is already queued, an animated show is queued behind an
		/// animated hide, and a newer call replaces the older queued one. For example, if A and
		/// then B are requested during an exit, only B appears. The handler removes itself first,
		/// so it runs once.
		/// </summary>
		public void ShowText(Localization.RawString rawString, TextPosition position, bool showOverlay, bool animateIn = true)
		{
			if (
				(text.IsShowing || _pendingShow != null) &&
				animateIn
			)
			{
				// This branch fades out the last text, then fades in the new one 

				CancelPendingShow();
				_pendingShow = (bool immediate) =>
				{
					CancelPendingShow();
					ShowTextInternal(rawString, position, showOverlay, animateIn);
				};
				text.OnTextExitedEvent += _pendingShow;
				text.Hide(animateOut: true);
			}
			else
			{
				CancelPendingShow();
				ShowTextInternal(rawString, position, showOverlay, animateIn);
			}
		}

		/// <summary>
		/// Drops any queued text so that it does not appear after the hide.
		/// </summary>
		public void HideAllText(bool animateOut = true)
		{
			CancelPendingShow();

			text.Hide(animateOut);
		}

		/// <summary>
		/// A null position hides the pointer. worldRotation sets the hand's world-space z rotation.
		/// </summary>
		public void PointAt(Position position)
		{
			if (position == null)
			{
				HidePointer();
				return;
			}

			pointer.SetActive(true);
			pointer.transform.localPosition = position.localPosition;
			pointer.transform.rotation = Quaternion.Euler(0, 0, position.worldRotation);
		}

		public void HidePointer()
		{
			pointer.SetActive(false);
		}

		/// <summary>
		/// Nothing happens when a shown badge is shown again or an absent badge is hidden. A new
		/// badge is parented to badgesRoot as its first sibling, so it draws beneath the later
		/// siblings, and its scale is reset to one.
		/// </summary>
		public void ShowBadge(string positionKey, bool show)
		{
			bool isShown = _shownBadges.ContainsKey(positionKey);

			if (show)
			{
				if (!isShown)
				{
					GameObject instance = Instantiate(badge);
					Position position = GetPosition(positionKey);

					instance.transform.SetParent(badgesRoot, worldPositionStays: true);
					instance.transform.SetAsFirstSibling();
					instance.transform.localPosition = position.localPosition;
					instance.transform.localScale = Vector3.one;
					instance.SetActive(true);

					_shownBadges.Add(positionKey, instance);
				}
			}
			else
			{
				if (isShown)
				{
					Destroy(_shownBadges[positionKey]);
					_shownBadges.Remove(positionKey);
				}
			}
		}

		#region Getters by key

		/// <summary>
		/// Logs an error and returns null when no entry has the key.
		/// </summary>
		public Position GetPosition(string key)
		{
			Position position = positions.Find(x => x.key == key);
			if (position == null)
				Debug.LogErrorFormat("Couldn't find the position with key '{0}'.", key);
			return position;
		}
		
		public TextPosition GetTextPosition(string key)
		{
			TextPosition position = textPositions.Find(x => x.key == key);
			if (position == null)
				Debug.LogErrorFormat("Couldn't find the text position with key '{0}'.", key);
			return position;
		}

		#endregion

		#region Getters (raw)

		/// <summary>
		/// Sets z to uiRoot's z so that the inverse transform lands on the UI plane; the result has
		/// no key.
		/// </summary>
		public Position GetPosition(Vector3 worldPosition, float rotation)
		{
			worldPosition = new Vector3(worldPosition.x, worldPosition.y, uiRoot.position.z);

			return new Position()
			{
				localPosition = uiRoot.InverseTransformPoint(worldPosition),
				worldRotation = rotation,
			};
		}

		/// <summary>
		/// Measures the offset from the RectTransform's pivot.
		/// </summary>
		public void PointAt
		(
			RectTransform target,
			Camera cam,
			Vector2 relativeOffset,
			float rotation
		)
		{
			PointAt
			(
				target,
				cam,
				relativeOffset,
				rotation,
				PointerLocationFromRectTransform
			);
		}

		/// <summary>
		/// Measures the offset from the world rect's center.
		/// </summary>
		public void PointAt
		(
			Rect target,
			Camera cam,
			Vector2 relativeOffset,
			float rotation
		)
		{
			PointAt
			(
				target,
				cam,
				relativeOffset,
				rotation,
				PointerLocationFromWorldRect
			);
		}

		/// Basically both targets are rects of some sort (one has width and height, the
		/// other is an origin and width and height), and so this generic takes
		/// a delegate which determines the final location.
		public void PointAt<T>
		(
			T target,
			Camera cam,
			Vector2 relativeOffset,
			float rotation,
			Func<T, Vector2, Vector3> PointerWorldLocation
		)
		{
			// The world point is projected through cam to viewport coordinates, mapped onto the
			// canvas by ViewportToWorldPoint, and then converted into uiRoot local space by
			// GetPosition.
			Vector3 worldSpacePosition = PointerWorldLocation(target, relativeOffset);

			// Sanitize the worldSpacePosition of the tutorial hand for the rendering cam
			// this is important to bring the hand from 2D to 3D sub-pixel coords (for AA)
			Vector3 viewportPoint =
				cam.WorldToViewportPoint(worldSpacePosition);
			Vector3 sanitizedWorldSpacePosition =
				ViewportToWorldPoint(viewportPoint);

			Position pointerPosition = GetPosition(sanitizedWorldSpacePosition, rotation);

			PointAt(pointerPosition);
		}

		/// <summary>
		/// Skips the viewport step and uses the rect's world point directly.
		/// </summary>
		public void PointAt
		(
			RectTransform target,
			Vector2 relativeOffset,
			float rotation
		)
		{
			Vector3 worldSpacePosition = PointerLocationFromRectTransform(target, relativeOffset);

			PointAt(GetPosition(worldSpacePosition, rotation));
		}

		/// <summary>
		/// Adds the pivot's fraction of the size to the rect's position, then adds the offset as a
		/// fraction of the size. For example, with a size of 200x100, pivot (0.5,0.5) and offset
		/// (0,0.5), the result is position + (100,50) + (0,50).
		/// </summary>
		static Vector3 PointerLocationFromRectTransform
		(
			RectTransform target,
			Vector2 relativeOffset
		)
		{
			var scaledRect = target.GetWorldRect();

			var scaledOriginShift = new Vector2
			(
				target.pivot.x * scaledRect.size.x,
				target.pivot.y * scaledRect.size.y
			);

			var relativeOffsetScaled = new Vector2
			(
				relativeOffset.x * scaledRect.size.x,
				relativeOffset.y * scaledRect.size.y
			);

			return scaledRect.position + scaledOriginShift + relativeOffsetScaled;
		}

		// Similar to the above function, except this provides the delta from the rect's
		// center instead of the transform's pivot point.
		static Vector3 PointerLocationFromWorldRect
		(
			Rect worldRect,
			Vector2 relativeOffset
		)
		{
			// A fixed 0.5 pivot puts the origin at the center; for example, offset (0.5,0) gives
			// the middle of the right edge.
			var rectOffset = new Vector2(0.5f, 0.5f);
					
			var scaledOriginShift = new Vector2
			(
				rectOffset.x * worldRect.size.x,
				rectOffset.y * worldRect.size.y
			);

			var relativeOffsetScaled = new Vector2
			(
				relativeOffset.x * worldRect.size.x,
				relativeOffset.y * worldRect.size.y
			);

			return worldRect.position + scaledOriginShift + relativeOffsetScaled;
		}

		/// <summary>
		/// Maps viewport fractions onto canvas local coordinates centered on its origin with x*w -
		/// w/2. For w=1080, 0 gives -540, 0.5 gives 0 and 1 gives 540. TransformPoint then converts
		/// the result to world space.
		/// </summary>
		public Vector3 ViewportToWorldPoint(Vector2 viewportPoint)
		{
			RectTransform canvasTransform = canvas.transform as RectTransform;
			Vector2 canvasSpacePointInFraction = new Vector2(
				viewportPoint.x * canvasTransform.sizeDelta.x - (canvasTransform.sizeDelta.x * 0.5f),
				viewportPoint.y * canvasTransform.sizeDelta.y - (canvasTransform.sizeDelta.y * 0.5f)
			);

			return canvasTransform.TransformPoint(canvasSpacePointInFraction);
		}

		public Position ViewportPositionToPosition(Vector2 viewportPosition, float rotation)
		{
			Vector3 worldPosition = ViewportToWorldPoint(viewportPosition);
			return GetPosition(worldPosition, rotation);
		}

		#endregion

		#region Highlights

		/// <summary>
		/// Returns null without logging when no key matches; passing null to HighlightRect hides
		/// the mask.
		/// </summary>
		public HighlighRect GetHighlightRect(string key)
		{
			return highlightRects.Find(x => x.key == key);
		}

		public void HighlightRect(HighlighRect rect, bool clickOverlayEnabled = false)
		{
			if (rect == null)
			{
				HideHighlight();
				return;
			}

			mask.gameObject.SetActive(true);
			mask.MaskRect(rect.rect, clickOverlayEnabled);
		}

		public void HideHighlight()
		{
			mask.gameObject.SetActive(false);
		}

		/// <summary>
		/// Converts the center as a point and the size as a vector, so uiRoot's scale and rotation
		/// apply to the size but its translation does not.
		/// </summary>
		public Rect GetLocalRect(Rect worldRect)
		{
			Vector3 position = uiRoot.InverseTransformPoint(worldRect.center);
			Vector3 size = uiRoot.InverseTransformVector(worldRect.size);
			return new Rect(position, size);
		}

		#endregion

		#region Drag Animation

		public void SetDragAnimationToSlot1Visible(bool visible)
		{
			dragAnimationToSlot1.SetActive(visible);
		}

		public void SetDragAnimationToSlot2Visible(bool visible)
		{
			dragAnimationToSlot2.SetActive(visible);
		}

		#endregion

		public void SetClickOverlayActive(bool active)
		{
			clickOverlay.SetActive(active);
		}
			
		#region Sorting

		/// <summary>
		/// True sets depth 92 and false sets 89; in Unity, cameras with higher depth render later
		/// and so draw on top.
		/// </summary>
		public void SortBeforeAlerts(bool beforeAlerts)
		{
			canvas.worldCamera.depth = beforeAlerts ? NormalCanvasCameraDepth : BehindAlertsCanvasCameraDepth;
		}

		#endregion
		
		[Serializable]
		public class Position
		{
			[SerializeField]	public string key;
			[SerializeField]	public Vector3 localPosition;
			[SerializeField]	public float worldRotation;
		}

		[Serializable]
		public class HighlighRect
		{
			[SerializeField]	public string key;
			[SerializeField]	public Rect rect;
		}

		[Serializable]
		public class TextPosition
		{
			[SerializeField]	public string key;
			[SerializeField]	public Vector2 localPosition;
			[SerializeField]	public Vector2 pivot;
		}
	}
}
