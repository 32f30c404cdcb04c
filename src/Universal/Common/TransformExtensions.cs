/*
 * Extension helpers on Transform: depth-first searches by child name or component, plus small
 * setters for one position axis, rotation, scale and colliders. SeekComponent builds on SeekChild,
 * and SeekChildren builds on SeekChildrenIf; both of those searches skip the given transform
 * itself. SetX, SetY and SetZ go through SetPosition, which chooses between local and world space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Universal.Common
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Pre-order: a child's whole subtree is searched before its next sibling. If A's first
        /// child B holds an "X" and A's second child is also "X", B's "X" is returned; the result
        /// is null when nothing matches.
        /// </summary>
        public static Transform SeekChild(this Transform transform, string name)
        {
            foreach (Transform child in transform)
            {
                Transform found = child.name == name ? child : child.SeekChild(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the first child found with that name is checked; the result is default(T) when
        /// there is no such child or it lacks the component.
        /// </summary>
        public static T SeekComponent<T>(this Transform transform, string childName)
        {
            Transform child = transform.SeekChild(childName);
            return child != null ? child.GetComponent<T>() : default(T);
        }

        /// <summary>
        /// Unlike the Seek methods, this also checks the transform itself, and it includes inactive
        /// objects.
        /// </summary>
        public static T SeekComponentInAllChildren<T>(this Transform transform)
        {
            return transform.GetComponentInChildren<T>(true);
        }

        /// <summary>
        /// Results come in pre-order. The constraint is tried only on children that carry T, and a
        /// child that fails it still has its descendants searched.
        /// </summary>
        public static List<T> SeekChildrenIf<T>(this Transform transform, Predicate<Transform> constraint)
        {
            var result = new List<T>();
            foreach (Transform child in transform)
            {
                T component = child.GetComponent<T>();
                if (component != null && constraint(child))
                {
                    result.Add(component);
                }
                result.AddRange(child.SeekChildrenIf<T>(constraint));
            }
            return result;
        }

        public static List<T> SeekChildren<T>(this Transform transform)
        {
            return transform.SeekChildrenIf<T>(t => true);
        }

        /// <summary>
        /// Returns each child's own components and those below it, with inactive ones included on
        /// request, but never the transform's own components.
        /// </summary>
        public static T[] GetComponentsInOnlyChildren<T>(this Transform transform, bool includeInactive)
        {
            var result = new List<T>();
            foreach (Transform child in transform)
            {
                result.AddRange(child.GetComponentsInChildren<T>(includeInactive));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Adds the component only when it is missing, so repeated calls never stack duplicates.
        /// </summary>
        public static T Require<T>(this Transform transform) where T : Component
        {
            T component = transform.GetComponent<T>();
            return component != null ? component : transform.gameObject.AddComponent<T>();
        }

        /// <summary>
        /// Vector3 is a copied struct, so the axis is changed on a copy and written back in the
        /// same space: position (1, 2, 3) with SetX(5) becomes (5, 2, 3).
        /// </summary>
        public static void SetX(this Transform transform, float x, bool isLocal = false)
        {
            Vector3 p = isLocal ? transform.localPosition : transform.position;
            p.x = x;
            SetPosition(transform, p, isLocal);
        }

        public static void SetY(this Transform transform, float y, bool isLocal = false)
        {
            Vector3 p = isLocal ? transform.localPosition : transform.position;
            p.y = y;
            SetPosition(transform, p, isLocal);
        }

        public static void SetZ(this Transform transform, float z, bool isLocal = false)
        {
            Vector3 p = isLocal ? transform.localPosition : transform.position;
            p.z = z;
            SetPosition(transform, p, isLocal);
        }

        static void SetPosition(Transform transform, Vector3 position, bool isLocal)
        {
            if (isLocal)
            {
                transform.localPosition = position;
            }
            else
            {
                transform.position = position;
            }
        }

        /// <summary>
        /// Always works in world space, unlike the setters above.
        /// </summary>
        public static void AddDy(this Transform transform, float dy)
        {
            transform.position += Vector3.up * dy;
        }

        /// <summary>
        /// Keeps x and z as localEulerAngles reports them, which may be equivalent angles rather
        /// than the ones last assigned.
        /// </summary>
        public static void SetYEulerRotationAngle(this Transform transform, float y)
        {
            Vector3 angles = transform.localEulerAngles;
            angles.y = y;
            transform.localEulerAngles = angles;
        }

        /// <summary>
        /// Calling this twice restores the original scale.
        /// </summary>
        public static void FlipX(this Transform transform)
        {
            Vector3 scale = transform.localScale;
            scale.x = -scale.x;
            transform.localScale = scale;
        }

        /// <summary>
        /// Changes local values only; scale is left to ResetScale.
        /// </summary>
        public static void Reset(this Transform transform, bool position = true, bool rotation = true)
        {
            if (position)
            {
                transform.localPosition = Vector3.zero;
            }
            if (rotation)
            {
                transform.localRotation = Quaternion.identity;
            }
        }

        public static void ResetScale(this Transform transform, float scale = 1f)
        {
            transform.localScale = Vector3.one * scale;
        }

        /// <summary>
        /// Only the first Collider that GetComponent returns is switched; without a collider
        /// nothing happens.
        /// </summary>
        public static void EnableCollider(this Transform transform, bool value)
        {
            Collider collider = transform.GetComponent<Collider>();
            if (collider != null)
            {
                collider.enabled = value;
            }
        }

        /// <summary>
        /// Pre-order over all descendants; the action is not run on the transform itself.
        /// </summary>
        public static void ApplyOnChildren(this Transform transform, Action<Transform> action)
        {
            foreach (Transform child in transform)
            {
                action(child);
                child.ApplyOnChildren(action);
            }
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so the children stay listed until then and
        /// nothing is removed while the loop runs.
        /// </summary>
        public static void DestroyChildren(this Transform transform)
        {
            foreach (Transform child in transform)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
    }
}
