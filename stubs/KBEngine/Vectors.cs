// Stands in for the client side of the KBEngine wire format (Codec.cs): the engine's vectors.
using UnityEngine;

static partial class Codec
{
    private static partial float[] Components(object v)
    {
        if (v is Vector3 p) return new[] { p.x, p.y, p.z };
        if (v is Vector2 q) return new[] { q.x, q.y };
        return null;
    }

    private static partial object Vector(float[] c)
    {
        return c.Length == 3 ? new Vector3(c[0], c[1], c[2]) : (object)new Vector2(c[0], c[1]);
    }
}
