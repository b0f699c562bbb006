/*
 * Holds the fixed Field Guide table of creature entries and converts a set of studied keys to and
 * from newline-separated text. Every lookup and filter walks All, so All's order decides the order
 * of FoundOrdered and Serialize output. Serialize writes only keys found in the table, and Parse
 * keeps only lines that exactly match a table key. A round trip therefore returns the known subset
 * of the input set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scroller;

// A studied creature's entry for the Field Guide (its sketch is drawn from
// CreatureArt by Sprite).
public sealed class CritterEntry
{
    /// <summary>
    /// Find, Serialize and Parse all compare against this exact string, so text holding a changed
    /// key stops matching.
    /// </summary>
    public string Key { get; init; }         // save-stable id, case-pinned
    public string Name { get; init; }
    public string Sprite { get; init; }      // CreatureArt key the sketch draws
    public string Description { get; init; }
    public string Habitat { get; init; }     // short, uppercase label
    public string Threat { get; init; }      // LOW / MED / HIGH
}

public static class CritterCodex
{
    // The Field Guide in canonical order
    public static readonly CritterEntry[] All =
    [
        new() { Key = "LURKER",    Name = "LURKER",    Sprite = "Lurker",
                Habitat = "CAVE FLOORS",    Threat = "LOW",
                Description = "A crimson gel-crawler that oozes along low ground." },
        new() { Key = "SKITTER",   Name = "SKITTER",   Sprite = "Skitter",
                Habitat = "WALLS",          Threat = "MED",
                Description = "A teal gel-tick that clings to walls on hooked tendrils." },
        new() { Key = "POPPER",    Name = "POPPER",    Sprite = "Popper",
                Habitat = "OPEN AIR",       Threat = "MED",
                Description = "A violet jelly-bell that drifts, then bursts when close." },
        new() { Key = "CREEPER",   Name = "CREEPER",   Sprite = "Creeper",
                Habitat = "PLATFORMS",      Threat = "LOW",
                Description = "A slow orbiter that circles the edges of platforms." },
        new() { Key = "OOZER",     Name = "OOZER",     Sprite = "greenblob",
                Habitat = "CEILING HOLES",  Threat = "MED",
                Description = "A green ooze that rains from ceiling holes and splits on impact." },
        new() { Key = "FLICKER",   Name = "FLICKER",   Sprite = "flicker",
                Habitat = "EMBER CAVERNS",  Threat = "LOW",
                Description = "A little living flame that paces the ground and spits fireballs at intruders." },
        new() { Key = "SCORCHER",  Name = "SCORCHER",  Sprite = "scorcher",
                Habitat = "EMBER VENTS",    Threat = "MED",
                Description = "A flaming bird that bursts from wall vents and streaks straight across the cavern." },
        new() { Key = "EMBERFANG", Name = "EMBERFANG", Sprite = "emberfang",
                Habitat = "EMBER FLATS",    Threat = "HIGH",
                Description = "A blazing red spider that leaps half the cavern, then clings feet-first to any wall, ceiling, or ledge it strikes." },
    ];

    /// <summary>
    /// Linear scan with case-sensitive ordinal equality; yields null when nothing matches,
    /// including for a null key.
    /// </summary>
    public static CritterEntry Find(string key) => All.FirstOrDefault(c => c.Key == key);

    // Studied critters, in Field Guide order
    public static IEnumerable<CritterEntry> FoundOrdered(ISet<string> found) =>
        All.Where(c => found.Contains(c.Key));

    /// <summary>
    /// Filtering All fixes the order and drops unknown keys: {POPPER, LURKER, X} becomes
    /// "LURKER\nPOPPER"; an empty set gives an empty string.
    /// </summary>
    public static string Serialize(ISet<string> found) =>
        string.Join("\n", All.Where(c => found.Contains(c.Key)).Select(c => c.Key));

    public static ISet<string> Parse(string text)
    {
        var set = new HashSet<string>();
        // Null or empty text yields an empty set rather than throwing.
        if (string.IsNullOrEmpty(text))
            return set;
        foreach (string raw in text.Split('\n'))
        {
            // Trim also strips a trailing carriage return from CRLF text; blank lines become empty
            // strings that match no entry.
            string key = raw.Trim();   // case-pinned canonical keys: exact only
            // Unknown keys are dropped silently and the set absorbs duplicates.
            if (Find(key) != null)
                set.Add(key);
        }
        return set;
    }
}
