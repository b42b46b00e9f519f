// Stand-in for the Unity engine: an orthographic camera and box colliders hit by rays. Boxes are
// unrotated, and a collider's size is scaled by its own localScale only.
using System;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// An orthographic camera looking along +z at a screen of 800 x 600 pixels, (0, 0) at the
    /// bottom left. The screen's centre is straight ahead of the camera, and orthographicSize world
    /// units are half the screen's height: 60 pixels a unit with the default 5.
    /// </summary>
    public class Camera : Component
    {
        public float orthographicSize = 5f;
        public int pixelWidth => 800;
        public int pixelHeight => 600;

        /// <summary>
        /// The enabled camera tagged "MainCamera".
        /// </summary>
        public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();

        float UnitsPerPixel => 2f * orthographicSize / pixelHeight;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 offset = new Vector3(pos.x - pixelWidth / 2f, pos.y - pixelHeight / 2f, 0f) * UnitsPerPixel;
            return new Ray(transform.position + offset, Vector3.forward);
        }

        /// <summary>
        /// The pixel at which a world point shows; z is its distance in front of the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 offset = position - transform.position;
            return new Vector3(pixelWidth / 2f + offset.x / UnitsPerPixel, pixelHeight / 2f + offset.y / UnitsPerPixel, offset.z);
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// Where the ray enters the box, by the slab method.
        /// </summary>
        internal bool Raycast(Ray ray, out float distance)
        {
            Vector3 middle = transform.position + center;
            float enter = 0f, exit = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float half = size[axis] * transform.localScale[axis] / 2f;
                float low = middle[axis] - half, high = middle[axis] + half;
                float origin = ray.origin[axis], direction = ray.direction[axis];
                if (direction == 0f)
                {
                    if (origin < low || origin > high)
                        exit = -1f;
                    continue;
                }
                float a = (low - origin) / direction, b = (high - origin) / direction;
                enter = Math.Max(enter, Math.Min(a, b));
                exit = Math.Min(exit, Math.Max(a, b));
            }
            distance = enter;
            return enter <= exit;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest active box collider that the ray crosses within maxDistance.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            foreach (GameObject gameObject in Engine.objects)
            {
                BoxCollider box = gameObject.GetComponent<BoxCollider>();
                if (box != null && gameObject.activeInHierarchy && box.Raycast(ray, out float distance)
                    && distance <= maxDistance && (hitInfo.collider == null || distance < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { collider = box, distance = distance };
                }
            }
            return hitInfo.collider != null;
        }
    }
}
