// Stand-in for Unity's UI: RectTransform (anchors, pivot, size and offsets kept as Unity relates
// them, no layout pass), RectTransformUtility, Canvas and the UnityEngine.UI components.
using System.Linq;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f), sizeDelta, anchoredPosition;
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Vector2.Scale(sizeDelta, pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Vector2.Scale(sizeDelta, pivot); }
        }
    }

    public static class RectTransformUtility
    {
        // Casts the screen point (through the camera, or straight down +z without one) onto the
        // rectangle's plane and gives it in the rectangle's local space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = default;
            var ray = cam ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -1e4f), Vector3.forward);
            var n = rect.forward;
            float d = Vector3.Dot(ray.direction, n);
            if (Mathf.Abs(d) < 1e-6f) return false;
            localPoint = rect.InverseTransformPoint(ray.GetPoint(Vector3.Dot(rect.position - ray.origin, n) / d));
            return true;
        }
    }

    public class Canvas : Behaviour
    {
        static Material defaultMaterial;
        public Camera worldCamera;
        public static Material GetDefaultCanvasMaterial() => defaultMaterial ? defaultMaterial : defaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout;
    }

    public class GraphicRaycaster : MonoBehaviour { }
}
