using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Scroller;

/// <summary>One spread of the PLANET LOG book: what the pilot knows of a world.</summary>
public class PlanetPage
{
    public string TrueName = "";
    public Biome Biome;
    public Color Tint;
    public float Radius;
    public Vector3 Coords;
    public bool NameKnown, CoordsKnown;
    public string Description, Notes;
}

/// <summary>Paging and text layout for the cockpit's books.</summary>
public static class PlanetLog
{
    /// <summary>The page after <paramref name="sel"/> in <paramref name="dir"/>, wrapping round; 0 for an empty book.</summary>
    public static int Step(int sel, int count, int dir)
        => count <= 0 ? 0 : (((sel + dir) % count) + count) % count;

    /// <summary>Pages in the order the worlds were discovered.</summary>
    public static List<PlanetPage> Order(IEnumerable<PlanetPage> pages) => pages.ToList();

    /// <summary>A world's size class by its radius (radii run from 10 to 240).</summary>
    public static string SizeClass(float radius)
        => radius < 20f ? "DWARF" : radius < 45f ? "SMALL" : radius < 90f ? "MEDIUM" : radius < 160f ? "LARGE" : "GIANT";

    /// <summary>Wraps on spaces into lines of at most maxChars; a word longer than a line is split.</summary>
    public static List<string> WrapText(string text, int maxChars)
    {
        var lines = new List<string>();
        if (string.IsNullOrWhiteSpace(text)) return lines;
        if (maxChars < 1) maxChars = 1;
        string cur = "";
        foreach (var word in text.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
        {
            string w = word;
            if (cur.Length > 0 && cur.Length + 1 + w.Length <= maxChars) { cur += " " + w; continue; }
            if (cur.Length > 0) { lines.Add(cur); cur = ""; }
            while (w.Length > maxChars) { lines.Add(w[..maxChars]); w = w[maxChars..]; }
            cur = w;
        }
        if (cur.Length > 0) lines.Add(cur);
        return lines;
    }
}
