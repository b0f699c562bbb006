using System.IO;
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
        Assert.True(map.Rooms[map.Start].Ship);
        foreach (var room in map.Rooms.Values)
            foreach (var p in room.Portals)
            {
                Assert.True(map.Rooms.TryGetValue(p.ToRoom, out var to), $"{room.Name}:{p.Id} -> room {p.ToRoom}");
                Assert.NotNull(to.Portal(p.ToPortal));
            }
    }

    [Fact]
    public void AMissingOrBrokenMapIsNoMap()
    {
        Assert.Null(PlanetMap.Load("VERDANT"));
        string broken = PlanetMap.PathFor("BROKEN");
        File.WriteAllText(broken, "{ \"start\": 1, \"rooms\": { \"1\": { \"platforms\": [ { \"x\": ");
        try { Assert.Null(PlanetMap.Load("BROKEN")); }
        finally { File.Delete(broken); }
    }

    [Fact]
    public void AMoverIsActiveOnlyWithSpeedAndADirection()
    {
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
        game.Set("_player", new RectF(1600 - 40, 340, 32, 96));   // in the east opening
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
        game.Call("ActivateRoom", game.Get<PlanetMap>("_map").Rooms[2], null);
        game.Set("_scene", "Planet");
        game.Frames(2);
        game.Call("GeneratePlanetSurface", new PlanetProfile("VERDANT", Biome.Lush));
        game.Frames(10);
        Assert.Null(game.Get<Room>("_room"));
        Assert.Empty(game.Get<System.Collections.Generic.List<PlatMover>>("_platMovers"));
        Assert.Empty(game.Get<System.Collections.Generic.List<RectF>>("_sideWalls"));
    }
}
