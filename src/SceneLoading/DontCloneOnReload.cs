/*
 * On Awake, destroys its own GameObject if another instance of this component sits on an object
 * with the same name, so an object that persists is not duplicated when its scene loads again.
 */
using UnityEngine;

namespace MELROREN.SceneLoading
{
    public class DontCloneOnReload : MonoBehaviour
    {
        private void Awake()
        {
            DontCloneOnReload[] objects = FindObjectsOfType<DontCloneOnReload>();

            foreach (var other in objects)
            {
                if (other == this)
                    continue;

                if (other.gameObject.name == name)
                {
                    DestroyImmediate(gameObject);
                    break;
                }
            }
        }
    }
}
