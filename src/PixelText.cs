using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scroller;

/// <summary>
/// The game's one set of letters: 3x5 pixel glyphs on a 4-pixel advance, scaled in whole pixels.
/// Lower case draws as upper case. Drawn through a rect callback, the build's primitive.
/// </summary>
public static class PixelText
{
    public const int GlyphW = 3, GlyphH = 5, Advance = 4;

    // Five rows a glyph, one octal digit a row: 4 = left column, 2 = middle, 1 = right.
    private static readonly Dictionary<char, string> Rows = new()
    {
        ['A'] = "25755", ['B'] = "65656", ['C'] = "34443", ['D'] = "65556", ['E'] = "74647", ['F'] = "74644",
        ['G'] = "34553", ['H'] = "55755", ['I'] = "72227", ['J'] = "11152", ['K'] = "55655", ['L'] = "44447",
        ['M'] = "57755", ['N'] = "65555", ['O'] = "25552", ['P'] = "65644", ['Q'] = "25563", ['R'] = "65655",
        ['S'] = "34216", ['T'] = "72222", ['U'] = "55557", ['V'] = "55552", ['W'] = "55775", ['X'] = "55255",
        ['Y'] = "55222", ['Z'] = "71247",
        ['0'] = "75557", ['1'] = "26227", ['2'] = "61247", ['3'] = "61216", ['4'] = "55711",
        ['5'] = "74616", ['6'] = "34757", ['7'] = "71222", ['8'] = "75757", ['9'] = "75716",
        [' '] = "00000", ['.'] = "00002", [','] = "00024", [':'] = "02020", [';'] = "02024", ['!'] = "22202",
        ['?'] = "61202", ['-'] = "00700", ['+'] = "02720", ['='] = "07070", ['/'] = "11244", ['\\'] = "44211",
        ['('] = "12221", [')'] = "42224", ['['] = "64446", [']'] = "31113", ['<'] = "12421", ['>'] = "42124",
        ['\''] = "22000", ['"'] = "55000", ['_'] = "00007", ['*'] = "05250", ['#'] = "57575", ['%'] = "41241",
        ['&'] = "25253", ['@'] = "25743", ['$'] = "37276", ['^'] = "25000", ['|'] = "22222", ['~'] = "03600",
        ['`'] = "42000", ['{'] = "32423", ['}'] = "62126",
    };

    private static Dictionary<char, int[]> _glyphs;

    /// <summary>Parses the glyph table once; later calls do nothing.</summary>
    public static void Load()
    {
        if (_glyphs != null) return;
        var g = new Dictionary<char, int[]>();
        foreach (var kv in Rows)
        {
            var rows = new int[GlyphH];
            for (int r = 0; r < GlyphH; r++) rows[r] = kv.Value[r] - '0';
            g[kv.Key] = rows;
        }
        _glyphs = g;
    }

    private static int[] Glyph(char c)
    {
        Load();
        c = char.ToUpperInvariant(c);
        if (c == '\u2014' || c == '\u2013') c = '-';
        return _glyphs.TryGetValue(c, out var rows) ? rows : null;
    }

    /// <summary>Width of the text's ink: every glyph's advance, less the gap after the last.</summary>
    public static int Width(string s, int scale)
        => string.IsNullOrEmpty(s) ? 0 : (s.Length * Advance - (Advance - GlyphW)) * scale;

    public static void Draw(Action<int, int, int, int, Color> rect, string s, int x, int y, int scale, Color c)
    {
        if (string.IsNullOrEmpty(s)) return;
        foreach (char ch in s)
        {
            var rows = Glyph(ch);
            if (rows != null)
                for (int r = 0; r < GlyphH; r++)
                    for (int col = 0; col < GlyphW; col++)
                    {
                        if ((rows[r] & (4 >> col)) == 0) continue;
                        int run = 1;   // a lit run along the row draws as one rect
                        while (col + run < GlyphW && (rows[r] & (4 >> (col + run))) != 0) run++;
                        rect(x + col * scale, y + r * scale, run * scale, scale, c);
                        col += run - 1;
                    }
            x += Advance * scale;
        }
    }
}

/// <summary>The same letters as <see cref="PixelText"/>, drawn on a SpriteBatch inside the caller's Begin/End.</summary>
public static class Fonts
{
    private static Texture2D _pixel;

    public static void Load() => PixelText.Load();

    public static int Width(string s, int scale) => PixelText.Width(s, scale);

    public static void Draw(SpriteBatch sb, string s, int x, int y, int scale, Color c)
    {
        if (_pixel == null || _pixel.IsDisposed || _pixel.GraphicsDevice != sb.GraphicsDevice)
        {
            _pixel = new Texture2D(sb.GraphicsDevice, 1, 1);
            _pixel.SetData(new[] { Color.White });
        }
        PixelText.Draw((rx, ry, rw, rh, rc) => sb.Draw(_pixel, new Rectangle(rx, ry, rw, rh), rc), s, x, y, scale, c);
    }
}
