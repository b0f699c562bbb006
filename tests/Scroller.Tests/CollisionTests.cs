/*
 * Tests the collision resolution for a 32 by 96 body against ledges and barriers. In every call
 * the third argument is a move in pixels, 480 is the floor of the room, and 20 is the last number
 * passed. Each expected value below follows from those edges.
 */
using Scroller;
using Xunit;
using S = Scroller.Collision.Surface;

public class CollisionTests
{
    [Fact]
    public void AFallingBodyLandsOnTheHighestTopAndNeverBelowTheRoom()
    {
        var ledges = new[] { S.Ledge(new RectF(0, 300, 200, 20)), S.Ledge(new RectF(0, 320, 200, 20)) };
        // A 30 px fall takes the feet from 286 to 316. That passes the ledge top at 300 but not
        // the one at 320, so the body lands at 300 and its vertical speed drops to 0.
        var body = new RectF(50, 190, 32, 96);               // feet at 286
        float vy = 600f;
        Assert.True(Collision.ResolveY(ref body, ref vy, 30f, ledges, 480f, 20f));
        Assert.Equal((300f, 0f), (body.Bottom, vy));
        // This body is at X 400, past both ledges, which span 0 to 200. Falling 40 would take its
        // feet from 466 to 506, so it stops on the floor of the room at 480.
        var off = new RectF(400, 370, 32, 96);
        vy = 600f;
        Assert.True(Collision.ResolveY(ref off, ref vy, 40f, ledges, 480f, 20f));
        Assert.Equal(480f, off.Bottom);
        Assert.True(Collision.IsGrounded(body, ledges, 480f, 20f));
        // With its feet at 196, this body is far above every top and is not grounded.
        Assert.False(Collision.IsGrounded(new RectF(50, 100, 32, 96), ledges, 480f, 20f));
    }

    [Fact]
    public void ARisingBodyStopsUnderABarrierAndAWalkerStopsAtItsFace()
    {
        var wall = new[] { S.Barrier(new RectF(100, 100, 50, 50)) };
        // The head is at 155. Rising 10 would take it to 145, so it stops at the barrier's
        // underside at 150 and its speed drops to 0.
        var head = new RectF(110, 155, 32, 96);
        float vy = -500f;
        Collision.ResolveY(ref head, ref vy, -10f, wall, 480f, 20f);
        Assert.Equal((150f, 0f), (head.Y, vy));
        var walker = new RectF(66, 120, 32, 96);
        float vx = 200f;
        // The right edge is at 98. Moving 4 would take it to 102, past the wall face at 100, so X
        // stops at 68.
        Assert.True(Collision.ResolveX(ref walker, ref vx, 4f, wall, 20f));
        Assert.Equal((68f, 0f), (walker.X, vx));
    }

    [Fact]
    public void ABodyOnALedgeWalksOverItsTopButIsStoppedByItsSide()
    {
        var ledge = new[] { S.Ledge(new RectF(100, 300, 200, 40)) };
        // The feet are at 300, level with the ledge top, so moving sideways is not blocked.
        var onTop = new RectF(150, 204, 32, 96);
        float vx = 100f;
        Assert.False(Collision.ResolveX(ref onTop, ref vx, 5f, ledge, 20f));
        // The feet are at 330, 30 px inside a ledge that spans 300 to 340. Moving 5 would take the
        // right edge from 98 to 103, so X stops at 68.
        var beside = new RectF(66, 234, 32, 96);             // feet in the ledge, below its lip
        vx = 100f;
        Assert.True(Collision.ResolveX(ref beside, ref vx, 5f, ledge, 20f));
        Assert.Equal(68f, beside.X);
    }

    [Fact]
    public void SupportIsTheHighestMountableTopWithinTheLipAndNothingWhenAirborne()
    {
        var s = new[] { S.Barrier(new RectF(0, 300, 400, 20)), S.Ledge(new RectF(0, 310, 400, 20)), S.Ledge(new RectF(0, 305, 400, 20)) };
        // The barrier at index 0 has the highest top, 300, yet it is not returned. Of the two
        // ledges, the higher top at 305 (index 2) is chosen over 310.
        var body = new RectF(50, 208, 32, 96);               // feet at 304
        Assert.Equal(2, Collision.Support(body, s, grounded: true, 20f));
        Assert.Equal(-1, Collision.Support(body, s, grounded: false, 20f));
        Assert.Equal(-1, Collision.Support(new RectF(50, 100, 32, 96), s, true, 20f));
    }

    [Fact]
    public void ABodyIsCrushedOnlyBetweenSolidsPressingBothSides()
    {
        var body = new RectF(100, 100, 32, 96);
        // The body spans X 100 to 132. This barrier overlaps it by 5 px and the right one by 1 px.
        // The gentle barrier at 491 overlaps by only 0.5 px and crushes nothing.
        var left = S.Barrier(new RectF(80, 100, 25, 96));    // 5 px into the body
        var right = S.Barrier(new RectF(131, 100, 30, 96));  // touching the right side
        Assert.True(Collision.IsCrushed(body, new[] { left, right }, 480f, 1.5f));
        Assert.False(Collision.IsCrushed(body, new[] { left }, 480f, 1.5f));
        var gentle = S.Barrier(new RectF(80, 100, 20.5f, 96));
        Assert.False(Collision.IsCrushed(body, new[] { gentle, right }, 480f, 1.5f));
    }
}
