// Stand-in for the Unity engine: Canvas (drives a root canvas's rect from the stand-in Screen as Unity does; draws nothing) and CanvasGroup.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        private Camera m_WorldCamera;
        private float m_ScaleFactor = 1;
        private float m_PlaneDistance = 100;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; UpdateRootRect(); } }
        public Camera worldCamera { get { return m_WorldCamera; } set { m_WorldCamera = value; UpdateRootRect(); } }
        public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; UpdateRootRect(); } }
        public float referencePixelsPerUnit { get; set; } = 100;
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }

        // A nested canvas uses the scale of its root canvas, as in Unity.
        public float scaleFactor
        {
            get { return isRootCanvas ? m_ScaleFactor : rootCanvas.scaleFactor; }
            set
            {
                m_ScaleFactor = value;
                UpdateRootRect();
            }
        }

        public bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas
        {
            get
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
        }

        // Applies pending layout rebuilds and brings every root canvas's rect up to date with the screen.
        public static void ForceUpdateCanvases()
        {
            foreach (Canvas canvas in FindObjectsOfType<Canvas>())
                canvas.UpdateRootRect();
            UI.LayoutRebuilder.RebuildPending();
        }

        // A screen-space root canvas covers the screen: its size is the screen in canvas units, its scale the scale factor
        // (for a camera canvas, also the world size of a pixel at the plane distance).
        private void UpdateRootRect()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas)
                return;
            float s = m_ScaleFactor;
            Camera cam = m_RenderMode == RenderMode.ScreenSpaceCamera ? m_WorldCamera : null;
            float pixelWidth = cam != null ? cam.pixelWidth : Screen.width;
            float pixelHeight = cam != null ? cam.pixelHeight : Screen.height;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(pixelWidth / s, pixelHeight / s);
            if (cam != null)
            {
                float worldHeight = cam.orthographic
                    ? 2 * cam.orthographicSize
                    : 2 * m_PlaneDistance * Mathf.Sin(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                float unitsPerPixel = pixelHeight > 0 ? worldHeight / pixelHeight : 0;
                rt.localScale = Vector3.one * (unitsPerPixel * s);
                rt.rotation = cam.transform.rotation;
                rt.position = cam.transform.position + cam.transform.rotation * (Vector3.forward * m_PlaneDistance);
            }
            else
            {
                rt.localScale = Vector3.one * s;
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
            }
        }
    }

    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
