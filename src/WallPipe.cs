/*
 * Holds a wall pipe's vertical position, an integer Dir and a timer.
 */
namespace Scroller;

public class WallPipe
{
    public float Y;
    public int Dir;
    public float Timer;
}
