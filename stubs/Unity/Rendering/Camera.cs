// Stand-in for the Unity engine: Camera (projection maths between world, viewport and screen points; renders nothing).
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private float m_Aspect = -1;

        // The game's cameras are all orthographic, so the stand-in starts orthographic (Unity starts perspective).
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5;
        public float fieldOfView { get; set; } = 60;
        public float depth { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                        return camera;
                }
                return null;
            }
        }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        // Width over height of the view, unless set.
        public float aspect
        {
            get { return m_Aspect > 0 ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1); }
            set { m_Aspect = value; }
        }

        public void ResetAspect()
        {
            m_Aspect = -1;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeightAt(local.z);
            if (halfHeight == 0)
                return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (2 * halfHeight * aspect) + 0.5f, local.y / (2 * halfHeight) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2 * halfHeight * aspect, (position.y - 0.5f) * 2 * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width == 0 ? 0 : (position.x - r.x) / r.width, r.height == 0 ? 0 : (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        // Half the height of the view at a distance along the camera's forward axis.
        private float HalfHeightAt(float distance)
        {
            if (orthographic)
                return orthographicSize;
            float half = fieldOfView * 0.5f * Mathf.Deg2Rad;
            return distance * Mathf.Sin(half) / Mathf.Cos(half);
        }
    }
}
