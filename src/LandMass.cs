using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scroller;

/// <summary>
/// A piece of terrain described per column: a surface height and an underside for every pixel
/// column of its width.
/// </summary>
public class LandMass
{
    /// <summary>Horizontal extent: <c>Surf</c>/<c>Bottom</c> are indexed by <c>worldX - X</c>.</summary>
    public float X, W;

    /// <summary>Per-column surface height.</summary>
    public float[] Surf;

    /// <summary>Per-column underside, same indexing as <c>Surf</c>.</summary>
    public float[] Bottom;

    /// <summary>Whether this landmass is the level's ceiling.</summary>
    public bool Ceiling;

    /// <summary>Whether this landmass is the level's floor.</summary>
    public bool Grounded;

    /// <summary>What this landmass draws with.</summary>
    public Texture2D Tex;

    public Vector2 Pos;

    public float X0;

    /// <summary>Vertical offset added to every column's height.</summary>
    public float OffY;

    public MoveSpec? Move;
    public float MoveT;

    /// <summary>Largest underside value over all columns.</summary>
    private float _maxBottom;

    public float TopExtent { get { EnsureExtents(); return _minSurf + OffY; } }
    public float BottomExtent { get { EnsureExtents(); return _maxBottom + OffY; } }

    // NaN until the extents are first computed.
    private float _minSurf = float.NaN;
    private void EnsureExtents()
    {
        if (!float.IsNaN(_minSurf))
        {
            return;
        }

        var lo = float.MaxValue;
        var hi = float.MinValue;
        foreach (var f in Surf) { if (f < lo) { lo = f; } }
        foreach (var f in Bottom) { if (f > hi) { hi = f; } }
        _minSurf = lo;
        _maxBottom = hi;
    }

    /// <summary>Surface height at a world x, clamped into this landmass's columns.</summary>
    public float SurfaceAt(float worldX)
    {
        var i = (int)MathHelper.Clamp(worldX - X, 0, W);

        return Surf[i] + OffY;
    }

    /// <summary>Underside at a world x, clamped into this landmass's columns.</summary>
    public float BottomAt(float worldX)
    {
        var i = (int)MathHelper.Clamp(worldX - X, 0, W);

        return Bottom[i] + OffY;
    }

    /// <summary>1 moving right, -1 left.</summary>
    public int MoveDir = 1;
}
