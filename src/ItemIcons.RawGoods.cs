/*
 * Bakes the raw goods and crafted tools into _icons, one PixelArt.Bake call per Good key, each
 * with a mask and a palette mapping the mask's letters to colors. Cloth, Spice, Scrap and
 * PlasticScrap each pass a palette with a single entry. The Flashlight mask serves four goods and
 * BeaconArmor also draws the ship shield, each told apart by palette alone. The closing Ooze write
 * repeats the exotic goods' Ooze entry with the same mask and palette, so the entry looks the same
 * whichever write comes last.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scroller;

/// <summary>
/// Pixel icons for the terrain/industry raw goods — grain, ore, cloth, spice and co. —
/// and the crafted tools, wired via the <see cref="ItemIcons"/> partial.
/// </summary>
public static partial class ItemIcons
{
    /// <summary>
    /// Like the other bake methods it needs a live GraphicsDevice, since gd goes to every Bake
    /// call, and it returns void, working only by writing _icons entries.
    /// </summary>
    static partial void BakeRawGoods(GraphicsDevice gd)
    {
        _icons[Good.Grain] = PixelArt.Bake(gd, Grain,
            new Dictionary<char, Color>
            {
                ['g'] = new Color(220, 190, 90), ['s'] = new Color(150, 120, 60)
            });
        // Ore's Rock mask with the 'o' body and lighter 'h' is the same shape that Coal recolors
        // in the exotic goods.
        _icons[Good.Ore] = PixelArt.Bake(gd, Rock,
            new Dictionary<char, Color>
            {
                ['o'] = new Color(120, 120, 132), ['h'] = new Color(180, 180, 190)
            });
        _icons[Good.Cloth] = PixelArt.Bake(gd, Cloth,
            new Dictionary<char, Color>
            {
                ['c'] = new Color(180, 120, 200)
            });
        _icons[Good.Spice] = PixelArt.Bake(gd, Spice,
            new Dictionary<char, Color>
            {
                ['s'] = new Color(220, 130, 60)
            });
        _icons[Good.Relic] = PixelArt.Bake(gd, Relic,
            new Dictionary<char, Color>
            {
                ['a'] = new Color(120, 220, 220), ['r'] = new Color(200, 180, 110)
            });
        _icons[Good.Scrap] = PixelArt.Bake(gd, Scrap,
            new Dictionary<char, Color>
            {
                ['s'] = new Color(130, 136, 146)
            });
        _icons[Good.Alloy] = PixelArt.Bake(gd, Plate,
            new Dictionary<char, Color>
            {
                ['a'] = new Color(160, 170, 185), ['s'] = new Color(210, 218, 228)
            });
        // MapPage uses the same Page mask and PageArt builder as the critter and planet pages, so
        // its green tint is all that sets it apart.
        _icons[Good.MapPage] = PixelArt.Bake(gd, Page,
            PageArt(new Color(110, 190, 120)));
        _icons[Good.Plant] = PixelArt.Bake(gd, Sprout,
            new Dictionary<char, Color>
            {
                ['l'] = new Color(110, 190, 110), ['s'] = new Color(90, 150, 90),
                ['p'] = new Color(140, 100, 70)
            });
        _icons[Good.PlasticScrap] = PixelArt.Bake(gd, Shard,
            new Dictionary<char, Color>
            {
                ['p'] = new Color(210, 120, 190)
            });
        // Palette keys are case-sensitive chars, so the 'B' here is a different key from the 'b'
        // that the Boot palettes use.
        _icons[Good.Battery] = PixelArt.Bake(gd, Battery,
            new Dictionary<char, Color>
            {
                ['t'] = new Color(200, 206, 214), ['B'] = new Color(70, 130, 90),
                ['p'] = new Color(220, 230, 220)
            });
        _icons[Good.Flashlight] = PixelArt.Bake(gd, Flashlight,
            new Dictionary<char, Color>
            {
                ['f'] = new Color(255, 240, 180), ['h'] = new Color(90, 96, 110)
            });
        _icons[Good.Lamp] = PixelArt.Bake(gd, Lamp,
            new Dictionary<char, Color>
            {
                ['l'] = new Color(255, 235, 160), ['p'] = new Color(120, 96, 70)
            });
        _icons[Good.Wax] = PixelArt.Bake(gd, Candle,
            new Dictionary<char, Color>
            {
                ['f'] = new Color(255, 190, 90), ['w'] = new Color(235, 225, 190)
            });
        // ShipShield is the third good drawn with the BeaconArmor mask, taking blues on the same
        // 'p'/'s'/'h' keys.
        _icons[Good.ShipShield] = PixelArt.Bake(gd, BeaconArmor,
            new Dictionary<char, Color>
            {
                ['p'] = new Color(90, 170, 235), ['s'] = new Color(50, 110, 175),
                ['h'] = new Color(180, 230, 255)
            });
        // Both detectors and the air tank share the Flashlight mask and its 'f'/'h' keys. The two
        // detectors use the same 70,96,110 'h' and differ only in their 'f' color.
        _icons[Good.LongRangeDetector] = PixelArt.Bake(gd, Flashlight,
            new Dictionary<char, Color>
            {
                ['f'] = new Color(150, 235, 190), ['h'] = new Color(70, 96, 110)
            });
        _icons[Good.ShortRangeDetector] = PixelArt.Bake(gd, Flashlight,
            new Dictionary<char, Color>
            {
                ['f'] = new Color(240, 220, 120), ['h'] = new Color(70, 96, 110)
            });
        // The Air Tank: a flashlight-shape body, sky-blue.
        _icons[Good.AirTank] = PixelArt.Bake(gd, Flashlight,
            new Dictionary<char, Color>
            {
                ['f'] = new Color(140, 220, 245), ['h'] = new Color(60, 100, 120)
            });
        // The Ooze: a wide green mound with a glossy dome.
        _icons[Good.Ooze] = PixelArt.Bake(gd, Ooze,
            new Dictionary<char, Color>
            {
                ['b'] = new Color(80, 190, 80), ['h'] = new Color(170, 240, 160),
                ['d'] = new Color(45, 110, 45)
            });
    }
}
