using System;
using Microsoft.Xna.Framework;

namespace Scroller;

/// <summary>
/// The canteen's panel art for the BAR, AUCTION HOUSE and LEAVE tabs: 592x420 in panel coordinates
/// (ArtKit's window), drawn through the rect callback.
/// </summary>
public static class Scenes
{
    static readonly Color Gold = new(245, 206, 110), Ink = new(238, 224, 196), InkDim = new(150, 132, 104);
    static readonly Color Wood = new(96, 64, 42), WoodHi = new(134, 94, 60), WoodDk = new(56, 36, 24);

    /// <summary>The cantina room, scaled into the panel as the workshop tab scales its room.</summary>
    public static void DrawBar(Action<int, int, int, int, Color> rect)
    {
        rect(0, 0, ArtKit.WinW, ArtKit.WinH, new Color(26, 18, 14));
        float s = MathF.Min(ArtKit.WinW / (float)RoomArt.W, ArtKit.WinH / (float)RoomArt.H);
        int ox = (ArtKit.WinW - (int)(RoomArt.W * s)) / 2, oy = (ArtKit.WinH - (int)(RoomArt.H * s)) / 2;
        var clip = ArtKit.Clip(rect, new Rectangle(0, 0, ArtKit.WinW, ArtKit.WinH));
        RoomArt.DrawCantina((x, y, w, h, c) =>
        {
            int x0 = (int)MathF.Floor(x * s) + ox, y0 = (int)MathF.Floor(y * s) + oy;
            int x1 = (int)MathF.Ceiling((x + w) * s) + ox, y1 = (int)MathF.Ceiling((y + h) * s) + oy;
            clip(x0, y0, x1 - x0, y1 - y0, c);
        });
        ArtKit.TextCentered(rect, "THE BAR", ArtKit.WinW / 2, 12, 2, Gold);
        ArtKit.TextCentered(rect, "CLICK TO TALK TO OLM", ArtKit.WinW / 2, ArtKit.WinH - 20, 1, Ink);
    }

    /// <summary>The auction board on the canteen wall: lots pinned in rows under a lamp. The bottom
    /// strip stays clear for the panel's own line.</summary>
    public static void DrawAuction(Action<int, int, int, int, Color> rect)
    {
        ArtKit.Background(rect, new Color(60, 40, 30), new Color(22, 15, 12));
        ArtKit.Soft(rect, ArtKit.WinW / 2, 40, 220, 60, new Color(255, 200, 120), 6, 0.05f);
        int bx = 56, by = 70, bw = 480, bh = 290;
        var frame = ArtKit.Shade(Wood);
        rect(bx - 10, by - 10, bw + 20, bh + 20, frame.Dark);
        rect(bx - 10, by - 10, bw + 20, 4, frame.Lit);
        rect(bx, by, bw, bh, new Color(112, 82, 56));
        for (int y = by; y < by + bh; y += 7) rect(bx, y, bw, 1, new Color(100, 72, 48));
        var paper = new[] { new Color(232, 220, 190), new Color(220, 208, 170), new Color(236, 226, 206) };
        var chip = new[] { new Color(90, 150, 235), new Color(120, 200, 120), new Color(214, 120, 70), new Color(200, 190, 90) };
        for (int row = 0; row < 3; row++)
            for (int col = 0; col < 5; col++)
            {
                int i = row * 5 + col;
                int cx = bx + 18 + col * 92 + (row % 2) * 8, cy = by + 16 + row * 92 + (col % 2) * 6;
                rect(cx + 3, cy + 3, 72, 72, new Color(0, 0, 0) * 0.35f);
                rect(cx, cy, 72, 72, paper[i % paper.Length]);
                rect(cx + 8, cy + 12, 20, 20, chip[i % chip.Length]);
                for (int l = 0; l < 3; l++) rect(cx + 8, cy + 40 + l * 8, 56 - l * 12, 2, InkDim);
                rect(cx + 34, cy + 14, 30, 3, WoodDk);
                rect(cx + 34, cy + 22, 22, 3, WoodDk);
                ArtKit.FillCircle(rect, cx + 36, cy + 4, 3, new Color(200, 60, 50));
            }
        ArtKit.TextCentered(rect, "AUCTION HOUSE", ArtKit.WinW / 2, 24, 3, Gold);
        ArtKit.Vignette(rect, 0.4f);
    }

    /// <summary>The canteen door onto the dunes at dusk; the sun sinks and the dust drifts with t.</summary>
    public static void DrawLeave(Action<int, int, int, int, Color> rect, float t)
    {
        ArtKit.Background(rect, new Color(64, 44, 34), new Color(30, 20, 16));
        int dx = 196, dy = 60, dw = 200, dh = 300;
        var door = new Rectangle(dx, dy, dw, dh);
        var inside = ArtKit.Clip(rect, door);
        int horizon = dy + 170;
        for (int y = dy; y < horizon; y++)
            inside(dx, y, dw, 1, Color.Lerp(new Color(74, 54, 98), new Color(236, 150, 82), (y - dy) / (float)(horizon - dy)));
        int sunY = horizon - 18 + (int)(6f * MathF.Sin(t * 0.5f));
        ArtKit.Soft(inside, dx + 130, sunY, 44, 44, new Color(255, 228, 170), 5, 0.12f);
        ArtKit.FillCircle(inside, dx + 130, sunY, 16, new Color(255, 228, 170));
        for (int y = horizon; y < dy + dh; y++)
            inside(dx, y, dw, 1, Color.Lerp(new Color(198, 152, 100), new Color(120, 86, 58), (y - horizon) / (float)(dy + dh - horizon)));
        ArtKit.FillEllipse(inside, dx + 40, horizon + 14, 110, 20, new Color(168, 124, 80));
        for (int i = 0; i < 14; i++)
        {
            float u = (i * 37 + t * (18f + i % 5 * 6f)) % dw;
            int y = horizon + 10 + (i * 23) % (dh - 190) + (int)(3f * MathF.Sin(t * 2f + i));
            inside(dx + (int)u, y, 2, 1, new Color(236, 200, 150) * 0.8f);
        }
        var frame = ArtKit.Shade(Wood);
        rect(dx - 14, dy - 14, dw + 28, 14, frame.Mid);
        rect(dx - 14, dy - 14, dw + 28, 3, WoodHi);
        rect(dx - 14, dy, 14, dh, frame.Dark);
        rect(dx + dw, dy, 14, dh, frame.Dark);
        rect(dx - 30, dy + dh, dw + 60, 10, WoodDk);
        float sway = MathF.Sin(t * 1.6f) * 3f;
        int sx = dx + dw / 2 - 34 + (int)sway;
        ArtKit.Line(rect, dx + dw / 2 - 20, dy - 14, sx + 14, dy - 40, WoodDk);
        ArtKit.Line(rect, dx + dw / 2 + 20, dy - 14, sx + 54, dy - 40, WoodDk);
        rect(sx, dy - 52, 68, 16, WoodDk);
        ArtKit.TextCentered(rect, "EXIT", sx + 34, dy - 47, 2, Gold);
        ArtKit.TextCentered(rect, "BACK TO THE SHIP", ArtKit.WinW / 2, dy + dh + 22, 2, Ink);
        ArtKit.TextCentered(rect, "CLICK TO WALK OUT", ArtKit.WinW / 2, dy + dh + 42, 1, InkDim);
    }
}
