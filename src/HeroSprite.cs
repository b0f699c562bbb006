/*
 * Builds the hero's textures from character-grid art at construction, then composites them each
 * frame. A legs texture is chosen by movement state, facing and animator frame, and an upper-body
 * texture chosen by aim pose and facing is drawn over it at 3x scale. Callers set state with Set
 * and aim with SetAim, advance time with Update, then call Draw, which reads what those calls left
 * behind. The crouch state skips the legs/upper pairing and draws one full-height texture. When a
 * non-negative slime phase is passed, Draw also overlays a sweeping green band on an outline mask
 * of the drawn textures, built lazily and cached per texture pair.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static Scroller.PixelArt;

namespace Scroller;

/// Hero sprite: 16x32 art drawn at 3x. Standing = 16x20 upper body over a 16x12 legs frame.
/// Crouch = single merged prone pose. Five aim poses (level, up, up-diagonal, down,
/// down-diagonal). 4-frame run cycle.
public class HeroSprite
{
    /// <summary>
    /// State picks the legs animation in Draw, and Crouch also switches Draw to the merged prone
    /// texture instead of legs plus upper body.
    /// </summary>
    public enum State { Idle, Run, Jump, Fall, Crouch }
    /// <summary>
    /// AimPose keys the upper-body dictionaries and only affects the top 20 rows, so any aim pairs
    /// with any legs frame except while crouching.
    /// </summary>
    public enum AimPose { Level, Up, UpDiag, Down, DownDiag }

    /// <summary>
    /// Scale sets both the drawn size (16x32 art becomes 48x96) and the row step of the slime
    /// overlay. ArtW sets the width of rows made by Blank.
    /// </summary>
    private const int Scale = 3, ArtW = 16, ArtH = 32;

    // Standing = upper body (20 rows) draws on top of a 12-row legs frame.
    // Right = native art (gun/aim art faces right). Left = horizontal mirror, except the
    // level aim, which has its own left-facing art.
    private readonly Dictionary<State, Animation> _legsR = new();
    private readonly Dictionary<State, Animation> _legsL = new();
    private readonly Dictionary<AimPose, Texture2D> _upperR = new();
    private readonly Dictionary<AimPose, Texture2D> _upperL = new();
    private Texture2D _crouchR, _crouchL;  // single merged prone pose per facing
    /// <summary>
    /// Set always plays the right-facing animation, and Draw reuses its frame index for the left
    /// one. This works because each left animation has the same frame count as its right twin.
    /// </summary>
    private readonly Animator _animator = new();
    private State _state = State.Idle;
    private AimPose _aim = AimPose.Level;

    // Palette: K outline, D darkest (feet), S armor shade, L armor light, R red accent,
    // H highlight, G and A gun accents.
    private static readonly Dictionary<char, Color> Palette = new Dictionary<char, Color>
    {
        ['.'] = Color.Transparent, [' '] = Color.Transparent,
        ['K'] = new Color(21, 22, 26), ['D'] = new Color(10, 11, 13),
        ['S'] = new Color(59, 66, 80), ['L'] = new Color(110, 121, 140),
        ['R'] = new Color(229, 29, 47), ['H'] = new Color(255, 146, 158),
        ['G'] = new Color(255, 90, 60), ['A'] = new Color(51, 214, 230),
    };

    /// <summary>
    /// Every texture is baked once here from row strings. Each pose must end up as 32 rows of 16
    /// characters so that the upper, legs and crouch textures align at one draw origin.
    /// </summary>
    public HeroSprite(GraphicsDevice gd)
    {
        // 16 wide x 32 high.
        var blank12 = Blank(12);   // legs zone, standing
        // Legs frames put blank20 first, so their art lands in rows 20 to 31. Upper frames append
        // blank12, so theirs lands in rows 0 to 19.
        var blank20 = Blank(20);   // upper zone, legs frames

        // Upper-body aim poses (20 rows each), facing right.
        var level = new[]
        {
            ".....KKKK.......", "....KKKKKKK.....", "....KLLKKKK.....", "...KKKKKKSRK....",
            "...KKKKSRRRH....", "...KKKKKSRRK....", "....KKKKSSK.....", ".....KKKKK......",
            "....KKKKKKK.....", "..LSKKKKKKKK....", "..LSKKKKKKKKK...", "..LKKKKKKKKKK...",
            "..KKKKKKKKKKK...", "..KKKKKKKKKKKK..", "..KKKKKKKKKSSA..", "..KKKKKKKKSSAGG.",
            "..KKKKKKKKSSAGG.", "..KKKKKKKKKK....", "...KKKAAKKK.....", "....KKKKKK......",
        };
        var up = new[]
        {
            ".....KKKK.......", "....KKKKKKK.....", "....KLLKKKK.GG..", "...KKKKKKSR.GG..",
            "...KKKKSRRR.AA..", "...KKKKKSRR.SS..", "....KKKKSSK.SS..", ".....KKKKKKKSS..",
            "....KKKKKKKKSS..", "..LSKKKKKKKKSS..", "..LSKKKKKKKKK...", "..LKKKKKKKKKK...",
            "..KKKKKKKKKKK...", "..KKKKKKKKKK....", "..KKKKKKKKK.....", "...KKKKKKKK.....",
            "...KKKKKKKK.....", "...KKKAAKKK.....", "....KKKKKK......", "....KKKKKK......",
        };
        var upDiag = new[]
        {
            ".....KKKK.......", "....KKKKKKK.....", "....KLLKKKK.....", "...KKKKKKSRK....",
            "...KKKKSRRRH....", "...KKKKKSRRK....", "....KKKKSSK.....", ".....KKKKK......",
            "....KKKKKKK..SAG", "..LSKKKKKKK.SAG.", "..LSKKKKKKKKSA..", "..LKKKKKKKKK....",
            "..KKKKKKKKK.....", "..KKKKKKKKK.....", "..KKKKKKKKK.....", "...KKKKKKKK.....",
            "...KKKKKKKK.....", "...KKKAAKKK.....", "....KKKKKK......", "....KKKKKK......",
        };
        var down = new[]
        {
            ".....KKKK.......", "....KKKKKKK.....", "....KLLKKKK.....", "...KKKKKKSRK....",
            "...KKKKSRRRH....", "...KKKKKSRRK....", "....KKKKSSK.....", ".....KKKKK......",
            "....KKKKKKK.....", "..LSKKKKKKKK....", "..LSKKKKKKKKS...", "..LKKKKKKKKSS...",
            "..KKKKKKKKKSS...", "..KKKKKKKKKSS...", "..KKKKKKKKKSS...", "...KKKKKKKKSS...",
            "...KKKKKKKKSA...", "...KKKAAKK.AA...", "....KKKKKK.GG...", "....KKKKKK.GG...",
        };
        var downDiag = new[]
        {
            ".....KKKK.......", "....KKKKKKK.....", "....KLLKKKK.....", "...KKKKKKSRK....",
            "...KKKKSRRRH....", "...KKKKKSRRK....", "....KKKKSSK.....", ".....KKKKK......",
            "....KKKKKKK.....", "..LSKKKKKKKK....", "..LSKKKKKKKK....", "..LKKKKKKKKK....",
            "..KKKKKKKKKK....", "..KKKKKKKKKKK...", "..KKKKKKKKKSK...", "...KKKKKKKSSA...",
            "...KKKAAKKSAG...", "....KKKKKKSAGG..", "....KKKKKK.AG...", "....KKKKKK......",
        };
        // Level aim drawn facing left.
        var levelLeft = new[]
        {
            ".......KKKK.....", ".....KKKKKKK....", ".....KKKKLLK....", "....KRSKKKKKK...",
            "....HRRRSKKKK...", "....KRRSKKKKK...", ".....KSSKKKK....", "......KKKKK.....",
            "....KKKKKKK.....", "....KKKKKKKKSL..", "...KKKKKKKKKSL..", "..KKKKKKKKKKKL..",
            "..KKKKKKKKKKK...", "..KKKKKKKKKKKK..", "..KKKKKKKKKKK...", ".GAKKKKKKKKKK...",
            ".GAKKKKKKKKKK...", "..KKKKKKKKKK....", "...KKKAAKKK.....", "....KKKKKK......",
        };

        // Merged prone pose: 16 blank rows over a 16-row prone figure.
        var crouch = new[]
        {
            "................", "................", "................", "................",
            "................", "................", "................", "................",
            "................", "................", "................", "................",
            "................", "................", "................", "................",
            ".....KKKK.......", "....KKKKKK......", "...KKKSRRH......", "...KKKKKSK......",
            "..LSKKKKKKK.....", "..KKKKKKKKKK....", "..KKKKKKKKKK....", "..KKKKKKKKKKK...",
            "..KKKKKKKSSAGG..", "..KKKKKKKKKK....", ".KKK.KKKKKK.KK..", ".KKKK......KKK..",
            ".KKK........KK..", "..KKK......KKK..", "..KKKK....KKKK..", "..DDD......DDD..",
        };

        // Upper frames sit on top of the blank legs zone.
        Texture2D Upper(string[] pose) => Bake(gd, Concat(pose, blank12), Palette);

        // Level right and level left come from separate art; the other four left poses are
        // mirrored copies of the right ones.
        _upperR[AimPose.Level] = Upper(level);
        _upperR[AimPose.Up] = Upper(up);
        _upperR[AimPose.UpDiag] = Upper(upDiag);
        _upperR[AimPose.Down] = Upper(down);
        _upperR[AimPose.DownDiag] = Upper(downDiag);
        _upperL[AimPose.Level] = Upper(levelLeft);
        _upperL[AimPose.Up] = Upper(Mirror(up));
        _upperL[AimPose.UpDiag] = Upper(Mirror(upDiag));
        _upperL[AimPose.Down] = Upper(Mirror(down));
        _upperL[AimPose.DownDiag] = Upper(Mirror(downDiag));

        // Single merged crouch per facing — facing is a sprite FLIP, never gun redraw.
        _crouchR = Bake(gd, crouch, Palette);
        // The crouch rows already number 32, so they are baked without padding.
        _crouchL = Bake(gd, Mirror(crouch), Palette);

        // Crouch animation object unused (draw is fully custom).
        var crouchAnim = new Animation(new[] { Bake(gd, Concat(blank20, Blank(12)), Palette) }, 1f);

        // Legs frames: 12 rows under the blank upper zone.
        var idle = Concat(blank20, new[]
        {
            "....KKKKKKKK....", "....KKK..KKK....", "....KKK..KKK....", "....KKK..KKK....",
            "....SKK..KKL....", "....KKK..KKK....", "....KKK..KKK....", "....KKK..KKK....",
            "...KKKK..KKKK...", "...LKKK..KKKL...", "...KKKK..KKKK...", "...DDD....DDD...",
        });
        // Run cycle: 4-frame stride.
        string[] frame1 = Concat(blank20, new[]
        {
            "....KKKKKKKK....", ".....KKK.KKK....", "....KKK...KKK...", "...KKK....KKK...",
            "...KKK....KKK...", "..KKK.....KKK...", "..KKK.....KKKK..", "..KKK......KKK..",
            ".KKKK......KKK..", ".KKK.......KKKL.", ".KKKK.......KKK.", ".DDD........DDD.",
        });
        string[] frame2 = Concat(blank20, new[]
        {
            "....KKKKKKKK....", "....KKK..KKK....", "....KKK..KKK....", "....KKK.KKK.....",
            "....KKKKKK......", "....KKK.KKK.....", "....KKK..KKK....", "....KKK..KKKK...",
            "...KKKK..KKK....", "...KKK...KKKL...", "...KKKK..KKK....", "...DDD...DDDD...",
        });
        string[] frame3 = Concat(blank20, new[]
        {
            "....KKKKKKKK....", "....KKK.KKK.....", "...KKK...KKK....", "...KKK....KKK...",
            "...KKK....KKK...", "...KKK.....KKK..", "..KKKK.....KKK..", "..KKK......KKK..",
            "..KKK......KKKL.", ".KKKK.......KKK.", ".KKK.......KKKL.", ".DDD........DDD.",
        });
        string[] frame4 = Concat(blank20, new[]
        {
            "....KKKKKKKK....", "....KKK..KKK....", "....KKK..KKK....", ".....KKK.KKK....",
            "......KKKKKK....", ".....KKK.KKK....", "....KKK..KKK....", "...KKKK..KKK....",
            "....KKK..KKKK...", "...KKKK...KKL...", "....KKK..KKKK...", "...DDDD...DDD...",
        });
        string[] jump = Concat(blank20, new[]
        {
            "....KKKKKKKK....", "....KKK..KKK....", "...KKK....KKK...", "...KKK....KKK...",
            "..KKK......KKK..", "..KKKK....KKKL..", "...KKKK..KKKK...", "....DDD..DDD....",
            "................", "................", "................", "................",
        });
        string[] fall = Concat(blank20, new[]
        {
            "....KKKKKKKK....", "...KKK....KKK...", "...KKK....KKK...", "..KKK......KKK..",
            "..KKK......KKK..", ".KKK........KKK.", ".KKK........KKL.", ".KKKK......KKKK.",
            "KKKK........KKKK", "KKK..........KKL", "KKKK........KKKK", "DDD..........DDD",
        });

        // Single-frame states use a duration of 1f; only Run cycles, at 0.11 per frame across four
        // frames.
        _legsR[State.Idle] = new Animation(new[] { Bake(gd, idle, Palette) }, 1f);
        _legsL[State.Idle] = new Animation(new[] { Bake(gd, Mirror(idle), Palette) }, 1f);
        _legsR[State.Run] = new Animation(new[] { Bake(gd, frame1, Palette), Bake(gd, frame2, Palette), Bake(gd, frame3, Palette), Bake(gd, frame4, Palette) }, 0.11f);
        _legsL[State.Run] = new Animation(new[] { Bake(gd, Mirror(frame1), Palette), Bake(gd, Mirror(frame2), Palette), Bake(gd, Mirror(frame3), Palette), Bake(gd, Mirror(frame4), Palette) }, 0.11f);
        _legsR[State.Jump] = new Animation(new[] { Bake(gd, jump, Palette) }, 1f);
        _legsL[State.Jump] = new Animation(new[] { Bake(gd, Mirror(jump), Palette) }, 1f);
        _legsR[State.Fall] = new Animation(new[] { Bake(gd, fall, Palette) }, 1f);
        _legsL[State.Fall] = new Animation(new[] { Bake(gd, Mirror(fall), Palette) }, 1f);
        // Both facings share one Crouch animation. Draw never reads its frames, but
        // Set(State.Crouch) still needs this key or the dictionary indexer would throw.
        _legsR[State.Crouch] = crouchAnim;
        _legsL[State.Crouch] = crouchAnim;

        // Starting on Idle gives the animator a valid animation before any Set call.
        _animator.Play(_legsR[State.Idle]);
    }

    /// <summary>
    /// Set stores the state for Draw and hands the right-facing legs animation to the animator,
    /// whichever way the hero faces.
    /// </summary>
    public void Set(State state) { _state = state; _animator.Play(_legsR[state]); }
    /// <summary>
    /// SetAim only stores the pose, which takes effect on the next Draw without touching the
    /// animator.
    /// </summary>
    public void SetAim(AimPose aim) { _aim = aim; }
    public void Update(float dt) => _animator.Update(dt);

    /// <summary>
    /// facing &lt; 0 selects left-facing art; zero or positive selects right.
    /// </summary>
    public void Draw(SpriteBatch sb, RectF hitbox, int facing, Color tint, float slimePhase = -1f)
    {
        float dw = ArtW * Scale, dh = ArtH * Scale;
        // Centers the art on the hitbox horizontally and aligns its bottom with the hitbox bottom.
        // Example: X=100, W=30, Bottom=200 gives x = 115 - 24 = 91 and y = 200 - 96 = 104.
        float x = hitbox.X + hitbox.W / 2f - dw / 2f, y = hitbox.Bottom - dh;
        // Rounding keeps the scaled art on whole screen pixels.
        var origin = new Vector2(MathF.Round(x), MathF.Round(y));

        Texture2D lower, upper;
        if (_state == State.Crouch)
        {
            // Prone: single merged 16x32 sprite, flipped per facing.
            lower = facing < 0 ? _crouchL : _crouchR; upper = null;
        }
        else
        {
            var la = facing < 0 ? _legsL[_state] : _legsR[_state];
            // The clamp covers an animator frame beyond this animation's last index. One-frame
            // animations always give li = 0, and Run gives 0 to 3.
            int li = Math.Min(_animator.Frame, la.Frames.Length - 1);
            lower = la.Frames[li];
            upper = (facing < 0 ? _upperL : _upperR)[_aim];
        }
        // Lower is drawn first so the upper body lands over it; both textures cover the same 16x32
        // area from the same origin.
        if (lower != null) sb.Draw(lower, origin, null, tint, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);
        if (upper != null) sb.Draw(upper, origin, null, tint, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);

        // Slime bleed: cached silhouette-edge mask of the sprite pixels, lit by a green
        // band that sweeps down the figure. Only drawn when slimePhase is non-negative.
        if (slimePhase >= 0f)
        {
            // The mask key is the exact texture pair drawn this frame, with upper null while
            // crouching.
            var mask = EdgeMask(lower, upper);
            int rows = mask.Height;
            // Band position wraps over the figure height.
            float travel = rows + SlimeBandHalf * 2;
            // With rows = 32, travel is 40, so center runs from -4 to 36; the band enters above
            // the figure and leaves below it before wrapping. Example: slimePhase 0.5 gives 14 %
            // 40 = 14 and center 10, lighting rows 6 to 14.
            float center = (slimePhase * SlimeSweep % travel) - SlimeBandHalf;
            for (int r = 0; r < rows; r++)
            {
                float d = MathF.Abs(r - center);
                if (d > SlimeBandHalf) continue;
                // Lerp amount d/4 gives SlimeBright at the band center and SlimeDark at its ends.
                // In the example above, rows 10 and 14 get amounts 0 and 1.
                var c = Color.Lerp(SlimeBright, SlimeDark, d / SlimeBandHalf);
                // Each mask row is drawn as a one-pixel source strip scaled by 3 and placed 3
                // screen pixels per row below origin, so it sits over the sprite row it outlines
                // with that row's band color.
                sb.Draw(mask, new Vector2(origin.X, origin.Y + r * Scale), new Rectangle(0, r, mask.Width, 1), c, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);
            }
        }
    }

    // --- slime bleed: silhouette-edge overlay ---
    private const float SlimeSweep = 28f;   // band rows per unit of phase
    /// <summary>
    /// With a whole-number center the band covers 2*4+1 = 9 rows.
    /// </summary>
    private const int SlimeBandHalf = 4;    // band half-height in rows
    private static readonly Color SlimeBright = new Color(120, 235, 80);
    private static readonly Color SlimeDark = new Color(26, 88, 32);
    /// <summary>
    /// Keyed by the (lower, upper) pair. There are seven legs frames per facing, five aims and two
    /// facings, plus two crouch textures, so at most 72 masks are built.
    /// </summary>
    private readonly Dictionary<(Texture2D, Texture2D), Texture2D> _edges = new();
    /// <summary>
    /// Each texture's pixels are read once and reused by every mask that includes it.
    /// </summary>
    private readonly Dictionary<Texture2D, Color[]> _pixels = new();

    private Color[] Pixels(Texture2D t)
    {
        // Null stands for an absent layer, such as the crouch upper, and EdgeMask treats it as
        // fully transparent.
        if (t == null) return null;
        if (_pixels.TryGetValue(t, out var p)) return p;
        p = new Color[t.Width * t.Height];
        t.GetData(p);
        _pixels[t] = p;
        return p;
    }

    /// Same-dimension texture that is non-transparent only on the silhouette's edge.
    private Texture2D EdgeMask(Texture2D lower, Texture2D upper)
    {
        // The tuple key compares both texture references, so a repeated pair returns its existing
        // mask.
        var key = (lower, upper);
        if (_edges.TryGetValue(key, out var cached)) return cached;
        // At least one of lower or upper must be non-null. Size and device come from whichever is
        // present, and one index i serves both pixel arrays, so the two layers must share
        // dimensions.
        var gd = (lower ?? upper).GraphicsDevice;
        int W = (lower ?? upper).Width, H = (lower ?? upper).Height;
        var ld = Pixels(lower);
        var ud = Pixels(upper);
        bool Op(int px, int py)
        {
            // Out-of-range neighbours count as transparent, so opaque pixels on the texture border
            // become edges.
            if (px < 0 || px >= W || py < 0 || py >= H) return false;
            int i = py * W + px;
            // A pixel is opaque if either layer has nonzero alpha there, so the outline follows
            // the combined silhouette.
            return (ld != null && ld[i].A > 0) || (ud != null && ud[i].A > 0);
        }
        var outPx = new Color[W * H];
        for (int y = 0; y < H; y++)
            for (int x = 0; x < W; x++)
            {
                if (!Op(x, y)) continue;
                bool edge = false;
                // The 3x3 scan includes diagonals. The inner break exits one row of the scan, and
                // the outer !edge condition stops the rest. Opaque pixels with no transparent
                // neighbour stay all-zero, which is transparent.
                for (int dy = -1; dy <= 1 && !edge; dy++)
                    for (int dx = -1; dx <= 1; dx++)
                        if (!Op(x + dx, y + dy)) { edge = true; break; }
                // A white mask lets the tint passed to sb.Draw set the band color directly.
                if (edge) outPx[y * W + x] = Color.White;
            }
        var tex = new Texture2D(gd, W, H);
        tex.SetData(outPx);
        _edges[key] = tex;
        return tex;
    }

    /// <summary>
    /// Returns n rows of ArtW dots, which the palette maps to transparent.
    /// </summary>
    private static string[] Blank(int n) { var r = new string[n]; for (int i = 0; i < n; i++) r[i] = new string('.', ArtW); return r; }
    private static string[] Mirror(string[] rows)
    {
        var r = new string[rows.Length];
        // Reversing each row's characters mirrors the art about its vertical center; row order and
        // lengths stay the same.
        for (int i = 0; i < rows.Length; i++) { var ch = rows[i].ToCharArray(); System.Array.Reverse(ch); r[i] = new string(ch); }
        return r;
    }
    /// <summary>
    /// Rows of a come first, then b, so Concat(pose, blank12) puts the pose on top.
    /// </summary>
    private static string[] Concat(string[] a, string[] b) { var r = new string[a.Length + b.Length]; a.CopyTo(r, 0); b.CopyTo(r, a.Length); return r; }
}
