// Stands in for CurvedUI's raycaster (an Asset Store plug-in) on a canvas: which active UI objects of
// the canvas lie under a point. The canvas is flat here. A screen position maps 1:1 onto the canvas plane,
// with the screen's centre at the canvas origin; a ray is met with the canvas plane. Objects whose rectangle
// holds the point come topmost first (later in the hierarchy first); a CanvasGroup with blocksRaycasts off
// hides its objects.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CurvedUI
{
    public class CurvedUIRaycaster : MonoBehaviour
    {
        public List<GameObject> GetObjectsUnderScreenPos(Vector2 pos)
        {
            return ObjectsAt(new Vector2(pos.x - Screen.width / 2f, pos.y - Screen.height / 2f));
        }

        public List<GameObject> GetObjectsHitByRay(Ray ray)
        {
            Vector3 origin = transform.InverseTransformPoint(ray.origin);
            Vector3 direction = transform.InverseTransformDirection(ray.direction);
            if (Mathf.Abs(direction.z) < 1e-6f || -origin.z / direction.z < 0)
            {
                return new List<GameObject>();
            }
            Vector3 hit = origin + direction * (-origin.z / direction.z);
            return ObjectsAt(new Vector2(hit.x, hit.y));
        }

        List<GameObject> ObjectsAt(Vector2 canvasPoint)
        {
            Vector3 world = transform.TransformPoint(canvasPoint);
            List<GameObject> found = new List<GameObject>();
            Collect(transform, world, found);
            found.Reverse();
            return found;
        }

        void Collect(Transform parent, Vector3 world, List<GameObject> found)
        {
            foreach (Transform child in parent)
            {
                CanvasGroup group = child.GetComponent<CanvasGroup>();
                if (!child.gameObject.activeSelf || (group != null && !group.blocksRaycasts))
                {
                    continue;
                }
                if (child is RectTransform rt && rt.rect.Contains(rt.InverseTransformPoint(world)))
                {
                    found.Add(child.gameObject);
                }
                Collect(child, world, found);
            }
        }
    }
}
