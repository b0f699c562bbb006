/*
 * Every routine here draws only through a caller-supplied rect callback taking x, y, width, height
 * and color, so any backend that fills axis-aligned rectangles can render it. Shapes are broken
 * into one-pixel-tall horizontal spans, or single pixels for lines and outlines. Clip returns a
 * new callback that trims each span to a region, so passing it to any routine confines that
 * routine's drawing. Window-wide effects assume a fixed WinW by WinH surface. The routines share
 * no state.
 */
using System;
using Microsoft.Xna.Framework;

namespace Scroller;

/// <summary>
/// Pixel-art rendering kit: value ramps, lighting, scanlines, frames. The Rect
/// delegate is the build's primitive; everything else composes on top of it.
/// </summary>
public static class ArtKit
{
    public const int WinW = 592, WinH = 420;

    /// <summary>light · mid · dark shades of a base color (light from above).</summary>
    public readonly struct Ramp
    {
        public readonly Color Lit, Mid, Dark;
        public Ramp(Color lit, Color mid, Color dark) { Lit = lit; Mid = mid; Dark = dark; }
    }

    /// <summary>
    /// By default Lit blends the base 30% toward white and Dark 42% toward black; a channel of 100
    /// becomes about 146 lit and about 58 dark.
    /// </summary>
    public static Ramp Shade(Color baseColor, float light = 0.30f, float shadow = 0.42f)
        => new(Color.Lerp(baseColor, Color.White, light), baseColor, Color.Lerp(baseColor, Color.Black, shadow));

    /// <summary>Vertical gradient background across the whole window.</summary>
    public static void Background(Action<int, int, int, int, Color> rect, Color top, Color bottom)
    {
        // One span per row with t = y / WinH, so the last row reaches 419/420 of the way to the
        // bottom color, never exactly bottom.
        for (int y = 0; y < WinH; y++)
            rect(0, y, WinW, 1, Color.Lerp(top, bottom, y / (float)WinH));
    }

    /// <summary>Soft edge darkening that pulls the eye to the middle.</summary>
    public static void Vignette(Action<int, int, int, int, Color> rect, float strength = 0.5f)
    {
        // With a 592 by 420 window the band is 420 / 6 = 70 pixels deep on every edge.
        int band = Math.Min(WinW, WinH) / 6;
        for (int i = 0; i < band; i++)
        {
            // Multiplying a Color by a float scales every channel including alpha, so opacity
            // falls linearly from strength at the edge to near zero at the band's inner end.
            var c = new Color(0, 0, 0) * (strength * (1f - i / (float)band));
            // The top strip is drawn at 70% of the other edges, and corners get two overlapping
            // strips and so darken more.
            rect(0, i, WinW, 1, c * 0.7f);
            rect(0, WinH - 1 - i, WinW, 1, c);
            rect(i, 0, 1, WinH, c);
            rect(WinW - 1 - i, 0, 1, WinH, c);
        }
    }

    /// <summary>Clip a draw region: returns a wrapper that intersects rects.</summary>
    public static Action<int, int, int, int, Color> Clip(Action<int, int, int, int, Color> rect, Rectangle region)
        => (x, y, w, h, c) =>
        {
            // The span is intersected with the region; an empty intersection draws nothing instead
            // of passing a zero or negative size on.
            int x0 = Math.Max(x, region.Left), y0 = Math.Max(y, region.Top);
            int x1 = Math.Min(x + w, region.Right), y1 = Math.Min(y + h, region.Bottom);
            if (x1 > x0 && y1 > y0) rect(x0, y0, x1 - x0, y1 - y0, c);
        };

    public static void FillCircle(Action<int, int, int, int, Color> rect, int cx, int cy, int r, Color c)
    {
        for (int dy = -r; dy <= r; dy++)
        {
            // Half-width comes from Pythagoras and is truncated; the span covers cx - half to cx +
            // half - 1, and the top and bottom rows have width 0.
            int half = (int)MathF.Sqrt(r * r - dy * dy);
            rect(cx - half, cy + dy, 2 * half, 1, c);
        }
    }

