// Stand-in for the Unity engine's GameObject (not served by any registry). A GameObject made with
// `new` is in the scene; a prefab (made by an AssetBundle or by Prefab) is not, and neither are its
// children. The engine's Start and Update calls are made by the host through SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool isPrefab;

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool inScene => !destroyed && !transform.root.gameObject.isPrefab;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            all.Add(this);
        }

        /// <summary>Stand-in only: a GameObject outside the scene, as the engine makes from an asset.</summary>
        public static GameObject Prefab(string name) => new GameObject(name) { isPrefab = true };

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Awake is called here but OnEnable is not, unlike Unity, which calls both on a component
        /// added to an active object.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (inScene && activeInHierarchy)
                Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : Component
        {
            var found = GetComponent<T>();
            for (int i = 0; !found && i < transform.childCount; i++)
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            return found;
        }

        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            var current = all.FirstOrDefault(g => g.inScene && g.activeSelf && g.transform.parent == null && g.name == parts[0])?.transform;
            foreach (var part in parts.Skip(1))
                current = current?.children.FirstOrDefault(c => c.gameObject.activeSelf && c.name == part);
            return current?.gameObject;
        }

        /// <summary>Calls the named method on each enabled behaviour of this object, if it is active.</summary>
        public void SendMessage(string methodName)
        {
            if (!activeInHierarchy)
                return;
            // A method that no behaviour has is skipped silently; Unity by default logs an error
            // when a message has no receiver.
            foreach (var behaviour in components.OfType<Behaviour>().ToList())
                if (behaviour.enabled && !behaviour.destroyed)
                    Call(behaviour, methodName);
        }

        internal static void Call(Component component, string methodName)
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        /// <summary>Copies this object's components and children; references inside the copied hierarchy point to the copies.</summary>
        internal static GameObject Copy(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CopyHierarchy(original, map);
            clone.name = original.name + "(Clone)";
            clone.transform.SetParent(parent, false);
            // Only fields holding a single Object are pointed at the copies; arrays and lists keep
            // the original references, whereas Unity also remaps serialized references inside
            // them.
            foreach (var component in map.Values.OfType<Component>())
                for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(component) is Object value && map.TryGetValue(value, out var copy))
                            field.SetValue(component, copy);
            return clone;
        }

        private static GameObject CopyHierarchy(GameObject original, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(original.name) { activeSelf = original.activeSelf };
            map[original] = clone;
            map[original.transform] = clone.transform;
            clone.transform.CopyFrom(original.transform);
            foreach (var component in original.components.Where(c => c is not Transform))
            {
                // MemberwiseClone copies every field, while Unity's Instantiate copies only
                // serialized fields and leaves the rest at their initial values.
                var copy = component.Clone();
                clone.Attach(copy);
                map[component] = copy;
            }
            foreach (var child in original.transform.children)
                CopyHierarchy(child.gameObject, map).transform.SetParent(clone.transform, false);
            return clone;
        }

        internal void Wake()
        {
            if (!activeInHierarchy)
                return;
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
                Call(behaviour, "Awake");
            foreach (var child in transform.children.ToList())
                child.gameObject.Wake();
        }

        internal void DestroyHierarchy()
        {
            foreach (var child in transform.children)
                child.gameObject.DestroyHierarchy();
            foreach (var component in components)
                component.destroyed = true;
            destroyed = true;
            all.Remove(this);
        }
    }
}
