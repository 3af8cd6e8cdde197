// Stand-in for the Unity engine: Camera (projection maths between world, viewport and screen points; renders nothing).
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private float _aspect = -1;

        // The game's cameras are all orthographic, and so are the stand-in's; each sees the whole screen.
        public float orthographicSize { get; set; } = 5;
        public float depth { get; set; } = -1;

        // Width over height of the screen, unless set.
        public float aspect
        {
            get { return _aspect > 0 ? _aspect : (float)Screen.width / Screen.height; }
            set { _aspect = value; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (orthographicSize == 0)
                return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (2 * orthographicSize * aspect) + 0.5f, local.y / (2 * orthographicSize) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 local = new Vector3((position.x - 0.5f) * 2 * orthographicSize * aspect, (position.y - 0.5f) * 2 * orthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }
    }
}
