/*
 * Draws two fixed 800×480 room scenes (a workshop and a cantina) and a framed placeholder panel,
 * entirely through a caller-supplied callback that fills one solid rectangle per call. Each public
 * Draw method calls private layer methods back to front, so each later call paints over the
 * earlier ones. Circles, ellipses, quads, triangles and gradients are built from one-pixel-high
 * rows, and lines from single pixels, all sent through that same callback. The public hotspot
 * rectangles share the scene's coordinate space. DrawTableItems reads ManualHotspot's origin to
 * place the manual, while the other hotspots are only matched to their art by hand.
 */
using Microsoft.Xna.Framework;
using System;

namespace Scroller;

public static class RoomArt
{
    /// <summary>
    /// Canvas size. The full-width gradient, vignette and floor loops run to exactly these bounds,
    /// while prop positions are hard-coded pixels that do not scale with them.
    /// </summary>
    public const int W = 800, H = 480;

    /// <summary>
    /// Palette entries are fixed RGB. Elsewhere a Color is often multiplied by a float, which in
    /// MonoGame scales all four channels, alpha included, to give a dimmer, partly transparent
    /// tint.
    /// </summary>
    static readonly Color Gold    = new(245, 206, 110);
    static readonly Color Ink     = new(238, 224, 196);
    static readonly Color InkDim  = new(150, 132, 104);

    static readonly Color WallDk  = new(26, 28, 36);
    static readonly Color Wall    = new(40, 44, 56);
    static readonly Color Seam    = new(18, 20, 26);
    static readonly Color PanelDk = new(34, 38, 50);
    static readonly Color Panel   = new(54, 60, 76);
    static readonly Color PanelHi = new(86, 96, 118);
    static readonly Color Steel   = new(96, 104, 122);
    static readonly Color SteelDk = new(58, 64, 78);
    static readonly Color SteelHi = new(150, 162, 186);
    static readonly Color TopDk   = new(64, 72, 90);
    static readonly Color TopMid  = new(96, 106, 128);
    static readonly Color TopHi   = new(150, 164, 190);
    static readonly Color Cyan    = new(96, 216, 240);
    static readonly Color CyanDim = new(34, 104, 130);
    static readonly Color Warn    = new(255, 150, 70);
    static readonly Color LampWarm= new(255, 238, 196);

    static readonly Color DuskTop = new(74, 54, 98);
    static readonly Color DuskLow = new(236, 150, 82);
    static readonly Color Sun     = new(255, 228, 170);
    static readonly Color Sand    = new(198, 152, 100);
    static readonly Color SandDk  = new(168, 124, 80);
    static readonly Color SandSh  = new(120, 86, 58);
    static readonly Color ShedLit = new(128, 124, 132);
    static readonly Color ShedDk  = new(72, 70, 82);
    static readonly Color ShedRoof= new(150, 146, 156);

    static readonly Color SkinLit = new(222, 172, 134);
    static readonly Color Skin    = new(194, 144, 108);
    static readonly Color SkinSh  = new(150, 104, 76);
    static readonly Color SkinDk  = new(112, 78, 56);
    static readonly Color HairDk  = new(34, 26, 24);
    static readonly Color Hair    = new(58, 42, 36);
    static readonly Color BarWood = new(74, 50, 34);
    static readonly Color BarWoodHi = new(112, 78, 50);
    static readonly Color EyeWhite= new(228, 224, 214);
    static readonly Color Iris    = new(96, 70, 48);

    static readonly Color Adobe   = new(64, 44, 34);
    static readonly Color AdobeDk = new(44, 30, 24);
    static readonly Color AdobeHi = new(88, 62, 46);
    static readonly Color ShelfWood   = new(96, 64, 42);
    static readonly Color ShelfWoodHi = new(134, 94, 60);
    static readonly Color ShelfWoodDk = new(56, 36, 24);

    static readonly Color Bandana = new(120, 124, 80);
    static readonly Color BandanaHi = new(158, 162, 108);
    static readonly Color BandanaDk = new(78, 82, 50);
    static readonly Color Beard   = new(60, 42, 32);
    static readonly Color BeardHi = new(86, 60, 44);
    static readonly Color Shirt   = new(84, 104, 122);
    static readonly Color ShirtHi = new(120, 142, 162);
    static readonly Color ShirtDk = new(52, 66, 82);
    static readonly Color Apron   = new(98, 62, 40);
    static readonly Color ApronHi = new(128, 86, 54);
    static readonly Color ApronDk = new(62, 38, 24);
    static readonly Color Glass   = new(150, 200, 196);

    /// <summary>
    /// ChairHotspot spans x 300–500 and y 300–480, from the backrest top to the bottom edge.
    /// LockerHotspot (x 2–84, y 244–444) surrounds the locker from DrawLocker with a few pixels of
    /// margin. Nothing links the two, so moving one means moving the other by hand.
    /// </summary>
    public static readonly Rectangle ChairHotspot  = new(300, 300, 200, 180);
    public static readonly Rectangle ManualHotspot = new(214, 250, 70, 34);
    public static readonly Rectangle LockerHotspot = new(2, 244, 82, 200);

