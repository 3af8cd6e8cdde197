/*
 * Moves a UI element's anchored position around its starting point from device acceleration or
 * gyroscope rotation, easing toward a new target each frame inside CoDoParallax.
 */
using System.Collections;
using UnityEngine;

namespace MELROREN.UI
{
	[ExecuteInEditMode]
	public class ParallaxFromDeviceTilt : MonoBehaviour
	{
		private RectTransform _rectTransform;
		private Vector2 _originalPosition = Vector2.zero;
		private Vector2 _parallaxMagnitude = Vector2.zero;
		private Vector2 _positionVelocity = Vector2.zero;
		/// <summary>
		/// The coroutine reads acceleration when acc is set, otherwise gyro rotation when gyro is
		/// set, and ends at once when neither is.
		/// </summary>
		private bool acc;
		private bool gyro;
		[SerializeField]
		private float magnitude = -30.0f;

		/// <summary>
		/// Records the starting anchored position that offsets are added to, and applies magnitude
		/// to both axes.
		/// </summary>
		protected void Awake()
		{
			_rectTransform = transform as RectTransform;

			_originalPosition = _rectTransform.anchoredPosition;

			_parallaxMagnitude = Vector2.one * magnitude;
		}

		protected void OnEnable()
		{
		}

		protected void OnDisable()
		{
			// Stops the parallax coroutine along with any other coroutine on this component.
			StopAllCoroutines();
		}

		/// <summary>
		/// Each frame, the target is the original position plus magnitude times the tilt vector's x
		/// and y; with magnitude -30 and acceleration x 0.5, the element heads 15 units left. Gyro
		/// rates are divided by 45 and summed into the vector, which is clamped to length 1.
		/// SmoothDamp eases toward the target over about 0.05 s.
		/// </summary>
		protected IEnumerator CoDoParallax()
		{
			if (!acc && !gyro) { yield break; }

			Vector3 rotVector = Vector3.zero;

			while(true)
			{
				if (acc)
				{
					rotVector = Vector3.ClampMagnitude(Input.acceleration, 1f);
				}
				else if (gyro)
				{
					Vector3 rot = Input.gyro.rotationRate;

					rotVector = Vector3.ClampMagnitude(rotVector + new Vector3(rot.y, -rot.x, rot.y) / 45f, 1f);
				}

				Vector2 target = (Vector2)Vector3.Scale(_parallaxMagnitude, rotVector) + _originalPosition;
				Vector2 current = Vector2.SmoothDamp(_rectTransform.anchoredPosition, target, ref _positionVelocity, 0.05f);

				_rectTransform.anchoredPosition = current;

				// delay
				yield return null;
			}
		}
	}
}
