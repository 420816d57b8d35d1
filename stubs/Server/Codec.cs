// Stands in for the server side of the KBEngine wire format (../KBEngine/Codec.cs): vectors, and
// decoded values as the types the handlers take.
using System;
using System.Globalization;
using Server;

namespace Server
{
    public struct V3 { public float x, y, z; public V3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; } }
    public struct V2 { public float x, y; public V2(float x, float y) { this.x = x; this.y = y; } }
}

static partial class Codec
{
    private static partial float[] Components(object v)
    {
        if (v is V3 p) return new[] { p.x, p.y, p.z };
        if (v is V2 q) return new[] { q.x, q.y };
        return null;
    }

    private static partial object Vector(float[] c)
    {
        return c.Length == 3 ? new V3(c[0], c[1], c[2]) : (object)new V2(c[0], c[1]);
    }

    /// <summary>A decoded value as the type a handler parameter asks for.</summary>
    public static object To(object v, Type type)
    {
        if (v == null || type.IsInstanceOfType(v) || !(v is IConvertible)) return v;
        return Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
    }
}
