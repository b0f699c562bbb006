/*
 * Tests the flight math, the save formats for voyages and ships, and the paging and text wrapping
 * of the planet log. One test drives the whole game through GameDriver and reaches private fields
 * and methods of CockpitScene by reflection.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Scroller;
using Xunit;

public class CockpitTests
{
    [Fact]
    public void ThrustWithoutFuelChangesNothing()
    {
        var v = new Vector3(3, 0, 0);
        // Without fuel, the velocity stays (3,0,0) and the call reports that no fuel was spent.
        Assert.Equal((v, false), Flight.ResolveThrust(v, new Vector3(5, 0, 0), 50f, hasFuel: false));
    }

    [Fact]
    public void ThrustWithinTheCapTakesTheWantedVelocity()
    {
        // The wanted speed, about 5.1, is under the cap of 50, so the ship takes the wanted
        // velocity outright and spends fuel.
        var (vel, spent) = Flight.ResolveThrust(new Vector3(3, 0, 0), new Vector3(5, 1, 0), 50f, true);
        Assert.Equal(new Vector3(5, 1, 0), vel);
        Assert.True(spent);
    }

    [Fact]
    public void ThrustPastTheCapTurnsButNeverSpeedsUp()
    {
        var atCap = new Vector3(50, 0, 0);
        // A wanted speed of 52 against a cap of 50 leaves the velocity unchanged and reports no
        // fuel spent.
        Assert.Equal((atCap, false), Flight.ResolveThrust(atCap, new Vector3(52, 0, 0), 50f, true));   // nothing gained, nothing spent
        // The wanted velocity (50,10,0) has a length of about 51. The result is held to length 50
        // but still gains +Y, and fuel is spent.
        var (turned, spent) = Flight.ResolveThrust(atCap, new Vector3(50, 10, 0), 50f, true);
        Assert.True(spent);
        Assert.Equal(50f, turned.Length(), 3);
        Assert.True(turned.Y > 0f);
    }

    [Fact]
    public void BrakeStopsWithoutReversing()
    {
        // A brake of 3 takes a speed of 10 down to 7. From a speed of 2 it stops at zero rather
        // than reversing to -1.
        Assert.Equal(new Vector3(0, 0, 7), Flight.Brake(new Vector3(0, 0, 10), 3f));
        Assert.Equal(Vector3.Zero, Flight.Brake(new Vector3(0, 0, 2), 3f));
        Assert.Equal(new Vector3(1, 1, 1), Flight.DriftPosition(Vector3.Zero, new Vector3(1, 1, 1), 5, 0));
        Assert.Equal(new Vector3(1, 1, 1), Flight.DriftPosition(Vector3.Zero, new Vector3(1, 1, 1), 9, 4));
        Assert.Equal(8f, Flight.EaseRadius(10f, 6f, 0.25f, 2f));
    }

    [Fact]
    public void AnOrbitOrANewLegTakenOnTheDriftHomeEndsTheDrift()
    {
        Saves.Clear("player.sav", "ship.sav", "voyage.sav");
        using var g = new GameDriver();
        g.Set("_scene", "Cockpit");
        var c = g.Get<CockpitScene>("_cockpit");
        // Holds the key for one step, then releases every key for one more step.
        void Press(Keys k) { g.Hold(k); g.Step(); g.Hold(); g.Step(); }
        // Private fields are found by name at run time, so renaming _orbiting or _drifting in
        // CockpitScene makes GetField return null and these calls throw, rather than failing the
        // build.
        FieldInfo Field(string name) => typeof(CockpitScene).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        void DriftHomeFromBeacon()
        {
            c.EnterOrbitAround("BEACON");
            // Clearing _orbiting after entering orbit leaves the ship beside BEACON and out of
            // orbit before BeginDriftHome is invoked.
            Field("_orbiting").SetValue(c, false);          // stranded beside BEACON, out of orbit
            typeof(CockpitScene).GetMethod("BeginDriftHome", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, null);
        }
        DriftHomeFromBeacon();
        Press(Keys.O);
        Assert.True((bool)Field("_orbiting").GetValue(c));
        Assert.False((bool)Field("_drifting").GetValue(c));
        DriftHomeFromBeacon();
        // Sets the fuel on _pilot so that pressing G can start a new leg while the ship drifts
        // home.
        g.Get<Player>("_pilot").Fuel = 1000f;               // refuelled on the way
        Press(Keys.G);
        Assert.True(c.VoyageInProgress);
    }

    [Fact]
    public void AVoyageReadsBackExactlyAndResumesByTheClockOrFrozen()
    {
        var depart = new DateTime(2026, 12, 1, 12, 0, 0, DateTimeKind.Utc);
        var st = new VoyageState(depart.Ticks, new Vector3(0.1f, -2, 3), new Vector3(100, 0, 0), 100.5, 4, false, default);
        Assert.True(Voyage.TryParse(Voyage.Serialize(st), out var back));
        Assert.Equal(st, back);
        // 50.25 s is half of the 100.5, and halfway from X 0.1 to X 100 is 50.05, the value
        // expected to two decimals.
        Assert.Equal(50.05f, Voyage.ResumePosition(back, depart.AddSeconds(50.25)).X, 2);
        // While paused, the ship resumes at FrozenPos however much time has passed.
        var held = st with { Paused = true, FrozenPos = new Vector3(7, 8, 9) };
        Assert.Equal(new Vector3(7, 8, 9), Voyage.ResumePosition(held, depart.AddDays(3)));
    }

    [Fact]
    public void AShipSaveCoastsWhileAwayAndMayLackItsOrientation()
    {
        var saved = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);
        var st = new ShipState(saved.Ticks, new Vector3(10, 0, 0), new Vector3(2, 0, -1), Quaternion.CreateFromYawPitchRoll(0.3f, 0.1f, 0f));
        Assert.True(ShipSave.TryParse(ShipSave.Serialize(st), out var back));
        Assert.Equal(st, back);
        // Position (10,0,0) coasting at (2,0,-1) for 10 s gives (30,0,-10).
        Assert.Equal(new Vector3(30, 0, -10), ShipSave.ResumePosition(back, saved.AddSeconds(10)));
        // A save with no orient line still parses, and the orientation then comes back as the
        // default quaternion.
        var lines = Array.FindAll(ShipSave.Serialize(st), l => !l.StartsWith("orient"));
        Assert.True(ShipSave.TryParse(lines, out var bare));
        Assert.Equal(default, bare.Orient);
    }

    [Fact]
    public void AMalformedSaveIsRefused()
    {
        var st = new VoyageState(1, Vector3.One, Vector3.One, 5, -1, false, default);
        var lines = Voyage.Serialize(st);
        // Each of these saves must be refused: one missing its eta line, one whose origin has the
        // non-number "two", and one whose pos has only two parts.
        Assert.False(Voyage.TryParse(Array.FindAll(lines, l => !l.StartsWith("eta")), out _));
        lines[1] = "origin=1;two;3";
        Assert.False(Voyage.TryParse(lines, out _));
        Assert.False(ShipSave.TryParse(new[] { "saved=12", "pos=1;2" , "vel=0;0;0" }, out _));
    }

    [Fact]
    public void PagesWrapAndAnEmptyBookStaysOnPageZero()
    {
        // Page stepping wraps: forward from page 2 of 3 gives 0, back from 0 gives 2, and with no
        // pages the result stays 0.
        Assert.Equal(0, PlanetLog.Step(2, 3, 1));
        Assert.Equal(2, PlanetLog.Step(0, 3, -1));
        Assert.Equal(0, PlanetLog.Step(0, 0, -1));
        Assert.Equal(new[] { "B", "A" }, PlanetLog.Order(new[] { new PlanetPage { TrueName = "B" }, new PlanetPage { TrueName = "A" } }).ConvertAll(p => p.TrueName));
        Assert.NotEqual(PlanetLog.SizeClass(10), PlanetLog.SizeClass(240));
    }

    [Fact]
    public void WrapTextBreaksOnWordsAndSplitsAWordLongerThanALine()
    {
        // At width 10, "A QUIET GREEN" would be 13 characters, so the line breaks after QUIET.
        // "GREEN MOON" is exactly 10, so it fits on one line.
        Assert.Equal(new[] { "A QUIET", "GREEN MOON" }, PlanetLog.WrapText("A QUIET GREEN MOON", 10));
        // At width 5, the 8-letter ABCDEFGH is cut into ABCDE and FGH, and "FGH END" would be 7
        // characters, so END goes on a line of its own.
        Assert.Equal(new[] { "GO", "ABCDE", "FGH", "END" }, PlanetLog.WrapText("GO ABCDEFGH END", 5));
        Assert.Empty(PlanetLog.WrapText("", 5));
    }
}
