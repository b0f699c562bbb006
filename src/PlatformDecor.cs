using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scroller;

/// <summary>
/// BEACON's ledge dressing: small grass tufts, flowers and pebbles baked once, scattered along the top
/// of a static ledge by the room's seeded random.
/// </summary>
public class PlatformDecor
{
    /// <summary>One placed sprite: drawn at Pos with its Origin (bottom centre) on the ledge top.</summary>
    public struct Bit
    {
        public Texture2D Tex;
        public Vector2 Pos, Origin;
        public SpriteEffects Flip;
    }

    private static readonly Dictionary<char, Color> Pal = new()
    {
        ['g'] = new Color(92, 168, 84), ['G'] = new Color(136, 210, 110), ['d'] = new Color(52, 108, 56),
        ['y'] = new Color(250, 220, 110), ['p'] = new Color(226, 120, 190), ['w'] = new Color(236, 236, 224),
        ['s'] = new Color(132, 128, 120), ['S'] = new Color(176, 172, 160), ['k'] = new Color(84, 80, 76),
    };

    private static readonly string[][] Art =
    {
        new[] { "..G...", ".gG.g.", ".gdgG.", "dgdgdg" },                      // grass tuft
        new[] { "...G....", ".G.g..G.", ".gGg.gG.", "dgdgGdgd", "dgdgdgdg" },   // tall grass
        new[] { ".y.", "ywy", ".y.", ".g.", "dg." },                           // yellow flower
        new[] { "p.p", ".w.", "p.p", ".g.", ".gd" },                           // pink flower
        new[] { ".SS.", "SssS", "sskk" },                                      // pebble
    };

    private readonly Texture2D[] _tex;

    public PlatformDecor(GraphicsDevice gd)
    {
        _tex = Array.ConvertAll(Art, a => PixelArt.Bake(gd, a, Pal));
    }

    /// <summary>Adds a bit every 18-46 px along the ledge's top, kept clear of its ends.</summary>
    public void Decorate(List<Bit> bits, RectF ledge, Random rng)
    {
        for (float x = ledge.X + 8f + rng.Next(0, 20); x < ledge.Right - 8f; x += rng.Next(18, 47))
        {
            var tex = _tex[rng.Next(_tex.Length)];
            bits.Add(new Bit
            {
                Tex = tex,
                Pos = new Vector2(MathF.Round(x), ledge.Y + 1f),
                Origin = new Vector2(tex.Width / 2f, tex.Height),
                Flip = rng.Next(2) == 0 ? SpriteEffects.None : SpriteEffects.FlipHorizontally,
            });
        }
    }
}
