/*
 * Tests the pure enemy rules of EnemyAi, BossEncounter and BossPrize, then plays boss fights in a
 * running game through GameDriver. Fight tests set private scene fields by name, step frames, and
 * check which enemies are left. BossEncounter is driven by direct Hit and OnAddKilled calls, while
 * the scene spawns the waves.
 */
using System.Linq;
using Scroller;
using Xunit;

public class EnemyTests
{
    [Fact]
    public void ClingSlimesSlowATenthEachUpToTheCap()
    {
        Assert.Equal(1f, EnemyAi.ClingSpeedFactor(0, 7, 0.9f));
        // Three slimes slow by 0.3, to 0.7.
        Assert.Equal(0.7f, EnemyAi.ClingSpeedFactor(3, 7, 0.9f), 4);
        // Twelve slimes count only as the cap of 7, giving 0.3.
        Assert.Equal(0.3f, EnemyAi.ClingSpeedFactor(12, 7, 0.9f), 4);
        // Seven slimes would give 0.3, but with 0.5 as the last argument the factor stops at 0.5.
        Assert.Equal(0.5f, EnemyAi.ClingSpeedFactor(7, 7, 0.5f), 4);
    }

    [Fact]
    public void ASkitterAttachesToWhatItMeets()
    {
        // The first four flags stand for the left wall, right wall, floor and ceiling in turn.
        // With none set, the skitter attaches to nothing.
        Assert.Equal(Surface.Floor, EnemyAi.SkitterAttach(false, false, true, false, 60f, 300f));
        Assert.Equal(Surface.Ceiling, EnemyAi.SkitterAttach(false, false, false, true, 0f, -200f));
        Assert.Equal(Surface.LeftWall, EnemyAi.SkitterAttach(true, false, false, false, -140f, 50f));
        Assert.Equal(Surface.RightWall, EnemyAi.SkitterAttach(false, true, false, false, 140f, 50f));
        Assert.Null(EnemyAi.SkitterAttach(false, false, false, false, 140f, 50f));
        var (vx, vy) = EnemyAi.SkitterJump(Surface.RightWall, 1f, 140f, 380f, 160f, 260f);
        Assert.True(vx < 0 && vy < 0);                          // away from the wall, upward
        // Jumping from the floor in direction -1 gives 140 sideways in that direction and 380
        // upward, where negative Y is up.
        Assert.Equal((-140f, -380f), EnemyAi.SkitterJump(Surface.Floor, -1f, 140f, 380f, 160f, 260f));
    }

    [Fact]
    public void ASpawnPointRespawnsOnlyWhenArmedEmptyAndClearOfTheHero()
    {
        // A first spawn needs no safety. Once the point has spawned, it respawns only when safe,
        // and never while its enemy lives or when it is unarmed.
        Assert.True(EnemyAi.ShouldSpawn(live: false, armed: true, hasSpawned: false, safe: false));
        Assert.False(EnemyAi.ShouldSpawn(false, true, true, false));
        Assert.True(EnemyAi.ShouldSpawn(false, true, true, true));
        Assert.False(EnemyAi.ShouldSpawn(true, true, false, true));
        Assert.False(EnemyAi.ShouldSpawn(false, false, false, true));
        // Only a timer at 0 together with a count of 0 makes the dripper ready.
        Assert.True(EnemyAi.DripperReady(0f, 0) && !EnemyAi.DripperReady(0f, 2) && !EnemyAi.DripperReady(1f, 0));
        Assert.Equal(48f, EnemyAi.CrawlDistance(0));
        Assert.Equal(104f, EnemyAi.CrawlDistance(0.5));
        // A popper rising at -300 has no sideways speed. One falling at 400 glides at 150 in
        // direction -1.
        Assert.Equal(0f, EnemyAi.PopperGlideVx(-300f, 1f, 150f));   // rising straight up
        Assert.Equal(-150f, EnemyAi.PopperGlideVx(400f, -1f, 150f));
    }

