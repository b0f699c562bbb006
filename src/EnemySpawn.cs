/*
 * Stores an enemy placement's position, range, kind, flags and a linked Enemy.
 */
namespace Scroller;

public class EnemySpawn
{
    public float X;
    public float Y;
    public float Range;
    public EnemyKind Kind;
    public bool Stare;
    public Enemy Live;
    public bool Armed;
    public bool HasSpawned;
}
