/*
 * Holds the inspector-assigned references for the battle scene in one place: the camera and
 * raycaster, player and opponent table slots, hand slots, the stack, energy and health presenters,
 * timing and start-timer objects, the end-of-battle presenter, scene roots, background colours,
 * the speed and pause buttons, and prefabs for attack, rampage and strike-back effects. It has no
 * behaviour of its own, and other code reads these public fields.
 */
using UnityEngine;
using UnityEngine.UI;

using MELROREN.EndOfBattle;
using MELROREN.UI;
using MELROREN.Battle.Card;
using MELROREN.Model;

namespace MELROREN.Battle
{
	/// <summary>
	/// MonoBehaviour used to link up the objects of the battle scene
	/// </summary>
	public class BattleSceneLinks : MonoBehaviour
	{
		[SerializeField] public Camera battleCamera;
		[SerializeField] public UnityEngine.EventSystems.PhysicsRaycaster physicsRaycaster;

		[SerializeField] public BattleCardSlot[] playerTableCardSlots;
		[SerializeField] public BattleCardSlot[] opponentTableCardSlots;

		[SerializeField] public HandCardSlot[] handCardSlots;

		[SerializeField] public StackPresenter stackPresenter;

		[SerializeField] public SegmentedEnergyBarPresenter playerEnergy;
		[SerializeField] public SegmentedEnergyBarPresenter opponentEnergy;

		[SerializeField] public Text timing;
		[SerializeField] public GameObject startTimer;

		[SerializeField, Space(8)] public HealthBarPresenter playerHealth;
		/// <summary>
		/// Damage positions are lists of points for each side rather than a single point, and their
		/// count and order come only from the inspector.
		/// </summary>
		[SerializeField] public Vector3[] playerDamagePositions;
		[SerializeField] public HealthVignet playerHealthVignet;
		[SerializeField] public HealthBarPresenter opponentHealth;
		[SerializeField] public Vector3[] opponentDamagePositions;

		[SerializeField, Space(8)] public EndOfBattlePresenter endOfBattlePresenter;

		[SerializeField] public GameObject uiRoot;
		[SerializeField] public GameObject battleRoot;
		[SerializeField, Header("Background")] public Image background;
		[SerializeField] public Color victoryBackgroundColor;
		[SerializeField] public Color defeatBackgroundColor;

		[SerializeField, Space(8)] public GameObject speedButton;
		[SerializeField] public GameObject pauseButton;

		[SerializeField, Header("Prefabs")] public GameObject attackEffectPrefab;
		[SerializeField] public GameObject rampageEffectPrefab;
		[SerializeField] public GameObject strikeBackEffectPrefab;
	}
}
