// Plain stand-in for Unity's Camera: a perspective camera at its transform (nothing is drawn).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;

        /// The first live, active and enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Component c in Engine.LiveComponents())
                {
                    Camera cam = c as Camera;
                    if (cam != null && cam.enabled && cam.gameObject.activeInHierarchy && cam.CompareTag("MainCamera")) return cam;
                }
                return null;
            }
        }

        /// Screen pixel (x, y) at distance z in front of the camera, in world space.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfH = position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfW = halfH * Screen.width / Screen.height;
            float nx = position.x / Screen.width * 2f - 1f;
            float ny = position.y / Screen.height * 2f - 1f;
            Quaternion q = transform.rotation;
            return transform.position + q * new Vector3(nx * halfW, ny * halfH, position.z);
        }
    }
}
