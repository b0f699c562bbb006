/*
 * Distance test between two 3D points.
 */
using Microsoft.Xna.Framework;

namespace Scroller;

public static class Detector
{
    public const float ShortRange = 90000f;

    /// <summary>
    /// Squared comparison skips a square root; equal distance counts.
    /// </summary>
    public static bool InRange(Vector3 origin, Vector3 target, float range) =>
        (target - origin).LengthSquared() <= range * range;
}
