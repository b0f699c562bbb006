using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scroller;

public partial class Game1 : Game
{
    private enum Scene { Cockpit, Planet, Construction, Merchant, Shmup, Login }
    private enum PlanetPhase { Descending, Blinking, Active, Boarding, Liftoff, Dying }
    private enum SpiderStage { None, SnakeFight, AwaitPickup, Emerging, DarkFight, Done }
    private enum BossKind { Skitter, Popper, Slime }

    // Game-color palette.
    private static readonly Color BarrelColor = new(255, 90, 60);
    private static readonly Color BulletColor = new(255, 245, 170);
    private static readonly Color EnemyColor = new(220, 80, 80);
    private static readonly Color EnemyHitColor = new(255, 225, 225);
    private static readonly Color SkitterColor = new(70, 210, 200);
    private static readonly Color PopperColor = new(198, 168, 244);
    private static readonly Color BossColor = new(150, 60, 140);
    private static readonly Color HealthColor = new(80, 220, 120);
    private static readonly Color HealthEmptyColor = new(60, 60, 80);
    private static readonly Color HealthFrameColor = new(16, 20, 30);

    // The battle ship, 24x16.
    private static readonly string[] ShipArt =
    [
        "........KKKKKKKK........",
        "......KKSSSSSSSSKK......",
        "......KSRRRRRRRRSK......",
        ".....KSRRRRRRRRRRSK.....",
        ".....KSSRRRRRRRRSSK.....",
        "...KKKKKKKKKKKKKKKKKK...",
        ".KKKKKKKKKKKKKKKKKKKKKK.",
        "KKSSKKKKKKKKKKKKKKKKSSKK",
        "KKKKKKKKKKKKKKKKKKKKKKKK",
        ".KKKKKKKKKKKKKKKKKKKKKK.",
        "...KKKKKKKKKKKKKKKKKK...",
        "....KKKK........KKKK....",
        "...KKK............KKK...",
        "..KKK..............KKK..",
        ".KKK................KKK.",
        "SSSS................SSSS",
    ];

    // Armor tints.
    private static readonly Color BeaconArmorTint = new(90, 210, 120);
    private static readonly Color FireArmorTint = new(224, 96, 60);
    // Slime lake.
    private static readonly Color GooColor = new(70, 170, 55);
    private static readonly Color GooSurface = new(150, 235, 110);
    // Molten rock.
    private static readonly Color LavaColor = new(206, 68, 24);
    private static readonly Color LavaSurface = new(255, 196, 70);
    private static readonly Color SlimeEye = new(20, 42, 16);
    private static readonly Color PurpleAdd = new(120, 35, 135);
    private static readonly Color YellowAdd = new(230, 200, 60);
    // Light colors.
    private static readonly Color FireLightColor = new(255, 138, 48);
    private static readonly Color LavaLightColor = new(255, 108, 40);
    private static readonly Color LampColor = new(255, 255, 255);
    private static readonly Color FlashColor = new(255, 240, 210);
    private static readonly Color HeroSelfColor = new(120, 122, 140);

    private static readonly BlendState MultiplyBlend = new()
    {
        ColorSourceBlend = Blend.Zero,
        ColorDestinationBlend = Blend.SourceColor,
        ColorBlendFunction = BlendFunction.Add,
        AlphaSourceBlend = Blend.Zero,
        AlphaDestinationBlend = Blend.SourceColor,
        AlphaBlendFunction = BlendFunction.Add,
    };

    private class BlobDripper {
        public float X, W, MouthY;
        public float Timer;
        public int ChildrenAlive;
    }

    private class LittleSlime {
        public RectF Rect;
        public float VX, VY;
        public float DirTimer;
        public float Life;
        public BlobDripper Owner;
    }
    private class BigSlime {
        public RectF Rect;
        public float VX, VY;
        public float DirTimer;
        public BlobDripper Owner;
    }

    private enum SlimePhase { Crawl, Airborne }

    private static readonly (float, float)[] ClingAnchors = [
        (0.30f, 0.92f), (0.72f, 0.78f), (0.24f, 0.60f), (0.80f, 0.48f),
        (0.38f, 0.34f), (0.68f, 0.22f), (0.50f, 0.06f),
    ];
}
