/*
 * Holds the static art data for animated pixel-art creatures and draws nothing itself. Colours are
 * built with the two helpers below, and each creature gets a palette that maps single characters
 * to XNA Colors. Each creature also gets one or more string-array frames, where each string is one
 * row of map cells. The registry All at the bottom bundles palette, frames, timing, scale and
 * optional feet row into a Def per creature name, so callers only ever go through All. Every
 * palette, frame and helper is private, so All is the only way out. All must stay declared after
 * everything it references, because static field initializers run in textual order.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Scroller;

/// <summary>
/// Animated pixel-art creatures for the 2D mode. Each creature is a palette map plus
/// 1..N ASCII frames; '.' is transparent. Frames cycle forever.
/// </summary>
public static class CreatureArt
{
    // Color = base * alpha (0-1).
    private static Color P(int r, int g, int b, float a) => new Color(r, g, b) * a;
    /// <summary>
    /// Builds an opaque colour: the Color(int, int, int) constructor sets alpha to 255. P on the
    /// line above multiplies the whole Color, so its alpha drops along with R, G and B. That leaves
    /// P colours in premultiplied form, the form MonoGame's default alpha blending expects. For
    /// example, P(230, 90, 90, 0.30f) ends near (69, 27, 27, 77), while Solid(200, 55, 55) stays at
    /// full strength. P with a = 1f gives the same colour as Solid, so Solid is simply the unscaled
    /// case.
    /// </summary>
    private static Color Solid(int r, int g, int b) => new Color(r, g, b);

    /// <summary>
    /// A plain record of public fields with no constructor and no checks; every instance in All is
    /// filled by an object initializer. A field the initializer skips keeps its default: null for
    /// the references, 0 for the numbers, null for FeetRow, and 1.2f for OverflowX. The same
    /// palette dictionaries and row arrays are referenced by more than one Def, so a change made
    /// through one Def shows up in the others.
    /// </summary>
    public sealed class Def
    {
        /// <summary>
        /// Holds the same string as the creature's key in All; every entry below repeats its key
        /// here exactly, including the underscore suffixes such as "popper_rest". Keeping the two
        /// in step lets code that only holds a Def still know which entry it came from.
        /// </summary>
        public string Name;
        /// <summary>
        /// Maps each character used in the frames to its colour. Every palette here maps '.' to
        /// Color.Transparent, which is what the class summary calls transparent. A frame may only
        /// use characters that have an entry in its palette; PopperPal also defines 'c', which the
        /// popper frames never use. Two Defs can point at the same dictionary, as popper and
        /// popper_rest both do with PopperPal.
        /// </summary>
        public Dictionary<char, Color> Palette;
        /// <summary>
        /// The outer index picks the frame and the inner array lists that frame's rows from top to
        /// bottom, one character per map cell. Within one creature the frames are drawn at the same
        /// width and height. For example, the three creeper forms are all 18 by 14, padded with
        /// blank rows at the top, so the bottom rows line up from frame to frame. A single-element
        /// outer array gives a still creature.
        /// </summary>
        public string[][] Frames;        // frame -> rows
        /// <summary>
        /// Per its comment, each frame is shown for this many seconds before the next one. With
        /// several frames, one full loop lasts the frame count times FrameTime: creeper's 4 frames
        /// at 0.15 s give 0.6 s, emberfang's 2 at 0.10 s give 0.2 s, and boss's 2 at 0.2 s give 0.4
        /// s. The single-frame entries still set a value, but with one frame there is nothing to
        /// switch to.
        /// </summary>
        public float FrameTime;          // seconds each frame shows
        /// <summary>
        /// Per its comment, this is the number of pixels per map cell, so the drawn size is the row
        /// length and row count times Scale. Every entry in All uses 2, so lurker's 24 by 15 map
        /// would span 48 by 30 pixels, and boss's 104-cell-wide rows would span 208. Because the
        /// field is an int, art can only be scaled by whole multiples.
        /// </summary>
        public int Scale;                // px per map cell
        /// <summary>
        /// Null unless an entry sets it, and only popper (12), boss (63), bosspopper (60) and
        /// bosspopper_rest (56) do. It is a row index into the frame, counted from 0 at the top. In
        /// PopperBody, row 12 is the first row below the 12-row bell, the same bell PopperBellRest
        /// repeats. That puts popper's pivot where its tentacles begin rather than at the bottom of
        /// the long tentacle fringe.
        /// </summary>
        public int? FeetRow;             // override where the feet pivot lands (bigger art)
        /// <summary>
        /// Defaults to 1.2f for any initializer that omits it, though every entry in All sets it
        /// anyway. Lurker uses 1.25f, the three boss-sized entries use 1.15f, and the rest use
        /// 1.2f.
        /// </summary>
        public float OverflowX = 1.2f;
    }

    // ================================================================ LURKER =====
    private static readonly Dictionary<char, Color> LurkerPal = new()
    {
        ['.'] = Color.Transparent,
        ['o'] = P(230, 90, 90, 0.30f),   // outline glow
        ['m'] = P(225, 85, 85, 0.60f),
        ['b'] = P(210, 70, 70, 0.85f),
        ['c'] = Solid(200, 55, 55),       // core
        ['h'] = P(255, 200, 195, 0.55f),  // highlight
        ['d'] = Solid(120, 30, 30),
    };
    /// <summary>
    /// A single 24-by-15 still frame. The palette letters are layered from the edge inward: 'o' at
    /// 0.30 alpha forms the rim, then 'm' at 0.60 and 'b' at 0.85, with the solid 'c' core in rows
    /// 7 to 9. This makes opacity rise toward the centre for a soft glowing edge. 'h' marks a
    /// highlight patch near the top-left, and solid 'd' darkens the lower sides and the split
    /// bottom row.
    /// </summary>
    private static readonly string[] LurkerBody =
    {
        "........oooooooo........",
        "......oommmmmmmmoo......",
        ".....ommmhhhhmmmmmo.....",
        "....ommmhhhhhhmmmmmo....",
        "...ommmmhhhhmmmmmmmmo...",
        "..ommmbbbbbbbbbbbbmmmo..",
        "..ommbbbbbbbbbbbbbbbmo..",
        ".ombbbbbbbccbbbbbbbbbmo.",
        ".ombbbbbbccccbbbbbbbbmo.",
        ".obbbbbbbccccbbbbbbbbbo.",
        ".obbbbbbbbbbbbbbbbbbbbo.",
        ".dbbbbbbbbbbbbbbbbbbbbd.",
        ".ddbbbbbbbbbbbbbbbbbbdd.",
        "..ddbbbbbbbbbbbbbbbbdd..",
        "..dd...dddddddd...dd....",
    };

    // ================================================================ SKITTER ====
    private static readonly Dictionary<char, Color> SkitterPal = new()
    {
        ['.'] = Color.Transparent,
        ['o'] = P(90, 230, 220, 0.30f),
        ['m'] = P(80, 220, 210, 0.60f),
        ['b'] = P(60, 200, 190, 0.85f),
        ['c'] = Solid(40, 180, 175),
        ['h'] = P(210, 255, 250, 0.55f),
        ['d'] = Solid(20, 110, 110),
        ['t'] = P(60, 200, 190, 0.70f),
    };
    /// <summary>
    /// An 18-by-12 still frame built with the same letter layering as the lurker but in a cyan
    /// palette. The solid 'c' core sits in rows 5 to 8. The last row holds five separate 't' cells,
    /// drawn at 0.70 alpha from the 't' entry that only this palette among the first two adds.
    /// Because the frame never changes, the 0.5 s FrameTime in All has no visible effect.
    /// </summary>
    private static readonly string[] SkitterBody =
    {
        "......oooooo......",
        "....oommmmmmoo....",
        "...ommmhhhhmmmo...",
        "..ommmhhhhhhmmmo..",
        "..ommbbbbbbbbmmo..",
        ".ombbbbccccbbbbmo.",
        ".obbbbccccccbbbbo.",
        ".obbbbccccccbbbbo.",
        ".obbbbbccccbbbbbo.",
        "..dbbbbbbbbbbbbd..",
        "..ddbbbbbbbbbbdd..",
        "..t..t..t..t..t...",
    };

    // ================================================================= FLICKER ===
    private static readonly Dictionary<char, Color> FlickerPal = new()
    {
        ['.'] = Color.Transparent,
        ['o'] = P(255, 140, 40, 0.35f),
        ['r'] = Solid(240, 100, 30),
        ['w'] = Solid(255, 210, 90),
        ['e'] = Solid(80, 20, 10),
    };
    /// <summary>
    /// A 12-by-11 still frame that is mirror-symmetric left to right. A ring of solid 'r' surrounds
    /// a bright 'w' fill, with the darkest colour 'e' as a 2-by-2 block in the middle of rows 4 and
    /// 5. Only the outermost 'o' cells are translucent, at 0.35 alpha, so this creature reads
    /// almost fully opaque compared with the gel-like ones above.
    /// </summary>
    private static readonly string[] FlickerBody =
    {
        "....oooo....",
        "...orrrro...",
        "..orrwwrro..",
        "..orwwwwro..",
        "..rwweewwr..",
        "..rwweewwr..",
        "..orwwwwro..",
        "..orrwwrro..",
        "...orrrro...",
        "...oorroo...",
        "....oooo....",
    };

    // ================================================================= SCORCHER ==
    private static readonly Dictionary<char, Color> ScorcherPal = new()
    {
        ['.'] = Color.Transparent,
        ['o'] = P(255, 130, 40, 0.40f),
        ['r'] = Solid(230, 80, 30),
        ['w'] = Solid(255, 200, 80),
        ['e'] = Solid(90, 25, 10),
    };
    /// <summary>
    /// A 14-by-7 still frame whose rounded head sits in the left five or six columns. A block of
    /// translucent 'o' cells runs to the right through the middle three rows as a trailing glow.
    /// The two 'e' pairs in rows 2 and 4 use the dark palette entry, and the rightmost two columns
    /// stay blank on every row.
    /// </summary>
    private static readonly string[] ScorcherBody =
    {
        "..rr..........",
        ".orwwo........",
        "orweewrooooo..",
        "orwwwwrooooo..",
        "orweewrooooo..",
        ".orwwo........",
        "..rr..........",
    };

    // ================================================================ EMBERFANG ==
    private static readonly Dictionary<char, Color> EmberfangPal = new()
    {
        ['.'] = Color.Transparent,
        ['o'] = P(255, 150, 40, 0.35f),   // outline glow
        ['r'] = Solid(200, 40, 30),       // body
        ['y'] = P(255, 200, 70, 0.90f),   // eye band
        ['e'] = Solid(255, 240, 180),     // pupil
        ['d'] = Solid(120, 20, 20),       // teeth
        ['l'] = Solid(150, 30, 25),       // gills
    };
    /// <summary>
    /// The first of emberfang's two 15-by-13 frames, with the 'l' gill cells spread out toward the
    /// frame edges. The central body is drawn in identical columns in both frames (for example
    /// "orrrrro" at columns 4 to 10 in row 2), so switching frames moves only the gills. At the
    /// 0.10 s FrameTime the pair alternates five times a second.
    /// </summary>
    private static readonly string[] EmberfangBody =  // gills spread
    {
        "...o.......o...",
        "l..oo.....oo..l",
        ".l..orrrrro..l.",
        "..l.orrrrro.l..",
        ".l.orryyyrro.l.",
        "l..oryeyeyro..l",
        ".l.orryyyrro.l.",
        "..l.orrrrro.l..",
        ".l..odrrrdo..l.",
        "l....ddddd....l",
        "..l..o...o..l..",
        "...l.......l...",
        "..l.........l..",
    };
    /// <summary>
    /// The second emberfang frame: every row matches EmberfangBody except where the 'l' cells now
    /// hug the body outline instead of fanning outward. Keeping the width, height and body columns
    /// the same as the first frame is what stops the creature from jittering as the two frames
    /// swap.
    /// </summary>
    private static readonly string[] EmberfangBody2 =  // gills closed around body
    {
        "...o.......o...",
        ".l.oo.....oo.l.",
        "..l.orrrrro.l..",
        "...lorrrrrol...",
        "..lorryyyrrol..",
        ".l.oryeyeyro.l.",
        "..lorryyyrrol..",
        "...lorrrrrol...",
        "..l.odrrrdo.l..",
        ".l...ddddd...l.",
        "...l.o...o.l...",
        "....l.....l....",
        "...l.......l...",
    };

    // ================================================================= POPPER ====
    private static readonly Dictionary<char, Color> PopperPal = new()
    {
        ['.'] = Color.Transparent,
        ['o'] = P(210, 185, 250, 0.30f),  // outline glow
        ['m'] = P(200, 170, 245, 0.55f),
        ['b'] = P(180, 150, 235, 0.80f),  // bell/stalk band
        ['c'] = Solid(160, 130, 225),     // core
        ['h'] = P(245, 235, 255, 0.55f),  // highlight
        ['d'] = Solid(90, 70, 140),       // edge dark
        ['t'] = P(180, 150, 235, 0.65f),  // tentacles
        ['g'] = P(245, 220, 255, 0.70f),  // inner glow
    };
    /// <summary>
    /// The full 16-by-22 popper: rows 0 to 11 are the bell, identical to PopperBellRest, and rows
    /// 12 to 21 are a fringe of single 't' cells. The 'g' cells form a small inner glow in rows 5
    /// to 8. The popper entry in All sets FeetRow to 12, which is the first row below the bell.
    /// That way the long tentacle fringe hangs below the pivot instead of lifting the whole bell.
    /// </summary>
    private static readonly string[] PopperBody =
    {
        ".....oooooo.....",
        "...oommmmmmoo...",
        "..ommhhhhhhmmo..",
        ".ommhhhhhhhhmmo.",
        ".ombbbbbbbbbbmo.",
        "ombbbbbggbbbbbmo",
        "obbbbbggggbbbbbo",
        "obbbbbggggbbbbbo",
        "obbbbbbggbbbbbbo",
        ".obbbbbbbbbbbbo.",
        ".dbbbbbbbbbbbbd.",
        "..ddbbbbbbbbdd..",
        "..t.dd.dd.dd.t..",
        ".t.t.t.t.t.t.t..",
        "t..t..t.t..t..t.",
        ".t..t..t..t..t..",
        "..t...t..t...t..",
        ".t.....t.t....t.",
        "t.......t......t",
        "...t....t...t...",
        "..t.....t......t",
        ".t......t...t...",
    };
    /// <summary>
    /// Exactly the first 12 rows of PopperBody, with no tentacles. The popper_rest entry leaves
    /// FeetRow null. Because the bell rows are copied and not re-drawn, the rest form and the full
    /// form line up cell for cell across the bell. An edit to one copy needs the same edit in the
    /// other, or the bell will visibly change when the entry used switches.
    /// </summary>
    private static readonly string[] PopperBellRest =  // rows 0-11, the closed cap
    {
        ".....oooooo.....",
        "...oommmmmmoo...",
        "..ommhhhhhhmmo..",
        ".ommhhhhhhhhmmo.",
        ".ombbbbbbbbbbmo.",
        "ombbbbbggbbbbbmo",
        "obbbbbggggbbbbbo",
        "obbbbbggggbbbbbo",
        "obbbbbbggbbbbbbo",
        ".obbbbbbbbbbbbo.",
        ".dbbbbbbbbbbbbd.",
        "..ddbbbbbbbbdd..",
    };

    // ================================================================== BOSS =====
    private static readonly Dictionary<char, Color> BossPal = new()
    {
        ['.'] = Color.Transparent,
        ['o'] = P(170, 80, 160, 0.55f),   // outline glow
        ['m'] = P(160, 70, 150, 0.82f),
        ['b'] = P(140, 55, 135, 0.94f),
        ['c'] = Solid(120, 45, 120),      // core
        ['h'] = P(235, 170, 225, 0.55f),  // highlight
        ['d'] = Solid(70, 25, 70),
        ['t'] = P(140, 55, 135, 0.78f),   // tentacles
        ['g'] = P(255, 180, 240, 0.78f),  // inner glow
    };
    /// <summary>
    /// Uses the same RGB values as PopperPal for every letter, but the translucent letters are made
    /// more opaque: 'o' goes from 0.30 to 0.50, 'm' from 0.55 to 0.80, 'b' from 0.80 to 0.93, 't'
    /// from 0.65 to 0.80 and 'g' from 0.70 to 0.78. The solid 'c' and 'd' and the 0.55 highlight
    /// are unchanged. BossPal raises its edge alphas in the same way, so the large boss art looks
    /// denser than the small creatures.
    /// </summary>
    private static readonly Dictionary<char, Color> BossPopperPal = new()
    {
        ['.'] = Color.Transparent,
        ['o'] = P(210, 185, 250, 0.50f),  // outline glow
        ['m'] = P(200, 170, 245, 0.80f),
        ['b'] = P(180, 150, 235, 0.93f),
        ['c'] = Solid(160, 130, 225),     // core
        ['h'] = P(245, 235, 255, 0.55f),  // highlight
        ['d'] = Solid(90, 70, 140),
        ['t'] = P(180, 150, 235, 0.80f),  // tentacles
        ['g'] = P(245, 220, 255, 0.78f),  // inner glow
    };
    /// <summary>
    /// The first of the boss's two frames, each row 104 cells wide. Three 'c' rings with 'g'
    /// centres run across the middle of the body, and a band of alternating 'd' and 'b' cells sits
    /// below them. Solid 'd' rows close the bottom, with short 't' tentacles under them. The boss
    /// entry sets FeetRow to 63 for this art, and the 0.2 s FrameTime swaps it with BossBodyB.
    /// </summary>
    private static readonly string[] BossBodyA = { "........................................................................................................", "........................................................................................................", "............................................oooooooooooooooo............................................", "......................................oooooooooooooooooooooooooooo......................................", "...................................ooooooooommmmmmmmmmmmmmmmooooooooo...................................", "................................ooooooommmmmmmmmmmmmmmmmmmmmmmmmmooooooo................................", ".............................oooooommmmmmmmmmbbbbbbbbbbbbbbmmmmmmmmmmoooooo.............................", "...........................ooooommmmmmmbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmmmooooo...........................", ".........................ooooommmmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmmooooo.........................", ".......................oooommmmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmmoooo.......................", ".....................oooommmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmoooo.....................", "....................oooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo....................", "..................oooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo..................", ".................oooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo.................", "................ooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmooo................", "...............ooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmooo...............", "..............ooommmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo..............", ".............ooommmbbbbbbbbbbbbbhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.............", "............ooommmbbbbbbbbbbbbhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo............", "...........ooommmbbbbbbbbbbbbhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo...........", "..........ooommmbbbbbbbbbbbbhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo..........", ".........ooommmbbbbbbbbbbbbhhhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.........", ".........ooommmbbbbbbbbbbbbhhhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.........", "........ooommmbbbbbbbbbbbbbhhhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo........", ".......ooommmbbbbbbbbbbbbbbhhhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.......", ".......ooommbbbbbbbbbbbbbbbhhhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo.......", "......ooommmbbbbbbbbbbbbbbbhhhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo......", "......ooommbbbbbbbbbbbbbbbbbhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo......", ".....ooommmbbbbbbbbbbbbbbbbbhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.....", ".....ooommbbbbbbbbbbbbbbbbbbbbhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo.....", ".....oommmbbbbbbbbbbbbbbbbbbbbbhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo.....", "....ooommmbbbbbbbbbbbbbbbbbbbbbbbbbhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo....", "....ooommbbbbbbbbbbbbbbbbbbcccccbbbbbbbbbbbbbbbbbbccccbbbbbbbbbbbbbbbbbbcccccbbbbbbbbbbbbbbbbbbmmooo....", "....oommmbbbbbbbbbbbbbbbbbcccccccbbbbbbbbbbbbbbbccccccccbbbbbbbbbbbbbbbcccccccbbbbbbbbbbbbbbbbbmmmoo....", "....oommmbbbbbbbbbbbbbbbbcccccccccbbbbbbbbbbbbbccccccccccbbbbbbbbbbbbbcccccccccbbbbbbbbbbbbbbbbmmmoo....", "...ooommmbbbbbbbbbbbbbbbcccgggggcccbbbbbbbbbbbbcccggggcccbbbbbbbbbbbbcccgggggcccbbbbbbbbbbbbbbbmmmooo...", "...ooommbbbbbbbbbbbbbbbbcccgggggcccbbbbbbbbbbbcccggggggcccbbbbbbbbbbbcccgggggcccbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbccgggggggccbbbbbbbbbbbcccggggggcccbbbbbbbbbbbccgggggggccbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbccgggggggccbbbbccccbbbcccggggggcccbbbccccbbbbccgggggggccbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbcccgggggcccbbccccccccbbccggggggccbbccccccccbbcccgggggcccbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbcccgggccccbcccccccccbbccccggccccbbcccccccccbccccgggcccbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbcccccccccbbcccggggcccbbccccccccbbcccggggcccbbcccccccccbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbcccccccbbcccggggggccbbbccccccbbbccggggggcccbbcccccccbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbbbbcccggggggccbbbbbbbbbbbbccggggggcccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbbbbcccggggggccccbbbbbbbbccccggggggcccbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "....oommmbbbbbbbbbbbbbbbbbbbbbbbbbbcccgggggcccccccbbbbcccccccgggggcccbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo....", "....oommmbbbbbbbbbbbbbbbbbbbbbbbbbbbcccgggcccccccccbbcccccccccgggcccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo....", "....ooommbbbbbbbbbbbbbbbbbbbbbbbbbbbcccccccccgggcccbbcccgggcccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo....", "....ooommmbbbbbbbbbbbbbbbbbbbbbbbbbbbcccccccgggggccccccgggggcccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo....", ".....oommmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbcccggggggccccccggggggcccbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo.....", ".....ooommbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbcccggggggccccccggggggcccbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo.....", ".....ooommmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbccggggggccccccggggggccbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.....", "......ooommbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbcccggggcccbbcccggggcccbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo......", "......ooommmbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdcccccccccdbcccccccccbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdmmmooo......", ".......ooommdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdcccccccdbdbcccccccbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbmmooo.......", ".......ooommmdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbccdbdbdbdbdbccdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbmmmooo.......", "........ooommmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmooo........", ".........ooommmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmooo.........", ".........ooommmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmooo.........", "..........ooommmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmooo..........", "...........dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd...........", "............dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd............", ".............dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd.............", "..............tt.......tt.......tt.......tt........tt.......tt.......tt.......tt.......tt...............", "..............tt.......tt.......t.t......tt........tt.......t........tt.......t........tt...............", "................t......t..........t......t...........t......t..........t......t..........t..............", ".................t....t............t.....t............t....t............t....t............t.............", ".................t....t.................t.............t.................t.................t.............", "........................................t...............................................................", "........................................................................................................" };
    /// <summary>
    /// Repeats BossBodyA row for row through the body. The visible difference is in the tentacle
    /// rows at the bottom, where several tips bend the other way. Alternating the two at 0.2 s
    /// therefore makes only the tentacles sway while the body stays still. A body edit must be
    /// copied into both frames, or the body will flicker between versions.
    /// </summary>
    private static readonly string[] BossBodyB = { "........................................................................................................", "........................................................................................................", "............................................oooooooooooooooo............................................", "......................................oooooooooooooooooooooooooooo......................................", "...................................ooooooooommmmmmmmmmmmmmmmooooooooo...................................", "................................ooooooommmmmmmmmmmmmmmmmmmmmmmmmmooooooo................................", ".............................oooooommmmmmmmmmbbbbbbbbbbbbbbmmmmmmmmmmoooooo.............................", "...........................ooooommmmmmmbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmmmooooo...........................", ".........................ooooommmmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmmooooo.........................", ".......................oooommmmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmmoooo.......................", ".....................oooommmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmoooo.....................", "....................oooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo....................", "..................oooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo..................", ".................oooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo.................", "................ooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmooo................", "...............ooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmooo...............", "..............ooommmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo..............", ".............ooommmbbbbbbbbbbbbbhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.............", "............ooommmbbbbbbbbbbbbhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo............", "...........ooommmbbbbbbbbbbbbhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo...........", "..........ooommmbbbbbbbbbbbbhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo..........", ".........ooommmbbbbbbbbbbbbhhhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.........", ".........ooommmbbbbbbbbbbbbhhhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.........", "........ooommmbbbbbbbbbbbbbhhhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo........", ".......ooommmbbbbbbbbbbbbbbhhhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.......", ".......ooommbbbbbbbbbbbbbbbhhhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo.......", "......ooommmbbbbbbbbbbbbbbbhhhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo......", "......ooommbbbbbbbbbbbbbbbbbhhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo......", ".....ooommmbbbbbbbbbbbbbbbbbhhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.....", ".....ooommbbbbbbbbbbbbbbbbbbbbhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo.....", ".....oommmbbbbbbbbbbbbbbbbbbbbbhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo.....", "....ooommmbbbbbbbbbbbbbbbbbbbbbbbbbhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo....", "....ooommbbbbbbbbbbbbbbbbbbcccccbbbbbbbbbbbbbbbbbbccccbbbbbbbbbbbbbbbbbbcccccbbbbbbbbbbbbbbbbbbmmooo....", "....oommmbbbbbbbbbbbbbbbbbcccccccbbbbbbbbbbbbbbbccccccccbbbbbbbbbbbbbbbcccccccbbbbbbbbbbbbbbbbbmmmoo....", "....oommmbbbbbbbbbbbbbbbbcccccccccbbbbbbbbbbbbbccccccccccbbbbbbbbbbbbbcccccccccbbbbbbbbbbbbbbbbmmmoo....", "...ooommmbbbbbbbbbbbbbbbcccgggggcccbbbbbbbbbbbbcccggggcccbbbbbbbbbbbbcccgggggcccbbbbbbbbbbbbbbbmmmooo...", "...ooommbbbbbbbbbbbbbbbbcccgggggcccbbbbbbbbbbbcccggggggcccbbbbbbbbbbbcccgggggcccbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbccgggggggccbbbbbbbbbbbcccggggggcccbbbbbbbbbbbccgggggggccbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbccgggggggccbbbbccccbbbcccggggggcccbbbccccbbbbccgggggggccbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbcccgggggcccbbccccccccbbccggggggccbbccccccccbbcccgggggcccbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbcccgggccccbcccccccccbbccccggccccbbcccccccccbccccgggcccbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbcccccccccbbcccggggcccbbccccccccbbcccggggcccbbcccccccccbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbcccccccbbcccggggggccbbbccccccbbbccggggggcccbbcccccccbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbbbbcccggggggccbbbbbbbbbbbbccggggggcccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbbbbcccggggggccccbbbbbbbbccccggggggcccbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "....oommmbbbbbbbbbbbbbbbbbbbbbbbbbbcccgggggcccccccbbbbcccccccgggggcccbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo....", "....oommmbbbbbbbbbbbbbbbbbbbbbbbbbbbcccgggcccccccccbbcccccccccgggcccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo....", "....ooommbbbbbbbbbbbbbbbbbbbbbbbbbbbcccccccccgggcccbbcccgggcccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo....", "....ooommmbbbbbbbbbbbbbbbbbbbbbbbbbbbcccccccgggggccccccgggggcccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo....", ".....oommmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbcccggggggccccccggggggcccbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo.....", ".....ooommbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbcccggggggccccccggggggcccbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo.....", ".....ooommmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbccggggggccccccggggggccbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.....", "......ooommbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbcccggggcccbbcccggggcccbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo......", "......ooommmbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdcccccccccdbcccccccccbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdmmmooo......", ".......ooommdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdcccccccdbdbcccccccbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbmmooo.......", ".......ooommmdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbccdbdbdbdbdbccdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbmmmooo.......", "........ooommmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmooo........", ".........ooommmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmooo.........", ".........ooommmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmooo.........", "..........ooommmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmooo..........", "...........dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd...........", "............dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd............", ".............dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd.............", "..............tt.......tt.......tt.......tt........tt.......tt.......tt.......tt.......tt...............", "..............tt.......tt.......t........tt........tt.......t.t......tt.......t.t......tt...............", "..............t..........t......t..........t.......t..........t......t..........t......t................", ".............t............t....t...........t......t............t....t............t....t.................", ".............t............t.................t.....t.................t.................t.................", "............................................t...........................................................", "........................................................................................................" };
    /// <summary>
    /// The single 96-cell-wide frame for bosspopper. One large 'c' ring with a broad 'g' centre
    /// sits under a highlighted dome, and many long, uneven 't' tentacle trails run far below the
    /// body, padded out with blank rows at the bottom. The entry's FeetRow of 60 places the pivot
    /// inside the frame instead of at its last row, so those trailing rows hang below the pivot.
    /// </summary>
    private static readonly string[] PopperBossBody = { "........................................oooooooooooooooo........................................", "..................................oooooooooooooooooooooooooooo..................................", "..............................oooooooooommmmmmmmmmmmmmmmoooooooooo..............................", "...........................ooooooommmmmmmmmmmmmmmmmmmmmmmmmmmmooooooo...........................", "........................ooooooommmmmmmmmbbbbbbbbbbbbbbbbmmmmmmmmmooooooo........................", "......................oooooommmmmmmbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmmmoooooo......................", "....................ooooommmmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmmooooo....................", "..................ooooommmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmooooo..................", ".................oooommmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmoooo.................", "...............oooommmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmoooo...............", "..............oooommmmbbbbbbbbbbhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo..............", "............oooommmmmbbbbbbbhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmoooo............", "...........oooommmmbbbbbbbhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo...........", "..........oooommmmbbbbbbbhhhhhhhhhhhhhhhbbbbbccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo..........", ".........oooommmmbbbbbbbhhhhhhhhhhhhhhhhhbccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo.........", ".........ooommmmbbbbbbbbhhhhhhhhhhhhhhhhccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbmmmmooo.........", "........ooommmmbbbbbbbbbhhhhhhhhhhhhhhccccccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbmmmmooo........", ".......ooommmmbbbbbbbbbbhhhhhhhhhhhhhccccccccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbmmmmooo.......", "......oooommmbbbbbbbbbbbhhhhhhhhhhhhccccccccccggggccccccccccbbbbbbbbbbbbbbbbbbbbbbbmmmoooo......", "......ooommmbbbbbbbbbbbbhhhhhhhhhhhccccccccggggggggggccccccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo......", ".....ooommmmbbbbbbbbbbbbbhhhhhhhhhcccccccggggggggggggggcccccccbbbbbbbbbbbbbbbbbbbbbbmmmmooo.....", ".....ooommmbbbbbbbbbbbbbbhhhhhhhhhccccccggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo.....", "....ooommmmbbbbbbbbbbbbbbbbhhhhhhccccccggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbmmmmooo....", "....ooommmbbbbbbbbbbbbbbbbbbhhhhhcccccggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo....", "....ooommmbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbmmmooo....", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "....ooommmbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo....", "....ooommmbbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbmmmooo....", "....ooommmmbbbbbbbbbbbbbbbbbbbbbbbccccccccggggggggggggccccccccbbbbbbbbbbbbbbbbbbbbbbbmmmmooo....", ".....ooommmbbbbbbbbbbbbbbbbbbbbbbbbcccccccccggggggggcccccccccbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.....", ".....dddmmmmbbbbbbbbbbbbbbbbbbbbbbbbccccccccccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbmmmmddd.....", "......dddmmmbbbbbbbbbbbbbbbbbbbbbbbbbccccccccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbmmmdd.......", "......d.ddmmmbbbbbbbbbbbbbbbbbbbbbbbbbbccccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbmmmdd........", ".........dmmmmbbbbbbbbbbbbbbbbbbbbbbbbbbccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmd.........", ".......t.ddmmmmdbdbdbdbdbdbdbdbdbdbdbdbbbbbccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmdd.........", ".......t..ddmmmmdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbbbbbbbbbbbmmmmddd.........", ".......t..dddmmmmdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbmmmmdddd.........", "........t.ddddmmmmdddddddddddddddddddddbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbmmmmdddd.t........", "........tt.ddddmmmmdddddddddddddddddddddddddddddddddddddddddddddddddddbdbdbdbmmmmdddd.t.........", ".......t....dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd..tt........", ".......t......dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd....t.........", ".......t.......dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd.....tt........", ".......t.......ttdddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd......t..........", ".......t.......tt.dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd.t....t...........", "........t.....t.....ddd.dddddddddddddddddddddddddddddddddddddddddddddddd..dd...tt...t...........", "........t....tt.......dtt.ddddddddddddddddddddddddddddddddddddddddddddd........t....t...........", "........t.....t.........t.dddddddddddddddddddddddddddddddddddddddddddddt.......t...t............", ".......t.....t.........tt..dddddddddddddddddddddddddddddddddddddddddd..t.......t....t...........", ".......t.....t.........tt.....dttdddddd.dddddddddddddddd..dddddddd....t.......t....t............", "......t.......t........tt.....tt..dddddt..ddddddddddddd...dddd.tt.....t.......t.....t...........", ".....t........t........t......t.......t...dddddtdddddddtt.....t......t........t.....t...........", ".....t.......t.........t......tt.....t.........t.......t......t......t........t....t............", ".....t.......t.........t.....t.......t........tt.......t.....tt.....t..........t...t............", "....t.......t..........t......t.......tt......tt.......tt.....tt....t..........t..t.............", "....t.......t..........t......t.......t........tt......tt.....t.....t...........t.t.............", "....t........t........t......t.......t.........t........t....t......t...........t..t............", "....t........t.......t......t.......t.........t.........t...t.......t..........t....t...........", "....t.........t......t.....t........t.........t........t....t.......t..........t....t...........", "....t.........t.....t......t.......t.........t..........t....t......t.........t....t............", "...t...............t.......t.......t..........t.........t....t.......t.......t....t.............", "...t..........t....t.......t.......t.........t..........t....t.......t......t....t..............", "..t.................t......t.......t.........t..........t....t.......t......t....t..............", "..t.................t......t......t...........t.........t....t.......t......t....t..............", ".t..................t.....t......t............t........t.....t........t.....t....t..............", ".t........................t......t............t.........t....t........t.....t....t..............", "t.........................t.....t.............t..........t...t.........t.........t..............", "...................t.......t.....t............t.........t....t.........t.........t..............", "...........................t.................t...........t...t..........t........t..............", "..........................t.................t................t..........t.......................", "..........................t.................t............t...t..........t........t..............", "..........................t..................t...........t...t.........t.........t..............", ".........................t...................................t........t.........................", "..........................t.................t................t.........t........................", "..........................t..................t..........................t.......................", "..........................t.....................................................................", "..........................t.....................................................................", "..........................t.....................................................................", "..........................t.....................................................................", "..........................t.....................................................................", "................................................................................................", "...........................t....................................................................", "................................................................................................", "................................................................................................", "................................................................................................", "................................................................................................" };
    /// <summary>
    /// The first bosspopper_rest frame, also 96 cells wide, in the same dome-and-ring style as
    /// PopperBossBody. Instead of the long trails, it ends in short 't' stubs under the solid 'd'
    /// rows, much like the boss. Its entry uses 56 for FeetRow and a 0.2 s FrameTime to alternate
    /// with PopperBossRestB.
    /// </summary>
    private static readonly string[] PopperBossRestA = { "................................................................................................", "................................................................................................", "........................................oooooooooooooooo........................................", "...................................oooooooooooooooooooooooooo...................................", "...............................oooooooooommmmmmmmmmmmmmoooooooooo...............................", "............................ooooooommmmmmmmmmmmmmmmmmmmmmmmmmooooooo............................", "..........................oooooommmmmmmmmbbbbbbbbbbbbbbmmmmmmmmmoooooo..........................", ".......................oooooommmmmmmbbbbbbbbbbbbbbbbbbbbbbbbmmmmmmmoooooo.......................", ".....................ooooommmmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmmooooo.....................", "....................oooommmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmoooo....................", "..................oooommmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmoooo..................", ".................oooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo.................", "...............oooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo...............", "..............oooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo..............", ".............oooommmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoooo.............", "............ooommmmbbbbbbbbbbhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmooo............", "...........ooommmmbbbbbbbbbhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmooo...........", "..........ooommmmbbbbbbbbhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmooo..........", ".........ooommmmbbbbbbbbbhhhhhhhhhhhhhhhhbbbbbbccbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmooo.........", ".........ooommmbbbbbbbbbhhhhhhhhhhhhhhhhhbccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.........", "........ooommmbbbbbbbbbbhhhhhhhhhhhhhhhhccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo........", ".......ooommmbbbbbbbbbbbhhhhhhhhhhhhhhccccccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.......", ".......oommmbbbbbbbbbbbbhhhhhhhhhhhhhccccccccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo.......", "......ooommmbbbbbbbbbbbbhhhhhhhhhhhhcccccccccccggcccccccccccbbbbbbbbbbbbbbbbbbbbbbbbmmmooo......", "......oommmbbbbbbbbbbbbbhhhhhhhhhhhccccccccggggggggggccccccccbbbbbbbbbbbbbbbbbbbbbbbbmmmoo......", ".....ooommmbbbbbbbbbbbbbbhhhhhhhhhcccccccggggggggggggggcccccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo.....", ".....oommmbbbbbbbbbbbbbbbbhhhhhhhhccccccggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbmmmoo.....", "....ooommmbbbbbbbbbbbbbbbbbbhhhhhccccccggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo....", "....ooommbbbbbbbbbbbbbbbbbbbbbbhhccccccggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo....", "....oommmbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbmmmoo....", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "....oommmbbbbbbbbbbbbbbbbbbbbbbbbbcccccccggggggggggggggcccccccbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo....", "....ooommbbbbbbbbbbbbbbbbbbbbbbbbbbccccccccggggggggggccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo....", "....ooommmbbbbbbbbbbbbbbbbbbbbbbbbbbcccccccccccggcccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo....", ".....oommmbbbbbbbbbbbbbbbbbbbbbbbbbbbccccccccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo.....", ".....ooommmbbbbbbbbbbbbbbbbbbbbbbbbbbbccccccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.....", "......oommmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo......", "......ooommmdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbccccccccccccdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbmmmooo......", ".......oommmbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbccdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdmmmoo.......", ".......ooommmbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdmmmooo.......", "........ooommmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmooo........", ".........ooommmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmooo.........", ".........ooommmmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmmooo.........", "..........dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd..........", "...........dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd...........", "..............tt......tt......tt......tt.......tt......tt......tt......tt......tt...............", "..............tt......tt......tt......t........t.t.....t.......tt......t.......tt...............", "................t.....t.........t.....t..........t.....t.........t.....t.........t..............", ".................t...t..........t....t............t...t...........t...t...........t.............", ".................t...t...........t................................t...............t.............", ".................................t..............................................................", "................................................................................................", "................................................................................................" };
    /// <summary>
    /// Matches PopperBossRestA through the body and changes the short tentacle rows at the bottom.
    /// Alternating the two frames therefore animates only the stubs. As with the boss frames, both
    /// arrays must receive the same body edits.
    /// </summary>
    private static readonly string[] PopperBossRestB = { "................................................................................................", "................................................................................................", "........................................oooooooooooooooo........................................", "...................................oooooooooooooooooooooooooo...................................", "...............................oooooooooommmmmmmmmmmmmmoooooooooo...............................", "............................ooooooommmmmmmmmmmmmmmmmmmmmmmmmmooooooo............................", "..........................oooooommmmmmmmmbbbbbbbbbbbbbbmmmmmmmmmoooooo..........................", ".......................oooooommmmmmmbbbbbbbbbbbbbbbbbbbbbbbbmmmmmmmoooooo.......................", ".....................ooooommmmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmmooooo.....................", "....................oooommmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmoooo....................", "..................oooommmmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmmoooo..................", ".................oooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo.................", "...............oooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo...............", "..............oooommmmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmoooo..............", ".............oooommmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoooo.............", "............ooommmmbbbbbbbbbbhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmooo............", "...........ooommmmbbbbbbbbbhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmooo...........", "..........ooommmmbbbbbbbbhhhhhhhhhhhhhhhbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmooo..........", ".........ooommmmbbbbbbbbbhhhhhhhhhhhhhhhhbbbbbbccbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmmooo.........", ".........ooommmbbbbbbbbbhhhhhhhhhhhhhhhhhbccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.........", "........ooommmbbbbbbbbbbhhhhhhhhhhhhhhhhccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo........", ".......ooommmbbbbbbbbbbbhhhhhhhhhhhhhhccccccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.......", ".......oommmbbbbbbbbbbbbhhhhhhhhhhhhhccccccccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo.......", "......ooommmbbbbbbbbbbbbhhhhhhhhhhhhcccccccccccggcccccccccccbbbbbbbbbbbbbbbbbbbbbbbbmmmooo......", "......oommmbbbbbbbbbbbbbhhhhhhhhhhhccccccccggggggggggccccccccbbbbbbbbbbbbbbbbbbbbbbbbmmmoo......", ".....ooommmbbbbbbbbbbbbbbhhhhhhhhhcccccccggggggggggggggcccccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo.....", ".....oommmbbbbbbbbbbbbbbbbhhhhhhhhccccccggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbmmmoo.....", "....ooommmbbbbbbbbbbbbbbbbbbhhhhhccccccggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo....", "....ooommbbbbbbbbbbbbbbbbbbbbbbhhccccccggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo....", "....oommmbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbmmmoo....", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbcccccggggggggggggggggggggggcccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommbbbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbbmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "...ooommmbbbbbbbbbbbbbbbbbbbbbbbbbccccccggggggggggggggggccccccbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo...", "....oommmbbbbbbbbbbbbbbbbbbbbbbbbbcccccccggggggggggggggcccccccbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo....", "....ooommbbbbbbbbbbbbbbbbbbbbbbbbbbccccccccggggggggggccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbmmooo....", "....ooommmbbbbbbbbbbbbbbbbbbbbbbbbbbcccccccccccggcccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo....", ".....oommmbbbbbbbbbbbbbbbbbbbbbbbbbbbccccccccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo.....", ".....ooommmbbbbbbbbbbbbbbbbbbbbbbbbbbbccccccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmooo.....", "......oommmbbbbbbbbbbbbbbbbbbbbbbbbbbbbbccccccccccccccccbbbbbbbbbbbbbbbbbbbbbbbbbbbbbmmmoo......", "......ooommmdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbccccccccccccdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbmmmooo......", ".......oommmbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbccdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdmmmoo.......", ".......ooommmbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdbdmmmooo.......", "........ooommmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmooo........", ".........ooommmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmooo.........", ".........ooommmmddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddmmmmooo.........", "..........dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd..........", "...........dddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddddd...........", "..............tt......tt......tt......tt.......tt......tt......tt......tt......tt...............", "..............tt......tt......tt......t.t......t.......t.t.....tt......t.t.....tt...............", "..............t.........t.....t.........t......t.........t.....t.........t.....t................", ".............t...........t....t..........t....t...........t...t...........t...t.................", ".............t...........t...t................................t...............t.................", ".............................t..................................................................", "................................................................................................", "................................................................................................" };

    // ================================================================ CREEPER ===
    // Four cycling forms: tall, mid, wide, mid.
    private static readonly Dictionary<char, Color> CreeperPal = new()
    {
        ['.'] = Color.Transparent,
        ['o'] = P(245, 225, 95, 0.30f),   // outline glow
        ['m'] = P(240, 210, 70, 0.60f),   // top band
        ['b'] = P(228, 195, 50, 0.85f),   // mid band
        ['c'] = Solid(215, 170, 30),      // core
        ['h'] = P(255, 250, 205, 0.55f),  // highlight
        ['d'] = Solid(150, 110, 20),      // bottom band
        ['t'] = P(235, 200, 55, 0.75f),   // tentacles
    };
    /// <summary>
    /// The tallest of the creeper's three forms at 18 by 14, with the dome starting on row 0. The
    /// creeper entry plays the frames Tall, Mid, Wide, Mid at 0.15 s each. Because Mid is listed
    /// twice, the loop squashes and then stretches back smoothly instead of jumping from wide
    /// straight to tall.
    /// </summary>
    private static readonly string[] CreeperTall =
    {
        "......oooooo......",
        "....oommmmmmoo....",
        "...ommmhhhhmmmo...",
        "..ommmhhhhhhmmmo..",
        "..ommbbbbbbbbmmo..",
        ".ombbbbccccbbbbmo.",
        ".obbbbccccccbbbbo.",
        ".obbbbccccccbbbbo.",
        ".obbbbbccccbbbbbo.",
        "..ommbbbbbbbbmmo..",
        "..ombbbbbbbbbbmo..",
        "..dbbbbbbbbbbbbd..",
        "..ddbbbbbbbbbbdd..",
        "..tt.tt.tt.tt.tt..",
    };
    /// <summary>
    /// The middle form, also 18 by 14: two blank rows at the top make it shorter than CreeperTall,
    /// and the body fills the full width. The 't' row stays at the bottom. Appears twice in the
    /// creeper's frame list, as the step between tall and wide in both directions. Since the same
    /// array object is used twice, one edit affects both steps.
    /// </summary>
    private static readonly string[] CreeperMid =
    {
        "..................",
        "..................",
        "....oooooooooo....",
        "..oommmmmmmmmmoo..",
        ".ommmhhhhhhhhmmmo.",
        ".ommbbbbbbbbbbmmo.",
        "ombbbccccccccbbbmo",
        "obbbbccccccccbbbbo",
        "obbbbbccccccbbbbbo",
        "ommbbbbbbbbbbbbmmo",
        "obbbbbbbbbbbbbbbbo",
        "dbbbbbbbbbbbbbbbbd",
        ".dbbbbbbbbbbbbbbd.",
        ".t.t.t.t.t.t.t.t..",
    };
    /// <summary>
    /// The flattest form: five blank rows at the top leave a 9-row body spanning all 18 columns.
    /// Keeping the body at the bottom of a 14-row frame keeps the bottom edge fixed while the top
    /// sinks. The last row alternates 't' and '.' starting at column 0, one cell offset from
    /// CreeperMid's row.
    /// </summary>
    private static readonly string[] CreeperWide =
    {
        "..................",
        "..................",
        "..................",
        "..................",
        "..................",
        "...oooooooooooo...",
        ".oommmmmmmmmmmmoo.",
        "ommmhhhhhhhhhhmmmo",
        "ommbbbbbbbbbbbbmmo",
        "ombbbccccccccbbbmo",
        "obbbbbbccccbbbbbbo",
        "obbbbbbbbbbbbbbbbo",
        "dbbbbbbbbbbbbbbbbd",
        "t.t.t.t.t.t.t.t.t.",
    };

    // ================================================================ GREEN BLOB =
    private static readonly Dictionary<char, Color> GreenBlobPal = new()
    {
        ['.'] = Color.Transparent,
        ['o'] = P(120, 210, 100, 0.30f),
        ['m'] = P(100, 195, 80, 0.60f),
        ['b'] = P(80, 175, 65, 0.85f),
        ['c'] = Solid(60, 155, 50),
        ['h'] = P(200, 255, 190, 0.55f),
        ['d'] = Solid(40, 90, 35),
    };
    /// <summary>
    /// A 16-by-12 still frame of a low, rounded body with a 'c' core in rows 6 to 8. It shares
    /// GreenBlobPal with the dropped form below, so both keep the same colours when the game
    /// switches between the greenblob and greenblob_drop entries.
    /// </summary>
    private static readonly string[] GreenBlobBody =  // 16x12, a flat round gel
    {
        "......oooo......",
        "....oommmmoo....",
        "...ommmhhmmmo...",
        "..ommhhhhhhmmo..",
        "..ommbbbbbbmmo..",
        ".ombbbbbbbbbbmo.",
        ".obbbbccccbbbbo.",
        ".obbbccccccbbbo.",
        ".obbbbccccbbbbo.",
        "..dbbbbbbbbbbd..",
        "..ddbbbbbbbbdd..",
        "...ddbbbbbbdd...",
    };
    // The dropped form: the body teardrops down instead of rising.
    private static readonly string[] GreenBlobDrop =  // 16x15, taller than wide
    {
        ".......oo.......",
        ".......oo.......",
        "......ommo......",
        "......ommo......",
        ".....ommmmo.....",
        ".....ommhmo.....",
        "....ommhhmmo....",
        "...ombbhhbbmo...",
        "..ombbbbbbbbmo..",
        ".obbbbccccbbbbo.",
        ".obbbccccccbbbo.",
        "..dbbbbccbbbbd..",
        "..ddbbbbbbbbdd..",
        "...ddbbbbbbdd...",
        "....dddddddd....",
    };

    /// <summary>
    /// The one public lookup: each key is the creature name, also stored in the Def's Name field.
    /// Dictionary&lt;string, Def&gt; built without a comparer compares keys case-sensitively, so
    /// "Lurker" finds nothing. The indexer throws KeyNotFoundException on an unknown key, while
    /// TryGetValue returns false. Each Def references its palette and row arrays instead of copying
    /// them, which is why this initializer must stay below them: static initializers run top to
    /// bottom, and moving All higher would store nulls. readonly fixes only the field, so entries
    /// can still be added or replaced at runtime.
    /// </summary>
    public static readonly Dictionary<string, Def> All = new()
    {
        ["lurker"] = new Def { Name = "lurker", Palette = LurkerPal, Frames = new[] { LurkerBody }, FrameTime = 0.5f, Scale = 2, OverflowX = 1.25f },
        ["skitter"] = new Def { Name = "skitter", Palette = SkitterPal, Frames = new[] { SkitterBody }, FrameTime = 0.5f, Scale = 2, OverflowX = 1.2f },
        ["emberfang"] = new Def { Name = "emberfang", Palette = EmberfangPal, Frames = new[] { EmberfangBody, EmberfangBody2 }, FrameTime = 0.10f, Scale = 2, OverflowX = 1.2f },
        ["flicker"] = new Def { Name = "flicker", Palette = FlickerPal, Frames = new[] { FlickerBody }, FrameTime = 0.2f, Scale = 2, OverflowX = 1.2f },
        ["scorcher"] = new Def { Name = "scorcher", Palette = ScorcherPal, Frames = new[] { ScorcherBody }, FrameTime = 0.2f, Scale = 2, OverflowX = 1.2f },
        ["popper"] = new Def { Name = "popper", Palette = PopperPal, Frames = new[] { PopperBody }, FrameTime = 0.5f, Scale = 2, OverflowX = 1.2f, FeetRow = 12 },
        ["popper_rest"] = new Def { Name = "popper_rest", Palette = PopperPal, Frames = new[] { PopperBellRest }, FrameTime = 0.5f, Scale = 2, OverflowX = 1.2f },
        ["boss"] = new Def { Name = "boss", Palette = BossPal, Frames = new[] { BossBodyA, BossBodyB }, FrameTime = 0.2f, Scale = 2, OverflowX = 1.15f, FeetRow = 63 },
        ["bosspopper"] = new Def { Name = "bosspopper", Palette = BossPopperPal, Frames = new[] { PopperBossBody }, FrameTime = 0.5f, Scale = 2, OverflowX = 1.15f, FeetRow = 60 },
        ["bosspopper_rest"] = new Def { Name = "bosspopper_rest", Palette = BossPopperPal, Frames = new[] { PopperBossRestA, PopperBossRestB }, FrameTime = 0.2f, Scale = 2, OverflowX = 1.15f, FeetRow = 56 },
        ["creeper"] = new Def { Name = "creeper", Palette = CreeperPal, Frames = new[] { CreeperTall, CreeperMid, CreeperWide, CreeperMid }, FrameTime = 0.15f, Scale = 2, OverflowX = 1.2f },
        ["greenblob"] = new Def { Name = "greenblob", Palette = GreenBlobPal, Frames = new[] { GreenBlobBody }, FrameTime = 0.5f, Scale = 2, OverflowX = 1.2f },
        ["greenblob_drop"] = new Def { Name = "greenblob_drop", Palette = GreenBlobPal, Frames = new[] { GreenBlobDrop }, FrameTime = 0.5f, Scale = 2, OverflowX = 1.2f },
    };
}
