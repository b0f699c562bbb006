using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scroller;

/// <summary>
/// Pixel icons for the pickups — the backpack, the shared prize icon and the planet core
/// goods' shared icon — wired via the <see cref="ItemIcons"/> partial.
/// </summary>
public static partial class ItemIcons
{
    static partial void BakePickups(GraphicsDevice gd)
    {
        _icons[Good.Backpack4Slot] = PixelArt.Bake(gd, PrizeCube,
            new Dictionary<char, Color>
            {
                ['#'] = new Color(170, 120, 78), ['g'] = new Color(70, 46, 28),
                ['c'] = new Color(230, 190, 130)
            });
        // Every prize without its own icon shares this one.
        Texture2D armor = PixelArt.Bake(gd, PrizeCube,
            new Dictionary<char, Color>
            {
                ['#'] = new Color(200, 206, 222), ['g'] = new Color(40, 56, 80),
                ['c'] = new Color(150, 215, 240)
            });
        foreach (Good g in Trade.Prizes)
        {
            if (!_icons.ContainsKey(g))
            {
                _icons[g] = armor;
            }
        }
        foreach (Good g in Trade.EmberPrizes)
        {
            if (!_icons.ContainsKey(g))
            {
                _icons[g] = armor;
            }
        }

        // Every planet core's own material shares one hot-orange crystal.
        Texture2D core = PixelArt.Bake(gd, Crystal,
            new Dictionary<char, Color>
            {
                ['r'] = new Color(235, 140, 55), ['h'] = new Color(255, 225, 130)
            });
        foreach (Good g in Trade.PlanetCoreGoods)
        {
            _icons[g] = core;
        }
    }
}
