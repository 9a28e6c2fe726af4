// Stand-in for the Unity engine: GameObject (components, active state, tags, layers, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds a game object's components, active flag and tag, sends activation changes and
    /// scene-wide lookups through Engine, and on placeholder objects creates missing engine
    /// components on request.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_InScene;
        // Placeholder: Transform.Find / GetComponent<engine type> make what is missing (README.md).
        internal bool m_Placeholder;
        internal Engine.SceneRecord m_Scene;
        private string m_Tag = "Untagged";

        /// <summary>
        /// A plain field that accepts any int, whereas Unity's layer property logs an error for
        /// values outside 0 to 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            // Every object gets a RectTransform here, while Unity gives ordinary objects a plain
            // Transform.
            m_Transform = new RectTransform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (inScene)
            {
                Engine.RegisterObject(this);
            }
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }

        public string tag
        {
            get { return m_Tag; }
            // Any non-empty string is accepted, while Unity logs an error when the tag is not
            // defined in its tag list.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed)
                {
                    return false;
                }
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            Engine.ChangeHierarchy(this, () => m_ActiveSelf = value);
        }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform))
            {
                return m_Transform;
            }
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: cannot add a component of type " + componentType.FullName);
                return null;
            }
            Component c = (Component)Cloner.CreateInstance(componentType);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (m_Placeholder && !Engine.IsEngineType(componentType))
            {
                Placeholders.FillFields(c);
            }
            if (m_InScene)
            {
                Engine.RegisterComponent(c, true);
            }
            return c;
        }

        internal Component FindComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            Component c = FindComponent(type);
            if (c == null && m_Placeholder && Engine.IsCreatableEngineType(type))
            {
                c = AddComponent(type);
            }
            return c;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = (T)(object)FindComponent(typeof(T));
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T t)
                {
                    result.Add(t);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = FindInChildren(m_Transform, typeof(T), includeInactive);
            if (c == null && m_Placeholder && Engine.IsCreatableEngineType(typeof(T)))
            {
                c = AddComponent(typeof(T));
            }
            return (T)(object)c;
        }

        private static Component FindInChildren(Transform t, Type type, bool includeInactive)
        {
            if (!includeInactive && !t.m_GameObject.activeInHierarchy)
            {
                return null;
            }
            Component c = t.m_GameObject.FindComponent(type);
            if (c != null)
            {
                return c;
            }
            foreach (Transform child in t.m_Children)
            {
                c = FindInChildren(child, type, includeInactive);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectInChildren(m_Transform, includeInactive, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !t.m_GameObject.activeInHierarchy)
            {
                return;
            }
            result.AddRange(t.m_GameObject.GetComponents<T>());
            foreach (Transform child in t.m_Children)
            {
                CollectInChildren(child, includeInactive, result);
            }
        }

        // Active scene objects only; in a placeholder scene a missing name is made on first lookup.
        public static GameObject Find(string name)
        {
            // Only exact name matches count; Unity's Find also accepts a slash-separated hierarchy
            // path.
            foreach (GameObject go in Engine.SceneObjectsSnapshot())
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return Engine.MakeSceneObject(name, null);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.SceneObjectsSnapshot())
            {
                if (go.m_Tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return Engine.MakeSceneObject(tag, tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in Engine.SceneObjectsSnapshot())
            {
                if (go.m_Tag == tag && go.activeInHierarchy)
                {
                    result.Add(go);
                }
            }
            return result.ToArray();
        }
    }
}
