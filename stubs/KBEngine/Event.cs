// Stands in for the KBEngine client plug-in's event hub: in-events go from the game to the entities at
// once; out-events go from the entities to the game, queued and delivered once a frame by KBEMain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace KBEngine
{
    public static class Event
    {
        class Handler { public object target; public MethodInfo method; }

        static readonly Dictionary<string, List<Handler>> ins = new Dictionary<string, List<Handler>>();
        static readonly Dictionary<string, List<Handler>> outs = new Dictionary<string, List<Handler>>();
        static readonly List<KeyValuePair<string, object[]>> queued = new List<KeyValuePair<string, object[]>>();

        public static void registerIn(string eventname, object obj, string funcname) { register(ins, eventname, obj, funcname); }
        public static void registerOut(string eventname, object obj, string funcname) { register(outs, eventname, obj, funcname); }
        public static void deregisterIn(object obj) { deregister(ins, obj); }
        public static void deregisterOut(object obj) { deregister(outs, obj); }
        public static bool hasRegisterOut(string eventname) { return outs.ContainsKey(eventname) && outs[eventname].Count > 0; }

        public static void fireIn(string eventname, params object[] args) { fire(ins, eventname, args); }
        public static void fireOut(string eventname, params object[] args) { queued.Add(new KeyValuePair<string, object[]>(eventname, args)); }
        public static void fireAll(string eventname, params object[] args) { fireIn(eventname, args); fireOut(eventname, args); }

        /// <summary>Delivers the out-events queued so far, in order (those they fire wait for the next frame).</summary>
        internal static void processOut()
        {
            List<KeyValuePair<string, object[]>> batch = queued.ToList();
            queued.Clear();
            foreach (KeyValuePair<string, object[]> e in batch)
                fire(outs, e.Key, e.Value);
        }

        static void register(Dictionary<string, List<Handler>> map, string name, object obj, string funcname)
        {
            MethodInfo m = findMethod(obj.GetType(), funcname);
            if (m == null)
            {
                Debug.LogError("Event.register " + name + ": " + obj.GetType() + " has no method " + funcname);
                return;
            }
            if (!map.ContainsKey(name))
                map[name] = new List<Handler>();
            if (!map[name].Any(h => h.target == obj && h.method == m))
                map[name].Add(new Handler { target = obj, method = m });
        }

        static void deregister(Dictionary<string, List<Handler>> map, object obj)
        {
            foreach (List<Handler> list in map.Values)
                list.RemoveAll(h => h.target == obj);
        }

        static void fire(Dictionary<string, List<Handler>> map, string name, object[] args)
        {
            if (!map.TryGetValue(name, out List<Handler> list))
                return;
            foreach (Handler h in list.ToArray())
                if (list.Contains(h))
                    invoke(h.target, h.method, args);
        }

        internal static MethodInfo findMethod(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                MethodInfo m = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name);
                if (m != null)
                    return m;
            }
            return null;
        }

        /// <summary>Calls the method with the arguments converted to its parameter types; a failure is logged.</summary>
        internal static void invoke(object target, MethodInfo method, object[] args)
        {
            ParameterInfo[] ps = method.GetParameters();
            if (ps.Length != args.Length)
            {
                Debug.LogError("KBEngine: " + method.DeclaringType + "." + method.Name + " takes " + ps.Length + " arguments, got " + args.Length);
                return;
            }
            try
            {
                method.Invoke(target, ps.Select((p, i) => convert(args[i], p.ParameterType)).ToArray());
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (ArgumentException e)
            {
                Debug.LogError("KBEngine: " + method.DeclaringType + "." + method.Name + ": " + e.Message);
            }
        }

        static object convert(object v, Type type)
        {
            if (v == null || type.IsInstanceOfType(v))
                return v;
            if (type.IsEnum)
                return Enum.ToObject(type, v);
            if (v is IConvertible && type.IsPrimitive)
                return Convert.ChangeType(v, type);
            MethodInfo op = type.GetMethods().Concat(v.GetType().GetMethods())
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType == v.GetType());
            return op != null ? op.Invoke(null, new[] { v }) : v;
        }
    }
}