    public static void FillEllipse(Action<int, int, int, int, Color> rect, int cx, int cy, int rx, int ry, Color c)
    {
        // Zero or negative radii return early, which also keeps t = dy / ry from dividing by zero.
        if (rx <= 0 || ry <= 0) return;
        for (int dy = -ry; dy <= ry; dy++)
        {
            float t = dy / (float)ry;
            int half = (int)(rx * MathF.Sqrt(1f - t * t));
            rect(cx - half, cy + dy, 2 * half, 1, c);
        }
    }

    public static void FillEllipseV(Action<int, int, int, int, Color> rect, int cx, int cy, int rx, int ry,
        Color top, Color bot)
    {
        if (rx <= 0 || ry <= 0) return;
        for (int dy = -ry; dy <= ry; dy++)
        {
            float t = dy / (float)ry;
            int half = (int)(rx * MathF.Sqrt(1f - t * t));
            // Color runs from top at the first row to bot at the last, since (dy + ry) / (2 * ry)
            // goes from 0 to 1.
            rect(cx - half, cy + dy, 2 * half, 1, Color.Lerp(top, bot, (dy + ry) / (float)(2 * ry)));
        }
    }

    /// <summary>Quad with vertical color gradient (per-scanline), for dish curvature.</summary>
    public static void FillQuad(Action<int, int, int, int, Color> rect,
        int topY, int botY, int tlx, int trx, int blx, int brx, Color top, Color bot)
    {
        for (int y = topY; y < botY; y++)
        {
            // The loop runs only when botY > topY, so the divisor is positive; t never reaches 1,
            // so bot is never fully reached.
            float t = (y - topY) / (float)(botY - topY);
            int lx = (int)(tlx + (blx - tlx) * t), rx = (int)(trx + (brx - trx) * t);
            rect(lx, y, rx - lx, 1, Color.Lerp(top, bot, t));
        }
    }

    public static void Line(Action<int, int, int, int, Color> rect, int x0, int y0, int x1, int y1, Color c)
    {
        int dx = Math.Abs(x1 - x0), dy = Math.Abs(y1 - y0);
        // Integer Bresenham: err tracks the distance from the ideal line, and each step advances
        // x, y or both.
        int sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1, err = dx - dy;
        while (true)
        {
            // Both endpoints are plotted, one 1x1 call per pixel.
            rect(x0, y0, 1, 1, c);
            if (x0 == x1 && y0 == y1) break;
            int e2 = 2 * err;
            if (e2 > -dy) { err -= dy; x0 += sx; }
            if (e2 < dx) { err += dx; y0 += sy; }
        }
    }

    /// <summary>Outline-only ellipse with adjustable vertical squash.</summary>
    public static void CircleOutline(Action<int, int, int, int, Color> rect, int cx, int cy, int r, Color c, float squash = 1f)
    {
        // 45 samples, one every 8 degrees, drawn as 2x2 dots, so large radii leave visible gaps.
        for (int deg = 0; deg < 360; deg += 8)
        {
            double rad = deg * Math.PI / 180.0;
            rect(cx + (int)(Math.Cos(rad) * r), cy + (int)(Math.Sin(rad) * r * squash), 2, 2, c);
        }
    }

    /// <summary>Soft glow: concentric fading ellipses.</summary>
    public static void Soft(Action<int, int, int, int, Color> rect, int cx, int cy, int rx, int ry, Color c, int layers, float a)
    {
        // The alpha factor is applied once; layers then go from the largest ellipse to the
        // smallest, so overlapping fills stack toward the center, and a layers below 1 draws
        // nothing.
        var pc = c * a;
        for (int l = layers; l >= 1; l--)
            FillEllipse(rect, cx, cy, Math.Max(1, rx * l / layers), Math.Max(1, ry * l / layers), pc);
    }

    // ---- pixel text ----
    public static void Text(Action<int, int, int, int, Color> rect, string s, int x, int y, int scale, Color c)
        => PixelText.Draw(rect, s, x, y, scale, c);

    /// <summary>
    /// Centering subtracts half the text width measured at the same scale.
    /// </summary>
    public static void TextCentered(Action<int, int, int, int, Color> rect, string s, int cx, int y, int scale, Color c)
        => PixelText.Draw(rect, s, cx - PixelText.Width(s, scale) / 2, y, scale, c);
}
