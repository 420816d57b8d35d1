// Stand-in for Unity's object model: Object (Unity's null semantics), GameObject, Component, Behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objName = "";

        public virtual string name { get { return objName; } set { objName = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && destroyed); }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// The type's short name goes in the parentheses, whereas Unity's ToString gives the full
        /// name with its namespace, such as UnityEngine.Transform.
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, position, rotation);
        }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, null, null); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, null, null); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj) EngineLoop.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (obj) EngineLoop.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
            if (go) go.transform.root.gameObject.keepOnLoad = true;
        }
        public static Object[] FindObjectsOfType(Type type)
        {
            var list = new List<Object>();
            foreach (GameObject go in EngineLoop.objects.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) list.Add(go);
                else list.AddRange(go.components.Where(c => type.IsInstanceOfType(c)));
            }
            return list.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal Transform trans;
        [NonSerialized] internal bool selfActive = true;
        /// <summary>A template loaded from a prefab: outside the scene, never messaged.</summary>
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal bool keepOnLoad;
        /// <summary>Being destroyed: as in Unity, inactive in the hierarchy while its scripts get OnDisable.</summary>
        [NonSerialized] internal bool leaving;
        public int layer;
        /// <summary>
        /// This stub accepts any string as a tag; Unity throws when a tag that is not defined in
        /// the project is assigned.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] types) : this(name, false)
        {
            foreach (Type t in types) AddComponent(t);
        }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset || EngineLoop.buildingAsset;
            trans = new Transform();
            trans.go = this;
            components.Add(trans);
            if (!isAsset) EngineLoop.objects.Add(this);
        }

        public Transform transform { get { return trans; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return selfActive; } }
        public bool activeInHierarchy
        {
            get { return !isAsset && !leaving && selfActive && (trans.parent == null || trans.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            EngineLoop.RefreshActivation(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = AttachComponent(type);
            EngineLoop.RefreshActivation(this, c);
            return c;
        }
        internal Component AttachComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (trans is RectTransform) return trans;
                var rt = new RectTransform();
                trans.MoveTo(rt);
                components[components.IndexOf(trans)] = rt;
                trans = rt;
                return rt;
            }
            // As Unity's RequireComponent on them: UI graphics and canvases make the object a UI object.
            if (!(trans is RectTransform) && (typeof(UI.Graphic).IsAssignableFrom(type) || type == typeof(Canvas)))
                AttachComponent(typeof(RectTransform));
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour && !isAsset) EngineLoop.behaviours.Add((MonoBehaviour)c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy && !(go.isAsset && go.selfActive)) return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.trans.children.ToArray()) Collect(child.gameObject, includeInactive, list);
        }
        /// <summary>
        /// Every ancestor is searched here whether its object is active or not, while Unity's
        /// GetComponentInParent without arguments returns only components on active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = trans; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.objects.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    string path = name.TrimStart('/');
                    int cut = path.IndexOf('/');
                    if (go.trans.parent == null && go.name == path.Substring(0, cut))
                    {
                        Transform t = go.trans.Find(path.Substring(cut + 1));
                        if (t && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                }
                else if (go.name == name) return go;
            }
            return null;
        }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, unlike Unity, which throws.
            return EngineLoop.objects.FirstOrDefault(go => go && go.activeInHierarchy && go.tag == tag);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.trans; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        [NonSerialized] bool enabledFlag = true;
        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (go != null) EngineLoop.RefreshActivation(go, this);
            }
        }
        public bool isActiveAndEnabled { get { return enabledFlag && go.activeInHierarchy; } }
    }

    /// <summary>Unity serializes only these fields of a component on Instantiate.</summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    /// <summary>Deep copy of a hierarchy for Instantiate: serialized fields copied, references into the copy remapped.</summary>
    static class Cloner
    {
        public static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original is Component ? ((Component)original).gameObject : original as GameObject;
            // An Object that is neither a GameObject nor a Component is returned as it is, not
            // copied, while Unity's Instantiate makes a new copy of it, for example of a
            // ScriptableObject or a Material.
            if (srcGo == null) return original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(srcGo, map);
            copy.name = srcGo.name + "(Clone)";
            if (parent != null) copy.trans.SetParent(parent, false);
            if (pos.HasValue) { copy.trans.position = pos.Value; copy.trans.rotation = rot.Value; }
            foreach (var kv in map)
                if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, kv.Key.GetType(), map);
            EngineLoop.RefreshActivation(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false);
            go.selfActive = false;   // no messages while the copy is half made (a disabled component's enabled is set below)
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            foreach (Component c in src.components.ToArray())
            {
                Component nc = c is Transform && !(c is RectTransform) ? go.trans : go.AttachComponent(c.GetType());
                if (c is Transform) ((Transform)c).CopyLocalTo((Transform)nc);
                if (c is Behaviour) ((Behaviour)nc).enabled = ((Behaviour)c).enabled;
                map[c] = nc;
            }
            foreach (Transform child in src.trans.children.ToArray())
            {
                GameObject cc = CopyTree(child.gameObject, map);
                cc.trans.AttachTo(go.trans);
            }
            go.selfActive = src.selfActive;
            return go;
        }

        internal static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized || f.IsLiteral) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            // UnityEvent fields are left out of the copy, although Unity serializes them, so a
            // clone made by Unity keeps their persistent listeners.
            if (typeof(Events.UnityEventBase).IsAssignableFrom(t)) return false;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Namespace == "UnityEngine") || t.IsSerializable;
        }

        static object CopyValue(object v, Type type, Dictionary<Object, Object> map)
        {
            // A null value stays null in the clone, while Unity's serializer gives a null field of
            // a serializable class a new default instance.
            if (v == null) return null;
            if (v is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)v, out mapped) ? mapped : v;
            }
            if (v is string || type.IsPrimitive || type.IsEnum) return v;
            if (v is Array)
            {
                var a = (Array)v;
                var n = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), type.GetElementType(), map), i);
                return n;
            }
            if (v is IList)
            {
                var n = (IList)Activator.CreateInstance(type);
                Type et = type.GetGenericArguments()[0];
                foreach (object e in (IList)v) n.Add(CopyValue(e, et, map));
                return n;
            }
            if (type.IsValueType && type.Namespace == "UnityEngine") return v;
            object copy = Activator.CreateInstance(v.GetType(), true);
            CopyFields(v, copy, v.GetType(), map);
            return copy;
        }
    }
}
