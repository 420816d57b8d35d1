// Stands in for the KBEngine wire format, for the client and the server stand-in both (no engine types
// here): one JSON object a line; a value kept as `object` travels with its type, as {"$":"u32","v":5};
// vectors as {"$":"v3","v":[x,y,z]}; arrays are List<object>, objects Dictionary<string,object>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using LitJson;

static partial class Codec
{
    // int, double, string and bool go plain; u64 travels as a decimal string.
    static readonly Dictionary<string, Type> tags = new Dictionary<string, Type> {
        {"u8", typeof(byte)}, {"i8", typeof(sbyte)}, {"i16", typeof(short)}, {"u16", typeof(ushort)},
        {"u32", typeof(uint)}, {"i64", typeof(long)}, {"u64", typeof(ulong)}, {"f32", typeof(float)} };

    public static string Encode(object v)
    {
        StringBuilder sb = new StringBuilder();
        Write(new JsonWriter(sb), v);
        return sb.ToString();
    }

    public static object Decode(string line)
    {
        return Read(JsonMapper.ToObject(line));
    }

    static void Write(JsonWriter w, object v)
    {
        string tag = v == null ? null : tags.FirstOrDefault(t => t.Value == v.GetType()).Key;
        if (v == null) w.Write((string)null);
        else if (v is string s) w.Write(s);
        else if (v is bool b) w.Write(b);
        else if (v is int i) w.Write(i);
        else if (v is double d) w.Write(d);
        else if (tag != null)
        {
            w.WriteObjectStart(); w.WritePropertyName("$"); w.Write(tag); w.WritePropertyName("v");
            if (v is ulong u) w.Write(u.ToString(CultureInfo.InvariantCulture));
            else if (v is float f) w.Write((double)f);
            else w.Write(Convert.ToInt64(v));
            w.WriteObjectEnd();
        }
        else if (Components(v) is float[] c)
            Write(w, new Dictionary<string, object> { {"$", "v" + c.Length}, {"v", c.Select(x => (object)(double)x).ToList()} });
        else if (v is IDictionary<string, object> map)
        {
            w.WriteObjectStart();
            foreach (KeyValuePair<string, object> kv in map) { w.WritePropertyName(kv.Key); Write(w, kv.Value); }
            w.WriteObjectEnd();
        }
        else if (v is IEnumerable list)
        {
            w.WriteArrayStart();
            foreach (object x in list) Write(w, x);
            w.WriteArrayEnd();
        }
        else throw new ArgumentException("no wire form for " + v.GetType());
    }

    static object Read(JsonData j)
    {
        if (j == null) return null;
        if (j.IsString) return (string)j;
        if (j.IsBoolean) return (bool)j;
        if (j.IsInt) return (int)j;
        if (j.IsLong) return (long)j;
        if (j.IsDouble) return (double)j;
        if (j.IsArray)
        {
            List<object> list = new List<object>();
            foreach (JsonData x in j) list.Add(Read(x));
            return list;
        }
        if (j.ContainsKey("$"))
        {
            string tag = (string)j["$"];
            object v = Read(j["v"]);
            if (tag == "v3" || tag == "v2")
                return Vector(((List<object>)v).Select(x => Convert.ToSingle(x)).ToArray());
            return Convert.ChangeType(v, tags[tag], CultureInfo.InvariantCulture);
        }
        Dictionary<string, object> map = new Dictionary<string, object>();
        foreach (string key in j.Keys) map[key] = Read(j[key]);
        return map;
    }

    /// <summary>A vector's components (null if not a vector), and a vector from them: each side's own types.</summary>
    private static partial float[] Components(object v);
    private static partial object Vector(float[] c);
}
