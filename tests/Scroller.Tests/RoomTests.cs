/*
 * Checks the shipped planet maps, a missing or broken map, mover specs, and room changes through
 * portals in a running game. The longest test covers every room of the BEACON and EMBER maps.
 * StepsToShip ranks each room by the number of unlocked portals between it and the ship room. Play
 * drives the hero with held keys and reports either a portal taken or a resting spot. Afresh
 * resets the hero between trials. A breadth-first search over resting spots then looks for a move
 * that reaches a room nearer the ship.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Scroller;
using Xunit;

public class RoomTests
{
    [Theory]
    [InlineData("BEACON")]
    [InlineData("EMBER")]
    public void EveryShippedPortalLeadsToARoomAndPortalThatExist(string planet)
    {
        var map = PlanetMap.Load(planet);
        Assert.NotNull(map);
        Assert.True(map.Rooms.ContainsKey(map.Start));
        // The start room must be the one holding the ship.
        Assert.True(map.Rooms[map.Start].Ship);
        foreach (var room in map.Rooms.Values)
            foreach (var p in room.Portals)
            {
                // The message names the room, the portal and the target room, so a failure shows
                // which link is bad.
                Assert.True(map.Rooms.TryGetValue(p.ToRoom, out var to), $"{room.Name}:{p.Id} -> room {p.ToRoom}");
                // The portal that the link points at must exist in the target room.
                Assert.NotNull(to.Portal(p.ToPortal));
            }
    }

    [Fact]
    public void AMissingOrBrokenMapIsNoMap()
    {
        // VERDANT has no map file, so Load gives null.
        Assert.Null(PlanetMap.Load("VERDANT"));
        string broken = PlanetMap.PathFor("BROKEN");
        // The JSON is cut off mid-value, and Load must give null rather than throw. The file is
        // deleted in the finally so that later runs do not find it.
        File.WriteAllText(broken, "{ \"start\": 1, \"rooms\": { \"1\": { \"platforms\": [ { \"x\": ");
        try { Assert.Null(PlanetMap.Load("BROKEN")); }
        finally { File.Delete(broken); }
    }

    [Fact]
    public void AMoverIsActiveOnlyWithSpeedAndADirection()
    {
        // Active needs both a nonzero Speed and a nonzero Dx or Dy.
        Assert.False(new MoveSpec().Active);
        Assert.False(new MoveSpec { Dx = 100 }.Active);
        Assert.False(new MoveSpec { Speed = 40 }.Active);
        Assert.True(new MoveSpec { Dy = 140, Speed = 40 }.Active);
        Assert.False(new LandSpec().Move.Active);
    }

    [Fact]
    public void WalkingIntoAPortalFadesIntoTheRoomItLeadsTo()
    {
        using var game = new GameDriver();
        game.Call("GeneratePlanetSurface", new PlanetProfile("BEACON", Biome.Lush));
        game.Set("_scene", "Planet");
        Assert.Equal(1, game.Get<Room>("_room").Id);
        // Places the hero 40 pixels left of x = 1600, inside room 1's east opening.
        game.Set("_player", new RectF(1600 - 40, 340, 32, 96));   // in the east opening
        // Thirty frames allow the portal and the fade to finish.
        game.Frames(30);
        var room = game.Get<Room>("_room");
        Assert.Equal(2, room.Id);
        var hero = game.Get<RectF>("_player");
        Assert.InRange(hero.X, 0, 100);                            // arrived at the west portal
    }

    [Fact]
    public void APlanetWithoutAMapAfterOneWithMoversIsTheOpenField()
    {
        using var game = new GameDriver();
        game.Call("GeneratePlanetSurface", new PlanetProfile("BEACON", Biome.Lush));
        // Room 2 is activated so that its movers and walls are live before the switch.
        game.Call("ActivateRoom", game.Get<PlanetMap>("_map").Rooms[2], null);
        game.Set("_scene", "Planet");
        game.Frames(2);
        // VERDANT has no map, so generating it must clear the room, the movers and the side walls.
        game.Call("GeneratePlanetSurface", new PlanetProfile("VERDANT", Biome.Lush));
        game.Frames(10);
        Assert.Null(game.Get<Room>("_room"));
        Assert.Empty(game.Get<System.Collections.Generic.List<PlatMover>>("_platMovers"));
        Assert.Empty(game.Get<System.Collections.Generic.List<RectF>>("_sideWalls"));
    }

    /// <summary>Rooms by the fewest unlocked portals between them and the ship's room.</summary>
    private static Dictionary<int, int> StepsToShip(PlanetMap map)
    {
        // Ranks rooms breadth-first. Round d gives d+1 to each unranked room that has an unlocked
        // portal into a room at d, and the loop stops when no room holds d. Example: the ship room
        // is 0, a room with an open door into it is 1, and the room behind that is 2. A room
        // reached only through locked portals gets no entry.
        var steps = new Dictionary<int, int> { [map.Start] = 0 };
        for (int d = 0; steps.ContainsValue(d); d++)
            foreach (var room in map.Rooms.Values)
                if (!steps.ContainsKey(room.Id) && room.Portals.Exists(p => p.Lock == null && steps.GetValueOrDefault(p.ToRoom, -1) == d))
                    steps[room.Id] = d + 1;
        return steps;
    }

    /// <summary>Plays the key presses in turn (-1 frames: until the hero lands), then lets go until he stands
    /// still. Gives the room a portal was taken to, or where the hero stands (null when he never comes to rest).</summary>
    private static (int To, RectF? Stand) Play(GameDriver g, params (Keys[] Keys, int Frames)[] presses)
    {
        foreach (var (keys, frames) in presses)
        {
            g.Hold(keys);
            // A frame count of -1 keeps the keys held until the hero is on the ground, for at most
            // 120 steps. A count of 0 or more is held for exactly that many steps.
            for (int i = 0; i < frames || (frames < 0 && i < 120 && !(bool)g.Call("IsOnGround")); i++)
            {
                g.Step();
                // A nonzero fade direction means a portal was taken. Play stops there and reports
                // _pendingRoom as the target.
                if (g.Get<int>("_fadeDir") != 0) return (g.Get<int>("_pendingRoom"), null);
            }
        }
        // Releases all keys.
        g.Hold();
        for (int i = 0; i < 240; i++)
        {
            g.Step();
            if (g.Get<int>("_fadeDir") != 0) return (g.Get<int>("_pendingRoom"), null);
            // Leaving the Active phase ends the wait with no resting spot.
            if (g.Get<object>("_planetPhase").ToString() != "Active") break;
            // The hero counts as at rest when he is on the ground with zero horizontal speed.
            if ((bool)g.Call("IsOnGround") && g.Get<Vector2>("_velocity").X == 0f) return (0, g.Get<RectF>("_player"));
        }
        return (0, null);
    }

    /// <summary>No fade under way, no keys down last frame, full health and no slime on the hero.</summary>
    private static void Afresh(GameDriver g)
    {
        // Run before every trial, so that a fade, damage or slime left by one trial does not carry
        // into the next.
        g.Set("_fade", 0f);
        g.Set("_fadeDir", 0);
        g.Set("_health", 28);
        g.Set("_slimeDebuff", 0f);
        g.Set("_clingSlimes", 0);
        g.Set("_planetPhase", "Active");
        g.Set("_prevKeyboard", default(KeyboardState));
    }

    /// <summary>Every room of both maps, entered through each of its portals, has a way back toward the
    /// ship that the hero can take with the keys: walks, jumps with and without a run-up, and doors. The
    /// bosses are beaten and the other enemies gone; each move starts from a spot the hero stood on.</summary>
    [Theory]
    [InlineData("BEACON", Biome.Lush)]
    [InlineData("EMBER", Biome.Volcanic)]
    public void EveryRoomHasAWayBackTowardTheShip(string planet, Biome biome)
    {
        using var g = new GameDriver();
        g.Call("GeneratePlanetSurface", new PlanetProfile(planet, biome));
        g.Set("_scene", "Planet");
        var map = g.Get<PlanetMap>("_map");
        var steps = StepsToShip(map);
        // Every room is marked as having its boss cleared.
        foreach (var id in map.Rooms.Keys) g.Get<HashSet<int>>("_bossRoomsCleared").Add(id);

        Keys[] left = { Keys.Left }, right = { Keys.Right };
        // Up held for 2 frames tries a door, and Space held for 40 frames jumps in place. Each
        // direction adds six more moves, for 14 in all.
        var moves = new List<(Keys[], int)[]> { new[] { (new[] { Keys.Up }, 2) }, new[] { (new[] { Keys.Space }, 40) } };
        foreach (var dir in new[] { left, right })
        {
            var jump = new[] { dir[0], Keys.Space };
            // In order: a short walk, a long walk, a moving jump that keeps steering until
            // landing, a short moving jump finished straight up, and the same two jumps after a
            // 15-frame run-up.
            moves.Add(new[] { (dir, 12) });
            moves.Add(new[] { (dir, 90) });
            moves.Add(new[] { (jump, 40), (dir, -1) });
            moves.Add(new[] { (jump, 12), (new[] { Keys.Space }, 28) });
            moves.Add(new[] { (dir, 15), (jump, 40), (dir, -1) });
            moves.Add(new[] { (dir, 15), (jump, 12), (new[] { Keys.Space }, 28) });
        }

        var trapped = new List<string>();
        foreach (var room in map.Rooms.Values)
        {
            // The ship room is the goal, so it needs no way back.
            if (room.Id == map.Start) continue;
            foreach (var entry in room.Portals)
            {
                g.Call("ActivateRoom", room, entry);
                // Enemies and spawns are cleared so that only the terrain decides the result.
                g.Get<List<Enemy>>("_enemies").Clear();
                g.Get<List<EnemySpawn>>("_spawns").Clear();
                Afresh(g);
                // With no presses, Play only lets the hero settle after arriving; he may already
                // drop into a portal.
                var (to, stand) = Play(g);
                // A portal counts only if it leads to a room with fewer steps: from a room at 2,
                // reaching a room at 1 counts, but another room at 2 does not.
                bool back = to != 0 && steps[to] < steps[room.Id];
                // Each spot keeps whether the hero has yet stepped off the portal he came in by.
                var seen = new HashSet<(int, int, string)>();
                var spots = new Queue<(RectF, string)>();
                if (to == 0 && stand is RectF first) spots.Enqueue((first, g.Get<string>("_arrivalPortalId")));
                while (!back && spots.Count > 0)
                {
                    var (spot, arrival) = spots.Dequeue();
                    // Spots are merged on a 24-pixel grid by their X and feet, so small drifts do
                    // not queue the same place again.
                    if (!seen.Add(((int)spot.X / 24, (int)spot.Bottom / 24, arrival))) continue;
                    foreach (var move in moves)
                    {
                        // Every move restarts from the dequeued spot, at rest.
                        g.Set("_player", spot);
                        g.Set("_velocity", Vector2.Zero);
                        g.Set("_arrivalPortalId", arrival);
                        Afresh(g);
                        (to, stand) = Play(g, move);
                        if (to != 0 && steps[to] < steps[room.Id]) { back = true; break; }
                        // A new resting spot joins the queue with the arrival id as it stands
                        // after that move.
                        if (to == 0 && stand is RectF next) spots.Enqueue((next, g.Get<string>("_arrivalPortalId")));
                    }
                }
                // Failures are collected rather than asserted one by one, so that a single run
                // lists every trapped entry.
                if (!back) trapped.Add($"room {room.Id} ({room.Name}) entered at '{entry.Id}'");
            }
        }
        Assert.Empty(trapped);
    }
}
