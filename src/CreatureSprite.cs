using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

public class CreatureSprite
{
    private sealed class Baked
    {
        public Texture2D[] Frames;
        // body-only mask per frame (white where a body pixel exists) for the flash tint
        public Texture2D[] Masks;
        public float FrameTime;
        public int ArtW, ArtH;
        public float OverflowX;
        public int FeetRow;
    }

    private readonly Dictionary<string, Baked> _kinds = new();

    public CreatureSprite(GraphicsDevice gd)
    {
        foreach (var kv in CreatureArt.All)
        {
            CreatureArt.Def d = kv.Value;
            int n = d.Frames.Length;
            var frames = new Texture2D[n];
            var masks = new Texture2D[n];
            for (int i = 0; i < n; i++)
            {
                // bake once at load
                frames[i] = PixelArt.Bake(gd, d.Frames[i], d.Palette);
                masks[i] = BakeMask(gd, d.Frames[i], d.Palette);
            }
            _kinds[kv.Key] = new Baked
            {
                Frames = frames,
                Masks = masks,
                FrameTime = d.FrameTime,
                ArtW = d.Frames[0][0].Length,
                ArtH = d.Frames[0].Length,
                OverflowX = d.OverflowX,
                FeetRow = d.FeetRow ?? d.Frames[0].Length
            };
        }
    }

    // alpha‑mask texture of one frame (white where a body pixel exists)
    private static Texture2D BakeMask(GraphicsDevice gd, string[] rows,
        Dictionary<char, Color> pal)
    {
        int h = rows.Length, w = rows[0].Length;
        var px = new Color[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                bool body = pal.TryGetValue(rows[y][x], out var c) && c.A > 0;
                px[y * w + x] = body ? Color.White : Color.Transparent;
            }
        var tex = new Texture2D(gd, w, h);
        tex.SetData(px);
        return tex;
    }

    private static string Key(EnemyKind k, bool airborne) => k switch
    {
        EnemyKind.Skitter => "skitter",
        EnemyKind.Emberfang => "emberfang",
        // poppers use a rest pose when not airborne
        EnemyKind.Popper => airborne ? "popper" : "popper_rest",
        EnemyKind.BossPopper => airborne ? "bosspopper" : "bosspopper_rest",
        EnemyKind.Boss => "boss",
        EnemyKind.Creeper => "creeper",
        EnemyKind.Blob => "greenblob",
        _ => "lurker"
    };

    // One frame, animated cel, crisp; optional facing, optional hit flash tint,
    // optional wash tint, and an optional surface orientation (feet toward the surface).
    public void Draw(SpriteBatch sb, EnemyKind kind, RectF rect, int facing,
        Surface surface, float t, bool flash, Color flashColor,
        bool airborne = false, Color? wash = null)
    {
        Baked b = _kinds[Key(kind, airborne)];
        int f = b.Frames.Length <= 1 ? 0 : (int)(t / b.FrameTime) % b.Frames.Length;
        Texture2D tex = flash ? b.Masks[f] : b.Frames[f];
        Color color = flash ? flashColor : Color.White;
        if (wash is Color w && !flash)
        {
            tex = b.Masks[f];
            color = w;
        }

        if ((kind == EnemyKind.Skitter || kind == EnemyKind.Creeper) && surface != Surface.Floor)
        {
            // Rotate about the body centre so the long axis runs along the
            // surface; scale so the body's long axis fits the rect's extent
            // along that surface (H on walls, W otherwise).
            float scale = (surface == Surface.LeftWall || surface == Surface.RightWall ? rect.H : rect.W) * b.OverflowX / b.ArtW;
            float rot = surface switch
            {
                Surface.Ceiling => MathF.PI,
                Surface.LeftWall => MathF.PI / 2f,
                Surface.RightWall => -MathF.PI / 2f,
                _ => 0
            };
            // Origin halfway down to the feet row, placed at the rect centre.
            var origin = new Vector2(b.ArtW / 2f, b.FeetRow / 2f);
            var centre = new Vector2(rect.X + rect.W / 2, rect.Y + rect.H / 2);
            sb.Draw(tex, centre, null, color, rot, origin, scale, SpriteEffects.None, 0f);
            return;
        }

        float px = rect.W * b.OverflowX / b.ArtW;     // scale so the body's long axis = rect.W
        float visW = b.ArtW * px;
        float x = rect.X + rect.W / 2 - visW / 2;
        // Floor: the feet row sits on the rect bottom.
        float y = rect.Bottom - b.FeetRow * px;
        var pos = new Vector2(MathF.Round(x), MathF.Round(y));
        var fx = facing < 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
        sb.Draw(tex, pos, null, color, 0f, Vector2.Zero, px, fx, 0f);
    }

    // Slime blob, stretched + centred on body, squash-and-stretch.
    public void DrawStretched(SpriteBatch sb, string key, RectF rect,
        float stretchX, float stretchY, float t, bool flash, Color flashColor)
    {
        Baked b = _kinds[key];
        int f = b.Frames.Length <= 1 ? 0 : (int)(t / b.FrameTime) % b.Frames.Length;
        Texture2D tex = flash ? b.Masks[f] : b.Frames[f];
        Color color = flash ? flashColor : Color.White;
        float bx = rect.W * b.OverflowX / b.ArtW;
        var scale = new Vector2(bx * stretchX, bx * stretchY);
        // centre via origin (centre of the art)
        var origin = new Vector2(b.ArtW / 2f, b.ArtH / 2f);
        var pos = new Vector2(rect.X + rect.W / 2, rect.Y + rect.H / 2);
        sb.Draw(tex, pos, null, color, 0f, origin, scale, SpriteEffects.None, 0f);
    }

    // Draw rotated to an arbitrary angle about the centre, scaled so the body fits fitW.
    public void DrawRotated(SpriteBatch sb, EnemyKind kind,
        Vector2 center, float angle, float fitW, float t, bool flash, Color flashColor,
        Color? wash = null, bool animate = true)
    {
        Baked b = _kinds[Key(kind, false)];
        int f = !animate || b.Frames.Length <= 1 ? 0 : (int)(t / b.FrameTime) % b.Frames.Length;
        Texture2D tex = flash ? b.Masks[f] : b.Frames[f];
        Color color = flash ? flashColor : Color.White;
        if (wash is Color w && !flash)
        {
            tex = b.Masks[f];
            color = w;
        }
        float px = fitW * b.OverflowX / b.ArtW;
        var origin = new Vector2(b.ArtW / 2f, b.FeetRow / 2f);
        sb.Draw(tex, center, null, color, angle, origin, px, SpriteEffects.None, 0f);
    }
}
