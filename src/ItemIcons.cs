using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scroller;

/// <summary>
/// Little ASCII pixel art for every material/item — tiny pixel grids drawn from a
/// <c>char → Color</c> palette. Baked once per device; goods without an icon get null.
/// </summary>
public static partial class ItemIcons
{
    private static readonly Dictionary<Good, Texture2D> _icons =
        new Dictionary<Good, Texture2D>();

    static partial void BakeBasePrizes(GraphicsDevice gd);
    static partial void BakeRawGoods(GraphicsDevice gd);
    static partial void BakeExoticGoods(GraphicsDevice gd);
    static partial void BakePickups(GraphicsDevice gd);

    /// <summary>Bakes every icon on the device; look them up with Get().</summary>
    public static void Bake(GraphicsDevice gd)
    {
        _icons.Clear();
        BakeBasePrizes(gd);
        BakeRawGoods(gd);
        BakeExoticGoods(gd);
        BakePickups(gd);
    }

    private static Dictionary<char, Color> Liquid(Color fill, Color shine)
    {
        return new Dictionary<char, Color> { ['#'] = fill, ['o'] = shine };
    }

    private static Dictionary<char, Color> Blueprint(Color mark)
    {
        return new Dictionary<char, Color>
        {
            ['B'] = new Color(60, 110, 180), ['w'] = mark
        };
    }

    private static Dictionary<char, Color> Schematic(Color accent)
    {
        return new Dictionary<char, Color>
        {
            ['c'] = new Color(70, 120, 190), ['a'] = accent
        };
    }

    private static Dictionary<char, Color> PageArt(Color mark)
    {
        return new Dictionary<char, Color>
        {
            ['P'] = new Color(228, 222, 205), ['l'] = new Color(150, 150, 150),
            ['m'] = mark
        };
    }

    /// <summary>The baked icon for <paramref name="g"/>, or null.</summary>
    public static Texture2D Get(Good g)
    {
        return _icons.TryGetValue(g, out Texture2D t) ? t : null;
    }
}
