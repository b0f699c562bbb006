/*
 * Fills the shared _icons table with one baked texture for each base prize good. Each entry passes
 * the graphics device, a mask and a palette from characters to colors to PixelArt.Bake, and stores
 * the result under its Good key, so a later write for the same key replaces it. Several masks,
 * such as Coin, Card, Sheet and Page, serve more than one good, which then differ only in palette.
 * The liquid, blueprint, schematic and page goods get their palettes from Liquid, Blueprint,
 * Schematic and PageArt, built from one or two base colors.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scroller;

/// <summary>
/// Pixel icons for the base's 1-tier prize goods (hand-authored char-mask pixel grids in
/// <c>ItemIcons</c>), wired via the <see cref="ItemIcons"/> partial.
/// </summary>
public static partial class ItemIcons
{
    /// <summary>
    /// As a partial method it has no access modifier and returns void, so it is private to
    /// ItemIcons and works only by writing into _icons. It needs a live GraphicsDevice, because gd
    /// goes to every Bake call.
    /// </summary>
    static partial void BakeBasePrizes(GraphicsDevice gd)
    {
        // Liquid takes two colors, and in every call here the second is the lighter one; for
        // mercury that is 200,200,212 and then 238,238,246. The three droplet goods differ only in
        // these pairs.
        _icons[Good.Mercury] = PixelArt.Bake(gd, Droplet,
            Liquid(new Color(200, 200, 212), new Color(238, 238, 246)));
        _icons[Good.Water] = PixelArt.Bake(gd, Droplet,
            Liquid(new Color(90, 150, 235), new Color(175, 205, 250)));
        _icons[Good.LurkerBlood] = PixelArt.Bake(gd, Droplet,
            Liquid(new Color(150, 40, 48), new Color(205, 75, 82)));
        // Aluminum and AluminumBar use the same 'm'/'s' keys on different masks. The bar's colors
        // are 8 to 10 points lighter per channel, for example 170 rising to 180 in the red of 'm'.
        _icons[Good.Aluminum] = PixelArt.Bake(gd, Ingot,
            new Dictionary<char, Color>
            {
                ['m'] = new Color(170, 178, 186), ['s'] = new Color(214, 220, 226)
            });
        _icons[Good.Food] = PixelArt.Bake(gd, Drumstick,
            new Dictionary<char, Color>
            {
                ['M'] = new Color(184, 122, 72), ['B'] = new Color(235, 225, 200)
            });
        _icons[Good.Dirt] = PixelArt.Bake(gd, Mound,
            new Dictionary<char, Color>
            {
                ['d'] = new Color(120, 92, 64), ['k'] = new Color(90, 66, 44)
            });
        // gunDark is shared so that both gun icons get the same 'G' color. The exotic goods repeat
        // 50,56,68 as a literal for the guns built on these two masks.
        Color metal = new(150, 158, 172);
        Color gunDark = new(50, 56, 68);
        _icons[Good.GunReacher] = PixelArt.Bake(gd, GunReacher,
            new Dictionary<char, Color> { ['M'] = metal, ['G'] = gunDark });
        _icons[Good.GunOucher] = PixelArt.Bake(gd, GunOucher,
            new Dictionary<char, Color>
            {
                ['B'] = new Color(120, 90, 150), ['G'] = gunDark,
                ['o'] = new Color(255, 210, 120)
            });
        _icons[Good.SwiftBoots] = PixelArt.Bake(gd, Boot,
            new Dictionary<char, Color>
            {
                ['b'] = new Color(150, 96, 60), ['s'] = new Color(70, 52, 40)
            });
        _icons[Good.BeaconArmor] = PixelArt.Bake(gd, BeaconArmor,
            new Dictionary<char, Color>
            {
                ['p'] = new Color(70, 170, 90), ['s'] = new Color(45, 120, 65),
                ['h'] = new Color(150, 230, 160)
            });
        // FarmToken and BaseToken share the Coin mask and its 'c'/'t' keys, so only the shades
        // tell them apart. BaseToken has the brighter face (232 against 220 red) and the darker
        // trim (120 against 150 red).
        _icons[Good.FarmToken] = PixelArt.Bake(gd, Coin,
            new Dictionary<char, Color>
            {
                ['c'] = new Color(220, 190, 90), ['t'] = new Color(150, 120, 40)
            });
        _icons[Good.BaseToken] = PixelArt.Bake(gd, Coin,
            new Dictionary<char, Color>
            {
                ['c'] = new Color(232, 202, 96), ['t'] = new Color(120, 96, 40)
            });
        _icons[Good.AluminumBar] = PixelArt.Bake(gd, Bar,
            new Dictionary<char, Color>
            {
                ['m'] = new Color(180, 188, 196), ['s'] = new Color(222, 228, 234)
            });
        _icons[Good.Kiln] = PixelArt.Bake(gd, Kiln,
            new Dictionary<char, Color>
            {
                ['k'] = new Color(140, 96, 78), ['g'] = new Color(255, 170, 70),
                ['o'] = new Color(255, 110, 50)
            });
        _icons[Good.GasTorch] = PixelArt.Bake(gd, Torch,
            new Dictionary<char, Color>
            {
                ['f'] = new Color(90, 170, 240), ['o'] = new Color(220, 240, 255),
                ['h'] = new Color(120, 120, 130)
            });
        _icons[Good.BookCritters] = PixelArt.Bake(gd, Book,
            new Dictionary<char, Color>
            {
                ['b'] = new Color(150, 70, 70), ['c'] = new Color(230, 224, 205)
            });
        _icons[Good.Pencil] = PixelArt.Bake(gd, Pencil,
            new Dictionary<char, Color>
            {
                ['t'] = new Color(60, 56, 52), ['w'] = new Color(230, 190, 90),
                ['e'] = new Color(230, 130, 140)
            });
        _icons[Good.MetallurgyNails] = PixelArt.Bake(gd, Nails,
            new Dictionary<char, Color>
            {
                ['H'] = new Color(200, 206, 214), ['n'] = new Color(150, 156, 166),
                ['v'] = new Color(110, 116, 126)
            });
        _icons[Good.FrozenMercuryBar] = PixelArt.Bake(gd, Ice,
            new Dictionary<char, Color>
            {
                ['i'] = new Color(170, 205, 230), ['w'] = new Color(240, 250, 255)
            });
        _icons[Good.Cinnabar] = PixelArt.Bake(gd, Crystal,
            new Dictionary<char, Color>
            {
                ['r'] = new Color(200, 60, 60), ['h'] = new Color(240, 140, 130)
            });
        // Blueprint and Schematic each take one tint, so every Sheet or Card good is recolored
        // from a single color and differs from the others of its kind only in that tint.
        _icons[Good.BlueprintFarm] = PixelArt.Bake(gd, Sheet,
            Blueprint(new Color(120, 200, 120)));
        _icons[Good.BlueprintLumberMill] = PixelArt.Bake(gd, Sheet,
            Blueprint(new Color(180, 130, 80)));
        _icons[Good.SchematicShortRangeDetector] = PixelArt.Bake(gd, Card,
            Schematic(new Color(120, 220, 235)));
        _icons[Good.SchematicBattery] = PixelArt.Bake(gd, Card,
            Schematic(new Color(235, 220, 110)));
        _icons[Good.SchematicFlashlight] = PixelArt.Bake(gd, Card,
            Schematic(new Color(235, 240, 245)));
        _icons[Good.SchematicLamp] = PixelArt.Bake(gd, Card,
            Schematic(new Color(245, 175, 90)));
        _icons[Good.RecipeWax] = PixelArt.Bake(gd, Card,
            Schematic(new Color(230, 170, 150)));
        _icons[Good.CorePlanetPage] = PixelArt.Bake(gd, Page,
            PageArt(new Color(230, 190, 90)));
        // Contract reuses the Page mask and the PageArt palette builder of CorePlanetPage; only
        // its red tint, instead of gold, sets it apart.
        _icons[Good.Contract] = PixelArt.Bake(gd, Page, PageArt(new Color(200, 60, 60)));
    }
}
