// Stand-in for Unity's prefab assets: builds an inactive template from a placeholder prefab text file.
//
// Format: an indented tree, two spaces a level, of the objects the code looks up.
//   Name [inactive] [layer=Terrian] [tag=Comburent]      an object (the first line is the root; "A b" for a name with a space)
//   + Type field=value field=value ...                    a component of the object above it
// Type is a script of the game or an engine type, by its class name. "+ RectTransform" makes the
// object a UI object; "+ Transform localPosition=(1,2,0)" places it.
// Values: 12  -1.5  true  "text"  word  (x,y[,z[,w]])  [v, v, ...]  {field=value ...} for a
// serializable class or struct, @path/below/root (an object of this prefab, or its component of
// the field's type; "@" alone is the root), $Asset/path.ext (an asset of the bundles, by its path).
// Lines starting with # are comments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    internal static class PrefabLoader
    {
        class Pending { public object target; public FieldInfo field; public string path; }

        internal static GameObject Load(string file)
        {
            var stack = new List<GameObject>();
            var pending = new List<Pending>();
            GameObject root = null;
            bool outer = EngineLoop.buildingAsset;   // a prefab named in a field loads inside this one
            EngineLoop.buildingAsset = true;
            try
            {
                foreach (string raw in File.ReadAllLines(file))
                {
                    string line = raw.TrimEnd();
                    string body = line.TrimStart();
                    if (body.Length == 0 || body.StartsWith("#")) continue;
                    int depth = (line.Length - body.Length) / 2;
                    if (body.StartsWith("+"))
                    {
                        AddComponent(stack[stack.Count - 1], Tokens(body.Substring(1)), pending);
                        continue;
                    }
                    List<string> tokens = Tokens(body);
                    var go = new GameObject(Unquote(tokens[0]));
                    foreach (string flag in tokens.Skip(1))
                    {
                        if (flag == "inactive") go.selfActive = false;
                        else if (flag.StartsWith("layer=")) go.layer = LayerMask.NameToLayer(flag.Substring(6));
                        else if (flag.StartsWith("tag=")) go.tag = Unquote(flag.Substring(4));
                    }
                    stack.RemoveRange(depth, stack.Count - depth);
                    if (depth > 0) go.transform.AttachTo(stack[depth - 1].transform);
                    else root = go;
                    stack.Add(go);
                }
            }
            finally { EngineLoop.buildingAsset = outer; }
            root.name = Path.GetFileNameWithoutExtension(file);
            foreach (Pending p in pending) p.field.SetValue(p.target, Reference(root, p.path, p.field.FieldType));
            return root;
        }

        static void AddComponent(GameObject go, List<string> tokens, List<Pending> pending)
        {
            Type type = FindType(tokens[0]);
            Component c = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AttachComponent(type);
            foreach (string assignment in tokens.Skip(1)) Assign(c, assignment, pending);
        }

        static void Assign(object target, string assignment, List<Pending> pending)
        {
            int eq = assignment.IndexOf('=');
            string fieldName = assignment.Substring(0, eq), value = assignment.Substring(eq + 1);
            FieldInfo f = null;
            for (Type t = target.GetType(); t != null && f == null; t = t.BaseType)
                f = t.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f == null)
            {
                PropertyInfo p = target.GetType().GetProperty(fieldName);
                if (p == null) throw new Exception("No field " + fieldName + " on " + target.GetType().Name);
                p.SetValue(target, Parse(value, p.PropertyType, pending));
            }
            else if (value.StartsWith("@")) pending.Add(new Pending { target = target, field = f, path = value.Substring(1) });
            else f.SetValue(target, Parse(value, f.FieldType, pending));
        }

        static object Parse(string v, Type type, List<Pending> pending)
        {
            if (v.StartsWith("$")) return AssetFiles.LoadByPath(v.Substring(1), type);
            if (type == typeof(string)) return Unquote(v);
            if (type.IsEnum) return Enum.Parse(type, v);
            if (type == typeof(bool)) return bool.Parse(v);
            if (type.IsPrimitive) return Convert.ChangeType(double.Parse(v, CultureInfo.InvariantCulture), type);
            if (v.StartsWith("("))
            {
                float[] n = Split(v).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
                if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0);
                if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
                if (type == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
            }
            if (v.StartsWith("["))
            {
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                foreach (string e in Split(v)) list.Add(Parse(e, et, pending));
                if (!type.IsArray) return list;
                Array a = Array.CreateInstance(et, list.Count);
                list.CopyTo(a, 0);
                return a;
            }
            if (v.StartsWith("{"))
            {
                object o = Activator.CreateInstance(type, true);
                foreach (string a in Tokens(v.Substring(1, v.Length - 2))) Assign(o, a, pending);
                return o;
            }
            throw new Exception("Can't read " + v + " as " + type.Name);
        }

        static object Reference(GameObject root, string path, Type type)
        {
            Transform t = path.Length == 0 ? root.transform : root.transform.Find(path);
            if (t == null) throw new Exception("No object @" + path + " in prefab " + root.name);
            if (type == typeof(GameObject)) return t.gameObject;
            if (type == typeof(Transform)) return t;
            return t.gameObject.GetComponent(type);
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static Type FindType(string name)
        {
            Type t;
            if (types.TryGetValue(name, out t)) return t;
            t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
            if (t == null) throw new Exception("No component type " + name);
            return types[name] = t;
        }

        static string Unquote(string s) { return s.Length >= 2 && s[0] == '"' ? s.Substring(1, s.Length - 2).Replace("\\n", "\n") : s; }

        /// <summary>Items of "(a,b)" or "[a, b]" at the top level of the brackets.</summary>
        static List<string> Split(string v)
        {
            return Tokens(v.Substring(1, v.Length - 2), ',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        /// <summary>Splits at the separator (whitespace by default) outside quotes and brackets.</summary>
        static List<string> Tokens(string s, char sep = ' ')
        {
            var list = new List<string>();
            var cur = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char ch in s)
            {
                if (ch == '"') quoted = !quoted;
                else if (!quoted && "([{".IndexOf(ch) >= 0) depth++;
                else if (!quoted && ")]}".IndexOf(ch) >= 0) depth--;
                bool split = !quoted && depth == 0 && (sep == ' ' ? char.IsWhiteSpace(ch) : ch == sep);
                if (split) { if (cur.Length > 0) list.Add(cur.ToString()); cur.Clear(); }
                else cur.Append(ch);
            }
            if (cur.Length > 0) list.Add(cur.ToString());
            return list;
        }
    }
}
