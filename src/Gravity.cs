using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Scroller;

public readonly struct GravityBody
{
    public readonly Vector3 Pos;
    public readonly float Radius;

    public GravityBody(Vector3 pos, float radius)
    {
        Pos = pos;
        Radius = radius;
    }
}

// Space-flight helpers for keeping positions and destinations out of bodies.
public static class Gravity
{
    public const float Margin = 55f;
    public const float CaptureRange = 240f;

    /// <summary>
    /// Outside every body by at least its radius, the margin folded in: pushed
    /// radially out from the body's center, along +X if the position coincides
    /// with the center.
    /// </summary>
    public static Vector3 ClampOutsideBodies(Vector3 pos, IReadOnlyList<GravityBody> bodies)
    {
        for (int i = 0; i < bodies.Count; i++)
        {
            float min = bodies[i].Radius + Margin;
            Vector3 rel = pos - bodies[i].Pos;
            float d = rel.Length();
            if (d < min)
            {
                Vector3 dir = d > 0.0001f ? rel / d : Vector3.UnitX;
                pos = bodies[i].Pos + dir * min;
            }
        }
        return pos;
    }

    /// <summary>
    /// The body with the lowest altitude above its surface within range of a
    /// point, or -1.
    /// </summary>
    public static int CaptureTarget(Vector3 pos, IReadOnlyList<GravityBody> bodies)
    {
        int best = -1;
        float bestAlt = CaptureRange;
        for (int i = 0; i < bodies.Count; i++)
        {
            float alt = (pos - bodies[i].Pos).Length() - bodies[i].Radius;
            if (alt < bestAlt)
            {
                bestAlt = alt;
                best = i;
            }
        }
        return best;
    }

    /// <summary>
    /// Say which body (or nobody) will hold a ship parked at the destination,
    /// and snap the destination onto that body's surface on the side facing the
    /// starting point.
    /// </summary>
    public static (int Target, Vector3 Snapped) ResolveDestination(Vector3 from, Vector3 dest, IReadOnlyList<GravityBody> bodies)
    {
        int target = CaptureTarget(dest, bodies);
        if (target < 0)
            return (-1, dest);
        GravityBody body = bodies[target];
        Vector3 rel = from - body.Pos;
        float d = rel.Length();
        Vector3 dir = d > 0.0001f ? rel / d : Vector3.UnitX;
        return (target, body.Pos + dir * (body.Radius + Margin));
    }
}