    /// <summary>
    /// Tabletop trapezoid: the back edge at y 214 runs from x 200 to 600, and the front edge at y
    /// 300 from 132 to 668. FillQuad and the stripe loop in DrawTable both interpolate between
    /// these.
    /// </summary>
    const int Ttop = 214, Tbot = 300, Bl = 200, Br = 600, Fl = 132, Fr = 668;

    /// <summary>
    /// The order is layering. The background goes first, and the atmosphere pass darkens everything
    /// drawn before it. The title comes after the atmosphere so the top vignette rows do not dim
    /// it.
    /// </summary>
    public static void DrawWorkshop(Action<int, int, int, int, Color> rect)
    {
        DrawBackground(rect);
        DrawLocker(rect);
        DrawTable(rect);
        DrawTableItems(rect);
        DrawChair(rect);
        DrawAtmosphere(rect);
        Center(rect, "WORK SHOP", 400, 10, 2, Gold);
    }

    static void DrawLocker(Action<int, int, int, int, Color> rect)
    {
        // by is the locker's bottom edge (252 + 178 = 430), and midx is its centre seam (8 + 35 =
        // 43).
        int lx = 8, ly = 252, lw = 70, lh = 178, midx = lx + lw / 2, by = ly + lh;
        // The shadow is drawn before the body so the cabinet covers its upper half.
        FillEllipse(rect, midx, by + 7, lw / 2 + 10, 9, new Color(0, 0, 0) * 0.38f);
        rect(lx - 3, ly - 5, lw + 6, lh + 9, SteelDk);
        rect(lx, ly, lw, lh, Panel);
        rect(lx - 3, ly - 5, lw + 6, 4, Steel);
        rect(lx - 3, ly - 5, lw + 6, 2, SteelHi);
        rect(lx, ly, 3, lh, PanelHi * 0.5f);
        rect(lx + lw - 3, ly, 3, lh, SteelDk);
        rect(midx - 1, ly + 6, 2, lh - 12, SteelDk);
        // Two door insets, each 35 − 9 = 26 px wide: the left one spans x 13–39 and the right x
        // 47–73, leaving the centre seam at 42–44 showing between them.
        for (int side = 0; side < 2; side++)
        {
            int dx = side == 0 ? lx + 5 : midx + 4, dw = lw / 2 - 9;
            rect(dx, ly + 10, dw, lh - 20, PanelDk);
            rect(dx, ly + 10, dw, 2, PanelHi * 0.35f);
            rect(dx, ly + 10, 2, lh - 20, PanelHi * 0.28f);
            // Three vent slats per door, 5 px apart, starting 10 px below the inset's top.
            for (int sj = 0; sj < 3; sj++) rect(dx + 4, ly + 20 + sj * 5, dw - 8, 2, SteelDk);
        }
        // The handles are centred vertically at ly + 89 = 341 and run from 327 to 355 on either
        // side of the seam.
        rect(midx - 9, ly + lh / 2 - 14, 3, 28, SteelHi);
        rect(midx - 9, ly + lh / 2 - 14, 3, 3, Steel);
        rect(midx + 6, ly + lh / 2 - 14, 3, 28, SteelHi);
        rect(midx + 6, ly + lh / 2 - 14, 3, 3, Steel);
        rect(lx + 4, by, 12, 6, SteelDk);
        rect(lx + lw - 16, by, 12, 6, SteelDk);
        rect(lx + 9, ly + 4, 20, 5, new Color(24, 70, 92));
        rect(lx + 9, ly + 4, 20, 2, Cyan * 0.8f);
        FillCircle(rect, lx + lw - 12, ly + 8, 2, Cyan);
    }