    [Fact]
    public void ABossPhaseEndsInImmunityAndAWaveThatMustBeKilled()
    {
        var boss = new BossEncounter();
        for (int i = 0; i < BossEncounter.HitsPerPhase - 1; i++) boss.Hit();
        // Until the last hit of a phase, the boss is not immune and no wave is pending.
        Assert.False(boss.IsImmune || boss.ConsumePendingWave());
        boss.Hit();
        Assert.True(boss.IsImmune);
        // A phase's wave is handed out once. A second ConsumePendingWave returns false.
        Assert.True(boss.ConsumePendingWave());
        Assert.False(boss.ConsumePendingWave());
        boss.Hit();                                             // immune: the shot does nothing
        // Immunity lasts until every add in the wave is killed, the last of them included.
        for (int i = 0; i < BossEncounter.WaveSize - 1; i++) boss.OnAddKilled();
        Assert.True(boss.IsImmune);
        boss.OnAddKilled();
        Assert.False(boss.IsImmune);
    }

    [Fact]
    public void TheKillingHitQueuesALastWaveAndTheBossDies()
    {
        var boss = new BossEncounter();
        for (int phase = 0; phase < BossEncounter.Phases; phase++)
        {
            Assert.False(boss.IsDead);
            for (int i = 0; i < BossEncounter.HitsPerPhase; i++) boss.Hit();
            Assert.True(boss.ConsumePendingWave());
            for (int i = 0; i < BossEncounter.WaveSize; i++) boss.OnAddKilled();
        }
        Assert.True(boss.IsDead);
    }

    [Fact]
    public void BossPrizeRollsTheRarePrizeThenAPageOrAnotherPrize()
    {
        var prizes = new[] { Good.GunRapidFire, Good.CopperBar, Good.FireArmor };
        var pages = new[] { Good.CritterPageFlicker, Good.CritterPageScorcher };
        // A roll of 0.01 against the 0.02 chance gives the rare prize. With 0.5, a 0.1 roll gives
        // a page, and with 0.9 another prize. The prize picked at 0.99 is CopperBar, never the
        // rare FireArmor.
        Assert.Equal(Good.FireArmor, BossPrize.RollDrop(prizes, pages, Good.FireArmor, 0.02, 0.01, 0.9, 0.9));
        Assert.Equal(Good.CritterPageScorcher, BossPrize.RollDrop(prizes, pages, Good.FireArmor, 0.02, 0.5, 0.1, 0.9));
        Assert.Equal(Good.CopperBar, BossPrize.RollDrop(prizes, pages, Good.FireArmor, 0.02, 0.5, 0.9, 0.99));   // never the rare one here
        Assert.Equal(Good.GunRapidFire, BossPrize.RollDrop(prizes, pages, null, 0, 0, 0.9, 0.1));
    }
}

public class BossFightTests
{
    /// <summary>
    /// Clears the player save before each boss fight.
    /// </summary>
    public BossFightTests() => Saves.Clear("player.sav");

    private static GameDriver InRoom(int room)
    {
        var g = new GameDriver();
        g.Call("GeneratePlanetSurface", new PlanetProfile("BEACON", Biome.Lush));
        g.Set("_scene", "Planet");
        g.Call("ActivateRoom", g.Get<PlanetMap>("_map").Rooms[room], null);
        // The hero is placed at X 420, past the arena trigger.
        g.Set("_player", new RectF(420, 344, 32, 96));   // past the arena trigger
        return g;
    }

    /// <summary>
    /// Only the enemies marked as boss adds, which are the current wave.
    /// </summary>
    private static System.Collections.Generic.List<Enemy> Adds(GameDriver g) =>
        g.Get<System.Collections.Generic.List<Enemy>>("_enemies").FindAll(e => e.BossAdd);

