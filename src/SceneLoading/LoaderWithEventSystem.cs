/*
 * Turns its own EventSystem on only when no EventSystem is current. It switches it on once the old
 * scenes are unloaded and off just before the held target scene is activated.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELROREN.SceneLoading
{
    public abstract class LoaderWithEventSystem : Loader
    {
        [SerializeField]
        private EventSystem eventSystem;

        protected override void Awake()
        {
            base.Awake();
            eventSystem.gameObject.SetActive(EventSystem.current == null);
        }

        protected override void OnUnloadFinished()
        {
            eventSystem.gameObject.SetActive(true);
        }

        protected override void OnActivateScene()
        {
            base.OnActivateScene();
            eventSystem.gameObject.SetActive(false);
        }
    }
}