    static void DrawBackground(Action<int, int, int, int, Color> rect)
    {
        // A vertical wall gradient, one row per call. The fraction yy/230 is clamped, so every row
        // from 230 down is plain Wall.
        for (int yy = 0; yy < H; yy++) rect(0, yy, W, 1, Color.Lerp(WallDk, Wall, MathHelper.Clamp(yy / 230f, 0f, 1f)));
        // Seams every 96 px from x 40, at 40, 136 … 712, which makes eight. They stop at y 232,
        // the bottom of the rail drawn at 226.
        for (int xx = 40; xx < W; xx += 96) rect(xx, 0, 2, 232, Seam);
        for (int xx = 40; xx < W; xx += 96) rect(xx + 2, 0, 1, 232, PanelHi * 0.25f);
        rect(0, 226, W, 6, SteelDk);
        rect(0, 226, W, 2, PanelHi * 0.4f);

        // The window interior spans x 296–504 and y 34–154. The frame is 6 px larger on each side.
        int vx = 296, vy = 34, vw = 208, vh = 120;
        rect(vx - 6, vy - 6, vw + 12, vh + 12, SteelDk);
        rect(vx - 6, vy - 6, vw + 12, 3, SteelHi);
        // Inner clips each rectangle to the window interior and drops empty intersections. Because
        // it is passed in place of rect to FillCircle and FillEllipse, their rows are clipped too.
        // For example, the dune centred at vx + 28 with rx 84 would reach x 240, but it is cut at
        // 296.
        Action<int, int, int, int, Color> Inner = (x, y, w, h, c) =>
        {
            int l = Math.Max(x, vx), t = Math.Max(y, vy), r = Math.Min(x + w, vx + vw), bo = Math.Min(y + h, vy + vh);
            if (r > l && bo > t) rect(l, t, r - l, bo - t, c);
        };
        // The horizon is at y 98. Sky rows 34–97 lerp from DuskTop toward DuskLow, and the last
        // row reaches 63/64 of the way.
        int horizon = vy + 64;
        for (int yy = vy; yy < horizon; yy++) Inner(vx, yy, vw, 1, Color.Lerp(DuskTop, DuskLow, (yy - vy) / (float)(horizon - vy)));
        // The faint glow goes first and the solid sun second. The sun's lower edge reaches horizon
        // + 5, but the sand rows drawn next cover everything below the horizon, so it appears half
        // set.
        FillCircle(Inner, vx + 60, horizon - 6, 20, Sun * 0.28f);
        FillCircle(Inner, vx + 60, horizon - 8, 13, Sun);
        for (int yy = horizon; yy < vy + vh; yy++) Inner(vx, yy, vw, 1, Color.Lerp(SandDk, SandSh, (yy - horizon) / (float)(vy + vh - horizon)));
        FillEllipse(Inner, vx + 28, horizon + 8, 84, 18, SandDk);
        FillEllipse(Inner, vx + 168, horizon + 12, 92, 22, new Color(176, 130, 84));
        Inner(vx, horizon, vw, 1, new Color(120, 82, 54));
        // The shed base sits at y 132, and the walls rise 32 px to y 100. The left 38 px are lit
        // and the right 26 px stay dark.
        int shx = vx + 118, shy = horizon + 34, shw = 64, shh = 32;
        Inner(shx, shy - shh, shw, shh, ShedDk);
        Inner(shx, shy - shh, shw - 26, shh, ShedLit);
        // Eleven slats, 6 px apart, cover offsets 0–60 of the 64-px wall.
        for (int slat = 0; slat < 11; slat++) Inner(shx + slat * 6, shy - shh, 1, shh, ShedDk);
        Inner(shx - 4, shy - shh - 7, shw + 10, 8, ShedRoof);
        Inner(shx - 4, shy - shh - 7, shw + 10, 2, SteelHi);
        Inner(shx + shw - 16, shy - 16, 11, 16, new Color(38, 36, 44));
        Inner(shx + 10, shy - 14, 8, 8, new Color(70, 130, 150));
        Inner(shx + shw / 2, shy - shh - 14, 2, 12, ShedDk);
        FillCircle(Inner, shx + shw / 2 + 1, shy - shh - 14, 2, Cyan);
        // The mullions use rect, not Inner, so they cross the frame edge and sit on top of the
        // whole view.
        rect(vx + vw / 2 - 2, vy, 4, vh, SteelDk);
        rect(vx, vy + vh / 2 - 1, vw, 2, SteelDk);

        Shelf(rect, 70, 150, 150); Bin(rect, 86, 116); Coil(rect, 150, 132);
        Cog(rect, 196, 138, 9);
        Shelf(rect, 588, 150, 150); Bin(rect, 600, 116); Cog(rect, 666, 132, 11);
        rect(700, 124, 10, 20, Steel);

        rect(150, 0, 5, 150, SteelDk); rect(150, 0, 2, 150, PanelHi * 0.3f);
        rect(650, 0, 5, 130, SteelDk);
        for (int ra = 0; ra < 5; ra++) Line2(rect, 250 + ra * 2, 0, 250 + ra * 2, 40 + ra * 4, SteelDk);
    }

    static void Shelf(Action<int, int, int, int, Color> rect, int x, int y, int w)
    {
        // A shelf is a 6-px steel strip with a 2-px highlight, a 3-px underside shadow and two
        // small brackets.
        rect(x, y, w, 6, Steel); rect(x, y, w, 2, SteelHi); rect(x, y + 6, w, 3, SteelDk);
        rect(x + 4, y - 1, 3, 2, SteelDk); rect(x + w - 7, y - 1, 3, 2, SteelDk);
    }
    static void Bin(Action<int, int, int, int, Color> rect, int x, int y)
    {
        rect(x, y, 26, 26, Panel); rect(x, y, 26, 3, PanelHi); rect(x + 6, y + 10, 14, 4, CyanDim);
    }
    static void Coil(Action<int, int, int, int, Color> rect, int x, int y)
    { FillCircle(rect, x, y, 10, SteelDk); FillCircle(rect, x, y, 7, Steel); FillCircle(rect, x, y, 3, SteelDk); }
    static void Cog(Action<int, int, int, int, Color> rect, int x, int y, int r)
    {
        // Six 4×4 teeth at 60° steps on radius r, each offset by −2 so it is centred. With r = 9,
        // the tooth at 60° lands at (+4, +7) after the int truncation of 4.5 and 7.79.
        for (int a = 0; a < 6; a++)
        {
            double ang = a * Math.PI / 3;
            rect(x + (int)(Math.Cos(ang) * r) - 2, y + (int)(Math.Sin(ang) * r) - 2, 4, 4, SteelDk);
        }
        FillCircle(rect, x, y, r - 2, SteelDk); FillCircle(rect, x, y, r - 4, Steel); FillCircle(rect, x, y, 2, SteelDk);
    }

