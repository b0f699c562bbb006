/*
 * Holds a fireball's rectangle, velocity, Traveled and MaxRange values as fields.
 */
using Microsoft.Xna.Framework;

namespace Scroller;

public class Fireball
{
    public RectF Rect;
    public Vector2 Velocity;
    public float Traveled;
    public float MaxRange;
}
