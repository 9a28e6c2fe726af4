// Stand-in for the Unity engine: Object.Instantiate's deep copy, and placeholder objects (README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static object CreateInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
        }

        internal static Object Instantiate(Object original, Transform parent)
        {
            if (Object.IsNullLike(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (Object.IsNullLike(parent))
            {
                parent = null;
            }
            GameObject source = original as GameObject ?? (original as Component)?.m_GameObject;
            if (source == null)
            {
                Object copy = original is Material material ? new Material(material) : original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneObject(source, map);
            clone.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }

            Transform t = clone.m_Transform;
            Transform s = source.m_Transform;
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            if (parent == null)
            {
                t.position = s.position;
                t.rotation = s.rotation;
            }
            if (parent == null || parent.m_GameObject.m_InScene)
            {
                Engine.AddToScene(clone);
            }
            return original is Component ? map[original] : clone;
        }

        private static GameObject CloneObject(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, false);
            go.layer = source.layer;
            go.tag = source.tag;
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.m_Placeholder = source.m_Placeholder;
            map[source] = go;
            map[source.m_Transform] = go.m_Transform;

            Transform s = source.m_Transform;
            Transform t = go.m_Transform;
            t.m_LocalPosition = s.m_LocalPosition;
            t.m_LocalRotation = s.m_LocalRotation;
            t.m_LocalScale = s.m_LocalScale;

            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component copy = (Component)CreateInstance(c.GetType());
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in s.m_Children)
            {
                GameObject childCopy = CloneObject(child.m_GameObject, map);
                childCopy.m_Transform.m_Parent = t;
                t.m_Children.Add(childCopy.m_Transform);
            }
            return go;
        }

        // Fields declared by engine (Stubs) types are copied whole; fields declared by project types
        // are copied the way Unity's serializer does (public or [SerializeField], serializable type);
        // the rest keep what the constructor gave them. References into the copied hierarchy are remapped.
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                bool engine = Engine.IsEngineType(type);
                foreach (FieldInfo f in type.GetFields(InstanceFields))
                {
                    object value;
                    if (engine)
                    {
                        value = CopyEngineValue(f.GetValue(from), map);
                    }
                    else if (IsSerializedField(f))
                    {
                        value = CopySerialized(f.GetValue(from), map, 0);
                    }
                    else
                    {
                        continue;
                    }
                    f.SetValue(to, value);
                }
            }
            to.ResetCloneState();
        }

        private static object Remap(Object o, Dictionary<Object, Object> map)
        {
            return o != null && map.TryGetValue(o, out Object mapped) ? mapped : o;
        }

        private static object CopyEngineValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return Remap(o, map);
                case string _:
                case Delegate _:
                    return value;
                case Array array:
                    Array arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++)
                    {
                        if (arrayCopy.GetValue(i) is Object element)
                        {
                            arrayCopy.SetValue(Remap(element, map), i);
                        }
                    }
                    return arrayCopy;
            }
            Type type = value.GetType();
            if (type.IsValueType)
            {
                return value;
            }
            if (IsList(type))
            {
                IList listCopy = (IList)Activator.CreateInstance(type);
                foreach (object element in (IList)value)
                {
                    listCopy.Add(element is Object o ? Remap(o, map) : element);
                }
                return listCopy;
            }
            // UnityEvent-like members (Button.onClick ...): runtime listeners are not copied, as in Unity.
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.Name.StartsWith("UnityEvent", StringComparison.Ordinal) && Engine.IsEngineType(t))
                {
                    return CreateInstance(type);
                }
            }
            return value;
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static Type ElementType(Type type)
        {
            return type.IsArray ? type.GetElementType() : IsList(type) ? type.GetGenericArguments()[0] : null;
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                && IsSerializableType(f.FieldType, true);
        }

        private static bool IsSerializableType(Type type, bool allowCollection)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            Type element = ElementType(type);
            if (element != null)
            {
                return allowCollection && (!type.IsArray || type.GetArrayRank() == 1) && IsSerializableType(element, false);
            }
            if (Engine.IsEngineType(type))
            {
                return type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false);
            }
            string assembly = type.Assembly.GetName().Name;
            return type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !type.IsGenericType
                && type.Assembly != typeof(object).Assembly && !assembly.StartsWith("System", StringComparison.Ordinal);
        }

        private static object CopySerialized(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null value is kept as null in the copy, whereas Unity's serializer never keeps
            // null for a field whose type is a plain [Serializable] class and gives the copy a new
            // default instance of that class instead.
            if (value == null || value is string)
            {
                return value;
            }
            if (value is Object o)
            {
                return Remap(o, map);
            }
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopySerialized(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (IsList(type))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object element in (IList)value)
                {
                    copy.Add(CopySerialized(element, map, depth + 1));
                }
                return copy;
            }
            if (type.IsValueType)
            {
                return value;
            }
            if (depth > 7)
            {
                return null;
            }
            object result = CreateInstance(type);
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                {
                    if (IsSerializedField(f))
                    {
                        f.SetValue(result, CopySerialized(f.GetValue(value), map, depth + 1));
                    }
                }
            }
            return result;
        }
    }

    internal static class Placeholders
    {
        internal static GameObject Blank(string name)
        {
            return new GameObject(name, false) { m_Placeholder = true };
        }

        internal static Transform MakeChild(Transform parent, string name)
        {
            GameObject go = Blank(name);
            go.m_Transform.m_Parent = parent;
            parent.m_Children.Add(go.m_Transform);
            if (parent.m_GameObject.m_InScene)
            {
                Engine.RegisterObject(go);
            }
            return go.m_Transform;
        }

        // Null public / [SerializeField] fields of engine types get a blank child named like the field.
        internal static void FillFields(Component c)
        {
            for (Type type = c.GetType(); type != null && !Engine.IsEngineType(type); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType;
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        || !(ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && Engine.IsEngineType(ft)))
                        || !Object.IsNullLike(f.GetValue(c) as Object))
                    {
                        continue;
                    }
                    // Unity leaves an unassigned reference field null; this stub instead wires the
                    // field to the child whose name matches the field's name.
                    Transform child = c.transform.Find(f.Name);
                    object value;
                    if (ft == typeof(GameObject))
                    {
                        value = child.m_GameObject;
                    }
                    else if (ft.IsAssignableFrom(typeof(RectTransform)))
                    {
                        value = child;
                    }
                    else
                    {
                        value = child.m_GameObject.GetComponent(ft);
                    }
                    if (value != null)
                    {
                        f.SetValue(c, value);
                    }
                }
            }
        }
    }
}