    static void DrawTable(Action<int, int, int, int, Color> rect)
    {
        // The floor shadow goes first so the legs and crossbar cover it.
        FillEllipse(rect, 400, 430, 320, 44, new Color(0, 0, 0) * 0.30f);
        // The back legs are drawn before the tabletop so the top overlaps them.
        rect(206, 244, 12, 150, SteelDk); rect(582, 244, 12, 150, SteelDk);
        rect(138, Tbot, 16, 150, Steel); rect(138, Tbot, 4, 150, SteelHi);
        rect(646, Tbot, 16, 150, Steel); rect(646, Tbot, 4, 150, SteelHi);
        rect(142, 396, 516, 10, SteelDk); rect(144, 398, 512, 8, Steel);
        Cog(rect, 300, 430, 12);
        rect(440, 420, 60, 16, SteelDk); rect(440, 420, 60, 3, Steel);
        // The top shades from TopDk at the back edge to TopMid at the front.
        FillQuad(rect, Ttop, Tbot, Bl, Br, Fl, Fr, TopDk, TopMid);
        rect(Fl, Tbot, Fr - Fl, 16, SteelDk); rect(Fl, Tbot, Fr - Fl, 3, TopHi);
        rect(Fl, 314, Fr - Fl, 2, new Color(0, 0, 0) * 0.4f);
        Line2(rect, 230, 220, 172, 296, SteelDk);
        Line2(rect, 570, 220, 628, 296, SteelDk);
        for (int k = 0; k < 5; k++)
        {
            // Stripes at y 226, 242, 258, 274 and 290. p is the fraction down the top, and each
            // end is inset 30 px from the slanted edge. For k = 0, p = 12/86 ≈ 0.14, which gives
            // lx = 190 + 30 = 220 and rx = 609 − 30 = 579. The alpha alternates between 0.12 and
            // 0.16.
            int yy = 226 + k * 16; float p = (yy - Ttop) / (float)(Tbot - Ttop);
            int lx = (int)(Bl + (Fl - Bl) * p) + 30, rx = (int)(Br + (Fr - Br) * p) - 30;
            rect(lx, yy, rx - lx, 1, SteelHi * (0.12f + 0.04f * (k % 2)));
        }
    }

