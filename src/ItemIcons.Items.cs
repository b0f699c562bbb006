using Microsoft.Xna.Framework.Graphics;

namespace Scroller;

/// <summary>The pixel grids the icons are baked from: small char grids coloured through a
/// <c>char → Color</c> palette, one per unique art.</summary>
public static partial class ItemIcons
{
    // ASCII "pixel" art: one char = one pixel-art step. `.` = empty.

    // Droplet — a 1-tier liquid/distillate: a glossy smoothly-lit blob.
    private static readonly string[] Droplet =
    {
        "....#....",
        "....#....",
        "...###...",
        "...###...",
        "..#####..",
        ".##ooo##.",
        ".#######.",
        "#########",
        "#########",
        ".#######.",
        "..#####..",
    };

    // Ingot — a 1-tier smelted/stamped bar.
    private static readonly string[] Ingot =
    {
        ".........",
        ".mmmmmm..",
        "msssssmm.",
        "mmmmmmmm.",
        "mmmmmmmm.",
        ".mmmmmm..",
        "..mmmm...",
    };

    // Drumstick — a 1-tier cooked good.
    private static readonly string[] Drumstick =
    {
        "..MMMM...",
        ".MMMMMM..",
        ".MMMMMM..",
        ".MMMMMM..",
        "..MMMM...",
        "...MM....",
        "...MM....",
        "...MM....",
        "..B..B...",
        ".BB..BB..",
    };

    // Dirt mound — a 1-tier harvested good.
    private static readonly string[] Mound =
    {
        ".........",
        "...dd....",
        "..ddddd..",
        ".ddddddd.",
        "ddddddddd",
        "dkddkddkd",
    };

    // Feather — a plume with a central shaft.
    private static readonly string[] Feather =
    {
        "....f....",
        "...fvf...",
        "..fvvvf..",
        "..fvsvf..",
        ".fvvsvvf.",
        ".fvvsvvf.",
        "..fvsvf..",
        "...fsf...",
        "....s....",
        "....s....",
    };

    // Prize cube — a framed box with a cube core.
    private static readonly string[] PrizeCube =
    {
        "#########",
        "#ggggggg#",
        "#gggcggg#",
        "#ggcccgg#",
        "#gcccccg#",
        "#ggcccgg#",
        "#gggcggg#",
        "#ggggggg#",
        "#########",
    };

    // Card — a 1-tier printed schematic/recipe.
    private static readonly string[] Card =
    {
        ".........",
        ".ccccccc.",
        ".c.....c.",
        ".c.aaa.c.",
        ".c.aaa.c.",
        ".c.aaa.c.",
        ".c.....c.",
        ".ccccccc.",
        ".........",
    };

    // Sheet — a 1-tier blueprint (a drawing with a cog-like mark).
    private static readonly string[] Sheet =
    {
        ".........",
        ".BBBBBBB.",
        ".BBBBBBB.",
        ".BBwwwBB.",
        ".BwwwwwB.",
        ".BBwwwBB.",
        ".BBBBBBB.",
        ".BBBBBBB.",
        ".........",
    };

    // Page — a 1-tier written page (ruled lines, a stamp mark).
    private static readonly string[] Page =
    {
        ".........",
        ".PPPPPPP.",
        ".P.....P.",
        ".P.lll.P.",
        ".P.....P.",
        ".P.mmm.P.",
        ".P.....P.",
        ".PPPPPPP.",
        ".........",
    };

    // Beacon armor — a vest with shoulder straps and a highlight mark.
    private static readonly string[] BeaconArmor =
    {
        ".........",
        ".ss...ss.",
        ".sppppps.",
        ".ppphppp.",
        ".ppppppp.",
        ".ppppppp.",
        "..ppppp..",
        "...ppp...",
        ".........",
    };

    // Reacher — a machine pistol: barrel + grip.
    private static readonly string[] GunReacher =
    {
        ".........",
        ".MMMMMM..",
        ".MMMMMM..",
        ".MG......",
        ".MG......",
        ".GGG.....",
        ".........",
    };

