using System;
using System.Linq;

namespace Scroller;

public enum EnemyKind { Lurker, Skitter, Popper, Creeper, Flicker, Emberfang, Blob, Scorcher, FireSnake, FireSpider, Boss, BossPopper }

/// <summary>Walking is the default: the fire snake and spider are made without a state.</summary>
public enum EnemyState { Walking, Falling, Paused }

public enum FireSnakePhase { Submerged, Emerging, Firing, Waiting, Submerging }

/// <summary>The soft pop a fire boulder leaves where it bursts.</summary>
public struct BoulderPoof
{
    public float X, Y, Age;
}

/// <summary>
/// The enemies' decisions as plain functions of their inputs and a roll in [0, 1): Game1 moves the
/// bodies, these say what they choose.
/// </summary>
public static class EnemyAi
{
    /// <summary>Chance a walker steps off a ledge instead of turning back.</summary>
    public const double LedgeFallChance = 0.25;
    /// <summary>Speed lost to each clinging slime.</summary>
    public const float ClingSlowEach = 0.1f;

    /// <summary>A value in [min, max) from the roll: crawl lengths, pop speeds, timers.</summary>
    public static float CrawlDistance(double r, float min = 48f, float max = 160f) => min + (float)r * (max - min);

    /// <summary>A spawn point brings its enemy in when none is live and it is armed; after the first
    /// time it waits until the hero is far enough away that nothing pops in on top of him.</summary>
    public static bool ShouldSpawn(bool live, bool armed, bool hasSpawned, bool safe)
        => !live && armed && (!hasSpawned || safe);

    /// <summary>Jump velocity off a surface, moving in <paramref name="dir"/>: up off a floor, away
    /// from a wall, straight on off a ceiling.</summary>
    public static (float vx, float vy) SkitterJump(Surface s, float dir, float fVx, float fVy, float wVx, float wVy) => s switch
    {
        Surface.LeftWall => (wVx, -wVy),
        Surface.RightWall => (-wVx, -wVy),
        Surface.Ceiling => (dir * fVx, 0f),
        _ => (dir * fVx, -fVy),
    };

    /// <summary>Sideways glide toward the hero: none on the rise, growing with the fall up to maxVx.</summary>
    public static float PopperGlideVx(float vy, float dir, float maxVx) => dir * MathF.Min(maxVx, MathF.Max(0f, vy));

    public static bool FallAtLedge(double r) => r < LedgeFallChance;

    /// <summary>How a landed oozer splits: the two halves part ways, or both go one way side by side.</summary>
    public static (int left, int right, bool sep) SplitDirs(double r1, double r2)
    {
        if (r1 < 0.5) return (-1, 1, false);
        int d = r2 < 0.5 ? -1 : 1;
        return (d, d, true);
    }

    /// <summary>A wander step: left, stay, or right.</summary>
    public static int WanderStep(double r) => r < 1.0 / 3 ? -1 : r < 2.0 / 3 ? 0 : 1;

    /// <summary>The surface an airborne skitter meets, or none: a floor it lands on, a ceiling it
    /// bumps, the wall it runs into.</summary>
    public static Surface? SkitterAttach(bool hitLeft, bool hitRight, bool landed, bool hitHead, float vx, float vy)
    {
        if (landed && vy >= 0f) return Surface.Floor;
        if (hitHead) return Surface.Ceiling;
        if (hitLeft && vx <= 0f) return Surface.LeftWall;
        if (hitRight && vx >= 0f) return Surface.RightWall;
        return landed ? Surface.Floor : null;
    }

    /// <summary>Speed factor under <paramref name="n"/> clinging slimes: a tenth slower each, counting
    /// up to <paramref name="cap"/>, never slower than 1 - maxSlow.</summary>
    public static float ClingSpeedFactor(int n, int cap, float maxSlow)
        => 1f - MathF.Min(Math.Clamp(n, 0, cap) * ClingSlowEach, maxSlow);

    /// <summary>A ceiling hole drips when its timer is up and its last brood is gone.</summary>
    public static bool DripperReady(float timer, int childrenAlive) => timer <= 0f && childrenAlive <= 0;
}

/// <summary>
/// The skitter and popper bosses' fight: hits end a phase, each phase ends in immunity and a wave of
/// adds, and immunity lifts when the adds are all killed. The killing hit queues a last wave too.
/// </summary>
public class BossEncounter
{
    public const int HitsPerPhase = 10, Phases = 3;
    /// <summary>Adds a wave brings (Game1.ThrowWave throws ten).</summary>
    public const int WaveSize = 10;

    private int _hits, _phase, _addsAlive;
    private bool _pendingWave;

    public bool IsImmune { get; private set; }
    public bool IsDead => _phase >= Phases;

    public void Hit()
    {
        if (IsImmune || IsDead) return;
        if (++_hits < HitsPerPhase) return;
        _hits = 0;
        _phase++;
        IsImmune = true;
        _pendingWave = true;
        _addsAlive = WaveSize;
    }

    public void OnAddKilled()
    {
        if (_addsAlive > 0 && --_addsAlive == 0) IsImmune = false;
    }

    /// <summary>True once for each wave the fight has queued.</summary>
    public bool ConsumePendingWave()
    {
        bool w = _pendingWave;
        _pendingWave = false;
        return w;
    }
}

public static class BossPrize
{
    /// <summary>Chance a boss drops one of the planet's critter pages instead of a prize.</summary>
    public const double PageChance = 0.3;

    /// <summary>The rare prize by its chance (r1); else a critter page (r2) or one of the other
    /// prizes, picked by r3. The rare one is left out of the common pick.</summary>
    public static Good RollDrop(Good[] prizes, Good[] critterPages, Good? rare, double rareChance, double r1, double r2, double r3)
    {
        if (rare is Good g && r1 < rareChance) return g;
        var pool = prizes.Where(p => p != rare).ToArray();
        if (critterPages.Length > 0 && (r2 < PageChance || pool.Length == 0)) return Pick(critterPages, r3);
        return pool.Length > 0 ? Pick(pool, r3) : rare ?? Good.Scrap;
    }

    private static Good Pick(Good[] from, double r) => from[Math.Clamp((int)(r * from.Length), 0, from.Length - 1)];
}
