/*
 * Tests the construction scene through simulated key frames and the lines it writes to
 * colonies.sav. Each line reads as planet, then comma-separated building tokens, then hires,
 * lumber, and the UTC ticks of the last update, joined by '|'. Tests either write that file
 * directly or build through the B and Enter keys, then read the file back.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Input;
using Scroller;
using Xunit;

public class ConstructionTests
{
    private static readonly PlanetProfile Verdant = new("VERDANT", Biome.Lush);

    /// <summary>
    /// Clears the player and colony saves before each test, so colonies.sav starts empty or as a
    /// test writes it.
    /// </summary>
    public ConstructionTests() => Saves.Clear("player.sav", "colonies.sav");

    private static ConstructionScene Open(Player p, PlanetProfile planet)
    {
        var scene = new ConstructionScene(null, null, p);
        scene.SetPlanet(planet);
        // One update with no keys held, before any test key is pressed.
        Press(scene);
        return scene;
    }

    private static void Press(ConstructionScene scene, params Keys[] keys)
    {
        // A frame with no keys comes first, then one frame per key, with only that key held.
        scene.Update(0.016f, default, default, default, default, 2);
        foreach (var k in keys) scene.Update(0.016f, new KeyboardState(k), default, default, default, 2);
    }

    private static string[] Colonies() => File.ReadAllLines(Saves.PathOf("colonies.sav"));

    [Fact]
    public void BuildingUsesUpTheCarriedTokenAndPlacesTheBuilding()
    {
        var p = new Player();
        p.Ship.Add(Good.FarmToken, 1);
        var scene = Open(p, Verdant);
        Press(scene, Keys.B);
        Assert.True(scene.BuildMenuOpen);
        Press(scene, Keys.Enter);
        Assert.False(scene.BuildMenuOpen);
        Assert.Equal(0, p.Ship.Count(Good.FarmToken));
        Assert.StartsWith("VERDANT|FarmToken|", Assert.Single(Colonies()));
        // With no token left, a second B and Enter adds nothing: the file still holds a single
        // line.
        Press(scene, Keys.B, Keys.Enter);                  // nothing left to build with
        Assert.StartsWith("VERDANT|FarmToken|", Assert.Single(Colonies()));
        Press(scene, Keys.Escape);
        Assert.False(scene.BuildMenuOpen);
    }

    [Fact]
    public void RecruitsAreHiredWhileTheFarmsHaveBunks()
    {
        File.WriteAllLines(Saves.PathOf("colonies.sav"), new[] { "VERDANT|FarmToken|0|0|0" });
        var scene = Open(new Player(), Verdant);
        // Two presses more than one farm's bunks are meant to be refused once the farm is full.
        for (int i = 0; i < Housing.PerFarm + 2; i++) Press(scene, Keys.H);
        // The comparison stops at the last '|', so the time field is left out.
        Assert.Equal($"VERDANT|FarmToken|{Housing.PerFarm}|0|", Colonies()[0][..(Colonies()[0].LastIndexOf('|') + 1)]);
    }

    [Fact]
    public void LumberBuildsUpFromTheSavedTimeAndStopsAtTheCap()
    {
        long twoHoursAgo = DateTime.UtcNow.AddHours(-2).Ticks, aWeekAgo = DateTime.UtcNow.AddDays(-7).Ticks;
        File.WriteAllLines(Saves.PathOf("colonies.sav"), new[]
        {
            $"VERDANT|LumberMillToken,LumberMillToken|0|10|{twoHoursAgo}",
            $"EMBER|LumberMillToken|0|0|{aWeekAgo}",
        });
        var p = new Player();
        var scene = Open(p, Verdant);
        scene.SetPlanet(new PlanetProfile("EMBER", Biome.Volcanic));
        Press(scene);
        var lines = Colonies();
        float verdant = float.Parse(lines[0].Split('|')[3], System.Globalization.CultureInfo.InvariantCulture);
        // Two mills over two hours add 2 × 2 × PerHour to the 10 already saved, with 0.1 of room
        // for clock drift during the test.
        Assert.InRange(verdant, 10 + 2 * 2 * Lumber.PerHour - 0.1f, 10 + 2 * 2 * Lumber.PerHour + 0.1f);
        // A week is longer than a day, so EMBER's single mill reads exactly at its cap.
        Assert.Equal(Lumber.BufferCap(1).ToString(System.Globalization.CultureInfo.InvariantCulture), lines[1].Split('|')[3]);
    }

    [Fact]
    public void EachPlanetReadsBackItsOwnColony()
    {
        var p = new Player();
        p.Backpack.Add(Good.BridgeToken, 1);
        p.Backpack.Add(Good.BaseToken, 1);
        var scene = Open(p, Verdant);
        Press(scene, Keys.B, Keys.Enter);
        scene.SetPlanet(new PlanetProfile("EMBER", Biome.Volcanic));
        Press(scene, Keys.B, Keys.Enter);
        // Opening VERDANT again must read its colony back without adding a line, so the file still
        // holds two.
        var again = Open(p, Verdant);
        Assert.Contains("VERDANT|BaseToken|", string.Join("\n", Colonies()));
        Assert.Contains("EMBER|BridgeToken|", string.Join("\n", Colonies()));
        Assert.Equal(2, Colonies().Length);
    }
}
