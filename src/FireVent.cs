/*
 * Holds a vent's position, Timer, Warn and Active values, and a LandMass with offset.
 */
namespace Scroller;

public class FireVent
{
    public float X;
    public float Y;
    public float Timer;
    public float Warn;
    public float Active;
    public LandMass Ride;
    public float OffX;
}
