using System;
using System.Collections.Generic;

namespace Scroller;

/// <summary>
/// Contact rules between the player's box and the things he can stand on (ledges, platforms,
/// terrain) or that block him (barriers). The caller owns the list of surfaces, so this class
/// has no state of its own.
/// </summary>
public static class Collision
{
    /// <summary>
    /// How far past a barrier's face the body may already have been before the move and still
    /// be stopped by it.
    /// </summary>
    private const float EdgeLip = 4f;

    /// <summary>Moves the body horizontally and stops it against any face it walked into.</summary>
    /// <param name="body">The player's box; left/top edges are inclusive, right/bottom exclusive.</param>
    /// <param name="velX">Horizontal velocity (px/s), zeroed against any wall hit.</param>
    /// <param name="dx">Horizontal move applied before testing, px.</param>
    /// <param name="surfaces">Ledges, platforms, and barriers to test against.</param>
    /// <param name="lip">Band above a surface's top where the body still counts as standing on it (px).</param>
    public static bool ResolveX(ref RectF body, ref float velX, float dx, IReadOnlyList<Surface> surfaces, float lip)
    {
        var hit = false;

        body.X += dx;
        foreach (var surface in surfaces)
        {
            if (body.Right <= surface.SpanLo || body.X >= surface.SpanHi || body.Bottom <= surface.Top || body.Y >= surface.Bottom)
            {
                continue;
            }

            if (!surface.Mountable)
            {
                // Only a face the body was at or near before the move blocks it; a barrier the body
                // was already well inside is left alone.
                var nearFace = dx > 0 ? body.Right - dx <= surface.SpanLo + EdgeLip : body.X - dx >= surface.SpanHi - EdgeLip;
                if (dx != 0 && nearFace)
                {
                    if (dx > 0) { body.X = surface.SpanLo - body.W; }
                    else { body.X = surface.SpanHi; }

                    velX = 0f;
                    hit = true;
                }

                continue;
            }

            if (surface.Grounded)
            {
                continue; // the level floor never blocks sideways
            }

            // Feet over the span and within the lip of its top: standing on it, not walking into it.
            var feet = body.X + body.W / 2f;
            if (surface.SpanLo <= feet && feet <= surface.SpanHi && body.Bottom <= surface.TopAt(feet) + lip)
            {
                continue;
            }

            var contact = dx > 0 ? body.Right : body.X;
            if (contact < surface.SpanLo || contact > surface.SpanHi || body.Bottom <= surface.TopAt(contact) + lip)
            {
                continue;
            }

            // Only an overlap deeper than a few pixels at the leading edge counts as a wall.
            const float EdgeStandStep = 4f;
            if (body.Bottom <= surface.TopAt(contact) + EdgeStandStep)
            {
                continue;
            }

            // A heightfield's side blocks only when the body crossed its face this move; a built
            // platform blocks while the body's bottom is not below its own bottom.
            var disturbed = surface.Heightfield
                ? dx > 0 && body.Right - dx <= surface.SpanLo || dx < 0 && body.X - dx >= surface.SpanHi
                : body.Bottom <= surface.Bottom;
            if (!disturbed)
            {
                continue;
            }

            if (dx > 0) { body.X = surface.SpanLo - body.W; }
            else if (dx < 0) { body.X = surface.SpanHi; }

            velX = 0f;
            hit = true;
        }

        return hit;
    }

