// Stands in for UnityEngine.UI: the uGUI components the scripts use (Image, ScrollRect), and the layout
// Unity does for a list (VerticalLayoutGroup). Nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content;
        public RectTransform viewport;
        public float verticalNormalizedPosition = 1;
    }

    // Places the active children one under the other from the top, every frame, and sizes itself to hold them.
    public class VerticalLayoutGroup : Behaviour
    {
        public float spacing = 10;

        void Update()
        {
            float y = 0;
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf && child is RectTransform rt)
                {
                    rt.localPosition = new Vector3(0, y - rt.sizeDelta.y / 2, 0);
                    y -= rt.sizeDelta.y + spacing;
                }
            }
            RectTransform own = (RectTransform)transform;
            own.sizeDelta = new Vector2(own.sizeDelta.x, -y);
        }
    }
}
