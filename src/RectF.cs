using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scroller;

/// <summary>
/// A float rectangle: the box every body, platform and hazard in a room is measured by. A mutable
/// value type, so a copy can be nudged (a probe one step to the side) without moving the original.
/// </summary>
public struct RectF
{
    public float X, Y, W, H;

    public RectF(float x, float y, float w, float h) { X = x; Y = y; W = w; H = h; }

    public float Right => X + W;
    public float Bottom => Y + H;

    public static RectF FromCenter(float cx, float cy, float w, float h) => new(cx - w / 2f, cy - h / 2f, w, h);

    /// <summary>Overlap with area: boxes that only share an edge do not intersect.</summary>
    public bool Intersects(RectF o) => X < o.Right && o.X < Right && Y < o.Bottom && o.Y < Bottom;

    /// <summary>Fills the box with the 1-pixel texture, inside the caller's batch.</summary>
    public void Draw(SpriteBatch sb, Texture2D pixel, Color color)
        => sb.Draw(pixel, new Vector2(X, Y), null, color, 0f, Vector2.Zero, new Vector2(W, H), SpriteEffects.None, 0f);
}
