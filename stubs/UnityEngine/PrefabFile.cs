// Stand-in for the Unity engine: reader of the plain prefab file format (README.md), one object a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    // `Name [tag=Tag] [layer=Layer] [inactive] [pos=x,y] [+Component] [+Component(field=value;...)]`,
    // children indented two spaces more than their parent; '#' lines and blank lines are skipped.
    internal static class PrefabFile
    {
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        private static bool s_ReferencesLoaded;

        internal static GameObject LoadPrefab(string path)
        {
            List<GameObject> roots = Load(path);
            if (roots.Count != 1)
            {
                throw new FormatException("Prefab file " + path + " must have exactly one root object, found " + roots.Count + ".");
            }
            return roots[0];
        }

        // Builds the objects outside the scene (asset placeholders); the caller may put them in a scene.
        internal static List<GameObject> Load(string path)
        {
            string[] lines = File.ReadAllLines(path);
            List<GameObject> roots = new List<GameObject>();
            List<GameObject> all = new List<GameObject>();
            Stack<KeyValuePair<int, GameObject>> open = new Stack<KeyValuePair<int, GameObject>>();
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].TrimEnd();
                string trimmed = line.TrimStart();
                if (trimmed.Length == 0 || trimmed.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                string where = path + " line " + (i + 1);
                int indent = line.Length - trimmed.Length;
                List<string> tokens = Tokenize(trimmed, where);
                GameObject go = new GameObject(Unquote(tokens[0]), false);
                while (open.Count > 0 && open.Peek().Key >= indent)
                {
                    open.Pop();
                }
                if (open.Count == 0)
                {
                    roots.Add(go);
                }
                else
                {
                    Transform parent = open.Peek().Value.m_Transform;
                    go.m_Transform.m_Parent = parent;
                    parent.m_Children.Add(go.m_Transform);
                }
                open.Push(new KeyValuePair<int, GameObject>(indent, go));
                all.Add(go);
                for (int k = 1; k < tokens.Count; k++)
                {
                    ApplyToken(go, tokens[k], where);
                }
            }
            foreach (GameObject go in all)
            {
                go.m_Placeholder = true;
            }
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!Engine.IsEngineType(c.GetType()))
                    {
                        Placeholders.FillFields(c);
                    }
                }
            }
            return roots;
        }

        private static void ApplyToken(GameObject go, string token, string where)
        {
            if (token == "inactive")
            {
                go.m_ActiveSelf = false;
            }
            else if (token.StartsWith("tag=", StringComparison.Ordinal))
            {
                go.tag = Unquote(token.Substring(4));
            }
            else if (token.StartsWith("layer=", StringComparison.Ordinal))
            {
                string layer = Unquote(token.Substring(6));
                go.layer = int.TryParse(layer, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) ? number : LayerMask.NameToLayer(layer);
            }
            else if (token.StartsWith("pos=", StringComparison.Ordinal))
            {
                go.m_Transform.localPosition = (Vector3)ConvertValue(token.Substring(4), typeof(Vector3), where);
            }
            else if (token.StartsWith("+", StringComparison.Ordinal))
            {
                AddComponent(go, token.Substring(1), where);
            }
            else
            {
                throw new FormatException(where + ": unknown token '" + token + "'.");
            }
        }

        private static void AddComponent(GameObject go, string text, string where)
        {
            string typeName = text;
            string arguments = null;
            int open = text.IndexOf('(');
            if (open >= 0)
            {
                if (!text.EndsWith(")", StringComparison.Ordinal))
                {
                    throw new FormatException(where + ": missing ')' in '+" + text + "'.");
                }
                typeName = text.Substring(0, open);
                arguments = text.Substring(open + 1, text.Length - open - 2);
            }
            Type type = ResolveType(typeName);
            if (type == null)
            {
                throw new InvalidOperationException(where + ": unknown component type '" + typeName + "' (use a short engine name such as CircleCollider2D or a full project type name).");
            }
            Component c = go.FindComponent(type) is Transform t ? t : go.AddComponent(type);
            if (arguments == null)
            {
                return;
            }
            foreach (string assignment in Split(arguments, ';'))
            {
                if (assignment.Trim().Length == 0)
                {
                    continue;
                }
                int eq = assignment.IndexOf('=');
                if (eq <= 0)
                {
                    throw new FormatException(where + ": expected field=value, got '" + assignment + "'.");
                }
                SetMember(c, assignment.Substring(0, eq).Trim(), assignment.Substring(eq + 1).Trim(), where);
            }
        }

        private static void SetMember(Component c, string member, string raw, string where)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(member, flags);
                if (p != null && p.CanWrite && p.GetSetMethod(false) != null)
                {
                    p.SetValue(c, ConvertValue(raw, p.PropertyType, where));
                    return;
                }
                FieldInfo f = t.GetField(member, flags);
                if (f != null && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                {
                    f.SetValue(c, ConvertValue(raw, f.FieldType, where));
                    return;
                }
            }
            throw new InvalidOperationException(where + ": " + c.GetType().FullName + " has no settable field or property '" + member + "'.");
        }

        private static object ConvertValue(string raw, Type type, string where)
        {
            string text = Unquote(raw);
            try
            {
                if (type == typeof(string))
                {
                    return text;
                }
                if (type.IsEnum)
                {
                    return Enum.Parse(type, text, true);
                }
                if (type == typeof(bool))
                {
                    return bool.Parse(text);
                }
                if (type.IsPrimitive)
                {
                    return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                }
                if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color))
                {
                    string[] parts = text.Split(',');
                    float[] v = new float[parts.Length];
                    for (int i = 0; i < parts.Length; i++)
                    {
                        v[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
                    }
                    if (type == typeof(Vector2) && v.Length >= 2)
                    {
                        return new Vector2(v[0], v[1]);
                    }
                    if (type == typeof(Vector3) && v.Length >= 2)
                    {
                        return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0f);
                    }
                    if (type == typeof(Color) && v.Length >= 3)
                    {
                        return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f);
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
                throw new FormatException(where + ": cannot read '" + raw + "' as " + type.Name + ".", e);
            }
            throw new FormatException(where + ": values of type " + type.Name + " cannot be written in a prefab file.");
        }

        private static Type ResolveType(string name)
        {
            lock (s_Types)
            {
                if (s_Types.TryGetValue(name, out Type cached))
                {
                    return cached;
                }
                Type found = Search(name);
                if (found == null && !s_ReferencesLoaded)
                {
                    s_ReferencesLoaded = true;
                    LoadReferencedAssemblies();
                    found = Search(name);
                }
                if (found != null)
                {
                    s_Types[name] = found;
                }
                return found;
            }
        }

        private static Type Search(string name)
        {
            Assembly stubs = typeof(Engine).Assembly;
            Type exact = stubs.GetType(name, false);
            if (IsComponent(exact))
            {
                return exact;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                exact = assembly.IsDynamic ? null : assembly.GetType(name, false);
                if (IsComponent(exact))
                {
                    return exact;
                }
            }
            Type shortMatch = null;
            foreach (Type t in stubs.GetTypes())
            {
                if (t.Name == name && IsComponent(t) && (shortMatch == null || t.Namespace == "UnityEngine"))
                {
                    shortMatch = t;
                }
            }
            return shortMatch;
        }

        private static bool IsComponent(Type t)
        {
            return t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract;
        }

        private static void LoadReferencedAssemblies()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry == null)
            {
                return;
            }
            foreach (AssemblyName reference in entry.GetReferencedAssemblies())
            {
                try
                {
                    Assembly.Load(reference);
                }
                catch (Exception)
                {
                    // Not loadable here; the type search simply goes on without it.
                }
            }
        }

        private static string Unquote(string text)
        {
            text = text.Trim();
            return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;
        }

        // Splits on whitespace outside quotes and parentheses.
        private static List<string> Tokenize(string line, string where)
        {
            List<string> tokens = new List<string>();
            StringBuilder current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char ch in line)
            {
                if (ch == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && ch == '(')
                {
                    depth++;
                }
                else if (!quoted && ch == ')')
                {
                    depth--;
                }
                if (!quoted && depth == 0 && char.IsWhiteSpace(ch))
                {
                    if (current.Length > 0)
                    {
                        tokens.Add(current.ToString());
                        current.Clear();
                    }
                    continue;
                }
                current.Append(ch);
            }
            if (quoted || depth != 0)
            {
                throw new FormatException(where + ": unbalanced quotes or parentheses.");
            }
            if (current.Length > 0)
            {
                tokens.Add(current.ToString());
            }
            return tokens;
        }

        private static List<string> Split(string text, char separator)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            foreach (char ch in text)
            {
                if (ch == '"')
                {
                    quoted = !quoted;
                }
                if (ch == separator && !quoted)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(ch);
            }
            parts.Add(current.ToString());
            return parts;
        }
    }
}