    /// <summary>
    /// Moves the player vertically and snaps the body onto the highest surface it landed on.
    /// Mountable surfaces stop a rising body from below and a falling one from sinking through;
    /// ceilings push the body back down.
    /// </summary>
    /// <param name="body">The player's box.</param>
    /// <param name="velY">Vertical velocity (px/s), zeroed when the body is snapped or stopped.</param>
    /// <param name="dy">Vertical move applied before testing, px.</param>
    /// <param name="surfaces">Ledges, platforms, and barriers to test against.</param>
    /// <param name="roomH">Bottom of the level; the body never falls below it.</param>
    /// <param name="lip">Band above a surface's top where the body still counts as standing on it (px).</param>
    /// <returns>true if the body was snapped onto a surface or the level bottom this move.</returns>
    public static bool ResolveY(ref RectF body, ref float velY, float dy, IReadOnlyList<Surface> surfaces, float roomH, float lip)
    {
        var hit = false;

        body.Y += dy;

        float? snap = null;
        var snapGrounded = false;
        foreach (var surface in surfaces)
        {
            if (body.Right <= surface.SpanLo || body.X >= surface.SpanHi)
            {
                continue;
            }

            // Heights are read at the box's center, clamped into the surface's span.
            var feet = body.X + body.W / 2f;
            var footX = Math.Clamp(feet, surface.SpanLo, surface.SpanHi);
            var top = surface.TopAt(footX);
            var bottom = surface.BottomAt(footX);
            var prevBottom = body.Bottom - dy;
            var mount = feet >= surface.SpanLo && feet <= surface.SpanHi;

            // Falling onto a top the body was above (within the lip) before the move, or onto the floor.
            if (!surface.Ceiling && dy >= 0 && body.Bottom >= top)
            {
                if (prevBottom <= top + lip || surface.Grounded)
                {
                    // The highest landing wins.
                    if (snap != null && !(top < snap.Value))
                    {
                        continue;
                    }

                    snap = top;
                    snapGrounded = surface.Grounded;
                    continue;
                }
            }

            if (!surface.Grounded && !surface.Ceiling && body.Y < bottom && body.Bottom > top)
            {
                if (mount && prevBottom <= top + lip)
                {
                    if (snap == null || top < snap.Value)
                    {
                        snap = top;
                        snapGrounded = false;
                    }
                }
                else if (dy < 0 && (mount || body.Y - dy >= bottom))
                {
                    // Rising into the underside: stop flush below it.
                    body.Y = bottom;
                    velY = 0;
                }
            }
            else if (surface.Ceiling && body.Y < bottom)
            {
                body.Y = bottom;
                if (velY < 0) { velY = 0; }
            }
        }

        if (snap.HasValue)
        {
            var snappedY = snap.Value - body.H;

            // When landing on the floor from well inside it, a barrier overhanging the landing spot
            // keeps the body below its underside instead of placing it inside the barrier.
            const float HangingBarrierTol = 4f;
            if (snapGrounded && body.Bottom - snap.Value > HangingBarrierTol)
            {
                var snapFeet = body.X + body.W / 2f;
                foreach (var barrier in surfaces)
                {
                    if (barrier.Mountable || body.Right <= barrier.SpanLo || body.X >= barrier.SpanHi)
                    {
                        continue;
                    }

                    var bx = Math.Clamp(snapFeet, barrier.SpanLo, barrier.SpanHi);
                    var barrierBottom = barrier.BottomAt(bx);
                    var barrierTop = barrier.TopAt(bx);
                    if (barrierBottom <= snap.Value && snappedY < barrierBottom && barrierTop <= snappedY)
                    {
                        snappedY = barrierBottom;
                    }
                }
            }

            body.Y = snappedY;
            velY = 0;
            hit = true;
        }

        if (body.Bottom > roomH)
        {
            body.Y = roomH - body.H;
            velY = 0;
            hit = true;
        }

        return hit;
    }

    /// <summary>
    /// The mountable surface the player is standing on: one his box overlaps whose top, read at
    /// his center, is within the lip of his feet. Ceilings support nothing.
    /// </summary>
    /// <returns>Index into <c>surfaces</c>, or -1.</returns>
    public static int Support(RectF body, IReadOnlyList<Surface> surfaces, bool grounded, float lip)
    {
        if (!grounded)
        {
            return -1;
        }

        var best = -1;
        var bestTop = float.MaxValue;
        var bestDist = float.MaxValue;
        var feet = body.X + body.W / 2f;
        for (var i = 0; i < surfaces.Count; i++)
        {
            var s = surfaces[i];
            if (!s.Mountable || s.Ceiling || body.Right <= s.SpanLo || body.X >= s.SpanHi)
            {
                continue;
            }

            var x = Math.Clamp(feet, s.SpanLo, s.SpanHi);
            var top = s.TopAt(x);
            if (Math.Abs(body.Bottom - top) > lip)
            {
                continue;
            }

            // The highest top wins; equal tops tie-break on the surface whose middle is nearest the feet.
            var dist = Math.Abs(feet - (s.SpanLo + s.SpanHi) / 2f);
            if (top < bestTop - 0.5f || (Math.Abs(top - bestTop) <= 0.5f && dist < bestDist))
            {
                bestTop = top;
                bestDist = dist;
                best = i;
            }
        }

        return best;
    }

    /// <summary>Whether solid things press the body from both its left and right sides, at least one
    /// of them overlapping it by more than <paramref name="epsilon"/>. Heightfields are ignored.</summary>
    public static bool IsCrushed(RectF body, IReadOnlyList<Surface> surfaces, float roomH, float epsilon)
    {
        var lo = false;
        var hi = false;
        var hard = false;
        foreach (var s in surfaces)
        {
            if (s.Heightfield)
            {
                continue;
            }

            var x = Math.Clamp(body.X + body.W / 2f, s.SpanLo, s.SpanHi);
            var top = s.Ceiling ? 0 : s.TopAt(x);
            var bottom = s.Grounded ? roomH : s.BottomAt(x);
            if (Math.Min(body.Bottom, bottom) - Math.Max(body.Y, top) <= epsilon)
            {
                continue;
            }

            // Left side: the surface covers the body's left edge without reaching past its right edge.
            if (s.SpanLo <= body.X && s.SpanHi >= body.X - epsilon && s.SpanHi <= body.Right)
            {
                lo = true;
                if (s.SpanHi > body.X + epsilon) { hard = true; }
            }

            // Right side: the mirror image.
            if (s.SpanHi >= body.Right && s.SpanLo <= body.Right + epsilon && s.SpanLo >= body.X)
            {
                hi = true;
                if (s.SpanLo < body.Right - epsilon) { hard = true; }
            }
        }

        return lo && hi && hard;
    }