    [Fact]
    public void TheSkitterBossIsWonThroughItsWavesOfOozersAndLeavesItsPrize()
    {
        using var g = InRoom(3);
        var boss = g.Get<BossEncounter>("_boss");
        for (int phase = 0; phase < BossEncounter.Phases; phase++)
        {
            // Refills _health to 28 before each phase.
            g.Set("_health", 28);
            for (int i = 0; i < BossEncounter.HitsPerPhase; i++) boss.Hit();
            // One frame lets the scene spawn the wave that the last hit queued.
            g.Frames(1);
            // After the last phase's hits and a frame, no wave is checked here. The checks that
            // follow expect the boss already dead.
            if (phase == BossEncounter.Phases - 1) break;
            Assert.True(boss.IsImmune);
            Assert.All(Adds(g), a => Assert.Equal(EnemyKind.Blob, a.Kind));
            g.Frames(120);                                  // the oozers land and leave play
            Assert.Empty(Adds(g));
            Assert.False(boss.IsImmune);
        }
        Assert.True(boss.IsDead);
        Assert.Null(g.Get<Enemy>("_bossBody"));
        Assert.Contains(g.Get<System.Collections.Generic.List<GroundItem>>("_groundItems"), i => i.Prize);
        Assert.Contains(3, g.Get<System.Collections.Generic.HashSet<int>>("_bossRoomsCleared"));
        Assert.True(g.Get<bool>("_bossDefeated"));
    }

    [Fact]
    public void TheSlimeBossBroodCountsEverySlimeItsRainBlobsBecome()
    {
        using var g = new GameDriver();
        g.Call("GeneratePlanetSurface", new PlanetProfile("BEACON", Biome.Lush));
        g.Set("_scene", "Planet");
        var room = g.Get<PlanetMap>("_map").Rooms[1];
        // The big slime is added to the room's spec before ActivateRoom, so the room starts with
        // it.
        room.Enemies.Add(new EnemySpec { Type = "bigslime", X = 900, Y = 272 });
        g.Call("ActivateRoom", room, null);
        g.Set("_player", new RectF(60, 344, 32, 96));
        g.Call("SpawnRainBlob", 500f);
        g.Call("SpawnRainBlob", 700f);
        g.Frames(90);                                       // both land and split
        g.Call("SpawnRainBlob", 300f);
        g.Call("SpawnRainBlob", 400f);
        var enemies = g.Get<System.Collections.Generic.List<Enemy>>("_enemies");
        // Kills the first blob in the enemy list, which is one of the two rain blobs still in the
        // air.
        g.Call("KillEnemy", enemies.FindIndex(e => e.Kind == EnemyKind.Blob));   // one shot in the air
        var brood = g.Get<object>("_broodDripper");
        // Counts the slimes in a private list whose Owner field is this brood, read by reflection.
        int Owned(string list) => g.Get<System.Collections.IList>(list).Cast<object>()
            .Count(s => s.GetType().GetField("Owner").GetValue(s) == brood);
        int blobs = g.Get<System.Collections.IDictionary>("_blobDrippers").Values.Cast<object>().Count(d => d == brood);
        Assert.True(Owned("_bigSlimes") >= 4);
        // ChildrenAlive must equal every blob and slime the brood owns, after splits and a kill.
        Assert.Equal(blobs + Owned("_bigSlimes") + Owned("_littleSlimes"), (int)brood.GetType().GetField("ChildrenAlive").GetValue(brood));
    }

    [Fact]
    public void ThePopperBossThrowsPoppersThatMustBeShotDown()
    {
        using var g = InRoom(6);
        var boss = g.Get<BossEncounter>("_boss");
        for (int i = 0; i < BossEncounter.HitsPerPhase; i++) boss.Hit();
        g.Frames(1);
        var adds = Adds(g);
        Assert.Equal(BossEncounter.WaveSize, adds.Count);
        Assert.All(adds, a => Assert.True(a.Kind == EnemyKind.Popper && a.Launched));
        // Kills each popper through the scene's own KillEnemy, looked up by its index in _enemies.
        // Shooting the whole wave down ends the boss's immunity.
        foreach (var a in adds)
            g.Call("KillEnemy", g.Get<System.Collections.Generic.List<Enemy>>("_enemies").IndexOf(a));
        Assert.False(boss.IsImmune);
    }
}
