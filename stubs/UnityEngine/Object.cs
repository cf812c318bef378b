// Stand-in for Unity's UnityEngine.Object, GameObject, Component, Behaviour and MonoBehaviour:
// only what Program's scripts, its start and its tests call, not Unity's own code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static readonly List<GameObject> destroying = new List<GameObject>();

        internal virtual bool alive => true;

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b) => a is null || !a.alive ? b is null || !b.alive : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        // Carried out at the end of the frame; a Transform is refused, as Unity does.
        public static void Destroy(Object obj)
        {
            // Only a GameObject is queued here: a destroyed MonoBehaviour or other component stays
            // attached in this stub, whereas Unity removes it.
            if (obj is GameObject gameObject)
            {
                destroying.Add(gameObject);
            }
        }

        internal static void carryOutDestroys()
        {
            foreach (GameObject gameObject in destroying)
            {
                gameObject.transform.parent?.children.Remove(gameObject.transform);
                gameObject.destroy();
            }
            destroying.Clear();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.scene().SelectMany(g => g.components).OfType<T>().ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = owner(original);
            GameObject clone = copy(source, null);
            foreach (MonoBehaviour behaviour in GameObject.tree(clone).SelectMany(g => g.components).OfType<MonoBehaviour>())
            {
                behaviour.call("Awake");
            }
            return original is Component component ? (T)(Object)clone.components[source.components.IndexOf(component)] : (T)(Object)clone;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = Instantiate(original);
            Transform transform = owner(clone).transform;
            transform.localPosition = position;
            transform.angle = (float)(Math.Atan2(rotation.z, rotation.w) * 360 / Math.PI);
            return clone;
        }

        static GameObject owner(Object obj)
        {
            return obj as GameObject ?? ((Component)obj).gameObject;
        }

        // Unity copies serialized fields only: here the public ones, so private ones start fresh.
        static GameObject copy(GameObject original, Transform parent)
        {
            // The clone keeps the original's name, while Unity appends "(Clone)" to it.
            GameObject clone = new GameObject(original.name);
            clone.transform.SetParent(parent, false);
            clone.transform.localPosition = original.transform.localPosition;
            clone.transform.angle = original.transform.angle;
            clone.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components.Skip(1))
            {
                Component made = (Component)Activator.CreateInstance(component.GetType());
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    field.SetValue(made, field.GetValue(component));
                }
                clone.add(made);
            }
            foreach (Transform child in original.transform)
            {
                copy(child.gameObject, clone.transform);
            }
            return clone;
        }
    }

    public sealed class GameObject : Object
    {
        // Every live object in creation order; prefabs are among them but outside the scene.
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        internal bool prefab;
        public string name;

        public GameObject(string name)
        {
            this.name = name;
            add(new Transform());
            all.Add(this);
        }

        internal override bool alive => !destroyed;

        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)add(new T());
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        internal Component add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal void destroy()
        {
            destroyed = true;
            all.Remove(this);
            foreach (Transform child in transform)
            {
                child.gameObject.destroy();
            }
        }

        // The loaded scene in hierarchy order: each root, then its children depth first.
        internal static List<GameObject> scene()
        {
            return all.Where(g => g.transform.parent is null && !g.prefab).SelectMany(tree).ToList();
        }

        internal static IEnumerable<GameObject> tree(GameObject root)
        {
            return new[] { root }.Concat(root.transform.children.SelectMany(child => tree(child.gameObject)));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        internal override bool alive => !gameObject.destroyed;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return GameObject.tree(gameObject).Select(g => g.GetComponent<T>()).FirstOrDefault(found => found != null);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // Unity calls Awake, Start and Update by name, public or not.
        internal void call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        }
    }
}
