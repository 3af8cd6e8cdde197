/*
 * One segment of an energy bar made of two stacked images: preFill, which fills by a fraction, and
 * fill, which is either full or empty. Disappear spawns a prefab as a child for its effect and
 * destroys that instance after one second.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyBarSegment : MonoBehaviour
{
    private const string DisappearTrigger = "Disappear";

    private const string IdleStateName = "Idle";
    private const float DisappearAnimationDuration = 1.0f;

    [SerializeField]
    private Image preFill = null;
    [SerializeField]
    private Image fill = null;

    [SerializeField]
    private GameObject disappearAnimationPrefab = null;

    public void SetFill(bool filled, float preFillProgress = 1.0f)
    {
        this.preFill.fillAmount = preFillProgress;
        this.fill.fillAmount = filled ? 1.0f : 0.0f;
    }

    public void Disappear()
    {
        var instance = GameObject.Instantiate(disappearAnimationPrefab);
        instance.transform.SetParent(this.transform, false);
        GameObject.Destroy(instance, DisappearAnimationDuration);
    }
}
