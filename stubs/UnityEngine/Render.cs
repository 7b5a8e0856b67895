// Stands in for the Unity engine (and Standard Assets' Grayscale): renderers, sprites, cameras and
// gizmos draw nothing; they keep the values set on them.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;
    }

    public class Camera : Behaviour
    {
        public float aspect = 16f / 9f;
        public float orthographicSize = 5;

        public static Camera main => Engine.FirstEnabled<Camera>();
    }

    public class Canvas : Behaviour { }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class RectTransformUtility
    {
        // Orthographic camera: its view fills the screen, centred on the camera.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return worldPoint;
            Vector3 d = worldPoint - cam.transform.position;
            float h = cam.orthographicSize, w = h * cam.aspect;
            return new Vector2((d.x / w + 1) / 2 * Screen.width, (d.y / h + 1) / 2 * Screen.height);
        }

        // Screen-space canvas: a RectTransform's position is in screen pixels.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    public class Grayscale : UnityEngine.Behaviour { }
}
