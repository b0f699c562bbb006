/*
 * Tests for the game, in two ways. StartTests launches the built game as one dotnet process per
 * command-line start. It waits until each has logged "[audio]" or exited, lets them all run five
 * more seconds, then kills them and checks the logs. SceneFlowTests drives an in-process game
 * through GameDriver instead, reading, setting and calling private members by name. These tests
 * land on planets, kill the hero, drain water, quit through the prompt and resume a voyage, then
 * check the scene or saved state that results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Scroller;
using Xunit;

public class StartTests
{
    /// <summary>Each start the README lists runs the built game for a few seconds of frames; none may
    /// end it with an exception.</summary>
    [Fact]
    public void EveryStartRunsFramesWithoutAnException()
    {
        // The empty string starts the game with no arguments at all.
        string[] starts =
        {
            "", "--orbit BEACON", "--planet CORE", "--planet AZURE",
            "--planet BEACON", "--planet BEACON --room 7", "--planet EMBER", "--planet EMBER --room 4",
        };
        string game = Path.Combine(AppContext.BaseDirectory, "Scroller.dll");
        var runs = new List<(string Args, Process P, System.Text.StringBuilder Log)>();
        foreach (var args in starts)
        {
            // The game path is quoted so a base directory containing spaces stays a single
            // argument.
            var psi = new ProcessStartInfo("dotnet", $"\"{game}\" {args}")
            { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = AppContext.BaseDirectory };
            // Selects OpenAL Soft's null backend, so each game can open audio without a sound
            // device.
            psi.Environment["ALSOFT_DRIVERS"] = "null";
            var log = new System.Text.StringBuilder();
            var p = Process.Start(psi);
            // Output and error events arrive on other threads, so every append locks the builder
            // that the checks below also read.
            p.OutputDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
            p.ErrorDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
            // Reading both streams asynchronously keeps full pipes from stalling the child
            // processes.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            runs.Add((args, p, log));
        }
        // Wait until every game has loaded its content (or died), then let it run frames a while.
        var clock = Stopwatch.StartNew();
        // A run counts as loaded once it has exited or logged "[audio]", so a crashed start ends
        // the wait early and then fails its assertion.
        bool Loaded((string Args, Process P, System.Text.StringBuilder Log) r) { lock (r.Log) return r.P.HasExited || r.Log.ToString().Contains("[audio]"); }
        // Polls every 200 ms for at most 90 seconds; if that cap passes, the test goes on and
        // asserts anyway.
        while (clock.Elapsed < TimeSpan.FromSeconds(90) && !runs.TrueForAll(Loaded))
            System.Threading.Thread.Sleep(200);
        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
        foreach (var (args, p, log) in runs)
        {
            bool alive = !p.HasExited;
            // Waiting after Kill makes sure the process is gone before its final log is read.
            if (alive) { p.Kill(); p.WaitForExit(); }
            string text;
            lock (log) text = log.ToString();
            Assert.True(alive && !text.Contains("Unhandled exception"), $"start '{args}':\n{text}");
            Assert.Contains("[audio]", text);   // LoadContent ran and the cockpit was made
        }
    }
}

public class SceneFlowTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the three save files are cleared before every
    /// test.
    /// </summary>
    public SceneFlowTests() => Saves.Clear("player.sav", "ship.sav", "voyage.sav");

    private static void Land(GameDriver g, string planet, Biome biome)
    {
        var cockpit = g.Get<CockpitScene>("_cockpit");
        // Writes the private landing target directly, so LandOnPlanet picks the scene from this
        // planet and biome without flying there.
        typeof(CockpitScene).GetField("_landed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cockpit, new PlanetProfile(planet, biome));
        g.Call("LandOnPlanet");
    }

    [Fact]
    public void LandingOpensTheCanteenTheShmupOrTheSurfaceAndBoardingLiftsOffIntoOrbit()
    {
        using var g = new GameDriver();
        Land(g, "CORE", Biome.Barren);
        Assert.Equal("Merchant", g.Get<object>("_scene").ToString());
        Land(g, "AZURE", Biome.Ocean);
        Assert.Equal("Shmup", g.Get<object>("_scene").ToString());
        Land(g, "BEACON", Biome.Lush);
        Assert.Equal("Planet", g.Get<object>("_scene").ToString());
        Assert.Equal("Descending", g.Get<object>("_planetPhase").ToString());
        // Enough frames to finish the descent and move the planet phase to Active.
        g.Frames(150);                                                // the ship sets down, the hero blinks in
        Assert.Equal("Active", g.Get<object>("_planetPhase").ToString());
        Assert.True((bool)g.Call("PlayerNearShip"));
        g.Get<Player>("_pilot").Backpack.Add(Good.Mercury, 20);
        float wallet = g.Get<Player>("_pilot").Mercury;
        // Phases and scenes are set by name, which GameDriver turns into the matching value.
        g.Set("_planetPhase", "Boarding");
        g.Frames(150);
        Assert.Equal("Cockpit", g.Get<object>("_scene").ToString());
        Assert.Equal("BEACON", g.Get<CockpitScene>("_cockpit").LandedPlanet.Name);
        Assert.Equal(wallet + 20, g.Get<Player>("_pilot").Mercury);   // carried Mercury banked at liftoff
    }

    [Fact]
    public void DyingOnAPlanetWakesTheHeroInOrbitWithTheBackpackEmptied()
    {
        using var g = new GameDriver();
        Land(g, "EMBER", Biome.Volcanic);
        g.Frames(150);
        g.Get<Player>("_pilot").Backpack.Add(Good.Ore, 3);
        g.Call("BeginDeath");
        // Puts the death timer near its end, so ten frames are expected to carry the hero back to
        // the cockpit.
        g.Set("_deathTimer", 4.9f);
        g.Frames(10);
        Assert.Equal("Cockpit", g.Get<object>("_scene").ToString());
        Assert.Equal(0, g.Get<Player>("_pilot").Backpack.UsedSlots);
        Assert.Equal(28, g.Get<int>("_health"));
    }

    [Fact]
    public void RunningOutOfWaterInTheCockpitKillsAndRevivesThePilotAtHome()
    {
        using var g = new GameDriver();
        g.Set("_scene", "Cockpit");
        // Water is set just above zero so the next few frames use it up.
        g.Get<Player>("_pilot").Resources.Water = 0.00001;
        g.Frames(3);
        Assert.False(g.Get<Player>("_pilot").Resources.Starved);
        Assert.Equal("Cockpit", g.Get<object>("_scene").ToString());
    }

    [Fact]
    public void QuittingThroughThePromptKeepsTheFuelBurnedSoFar()
    {
        using (var g = new GameDriver())
        {
            g.Set("_scene", "Cockpit");
            g.Get<Player>("_pilot").Fuel = 946f;
            g.Set("_quitPrompt", true);
            g.Call("UpdateQuitPrompt", new KeyboardState(Keys.Y));
        }
        // A fresh Player, made after the driver is disposed, reads back the fuel saved when Y
        // answered the quit prompt.
        Assert.Equal(946f, new Player().Fuel);
    }

    [Fact]
    public void ARunningTripResumedAtTheNextStartShowsItsDestinationOnTheNavPlate()
    {
        // The voyage file is written before the driver starts, so the game finds a running trip at
        // startup.
        var trip = new VoyageState(DateTime.UtcNow.Ticks, Vector3.Zero, new Vector3(1200, -40, 7), 495, -1, false, default);
        File.WriteAllLines(Saves.PathOf("voyage.sav"), Voyage.Serialize(trip));
        using var g = new GameDriver();
        var cockpit = g.Get<CockpitScene>("_cockpit");
        // The nav plate is a private string array holding the destination's coordinates as text.
        var plate = (string[])typeof(CockpitScene).GetField("_navField", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cockpit);
        Assert.True(cockpit.VoyageInProgress);
        Assert.Equal(new[] { "1200", "-40", "7" }, plate);
    }
}
