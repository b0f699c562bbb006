using Microsoft.Xna.Framework;

namespace Scroller;

// A moving platform tile entity and its motion state.
public class PlatMover
{
    public int Index;
    public float X0, Y0;
    public MoveSpec Move;
    public float MoveT;
    public int MoveDir = 1;
}