    static void DrawTableItems(Action<int, int, int, int, Color> rect)
    {
        // Twenty-two nested ellipses, each at 5% lamp colour, make a pool of light. The layers
        // stack, so the centre is painted 22 times and the rim once.
        for (int r = 22; r >= 1; r--) FillEllipse(rect, 400, 266, r * 8, (int)(r * 3.6f), LampWarm * 0.05f);
        // The engine block is 96×34, with its top-left corner at (352, 250).
        int a = 352, ary = 250;
        rect(a, ary, 96, 34, Steel); rect(a, ary, 96, 4, SteelHi); rect(a, ary + 30, 96, 4, SteelDk);
        for (int i = 0; i < 4; i++) rect(a + 12 + i * 20, ary, 3, 34, SteelDk);
        rect(a + 96, ary + 4, 10, 26, SteelDk);
        // The nozzle flare is built from eight columns, each 1 px further right and 1 px taller.
        // Its top rises by half a pixel per column through the integer i/2.
        for (int i = 0; i < 8; i++) rect(a + 106 + i, ary + 2 - i / 2, 4, 30 + i, new Color(70, 78, 96));
        FillCircle(rect, a + 6, ary + 17, 10, CyanDim);
        FillCircle(rect, a + 6, ary + 17, 6, Cyan);
        FillCircle(rect, a + 6, ary + 17, 3, Color.White);

        int nx = 250, ny = 268;
        rect(nx, ny, 44, 26, new Color(40, 96, 70)); rect(nx, ny, 44, 2, new Color(80, 170, 120));
        for (int i = 0; i < 3; i++) Line2(rect, nx + 4, ny + 6 + i * 6, nx + 40, ny + 6 + i * 6, new Color(150, 210, 90));
        rect(nx + 8, ny + 8, 8, 8, new Color(20, 24, 28));
        rect(nx + 26, ny + 14, 6, 6, Warn);

        // The manual is placed from ManualHotspot's origin so art and hotspot move together. Its
        // two labels sit at ty + 38 and ty + 50, below the hotspot's 34-px height.
        int tx = ManualHotspot.X, ty = ManualHotspot.Y;
        // The solid dark screen is drawn first and a translucent teal wash over it.
        rect(tx, ty, 56, 34, SteelDk); rect(tx + 3, ty + 3, 50, 24, new Color(24, 70, 92)); rect(tx + 3, ty + 3, 50, 24, new Color(40, 120, 150) * 0.6f);
        for (int i = 0; i < 3; i++) rect(tx + 8, ty + 8 + i * 6, 30 + i * 4, 2, Cyan * 0.8f);
        PixelText.Draw(rect, "BUILDING", tx + 6, ty + 38, 1, Cyan);
        PixelText.Draw(rect, "MANUAL", tx + 12, ty + 50, 1, Cyan);

        rect(520, 276, 40, 6, Steel); rect(520, 276, 40, 2, SteelHi);
        FillCircle(rect, 520, 278, 6, Steel); FillCircle(rect, 520, 278, 3, SteelDk);
        rect(566, 268, 6, 20, SteelDk); FillCircle(rect, 569, 268, 3, Warn); FillCircle(rect, 569, 266, 1, Color.White);
        rect(566, 260, 1, 1, Warn); rect(572, 256, 1, 1, new Color(255, 220, 150)); rect(575, 262, 1, 1, Warn);
        Coil(rect, 600, 282);
        FillCircle(rect, 320, 288, 4, Cyan); FillCircle(rect, 470, 290, 3, Warn);

        int mx = 400, my = 252;
        rect(mx - 5, my, 10, 6, CyanDim); rect(mx - 5, my, 10, 2, Cyan);
        // Sixteen beam dashes every 4 px above the emitter, from y 248 up to 188. Their alpha
        // fades from 0.16 to 0.04.
        for (int s = 0; s < 16; s++) rect(mx - 1, my - 4 - s * 4, 3, 2, Cyan * (0.16f - s * 0.008f));
        // The hologram's centre sits 70 px above the emitter, at y 182.
        int hy = my - 70;
        // CircleOutline halves its vertical radius, so these rings read as flattened ellipses.
        CircleOutline(rect, mx, hy, 26, Cyan * 0.7f);
        CircleOutline(rect, mx, hy, 16, Cyan * 0.7f);
        Line2(rect, mx - 30, hy, mx + 30, hy, Cyan * 0.4f);
        Line2(rect, mx, hy - 16, mx, hy + 16, Cyan * 0.4f);
        for (int i = 0; i < 3; i++) rect(mx + 30, hy - 10 + i * 8, 14, 2, Cyan * 0.45f);
        PixelText.Draw(rect, "ENGINE MK4", mx - 22, hy - 40, 1, Cyan * 0.8f);

        // The lamp is a base at (248, 230) and a post up to y 186, with a diagonal arm from the
        // post top to the shade at (400, 150).
        int lx = 248, lby = 230;
        rect(lx - 8, lby, 18, 8, SteelDk); rect(lx - 8, lby, 18, 2, SteelHi);
        rect(lx - 2, lby - 44, 5, 46, Steel); rect(lx - 2, lby - 44, 2, 46, SteelHi);
        FillCircle(rect, lx, lby - 44, 4, SteelHi);
        Line2(rect, lx, lby - 44, 398, 150, Steel); Line2(rect, lx + 1, lby - 43, 399, 151, SteelDk);
        int sx = 400, sy = 150;
        rect(sx - 15, sy - 9, 30, 9, SteelDk); rect(sx - 15, sy - 9, 30, 3, SteelHi);
        // Six strips under the shade. Each shifts 2 px right and narrows 4 px, so it stays
        // centred, while its colour steps from SteelDk toward LampWarm.
        for (int k = 0; k < 6; k++) rect(sx - 13 + k * 2, sy, 26 - k * 4, 4, Color.Lerp(SteelDk, LampWarm, k / 5f));
        rect(sx - 11, sy + 4, 22, 4, new Color(255, 252, 240));
        // A light cone of 24 bands, each 4 px tall and 4 px wider per side than the last. Alpha
        // drops from 0.07 to about 0.015, and the last band, at y 250, is 200 px wide.
        for (int k = 0; k < 24; k++)
        { int ly = sy + 8 + k * 4; int half = 8 + k * 4; rect(sx - half, ly, half * 2, 4, LampWarm * (0.07f - k * 0.0024f)); }
    }

    static void DrawChair(Action<int, int, int, int, Color> rect)
    {
        // The chair is centred on x 400. Its backrest top at y 300 matches ChairHotspot's top
        // edge.
        int ccx = 400;
        FillEllipse(rect, ccx, 470, 96, 22, new Color(0, 0, 0) * 0.4f);
        FillEllipse(rect, ccx, 462, 70, 14, SteelDk);
        FillEllipse(rect, ccx, 458, 60, 11, Steel);
        rect(ccx - 60, 456, 120, 2, SteelHi);
        rect(ccx - 12, 392, 24, 70, SteelDk);
        rect(ccx - 12, 392, 6, 70, Steel);
        FillEllipse(rect, ccx, 392, 86, 22, new Color(44, 48, 60));
        FillEllipse(rect, ccx, 388, 84, 20, new Color(64, 70, 86));
        rect(ccx - 84, 386, 168, 3, PanelHi);
        int by = 300, bw = 150, bh = 92;
        rect(ccx - bw / 2 - 6, by - 6, bw + 12, bh + 12, SteelDk);
        rect(ccx - bw / 2, by, bw, bh, new Color(50, 56, 70));
        rect(ccx - bw / 2, by, bw, 4, PanelHi);
        // Three cushion ribs at y 316, 338 and 360 inside the 92-px-tall back.
        for (int k = 0; k < 3; k++) rect(ccx - bw / 2 + 8, by + 16 + k * 22, bw - 16, 10, new Color(40, 45, 58));
        rect(ccx - 3, by + 8, 6, bh - 16, Cyan * 0.8f);
        // The side rails are drawn last so they cover the frame's left and right edges.
        rect(ccx - bw / 2 - 6, by - 6, 6, bh + 12, Steel);
        rect(ccx + bw / 2, by - 6, 6, bh + 12, Steel);
    }

