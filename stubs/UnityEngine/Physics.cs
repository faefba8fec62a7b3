// A stand-in for the Unity engine's physics: a BoxCollider is an axis-aligned box at its object's
// position; the frames in Engine.cs send trigger enters, and Raycast finds boxes.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);

        internal bool Overlaps(BoxCollider other)
        {
            Vector3 a = transform.position, b = other.transform.position, reach = (size + other.size) * 0.5f;
            return Math.Abs(a.x - b.x) < reach.x && Math.Abs(a.y - b.y) < reach.y && Math.Abs(a.z - b.z) < reach.z;
        }
    }

    public struct RaycastHit
    {
    }

    public static class Physics
    {
        // True when the ray enters a box within maxDistance; a box that it starts inside is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            foreach (BoxCollider box in Engine.Live<BoxCollider>())
            {
                Vector3 centre = box.transform.position;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float low = centre[i] - box.size[i] / 2 - origin[i], high = low + box.size[i];
                    if (direction[i] == 0)
                    {
                        if (low > 0 || high < 0)
                            far = float.NegativeInfinity;
                        continue;
                    }
                    float t1 = low / direction[i], t2 = high / direction[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near > 0 && near <= far && near <= maxDistance)
                    return true;
            }
            return false;
        }
    }
}
