/*
 * Holds one enemy's mutable state as public fields with no behavior of its own, covering position,
 * velocity, health, spawn link, kind, route travel, shooting, snake phases and drawing data.
 */
using Microsoft.Xna.Framework;

namespace Scroller;

public class Enemy
{
    public RectF Rect;
    public float VelocityX;
    public float VelocityY;
    public EnemyState State;
    public float PauseTimer;
    public float FallFromY;
    public int Health;
    public float HitFlash;
    public EnemySpawn Spawn;
    /// <summary>
    /// Nullable, so an enemy can have no Tint value at all.
    /// </summary>
    public Color? Tint;
    public EnemyKind Kind;
    public Surface Surface;
    public float CrawlLeft;
    public bool BossAdd;
    public TubeRoute Route;
    public float RouteDist;
    public float TubeCooldown;
    public bool TubeJump;
    public bool Launched;
    public RectF Host;
    public int Spin;
    public float DirTimer;
    public float SpinAngle;
    public float TurnFromAng;
    public Vector2 TurnFromPos;
    public Vector2 DrawPos;
    public float DrawAngle;
    public bool DrawReady;
    public float ShootCooldown;
    public bool Stare;
    /// <summary>
    /// Typed as object, so any reference type can be stored here.
    /// </summary>
    public object RideMover;
    public FireSnakePhase SnakePhase;
    public float SnakeTimer;
    public float SnakeRise;
    public int SnakeShots;
    public float SnakeBaseY;
}
