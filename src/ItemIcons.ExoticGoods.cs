/*
 * Bakes the exotic goods' icons into _icons in the same way as the base prizes: each Good key gets
 * the texture that PixelArt.Bake makes from a mask and a palette from characters to colors. Most
 * entries reuse a mask that also draws other goods, such as Crystal, Droplet, Page, Coin, Bar,
 * Card or Sheet, or the gun, boot and armor masks, and change only the palette. Ooze is also
 * written, with the same mask and palette, by BakeRawGoods. Because indexer assignment replaces an
 * existing entry, whichever of the two runs later holds the texture.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scroller;

/// <summary>
/// Pixel icons for the exotic goods — ooze, sulfur, copper, coal and indrium — plus the
/// critter pages, the burning line's items, the exotic bases' tokens, blueprints,
/// schematics and planet pages, wired via the <see cref="ItemIcons"/> partial.
/// </summary>
public static partial class ItemIcons
{
    /// <summary>
    /// It returns nothing and writes only through the _icons indexer. Every Bake call receives gd,
    /// so it must run while that device is live.
    /// </summary>
    static partial void BakeExoticGoods(GraphicsDevice gd)
    {
        _icons[Good.Ooze] = PixelArt.Bake(gd, Ooze,
            new Dictionary<char, Color>
            {
                ['b'] = new Color(80, 190, 80), ['h'] = new Color(170, 240, 160),
                ['d'] = new Color(45, 110, 45)
            });
        _icons[Good.Sulfur] = PixelArt.Bake(gd, Sulfur,
            new Dictionary<char, Color>
            {
                ['y'] = new Color(225, 205, 70), ['h'] = new Color(250, 240, 150)
            });
        _icons[Good.Copper] = PixelArt.Bake(gd, Copper,
            new Dictionary<char, Color>
            {
                ['c'] = new Color(190, 110, 70), ['h'] = new Color(225, 160, 120)
            });
        // Coal reuses Ore's Rock mask with the same 'o'/'h' keys, darkened to 48,46,52 and
        // 86,84,92.
        _icons[Good.Coal] = PixelArt.Bake(gd, Rock,
            new Dictionary<char, Color>
            {
                ['o'] = new Color(48, 46, 52), ['h'] = new Color(86, 84, 92)
            });
        // Indrium shares the Crystal mask and the 'r'/'h' keys with Cinnabar, swapping its reds
        // for blue-violet.
        _icons[Good.Indrium] = PixelArt.Bake(gd, Crystal,
            new Dictionary<char, Color>
            {
                ['r'] = new Color(96, 88, 210), ['h'] = new Color(170, 160, 250)
            });
        // Burning-down chain: the plumage and the venom distillate.
        _icons[Good.BurningDown] = PixelArt.Bake(gd, Feather,
            new Dictionary<char, Color>
            {
                ['f'] = new Color(255, 150, 60), ['v'] = new Color(220, 78, 40),
                ['s'] = new Color(110, 62, 46)
            });
        // The venom reuses the droplet. Its Liquid pair runs from a dark red to 255,150,60, the
        // same orange as the BurningDown feather's 'f' color.
        _icons[Good.EmberfangVenom] = PixelArt.Bake(gd, Droplet,
            Liquid(new Color(200, 40, 30), new Color(255, 150, 60)));
        _icons[Good.CritterPageLurker] = PixelArt.Bake(gd, Page,
            PageArt(new Color(190, 60, 66)));
        _icons[Good.CritterPageSkitter] = PixelArt.Bake(gd, Page,
            PageArt(new Color(70, 195, 190)));
        _icons[Good.CritterPagePopper] = PixelArt.Bake(gd, Page,
            PageArt(new Color(170, 110, 210)));
        // The rest of the roster: a palette-matched page each.
        _icons[Good.CritterPageCreeper] = PixelArt.Bake(gd, Page,
            PageArt(new Color(230, 160, 70)));
        // The oozer page's tint, 80,190,80, is exactly Ooze's 'b' body color. The emberfang page's
        // 200,45,35 sits within five points of the venom's 200,40,30.
        _icons[Good.CritterPageOozer] = PixelArt.Bake(gd, Page,
            PageArt(new Color(80, 190, 80)));
        _icons[Good.CritterPageFlicker] = PixelArt.Bake(gd, Page,
            PageArt(new Color(255, 150, 55)));
        _icons[Good.CritterPageScorcher] = PixelArt.Bake(gd, Page,
            PageArt(new Color(235, 90, 40)));
        _icons[Good.CritterPageEmberfang] = PixelArt.Bake(gd, Page,
            PageArt(new Color(200, 45, 35)));
        // The burning line: the rapid-fire gun, the ember cannon, the boots and the armor.
        _icons[Good.GunRapidFire] = PixelArt.Bake(gd, GunReacher,
            new Dictionary<char, Color>
            {
                ['M'] = new Color(200, 96, 74), ['G'] = new Color(50, 56, 68)
            });
        // The ember cannon keeps the GunOucher mask's 'B', 'G' and 'o' keys. The 'G' grip stays at
        // 50,56,68, matching gunDark in the base prizes, while the body and the 'o' color change.
        _icons[Good.GunEmberCannon] = PixelArt.Bake(gd, GunOucher,
            new Dictionary<char, Color>
            {
                ['B'] = new Color(196, 74, 46), ['G'] = new Color(50, 56, 68),
                ['o'] = new Color(255, 190, 90)
            });
        _icons[Good.BootsHighJump] = PixelArt.Bake(gd, Boot,
            new Dictionary<char, Color>
            {
                ['b'] = new Color(90, 140, 210), ['s'] = new Color(48, 78, 148)
            });
        // BeaconArmor's 'p'/'s'/'h' keys take warm colors here; the same mask also draws the
        // beacon armor and the ship shield.
        _icons[Good.FireArmor] = PixelArt.Bake(gd, BeaconArmor,
            new Dictionary<char, Color>
            {
                ['p'] = new Color(220, 90, 50), ['s'] = new Color(150, 52, 32),
                ['h'] = new Color(255, 180, 110)
            });
        // CopperBar repeats Copper's two colors exactly, 190,110,70 and 225,160,120, but places
        // them on the Bar mask's 'm'/'s' keys.
        _icons[Good.CopperBar] = PixelArt.Bake(gd, Bar,
            new Dictionary<char, Color>
            {
                ['m'] = new Color(190, 110, 70), ['s'] = new Color(225, 160, 120)
            });
        // The exotic bases' tokens.
        _icons[Good.BridgeToken] = PixelArt.Bake(gd, Coin,
            new Dictionary<char, Color>
            {
                ['c'] = new Color(180, 186, 196), ['t'] = new Color(110, 116, 126)
            });
        _icons[Good.MercuryRefineryToken] = PixelArt.Bake(gd, Coin,
            new Dictionary<char, Color>
            {
                ['c'] = new Color(200, 130, 118), ['t'] = new Color(120, 70, 62)
            });
        // Every token here uses the Coin mask with a face 'c' lighter than its trim 't'. For the
        // fort token that is 150,158,168 against 90,96,104.
        _icons[Good.DefenseFortToken] = PixelArt.Bake(gd, Coin,
            new Dictionary<char, Color>
            {
                ['c'] = new Color(150, 158, 168), ['t'] = new Color(90, 96, 104)
            });
        _icons[Good.LumberMillToken] = PixelArt.Bake(gd, Coin,
            new Dictionary<char, Color>
            {
                ['c'] = new Color(150, 110, 66), ['t'] = new Color(96, 68, 40)
            });
        _icons[Good.Wood] = PixelArt.Bake(gd, Bar,
            new Dictionary<char, Color>
            {
                ['m'] = new Color(140, 96, 56), ['s'] = new Color(176, 128, 82)
            });
        // Nails is a separate Good key from MetallurgyNails. Nails is drawn with the Bar mask,
        // while MetallurgyNails has its own Nails mask and palette.
        _icons[Good.Nails] = PixelArt.Bake(gd, Bar,
            new Dictionary<char, Color>
            {
                ['m'] = new Color(150, 156, 168), ['s'] = new Color(196, 202, 214)
            });
        // Each blueprint gets its look from its single tint passed to Blueprint, drawn on the same
        // Sheet mask as the base blueprints.
        _icons[Good.BlueprintBaseToken] = PixelArt.Bake(gd, Sheet,
            Blueprint(new Color(230, 200, 110)));
        _icons[Good.BlueprintMercuryRefinery] = PixelArt.Bake(gd, Sheet,
            Blueprint(new Color(200, 208, 218)));
        _icons[Good.BlueprintDefenseFort] = PixelArt.Bake(gd, Sheet,
            Blueprint(new Color(180, 150, 110)));
        _icons[Good.SchematicAirTank] = PixelArt.Bake(gd, Card,
            Schematic(new Color(150, 215, 240)));
        _icons[Good.SchematicLongRangeDetector] = PixelArt.Bake(gd, Card,
            Schematic(new Color(140, 235, 190)));
        _icons[Good.SchematicShipShield] = PixelArt.Bake(gd, Card,
            Schematic(new Color(160, 180, 245)));
        // The planet pages reuse the Page mask and PageArt. Their tints, sky blue and ember
        // orange, are the only difference between them.
        _icons[Good.PlanetPageBeacon] = PixelArt.Bake(gd, Page,
            PageArt(new Color(120, 200, 235)));
        _icons[Good.PlanetPageEmber] = PixelArt.Bake(gd, Page,
            PageArt(new Color(230, 110, 55)));
    }
}