    static void DrawAtmosphere(Action<int, int, int, int, Color> rect)
    {
        // Thirty concentric circles of nearly transparent orange at (400, 70), radii 8 to 240.
        // Smaller circles overlap more, so the glow is strongest at the centre.
        for (int r = 30; r >= 1; r--) FillCircle(rect, 400, 70, r * 8, new Color(228, 150, 92) * 0.012f);
        // The vignette has 70 bands in from every edge. Alpha falls from 0.42 at the border to
        // 0.006 at band 69, and the top bands get only 70% of it. Corner pixels receive two
        // passes.
        for (int i = 0; i < 70; i++)
        {
            Color c = new Color(0, 0, 0) * ((1f - i / 70f) * 0.42f);
            rect(0, H - 1 - i, W, 1, c); rect(0, i, W, 1, c * 0.7f); rect(i, 0, 1, H, c); rect(W - 1 - i, 0, 1, H, c);
        }
    }

    /// <summary>
    /// The room is drawn first, then the bar top over its lower band.
    /// </summary>
    public static void DrawCantina(Action<int, int, int, int, Color> rect)
    {
        DrawCantinaRoom(rect);
        DrawBarTop(rect);
    }

    /// <summary>
    /// A framed placeholder at any rectangle. The inner area is inset 14 px, so w and h need to
    /// exceed 28 for it to show. When ih is 0 or less, the gradient loop does not run.
    /// </summary>
    public static void DrawComingSoon(Action<int, int, int, int, Color> rect, int x, int y, int w, int h)
    {
        rect(x, y, w, h, ShelfWoodDk);
        rect(x, y, w, 3, ShelfWoodHi);
        rect(x + 6, y + 6, w - 12, h - 12, ShelfWood);
        rect(x + 6, y + 6, w - 12, 2, ShelfWoodHi);

        int ix = x + 14, iy = y + 14, iw = w - 28, ih = h - 28;
        for (int yy = 0; yy < ih; yy++) rect(ix, iy + yy, iw, 1, Color.Lerp(new Color(30, 30, 42), new Color(18, 18, 26), yy / (float)ih));

        // The corner brackets are two 16×3 bars per corner, inset 6 px from the inner area.
        int brLen = 16, brTh = 3;
        Color brC = Gold;
        rect(ix + 6, iy + 6, brLen, brTh, brC);
        rect(ix + 6, iy + 6, brTh, brLen, brC);
        rect(ix + iw - 6 - brLen, iy + 6, brLen, brTh, brC);
        rect(ix + iw - 6 - brTh, iy + 6, brTh, brLen, brC);
        rect(ix + 6, iy + ih - 6 - brTh, brLen, brTh, brC);
        rect(ix + 6, iy + ih - 6 - brLen, brTh, brLen, brC);
        rect(ix + iw - 6 - brLen, iy + ih - 6 - brTh, brLen, brTh, brC);
        rect(ix + iw - 6 - brTh, iy + ih - 6 - brLen, brTh, brLen, brC);

        // The picture icon is centred horizontally and placed 24 px above the middle. The two text
        // lines sit 44 and 66 px below its centre.
        int cx = ix + iw / 2, cy = iy + ih / 2 - 24;
        int artW = 96, artH = 64;
        int ax = cx - artW / 2, ay = cy - artH / 2;
        rect(ax, ay, artW, artH, new Color(40, 44, 60));
        rect(ax, ay, artW, 2, new Color(70, 78, 100));
        rect(ax, ay, 2, artH, new Color(70, 78, 100));
        FillCircle(rect, ax + artW - 24, ay + 18, 8, new Color(122, 142, 172));
        // Two overlapping triangles standing on the icon's bottom edge suggest hills.
        Tri(rect, ax + 8, ay + artH, 36, new Color(86, 96, 120));
        Tri(rect, ax + 38, ay + artH, 46, new Color(64, 72, 92));
        rect(ax, ay + artH - 2, artW, 2, new Color(70, 78, 100));

        Center(rect, "IMAGE COMING SOON", cx, cy + 44, 2, Gold);
        Center(rect, "ART IN PROGRESS", cx, cy + 66, 1, InkDim);
    }

    /// <summary>
    /// Rows run upward from baseY, and each row is inset by width/2 × r/half on both sides, so the
    /// height is half the width. For width 36 (half 18), row 9 is inset 9 and drawn 18 wide.
    /// </summary>
    static void Tri(Action<int, int, int, int, Color> rect, int leftX, int baseY, int width, Color c)
    {
        int half = width / 2;
        for (int r = 0; r < half; r++)
        {
            int ins = (int)(width / 2f * ((float)r / half));
            rect(leftX + ins, baseY - r, width - ins * 2, 1, c);
        }
    }

