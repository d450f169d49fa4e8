// Stand-in for the Unity engine's UnityEngine.Object (not served by any registry): a plain scene of
// GameObjects with no renderer. Destroyed objects compare equal to null, as in the engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object obj) => !IsNull(obj);
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        private static bool IsNull(Object obj) => obj is null || obj.destroyed;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Instantiate(original, position, rotation, null);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var clone = GameObject.Copy(original, parent);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.Wake();
            return clone;
        }

        /// <summary>
        /// Keeps only the world position when instantiateInWorldSpace is set, not the rotation or
        /// scale as Unity does.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            var clone = GameObject.Copy(original, parent);
            if (instantiateInWorldSpace)
                clone.transform.position = original.transform.position;
            clone.Wake();
            return clone;
        }

        /// <summary>
        /// Destroys at once and ignores anything but a GameObject; Unity delays destruction to the
        /// end of the frame and also destroys components.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null);
                gameObject.DestroyHierarchy();
            }
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return GameObject.all.ToList()
                .Where(g => g.inScene && (findObjectsInactive == FindObjectsInactive.Include || g.activeInHierarchy))
                .SelectMany(g => g.components.OfType<T>())
                .ToArray();
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault();
    }

    public enum FindObjectsInactive { Exclude, Include }

    public enum FindObjectsSortMode { None }

    public class ScriptableObject : Object { }
}
