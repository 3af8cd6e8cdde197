/*
 * Hosts one card on the table or in the hand. On Awake it spawns the card prefab as a child and
 * exposes its BattleCardPresenter, and it animates the slot's material colour. Glow and highlight
 * are two flags that share one coroutine, which pulses the colour along the curve while either
 * flag is set and resets the colour once both are cleared. SetLocked records the lock state and
 * clears both flags.
 */
using System.Collections;
using UnityEngine;

namespace MELROREN.Battle.Card
{
    /// <summary>
    /// Represents a slot for both player cards on the table and in-hand cards.
    /// </summary>
	public class BattleCardSlot : MonoBehaviour
	{
		[SerializeField]
		GameObject cardPrefab;

		[SerializeField]
		MeshRenderer slotRenderer;

		[SerializeField]
		Color beginGlow;

		[SerializeField]
		Color endGlow;

		[SerializeField]
		AnimationCurve glowCurve;

		bool _glowing;
		bool _highlighting;

		Coroutine _glowRoutine;

		public BattleCardPresenter Card { get; private set; }
		public bool IsLocked { get; private set; }
		
		void Awake()
		{
			GameObject card = Instantiate(cardPrefab);
			// Passing false keeps the prefab's local position, rotation and scale relative to the
			// slot.
			card.transform.SetParent(this.transform, false);
			Card = card.GetComponent<BattleCardPresenter>();

			if (slotRenderer != null)
			{
				// A material copy for each slot lets every slot change its colour without touching
				// the shared asset.
				var mat = new Material(slotRenderer.sharedMaterial);
				slotRenderer.material = mat;
				slotRenderer.materials[0].color = beginGlow;
			}
		}

		public void SetGlow(bool glow)
		{
			_glowing = glow;
			if (_glowing || _highlighting)
			{
				// A routine that is already running picks up the flag change, so a second one is
				// not started.
				if (_glowRoutine == null)
				{
					_glowRoutine = StartCoroutine(GlowRoutine());
				}
			}
		}

		public void SetHighlight(bool highlight)
		{
			_highlighting = highlight;
			if (_glowing || _highlighting)
			{
				if (_glowRoutine == null)
				{
					_glowRoutine = StartCoroutine(GlowRoutine());
				}
			}
		}

		public void SetLocked(bool locked)
		{
			IsLocked = locked;
			SetGlow(false);
			SetHighlight(false);
		}

		/// <summary>
		/// Deactivation stops the routine, so the next SetGlow or SetHighlight starts a new one.
		/// </summary>
		void OnDisable()
		{
			_glowRoutine = null;
			if (slotRenderer != null)
				slotRenderer.materials[0].color = beginGlow;
		}

		IEnumerator GlowRoutine()
		{
			if (slotRenderer != null)
				slotRenderer.materials[0].color = beginGlow;
			var t = 0.0f;
			yield return null;
			while((_glowing || _highlighting) && slotRenderer != null)
			{
				// t keeps growing for the whole glow, so the curve's wrap mode decides how the
				// colour repeats.
				t += Time.deltaTime;
				slotRenderer.materials[0].color = Color.Lerp(beginGlow, endGlow, glowCurve.Evaluate(t));
				yield return null;
			}
			if (slotRenderer != null)
				slotRenderer.materials[0].color = beginGlow;
			_glowRoutine = null;
		}
	}
}