    static void DrawCantinaRoom(Action<int, int, int, int, Color> rect)
    {
        // Wall gradient over the top 200 rows. Rows below that are plain Adobe.
        for (int yy = 0; yy < H; yy++) rect(0, yy, W, 1, Color.Lerp(AdobeDk, Adobe, MathHelper.Clamp(yy / 200f, 0f, 1f)));
        // Plaster seams: vertical every 84 px, horizontal at y 38, 82, 126 and 170, all stopping
        // at 214.
        for (int xx = 0; xx < W; xx += 84) rect(xx, 0, 1, 214, AdobeDk);
        for (int yy = 38; yy < 214; yy += 44) rect(0, yy, W, 1, AdobeDk);

        CantinaWindow(rect, 566, 24, 200, 118);

        // A hanging lamp: a cord, a shade and a bulb. The glow below is 20 circles of radius 13 to
        // 260 at (400, 70).
        rect(398, 0, 4, 30, new Color(36, 28, 20));
        rect(380, 28, 40, 7, new Color(64, 48, 32));
        rect(380, 28, 40, 2, new Color(128, 102, 64));
        rect(386, 34, 28, 10, new Color(52, 40, 28));
        FillCircle(rect, 400, 46, 7, new Color(255, 228, 156));
        for (int r = 20; r >= 1; r--) FillCircle(rect, 400, 70, r * 13, new Color(255, 198, 116) * 0.012f);

        // The shelf top is at y 134, and each Bottle treats its y as its base, so the bottles
        // stand on the shelf.
        CantinaShelf(rect, 24, 134, 540);
        Bottle(rect, 56, 134, new Color(150, 162, 222));
        Bottle(rect, 92, 134, new Color(206, 120, 120));
        Bottle(rect, 128, 134, new Color(120, 200, 150));
        Bottle(rect, 488, 134, new Color(214, 192, 112));
        Bottle(rect, 524, 134, new Color(176, 150, 222));
    }

    /// <summary>
    /// Uses the same clip-to-interior lambda as the workshop window. Here the sun sits on the
    /// right, at vx + 150, and the shed on the left.
    /// </summary>
    static void CantinaWindow(Action<int, int, int, int, Color> rect, int vx, int vy, int vw, int vh)
    {
        rect(vx - 6, vy - 6, vw + 12, vh + 12, ShelfWoodDk);
        rect(vx - 6, vy - 6, vw + 12, 3, ShelfWoodHi);
        Action<int, int, int, int, Color> Inner = (x, y, w, h, c) =>
        {
            int l = Math.Max(x, vx), t = Math.Max(y, vy), r = Math.Min(x + w, vx + vw), bo = Math.Min(y + h, vy + vh);
            if (r > l && bo > t) rect(l, t, r - l, bo - t, c);
        };
        int horizon = vy + 66;
        for (int yy = vy; yy < horizon; yy++) Inner(vx, yy, vw, 1, Color.Lerp(DuskTop, DuskLow, (yy - vy) / (float)(horizon - vy)));
        FillCircle(Inner, vx + 150, horizon - 6, 18, Sun * 0.30f);
        FillCircle(Inner, vx + 150, horizon - 8, 12, Sun);
        for (int yy = horizon; yy < vy + vh; yy++) Inner(vx, yy, vw, 1, Color.Lerp(SandDk, SandSh, (yy - horizon) / (float)(vy + vh - horizon)));
        FillEllipse(Inner, vx + 40, horizon + 10, 96, 20, SandDk);
        FillEllipse(Inner, vx + 170, horizon + 16, 90, 22, new Color(176, 130, 84));
        Inner(vx, horizon, vw, 1, new Color(120, 82, 54));
        int shx = vx + 26, shy = horizon + 30, shw = 52, shh = 26;
        Inner(shx, shy - shh, shw, shh, ShedDk);
        Inner(shx, shy - shh, shw - 22, shh, ShedLit);
        // Nine slats, 6 px apart, cover offsets 0–48 of the 52-px wall.
        for (int slat = 0; slat < 9; slat++) Inner(shx + slat * 6, shy - shh, 1, shh, ShedDk);
        Inner(shx - 4, shy - shh - 6, shw + 10, 7, ShedRoof);
        Inner(shx - 4, shy - shh - 6, shw + 10, 2, SteelHi);
        Inner(shx + 8, shy - 12, 7, 7, new Color(70, 130, 150));
        rect(vx + vw / 2 - 2, vy, 4, vh, ShelfWoodDk);
        rect(vx, vy + vh / 2 - 1, vw, 2, ShelfWoodDk);
    }

    static void CantinaShelf(Action<int, int, int, int, Color> rect, int x, int y, int w)
    {
        rect(x, y, w, 8, ShelfWood);
        rect(x, y, w, 2, ShelfWoodHi);
        rect(x, y + 8, w, 3, ShelfWoodDk);
    }

    static void Bottle(Action<int, int, int, int, Color> rect, int x, int y, Color c)
    {
        // dk is c scaled by 0.6 in every channel, alpha included. hi is c moved 40% of the way
        // toward white.
        Color dk = c * 0.6f, hi = Color.Lerp(c, Color.White, 0.4f);
        rect(x + 4, y - 16, 4, 8, dk);
        rect(x + 3, y - 19, 6, 3, new Color(54, 40, 28));
        rect(x, y - 38, 12, 38, c);
        rect(x, y - 38, 3, 38, hi);
        rect(x + 9, y - 38, 3, 38, dk);
    }

