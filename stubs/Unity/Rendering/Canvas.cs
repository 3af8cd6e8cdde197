// Stand-in for the Unity engine: Canvas (drives a root canvas's rect from the stand-in Screen; draws nothing) and CanvasGroup.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        private Camera _worldCamera;
        private float _scaleFactor = 1;

        public Camera worldCamera { get { return _worldCamera; } set { _worldCamera = value; UpdateRootRect(); } }

        // A nested canvas uses the scale of its root canvas, as in Unity.
        public float scaleFactor
        {
            get { return IsRoot() ? _scaleFactor : RootCanvas().scaleFactor; }
            set
            {
                _scaleFactor = value;
                UpdateRootRect();
            }
        }

        private bool IsRoot()
        {
            return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        }

        private Canvas RootCanvas()
        {
            Canvas root = this;
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null)
                    root = c;
            }
            return root;
        }

        // A root canvas covers the screen (the stand-in's canvases are all screen-space overlays): its
        // size is the screen in canvas units, its scale the scale factor.
        private void UpdateRootRect()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || !IsRoot())
                return;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / _scaleFactor, Screen.height / _scaleFactor);
            rt.localScale = Vector3.one * _scaleFactor;
            rt.rotation = Quaternion.identity;
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
        }
    }

    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