    // Oucher — a wide cannon with a muzzle flash.
    private static readonly string[] GunOucher =
    {
        ".........",
        "..BBBBB..",
        ".BBBBBBo.",
        ".BBGG....",
        "..GG.....",
        "..GG.....",
        ".........",
    };

    // Boot — a high-ankle boot (its sole at the bottom).
    private static readonly string[] Boot =
    {
        ".........",
        "..bbb....",
        "..bbb....",
        "..bbb....",
        "..bbb....",
        "..bbbbb..",
        "..bbbbbb.",
        "..sssss..",
        ".........",
    };

    // Coin — a ringed disc with a centred token mark.
    private static readonly string[] Coin =
    {
        ".........",
        "..ccccc..",
        ".cc...cc.",
        ".c.ttt.c.",
        ".c.ttt.c.",
        ".c.ttt.c.",
        ".cc...cc.",
        "..ccccc..",
        ".........",
    };

    // Bar — a chamfered plate with a soft horizontal shade.
    private static readonly string[] Bar =
    {
        ".........",
        ".mmmmmm..",
        ".msssm...",
        ".mmmmmm..",
        "..mmmmmm.",
        "..msssm..",
        "..mmmmmm.",
        ".........",
        ".........",
    };

    // Kiln — a brick block with a glowing firebox.
    private static readonly string[] Kiln =
    {
        ".........",
        ".kkkkkk..",
        ".k....k..",
        ".k.gg.k..",
        ".k.oo.k..",
        ".k.oo.k..",
        ".k....k..",
        ".kkkkkk..",
        ".........",
    };

    // Torch — a gas torch: a flame on top of a handle.
    private static readonly string[] Torch =
    {
        "....f....",
        "...fof...",
        "...fff...",
        "....f....",
        "....h....",
        "....h....",
        "....h....",
        "....h....",
        ".........",
    };

    // Book — a bound volume seen from the front.
    private static readonly string[] Book =
    {
        ".........",
        ".bbbbbb..",
        ".bccccb..",
        ".bc..cb..",
        ".bc..cb..",
        ".bc..cb..",
        ".bccccb..",
        ".bbbbbb..",
        ".........",
    };

    // Pencil — a wood pencil stick (tip up): graphite point, wood, eraser cap.
    private static readonly string[] Pencil =
    {
        "....t....",
        "...ttt...",
        "...www...",
        "...www...",
        "...www...",
        "...www...",
        "...www...",
        "...eee...",
        ".........",
    };

    // Nails — three nails (head + shank), heads at the top.
    private static readonly string[] Nails =
    {
        ".........",
        ".H.H.H...",
        ".n.n.n...",
        ".n.n.n...",
        ".n.n.n...",
        ".n.n.n...",
        ".v.v.v...",
        ".........",
    };

    // Ice — a frozen ingot: pale cold bar with highlights.
    private static readonly string[] Ice =
    {
        ".........",
        ".iiiiii..",
        ".iwiiii..",
        ".iiiiwi..",
        ".iiiiii..",
        ".iwiiii..",
        ".iiiiii..",
        ".iiiiii..",
        ".........",
    };

    // Crystal — a mineral crystal with a bright facet.
    private static readonly string[] Crystal =
    {
        "....r....",
        "...rrr...",
        "..rrrrr..",
        ".rrrrrrr.",
        ".rrhrrr..",
        ".rrrrrrr.",
        "..rrrrr..",
        "...rrr...",
        ".........",
    };

    // Grain — chaff stalks over a stem.
    private static readonly string[] Grain =
    {
        "....g....",
        "...ggg...",
        "..g.g.g..",
        "...ggg...",
        "..g.g.g..",
        "...ggg...",
        "....s....",
        "....s....",
        ".........",
    };

    // Rock — a shaded ore lump with a gleam.
    private static readonly string[] Rock =
    {
        ".........",
        "..ooo....",
        ".ooooo...",
        ".oohoo...",
        ".ooooo...",
        "..ooo....",
        ".........",
        ".........",
    };

