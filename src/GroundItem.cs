/*
 * Holds a Good with its position, Bob and Life values and a Prize flag.
 */
namespace Scroller;

public class GroundItem
{
    public Good Good;
    public float X;
    public float Y;
    public float Bob;
    public float Life;
    public bool Prize;
}
