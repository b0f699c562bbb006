/*
 * Models a tube as an axis-aligned polyline with an optional side branch, and at construction
 * builds its collision rectangles, its mouths with outward axis directions, evenly spaced window
 * points and hole positions on horizontal runs. EntryMouth finds the mouth a moving body is
 * entering, and BuildRoute joins the main run and branch into one polyline from one mouth to
 * another, wrapped in a TubeRoute. TubeRoute keeps cumulative distances along its points so
 * callers can sample positions by distance, measure how far along a point lies, prepend an entry
 * point, or cut the route short at a hole. Mouth indices are 0 and 1 for the main run's first and
 * last points, and 2 for the branch's far end when a branch exists.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Scroller;

public sealed class Tube
{
    public string Id { get; }
    public float Bore { get; }

    public IReadOnlyList<Vector2> Points { get; }
    public IReadOnlyList<Vector2> Branch { get; }
    public IReadOnlyList<RectF> Solids { get; }
    public IReadOnlyList<Vector2> WindowPts { get; }
    public IReadOnlyList<Mouth> Mouths { get; }
    public string HoleSide { get; }

    /// <summary>
    /// World positions of hole cuts resolved from authored x values; the flag is carried through
    /// unchanged.
    /// </summary>
    public IReadOnlyList<(Vector2 Pos, bool Outside)> HoleAt { get; }

    /// <summary>
    /// Covers the main run only, because _cum is built from Points and never from Branch.
    /// </summary>
    public float Length => _cum[^1];

    /// <summary>
    /// Out is an axis-aligned unit vector pointing away from the tube at that end.
    /// </summary>
    public readonly struct Mouth
    {
        public readonly Vector2 Pos;
        public readonly Vector2 Out;
        public Mouth(Vector2 pos, Vector2 dir) { Pos = pos; Out = dir; }
    }

    public Mouth A => Mouths[0];
    public Mouth B => Mouths[1];

    /// <summary>
    /// Index of the main-run vertex nearest the branch's first point; stays -1 when there is no
    /// branch.
    /// </summary>
    private readonly int _junction = -1;

    public Tube(string id, float bore, IReadOnlyList<Vector2> points, IReadOnlyList<Vector2>? branch,
        float windowEvery, string holeSide, IReadOnlyList<(float X, bool Outside)>? holeAt = null)
    {
        if (points is null || points.Count < 2)
        {
            throw new ArgumentException("tube needs >= 2 points");
        }

        Id = id ?? "";
        Bore = bore;
        Points = points;
        HoleSide = holeSide ?? "";
        float half = bore / 2f;

        int n = points.Count;
        // Cumulative distance per vertex, e.g. points (0,0),(10,0),(10,5) give _cum {0,10,15}.
        _cum = new float[n];
        for (int i = 1; i < n; i++)
        {
            _cum[i] = _cum[i - 1] + Vector2.Distance(points[i - 1], points[i]);
        }

        var solids = new List<RectF>();
        AddRunSolids(points, half, solids);
        // Each Out points away from the neighbouring vertex, e.g. points[0]=(0,0) and
        // points[1]=(10,0) give Out (-1,0).
        var mouths = new List<Mouth>
        {
            new Mouth(points[0], AxisUnit(points[0] - points[1])),
            new Mouth(points[n - 1], AxisUnit(points[n - 1] - points[n - 2])),
        };

        if (branch is not null && branch.Count >= 2)
        {
            Branch = branch;
            // The branch's first point is matched to the closest main vertex, so route splicing
            // joins there even if it is slightly off.
            _junction = NearestVertex(points, branch[0]);

            AddRunSolids(branch, half, solids);
            // A bore-sized square at the branch start fills the joint where the branch meets the
            // main run.
            solids.Add(new RectF(branch[0].X - half, branch[0].Y - half, bore, bore));
            mouths.Add(new Mouth(branch[^1], AxisUnit(branch[^1] - branch[^2])));
        }

        Solids = solids;
        Mouths = mouths;
        // These run after Branch is assigned because both read it.
        WindowPts = BuildWindows(windowEvery, half);
        HoleAt = ResolveHoles(holeAt);
    }

    // authored "hole" xs -> wall-cut mouths on a horizontal run of this tube
    private List<(Vector2 Pos, bool Outside)> ResolveHoles(IReadOnlyList<(float X, bool Outside)>? holeAt)
    {
        var r = new List<(Vector2, bool)>();
        if (holeAt is null)
        {
            return r;
        }

        foreach (var (x, outs) in holeAt)
        {
            // The main run is checked first, and within a run the first matching segment wins.
            bool hit = HorizontalYAt(Points, x, out float y) || (Branch is not null && HorizontalYAt(Branch, x, out y));
            if (hit)
            {
                r.Add((new Vector2(x, y), outs));
            }
            else
            {
                Console.WriteLine($"[tube] '{Id}' holeAt x={x} is not on any horizontal run; dropped");
            }
        }

        return r;
    }

    private static bool HorizontalYAt(IReadOnlyList<Vector2> run, float x, out float y)
    {
        // A segment counts as horizontal within 0.001 in y; x matches inclusively at both ends.
        for (int i = 0; i < run.Count - 1; i++)
        {
            var a = run[i];
            var b = run[i + 1];
            if (MathF.Abs(a.Y - b.Y) <= 0.001f && x >= MathF.Min(a.X, b.X) && x <= MathF.Max(a.X, b.X))
            {
                y = a.Y;
                return true;
            }
        }

        y = 0f;
        return false;
    }

    private readonly float[] _cum;

    public Vector2 PointAt(float d)
    {
        return PointOnRun(Points, _cum, d);
    }

    /// <summary>
    /// Returns the first qualifying mouth in list order, or -1 when none qualifies.
    /// </summary>
    public int EntryMouth(RectF body, float vx, float vy)
    {
        for (int i = 0; i < Mouths.Count; i++)
        {
            if (HeadingInto(Mouths[i], body, vx, vy))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// from and to are mouth indices; the route exits through Mouths[to].
    /// </summary>
    public TubeRoute BuildRoute(int from, int to)
    {
        return new TubeRoute(LeafToLeaf(from, to), Mouths[to]);
    }


    /// <summary>
    /// Any pair not matched below, such as from == to, falls through to the main run in forward
    /// order.
    /// </summary>
    private List<Vector2> LeafToLeaf(int from, int to)
    {
        void AppendSkipFirst(List<Vector2> dst, List<Vector2> src)
        {
            for (int i = 1; i < src.Count; i++)
            {
                dst.Add(src[i]);
            }
        }

        if (from == 0 && to == 1)
        {
            return new List<Vector2>(Points);
        }

        if (from == 1 && to == 0)
        {
            var rev = new List<Vector2>(Points);
            rev.Reverse();
            return rev;
        }

        int j = _junction;

        List<Vector2> MainAToJ()
        {
            var r = new List<Vector2>();
            for (int i = 0; i <= j; i++)
            {
                r.Add(Points[i]);
            }

            return r;
        }

        List<Vector2> MainBToJ()
        {
            var r = new List<Vector2>();
            // Walks from the last main vertex down to the junction, inclusive.
            for (int i = Points.Count - 1; i >= j; i--)
            {
                r.Add(Points[i]);
            }

            return r;
        }

        List<Vector2> BranchFromJ()
        {
            return new List<Vector2>(Branch!);
        }

        // Main vertices up to the junction, then the branch without its first point, which sits at
        // the junction.
        if (from == 0 && to == 2)
        {
            var L = MainAToJ();
            AppendSkipFirst(L, BranchFromJ());
            return L;
        }

        if (from == 1 && to == 2)
        {
            var L = MainBToJ();
            AppendSkipFirst(L, BranchFromJ());
            return L;
        }

        // The reversed branch ends at the junction, so the junction copy at the start of the
        // reversed main part is skipped.
        if (from == 2 && to == 0)
        {
            var L = BranchFromJ();
            L.Reverse();
            var m = MainAToJ();
            m.Reverse();
            AppendSkipFirst(L, m);
            return L;
        }

        if (from == 2 && to == 1)
        {
            var L = BranchFromJ();
            L.Reverse();
            var m = MainBToJ();
            m.Reverse();
            AppendSkipFirst(L, m);
            return L;
        }

        return new List<Vector2>(Points);
    }

    /// <summary>
    /// Horizontal segments become strips one bore thick centred on their y; any other segment
    /// becomes a strip centred on a.X spanning its y range.
    /// </summary>
    private static void AddRunSolids(IReadOnlyList<Vector2> run, float half, List<RectF> solids)
    {
        for (int i = 0; i < run.Count - 1; i++)
        {
            var a = run[i];
            var b = run[i + 1];
            if (MathF.Abs(a.Y - b.Y) <= 0.001f)
            {
                solids.Add(new RectF(MathF.Min(a.X, b.X), a.Y - half, MathF.Abs(b.X - a.X), half * 2f));
            }
            else
            {
                solids.Add(new RectF(a.X - half, MathF.Min(a.Y, b.Y), half * 2f, MathF.Abs(b.Y - a.Y)));
            }
        }

        // Interior vertices get bore-sized squares so corners between strips are filled.
        for (int i = 1; i < run.Count - 1; i++)
        {
            solids.Add(new RectF(run[i].X - half, run[i].Y - half, half * 2f, half * 2f));
        }
    }

    // clear, safe points riding the tube at `every` spacing — NEVER on turning vertices
    private List<Vector2> BuildWindows(float every, float half)
    {
        var pts = new List<Vector2>();
        // Spacing at or below 1 yields no windows; zero or negative spacing would otherwise never
        // end the loop below.
        if (every <= 1f)
        {
            return pts;
        }

        // Windows keep at least one full bore from run ends and from turning vertices.
        float margin = half * 2f;

        AddRunWindows(Points, every, margin, pts);
        if (Branch is not null && Branch.Count >= 2)
        {
            AddRunWindows(Branch, every, margin, pts);
        }

        return pts;
    }

    private static void AddRunWindows(IReadOnlyList<Vector2> run, float every, float margin, List<Vector2> pts)
    {
        var cum = new float[run.Count];
        for (int i = 1; i < run.Count; i++)
        {
            cum[i] = cum[i - 1] + Vector2.Distance(run[i - 1], run[i]);
        }

        float total = cum[^1];
        // Example: length 100, margin 8, every 30 tries d=30, 60, 90; with a corner at 60, only 30
        // and 90 are kept.
        for (float d = every; d < total - margin; d += every)
        {
            if (d < margin)
            {
                continue;
            }

            bool tooClose = false;
            for (int i = 1; i < run.Count - 1; i++)
            {
                if (MathF.Abs(d - cum[i]) < margin)
                {
                    tooClose = true;
                    break;
                }
            }

            if (!tooClose)
            {
                pts.Add(PointOnRun(run, cum, d));
            }
        }
    }

    /// <summary>
    /// Clamps d to the run's ends, then interpolates linearly inside the segment holding d.
    /// </summary>
    private static Vector2 PointOnRun(IReadOnlyList<Vector2> run, float[] cum, float d)
    {
        if (d <= 0f)
        {
            return run[0];
        }

        if (d >= cum[^1])
        {
            return run[^1];
        }

        int i = 0;
        // Stops at the first segment whose end distance is at least d.
        while (i < cum.Length - 1 && cum[i + 1] < d)
        {
            i++;
        }

        float seg = cum[i + 1] - cum[i];
        // A zero-length segment yields its start point instead of dividing by zero.
        float t = seg > 0f ? (d - cum[i]) / seg : 0f;
        return Vector2.Lerp(run[i], run[i + 1], t);
    }

    // body moving INTO the tube through this mouth (it sits at the stump, overlapping it)
    private bool HeadingInto(Mouth m, RectF body, float vx, float vy)
    {
        // Side mouth: the body must move against Out in x, overlap the bore vertically, and have
        // its leading edge between 4 units outside and one bore inside; e.g. Out (-1,0) at x=100
        // with body.Right 102 gives depth 2.
        if (MathF.Abs(m.Out.X) > 0.5f)
        {
            bool towardX = MathF.Sign(vx) == -MathF.Sign(m.Out.X) && vx != 0f;
            bool overlapY = body.Bottom > m.Pos.Y - Bore / 2f && body.Y < m.Pos.Y + Bore / 2f;
            float depth = ((m.Out.X < 0f ? body.Right : body.X) - m.Pos.X) * -m.Out.X;
            return towardX && overlapY && depth >= -4f && depth <= Bore;
        }
        else
        {
            // Vertical mouth: the body must overlap the bore-sized square centred on the mouth.
            var stump = RectF.FromCenter(m.Pos.X, m.Pos.Y, Bore, Bore);
            if (!body.Intersects(stump))
            {
                return false;
            }

            // fall/jump in through the cut, OR a ground-walk into a DOWN cut (visible dip)
            bool towardY = MathF.Sign(vy) == -MathF.Sign(m.Out.Y) && vy != 0f;
            // A mouth whose Out.Y is below -0.5 also accepts any horizontal movement while the
            // body overlaps the bore horizontally.
            bool walkInY = m.Out.Y < -0.5f && vx != 0f
                && body.X < m.Pos.X + Bore / 2f && body.Right > m.Pos.X - Bore / 2f;
            return towardY || walkInY;
        }
    }

    /// <summary>
    /// Squared distances avoid square roots; ties keep the earliest index.
    /// </summary>
    private static int NearestVertex(IReadOnlyList<Vector2> pts, Vector2 p)
    {
        int best = 0;
        float bestD = float.MaxValue;
        for (int i = 0; i < pts.Count; i++)
        {
            float d = Vector2.DistanceSquared(pts[i], p);
            if (d < bestD)
            {
                bestD = d;
                best = i;
            }
        }

        return best;
    }

    /// <summary>
    /// Snaps to the dominant axis with ties going to x; a zero vector gives (1,0), and (3,-5) gives
    /// (0,-1).
    /// </summary>
    private static Vector2 AxisUnit(Vector2 v)
    {
        return MathF.Abs(v.X) >= MathF.Abs(v.Y)
            ? new Vector2(MathF.Sign(v.X) == 0 ? 1f : MathF.Sign(v.X), 0f)
            : new Vector2(0f, MathF.Sign(v.Y) == 0 ? 1f : MathF.Sign(v.Y));
    }
}

// ONE selected route: world-space polyline + the mouth it exits through.
public sealed class TubeRoute
{
    private readonly float[] _cum;
    public IReadOnlyList<Vector2> Pts { get; }
    public Tube.Mouth Exit { get; }
    public float Length { get; }

    public TubeRoute(List<Vector2> pts, Tube.Mouth exit)
    {
        Pts = pts;
        Exit = exit;
        _cum = new float[pts.Count];
        for (int i = 1; i < pts.Count; i++)
        {
            _cum[i] = _cum[i - 1] + Vector2.Distance(pts[i - 1], pts[i]);
        }

        Length = pts.Count > 0 ? _cum[pts.Count - 1] : 0f;
    }

    public Vector2 PointAt(float d)
    {
        // A single-point route has no segment to interpolate, so its only point is returned.
        if (Pts.Count == 1 || d <= 0f)
        {
            return Pts[0];
        }

        if (d >= Length)
        {
            return Pts[^1];
        }

        int i = 0;
        while (i < _cum.Length - 1 && _cum[i + 1] < d)
        {
            i++;
        }

        float seg = _cum[i + 1] - _cum[i];
        float t = seg > 0f ? (d - _cum[i]) / seg : 0f;
        return Vector2.Lerp(Pts[i], Pts[i + 1], t);
    }

    // route distance of `h` if it lies on one of this route's legs (else -1)
    public float DistOf(Vector2 h)
    {
        // Legs are matched within 0.5 units, horizontal test first; at a shared corner the earlier
        // leg supplies the distance. Example: legs (0,0)->(10,0)->(10,20) with h=(10,5) give
        // 10+5=15.
        for (int i = 0; i < Pts.Count - 1; i++)
        {
            var a = Pts[i];
            var b = Pts[i + 1];
            if (MathF.Abs(a.Y - b.Y) <= 0.5f && MathF.Abs(h.Y - a.Y) <= 0.5f
                && h.X >= MathF.Min(a.X, b.X) - 0.5f && h.X <= MathF.Max(a.X, b.X) + 0.5f)
            {
                return _cum[i] + MathF.Abs(h.X - a.X);
            }

            if (MathF.Abs(a.X - b.X) <= 0.5f && MathF.Abs(h.X - a.X) <= 0.5f
                && h.Y >= MathF.Min(a.Y, b.Y) - 0.5f && h.Y <= MathF.Max(a.Y, b.Y) + 0.5f)
            {
                return _cum[i] + MathF.Abs(h.Y - a.Y);
            }
        }

        return -1f;
    }

    // recentre the first leg onto the body's actual entry transform (origin == pos anchor)
    public TubeRoute WithEntry(Vector2 from)
    {
        // Within one unit of the current start, the route is reused unchanged.
        if (Pts.Count > 0 && Vector2.DistanceSquared(from, Pts[0]) < 1f)
        {
            return this;
        }

        // The entry point becomes a new first leg leading to the old start.
        var p = new List<Vector2>(Pts.Count + 1) { from };
        p.AddRange(Pts);
        return new TubeRoute(p, Exit);
    }

    // sub-route: route start up to distance `d`, ending AT the hole-cut,
    // which becomes this sub-route's exit mouth
    public TubeRoute Sub(float d, Tube.Mouth holeExit)
    {
        // Keeps points strictly before d, then adds the interpolated point at d; with _cum
        // {0,10,30} and d=15 it keeps two points and adds the point 5 along the second leg.
        var p = new List<Vector2>();
        for (int i = 0; i < Pts.Count; i++)
        {
            if (_cum[i] >= d)
            {
                break;
            }

            p.Add(Pts[i]);
        }

        p.Add(PointAt(d));
        return new TubeRoute(p, holeExit);
    }
}