    /// <summary>
    /// Pushes the body sideways out of a moving surface it overlaps, in the direction the surface
    /// moves. Does nothing while the body stands on it or is clear of it vertically.
    /// </summary>
    public static void MoverPush(ref RectF body, Surface mover, float step, float lip)
    {
        var over = Math.Clamp(body.X + body.W / 2f, mover.SpanLo, mover.SpanHi);
        var top = mover.TopAt(over);
        var belt = mover.BottomAt(over);
        if (body.Bottom <= top + lip) // standing on it
        {
            return;
        }

        if (body.Bottom < top - 2 || body.Y > belt)
        {
            return;
        }

        var lo = mover.SpanLo;
        var hi = mover.SpanHi;

        if (step > 0 && hi > body.X && hi < body.Right && lo <= body.X) { body.X = hi; }
        else if (step < 0 && lo < body.Right && lo > body.X && hi >= body.Right) { body.X = lo - body.W; }
    }

    /// <summary>Whether the body would be standing on something if it moved one pixel down.</summary>
    public static bool IsGrounded(RectF body, IReadOnlyList<Surface> surfaces, float roomH, float lip)
    {
        var probe = body;
        probe.Y += 1;
        if (probe.Bottom >= roomH)
        {
            return true;
        }

        // Surface tops are read at the probe's center, the same way ResolveY reads them.
        var feet = probe.X + probe.W / 2f;
        foreach (var surface in surfaces)
        {
            if (surface.Ceiling || probe.Right <= surface.SpanLo || probe.X >= surface.SpanHi)
            {
                continue;
            }

            var x = Math.Clamp(feet, surface.SpanLo, surface.SpanHi);
            var top = surface.TopAt(x);

            const float SkimCap = 3f;
            if (probe.Bottom >= top && probe.Bottom <= top + SkimCap)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A solid thing the player can stand on or be blocked by: a barrier, a ledge or platform,
    /// or a heightfield-backed piece of terrain.
    /// </summary>
    public readonly struct Surface
    {
        /// <summary>Horizontal extent.</summary>
        public readonly float SpanLo, SpanHi;

        /// <summary>Top edge; for a heightfield, the highest point of its surface.</summary>
        public readonly float Top;

        /// <summary>Bottom edge; for a heightfield, the lowest point of its underside.</summary>
        public readonly float Bottom;

        /// <summary>Whether the body can stand on this, rather than only being blocked by it.</summary>
        public readonly bool Mountable;

        /// <summary>Whether this is the level's floor.</summary>
        public readonly bool Grounded;

        /// <summary>Whether this is the level's ceiling.</summary>
        public readonly bool Ceiling;

        /// <summary>How far this surface moved along X this frame (a moving platform's step); zero when still.</summary>
        public readonly float StepX;

        /// <summary>The heightfield this surface wraps, if any.</summary>
        private readonly LandMass? _land;

        public Surface(float lo, float hi, float top, float bottom, bool mountable, bool grounded, bool ceiling, float stepX, LandMass? land = null)
        {
            SpanLo = lo;
            SpanHi = hi;
            Top = top;
            Bottom = bottom;
            Mountable = mountable;
            Grounded = grounded;
            Ceiling = ceiling;
            StepX = stepX;
            _land = land;
        }

        public static Surface Barrier(RectF r) => new(r.X, r.Right, r.Y, r.Bottom, false, false, false, default, default);

        public static Surface Ledge(RectF r, float stepX = default) => new(r.X, r.Right, r.Y, r.Bottom, true, false, false, stepX, default);

        /// <summary>A mountable surface backed by a heightfield <see cref="LandMass"/>, spanning its
        /// extent and taking its floor and ceiling flags.</summary>
        public static Surface Land(LandMass lm, float stepX = default)
            => new(lm.X, lm.X + lm.W, lm.TopExtent, lm.BottomExtent, true, lm.Grounded, lm.Ceiling, stepX, lm);

        /// <summary>Whether this surface wraps a heightfield.</summary>
        public bool Heightfield => _land != null;
        public float TopAt(float x) => _land == null ? Top : _land.SurfaceAt(x);
        public float BottomAt(float x) => _land == null ? Bottom : _land.BottomAt(x);
    }
}
