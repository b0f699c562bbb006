/*
 * Holds a fire boulder's rectangle, velocity components, spin and grounded flag.
 */
namespace Scroller;

public class FireBoulder
{
    public RectF Rect;
    public float VelX;
    public float VelY;
    public float Spin;
    public bool Grounded;
}
