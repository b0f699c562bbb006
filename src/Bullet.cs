/*
 * Holds a bullet's mutable state as public fields; Damage starts at 1.
 */
using Microsoft.Xna.Framework;

namespace Scroller;

public class Bullet
{
    public RectF Rect;
    public Vector2 Velocity;
    public float Traveled;
    public float MaxRange;
    public bool Ember;
    public int Damage = 1;
}