    static void DrawBarTop(Action<int, int, int, int, Color> rect)
    {
        // The bar top spans y 232–250 across the full width, over the wall gradient.
        rect(0, 234, W, 16, BarWood);
        rect(0, 232, W, 3, BarWoodHi);
        rect(0, 240, W, 1, new Color(58, 38, 24));
        rect(0, 246, W, 4, new Color(40, 26, 16));
    }

    static void FillQuad(Action<int, int, int, int, Color> rect, int topY, int botY, int tlx, int trx, int blx, int brx, Color top, Color bot)
    {
        // Each row interpolates the left and right x linearly from the top pair to the bottom
        // pair, and botY is exclusive. For the table, row 257 has t = 0.5, which gives l = 166 and
        // r = 634.
        for (int yy = topY; yy < botY; yy++)
        {
            float t = (yy - topY) / (float)(botY - topY);
            int l = (int)(tlx + (blx - tlx) * t), r = (int)(trx + (brx - trx) * t);
            rect(l, yy, r - l, 1, Color.Lerp(top, bot, t));
        }
    }
    static void FillCircle(Action<int, int, int, int, Color> rect, int cx, int cy, int r, Color c)
    {
        // Each row's half-width is the floor of √(r² − y²), and the row covers cx − hw to cx + hw
        // − 1. For r = 3, rows ±3 have width 0, rows ±2 and ±1 have width 4, and row 0 has width
        // 6. A negative r draws nothing.
        for (int yy = -r; yy <= r; yy++) { int hw = (int)MathF.Sqrt(r * r - yy * yy); rect(cx - hw, cy + yy, 2 * hw, 1, c); }
    }
    static void FillEllipse(Action<int, int, int, int, Color> rect, int cx, int cy, int rx, int ry, Color c)
    {
        // The guard stops the division by ry from dividing by zero and skips degenerate sizes.
        if (ry <= 0 || rx <= 0) return;
        // For rx 10 and ry 4, row 2 gives 10 × √0.75 = 8.66, which truncates to 8, so the row is
        // 16 px wide.
        for (int yy = -ry; yy <= ry; yy++) { int hw = (int)(rx * MathF.Sqrt(1f - ((float)yy / ry) * ((float)yy / ry))); rect(cx - hw, cy + yy, 2 * hw, 1, c); }
    }
    static void FillEllipseV(Action<int, int, int, int, Color> rect, int cx, int cy, int rx, int ry, Color top, Color bot)
    {
        if (ry <= 0 || rx <= 0) return;
        // The same as FillEllipse, except the colour runs from top at the upper row to bot at the
        // lower row.
        for (int yy = -ry; yy <= ry; yy++) { int hw = (int)(rx * MathF.Sqrt(1f - ((float)yy / ry) * ((float)yy / ry))); rect(cx - hw, cy + yy, 2 * hw, 1, Color.Lerp(top, bot, (yy + ry) / (2f * ry))); }
    }
    /// <summary>
    /// Draws layers nested ellipses from largest to smallest, all in the same translucent colour,
    /// so overlap brightens the centre. Math.Max keeps radii at least 1, so FillEllipse's guard
    /// never skips a layer. With rx 40 and 4 layers, the radii are 40, 30, 20 and 10.
    /// </summary>
    static void Soft(Action<int, int, int, int, Color> rect, int cx, int cy, int rx, int ry, Color c, int layers, float a)
    {
        Color q = c * a;
        for (int i = layers; i >= 1; i--) FillEllipse(rect, cx, cy, Math.Max(1, rx * i / layers), Math.Max(1, ry * i / layers), q);
    }
    /// <summary>
    /// An integer Bresenham walk. sx and sy pick the step direction, so any slope works, and both
    /// endpoints are drawn.
    /// </summary>
    static void Line2(Action<int, int, int, int, Color> rect, int x0, int y0, int x1, int y1, Color c)
    {
        int dx = Math.Abs(x1 - x0), dy = Math.Abs(y1 - y0);
        int sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1;
        int err = dx - dy;
        while (true)
        {
            rect(x0, y0, 1, 1, c);
            // The loop ends only when the walk lands exactly on the end point, which the error
            // steps guarantee.
            if (x0 == x1 && y0 == y1) break;
            int e2 = 2 * err;
            if (e2 > -dy) { err -= dy; x0 += sx; }
            if (e2 < dx) { err += dx; y0 += sy; }
        }
    }
    /// <summary>
    /// Thirty-six 2×2 dots every 10°, with the vertical radius halved. For r = 26, the dot at 90°
    /// sits 13 px below the centre.
    /// </summary>
    static void CircleOutline(Action<int, int, int, int, Color> rect, int cx, int cy, int r, Color c)
    {
        for (int deg = 0; deg < 360; deg += 10)
        {
            double ang = deg * Math.PI / 180;
            rect(cx + (int)(Math.Cos(ang) * r), cy + (int)(Math.Sin(ang) * r * 0.5), 2, 2, c);
        }
    }
    /// <summary>
    /// Shifts left by half the text's width, using integer division. A width of 35 at the given
    /// scale starts 17 px left of cx.
    /// </summary>
    static void Center(Action<int, int, int, int, Color> rect, string text, int cx, int y, int scale, Color c)
        => PixelText.Draw(rect, text, cx - PixelText.Width(text, scale) / 2, y, scale, c);
}