    // Cloth — a folded swatch.
    private static readonly string[] Cloth =
    {
        ".........",
        ".ccccccc.",
        ".ccccccc.",
        ".ccccccc.",
        "..ccccc..",
        "...ccc...",
        "....c....",
        ".........",
    };

    // Spice — a conical pile.
    private static readonly string[] Spice =
    {
        ".........",
        ".........",
        "....s....",
        "...sss...",
        "..sssss..",
        ".sssssss.",
        ".sssssss.",
        "..sssss..",
        ".........",
    };

    // Relic — an idol: a glowing head over a robed body.
    private static readonly string[] Relic =
    {
        "....a....",
        "...aaa...",
        "..a.a.a..",
        "...aaa...",
        "...rrr...",
        "...rrr...",
        "...rrr...",
        "..rrrrr..",
        ".........",
    };

    // Scrap — a jagged fragment of sheared-off metal.
    private static readonly string[] Scrap =
    {
        ".........",
        ".s.ss.s..",
        ".sssss...",
        "..sssss..",
        ".sss.ss..",
        "..s.ss...",
        ".........",
    };

    // Plate — a refined alloy plate with an emboss sheen.
    private static readonly string[] Plate =
    {
        ".........",
        ".aaaaaa..",
        ".asssa...",
        ".aaaaaa..",
        ".aaaaaa..",
        ".asssa...",
        ".aaaaaa..",
        ".........",
    };

    // Battery — a cell with its terminal nub on top.
    private static readonly string[] Battery =
    {
        "...tt....",
        ".BBBBBB..",
        ".BBBBBB..",
        ".BpBpB...",
        ".BBBBBB..",
        ".BBBBBB..",
        ".BBBBBB..",
        ".BBBBBB..",
        ".........",
    };

    // Sprout — a plant: leaves over a stem, standing in a pot.
    private static readonly string[] Sprout =
    {
        "....l....",
        "...lll...",
        "..l.l.l..",
        "...lll...",
        "....s....",
        "....s....",
        "...ppp...",
        "..ppppp..",
        ".........",
    };

    // Shard — a chunky broken-plastic fragment.
    private static readonly string[] Shard =
    {
        ".........",
        "...pp....",
        "..pppp...",
        ".pppppp..",
        "..ppp.p..",
        "...pp....",
        ".........",
    };

    // Flashlight — a barrel with a glowing lens.
    private static readonly string[] Flashlight =
    {
        ".........",
        "...fff...",
        "..fffff..",
        ".hhhhh...",
        ".hhhhh...",
        ".hhhhh...",
        ".........",
    };

    // Lamp — a shade over a pole and base.
    private static readonly string[] Lamp =
    {
        "....l....",
        "...lll...",
        "..lllll..",
        "..lllll..",
        "...ppp...",
        "...ppp...",
        "..ppppp..",
        ".ppppppp.",
        ".........",
    };

    // Candle — a flame on a wax body.
    private static readonly string[] Candle =
    {
        "....f....",
        "....w....",
        "...www...",
        "..wwwww..",
        "..wwwww..",
        "..wwwww..",
        "..wwwww..",
        "..wwwww..",
        ".........",
    };

    // Ooze — a wide mound with a glossy dome and a dark rim.
    private static readonly string[] Ooze =
    {
        ".........",
        "...bbb...",
        "..bhhbb..",
        ".bhhhbbb.",
        ".bbbbbbb.",
        "bbbbbbbbb",
        "bbbbbbbbb",
        "dbbbbbbbd",
        ".ddddddd.",
    };

    // Sulfur — a craggy yellow lump with bright streaks.
    private static readonly string[] Sulfur =
    {
        "....y....",
        "...yhy...",
        "..yyhyy..",
        ".yyhyyy.y",
        "yyyyyyyhy",
        "yhyyyyyyy",
        ".yyyyyyy.",
        "..yyyyy..",
        "...yyy...",
    };

    // Copper — a rounded nugget with a highlight.
    private static readonly string[] Copper =
    {
        ".........",
        "..cccc...",
        ".chhccc..",
        "chhcccccc",
        "ccccccccc",
        "ccccccccc",
        ".ccccccc.",
        "..ccccc..",
        "...ccc...",
    };
}
