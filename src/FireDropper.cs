/*
 * Holds only a horizontal position and a timer for a fire dropper.
 */
namespace Scroller;

public class FireDropper
{
    public float X;
    public float Timer;
}
