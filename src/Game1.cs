/*
 * Runs the whole game as one MonoGame Game whose Update and Draw branch on the current Scene.
 * Login, cockpit, construction, merchant and shooter screens go to their scene objects; on-foot
 * planet play runs here. A room lives in parallel lists (platforms, walls, pits, tubes, lands,
 * hazards, enemies, slimes, bullets) that ActivateRoom clears and rebuilds, and collision reads
 * them through SolidRects and BuildSurfaces. Each play frame advances doors and movers, moves the
 * hero on X then Y, then runs hazards, enemies, projectiles and pickups. Draw renders into an
 * 800x480 target that is scaled twice onto the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

public partial class Game1 : Game
{
    /// <summary>
    /// Update and DrawScene each test this in order and return early. The Planet value is not
    /// tested by name: planet play is whatever runs once every other scene branch has passed.
    /// </summary>
    private enum Scene { Cockpit, Planet, Construction, Merchant, Shmup, Login }
    /// <summary>
    /// Any phase other than Active hands Update to UpdatePlanetCinematic, so player input, enemies
    /// and hazards all freeze while the ship lands, the hero boards, the ship lifts off or the
    /// death sequence plays.
    /// </summary>
    private enum PlanetPhase { Descending, Blinking, Active, Boarding, Liftoff, Dying }
    /// <summary>
    /// Stages advance one way: SnakeFight (set in ActivateRoom), AwaitPickup when the snake dies,
    /// Emerging when its prize is collected, DarkFight when the spider has risen, Done in
    /// KillSpider. None means the room has no spider fight.
    /// </summary>
    private enum SpiderStage { None, SnakeFight, AwaitPickup, Emerging, DarkFight, Done }
    /// <summary>
    /// Chooses which brain UpdateBoss runs and how shots treat the body. Slime counts hits in
    /// _slimeBossHp; the other two kinds route hits through BossEncounter.
    /// </summary>
    private enum BossKind { Skitter, Popper, Slime }

    // Game-color palette.
    private static readonly Color BarrelColor = new(255, 90, 60);
    private static readonly Color BulletColor = new(255, 245, 170);
    /// <summary>
    /// Tube-window tint for any enemy riding a tube that is not a skitter.
    /// </summary>
    private static readonly Color EnemyColor = new(220, 80, 80);
    /// <summary>
    /// Passed as the flash colour to every creature draw, so a struck or blinking enemy shows as a
    /// solid mask in this colour.
    /// </summary>
    private static readonly Color EnemyHitColor = new(255, 225, 225);
    /// <summary>
    /// Tube-window tint shown when the enemy riding past the window is a skitter.
    /// </summary>
    private static readonly Color SkitterColor = new(70, 210, 200);
    private static readonly Color PopperColor = new(198, 168, 244);
    private static readonly Color BossColor = new(150, 60, 140);
    /// <summary>
    /// Health bar tick colours: filled ticks up to _health, empty ticks after, all inside the dark
    /// frame.
    /// </summary>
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
    /// <summary>
    /// Hero tints: fire armor wins when both armors are worn, because the draw code tests it first.
    /// </summary>
    private static readonly Color FireArmorTint = new(224, 96, 60);
    // Slime lake.
    private static readonly Color GooColor = new(70, 170, 55);
    /// <summary>
    /// Colour of the top 4px band of each goo column; the body below is drawn in GooColor.
    /// </summary>
    private static readonly Color GooSurface = new(150, 235, 110);
    // Molten rock.
    private static readonly Color LavaColor = new(206, 68, 24);
    /// <summary>
    /// Colour of the top 4px band of lava; both lava colours are scaled by a per-column flicker.
    /// </summary>
    private static readonly Color LavaSurface = new(255, 196, 70);
    /// <summary>
    /// Eye colour for the small slime in the HUD debuff marker.
    /// </summary>
    private static readonly Color SlimeEye = new(20, 42, 16);
    /// <summary>
    /// Wash tints for the slime boss's adds: skitters get purple and lurkers yellow. CreatureSprite
    /// then draws their body mask in this colour instead of the normal art.
    /// </summary>
    private static readonly Color PurpleAdd = new(120, 35, 135);
    private static readonly Color YellowAdd = new(230, 200, 60);
    // Light colors.
    private static readonly Color FireLightColor = new(255, 138, 48);
    /// <summary>
    /// Colour of the lights spaced along each lava pit's surface.
    /// </summary>
    private static readonly Color LavaLightColor = new(255, 108, 40);
    /// <summary>
    /// Lamp light colour; pure white leaves the lit scene unchanged under the multiply pass.
    /// </summary>
    private static readonly Color LampColor = new(255, 255, 255);
    /// <summary>
    /// Flashlight cone colour, slightly warm.
    /// </summary>
    private static readonly Color FlashColor = new(255, 240, 210);
    /// <summary>
    /// Dim glow always drawn around the hero, so he is never fully black in a dark room.
    /// </summary>
    private static readonly Color HeroSelfColor = new(120, 122, 140);

    /// <summary>
    /// Multiplies the screen by the light map. Source factor zero and destination factor source
    /// colour give out = dst * src, so black map pixels blank the scene and white ones leave it as
    /// drawn. For example a scene pixel of 200 under a map value of 128 becomes about 100.
    /// </summary>
    private static readonly BlendState MultiplyBlend = new()
    {
        ColorSourceBlend = Blend.Zero,
        ColorDestinationBlend = Blend.SourceColor,
        ColorBlendFunction = BlendFunction.Add,
        AlphaSourceBlend = Blend.Zero,
        AlphaDestinationBlend = Blend.SourceColor,
        AlphaBlendFunction = BlendFunction.Add,
    };

    /// <summary>
    /// Spawns falling blobs at X from a ceiling mouth. ChildrenAlive counts everything the current
    /// blob has become: the blob counts 1, a ground split adds 1 for two big slimes, and a spray
    /// adds 4 for five little ones. Each removal subtracts 1, and EnemyAi.DripperReady gates the
    /// next drop on the count and the timer.
    /// </summary>
    private class BlobDripper {
        /// <summary>
        /// X is the mouth centre and W its drawn width; MouthY is the ceiling underside where new
        /// blobs appear.
        /// </summary>
        public float X, W, MouthY;
        public float Timer;
        public int ChildrenAlive;
    }

    /// <summary>
    /// Slime fragment that wanders, sticks to the hero on contact (up to ClingCap) and expires
    /// after Life seconds.
    /// </summary>
    private class LittleSlime {
        public RectF Rect;
        public float VX, VY;
        public float DirTimer;
        public float Life;
        /// <summary>
        /// Every path that removes this slime subtracts 1 from Owner.ChildrenAlive, so Owner must
        /// never be null.
        /// </summary>
        public BlobDripper Owner;
    }
    /// <summary>
    /// Wandering slime that hurts on contact and then bursts into five little slimes owned by the
    /// same dripper.
    /// </summary>
    private class BigSlime {
        public RectF Rect;
        public float VX, VY;
        public float DirTimer;
        public BlobDripper Owner;
    }

    /// <summary>
    /// Slime boss cycle: crawl for SlimeCrawlTime, leap straight up, and slam on landing.
    /// </summary>
    private enum SlimePhase { Crawl, Airborne }

    /// <summary>
    /// One (x, y) anchor per cling slime, as fractions of the hero's width and height, used in
    /// index order. DrawClingSlimes mirrors x when the hero faces left; there are seven, matching
    /// ClingCap.
    /// </summary>
    private static readonly (float, float)[] ClingAnchors = [
        (0.30f, 0.92f), (0.72f, 0.78f), (0.24f, 0.60f), (0.80f, 0.48f),
        (0.38f, 0.34f), (0.68f, 0.22f), (0.50f, 0.06f),
    ];

    /// <summary>
    /// Created in the constructor; the back buffer is Width x Height scaled by WindowScale.
    /// </summary>
    private readonly GraphicsDeviceManager _graphics;
    private SpriteBatch _spriteBatch;
    /// <summary>
    /// 1x1 white texture; every flat rect, line and HUD tick is this pixel stretched and tinted.
    /// </summary>
    private Texture2D _pixel;
    private RenderTarget2D _screen;   // game renders here at 800x480; the window is a blow-up of it
    /// <summary>
    /// Virtual screen size. It is also the camera's view size, used when clamping the camera and
    /// choosing the spider's roam box.
    /// </summary>
    private const int Width = 800;
    private const int Height = 480;
    private const int WindowScale = 2;   // 800x480 virtual → 1600x960 window

    /// <summary>
    /// Width of the procedural fallback surface, and RoomW when no room is loaded.
    /// </summary>
    private const int WorldWidth = 2400;

    /// <summary>
    /// Standing hero box; crouching drops to CrouchHeight with the feet held in place.
    /// </summary>
    private const float PlayerWidth = 32f;
    private const float PlayerHeight = 96f;
    private const float CrouchHeight = 48f;

    // The ship — home port (spawn point)
    private Color _background = new Color(43, 43, 68);    // active sky colour
    private string _planetName = "";                      // name shown on the travel screen
    /// <summary>
    /// Ship size and the X of its left edge in any room with a ship; the ship lands on the ground
    /// top under its centre.
    /// </summary>
    private const int ShipW = 72, ShipH = 48, ShipHomeX = 100;
    /// <summary>
    /// Fall speed of the ship in the Descending phase, from its start above the screen to
    /// _shipLandedY.
    /// </summary>
    private const float ShipDropSpeed = 360f;
    /// <summary>
    /// Base climb speed on liftoff; the climb speeds up by this much per second of phase time.
    /// </summary>
    private const float ShipRiseSpeed = 280f;

    /// <summary>
    /// Set per biome by ApplySurfaceBiome and used as the base colour of every baked terrain
    /// texture.
    /// </summary>
    private Color _groundColor = new Color(74, 74, 106);
    private Color _platformColor = new Color(106, 90, 205);
    private Texture2D _shipTex;     // loaded in LoadContent, tinted per planet
    /// <summary>
    /// Rebaked for each room by BakeSurfaceTextures; each is RoomW wide and sampled at the world X
    /// so neighbouring platforms continue one pattern.
    /// </summary>
    private Texture2D _groundTex, _platformTex, _columnTex, _ceilingTex, _wallTex;
    private IBackground _bg;                  // rich sky scene + parallax far layer
    /// <summary>
    /// Filled only in BEACON rooms by ActivateRoom, from PlatformDecor, for static ledges.
    /// </summary>
    private readonly List<PlatformDecor.Bit> _platformDecor = new List<PlatformDecor.Bit>();
    private PlatformDecor _decor;

    /// <summary>
    /// Static platforms first, then moving ones appended in ActivateRoom. PlatMover.Index points
    /// into this list, so platforms must never be removed or reordered while movers exist.
    /// </summary>
    private readonly List<RectF> _platforms = new List<RectF>();
    /// <summary>
    /// Tubes of the current room; enemies ride them as routes.
    /// </summary>
    private IReadOnlyList<Tube> _tubes = Array.Empty<Tube>();
    /// <summary>
    /// Tube wall rects, collected once per room so collision does not walk every tube.
    /// </summary>
    private readonly List<RectF> _tubeSolids = new List<RectF>();
    /// <summary>
    /// Holes per tube: a route point and whether the hole is in the top wall. An enemy may leave
    /// its tube through one.
    /// </summary>
    private readonly Dictionary<Tube, List<(Vector2, bool)>> _tubeHoles = new Dictionary<Tube, List<(Vector2, bool)>>();
    /// <summary>
    /// Ceiling strips between top openings, built by BuildBorders.
    /// </summary>
    private readonly List<RectF> _borders = new List<RectF>();
    /// <summary>
    /// Walls rising out of the room beside each top opening.
    /// </summary>
    private readonly List<RectF> _chimneyWalls = new List<RectF>();
    /// <summary>
    /// Side wall pieces between openings; solid for movement and drawn with the wall texture.
    /// </summary>
    private readonly List<RectF> _sideWalls = new List<RectF>();
    /// <summary>
    /// Shelves jutting out from a side wall. They enter BuildSurfaces, bullet checks and overhead
    /// checks, but not SolidRects.
    /// </summary>
    private readonly List<RectF> _wallLedges = new List<RectF>();
    /// <summary>
    /// Goo pits: they soak the hero with the slime debuff and peel cling slimes; they do not block.
    /// </summary>
    private readonly List<RectF> _pits = new List<RectF>();
    /// <summary>
    /// Lava pits: they burn the hero on a tick unless he wears fire armor.
    /// </summary>
    private readonly List<RectF> _lavaPits = new List<RectF>();
    /// <summary>
    /// Platforms that oscillate; each holds the index of its rect in _platforms.
    /// </summary>
    private readonly List<PlatMover> _platMovers = new List<PlatMover>();
    /// <summary>
    /// Moving land masses, a subset of _lands.
    /// </summary>
    private readonly List<LandMass> _landMovers = new List<LandMass>();
    /// <summary>
    /// Ceiling drippers of the room, one per room hole.
    /// </summary>
    private readonly List<BlobDripper> _drippers = new List<BlobDripper>();
    /// <summary>
    /// Owner of each live blob, so kills, splits and landings can credit the right brood count.
    /// </summary>
    private readonly Dictionary<Enemy, BlobDripper> _blobDrippers = new Dictionary<Enemy, BlobDripper>();
    /// <summary>
    /// Blobs that landed or hit the hero during the enemy loop. They are removed after it, because
    /// removing from _enemies while a foreach walks it would throw.
    /// </summary>
    private readonly List<Enemy> _landedBlobs = new List<Enemy>();
    private readonly List<LittleSlime> _littleSlimes = new List<LittleSlime>();
    private readonly List<BigSlime> _bigSlimes = new List<BigSlime>();
    /// <summary>
    /// Baked land masses of the current room, each holding a texture that must be disposed before
    /// the list is cleared.
    /// </summary>
    private readonly List<LandMass> _lands = new List<LandMass>();

    /// <summary>
    /// Thickness of the ceiling strips and chimney walls.
    /// </summary>
    private const float BorderThick = 8f;
    /// <summary>
    /// How far chimney walls rise above the room top.
    /// </summary>
    private const float ChimneyHeight = 400f;
    /// <summary>
    /// Side wall pieces are 26 to 59px deep; pieces near an opening keep the minimum.
    /// </summary>
    private const float WallMinDepth = 26f;
    private const float WallMaxDepth = 60f;
    /// <summary>
    /// Seconds between drips once a dripper's brood allows one.
    /// </summary>
    private const float DripInterval = 5f;
    private const float BlobWidth = 26f;
    private const float BlobHeight = 26f;
    /// <summary>
    /// Little slimes are 10px squares that live 10s and wander at 40px/s, re-picking a direction
    /// every 0.5s.
    /// </summary>
    private const float LittleSlimeSize = 10f;
    private const float LittleSlimeLife = 10f;
    private const float LittleSlimeSpeed = 40f;
    private const float LittleSlimeWanderInterval = 0.5f;
    /// <summary>
    /// Number of little slimes a blob or big slime bursts into.
    /// </summary>
    private const int LittleSprayCount = 5;
    /// <summary>
    /// Big slimes are 26px squares wandering at 50px/s, re-picking every 0.6s.
    /// </summary>
    private const float BigSlimeSize = 26f;
    private const float BigSlimeSpeed = 50f;
    private const float BigSlimeWanderInterval = 0.6f;
    /// <summary>
    /// Step height passed to the collision helpers for land surfaces and support checks.
    /// </summary>
    private const float LandStep = 20f;

    /// <summary>
    /// Ship rect, solid only while ShipSolid() holds.
    /// </summary>
    private RectF _ship;                      // home port

    // ----- 2D sprite billboards -----
    private HeroSprite _hero;
    /// <summary>
    /// Baked creature art, built in LoadContent and shared by every enemy draw.
    /// </summary>
    private CreatureSprite _creatures;

    private Scene _scene;
    private bool _quitPrompt;              // Esc → quit confirm — one more Esc/Enter quits
    private bool _paused;                  // pause overlay on the free roam
    /// <summary>
    /// Created in LoadContent; ApplyLoginCharacter replaces it when the server supplies a
    /// character.
    /// </summary>
    private CockpitScene _cockpit;
    private ConstructionScene _construction;
    private MerchantScene _merchant;
    private ShmupScene _shmup;
    private LoginScene _login;
    /// <summary>
    /// Seconds since the last server sync; Update reconciles the wallet and uploads at 20s.
    /// </summary>
    private float _syncTimer;
    /// <summary>
    /// Backpack and equipment overlay on the planet; while open it takes the whole play update.
    /// </summary>
    private InventoryScreen _surfaceInv;
    /// <summary>
    /// The one character shared by every scene, so money, inventory and equipment carry between
    /// them.
    /// </summary>
    private Player _pilot;
    private string _accountName = "";
    private PlanetPhase _planetPhase = PlanetPhase.Active;
    /// <summary>
    /// Planet of the last death; WakeInOrbit places the ship around it.
    /// </summary>
    private string _deathPlanet = "";
    /// <summary>
    /// Seconds into the death sequence, read against TCenter, TBoom and TWhite.
    /// </summary>
    private float _deathTimer;
    private bool _deathExploded;
    /// <summary>
    /// Hero's screen position during the death slide, eased from _deathHeroFrom to the screen
    /// centre.
    /// </summary>
    private Vector2 _deathHeroScreen;
    private Vector2 _deathHeroFrom;
    /// <summary>
    /// Seconds in the current cinematic phase; each phase change resets it.
    /// </summary>
    private float _phaseTimer;
    /// <summary>
    /// Y where the ship's top rests, so its bottom meets the ground.
    /// </summary>
    private float _shipLandedY;
    /// <summary>
    /// Death timeline: slide 0.7s, blast to 1.05s, white-out to 1.55s, then the failure text.
    /// </summary>
    private const float DeathSlide = 0.7f;
    private const float DeathBoom = 0.35f;
    private const float DeathWhite = 0.5f;

    /// <summary>
    /// Null on the procedural fallback surface; room warps, reloads and transitions need a map.
    /// </summary>
    private PlanetMap _map;
    private Room _room;
    private int _planetSeed;               // seed of the current planet
    private bool _shipPresent;             // home port only
    private bool _showRoomHud;             // room name toast
    private float _fade;                   // 0..1 black overlay
    private int _fadeDir;                  // +1 fading out, -1 fading in
    /// <summary>
    /// Target room and portal of the fade in progress, applied when the screen is fully black.
    /// </summary>
    private int _pendingRoom;
    private string _pendingPortal;
    /// <summary>
    /// Whether the hero was grounded when he crossed; if so he is snapped onto the new room's
    /// floor.
    /// </summary>
    private bool _crossedGrounded;
    /// <summary>
    /// Horizontal direction of the crossing; ground-direction portals use it to choose the landing
    /// corner.
    /// </summary>
    private int _crossedDir = 1;
    /// <summary>
    /// The portal the hero arrived through; CheckPortals ignores it until he stops touching it.
    /// </summary>
    private int _arrivalRoomId;
    private string _arrivalPortalId;

    // door opening progress per portal
    private readonly Dictionary<PortalDef, float> _doorOpen = new Dictionary<PortalDef, float>();
    // closed doors seal the opening with real solid rects (x then y)
    private readonly List<RectF> _doorWallsX = new List<RectF>(), _doorFloorsY = new List<RectF>();
    /// <summary>
    /// Doors open while the hero's centre is within 120px of the door centre, and take 0.3s to open
    /// fully.
    /// </summary>
    private const float DoorOpenRadius = 120f;
    private const float DoorOpenTime = 0.3f;
    /// <summary>
    /// A door blocks until its opening reaches 0.9.
    /// </summary>
    private const float DoorSolidUntil = 0.9f;
    /// <summary>
    /// Side door slabs are 14px thick; floor and ceiling slabs are 40px.
    /// </summary>
    private const float DoorSlabT = 14f;
    private const float DoorFloorT = 40f;
    /// <summary>
    /// Depth of a closed side door, as a fraction of its half-size, so the seal sits just inside
    /// the room.
    /// </summary>
    private const float DoorFlatten = 0.2f;

    /// <summary>
    /// Hero box in world pixels; its height switches between standing and crouched.
    /// </summary>
    private RectF _player;
    /// <summary>
    /// Hero velocity in px/s, y pointing down the screen.
    /// </summary>
    private Vector2 _velocity;
    private float _clock;  // wall-clock seconds — gates input during the arrival blinks
    private const float ArriveBlinkTime = 1.2f;  // the two arrival blinks
    private const float BoardWalkSpeed = 170f;   // dipped-head walk toward the pod after a landing
    /// <summary>
    /// Top running speed before boots, cling slimes and the slime debuff.
    /// </summary>
    private const float MoveSpeed = 220f;
    private const float Acceleration = 1800f;   // ~0.12s to top speed — starts settle, don't snap
    private const float Drag = 1600f;           // no input → decelerate, don't stop on a dime
    /// <summary>
    /// Initial jump speed; with Gravity this gives an apex of 700²/(2·1500) ≈ 163px.
    /// </summary>
    private const float JumpVelocity = 700f;
    // minimum sideways speed kept on an angled jump
    private const float AngledJumpMinVX = 120f;
    /// <summary>
    /// Releasing Space while still rising keeps 20% of the upward speed, giving short hops.
    /// </summary>
    private const float JumpCut = 0.2f;
    private const float CrouchJumpScale = 0.707f;   // grounded jump while ducked — √2-ish shorter
    /// <summary>
    /// Hero gravity in px/s².
    /// </summary>
    private const float Gravity = 1500f;
    /// <summary>
    /// A jump may start up to 0.1s after leaving the ground.
    /// </summary>
    private const float CoyoteTime = 0.1f;
    /// <summary>
    /// A Space press is remembered for 0.12s, so a press just before landing still jumps.
    /// </summary>
    private const float JumpBuffer = 0.12f;
    private float _coyoteTimer;
    private float _jumpBufferTimer;
    private bool _isJumping;
    private bool _crouching;
    private bool _forcedSquat;
    private int _facing = 1;
    /// <summary>
    /// Unit aim vector snapped to eight directions; shots, the barrel tip and the aim pose read it.
    /// </summary>
    private Vector2 _aim = new Vector2(1f, 0f);
    /// <summary>
    /// Barrel length and thickness for the aim line and the level shot offset.
    /// </summary>
    private const float BarrelLength = 18f;
    private const float BarrelThickness = 4f;
    /// <summary>
    /// Normal shots fly at 600px/s up to 200px, or 110px when aimed downward.
    /// </summary>
    private const float BulletSpeed = 600f;
    private const float BulletRange = 200f;
    private const float DownBulletRange = 110f;
    /// <summary>
    /// A downward shot starts 14px from the body centre instead of at the box edge.
    /// </summary>
    private const float DownBarrelReach = 14f;
    private const float BulletSize = 7f;
    /// <summary>
    /// At most three bullets at once, counting the ember coal.
    /// </summary>
    private const int MaxBullets = 3;
    private const int BulletDamage = 1;
    /// <summary>
    /// The Reacher multiplies bullet range and the Oucher sets damage to 2.
    /// </summary>
    private const float ReacherRangeMul = 1.5f;
    private const int OucherDamage = 2;
    /// <summary>
    /// Shot interval while X is held with the rapid-fire gun.
    /// </summary>
    private const float RapidFireInterval = 0.12f;  // hold-X cadence with the Rapid Reloader
    private const float EmberBulletRange = 820f;   // straight pellet — long reach to pick off distant crawlers
    private const float EmberBulletSize = 12f;
    private const int EmberBulletDamage = 2;
    /// <summary>
    /// Boots raise the top speed by 30%; the high-jump relic raises apex height by 40%.
    /// </summary>
    private const float BootsSpeedMul = 1.3f;
    private const float HighJumpMul = 1.4f;

    /// <summary>
    /// Size of lurkers, skitters, flickers, creepers and boss adds.
    /// </summary>
    private const float EnemyWidth = 28f;
    private const float EnemyHeight = 24f;
    /// <summary>
    /// Walking speed of lurkers and poppers and the base of tube exits.
    /// </summary>
    private const float EnemySpeed = 60f;
    private const float CreeperSpeed = 105f;
    /// <summary>
    /// A creeper holds still 0.35s at each corner while its drawing eases round it.
    /// </summary>
    private const float CreeperCornerPause = 0.35f;
    /// <summary>
    /// A creeper reverses direction every 10 to 15 seconds.
    /// </summary>
    private const float CreeperDirMin = 10f;
    private const float CreeperDirMax = 15f;
    /// <summary>
    /// Health of ordinary crawlers; boss adds get three times this.
    /// </summary>
    private const int CrawlerHealth = 3;
    /// <summary>
    /// How long an enemy draws as a flash mask after a hit.
    /// </summary>
    private const float HitFlashTime = 0.08f;
    /// <summary>
    /// Enemy gravity and fall-speed cap.
    /// </summary>
    private const float EnemyGravity = 1200f;
    private const float EnemyMaxFall = 900f;
    /// <summary>
    /// Pause after a lurker lands from a fall before it walks again.
    /// </summary>
    private const float EnemyLandPause = 1f;
    /// <summary>
    /// Blink rate of paused enemies.
    /// </summary>
    private const float EnemyBlinkRate = 8f;
    /// <summary>
    /// How far past its leading edge an enemy looks for ground.
    /// </summary>
    private const float EnemyLedgeProbe = 4f;
    /// <summary>
    /// Crawl speed of an enemy inside a tube.
    /// </summary>
    private const float TubeSpeed = 70f;
    /// <summary>
    /// Upward pop of a non-skitter leaving an upward-facing mouth.
    /// </summary>
    private const float EnemyExitPop = 320f;
    /// <summary>
    /// After leaving a tube, an enemy cannot re-enter one for 0.6s.
    /// </summary>
    private const float TubeReentryGrace = 0.6f;
    /// <summary>
    /// Floor and ceiling crawl lengths of a skitter before it jumps or drops, and the longer range
    /// used on walls.
    /// </summary>
    private const float SkitterCrawlMin = 48f;
    private const float SkitterCrawlMax = 160f;
    private const float SkitterWallCrawlMin = 130f;
    private const float SkitterWallCrawlMax = 430f;
    /// <summary>
    /// Jump velocities off a floor and off a wall.
    /// </summary>
    private const float SkitterFloorJumpVx = 140f;
    private const float SkitterFloorJumpVy = 380f;
    private const float SkitterWallJumpVx = 160f;
    private const float SkitterWallJumpVy = 260f;
    /// <summary>
    /// Pause before a skitter lets go of a ceiling or wall.
    /// </summary>
    private const float SkitterDropBlink = 0.7f;
    /// <summary>
    /// Probe distance for a skitter's edge and wall checks.
    /// </summary>
    private const float SkitterProbe = 3f;
    /// <summary>
    /// Rate at which a crawler's drawn position and angle chase the real ones.
    /// </summary>
    private const float SkitterTurnRate = 20f;
    private const float EmberfangW = 56f;
    private const float EmberfangH = 48f;
    private const int EmberfangHealth = 8;
    /// <summary>
    /// An Emberfang clings 0.6s before leaping.
    /// </summary>
    private const float EmberfangClingTime = 0.6f;
    /// <summary>
    /// Emberfang leap speed is drawn between 420 and 760, with 200px/s sideways.
    /// </summary>
    private const float EmberfangJumpVy = 760f;
    private const float EmberfangJumpVyMin = 420f;
    private const float EmberfangJumpVx = 200f;
    /// <summary>
    /// Poppers pop when the hero is within 240px horizontally.
    /// </summary>
    private const float PopperPopRange = 240f;
    private const float PopperPopVyMin = 520f;
    private const float PopperPopVyMax = 940f;
    /// <summary>
    /// Poppers fall at half gravity and glide sideways up to 150px/s.
    /// </summary>
    private const float PopperGlideGravity = 600f;
    private const float PopperGlideVx = 150f;
    private const float PopperRepopDelay = 0.7f;
    /// <summary>
    /// Flickers patrol at 46px/s and shoot when the hero is ahead and within 200px.
    /// </summary>
    private const float FlickerSpeed = 46f;
    private const int FlickerHealth = 2;
    private const float FlickerSightRange = 200f;
    private const float FlickerFireballRange = 360f;
    private const float FlickerShootCooldown = 1.5f;
    /// <summary>
    /// Fireballs fly at 250px/s, 10px square, up to 560px by default.
    /// </summary>
    private const float FireballSpeed = 250f;
    private const float FireballSize = 10f;
    private const float FireballRange = 560f;
    private const int FireballDamage = 1;
    /// <summary>
    /// Scorchers fly straight across at 300px/s; at most four live at once.
    /// </summary>
    private const float ScorcherSpeed = 300f;
    private const float ScorcherW = 34f;
    private const float ScorcherH = 20f;
    private const int ScorcherHealth = 2;
    private const int ScorcherCap = 4;
    /// <summary>
    /// Delay range between a wall pipe's emergences.
    /// </summary>
    private const float ScorcherIntervalMin = 3.5f;
    private const float ScorcherIntervalMax = 6.5f;
    /// <summary>
    /// Wall pipe stub size and bore.
    /// </summary>
    private const float PipeLen = 44f;
    private const float PipeH = 42f;
    private const float PipeBore = 26f;
    /// <summary>
    /// Random pipe heights lie between 170 and the room height minus 220.
    /// </summary>
    private const float PipeYTop = 170f;
    private const float PipeYBottomGap = 220f;
    /// <summary>
    /// Two random pipes keep at least 84px apart, with up to 40 tries.
    /// </summary>
    private const float PipeMinSpacing = 2f * PipeH;   // least height between two pipes placed at random
    private const float ScorcherClearance = 170f;
    /// <summary>
    /// Overhead dropper size.
    /// </summary>
    private const float DropperGirth = 42f;
    private const float DropperDrop = 46f;
    private const float DropperBore = 24f;
    /// <summary>
    /// Boulders fall at 1400px/s² and roll at 130px/s; at most three at once.
    /// </summary>
    private const float FireBoulderSize = 30f;
    private const float FireBoulderGravity = 1400f;
    private const float FireBoulderRollSpeed = 130f;
    private const int FireBoulderDamage = 1;
    private const int FireBoulderCap = 3;
    /// <summary>
    /// Delay range between a dropper's boulders.
    /// </summary>
    private const float DropperIntervalMin = 1.75f;
    private const float DropperIntervalMax = 3.25f;
    /// <summary>
    /// Boulders burst once their bottom reaches 80px above the room bottom.
    /// </summary>
    private const float BoulderFloorMargin = 80f;
    /// <summary>
    /// How close a falling boulder must be to a surface to settle on it.
    /// </summary>
    private const float BoulderSnapBand = 8f;
    /// <summary>
    /// How far above a boulder's top a surface may lie and still count as its landing surface.
    /// </summary>
    private const float BoulderReach = 20f;
    /// <summary>
    /// Vent jet size; vents cycle idle, warning (0.55s) and active (0.85s).
    /// </summary>
    private const float FireVentWidth = 26f;
    private const float FireVentJetHeight = 104f;
    private const float FireVentIntervalMin = 2f;
    private const float FireVentIntervalMax = 3.6f;
    private const float FireVentActiveTime = 0.85f;
    private const float FireVentWarnTime = 0.55f;
    private const int FireVentDamage = 1;
    /// <summary>
    /// A vent spawns no more flickers once six are live; each pops out at 320px/s.
    /// </summary>
    private const int FireVentFlickerCap = 6;
    private const float FireVentFlickerPop = 320f;

    /// <summary>
    /// Hit and immunity rules for the Skitter and Popper bosses; null for the slime boss and when
    /// no boss is present.
    /// </summary>
    private BossEncounter _boss;
    /// <summary>
    /// Boss body, also in _enemies so shots and contact find it; RemoveBossBody clears both.
    /// </summary>
    private Enemy _bossBody;
    private BossKind _bossKind;
    /// <summary>
    /// Spawns marked AfterPopperBoss appear only after this is set.
    /// </summary>
    private bool _popperBossDefeated;
    /// <summary>
    /// Hop or pop countdown; immunity resets it.
    /// </summary>
    private float _bossHopTimer;
    private float _bossWanderTimer;
    private bool _bossAirborne;
    /// <summary>
    /// Column that seals a boss arena. It is solid only when fully dropped and is removed after
    /// raising.
    /// </summary>
    private RectF? _bossColumn;
    /// <summary>
    /// Set when the hero first passes the trigger; the column never drops twice in one room visit.
    /// </summary>
    private bool _bossLocked;
    /// <summary>
    /// Column drop progress from 0 (above the room) to 1 (down and solid).
    /// </summary>
    private float _bossColumnDrop;
    private bool _bossColumnRaising;
    private float _bossColumnX;
    /// <summary>
    /// Trigger X and which way it must be crossed; set by AddBoss or ArmFireSnakeGate from the
    /// room's side portal.
    /// </summary>
    private float _bossTriggerX;
    private bool _bossTriggerEast;
    private bool _bossDefeated;
    /// <summary>
    /// Boss body size, and the hop timing and speeds of the Skitter boss.
    /// </summary>
    private const float BossScale = 7f;
    private const float BossWidth = 196f;
    private const float BossHeight = 168f;
    private const float BossHopCadence = 1.7f;
    private const float BossHopVx = 200f;
    private const float BossHopVy = 520f;
    /// <summary>
    /// Popper boss pop speeds, range, drift, glide gravity, crawl speed and timers.
    /// </summary>
    private const float BossPopperHopVyMin = 620f;
    private const float BossPopperHopVyMax = 1100f;
    private const float BossPopRange = 340f;
    private const float BossDriftVx = 100f;
    private const float BossGlideGravity = 400f;
    private const float BossCrawlSpeed = 90f;
    private const float BossPopIntervalMin = 1.1f;
    private const float BossPopIntervalMax = 2.2f;
    private const float BossWanderMin = 0.8f;
    private const float BossWanderMax = 2.2f;
    /// <summary>
    /// Trigger and column offsets from the entry wall for a left-side entry; they are mirrored for
    /// a right-side one.
    /// </summary>
    private const float BossTriggerX = 300f;
    private const float BossColumnX = 150f;
    private const float BossColumnW = 48f;
    private const float BossColumnDropTime = 0.4f;

    private SlimePhase _slimePhase;
    /// <summary>
    /// Hits left on the slime boss; every hit costs one, whatever the gun's damage.
    /// </summary>
    private int _slimeBossHp;
    private float _slimeTimer;
    /// <summary>
    /// Brood that the slime boss's rain blobs are credited to. It is not in _drippers.
    /// </summary>
    private BlobDripper _broodDripper;
    /// <summary>
    /// Set by the slam inside the enemy loop; drained after the loop so spawns do not change
    /// _enemies mid-loop.
    /// </summary>
    private bool _slimeSpawnPending;
    /// <summary>
    /// 45 hits kill the slime boss; it crawls 6.4s between leaps.
    /// </summary>
    private const int SlimeBossHits = 45;
    private const float SlimeCrawlTime = 6.4f;
    private const float SlimeCrawlSpeed = 45f;
    private const float SlimeLeapVy = 700f;
    /// <summary>
    /// Each slam rains eight blobs unless 16 big slimes already exist, and adds 2 skitters and 2
    /// lurkers unless 8 adds already live.
    /// </summary>
    private const int SlimeRainCount = 8;
    private const int SlimeRainCap = 16;
    private const int SlimeAddsPerSlam = 2;
    private const int SlimeAddCap = 8;
    private const int AddHpMul = 3;
    /// <summary>
    /// Seconds of slime soak left; it halves the hero's speed cap unless he wears beacon armor.
    /// </summary>
    private float _slimeDebuff;
    private const float SlimeDebuffDuration = 30f;
    private const float SlimeSlowFactor = 0.5f;
    /// <summary>
    /// Countdown to the next lava burn while standing in lava.
    /// </summary>
    private float _burnTick;
    private const float BurnTickInterval = 0.6f;
    /// <summary>
    /// Number of slimes stuck to the hero; each one slows him.
    /// </summary>
    private int _clingSlimes;
    private float _clingPeelTimer;
    /// <summary>
    /// Up to seven cling slimes, slowing at most 90%; in goo one peels off every 0.2s.
    /// </summary>
    private const int ClingCap = 7;
    private const float ClingMaxSlow = 0.9f;
    private const float ClingPeelInterval = 0.2f;

    /// <summary>
    /// Screen shake: time left and total duration, scaled by ShakeMag in ShakeOffset.
    /// </summary>
    private float _shakeTimer;
    private float _shakeDur;
    private const float ShakeMag = 11f;

    /// <summary>
    /// Where the fire snake rises; the spider emerges from the same point.
    /// </summary>
    private float _fireSnakeX, _fireSnakeY;
    private Enemy _spider;
    /// <summary>
    /// Countdown of the spider's rise.
    /// </summary>
    private float _spiderEmergeT;
    private SpiderStage _spiderStage;
    private bool _spiderRoom;                   // any spider boss room (input gating)
    private bool _cutsceneLock;                 // spider screaming — no input, no boss state
    /// <summary>
    /// Time to the spider's next volley.
    /// </summary>
    private float _spiderShotTimer;
    private bool _spiderMoving;
    /// <summary>
    /// Start point and progress of the spider's move to its corner.
    /// </summary>
    private Vector2 _spiderMoveFrom;
    private float _spiderMoveT;
    /// <summary>
    /// Current wander target and time left before a new one.
    /// </summary>
    private Vector2 _spiderTarget;
    private float _spiderDirTimer;
    /// <summary>
    /// Time left on the death bursts, the burst tick, and the area they fill.
    /// </summary>
    private float _spiderDeathBurst;
    private float _spiderBurstTick;
    private RectF _spiderDeathArea;
    /// <summary>
    /// Gait clock that decides which legs may step.
    /// </summary>
    private float _spiderGait;
    /// <summary>
    /// Planted foot positions; null until seeded after the reposition.
    /// </summary>
    private Vector2[] _spiderFeet;
    /// <summary>
    /// Spider body size, health, speed and rise time.
    /// </summary>
    private const float FireSpiderBodyW = 140f;
    private const float FireSpiderBodyH = 96f;
    private const int FireSpiderHealth = 24;
    private const float FireSpiderSpeed = 120f;
    private const float FireSpiderEmergeTime = 3f;
    /// <summary>
    /// Length of the sprawled legs while rising.
    /// </summary>
    private const float FireSpiderLegLen = 190f;
    /// <summary>
    /// Number of legs; LegAngle splits them four left and three right.
    /// </summary>
    private const int FireSpiderLegs = 7;
    /// <summary>
    /// The spider fires three fireballs in random directions every 2.1s.
    /// </summary>
    private const float FireSpiderShotInterval = 2.1f;
    private const int FireSpiderShots = 3;
    /// <summary>
    /// Duration of the cutscene toss onto the last platform.
    /// </summary>
    private const float FireSpiderThrowTime = 0.55f;
    /// <summary>
    /// Corner the spider moves to after the toss.
    /// </summary>
    private const float FireSpiderTopY = 200f;
    private const float FireSpiderCornerX = 40f;
    // dark cave room flag
    private bool _darkArena;               // "Dark" room flag
    private bool _darkRoom;                // per-room: cast shadow / lit by player light
    private RenderTarget2D _lightMap;      // scene goes opaque black; lights punch additive holes
    private Texture2D _lightTex, _lampTex, _coneTex;  // soft glow + cylinder-lamp + headlight cone
    private const float LampRadius = 345f;   // hatch-lamp glow
    private const float FlashRange = 1200f;  // headlamp reach
    private const float HeroSelfRadius = 58f; // tiny always-on glow around the player so they're never invisible in dark
    private bool _spiderThrow;      // true = slow physical toss, false = instant fire
    /// <summary>
    /// Hero position at the start of the toss.
    /// </summary>
    private Vector2 _throwFrom;
    /// <summary>
    /// Toss progress from 0 to 1, eased with smoothstep.
    /// </summary>
    private float _throwT;
    /// <summary>
    /// Snake size and health; it is hittable only once at least half risen.
    /// </summary>
    private const float FireSnakeW = 60f;
    private const float FireSnakeH = 190f;
    private const int FireSnakeHealth = 24;
    /// <summary>
    /// Snake cycle: submerged 2.2s, emerge 0.55s, three shots 0.6s apart after 0.35s, wait 2s, sink
    /// 0.5s.
    /// </summary>
    private const float FireSnakeSubmergedTime = 2.2f;
    private const float FireSnakeEmergeTime = 0.55f;
    private const int FireSnakeShots = 3;
    private const float FireSnakeFirstShotDelay = 0.35f;
    private const float FireSnakeShotInterval = 0.6f;
    private const float FireSnakeWaitTime = 2f;        // hiding after its last round
    private const float FireSnakeSubmergeTime = 0.5f;
    private const float FireSnakeExposedRise = 0.5f;   // float-up length
    /// <summary>
    /// A spawn does not produce an enemy while its point is within 420px of the hero's centre.
    /// </summary>
    private const float SafeSpawnDist = 420f;
    /// <summary>
    /// Normal drops are 12px and live 10s; prizes are 20px cubes that never expire.
    /// </summary>
    private const float GroundItemSize = 12f;
    private const float PrizeCubeSize = 20f;
    /// <summary>
    /// Duration of the "RECEIVED" toast.
    /// </summary>
    private const float ReceivedMsgTime = 2.5f;
    private const float GroundItemLife = 10f;
    /// <summary>
    /// Drops bob 3px at bob rate 3 and blink at rate 8 in their last two seconds.
    /// </summary>
    private const float GroundItemBob = 3f;
    private const float GroundItemBobRate = 3f;
    private const float GroundItemBlinkRate = 8f;
    /// <summary>
    /// Hero shots; each bullet holds its own range, damage and distance travelled.
    /// </summary>
    private readonly List<Bullet> _bullets = new List<Bullet>();
    /// <summary>
    /// Enemy fireballs aimed at the hero.
    /// </summary>
    private readonly List<Fireball> _fireballs = new List<Fireball>();
    /// <summary>
    /// Scorcher pipes on the side walls.
    /// </summary>
    private readonly List<WallPipe> _wallPipes = new List<WallPipe>();
    private readonly List<Enemy> _escapedBirds = new List<Enemy>();  // birds that flew out of rooms — roam the map
    private bool _fireGateArmed;   // arena flag: land on the ground, then the boss emerges
    private bool _fireGatePending; // set in ActivateRoom, consumed by the player's landing update
    /// <summary>
    /// Overhead droppers and the boulders and poofs they make.
    /// </summary>
    private readonly List<FireDropper> _fireDroppers = new List<FireDropper>();
    private readonly List<FireBoulder> _fireBoulders = new List<FireBoulder>();
    private readonly List<BoulderPoof> _boulderPoofs = new List<BoulderPoof>();
    /// <summary>
    /// Fire vents, placed or riding lands.
    /// </summary>
    private readonly List<FireVent> _fireVents = new List<FireVent>();
    /// <summary>
    /// Cooldown of the rapid-fire gun.
    /// </summary>
    private float _fireTimer;
    private KeyboardState _prevKeyboard;   // edge-detect key presses
    /// <summary>
    /// Previous mouse state, passed to scenes for click edges.
    /// </summary>
    private MouseState _prevMouse;
    /// <summary>
    /// Live enemies. Many loops walk it, so additions and removals during the enemy loop are queued
    /// instead.
    /// </summary>
    private readonly List<Enemy> _enemies = new List<Enemy>();
    /// <summary>
    /// Rooms whose boss is beaten in this surface run; ActivateRoom skips their boss spawns.
    /// </summary>
    private readonly HashSet<int> _bossRoomsCleared = new HashSet<int>();
    /// <summary>
    /// Drops and prizes on the ground.
    /// </summary>
    private readonly List<GroundItem> _groundItems = new List<GroundItem>();
    /// <summary>
    /// Text and time left of the pickup toast.
    /// </summary>
    private string _receivedText;
    private float _receivedTimer;
    /// <summary>
    /// One shared random source for all gameplay rolls.
    /// </summary>
    private readonly Random _rng = new Random();
    /// <summary>
    /// Enemy spawn points; UpdateSpawns turns them into live enemies near the camera and removes
    /// those that fall out of range.
    /// </summary>
    private readonly List<EnemySpawn> _spawns = new List<EnemySpawn>();

    /// <summary>
    /// Reused list. BuildSurfaces clears and refills it on every call, so a returned list is valid
    /// only until the next call.
    /// </summary>
    private readonly List<Collision.Surface> _surfaces = new List<Collision.Surface>();

    /// <summary>
    /// Hero health, 0..MaxHealth; reaching 0 on any hit calls BeginDeath.
    /// </summary>
    private int _health;
    /// <summary>
    /// Seconds of invulnerability; every damage source checks it and sets it to InvulnTime.
    /// </summary>
    private float _invulnTimer;
    /// <summary>
    /// Whether the hero was crushed last frame, so a crush hurts once on entry.
    /// </summary>
    private bool _beingCrushed;
    /// <summary>
    /// Where the hero entered the room.
    /// </summary>
    private RectF _spawnPlayer;
    /// <summary>
    /// 28 health, which is also the number of HUD ticks.
    /// </summary>
    private const int MaxHealth = 28;
    private const int ContactDamage = 1;
    private const int CrushDamage = 1;
    /// <summary>
    /// Overlap tolerance handed to Collision.IsCrushed.
    /// </summary>
    private const float CrushEpsilon = 1.5f;
    private const float InvulnTime = 1.0f;
    /// <summary>
    /// Knockback on hits that push the hero away.
    /// </summary>
    private const float KnockbackX = 240f;
    private const float KnockbackY = 320f;
    /// <summary>
    /// HUD layout. DebuffY is 14+16+6 = 36; HudNameY is 14+16+6+20+6 = 62.
    /// </summary>
    private const float HudX = 14f, HudY = 14f;
    private const float HealthTickW = 4f, HealthTickH = 16f, HealthTickGap = 2f;
    private const float DebuffSize = 20f;
    private const float DebuffY = HudY + HealthTickH + 6f;
    private const float HudNameY = HudY + 16f + 6f + DebuffSize + 6f;
    /// <summary>
    /// Room size, falling back to the procedural surface size when no room is loaded.
    /// </summary>
    private int RoomW => _room?.W ?? WorldWidth;
    private int RoomH => _room?.H ?? Height;

    /// <summary>
    /// Only sets up the window; content and scenes are created in LoadContent.
    /// </summary>
    public Game1()
    {
        // 1600x960 is the 800x480 virtual screen times WindowScale.
        _graphics = new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 1600, PreferredBackBufferHeight = 960 };
        Content.RootDirectory = "Content";
        IsMouseVisible = true;
        Window.Title = "Scroller  —  COCKPIT: arrows/QE fly  WSADRF thrust  X brake  O orbit  G autopilot  N nav-entry  P journal  M map  L land   PLANET: arrows  Space jump  X fire  B base  L (at ship) liftoff";
    }

    /// <summary>
    /// Handles command-line starts once content exists; with no --planet or --orbit the game opens
    /// on the login screen.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();   // LoadContent makes the pilot, the sprites and the decor a --planet start needs
        // Which start the --planet flag resolved to; applied after the planet check.
        bool devShmup = false;
        bool devMerchant = false;
        string devShmupPlanet = null;
        Biome devShmupBiome = Biome.Barren;
        // --planet picks CORE (merchant), an ocean world (shooter) or a surface with an optional
        // room.
        if (DevOptions.SurfacePlanet != null)
        {
            // DevLaunchTarget parses the arguments again so it can default to BEACON and map the
            // planet to a biome.
            var (dp, db, droom) = DevLaunchTarget();
            if (string.Equals(dp, "CORE", StringComparison.OrdinalIgnoreCase))
                devMerchant = true;   // the CORE base
            else if (db == Biome.Ocean)
            { devShmup = true; devShmupPlanet = dp; devShmupBiome = db; }   // ocean worlds play a shmup
            else
            {
                // Builds the planet's start room or the procedural surface, then --room switches
                // rooms if the map has it.
                GeneratePlanetSurface(new PlanetProfile(dp, db));
                if (droom is int rid && _map != null && _map.Rooms.TryGetValue(rid, out Room r))
                    ActivateRoom(r, null);     // --room N opens the planet map at that room
                // The scene is set directly with no landing cinematic; _planetPhase stays at its
                // default, Active.
                _scene = Scene.Planet;
                _health = MaxHealth;
            }
        }
        // Entered here, after the surface branch, so the merchant scene only opens once everything
        // exists.
        if (devMerchant)
        {
            _merchant.Enter();
            _scene = Scene.Merchant;
        }
        if (devShmup)
        {
            _shmup.Enter(new PlanetProfile(devShmupPlanet, devShmupBiome));
            _scene = Scene.Shmup;
        }
        // --orbit alone leaves the scene at its default value, Cockpit; the login screen appears
        // only when neither flag is given.
        if (DevOptions.SurfacePlanet == null && DevOptions.OrbitPlanet == null)
            _scene = Scene.Login;   // live launch — name screen first, then cockpit autoboard
    }

    // --planet / --room overrides for launching straight onto a planet or boss room
    private static (string planet, Biome biome, int? room) DevLaunchTarget()
    {
        // Known planet names and their biomes; the comparer ignores case.
        var biomeByName = new Dictionary<string, Biome>(StringComparer.OrdinalIgnoreCase)
        {
            ["CORE"] = Biome.Barren, ["VERDANT"] = Biome.Lush, ["EMBER"] = Biome.Volcanic,
            ["AZURE"] = Biome.Ocean, ["FRONTIER"] = Biome.Alien, ["BEACON"] = Biome.Lush
        };
        // BEACON by default; --planet/--room open anywhere.
        string planet = "BEACON";
        int? room = null;
        // Stops before the last argument because every flag needs a value after it.
        var args = System.Environment.GetCommandLineArgs();
        for (int i = 1; i < args.Length - 1; i++)
        {
            if (args[i].Equals("--planet", StringComparison.OrdinalIgnoreCase))
                planet = args[i + 1].ToUpperInvariant();
            else if (args[i].Equals("--room", StringComparison.OrdinalIgnoreCase)
                     && int.TryParse(args[i + 1], out int r))
                room = r;
        }
        // An unknown planet name gets the Lush biome.
        Biome biome = biomeByName.GetValueOrDefault(planet, Biome.Lush);
        return (planet, biome, room);
    }

    /// <summary>
    /// Sets colours, then loads the saved planet map and enters its start room. Only when that
    /// fails does it clear every room list and build a random surface seeded by the planet.
    /// </summary>
    private void GeneratePlanetSurface(PlanetProfile p)
    {
        _planetName = p.Name;
        _planetSeed = p.Seed;
        // Colours must be set before any texture bake in ActivateRoom or BakeSurfaceTextures.
        ApplySurfaceBiome(p.Biome);
        // Load the committed planet map; if it doesn't exist yet, fall back to procedural.
        _map = PlanetMap.Load(p.Name);
        // A map whose start id has no room is treated like a missing map.
        if (_map != null && _map.Rooms.ContainsKey(_map.Start))
        {
            ActivateRoom(_map.Rooms[_map.Start], null);
            return;     // ActivateRoom already gave the player a fresh spawn
        }
        // From here the procedural surface is built, so every room list is emptied first.
        _map = null;    // file absent/unreadable — keep the procedural surface
        _room = null;

        _platforms.Clear();
        _pits.Clear();
        foreach (var l in _lands) l.Tex?.Dispose();
        _lands.Clear();
        // Nothing of the last map planet's room stays: its movers would index these platforms.
        _platMovers.Clear(); _landMovers.Clear(); _lavaPits.Clear(); _drippers.Clear();
        _tubes = Array.Empty<Tube>(); _tubeSolids.Clear(); _tubeHoles.Clear();
        _wallPipes.Clear(); _fireDroppers.Clear(); _fireBoulders.Clear(); _fireVents.Clear();
        _boss = null; _bossBody = null; _bossColumn = null; _fireGatePending = false;
        // With _room null BuildBorders only clears, leaving no walls or ledges.
        BuildBorders();   // no room: the walls and ledges go too
        _bg?.Dispose(); _bg = null;   // procedural surface stays flat-sky
        // The ground: a 40px slab at the bottom of a 480 view, top at y 440;
        // BuildProceduralSurface reads it as _platforms[0].
        _platforms.Add(RectF.FromCenter(WorldWidth / 2f, 460f, WorldWidth, 40f));
        _enemies.Clear();
        _groundItems.Clear();
        _spawns.Clear();

        // Seeded by the planet, so the same planet always gets the same layout.
        var rng = new Random(p.Seed);
        BuildProceduralSurface(rng);
        BakeSurfaceTextures(p.Seed);

        // The hero starts on the left, ship present, at full health.
        _shipPresent = true;
        _player = RectF.FromCenter(60f, 280f, PlayerWidth, PlayerHeight);
        _spawnPlayer = _player;
        _velocity = Vector2.Zero;
        _isJumping = false;
        _crouching = false;
        _invulnTimer = 0;
        _beingCrushed = false;
        _health = MaxHealth;
        _bullets.Clear();
    }

    /// <summary>Procedural fallback surface: floating platforms spread along the field
    /// and a few lurkers on the ground.</summary>
    private void BuildProceduralSurface(Random rng)
    {
        // floating platforms spread evenly along the field with some jitter
        int count = rng.Next(7, 11);
        // For count 8, platform i centres near 2400·(i+0.5)/8, so the first is at 150 ±80.
        for (int i = 0; i < count; i++)
        {
            float x = WorldWidth * (i + 0.5f) / count + rng.Next(-80, 81);
            float y = rng.Next(150, 340);
            float w = rng.Next(140, 221);
            _platforms.Add(RectF.FromCenter(x, y, w, 24f));
        }
        // The ground slab is always first, so this is its top.
        float groundTop = _platforms[0].Y;
        // One to three lurkers, each spawned standing on the ground.
        int n = rng.Next(1, 4);
        for (int i = 0; i < n; i++)
            AddCrawler(rng.Next(400, 1880), groundTop - EnemyHeight, 120f, EnemyKind.Lurker, false);
    }

    /// <summary>
    /// Sets sky, ground and platform colours for the biome; anything unlisted gets the grey
    /// default.
    /// </summary>
    private void ApplySurfaceBiome(Biome b)
    {
        switch (b)
        {
            case Biome.Lush: _background = new Color(28, 46, 40); _groundColor = new Color(60, 96, 52); _platformColor = new Color(96, 140, 80); break;
            case Biome.Volcanic: _background = new Color(40, 22, 20); _groundColor = new Color(70, 40, 36); _platformColor = new Color(150, 80, 50); break;
            case Biome.Ocean: _background = new Color(24, 40, 60); _groundColor = new Color(56, 86, 120); _platformColor = new Color(90, 130, 170); break;
            case Biome.Alien: _background = new Color(34, 26, 48); _groundColor = new Color(84, 60, 110); _platformColor = new Color(140, 96, 180); break;
            default: _background = new Color(38, 36, 46); _groundColor = new Color(92, 86, 80); _platformColor = new Color(120, 112, 100); break;
        }
    }

    /// <summary>
    /// Runs during base.Initialize. It builds the pixel, sprites, scenes and pilot, the render
    /// targets and the light textures.
    /// </summary>
    protected override void LoadContent()
    {
        _spriteBatch = new SpriteBatch(GraphicsDevice);
        Fonts.Load();
        // The 1x1 white pixel every flat shape is drawn with.
        _pixel = new Texture2D(GraphicsDevice, 1, 1);
        _pixel.SetData(new[] { Color.White });

        _hero = new HeroSprite(GraphicsDevice);
        _creatures = new CreatureSprite(GraphicsDevice);
        _decor = new PlatformDecor(GraphicsDevice);
        // One pilot, handed to each scene so they all act on the same character.
        _pilot = new Player();
        _cockpit = new CockpitScene(GraphicsDevice, _pixel, _pilot);
        _construction = new ConstructionScene(GraphicsDevice, _pixel, _pilot);
        // Local auction until the player signs in; replaced with the server
        // service once a live backend is applied at login.
        var auction = new LocalAuctionService(_pilot, 20260622, 20, System.IO.Path.Combine(AppContext.BaseDirectory, "auction.sav"), false);
        _merchant = new MerchantScene(GraphicsDevice, _pixel, _pilot, auction);
        _shmup = new ShmupScene(GraphicsDevice, _pixel, _pilot);
        _login = new LoginScene(GraphicsDevice, _pixel);
        // The surface backpack screen may destroy items.
        _surfaceInv = new InventoryScreen(_pixel, _pilot) { AllowDestroy = true };
        // Pages meant for the ship are refused; other goods are consumed on foot and their heal is
        // added up to MaxHealth.
        _surfaceInv.ConsumeHandler = (g, inv) =>
        {
            if (ItemActions.IsPlanetPage(g))
            {
                return new ItemActions.Result { Ok = false, Message = "USE ABOARD SHIP" };
            }
            var r = ItemActions.ConsumeOnFoot(g, inv, _health, MaxHealth, out int heal);
            if (r.Ok)
            {
                _health = Math.Min(MaxHealth, _health + heal);
            }
            return r;
        };
        // Typed characters go only to the scene that has text fields open.
        Window.TextInput += (_, e) =>
        {
            if (_scene == Scene.Merchant) { _merchant.OnTextInput(e.Character); }
            else if (_scene == Scene.Cockpit) { _cockpit.OnTextInput(e.Character); }
            else if (_scene == Scene.Login) { _login.OnTextInput(e.Character); }
        };
        // The game draws at 800x480; the light map matches it so the multiply pass lines up pixel
        // for pixel.
        _screen = new RenderTarget2D(GraphicsDevice, Width, Height);
        _lightMap = new RenderTarget2D(GraphicsDevice, Width, Height);
        // Plain radial falloff for point lights; the lamp keeps a full-bright core out to 72% of
        // its radius.
        _lightTex = BakeRadialLight(256, 0.0f);
        _lampTex = BakeRadialLight(256, 0.72f);
        // Flashlight cone: 1200px long, 660px tall, 0.26 radian half-angle.
        _coneTex = BakeCone((int)FlashRange, 660, 0.26f);

        // Ship texture baked once from ShipArt with its four palette entries.
        _shipTex = PixelArt.Bake(GraphicsDevice, ShipArt, new Dictionary<char, Color>
        {
            ['.'] = Color.Transparent,
            ['K'] = new Color(21, 22, 26),
            ['S'] = new Color(59, 66, 80),
            ['R'] = new Color(229, 29, 47),
        });
        ItemIcons.Bake(GraphicsDevice);
    }

    /// <summary>
    /// Save files next to the executable; uploads read them as text.
    /// </summary>
    private static string PlayerSavPath => System.IO.Path.Combine(AppContext.BaseDirectory, "player.sav");
    private static string ShipSavPath => System.IO.Path.Combine(AppContext.BaseDirectory, "ship.sav");

    // Bring the character in line with the now-established session. Online: server is the
    // source of truth (adopt its snapshot if it has one, else push ours up); spendable mercury
    // comes from the server-authoritative wallet; the market opens on the server.
    private void ApplyLoginCharacter()
    {
        // Offline play keeps the local character.
        if (!ServerLink.Online) { return; }
        // The server's character replaces the local one, and the server's ship save replaces
        // ship.sav or deletes it when empty.
        if (_login.HasServerCharacter)
        {
            _pilot.LoadFromText(_login.ServerPlayerSav);
            try
            {
                if (string.IsNullOrEmpty(_login.ServerShipSav))
                {
                    if (System.IO.File.Exists(ShipSavPath)) { System.IO.File.Delete(ShipSavPath); }
                }
                else
                {
                    System.IO.File.WriteAllText(ShipSavPath, _login.ServerShipSav);
                }
            }
            catch { }
            // Rebuilding the cockpit reloads the ship state from the file just written.
            _cockpit = new CockpitScene(GraphicsDevice, _pixel, _pilot);   // the flight resumes from the server's ship.sav
        }
        else
        {
            // The server has no character yet, so the local one is saved and uploaded before
            // continuing.
            _pilot.Save();
            ServerLink.UploadCharacterBlocking(TryReadFile(PlayerSavPath), TryReadFile(ShipSavPath));
        }
        long wallet = ServerLink.FetchWallet();
        // A negative wallet is ignored and the local money stays.
        if (wallet >= 0) { _pilot.Mercury = wallet; ServerLink.SetSyncedWallet(wallet); }
        _merchant.SetAuction(new ServerAuctionService(_pilot, _accountName));
    }

    // Publish the current character to the server (no-op offline).
    private void UploadCharacter()
    {
        // Saves, then sends both save files.
        if (!ServerLink.Online) { return; }
        _pilot.Save();
        ServerLink.UploadCharacter(TryReadFile(PlayerSavPath), TryReadFile(ShipSavPath));
    }

    private static string? TryReadFile(string path)
    {
        // Any read error yields null, so an upload simply sends nothing for that file.
        try { return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : null; }
        catch { return null; }
    }

    /// <summary>
    /// Drives every scene. Overlays and non-planet scenes return early, cinematics and fades take
    /// over next, and otherwise planet play runs in a fixed order. Each early return stores the
    /// keyboard (and usually the mouse) so next frame's edge checks see this frame.
    /// </summary>
    protected override void Update(GameTime gameTime)
    {
        var kb = Keyboard.GetState();
        var mouse = Mouse.GetState();

        // Backpack capacity follows the equipment before anything reads it.
        _pilot.SyncBackpackCapacity();
        // The quit prompt swallows input; only the cockpit keeps coasting behind it.
        if (_quitPrompt)
        {
            UpdateQuitPrompt(kb);
            // Keep the cockpit coasting behind the prompt.
            if (_quitPrompt)
                _cockpit.CoastInBackground((float)gameTime.ElapsedGameTime.TotalSeconds);
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // The pause card swallows all input, so the world stays frozen.
        if (_paused)
        {
            UpdatePauseMenu(kb);
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // Esc backs out of the current top-level screen — except while a
        // panel/menu sits on top, where Esc still backs out in place.
        if (JustPressed(kb, Keys.Escape) && !SceneOverlayOpen())
        {
            // Esc backs out one step, and the frame ends so the same press cannot also act in the
            // scene.
            OpenTopLevelBackout();
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // Game time in seconds; _clock only advances here, past the quit, pause and Esc returns.
        float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
        _clock += dt;
        // Slime debuff and shake count down in every scene past those returns.
        if (_slimeDebuff > 0f) _slimeDebuff = MathF.Max(0f, _slimeDebuff - dt);
        if (_shakeTimer > 0f) _shakeTimer = MathF.Max(0f, _shakeTimer - dt);

        // Login precedes everything.
        if (_scene == Scene.Login)
        {
            // Login returns true once a session is ready; the character is then reconciled and the
            // cockpit opens.
            if (_login.Update(dt, kb, _prevKeyboard, mouse, _prevMouse, WindowScale))
            {
                _accountName = _login.AccountUsername;
                ApplyLoginCharacter();
                _scene = Scene.Cockpit;
            }
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // Sync loop: every 20 seconds with a live connection, reconcile the
        // wallet with the server and upload our own state.
        if (ServerLink.Online)
        {
            // Every 20s online, the server's wallet replaces local money and the character is
            // uploaded.
            _syncTimer += dt;
            if (_syncTimer >= 20f)
            {
                _syncTimer = 0f;
                _pilot.Mercury = ServerLink.ReconcileWallet(_pilot.Mercury);
                UploadCharacter();
            }
        }

        // Construction runs alone; Esc back to the cockpit goes through OpenTopLevelBackout.
        if (_scene == Scene.Construction)
        {
            _construction.Update(dt, kb, _prevKeyboard, mouse, _prevMouse, WindowScale);
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // The merchant returns true when the player leaves.
        if (_scene == Scene.Merchant)
        {
            if (_merchant.Update(dt, kb, _prevKeyboard, mouse, _prevMouse, WindowScale))
                _scene = Scene.Cockpit;
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // The shooter returns true when its run ends.
        if (_scene == Scene.Shmup)
        {
            if (_shmup.Update(dt, kb, _prevKeyboard))
                _scene = Scene.Cockpit;
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // Cockpit scene: play the sim.
        if (_scene == Scene.Cockpit)
        {
            // Food and air drain in the cockpit only; running out resets the pilot home.
            _pilot.TickResources(dt);
            if (_pilot.Resources.Starved)
            {
                StarveDeath();
                _prevKeyboard = kb;
                _prevMouse = mouse;
                base.Update(gameTime);
                return;
            }
            // A true result means a landing was chosen, so cockpit audio is stopped before
            // LandOnPlanet.
            if (_cockpit.Update(dt, kb, _prevKeyboard, mouse, _prevMouse, WindowScale))
            {
                _cockpit.Silence();
                LandOnPlanet();
            }
            else if (_cockpit.ConsumeConstruct())
            {
                // A construction request opens the build screen for the planet the ship is on.
                _construction.SetPlanet(_cockpit.LandedPlanet);
                _scene = Scene.Construction;
            }
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // Landing/boarding cinematics and room fades take over the update.
        if (_planetPhase != PlanetPhase.Active)
        {
            // Cinematic phases ignore play input apart from the death screen's key.
            UpdatePlanetCinematic(dt, kb, _prevKeyboard);
            _prevKeyboard = kb;
            base.Update(gameTime);
            return;
        }
        // A room fade blocks play until it finishes.
        if (_fadeDir != 0)
        {
            UpdateFade(dt);
            _prevKeyboard = kb;
            base.Update(gameTime);
            return;
        }

        // Play mode.

        // During a cutscene the hero ignores input.
        if (_cutsceneLock) kb = default;

        // I toggles the surface inventory; Backspace or Esc closes it.
        if (JustPressed(kb, Keys.I) && !_surfaceInv.Busy) _surfaceInv.Toggle();
        // Esc reaches this line only while an overlay is open, because an Esc with none open
        // already paused the game.
        if (JustPressed(kb, Keys.Back) || JustPressed(kb, Keys.Escape))
        {
            if (!_surfaceInv.Busy) _surfaceInv.Close();
        }
        // The open backpack takes the frame; the world does not move behind it.
        if (_surfaceInv.IsOpen)
        {
            _surfaceInv.Update(mouse, _prevMouse, WindowScale, dt);
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // F1: room boundary highlight. F5 reloads the rooms;
        // PageUp/PageDown warp through rooms.
        if (JustPressed(kb, Keys.F1)) _showRoomHud = !_showRoomHud;
        // Dev keys: reload the map files in place, or step through rooms in id order.
        if (_map != null && JustPressed(kb, Keys.F5)) ReloadRooms();
        if (_map != null && JustPressed(kb, Keys.PageUp)) WarpRoom(1);
        if (_map != null && JustPressed(kb, Keys.PageDown)) WarpRoom(-1);

        // L boards the ship when the hero is near it.
        if (PlayerNearShip() && JustPressed(kb, Keys.L))
        {
            // Boarding freezes play while the hero walks to the ship.
            _planetPhase = PlanetPhase.Boarding;
            _phaseTimer = 0f;
            _prevKeyboard = kb;
            base.Update(gameTime);
            return;
        }

        // Sampled before any movement this frame; aim, coyote time and crouching use it.
        bool onGround = IsOnGround();

        if (_invulnTimer > 0f) _invulnTimer -= dt;

        // Horizontal acceleration & drag.
        bool leftKey = kb.IsKeyDown(Keys.Left);
        // Both arrow keys together cancel out and drag applies.
        bool rightKey = kb.IsKeyDown(Keys.Right);

        if (leftKey && !rightKey)
        {
            _velocity.X -= Acceleration * dt;
            _facing = -1;
        }
        else if (rightKey && !leftKey)
        {
            _velocity.X += Acceleration * dt;
            _facing = 1;
        }
        else
        {
            // With no direction held the speed falls by Drag·dt, reaching zero without overshoot.
            _velocity.X = ApplyDrag(_velocity.X, Drag * dt);
        }

        // Cling-slimes: 1/10th slower per slime, counting up to seven.
        // Beacon Armor ignores both the cling slowdown and the slime-pit debuff.
        float speed = _pilot.HasBoots ? MoveSpeed * BootsSpeedMul : MoveSpeed;
        // Boots raise the cap to 286. Each cling slime cuts it further, and the goo debuff halves
        // what is left, to 143 with boots. Beacon armor skips both cuts.
        bool ignoresSoak = _pilot.HasBeaconArmor;
        if (!ignoresSoak) speed *= EnemyAi.ClingSpeedFactor(_clingSlimes, ClingCap, ClingMaxSlow);
        float cap = _slimeDebuff > 0f && !ignoresSoak ? speed * SlimeSlowFactor : speed;
        // Acceleration builds speed; the clamp holds it to the cap.
        _velocity.X = MathHelper.Clamp(_velocity.X, -cap, cap);

        // ---- Aim: the held move keys, snapped to 8 directions. Down only
        // aims while airborne; with no vertical key the aim follows the facing.
        bool upKey = kb.IsKeyDown(Keys.Up);
        // Down only aims while airborne, so pressing it on the ground crouches instead.
        bool downKey = kb.IsKeyDown(Keys.Down) && !onGround;
        // Up wins over down when both are held.
        int vertAim = upKey ? -1 : downKey ? 1 : 0;
        // A vertical key with exactly one side key gives a diagonal; 0.70710677 keeps it a unit
        // vector.
        if (vertAim != 0 && leftKey ^ rightKey)
            _aim = new Vector2(_facing * 0.70710677f, vertAim * 0.70710677f);
        else if (vertAim != 0)
            _aim = new Vector2(0f, vertAim);
        else
            _aim = new Vector2(_facing, 0f);

        // Gravity.
        _velocity.Y += Gravity * dt;

        // Jump buffering & coyote time.
        _coyoteTimer = onGround ? CoyoteTime : MathF.Max(0f, _coyoteTimer - dt);
        // Any Space press refreshes the buffer; otherwise it counts down.
        _jumpBufferTimer = JustPressed(kb, Keys.Space) ? JumpBuffer : MathF.Max(0f, _jumpBufferTimer - dt);

        // A jump needs a buffered press and coyote time. The speed is 700, times 0.707 when
        // crouched (half the apex), times √1.4 with the high-jump relic (1.4× the apex, about
        // 229px).
        if (_jumpBufferTimer > 0f && _coyoteTimer > 0f)
        {
            // High-jump relic: apex height scales by HighJumpMul.
            _velocity.Y = -JumpVelocity * (_crouching ? CrouchJumpScale : 1f)
                * (_pilot.HasHighJump ? MathF.Sqrt(HighJumpMul) : 1f);
            // Clearing both timers stops one press from firing a second jump.
            _isJumping = true;
            _jumpBufferTimer = 0f;
            _coyoteTimer = 0f;
        }

        // Variable jump height cut on early release.
        if (JustReleased(kb, Keys.Space) && _isJumping && _velocity.Y < 0f)
        {
            // Releasing early keeps 20% of the climb speed; _isJumping stops a second cut.
            _velocity.Y *= JumpCut;
            _isJumping = false;
        }
        // Once falling, a late release no longer cuts anything.
        if (_velocity.Y >= 0f) _isJumping = false;

        // Crouch & forced-squat state (hero is 96 px tall).
        if (JustPressed(kb, Keys.Down) && onGround) _crouching = true;
        // Up stands the hero, unless the overhead check below keeps him down.
        if (JustPressed(kb, Keys.Up)) _crouching = false;

        // Boxes from the current feet up to standing and to crouched height.
        var standCheck = new RectF(_player.X, _player.Bottom - PlayerHeight, _player.W, PlayerHeight);
        var crouchCheck = new RectF(_player.X, _player.Bottom - CrouchHeight, _player.W, CrouchHeight);
        bool standBlocked = OverheadBlocked(standCheck);
        // A forced squat happens on the ground when only the crouched box fits.
        _forcedSquat = onGround && standBlocked && !OverheadBlocked(crouchCheck);

        // Resizing keeps the feet where they are.
        float targetH = _crouching || _forcedSquat ? CrouchHeight : PlayerHeight;
        // The hero can't stand up into a ceiling; he stays crouched at his current height until
        // there is room.
        if (targetH > _player.H && standBlocked)
        {
            _crouching = true;
            targetH = _player.H; // hold the current height until there's room
        }
        // Height changes keep the feet fixed by moving the top.
        if (targetH != _player.H)
        {
            float foot = _player.Bottom;
            _player.H = targetH;
            _player.Y = foot - targetH;
        }

        // Doors and movers advance before the hero moves.
        UpdateDoors(dt);
        // Doors and movers go first, so the hero collides with where they are this frame.
        UpdateMovers(dt);

        // X first, then Y; the hero moves by velocity times dt.
        MoveAndCollideX(_velocity.X * dt);
        MoveAndCollideY(_velocity.Y * dt);

        // Crushed by moving solids, or pinned under a low ceiling while on the
        // ground: one hit per crush, respecting invulnerability.
        var crushCheck = new RectF(_player.X, _player.Bottom - CrouchHeight, _player.W, CrouchHeight);
        // Crushed means squeezed between moving solids, or pinned by something in the crouched box
        // while grounded.
        bool crushing = Collision.IsCrushed(_player, BuildSurfaces(Solid.MoveY), RoomH, CrushEpsilon)
            || (IsOnGround() && OverheadBlocked(crushCheck));
        // Damage only on the first crushed frame, and only when not invulnerable.
        if (crushing && !_beingCrushed && _invulnTimer <= 0f)
        {
            _health -= CrushDamage;
            _invulnTimer = InvulnTime;
            if (_health <= 0) BeginDeath();
        }
        _beingCrushed = crushing;

        // Slime pits: full soak — cling slimes peel off one every 0.2s.
        bool soaking = false;
        // Any overlap with a goo pit counts as soaking.
        foreach (var p in _pits)
            if (_player.Intersects(p)) { soaking = true; break; }
        // Soaking holds the debuff at a full 30s and peels one cling slime every 0.2s.
        if (soaking)
        {
            _slimeDebuff = SlimeDebuffDuration;
            if (_clingSlimes > 0)
            {
                _clingPeelTimer -= dt;
                if (_clingPeelTimer <= 0f)
                {
                    _clingSlimes--;
                    _clingPeelTimer = ClingPeelInterval;
                }
            }
        }
        else
        {
            // Leaving the goo resets the peel timer, so the next soak peels on its first frame.
            _clingPeelTimer = 0f;
        }

        // Black floor: in a dark arena, reaching it is death.
        if (_darkArena && !_cutsceneLock && _planetPhase == PlanetPhase.Active
            && HeroOnBlackFloor())
            BeginDeath();

        // Lava pits: standing in one burns (fire armor immune).
        bool burning = false;
        // Fire armor skips the lava test entirely.
        if (!_pilot.HasFireArmor)
            foreach (var l in _lavaPits)
                if (_player.Intersects(l)) { burning = true; break; }
        // The first burning frame hurts at once (the tick starts at 0), then every 0.6s, always
        // subject to invulnerability.
        if (burning)
        {
            _burnTick -= dt;
            if (_burnTick <= 0f)
            {
                _burnTick = BurnTickInterval;
                if (_invulnTimer <= 0f)
                {
                    _health -= 1;
                    _invulnTimer = InvulnTime;
                    if (_health <= 0) BeginDeath();
                }
            }
        }
        else
        {
            // Leaving lava resets the tick, so stepping back in hurts at once.
            _burnTick = 0f;
        }

        // Boss arenas: once the hero's center is past the trigger, a column
        // seals the arena. It drops in over BossColumnDropTime and, once set
        // raising, retracts and clears.
        float hc = _player.X + _player.W / 2f;
        // Whether the hero's centre is past the trigger, in the direction the arena faces.
        bool pastTrigger = _bossTriggerEast ? hc > _bossTriggerX : hc < _bossTriggerX;
        // A boss arena or a pending fire gate locks once, when the hero first passes the trigger.
        if ((_bossBody != null || _fireGatePending) && !_bossLocked && pastTrigger)
        {
            _bossLocked = true;
            // The column spans the room's full height; it only becomes solid at full drop.
            _bossColumn = new RectF(_bossColumnX, 0f, BossColumnW, RoomH);
        }
        // When raising, progress falls at the same rate and the column is removed at 0; otherwise
        // it rises to 1 over 0.4s.
        if (_bossColumn.HasValue)
        {
            if (_bossColumnRaising)
            {
                _bossColumnDrop -= dt / BossColumnDropTime;
                if (_bossColumnDrop <= 0f)
                {
                    _bossColumn = null; // cleared
                    _bossColumnRaising = false;
                    _bossColumnDrop = 0f;
                }
            }
            else if (_bossColumnDrop < 1f)
                _bossColumnDrop = MathF.Min(1f, _bossColumnDrop + dt / BossColumnDropTime);
        }

        // Fire gate: the fire snake appears once the column is fully down.
        if (_fireGatePending && _bossColumnDrop >= 1f)
        {
            // The snake appears only once the column is fully down, so the hero is sealed in
            // first.
            AddFireSnake(_fireSnakeX, _fireSnakeY);
            _fireGatePending = false;
        }

        // Doors and portals.
        CheckPortals(kb);

        // Rapid-fire cooldown.
        if (_fireTimer > 0f) _fireTimer -= dt;

        // Shooting: X press; the rapid-fire gun fires while X is held.
        var gun = _pilot.EquippedGun;
        // The ember cannon allows one coal on the field, fired on a press.
        bool emberGun = gun == Good.GunEmberCannon;   // one shot on field
        // The rapid gun fires while X is held, once per 0.12s; any other gun fires once per press.
        bool rapidGun = gun == Good.GunRapidFire;     // held, on a cooldown
        bool fire;
        if (emberGun) fire = JustPressed(kb, Keys.X) && !_bullets.Exists(b => b.Ember);
        else if (rapidGun) fire = kb.IsKeyDown(Keys.X) && _fireTimer <= 0f;
        else fire = JustPressed(kb, Keys.X);
        // The three-bullet cap applies to every gun.
        if (fire && _bullets.Count < MaxBullets)
        {
            // Shots start at the barrel tip, which depends on the aim.
            var tip = BarrelTip();
            // The ember coal flies at fireball speed to 820px, deals 2 and is marked Ember.
            if (emberGun)
            {
                // Ember Cannon: a 12px coal at fireball speed, exactly one on field.
                _bullets.Add(new Bullet
                {
                    Rect = RectF.FromCenter(tip.X, tip.Y, EmberBulletSize, EmberBulletSize),
                    Velocity = _aim * FireballSpeed,
                    MaxRange = EmberBulletRange,
                    Damage = EmberBulletDamage,
                    Ember = true,
                });
            }
            else
            {
                // Range 200, or 110 when aimed down; the Reacher makes that 300 or 165. Damage is
                // 1, or 2 with the Oucher.
                _bullets.Add(new Bullet
                {
                    Rect = RectF.FromCenter(tip.X, tip.Y, BulletSize, BulletSize),
                    Velocity = _aim * BulletSpeed,
                    MaxRange = (_aim.Y > 0.2f ? DownBulletRange : BulletRange) * RangeMul(),
                    Damage = ShotDamage(),
                });
                // Only the rapid gun uses the cooldown.
                if (rapidGun) _fireTimer = RapidFireInterval;
            }
        }

        // Spawns run before the enemy loop, so a new enemy acts the same frame.
        UpdateSpawns();

        // ---- Hazards. ----
        UpdateWallPipes(dt);
        // Hazards may add enemies (scorchers, vent flickers) before the loop runs.
        UpdateFireDroppers(dt);
        UpdateFireBoulders(dt);
        UpdateFireVents(dt);

        // ---- Enemy update (runs only in the active phase). ----
        foreach (var e in _enemies)
        {
            // Flash time counts down for every enemy here.
            if (e.HitFlash > 0f) e.HitFlash -= dt;
            // Tube riders only follow their route; nothing else applies to them.
            if (e.Route != null) { UpdateInTube(e, dt); continue; } // tube transit

            // Only lurkers and skitters past their re-entry grace can enter a tube.
            if (e.TubeCooldown > 0f) e.TubeCooldown -= dt;
            else if ((e.Kind == EnemyKind.Lurker || e.Kind == EnemyKind.Skitter) && TryEnterTube(e))
                continue;

            // Each kind with its own brain is handled by it; the switch below runs lurkers and any
            // other kind.
            if (e.Kind == EnemyKind.Boss) { UpdateBoss(e, dt); continue; }
            if (e.Kind == EnemyKind.Skitter) { UpdateSkitter(e, dt); continue; }
            if (e.Kind == EnemyKind.Emberfang) { UpdateEmberfang(e, dt); continue; }
            if (e.Kind == EnemyKind.Popper) { UpdatePopper(e, dt); continue; }
            if (e.Kind == EnemyKind.Creeper) { UpdateCreeper(e, dt); continue; }
            if (e.Kind == EnemyKind.Blob) { UpdateBlob(e, dt); continue; }
            if (e.Kind == EnemyKind.Flicker) { UpdateFlicker(e, dt); continue; }
            if (e.Kind == EnemyKind.Scorcher) { UpdateScorcher(e, dt); continue; }
            if (e.Kind == EnemyKind.FireSnake) { UpdateFireSnake(e, dt); continue; }
            if (e.Kind == EnemyKind.FireSpider) { UpdateFireSpider(e, dt); continue; }
            // Lurker walk cycle: paused, walking, falling.
            switch (e.State)
            {
                // After a landing pause the lurker walks off in a random direction.
                case EnemyState.Paused:
                    e.PauseTimer -= dt;
                    if (e.PauseTimer <= 0f)
                    {
                        e.VelocityX = (_rng.NextDouble() < 0.5 ? -1f : 1f) * EnemySpeed;
                        e.State = EnemyState.Walking;
                    }
                    break;

                // Gravity and Y first, so the ledge check below sees the lurker on its floor.
                case EnemyState.Walking:
                    e.VelocityY = MathF.Min(e.VelocityY + EnemyGravity * dt, EnemyMaxFall);
                    MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);

                    // Direction before the X move, because a collision may zero VelocityX.
                    float ewx = e.VelocityX >= 0f ? 1f : -1f;
                    // Hitting a wall clears a leftover tube hop.
                    if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt))
                    {
                        e.TubeJump = false;
                        e.VelocityX = -ewx * EnemySpeed;
                    }
                    else if (!GroundAhead(e))
                    {
                        // Adds always turn back at a ledge.
                        if (e.BossAdd)
                        {
                            // Boss adds never step off a ledge.
                            e.VelocityX = -ewx * EnemySpeed;
                        }
                        else if (e.TubeJump || EnemyAi.FallAtLedge(_rng.NextDouble()))
                        {
                            e.TubeJump = false;
                            e.State = EnemyState.Falling;
                            // The fall start height, used to tell a real landing from a bump.
                            e.FallFromY = e.Rect.Y;
                        }
                        else
                            e.VelocityX = -ewx * EnemySpeed;
                    }
                    break;

                // Falling lurkers bounce off walls while they drop.
                case EnemyState.Falling:
                    float fwx = e.VelocityX >= 0f ? 1f : -1f;
                    if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt))
                        e.VelocityX = -fwx * EnemySpeed;

                    e.VelocityY = MathF.Min(e.VelocityY + EnemyGravity * dt, EnemyMaxFall);
                    // A landing counts only when the lurker ends more than 1px below where it
                    // started falling.
                    if (MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt) && e.Rect.Y > e.FallFromY + 1f)
                    {
                        // Tube hoppers land and keep walking.
                        if (e.TubeJump)
                        {
                            // A tube hop lands and keeps walking; any other fall pauses first.
                            e.VelocityX = (e.VelocityX >= 0f ? 1f : -1f) * EnemySpeed;
                            e.State = EnemyState.Walking;
                        }
                        else
                        {
                            e.State = EnemyState.Paused;
                            e.PauseTimer = EnemyLandPause;
                        }
                    }
                    break;
            }
        }

        // Escaped birds leave play for good.
        if (_escapedBirds.Count > 0)
        {
            // Scorchers that left the room are removed here, after the loop that marked them.
            foreach (var e in _escapedBirds) _enemies.Remove(e);
            _escapedBirds.Clear();
        }

        // Slime rain: eight blobs across the boss's rain span, plus skitter
        // and lurker adds while under their caps.
        if (_slimeSpawnPending && _bossBody != null)
        {
            // The slam's spawns: up to 8 blobs spread evenly, then two pairs of adds while fewer
            // than eight adds live.
            _slimeSpawnPending = false;
            if (_bigSlimes.Count < SlimeRainCap)
            {
                // Blobs fall at the centres of eight equal slices of the span.
                var (topX, botX) = BossRainSpan();
                for (int i = 0; i < SlimeRainCount; i++)
                    SpawnRainBlob(topX + (botX - topX) * (i + 0.5f) / SlimeRainCount);
            }
            if (LiveBossAdds() < SlimeAddCap)
            {
                for (int i = 0; i < SlimeAddsPerSlam; i++)
                    SpawnBossAdd(_bossBody, EnemyKind.Skitter, PurpleAdd);
                for (int i = 0; i < SlimeAddsPerSlam; i++)
                    SpawnBossAdd(_bossBody, EnemyKind.Lurker, YellowAdd);
            }
        }

        // Landed blobs leave play.
        foreach (var w in _landedBlobs)
        {
            // A landed add still counts as killed for the boss.
            if (w.BossAdd) _boss?.OnAddKilled();
            _enemies.Remove(w);
            _blobDrippers.Remove(w);
        }
        _landedBlobs.Clear();

        // Drippers: one blob on a 5s timer.
        foreach (var dr in _drippers)
        {
            // Drippers tick every frame; EnemyAi.DripperReady decides from the timer and the brood
            // count.
            dr.Timer -= dt;
            if (EnemyAi.DripperReady(dr.Timer, dr.ChildrenAlive))
            {
                // The blob starts falling at the mouth, with its fall start at the mouth.
                var e = new Enemy
                {
                    Kind = EnemyKind.Blob,
                    State = EnemyState.Falling,
                    Rect = new RectF(dr.X - BlobWidth / 2f, dr.MouthY, BlobWidth, BlobHeight),
                    Health = 1,
                    FallFromY = dr.MouthY,
                };
                _blobDrippers[e] = dr;
                // The brood now counts just this blob.
                dr.ChildrenAlive = 1;
                dr.Timer = DripInterval;
                _enemies.Add(e);
            }
        }

        // Little slimes: contact makes them cling (cap 7); the rest wander until they expire.
        for (int li = _littleSlimes.Count - 1; li >= 0; li--)
        {
            // Walked backward so RemoveAt leaves earlier indices valid.
            var ls = _littleSlimes[li];
            // At ClingCap further slimes no longer stick and keep wandering.
            if (_clingSlimes < ClingCap && _player.Intersects(ls.Rect))
            {
                // Sticky on contact: one more cling slime (the clinging debuff
                // is the slowdown itself — see the speed cap above).
                ls.Owner.ChildrenAlive--;
                _littleSlimes.RemoveAt(li);
                _clingSlimes++;
                continue;
            }
            ls.Life -= dt;
            // Expiry credits the brood as well.
            if (ls.Life <= 0f) { ls.Owner.ChildrenAlive--; _littleSlimes.RemoveAt(li); continue; }
            ls.VY = MathF.Min(ls.VY + EnemyGravity * dt, EnemyMaxFall);
            MoveCollideY(ref ls.Rect, ref ls.VY, ls.VY * dt);
            ls.DirTimer -= dt;
            if (ls.DirTimer <= 0f)
            {
                // EnemyAi.WanderStep picks the new direction; a wall bounce flips it.
                ls.VX = EnemyAi.WanderStep(_rng.NextDouble()) * LittleSlimeSpeed;
                ls.DirTimer = LittleSlimeWanderInterval;
            }
            float lsWx = ls.VX >= 0f ? 1f : -1f;
            if (MoveCollideX(ref ls.Rect, ref ls.VX, ls.VX * dt))
                ls.VX = -lsWx * LittleSlimeSpeed;
        }

        // Big slimes: fall, wander, burst into little slimes on contact.
        for (int i = _bigSlimes.Count - 1; i >= 0; i--)
        {
            // Backward walk, since a burst removes the slime.
            var big = _bigSlimes[i];
            big.VY = MathF.Min(big.VY + EnemyGravity * dt, EnemyMaxFall);
            MoveCollideY(ref big.Rect, ref big.VY, big.VY * dt);
            big.DirTimer -= dt;
            if (big.DirTimer <= 0f)
            {
                big.VX = EnemyAi.WanderStep(_rng.NextDouble()) * BigSlimeSpeed;
                big.DirTimer = BigSlimeWanderInterval;
            }
            float bigWx = big.VX >= 0f ? 1f : -1f;
            if (MoveCollideX(ref big.Rect, ref big.VX, big.VX * dt))
                big.VX = -bigWx * BigSlimeSpeed;
            // Contact always bursts it; damage and knockback only when the hero is not
            // invulnerable.
            if (_player.Intersects(big.Rect))
            {
                if (_invulnTimer <= 0f)
                {
                    _health--;
                    _invulnTimer = InvulnTime;
                    int dir = _player.X + _player.W / 2f < big.Rect.X + big.Rect.W / 2f ? -1 : 1;
                    _velocity.X = dir * KnockbackX;
                    _velocity.Y = -KnockbackY;
                    _isJumping = false;
                    if (_health <= 0) BeginDeath();
                }
                SpawnLittleSlimesAt(big.Rect.X + big.Rect.W / 2f, big.Rect.Y + big.Rect.H / 2f, big.Owner, LittleSprayCount);
                // One slime becomes five, so the brood grows by four.
                big.Owner.ChildrenAlive += 4;
                _bigSlimes.RemoveAt(i);
            }
        }

        // A pending wave throws a ring of poppers for the popper boss, or blobs otherwise; a dead
        // boss loses its body here.
        if (_boss != null && _boss.ConsumePendingWave())
        {
            ThrowWave(_bossBody, _bossKind == BossKind.Popper ? EnemyKind.Popper : EnemyKind.Blob);
            if (_boss.IsDead) RemoveBossBody();
        }

        // ---- Contact damage. ----
        if (_invulnTimer <= 0f)
        {
            // At most one contact hit per frame, because of the break.
            foreach (var e in _enemies)
            {
                // Blobs and enemies in tubes don't hurt on contact.
                if (e.Kind == EnemyKind.Blob || e.Route != null) continue;
                // The spider only hurts in the dark fight, and not while tossing the hero or
                // moving to its corner.
                if (e.Kind == EnemyKind.FireSpider && (_spiderStage != SpiderStage.DarkFight || _spiderThrow || _spiderMoving)) continue;
                // An immune boss and the slime boss never hurt on contact.
                if (e == _bossBody && (_boss?.IsImmune == true || _bossKind == BossKind.Slime)) continue;

                // The spider also hurts through its leg segments.
                if (_player.Intersects(e.Rect)
                    || (e.Kind == EnemyKind.FireSpider && HeroTouchingSpiderLegs(e)))
                {
                    _health -= ContactDamage;
                    _invulnTimer = InvulnTime;
                    // Knock the hero away from the enemy.
                    int dir = _player.X + _player.W / 2f < e.Rect.X + e.Rect.W / 2f ? -1 : 1;
                    _velocity.X = dir * KnockbackX;
                    _velocity.Y = -KnockbackY;
                    _isJumping = false;
                    if (_health <= 0) BeginDeath();
                    break;
                }
            }
        }

        // ---- Bullets: travel, range cap, walls, enemy hit. ----
        for (int i = _bullets.Count - 1; i >= 0; i--)
        {
            // Bullets move, then die by range, then by walls, then on the first enemy or slime
            // they touch.
            var bullet = _bullets[i];
            var step = bullet.Velocity * dt;
            bullet.Rect.X += step.X;
            bullet.Rect.Y += step.Y;
            bullet.Traveled += step.Length();

            // Traveled sums step lengths, so range is path length.
            if (bullet.Traveled >= bullet.MaxRange) { _bullets.RemoveAt(i); continue; }
            if (BulletBlocked(bullet.Rect)) { _bullets.RemoveAt(i); continue; }

            // Walked backward so KillEnemy's RemoveAt does not skip enemies.
            for (int j = _enemies.Count - 1; j >= 0; j--)
            {
                // Enemies in tubes and staring enemies let shots pass.
                if (_enemies[j].Route == null && !_enemies[j].Stare && bullet.Rect.Intersects(_enemies[j].Rect))
                {
                    if (_enemies[j].Kind == EnemyKind.Boss)
                    {
                        // Every slime boss hit costs one hit point, whatever the gun.
                        if (_bossKind == BossKind.Slime)
                        {
                            _bullets.RemoveAt(i);
                            _enemies[j].HitFlash = HitFlashTime;
                            if (--_slimeBossHp <= 0) RemoveBossBody();
                            break;
                        }
                        if (_boss?.IsImmune == true)
                            continue; // immune: the shot passes through
                        _bullets.RemoveAt(i);
                        _boss?.Hit();
                        _enemies[j].HitFlash = HitFlashTime;
                        break;
                    }
                    if (_enemies[j].Kind == EnemyKind.FireSnake)
                    {
                        // The snake takes one per hit, and only once at least half risen.
                        if (_enemies[j].SnakeRise < FireSnakeExposedRise) continue; // only once at least half risen
                        _bullets.RemoveAt(i);
                        _enemies[j].Health--;
                        _enemies[j].HitFlash = HitFlashTime;
                        if (_enemies[j].Health <= 0) KillFireSnake(_enemies[j]);
                        break;
                    }
                    if (_enemies[j].Kind == EnemyKind.FireSpider)
                    {
                        // The spider is only hittable in the dark fight and takes one per hit.
                        if (_spiderStage != SpiderStage.DarkFight) continue;
                        _bullets.RemoveAt(i);
                        _enemies[j].Health--;
                        _enemies[j].HitFlash = HitFlashTime;
                        if (_enemies[j].Health <= 0) KillSpider();
                        break;
                    }
                    // Damage is read before the bullet is removed.
                    _enemies[j].Health -= _bullets[i].Damage;
                    _bullets.RemoveAt(i);
                    _enemies[j].HitFlash = HitFlashTime;
                    if (_enemies[j].Health <= 0) KillEnemy(j);
                    break;
                }
            }
            // Stops when the bullet was used up, whether the list shrank or the index now holds
            // another bullet.
            if (i >= _bullets.Count || _bullets[i] != bullet) continue;

            // Little slimes die to a hit.
            for (int j = _littleSlimes.Count - 1; j >= 0; j--)
            {
                // A little slime dies to any bullet and credits its brood.
                if (bullet.Rect.Intersects(_littleSlimes[j].Rect))
                {
                    _littleSlimes[j].Owner.ChildrenAlive--;
                    _littleSlimes.RemoveAt(j);
                    _bullets.RemoveAt(i);
                    break;
                }
            }
            if (i >= _bullets.Count || _bullets[i] != bullet) continue;
            for (int j = _bigSlimes.Count - 1; j >= 0; j--)
            {
                if (bullet.Rect.Intersects(_bigSlimes[j].Rect))
                {
                    // A big slime dies to one bullet and may leave a drop rolled by
                    // DropTable.RollSlime.
                    var big = _bigSlimes[j];
                    big.Owner.ChildrenAlive--;
                    // Big slimes may leave a drop on the ground.
                    var dropGood = DropTable.RollSlime(_rng.NextDouble());
                    if (dropGood is { } drop)
                        _groundItems.Add(new GroundItem
                        {
                            Good = drop,
                            X = big.Rect.X + big.Rect.W / 2f,
                            Y = big.Rect.Y + big.Rect.H / 2f,
                            Life = GroundItemLife,
                        });
                    _bigSlimes.RemoveAt(j);
                    _bullets.RemoveAt(i);
                    break;
                }
            }
        }

        // ---- Fireballs: travel, range cap, walls, hero hit. Fire armor
        // absorbs them; otherwise a hit hurts and knocks the hero back.
        for (int i = _fireballs.Count - 1; i >= 0; i--)
        {
            // Fireballs move the same way as bullets.
            var fb = _fireballs[i];
            var step = fb.Velocity * dt;
            fb.Rect.X += step.X;
            fb.Rect.Y += step.Y;
            fb.Traveled += step.Length();
            if (fb.Traveled >= fb.MaxRange) { _fireballs.RemoveAt(i); continue; }
            if (BulletBlocked(fb.Rect)) { _fireballs.RemoveAt(i); continue; }
            if (_player.Intersects(fb.Rect))
            {
                // Fire armor removes a fireball on touch without damage. Without armor, an
                // invulnerable hero lets it pass through.
                if (_pilot.HasFireArmor)
                    _fireballs.RemoveAt(i); // the armor eats them
                else if (_invulnTimer <= 0f)
                {
                    _health -= FireballDamage;
                    _invulnTimer = InvulnTime;
                    int dir = _player.X + _player.W / 2f < fb.Rect.X + fb.Rect.W / 2f ? -1 : 1;
                    _velocity.X = dir * KnockbackX;
                    _velocity.Y = -KnockbackY;
                    _isJumping = false;
                    _fireballs.RemoveAt(i);
                    if (_health <= 0) BeginDeath();
                }
            }
        }

        // ---- Pickups. ----
        for (int i = _groundItems.Count - 1; i >= 0; i--)
        {
            // Drops bob; non-prize drops also expire.
            var dropped = _groundItems[i];
            dropped.Bob += dt * GroundItemBobRate;
            if (!dropped.Prize)
            {
                dropped.Life -= dt;
                if (dropped.Life <= 0f) { _groundItems.RemoveAt(i); continue; }
            }
            // Touching a drop collects it only when TryCollect accepts it; a full backpack leaves
            // it lying there.
            if (_player.Intersects(GroundItemRect(dropped)) && TryCollect(dropped))
            {
                _groundItems.RemoveAt(i);
                // Collecting the prize starts the spider's emergence.
                if (dropped.Prize && _spiderRoom && _spiderStage == SpiderStage.AwaitPickup)
                    BeginSpiderEmerge();
            }
        }
        // The toast fades out in DrawScene over its last half second.
        if (_receivedTimer > 0f) _receivedTimer -= dt;

        // ---- Hero animation. ----
        HeroSprite.State st;
        // Pose: crouch first, then jump or fall in the air, run above 10px/s, otherwise idle.
        if (_crouching || _forcedSquat) st = HeroSprite.State.Crouch;
        else if (!IsOnGround()) st = _velocity.Y < 0f ? HeroSprite.State.Jump : HeroSprite.State.Fall;
        else if (MathF.Abs(_velocity.X) > 10f) st = HeroSprite.State.Run;
        else st = HeroSprite.State.Idle;
        _hero.Set(st);
        _hero.SetAim(AimPoseFor(_aim));
        _hero.Update(dt);

        _prevKeyboard = kb;
        base.Update(gameTime);
    }

    // ---------- Esc backout: each top-level screen backs out one step. ----------
    // Whatever sits on top — a panel, a menu overlay — still gets Esc first,
    // inside the screen's own Update. Otherwise construction and the shmup
    // return to the cockpit, the merchant asks to leave, the planet pauses,
    // and any other screen raises the quit prompt.
    private bool SceneOverlayOpen() => _scene switch
    {
        Scene.Cockpit => _cockpit.AnyPanelOpen,
        Scene.Merchant => _merchant.AnyPanelOpen,
        Scene.Construction => _construction.BuildMenuOpen,
        Scene.Planet => _surfaceInv.IsOpen || _planetPhase != PlanetPhase.Active || _fadeDir != 0,
        _ => false,
    };

    /// <summary>
    /// Closes construction and the shooter, asks the merchant to leave, pauses planet play, and
    /// raises the quit prompt anywhere else.
    /// </summary>
    private void OpenTopLevelBackout()
    {
        switch (_scene)
        {
            case Scene.Construction: _scene = Scene.Cockpit; break;
            case Scene.Merchant: _merchant.RequestLeave(); break;
            case Scene.Planet: _paused = true; break;
            case Scene.Shmup: _scene = Scene.Cockpit; break;
            default: _quitPrompt = true; break;
        }
    }

    // ------------------------------------------------------------------
    // Quit / pause overlays.
    // ------------------------------------------------------------------

    private void UpdateQuitPrompt(KeyboardState kb)
    {
        // With a flight under way the prompt offers keep going, stop or cancel, and saves before
        // exiting.
        if (_cockpit.LogoutHasTrajectory)
        {
            if (JustPressed(kb, Keys.C)) { _cockpit.LogoutKeepGoing(); _pilot.Save(); Exit(); }
            else if (JustPressed(kb, Keys.S)) { _cockpit.LogoutStopHere(); _pilot.Save(); Exit(); }
            else if (JustPressed(kb, Keys.N) || JustPressed(kb, Keys.Back) || JustPressed(kb, Keys.Escape))
                _quitPrompt = false;
            // In that mode Esc cancels.
            return;
        }
        // Esc, Y and Enter all save the world where it stands and quit.
        if (JustPressed(kb, Keys.Escape) || JustPressed(kb, Keys.Y) || JustPressed(kb, Keys.Enter))
        {
            // Checkpoint the world before exiting.
            _cockpit.LogoutSaveInPlace();
            _pilot.Save();
            Exit();
        }
        else if (JustPressed(kb, Keys.N) || JustPressed(kb, Keys.Back)) _quitPrompt = false;
    }

    /// <summary>
    /// Q saves and quits; Esc or Enter resumes.
    /// </summary>
    private void UpdatePauseMenu(KeyboardState kb)
    {
        if (JustPressed(kb, Keys.Q)) { _pilot.Save(); Exit(); return; }
        if (JustPressed(kb, Keys.Escape) || JustPressed(kb, Keys.Enter)) _paused = false;
    }

    /// <summary>
    /// Darkens the screen to 72% and draws a framed 460x150 card with a title and hint centred.
    /// </summary>
    private void DrawModalCard(string title, string hint)
    {
        // Own batch, so it draws on top of whatever the scene left in the target.
        _spriteBatch.Begin(samplerState: SamplerState.PointClamp);
        new RectF(0, 0, Width, Height).Draw(_spriteBatch, _pixel, Color.Black * 0.72f);
        int cardW = 460, cardH = 150, cdx = (Width - cardW) / 2, cy = (Height - cardH) / 2;
        new RectF(cdx, cy, cardW, cardH).Draw(_spriteBatch, _pixel, new Color(16, 20, 28));
        Color frame = new(96, 116, 148);
        new RectF(cdx, cy, cardW, 2).Draw(_spriteBatch, _pixel, frame);
        new RectF(cdx, cy + cardH - 2, cardW, 2).Draw(_spriteBatch, _pixel, frame);
        new RectF(cdx, cy, 2, cardH).Draw(_spriteBatch, _pixel, frame);
        new RectF(cdx + cardW - 2, cy, 2, cardH).Draw(_spriteBatch, _pixel, frame);
        int titleW = Fonts.Width(title, 4);
        Fonts.Draw(_spriteBatch, title, (Width - titleW) / 2, cy + 38, 4, new Color(232, 238, 246));
        int hintW = Fonts.Width(hint, 2);
        Fonts.Draw(_spriteBatch, hint, (Width - hintW) / 2, cy + 98, 2, new Color(150, 166, 188));
        _spriteBatch.End();
    }

    /// <summary>
    /// Lists two options that depend on a voyage being under way, plus cancel. The card widens to
    /// fit the longest line, with at least 520px.
    /// </summary>
    private void DrawLogoutCard()
    {
        string question = "LOG OUT?";
        string optionA = _cockpit.VoyageInProgress ? "C   KEEP FLYING  (ARRIVE WHILE AWAY)" : "C   KEEP DRIFTING  (COAST WHILE AWAY)";
        string optionB = _cockpit.VoyageInProgress ? "S   STOP HERE  (HOLD COURSE)" : "S   STOP HERE  (HOLD POSITION)";
        string[] all = { optionA, optionB, "N   CANCEL" };
        _spriteBatch.Begin(samplerState: SamplerState.PointClamp);
        new RectF(0, 0, Width, Height).Draw(_spriteBatch, _pixel, Color.Black * 0.72f);
        int maxW = 0;
        foreach (string o in all) maxW = Math.Max(maxW, Fonts.Width(o, 2));
        // 48px of padding around the longest option.
        int cardW = Math.Max(520, maxW + 48), cardH = 190;
        int cdx = (Width - cardW) / 2, cy = (Height - cardH) / 2;
        new RectF(cdx, cy, cardW, cardH).Draw(_spriteBatch, _pixel, new Color(16, 20, 28));
        Color frame = new(96, 116, 148);
        new RectF(cdx, cy, cardW, 2).Draw(_spriteBatch, _pixel, frame);
        new RectF(cdx, cy + cardH - 2, cardW, 2).Draw(_spriteBatch, _pixel, frame);
        new RectF(cdx, cy, 2, cardH).Draw(_spriteBatch, _pixel, frame);
        new RectF(cdx + cardW - 2, cy, 2, cardH).Draw(_spriteBatch, _pixel, frame);
        int titleW = Fonts.Width(question, 4);
        Fonts.Draw(_spriteBatch, question, (Width - titleW) / 2, cy + 30, 4, new Color(232, 238, 246));
        int optStartY = cy + 84;
        foreach (string o in all)
        {
            Fonts.Draw(_spriteBatch, o, (Width - Fonts.Width(o, 2)) / 2, optStartY, 2, new Color(180, 196, 218));
            optStartY += 30;
        }
        _spriteBatch.End();
    }

    /// <summary>
    /// Scene to the 800x480 target, modal cards over it, then the target blown up with point
    /// sampling onto a black back buffer.
    /// </summary>
    protected override void Draw(GameTime gameTime)
    {
        GraphicsDevice.SetRenderTarget(_screen);
        DrawScene();
        // The logout card replaces the quit card when the flight has a trajectory.
        if (_quitPrompt && _cockpit.LogoutHasTrajectory) DrawLogoutCard();
        else if (_quitPrompt) DrawModalCard("QUIT GAME?", "ESC / Y  QUIT      N  CANCEL");
        else if (_paused) DrawModalCard("PAUSED", "ESC  RESUME      Q  QUIT");

        GraphicsDevice.SetRenderTarget(null);
        GraphicsDevice.Clear(Color.Black);
        _spriteBatch.Begin(samplerState: SamplerState.PointClamp);
        // Point sampling keeps pixels square at 2x.
        _spriteBatch.Draw(_screen, new Rectangle(0, 0, Width * WindowScale, Height * WindowScale), Color.White);
        _spriteBatch.End();
        // Construction and the shooter's ship draw after the blow-up, at window resolution.
        if (_scene == Scene.Construction) _construction.Draw(_spriteBatch, WindowScale);
        if (_scene == Scene.Shmup) _shmup.DrawShipHiRes(_spriteBatch, WindowScale);
        base.Draw(gameTime);
    }

    /// <summary>
    /// Whole-screen scenes draw and return; planet play draws the world under the camera, then the
    /// light pass, HUD, death and fade overlays, and the backpack.
    /// </summary>
    private void DrawScene()
    {
        if (_scene == Scene.Cockpit)
        {
            GraphicsDevice.Clear(Color.Black);
            _cockpit.Draw(_spriteBatch);
            return;
        }

        if (_scene == Scene.Construction)
        {
            GraphicsDevice.Clear(Color.Black);
            return;
        }

        if (_scene == Scene.Merchant)
        {
            GraphicsDevice.Clear(Color.Black);
            _merchant.Draw(_spriteBatch);
            return;
        }

        if (_scene == Scene.Shmup)
        {
            GraphicsDevice.Clear(new Color(12, 30, 64));
            _shmup.Draw(_spriteBatch);
            return;
        }

        if (_scene == Scene.Login)
        {
            GraphicsDevice.Clear(new Color(16, 20, 30));
            _login.Draw(_spriteBatch);
            return;
        }

        // The light map is built first, in its own target, before the scene draws.
        if (_darkRoom && !_darkArena)
            RenderLightMap();
        // Dark rooms start black; others start with the sky colour.
        GraphicsDevice.Clear(_darkArena || _darkRoom ? Color.Black : _background);
        if (!_darkArena)
            _bg?.Draw(_spriteBatch, new BgView(CameraLeft(), CameraTop(), Width, Height, RoomW, RoomH, _clock));
        // The world layer is offset by the camera (shake included).
        _spriteBatch.Begin(samplerState: SamplerState.PointClamp,
            transformMatrix: Matrix.CreateTranslation(-CameraLeft(), -CameraTop(), 0f));
        // textured back walls tile under everything, with a flat seam along the inner edge
        if (_wallTex != null)
            foreach (var w in _sideWalls.Concat(_wallLedges))
            {
                // The wall texture is RoomH tall and sampled at the wall's own Y; the height is
                // clamped so the source stays inside the texture.
                int h = Math.Min((int)w.H, _wallTex.Height - (int)w.Y);
                if (h <= 0) continue;
                _spriteBatch.Draw(_wallTex, new Rectangle((int)w.X, (int)w.Y, (int)w.W, (int)w.H),
                    new Rectangle(0, (int)w.Y, (int)w.W, h), Color.White);
                // A 3px seam on the room-facing side of each wall piece.
                var seam = new RectF(w.X < RoomW / 2f ? w.Right - 3f : w.X, w.Y, 3f, w.H);
                seam.Draw(_spriteBatch, _pixel, Scale(_groundColor, 1.4f) * 0.85f);
            }
        // Lands draw at their baked position, shifted by how far a mover has travelled since
        // baking.
        foreach (var l in _lands)
            _spriteBatch.Draw(l.Tex, l.Pos + new Vector2(l.X - l.X0, l.OffY), Color.White);
        // dripper mouths: a dark lip with a darker opening inside
        Color plateSky = Color.Lerp(_groundColor, Color.Black, 0.72f);
        Color plateVoid = Color.Lerp(_groundColor, Color.Black, 0.9f);
        foreach (var d in _drippers)
        {
            float mw = d.W, mh = 10f;
            var mouth = new RectF(d.X - mw / 2f, d.MouthY - 6f, mw, mh);
            mouth.Draw(_spriteBatch, _pixel, plateSky);
            mouth = new RectF(mouth.X + 1, d.MouthY - 3f, mw - 2, mh - 5);
            mouth.Draw(_spriteBatch, _pixel, plateVoid);
        }
        // ----- PLATFORMS -----
        // Drawn before pits and enemies.
        foreach (var p in _platforms)
        {
            // Ground, ceiling, column or ordinary platform texture, by shape.
            var tex = IsGround(p) ? _groundTex
                    : (IsCeiling(p) ? _ceilingTex
                    : (IsColumn(p) ? _columnTex : _platformTex));
            // Source X equals world X, so the pattern stays put when a platform moves.
            _spriteBatch.Draw(tex, new Rectangle((int)p.X, (int)p.Y, (int)p.W, (int)p.H),
                new Rectangle((int)p.X, 0, (int)p.W, Math.Min((int)p.H, tex.Height)), Color.White);
        }
        foreach (var b in _platformDecor)
            _spriteBatch.Draw(b.Tex, b.Pos, null, Color.White, 0f, b.Origin, 1f, b.Flip, 0f);
        // Goo draws as 1px columns from a sine-waved surface down to the floor under it.
        foreach (var pit in _pits)
        {
            int left = (int)pit.X, right = (int)pit.Right;
            for (int x = left; x < right; x++)
            {
                float floor = GooFloorAt(x, pit);
                float surface = pit.Y + MathF.Sin(_clock * 2.5f + x * 0.05f) * 2f;
                float h = floor - surface;
                // Columns under 5px are skipped.
                if (h < 5) continue;
                new RectF(x, surface, 1, h).Draw(_spriteBatch, _pixel, GooColor * 0.7f);
                new RectF(x, surface, 1, MathF.Min(4f, h)).Draw(_spriteBatch, _pixel, GooSurface * 0.9f);
            }
        }
        // Lava draws the same way, with a faster wave and a per-column flicker.
        foreach (var pit in _lavaPits)
        {
            int left = (int)pit.X, right = (int)pit.Right;
            for (int x = left; x < right; x++)
            {
                float floor = LavaFloorAt(x, pit);
                float surface = pit.Y + MathF.Sin(_clock * 3.2f + x * 0.06f) * 2f;
                float h = floor - surface;
                if (h < 5) continue;
                float flicker = 0.85f + 0.15f * MathF.Sin(_clock * 6f + x * 0.3f);
                new RectF(x, surface, 1, h).Draw(_spriteBatch, _pixel, LavaColor * flicker);
                new RectF(x, surface, 1, MathF.Min(4f, h)).Draw(_spriteBatch, _pixel, LavaSurface * flicker);
            }
        }
        // route walkers: drawn absolutely, mirrored by heading
        foreach (var e in _enemies)
            if (e.Route != null)
            {
                // A route walker faces the direction of the route point 2px further along.
                float ccx = e.Rect.X + e.Rect.W / 2f;
                int facing = e.Route.PointAt(e.RouteDist + 2f).X < ccx - 0.1f ? -1 : 1;
                _creatures.Draw(_spriteBatch, e.Kind, e.Rect, facing, e.Surface, _clock,
                    e.HitFlash > 0, EnemyHitColor);
            }
        // ----- TUBE / COLUMN HAZARDS -----
        DrawTubes();
        // The column slides down from fully above (drop 0) to its place (drop 1); a fire gate
        // draws it as a fire pillar.
        if (_bossColumn is { } col)
        {
            float drop = -(1f - _bossColumnDrop) * col.H;        // smashes down from above
            if (_fireGateArmed) DrawFirePillar(col, drop);
            else _spriteBatch.Draw(_columnTex, new Rectangle((int)col.X, (int)(col.Y + drop), (int)col.W, (int)col.H),
                new Rectangle((int)col.X, 0, (int)col.W, Math.Min((int)col.H, _columnTex.Height)), Color.White);
        }
        foreach (var b in _borders)
            b.Draw(_spriteBatch, _pixel, _platformColor);
        // room props
        if (_room != null)
            foreach (var pr in _room.Props)
                if (pr.Type == "bones") DrawBones(pr.X, pr.Y);
        // iris doors on every unplaced portal edge, at their current opening
        if (_room != null)
            foreach (var pd in _room.Portals)
                if (pd.Edge != PortalEdge.None && !pd.IsPlaced)
                {
                    // Doors without a stored opening draw closed.
                    float lo = _doorOpen.TryGetValue(pd, out var o) ? o : 0f;
                    DrawIrisDoor(pd, lo);
                }
        // the landed ship, with a pulsing chevron above it while the player can board
        if (_shipPresent)
        {
            _spriteBatch.Draw(_shipTex, new Rectangle((int)_ship.X, (int)_ship.Y,
                (int)_ship.W, (int)_ship.H), Color.White);
            // The boarding chevron shows only while boarding is possible; its brightness pulses
            // with |sin|.
            if (_planetPhase == PlanetPhase.Active && PlayerNearShip())
            {
                var o = _ship.X + _ship.W / 2f;
                float hy = _ship.Y - 12f;
                var clr = new Color(120, 220, 255) * (0.4f + 0.6f * MathF.Abs(MathF.Sin(_clock * 3f)));
                DrawLine(new Vector2(o - 9f, hy), Vector2.Normalize(new Vector2(9f, -11f)), 14f, 3f, clr);
                DrawLine(new Vector2(o + 9f, hy), Vector2.Normalize(new Vector2(-9f, -11f)), 14f, 3f, clr);
            }
        }
        DrawWallPipes();
        DrawFireDroppers();
        DrawFireVentTubes();
        // The dark arena blacks out the room after the hazards. Platforms draw again on top as
        // glowing slabs with a bright top edge.
        if (_darkArena) // dark arena: black out the room, keep the platforms glowing
        {
            var night = new RectF(0, 0, RoomW, RoomH);
            night.Draw(_spriteBatch, _pixel, Color.Black);
            for (int i = 0, n = _platforms.Count; i < n; i++)
            {
                var pf = _platforms[i];
                float fl = 0.5f + 0.25f * MathF.Sin(_clock * 3f + i);
                new RectF(pf.X - 5, pf.Y - 5, pf.W + 10, pf.H + 10).Draw(_spriteBatch, _pixel, new Color(255, 150, 50) * (0.35f * fl));
                pf.Draw(_spriteBatch, _pixel, new Color(90, 60, 40));
                new RectF(pf.X, pf.Y, pf.W, 4).Draw(_spriteBatch, _pixel, new Color(255, 196, 90));
            }
        }
        // free-roaming enemies, each kind with its own drawer
        foreach (var e in _enemies)
            if (e.Route == null)
            {
                // Paused enemies blink between normal and flash.
                bool flash = e.State == EnemyState.Paused && (int)(e.PauseTimer * EnemyBlinkRate) % 2 == 0;
                int facing = e.VelocityX < 0 ? -1 : 1;
                var r = e.Rect;
                // Hit flash or pause blink both draw the flash mask.
                bool on = e.HitFlash > 0 || flash;
                if (e.Kind == EnemyKind.Flicker)
                    DrawFlicker(r, facing, on);
                else if (e.Kind == EnemyKind.Scorcher)
                    DrawScorcher(r, facing, on);
                else if (e.Kind == EnemyKind.FireSnake)
                    DrawFireSnake(e, facing, on);
                else if (e.Kind == EnemyKind.FireSpider)
                    DrawFireSpider(e, on);
                else if (e.Kind == EnemyKind.Creeper)
                {
                    // Mid-turn, a creeper's position and angle ease from before the corner to
                    // after it over the corner pause.
                    var c = new Vector2(r.X + r.W / 2f, r.Y + r.H / 2f);
                    var at = c; float ang = e.SpinAngle;
                    if (e.PauseTimer > 0f)        // mid-turn: ease from the old pose to the new one
                    {
                        // k goes from 0 at the start of the pause to 1 at its end; at PauseTimer
                        // 0.175 it is halfway.
                        float k = 1f - e.PauseTimer / CreeperCornerPause;
                        at = Vector2.Lerp(e.TurnFromPos, c, k);
                        ang = MathHelper.Lerp(e.TurnFromAng, e.SpinAngle, k);
                    }
                    _creatures.DrawRotated(_spriteBatch, EnemyKind.Creeper, at, ang,
                        r.W, _clock, on, EnemyHitColor, null, true);
                }
                else if (e.Kind == EnemyKind.Skitter)
                    _creatures.DrawRotated(_spriteBatch, EnemyKind.Skitter, e.DrawPos,
                        e.DrawAngle, r.W, _clock, on, EnemyHitColor, e.Tint, true);
                else if (e.Kind == EnemyKind.Emberfang)
                    _creatures.DrawRotated(_spriteBatch, EnemyKind.Emberfang, e.DrawPos,
                        e.DrawAngle, r.W, _clock, on, EnemyHitColor, e.Tint, e.State == EnemyState.Falling);
                else if (e.Kind == EnemyKind.Blob)
                    DrawBlob(e, r, on);
                else if (e == _bossBody && _bossKind == BossKind.Slime)
                {
                    // slime boss: sways side to side without changing size
                    var wr = new RectF(r.X + MathF.Sin(_clock * 6f) * 3f, r.Y,
                        r.W, r.H);
                    // The slime boss draws the big slime art unstretched, only wobbled 3px
                    // sideways.
                    _creatures.DrawStretched(_spriteBatch, "greenblob", wr,
                        1f, 1f, _clock, on, EnemyHitColor);
                }
                else
                {
                    // A boss body in the popper fight uses the boss popper art.
                    var hide = e == _bossBody && _bossKind == BossKind.Popper
                        ? EnemyKind.BossPopper : e.Kind;   // boss-size Popper keeps hide mechanics
                    bool pfall = e.State == EnemyState.Falling
                        && (hide == EnemyKind.Popper || hide == EnemyKind.BossPopper);
                    // An immune boss shakes sideways instead of flashing.
                    if (e.Kind == EnemyKind.Boss && _boss != null && _boss.IsImmune)
                    {   // iframes read as a vibrating body, not a flicker
                        r = new RectF(r.X + MathF.Sin(_clock * 40f) * 4f, r.Y, r.W, r.H);
                        on = false;
                    }
                    _creatures.Draw(_spriteBatch, hide, r, facing, e.Surface, _clock,
                        on, EnemyHitColor, pfall, e.Tint);
                }
            }
        // ground loot: bobs, and blinks out during its last two seconds
        foreach (var it in _groundItems)
        {
            // Drops bob by sin(Bob)·3.
            float by = it.Y + MathF.Sin(it.Bob) * GroundItemBob;
            if (it.Prize) { DrawPrizeCube(it, by); continue; }   // ? block: pixel art bobs on its own
            // Drops blink out during their last two seconds.
            if (it.Life < 2f && (int)(it.Life * GroundItemBlinkRate) % 2 == 0) continue;
            var o = new RectF(it.X - GroundItemSize / 2f, by - GroundItemSize / 2f, GroundItemSize, GroundItemSize);
            o.Draw(_spriteBatch, _pixel, new Color(20, 24, 30));
            new RectF(o.X + 2, o.Y + 2, o.W - 4, o.H - 4).Draw(_spriteBatch, _pixel, InventoryScreen.GoodColor(it.Good));
        }
        foreach (var s in _littleSlimes)
        {
            // Little slimes blink out in their last second.
            if (s.Life < 1f && (int)(s.Life * 8f) % 2 == 0) continue;
            s.Rect.Draw(_spriteBatch, _pixel, new Color(20, 24, 30));
            new RectF(s.Rect.X + 2, s.Rect.Y + 2, s.Rect.W - 4, s.Rect.H - 4).Draw(_spriteBatch, _pixel, new Color(70, 200, 90));
        }
        // big slimes share the slime boss sprite
        foreach (var s in _bigSlimes)
            _creatures.DrawStretched(_spriteBatch, "greenblob", s.Rect,
                1f, 1f, _clock, false, EnemyHitColor);

        // ----- PLAYER + bullets (hidden while aboard; blink while invulnerable) -----
        {
            // The hero is hidden while the ship is descending, lifting off or the death screen is
            // up; he blinks before play and while invulnerable.
            bool drawHero = _planetPhase switch
            {
                PlanetPhase.Descending => false,   // ship is still arriving
                PlanetPhase.Liftoff => false,      // taking off: hero safely aboard
                PlanetPhase.Dying => false,        // the death overlay draws the hero instead
                PlanetPhase.Blinking => (int)(_phaseTimer * 10f) % 2 == 0, // blink out
                _ => _invulnTimer <= 0f || (int)(_invulnTimer * 12f) % 2 != 0,
            };
            // Armor tint, a wet sheen while the slime debuff runs, cling slimes, and the aim line
            // in play.
            if (drawHero)
            {
                // worn armor tints the hero
                var heroTint = _pilot.HasFireArmor ? FireArmorTint
                    : _pilot.HasBeaconArmor ? BeaconArmorTint : Color.White;
                _hero.Draw(_spriteBatch, _player, _facing, heroTint,
                    _slimeDebuff > 0f ? _clock : -1f); // wet dark sheen only while affected
                // slimes clinging to the hero
                if (_clingSlimes > 0)
                    DrawClingSlimes();
                // aim line from the gun barrel — active play only
                if (_planetPhase == PlanetPhase.Active)
                {
                    // Backing off by the barrel length puts the line's start on the hero's edge
                    // (or 4px out when aiming down).
                    var tip = BarrelTip() - _aim * BarrelLength;
                    DrawLine(tip, _aim, BarrelLength, BarrelThickness, BarrelColor);
                }
            }
            // Ember coals draw as glow, body and bright core with a flicker; other bullets are
            // flat squares.
            foreach (var b in _bullets)
                if (b.Ember)
                {
                    float fl = 0.8f + 0.2f * MathF.Sin(_clock * 22f + b.Traveled * 0.12f);
                    var y = b.Rect;
                    new RectF(y.X - 4f, y.Y - 4f, y.W + 8, y.H + 8).Draw(_spriteBatch, _pixel, new Color(255, 110, 30) * (0.5f * fl));
                    y.Draw(_spriteBatch, _pixel, new Color(255, 165, 55) * fl);
                    new RectF(y.X + 3, y.Y + 3, y.W - 6, y.H - 6).Draw(_spriteBatch, _pixel, new Color(255, 244, 205));
                }
                else
                    b.Rect.Draw(_spriteBatch, _pixel, BulletColor);
            // boss fireballs: animated glow — the flicker is the gameplay tell
            foreach (var bb in _fireballs)
            {
                // Fireballs draw like ember coals, slightly smaller.
                float fl = 0.8f + 0.2f * MathF.Sin(_clock * 22f + bb.Traveled * 0.12f);
                var y = bb.Rect;
                new RectF(y.X - 3f, y.Y - 3f, y.W + 6, y.H + 6).Draw(_spriteBatch, _pixel, new Color(255, 110, 30) * (0.45f * fl));
                y.Draw(_spriteBatch, _pixel, new Color(255, 165, 55) * fl);
                new RectF(y.X + 2.5f, y.Y + 2.5f, y.W - 5, y.H - 5).Draw(_spriteBatch, _pixel, new Color(255, 244, 205));
            }
        }
        DrawFireBoulders();
        DrawFireVentJets();
        // portal trigger zones (debug only)
        if (_showRoomHud && _room != null)
            foreach (var p in _room.Portals)
            {
                // F1 shows portal trigger zones with their target room and portal.
                var t = PortalTrigger(_room, p);
                t.Draw(_spriteBatch, _pixel, new Color(80, 200, 255) * 0.45f);
                Fonts.Draw(_spriteBatch, $"R{p.ToRoom}:{p.ToPortal}", (int)t.X, (int)t.Y - 8, 1, new Color(180, 235, 255));
            }
        // The world layer ends here; the HUD below uses no camera.
        _spriteBatch.End();   // world layer (camera) done

        // light-map composite for dark rooms: BEFORE the HUD
        if (_darkRoom && !_darkArena)
        {
            // Multiply pass: scene pixels are scaled by the light map, so only lit areas show.
            _spriteBatch.Begin(SpriteSortMode.Deferred, MultiplyBlend, SamplerState.PointClamp);
            _spriteBatch.Draw(_lightMap, new Rectangle(0, 0, Width, Height), Color.White);
            _spriteBatch.End();
        }

        // screen-space HUD: identity transform, so no camera shake
        _spriteBatch.Begin();
        {
            // Each tick takes 6px, so 28 ticks span 166px; the frame is 3px wider on each side.
            float barW = HealthTickW + HealthTickGap;
            float barMax = MaxHealth * barW - 2;
            var hudFrame = new RectF(HudX - 3, HudY - 3, barMax + 6, 22);
            hudFrame.Draw(_spriteBatch, _pixel, HealthFrameColor);
            for (int i = 0; i < MaxHealth; i++)
            {
                Color fill = i < _health ? HealthColor : HealthEmptyColor;
                var tick = new RectF(HudX + i * barW, HudY, HealthTickW, HealthTickH);
                tick.Draw(_spriteBatch, _pixel, fill);
            }
            if (_slimeDebuff > 0f) DrawSlimeDebuff();
        }
        Fonts.Draw(_spriteBatch, _planetName, (int)HudX, (int)HudNameY, 2, new Color(220, 230, 240));
        // received-message toast, fading out over its last half second
        if (_receivedTimer > 0f && _receivedText != null && _planetPhase != PlanetPhase.Dying)
        {
            // Alpha is full until half a second is left, then fades to zero.
            float a = MathHelper.Clamp(_receivedTimer / 0.5f, 0f, 1f);
            int w = Fonts.Width(_receivedText, 2);
            Fonts.Draw(_spriteBatch, _receivedText, (Width - w) / 2, 40, 2,
                new Color(245, 235, 140) * a);
        }
        // debug HUD: room id, name, size and player position
        if (_showRoomHud && _room != null)
            Fonts.Draw(_spriteBatch, $"ROOM {_room.Id} {_room.Name}  {_room.W}X{_room.H}  P {(int)_player.X},{(int)_player.Y}",
                14, 70, 2, new Color(120, 220, 255));
        // F1 debug line for the left door nearest the hero's height: its span, opening, distance,
        // and whether he fits 4px further left.
        if (_showRoomHud && _room != null)
        {
            // debug probe: nearest left doorway in detail (re-read each frame)
            PortalDef near = null; float nd = float.MaxValue;
            float cy = _player.Y + _player.H / 2f;
            foreach (var p in _room.Portals)
                if (p.Edge == PortalEdge.Left && !p.IsPlaced)
                {
                    float d = MathF.Abs(p.At + p.Size / 2f - cy);
                    if (d < nd) { nd = d; near = p; }
                }
            if (near != null)
            {
                _doorOpen.TryGetValue(near, out float op);
                float pd = Vector2.Distance(new Vector2(_player.X + _player.W / 2f, cy), DoorCenter(near));
                var probe = _player; probe.X -= 4f;
                bool fit = HeroFitsAt(probe);
                Fonts.Draw(_spriteBatch,
                    $"LDOOR y[{(int)near.At},{(int)(near.At + near.Size)}] feet={(int)_player.Bottom} open={op:0.00} dist={(int)pd} fitsL={fit}",
                    14, 106, 2, new Color(255, 200, 120));
            }
        }
        // Death screen: darken over the slide, the frozen hero until TCenter, expanding rings
        // until TBoom, then a white fade and the failure text.
        if (_planetPhase == PlanetPhase.Dying)
        {
            float dcx = Width / 2f, dcy = Height / 2f;
            // Darkness rises to 70% over the slide.
            float dark = MathHelper.Clamp(_deathTimer / DeathSlide, 0f, 1f) * 0.7f;
            new RectF(0, 0, Width, Height).Draw(_spriteBatch, _pixel, Color.Black * dark);
            // hero: frozen in place until the explosion; then he vanishes
            if (!_deathExploded)
                _hero.Draw(_spriteBatch, new RectF(_deathHeroScreen.X, _deathHeroScreen.Y,
                        _player.W, _player.H), _facing, Color.White, -1f);
            // blast: expanding rings between TCenter and TBoom
            if (_deathTimer >= TCenter && _deathTimer < TBoom)
            {
                // The blast runs 0 to 1 over DeathBoom; ring n has radius 220·bt·(0.4+0.2n),
                // fading as it grows.
                float bt = MathHelper.Clamp((_deathTimer - TCenter) / DeathBoom, 0f, 1f);
                float maxR = 220f;
                for (int n = 0; n < 4; n++)
                {
                    float rr = maxR * bt * (0.4f + 0.2f * n);
                    var core = n < 2 ? new Color(255, 250, 200) : new Color(255, 150, 40);
                    float a = (1f - bt) * (1f - n * 0.18f);
                    new RectF(dcx - rr, dcy - rr, rr * 2, rr * 2)
                        .Draw(_spriteBatch, _pixel, core * MathHelper.Clamp(a, 0f, 1f));
                }
            }
            // white-out: ramps in after TBoom, then settles to a soft haze
            float white;
            // White is 0 before TBoom, ramps to full by TWhite, then settles to 0.35 over half a
            // second.
            if (_deathTimer < TBoom) white = 0f;
            else if (_deathTimer < TWhite)
                white = MathHelper.Clamp((_deathTimer - TBoom) / DeathWhite, 0f, 1f);
            else
                white = MathHelper.Lerp(1f, 0.35f, MathHelper.Clamp((_deathTimer - TWhite) / 0.5f, 0f, 1f));
            if (white > 0f)
                new RectF(0, 0, Width, Height).Draw(_spriteBatch, _pixel, Color.White * white);
            if (_deathTimer >= TWhite)
            {
                int fw = Fonts.Width("MISSION FAILED", 4);
                Fonts.Draw(_spriteBatch, "MISSION FAILED", (Width - fw) / 2, 220, 4, new Color(230, 70, 60));
                int pw = Fonts.Width("PRESS ANY KEY", 2);
                Fonts.Draw(_spriteBatch, "PRESS ANY KEY", (Width - pw) / 2, 280, 2, new Color(80, 80, 90));
            }
        }
        // The room fade covers everything except the backpack.
        if (_fade > 0f)
            new RectF(0, 0, Width, Height).Draw(_spriteBatch, _pixel, Color.Black * _fade);
        _spriteBatch.End();
        // backpack overlay last, over the HUD, in its own batch
        if (_surfaceInv.IsOpen)
        {
            // The backpack draws in its own point-sampled batch, over the HUD.
            _spriteBatch.Begin(samplerState: SamplerState.PointClamp);
            _surfaceInv.Draw(_spriteBatch, SurfacePanels(), "BACKPACK");
            _spriteBatch.End();
        }
    }

    // Surface view: the backpack plus the three equipment slots, each taking only its own kind.
    private List<InventoryScreen.Panel> SurfacePanels() => new()
    {
        new InventoryScreen.Panel { Title = "BACKPACK", Inv = _pilot.Backpack, Cols = 2,
            SlotCount = _pilot.Backpack.Capacity,
            Area = new(280, 150, 240, 200) },
        new InventoryScreen.Panel { Title = "GUN", Inv = _pilot.Gun, Cols = 1,
            Area = new(280, 360, 70, 74), SlotCount = 1,
            Accepts = g => Trade.EquipKindOf(g) == EquipKind.Gun },
        new InventoryScreen.Panel { Title = "ARMOR", Inv = _pilot.Armor, Cols = 1,
            Area = new(360, 360, 70, 74), SlotCount = 1,
            Accepts = g => Trade.EquipKindOf(g) == EquipKind.Armor },
        new InventoryScreen.Panel { Title = "BOOST", Inv = _pilot.Boost, Cols = 1,
            Area = new(440, 360, 70, 74), SlotCount = 1,
            Accepts = g => Trade.EquipKindOf(g) == EquipKind.Boost },
    };

    // the camera centres on the player, clamped to the room, plus any shake
    private float CameraLeft()
        => MathHelper.Clamp(_player.X + _player.W / 2f - Width / 2f, 0, Math.Max(0, RoomW - Width)) + ShakeOffset(90f);
    /// <summary>
    /// The camera puts the hero's feet 48px below screen centre, clamped to the room, plus shake.
    /// </summary>
    private float CameraTop()
        => MathHelper.Clamp(_player.Bottom - 48f - Height / 2f, 0, Math.Max(0, RoomH - Height)) + ShakeOffset(80f);

    /// <summary>
    /// Shake is a sine at the given frequency, shrinking linearly as the timer runs out.
    /// </summary>
    private float ShakeOffset(float freq)
        => _shakeTimer > 0 ? MathF.Sin(_clock * freq) * ShakeMag * (_shakeTimer / _shakeDur) : 0f;

    /// <summary>
    /// CORE opens the merchant and ocean worlds open the shooter. Other planets reset the run's
    /// boss state, build the surface and start the ship's descent with the hero aboard.
    /// </summary>
    private void LandOnPlanet()
    {
        var profile = _cockpit.LandedPlanet;
        if (profile.Name == "CORE")         // the sanctuary strip: not part of the run
        {
            _merchant.Enter();
            _scene = Scene.Merchant;
            return;
        }
        if (profile.Biome == Biome.Ocean)    // ocean worlds play as the shooter, no ground stage
        {
            _shmup.Enter(profile);
            _scene = Scene.Shmup;
            return;
        }
        // Boss progress resets on each landing, so every dive faces all bosses again.
        _bossDefeated = false;                 // fresh surface run
        _popperBossDefeated = false;
        _bossRoomsCleared.Clear();
        GeneratePlanetSurface(profile);
        _construction.SetPlanet(profile);      // construction knows the planet's materials
        // The ship lands where the ground top is under its centre.
        float noseY = GroundTopAt(ShipHomeX + ShipW / 2f);       // the ship settles where the player will touch down
        _shipLandedY = noseY - ShipH;            // ship bottom meets the player's bottom
        // the ship starts above the screen and falls in
        _ship = new RectF(ShipHomeX, -88f, ShipW, ShipH);
        // The hero is placed standing where the ship will rest; he stays hidden until the ship
        // lands.
        _player = RectF.FromCenter(_ship.X + ShipW / 2f, _shipLandedY - PlayerHeight / 2f,
            PlayerWidth, PlayerHeight);
        _spawnPlayer = _player;
        _velocity = Vector2.Zero;
        _health = MaxHealth;             // fresh dive
        _invulnTimer = 0f;
        _beingCrushed = false;
        _crouching = false;
        _isJumping = false;
        _planetPhase = PlanetPhase.Descending;
        _phaseTimer = 0f;
        _scene = Scene.Planet;
    }

    /// <summary>
    /// Switches the world to a room. It clears and rebuilds every per-room list, spawns enemies and
    /// bosses, bakes textures, picks a background and places the hero. A null entry means a start
    /// or dev placement, not a portal.
    /// </summary>
    private void ActivateRoom(Room room, PortalDef entry)
    {
        _room = room;
        _darkRoom = room.Dark;
        _boss = null;
        _bossBody = null;
        _bossColumn = null;
        _bossLocked = false;
        _bossColumnDrop = 0f;
        _bossColumnRaising = false;
        _fireGateArmed = false;
        _fireGatePending = false;
        _spiderRoom = false;
        _spiderStage = SpiderStage.None;
        _spider = null;
        _spiderEmergeT = 0f;
        _cutsceneLock = false;
        _spiderShotTimer = 0f;
        _darkArena = false;
        _spiderThrow = false;
        _throwT = 0f;
        _spiderMoving = false;
        _spiderMoveT = 0f;
        _spiderDirTimer = 0f;
        _spiderGait = 0f;
        _spiderFeet = null;
        _spiderDeathBurst = 0f;
        _spiderBurstTick = 0f;
        // Static platforms first; movers append after them and store their index.
        _platforms.Clear();
        foreach (var p in room.Platforms) _platforms.Add(p);
        _platMovers.Clear();
        foreach (var mp in room.MovingPlatforms)
        {
            // The index this moving platform will have in _platforms.
            int idx = _platforms.Count;
            _platforms.Add(new RectF(mp.X, mp.Y, mp.W, mp.H));
            var mv = mp.Move;
            // Only active movers get a PlatMover; an inactive one is a still platform.
            if (mv.Active)
                _platMovers.Add(new PlatMover
                {
                    Index = idx, X0 = mp.X, Y0 = mp.Y, Move = mp.Move,
                    MoveDir = mv.Dx >= 0f ? 1 : -1,
                    MoveT = (mv.Dy != 0f && mv.Dx == 0f) ? MathHelper.Clamp(mv.Phase, 0f, 1f) : 0f
                });
        }
        _pits.Clear();
        foreach (var p in room.Pits) _pits.Add(p);
        _lavaPits.Clear();
        foreach (var p in room.LavaPits) _lavaPits.Add(p);
        // Lands must be built before drippers, since a mouth's Y is the ceiling underside of a
        // land.
        BuildLands(room);
        _landMovers.Clear();
        foreach (var land in _lands)
            if (land.Move.Active) { land.MoveDir = land.Move.Dx >= 0f ? 1 : -1; _landMovers.Add(land); }
        _drippers.Clear();
        _blobDrippers.Clear();
        _landedBlobs.Clear();
        _littleSlimes.Clear();
        _bigSlimes.Clear();
        // Every room hole becomes a dripper whose mouth is the ceiling underside there; the first
        // drip waits a full interval.
        foreach (var (hx, hw) in room.Holes)
            _drippers.Add(new BlobDripper { X = hx, W = hw, MouthY = CeilingUndersideAt(hx), Timer = DripInterval, ChildrenAlive = 0 });
        _doorOpen.Clear();
        _doorWallsX.Clear();
        _doorFloorsY.Clear();
        // Tube walls are collected once and holes are built after the platforms, since the hole
        // checks probe platforms.
        _tubes = room.Tubes;
        _tubeSolids.Clear();
        foreach (var t in _tubes) foreach (var s in t.Solids) _tubeSolids.Add(s);
        BuildTubeHoles();

        _enemies.Clear();
        _groundItems.Clear();
        _spawns.Clear();
        foreach (var sp in room.Enemies)
        {
            // Spawns marked for after a boss wait until that boss is beaten in this run.
            if (sp.AfterBoss && !_bossDefeated) continue;
            if (sp.AfterPopperBoss && !_popperBossDefeated) continue;
            // Boss spawns only appear in rooms not yet cleared this run.
            if (sp.Type == "bigskitter")
            {
                if (!_bossRoomsCleared.Contains(room.Id))
                    AddBoss(room, sp.X, sp.Y, BossKind.Skitter);
                continue;
            }
            if (sp.Type == "bigpopper")
            {
                if (!_bossRoomsCleared.Contains(room.Id))
                    AddBoss(room, sp.X, sp.Y, BossKind.Popper);
                continue;
            }
            if (sp.Type == "bigslime")
            {
                if (!_bossRoomsCleared.Contains(room.Id))
                    AddBoss(room, sp.X, sp.Y, BossKind.Slime);
                continue;
            }
            if (sp.Type == "bigfiresnake")
            {
                if (!_bossRoomsCleared.Contains(room.Id))
                    ArmFireSnakeGate(room, sp.X, sp.Y);
                continue;
            }
            // The spider room starts as a snake fight through the same fire gate.
            if (sp.Type == "bigfirespider")
            {
                if (!_bossRoomsCleared.Contains(room.Id))
                {
                    ArmFireSnakeGate(room, sp.X, sp.Y);
                    _spiderRoom = true;
                    _spiderStage = SpiderStage.SnakeFight;
                }
                continue;
            }
            // Unknown types become lurkers; "starer" is a flicker marked Stare.
            EnemyKind k;
            if (sp.Type == "skitter") k = EnemyKind.Skitter;
            else if (sp.Type == "popper") k = EnemyKind.Popper;
            else if (sp.Type == "creeper") k = EnemyKind.Creeper;
            else if (sp.Type == "flicker") k = EnemyKind.Flicker;
            else if (sp.Type == "starer") k = EnemyKind.Flicker;
            else if (sp.Type == "emberfang") k = EnemyKind.Emberfang;
            else k = EnemyKind.Lurker;
            bool stare = sp.Type == "starer";

            // A tube spawn enters its tube at once instead of becoming a spawn point.
            if (!string.IsNullOrEmpty(sp.Tube))
            {
                var en = new Enemy
                {
                    Rect = new RectF(sp.X, sp.Y, EnemyWidth, EnemyHeight),
                    Health = CrawlerHealth, State = EnemyState.Walking, Kind = k,
                    Surface = Surface.Floor, CrawlLeft = EnemyAi.CrawlDistance(_rng.NextDouble(), SkitterCrawlMin, SkitterCrawlMax)
                };
                _enemies.Add(en);
                PlaceInTube(en, sp.Tube);
            }
            else
                AddCrawler(sp.X, sp.Y, sp.Range, k, stare);
        }
        _bullets.Clear();
        _fireballs.Clear();
        // Hazards are built after the lands, since land-borne vents read _lands.
        BuildWallPipes(room);
        BuildFireDroppers(room);
        BuildFireVents(room);

        BuildBorders();

        // Textures are seeded per room, so each room looks different but the same on every visit.
        if (_platforms.Count > 0)
            BakeSurfaceTextures(_planetSeed + room.Id * 7919);
        // Beacon-only decor on static ledges
        _platformDecor.Clear();
        if (_decor != null && string.Equals(_planetName, "BEACON", StringComparison.OrdinalIgnoreCase))
        {
            for (int pi = 0; pi < _platforms.Count; pi++)
            {
                var pl = _platforms[pi];
                if (IsGround(pl) || IsCeiling(pl) || IsColumn(pl)) continue;
                // Only static ordinary ledges on BEACON get decor.
                if (IsMovingPlatform(pi)) continue; // stays clean on moving ledges
                // Position-derived seed, so each ledge's decor is stable across visits.
                int h = (_planetSeed * 7919) + ((int)pl.X * 73856093) + ((int)pl.Y * 19349663);
                _decor.Decorate(_platformDecor, pl, new Random(h));
            }
        }

        _bg?.Dispose();
        int bgSeed = _planetSeed + room.Id * 9173;
        // A missing background name gets the pipe scene; "none", "flat" or "off" leave a flat sky.
        _bg = (room.Background ?? "").ToLowerInvariant() switch
        {
            "cave" => CaveBackground.Build(GraphicsDevice, RoomW, RoomH, _groundColor, bgSeed),
            "ember" => EmberBackground.Build(GraphicsDevice, RoomW, RoomH, _groundColor, bgSeed),
            "none" or "flat" or "off" => null,
            _ => PipeBackground.Build(GraphicsDevice, RoomW, RoomH, _groundColor, bgSeed)
        };

        // Ship rooms place the ship on the ground at its home X.
        _shipPresent = room.Ship;
        if (room.Ship)
        {
            _shipLandedY = GroundTopAt(ShipHomeX + ShipW / 2f) - ShipH;
            _ship = new RectF(ShipHomeX, _shipLandedY, ShipW, ShipH);
        }

        // Portal entry places the hero at the portal and marks it as the arrival door.
        if (entry != null)
        {
            PlacePlayerAt(room, entry);
            _arrivalRoomId = room.Id;
            _arrivalPortalId = entry.Id;
        }
        else
        {
            // A start entry puts the hero at the ship or at X 80 on the ground.
            _player = room.Ship
                ? RectF.FromCenter(_ship.X + ShipW / 2f, _shipLandedY - PlayerHeight / 2f, PlayerWidth, PlayerHeight)
                : RectF.FromCenter(80f, GroundTopAt(80f) - PlayerHeight / 2f, PlayerWidth, PlayerHeight);
            _arrivalRoomId = 0;
            _arrivalPortalId = null;
            _crouching = false;
        }
        _spawnPlayer = _player;
        _velocity = Vector2.Zero;
        _isJumping = false;
        // A crouch carried through a portal keeps its height, with the feet kept.
        if (_crouching)
        {
            float feet = _player.Bottom;
            _player.H = CrouchHeight;
            _player.Y = feet - CrouchHeight;
        }
        // A grounded crossing snaps the hero onto the new room's floor.
        if (entry != null && _crossedGrounded)
            SnapToGround();
        // A short grace so nothing hurts him the instant he arrives.
        _invulnTimer = 0.4f;
        _beingCrushed = false;
    }

    /// <summary>
    /// Sets the hero's box for arrival through a portal: a ground landing, a placed rect, or a spot
    /// 10px inside an edge opening.
    /// </summary>
    private void PlacePlayerAt(Room room, PortalDef p)
    {
        float x, y;
        // Ground portals land at the left or right point by crossing direction, on the lowest
        // surface under the hero there.
        if (p.GroundDir)
        {
            // Enter at the chosen corner, standing on THIS room's floor.
            float px = _crossedDir >= 0 ? p.LandRightX : p.LandLeftX;
            float left = px - PlayerWidth / 2f;
            // With no platform or land under him he stands at the room bottom.
            float top = RoomH;
            bool found = false;
            // Among overlapping platforms the largest Y wins, so the lowest top is chosen.
            foreach (var pl in _platforms)
                if (left + PlayerWidth > pl.X && left < pl.Right && (!found || pl.Y > top))
                { top = pl.Y; found = true; }
            foreach (var lm in _lands)
                if (!lm.Ceiling && px >= lm.X && px <= lm.X + lm.W)
                {
                    float surf = lm.SurfaceAt(px);
                    if (!found || surf > top) { top = surf; found = true; }
                }
            _player = new RectF(left, top - PlayerHeight, PlayerWidth, PlayerHeight);
            return;
        }
        // Placed portals stand the hero on the bottom of their rect, centred.
        if (p.IsPlaced)
        {
            var r = p.Rect!.Value;
            x = r.X + r.W / 2f - PlayerWidth / 2f;
            y = r.Bottom - PlayerHeight;
        }
        else
        switch (p.Edge)
        {
            // Edge openings place him 10px inside, centred on the opening.
            case PortalEdge.Left:
                x = 10f;
                y = p.At + p.Size / 2f - PlayerHeight / 2f;
                break;
            case PortalEdge.Right:
                x = room.W - PlayerWidth - 10f;
                y = p.At + p.Size / 2f - PlayerHeight / 2f;
                break;
            case PortalEdge.Top:
                x = p.At + p.Size / 2f - PlayerWidth / 2f;
                y = 10f;
                break;
            case PortalEdge.Bottom:
                x = p.At + p.Size / 2f - PlayerWidth / 2f;
                y = room.H - PlayerHeight - 10f;
                break;
            // A portal without an edge puts him near the bottom left.
            default:
                x = 80f;
                y = room.H - PlayerHeight - 50f;
                break;
        }
        _player = new RectF(x, y, PlayerWidth, PlayerHeight);
    }

    /// <summary>
    /// Trigger area of a portal: its rect if placed, else a 14px strip inside the opening; no edge
    /// gives an empty rect outside the room.
    /// </summary>
    private static RectF PortalTrigger(Room room, PortalDef p)
    {
        if (p.IsPlaced) return p.Rect!.Value;
        const float t = 14f;
        return p.Edge switch
        {
            PortalEdge.Left => new RectF(0f, p.At, t, p.Size),
            PortalEdge.Right => new RectF(room.W - t, p.At, t, p.Size),
            PortalEdge.Top => new RectF(p.At, 0f, p.Size, t),
            PortalEdge.Bottom => new RectF(p.At, room.H - t, p.Size, t),
            _ => new RectF(-1f, -1f, 0f, 0f)
        };
    }

    /// <summary>
    /// Starts a transition through the first portal the hero may use. The arrival door is ignored
    /// until he steps off it; top openings need speed and doors need Up.
    /// </summary>
    private void CheckPortals(KeyboardState kb)
    {
        // No room or a fade already running means no portal.
        if (_room == null || _fadeDir != 0) return;
        bool upPressed = JustPressed(kb, Keys.Up);

        foreach (var p in _room.Portals)
        {
            bool touching = _player.Intersects(PortalTrigger(_room, p));

            // The door you arrive through is ignored until you leave it.
            if (_arrivalRoomId == _room.Id && _arrivalPortalId == p.Id)
            {
                if (touching) continue;
                _arrivalPortalId = null;
            }

            if (!touching) continue;
            // Top portals need a running jump.
            if (p.Edge == PortalEdge.Top && MathF.Abs(_velocity.X) < AngledJumpMinVX) continue;
            if (p.Kind == PortalKind.Door && !upPressed) continue;
            // Locked portals never open here.
            if (p.Lock != null) continue; // locked portals don't open here

            BeginTransition(p.ToRoom, p.ToPortal);
            return;
        }
    }

    /// <summary>
    /// Records the target and how the hero crossed, then starts fading out.
    /// </summary>
    private void BeginTransition(int room, string portal)
    {
        _pendingRoom = room;
        _pendingPortal = portal;
        _crossedGrounded = IsOnGround();
        _crossedDir = _velocity.X >= 0f ? 1 : -1;
        _fadeDir = 1;
    }

    /// <summary>
    /// Fades 0.15s out, swaps rooms at full black, then 0.15s in.
    /// </summary>
    private void UpdateFade(float dt)
    {
        _fade += _fadeDir * dt / 0.15f;
        if (_fadeDir > 0 && _fade >= 1f)
        {
            _fade = 1f;
            // A missing target room still fades back in, to the same room.
            if (_map != null && _map.Rooms.TryGetValue(_pendingRoom, out var room))
                ActivateRoom(room, room.Portal(_pendingPortal));
            _fadeDir = -1;   // fade back in at the new room
        }
        else if (_fadeDir < 0 && _fade <= 0f)
        {
            _fade = 0f;
            _fadeDir = 0;
        }
    }

    /// <summary>Reload the planet map, then re-enter the current room keeping the player where they stand.</summary>
    private void ReloadRooms()
    {
        // A map that fails to load leaves everything as is.
        var fresh = PlanetMap.Load(_planetName);
        if (fresh == null) return;
        _map = fresh;
        int rid = _room?.Id ?? _map.Start;
        // A room that no longer exists falls back to the start.
        if (!_map.Rooms.ContainsKey(rid)) rid = _map.Start;
        RectF keep = _player;
        ActivateRoom(_map.Rooms[rid], null);
        // The hero keeps his place rather than the re-entry spot.
        _player = keep;
        _spawnPlayer = keep;
    }

    /// <summary>Dev jump between map rooms by id order.</summary>
    private void WarpRoom(int dir)
    {
        // Rooms in id order, wrapping both ways: with ids [1,2,5], stepping back from 1 reaches 5.
        if (_map == null) return;
        var ids = _map.Rooms.Keys.OrderBy(k => k).ToList();
        int i = ids.IndexOf(_room?.Id ?? _map.Start);
        i = (i + dir + ids.Count) % ids.Count;
        ActivateRoom(_map.Rooms[ids[i]], null);
        // A warp also ends any cinematic and restores full health.
        _planetPhase = PlanetPhase.Active;
        _health = MaxHealth;
    }

    /// <summary>
    /// Adds an armed spawn point; the enemy appears later in UpdateSpawns.
    /// </summary>
    private void AddCrawler(float x, float y, float range,
        EnemyKind kind = EnemyKind.Lurker, bool stare = false) =>
        _spawns.Add(new EnemySpawn { X = x, Y = y, Range = range, Kind = kind, Armed = true, Stare = stare });

    /// <summary>
    /// Sets up a boss body and the arena trigger and column on the side of the room's first side
    /// opening.
    /// </summary>
    private void AddBoss(Room room, float x, float y, BossKind kind)
    {
        _bossKind = kind;
        _bossAirborne = false;
        _bossWanderTimer = 0f;
        if (kind == BossKind.Slime)
        {
            _slimePhase = SlimePhase.Crawl;
            _slimeBossHp = SlimeBossHits;
            _slimeTimer = SlimeCrawlTime;
            _slimeSpawnPending = false;
            // The brood only tallies rain blobs; it is not in _drippers, so it never drips.
            _broodDripper = new BlobDripper { X = room.W / 2f, W = 40f, MouthY = 0f, Timer = 9999f };
        }
        else _boss = new BossEncounter();
        // Body belongs to _enemies so weapons hurt it normally.
        _bossBody = new Enemy
        {
            Rect = new RectF(x, y, BossWidth, BossHeight),
            Kind = EnemyKind.Boss,
            State = EnemyState.Walking,
            Health = 1
        };
        // The body joins _enemies, so bullets and contact handle it like any enemy.
        _enemies.Add(_bossBody);
        // The first unplaced left or right portal decides the entry side; with none, left.
        PortalEdge portalEdge = PortalEdge.Left;
        foreach (var p in room.Portals)
            if (!p.IsPlaced && (p.Edge == PortalEdge.Left || p.Edge == PortalEdge.Right)) { portalEdge = p.Edge; break; }
        // For a 1600 wide room entered from the right, the column sits at 1402 and locks once the
        // hero's centre is west of 1300.
        if (portalEdge == PortalEdge.Right)
        {
            _bossColumnX = room.W - BossColumnX - BossColumnW;
            _bossTriggerX = room.W - BossTriggerX;
            _bossTriggerEast = false;
        }
        else
        {
            _bossColumnX = BossColumnX;
            _bossTriggerX = BossTriggerX;
            _bossTriggerEast = true;
        }
        // The slime boss's column hugs the entry wall 10px in.
        if (kind == BossKind.Slime)
            _bossColumnX = portalEdge == PortalEdge.Right ? room.W - BossColumnW - 10f : 10f;
    }
    /// <summary>
    /// Throws ten adds in a ring, 36° apart, each with an extra 520 upward. The first goes right at
    /// 240 and up at 520; thrown poppers start launched.
    /// </summary>
    private void ThrowWave(Enemy from, EnemyKind kind)
    {
        if (from == null) return;
        float cx = from.Rect.X + from.Rect.W / 2f;
        float cy = from.Rect.Y + from.Rect.H / 2f;
        for (int i = 0; i < 10; i++)
        {
            float ang = i / 10f * MathF.PI * 2f;
            _enemies.Add(new Enemy
            {
                Rect = new RectF(cx - EnemyWidth / 2f, cy - EnemyHeight / 2f, EnemyWidth, EnemyHeight),
                VelocityX = MathF.Cos(ang) * 240f,
                VelocityY = MathF.Sin(ang) * 260f - 520f,
                Health = CrawlerHealth, Kind = kind, State = EnemyState.Falling, BossAdd = true,
                Launched = kind == EnemyKind.Popper
            });
        }
    }

    /// <summary>
    /// Drops the boss prize, possibly the planet core, marks the room cleared and boss progress,
    /// and raises the column.
    /// </summary>
    private void RemoveBossBody()
    {
        if (_bossBody == null) return;
        float cx = _bossBody.Rect.X + _bossBody.Rect.W / 2f;
        float cy = _bossBody.Rect.Bottom - 20f;
        _enemies.Remove(_bossBody);
        _bossBody = null;
        // The boss's prize, dropped just above where it stood.
        _groundItems.Add(new GroundItem { Good = RollBossPrize(), X = cx, Y = cy, Prize = true });

        // The core drops with a 1% chance, only when none is in play and every other boss room is
        // cleared.
        if (Trade.PlanetCore(_planetName) is Good core &&
            !PlanetCoreInPlay() &&
            AllOtherBossRoomsCleared() &&
            _rng.NextDouble() < 0.01)
            _groundItems.Add(new GroundItem { Good = core, X = cx + 28f, Y = cy, Prize = true });

        if (_room != null) _bossRoomsCleared.Add(_room.Id);
        if (_bossKind == BossKind.Skitter) _bossDefeated = true;
        if (_bossKind == BossKind.Popper) _popperBossDefeated = true;
        if (_bossColumn != null)
        {
            _bossColumnRaising = true;
        }
    }

    /// <summary>
    /// Rolls the prize from the planet's tables with three random draws.
    /// </summary>
    private Good RollBossPrize()
    {
        var (rare, p) = Trade.PlanetRarePrize(_planetName);
        return BossPrize.RollDrop(Trade.PlanetPrizes(_planetName), Trade.PlanetCritterPages(_planetName),
            rare, p, _rng.NextDouble(), _rng.NextDouble(), _rng.NextDouble());
    }

    /// <summary>
    /// The snake starts at zero height on its base and submerged for 1.1s.
    /// </summary>
    private void AddFireSnake(float x, float baseY)
    {
        _enemies.Add(new Enemy
        {
            Kind = EnemyKind.FireSnake,
            Rect = new RectF(x - FireSnakeW / 2f, baseY, FireSnakeW, 0f),
            Health = FireSnakeHealth, SnakeBaseY = baseY,
            SnakePhase = FireSnakePhase.Submerged, SnakeTimer = 1.1f, SnakeRise = 0f
        });
    }
    /// <summary>
    /// Stores the snake's spot and sets the trigger and a wall-hugging column from the entry side.
    /// </summary>
    private void ArmFireSnakeGate(Room room, float x, float y)
    {
        _fireSnakeX = x;
        _fireSnakeY = y;
        _fireGateArmed = true;
        _fireGatePending = true;
        PortalEdge portalEdge = PortalEdge.Left;
        foreach (var p in room.Portals)
            if (!p.IsPlaced && (p.Edge == PortalEdge.Left || p.Edge == PortalEdge.Right)) { portalEdge = p.Edge; break; }
        if (portalEdge == PortalEdge.Right)
        {
            _bossColumnX = room.W - BossColumnW - 10f;
            _bossTriggerX = room.W - BossTriggerX;
            _bossTriggerEast = false;
        }
        else
        {
            _bossColumnX = 10f;
            _bossTriggerX = BossTriggerX;
            _bossTriggerEast = true;
        }
    }
    /// <summary>
    /// Drops the snake's prize; in a spider room it only advances to waiting for pickup, leaving
    /// the room uncleared.
    /// </summary>
    private void KillFireSnake(Enemy e)
    {
        float cx = e.Rect.X + e.Rect.W/2f;
        float cy = e.SnakeBaseY - 20f;
        _enemies.Remove(e);
        _groundItems.Add(new GroundItem { Good = RollBossPrize(), X = cx, Y = cy, Prize = true });

        // The spider stage returns before the core roll and before marking the room cleared.
        if (_spiderRoom && _spiderStage == SpiderStage.SnakeFight)
        {
            _spiderStage = SpiderStage.AwaitPickup;
            return;
        }

        if (Trade.PlanetCore(_planetName) is Good core &&
            !PlanetCoreInPlay() &&
            AllOtherBossRoomsCleared() &&
            _rng.NextDouble() < 0.01)
            _groundItems.Add(new GroundItem { Good = core, X = cx + 28f, Y = cy, Prize = true });

        if (_room != null) _bossRoomsCleared.Add(_room.Id);
        if (_bossColumn != null)
        {
            _bossColumnRaising = true;
        }
    }
    /// <summary>
    /// Starts the spider's rise at the snake's spot with a zero-height body and locks input.
    /// </summary>
    private void BeginSpiderEmerge()
    {
        _spiderStage = SpiderStage.Emerging;
        _cutsceneLock = true;
        _spiderEmergeT = FireSpiderEmergeTime;
        float bx = _fireSnakeX;
        float by = _fireSnakeY;
        _spider = new Enemy
        {
            Kind = EnemyKind.FireSpider,
            Rect = new RectF(bx - FireSpiderBodyW / 2f, by, FireSpiderBodyW, 0f),
            Health = FireSpiderHealth,
            SnakeBaseY = by, SnakeRise = 0f
        };
        _enemies.Add(_spider);
    }
    /// <summary>
    /// Starts the dark fight: every platform becomes a vertical mover 150px tall, spread in phase
    /// by index.
    /// </summary>
    private void BeginDarkArena()
    {
        _spiderStage = SpiderStage.DarkFight;
        _darkArena = true;
        _spiderShotTimer = FireSpiderShotInterval;
        int n = _platforms.Count;
        for (int i = 0; i < n; i++)
        {
            var pl = _platforms[i];
            float phase = i / (float)n;
            float y0 = pl.Y - 75f;
            _platMovers.Add(new PlatMover
            {
                Index = i, X0 = pl.X, Y0 = y0,
                Move = new MoveSpec { Dx = 0f, Dy = 150f, Speed = 46f, Phase = phase },
                MoveDir = 1, MoveT = phase
            });
            _platforms[i] = new RectF(pl.X, y0 + 150f * phase, pl.W, pl.H);
        }
    }
    /// <summary>
    /// Starts the death bursts over an area around the body, removes the spider, clears the room
    /// and raises the column.
    /// </summary>
    private void KillSpider()
    {
        if (_spider != null)
        {
            var b = _spider.Rect;
            _spiderDeathArea = new RectF(b.X - 90f, b.Y - 60f,
                b.W + 180f, b.H + 130f);
            for (int i = 0; i < 6; i++)
            {
                float px = _spiderDeathArea.X + (float)_rng.NextDouble() * _spiderDeathArea.W;
                float py = _spiderDeathArea.Y + (float)_rng.NextDouble() * _spiderDeathArea.H;
                _boulderPoofs.Add(new BoulderPoof { X = px, Y = py });
            }
            _spiderDeathBurst = 0.9f;
            _spiderBurstTick = 0f;
            _enemies.Remove(_spider);
        }
        _spider = null;
        _spiderStage = SpiderStage.Done;
        _darkArena = false;
        if (_room != null) _bossRoomsCleared.Add(_room.Id);
        if (_bossColumn != null)
        {
            _bossColumnRaising = true;
        }
    }
    /// <summary>
    /// Runs the spider's current stage: toss, rise, reposition, or wander, leg steps and volleys.
    /// </summary>
    private void UpdateFireSpider(Enemy e, float dt)
    {
        // Hit flash counts down here as well as in the main loop.
        if (e.HitFlash > 0f) e.HitFlash -= dt;
        if (_spiderThrow)
        {
            UpdateSpiderThrow(dt);
            return;
        }
        float playerCx = _player.X + _player.W/2f;
        float spiderCx = e.Rect.X + e.Rect.W/2f;
        // Only the sign matters; it turns the eyes toward the hero.
        e.VelocityX = playerCx >= spiderCx ? 1f : -1f;

        // The body grows upward from its base as SnakeRise goes 0 to 1.
        if (_spiderStage == SpiderStage.Emerging)
        {
            _spiderEmergeT -= dt;
            e.SnakeRise = 1f - MathHelper.Clamp(_spiderEmergeT / FireSpiderEmergeTime, 0f, 1f);
            float h = e.SnakeRise * FireSpiderBodyH;
            e.Rect = new RectF(e.Rect.X, e.SnakeBaseY - h, FireSpiderBodyW, h);
            if (_spiderEmergeT <= 0f)
            {
                e.SnakeRise = 1f;
                e.Rect = new RectF(e.Rect.X, e.SnakeBaseY - FireSpiderBodyH, FireSpiderBodyW, FireSpiderBodyH);
                // Rising onto him is the opener: he tags you on the way up.
                SpiderHitHero();
                // The rise tags the hero, darkens the arena, then tosses him unless that hit
                // killed him.
                BeginDarkArena();
                if (_health > 0) BeginSpiderThrow();
                else _cutsceneLock = false;
            }
            return;
        }
        // In the dark fight the spider wanders, steps its legs and fires three random fireballs
        // every 2.1s.
        if (_spiderStage == SpiderStage.DarkFight)
        {
            if (_spiderMoving)
            {
                UpdateSpiderReposition(dt);
                return;
            }
            WanderSpider(e, dt);
            UpdateSpiderLegs(e, dt);
            _spiderShotTimer -= dt;
            if (_spiderShotTimer <= 0f)
            {
                _spiderShotTimer = FireSpiderShotInterval;
                float fx = e.Rect.X + e.Rect.W/2f;
                float fy = e.Rect.Y + e.Rect.H/2f;
                // Omnidirectional: a few fireballs in random directions from the body centre.
                for (int s = 0; s < FireSpiderShots; s++)
                {
                    float ang = (float)(_rng.NextDouble() * Math.PI * 2.0);
                    ShootFireball(fx, fy, MathF.Cos(ang), MathF.Sin(ang), FireballRange);
                }
            }
        }
    }
    /// <summary>
    /// One damage without knockback.
    /// </summary>
    private void SpiderHitHero()
    {
        if (_invulnTimer > 0f) return;
        _health--;
        _invulnTimer = InvulnTime;
        _isJumping = false;
        if (_health <= 0) BeginDeath();
    }
    /// <summary>
    /// Tosses the hero onto the last platform; with no platforms the cutscene just ends.
    /// </summary>
    private void BeginSpiderThrow()
    {
        if (_platforms.Count <= 0) { _cutsceneLock = false; return; }
        _throwFrom = new Vector2(_player.X, _player.Y);
        _throwT = 0f;
        _spiderThrow = true;
        _velocity = Vector2.Zero;
    }
    /// <summary>
    /// Smoothstep-eased slide to the last platform. When it ends, input returns with 0.6s grace and
    /// the spider moves to its corner.
    /// </summary>
    private void UpdateSpiderThrow(float dt)
    {
        _throwT = MathF.Min(1f, _throwT + dt / FireSpiderThrowTime);
        float t = _throwT * _throwT * (3f - 2f * _throwT);
        int n = _platforms.Count;
        // The last platform's position is read each frame, so a mover shifts the target.
        var pl = _platforms[n - 1];
        var dest = new Vector2(pl.X + pl.W / 2f - PlayerWidth / 2f, pl.Y - PlayerHeight);
        var cur = Vector2.Lerp(_throwFrom, dest, t);
        _player = new RectF(cur.X, cur.Y, PlayerWidth, PlayerHeight);
        _velocity = Vector2.Zero;
        if (_throwT >= 1f)
        {
            _spiderThrow = false;
            _cutsceneLock = false;
            _invulnTimer = 0.6f;
            BeginSpiderReposition();
        }
    }
    /// <summary>
    /// Starts the 0.55s move of the spider to its corner.
    /// </summary>
    private void BeginSpiderReposition()
    {
        if (_spider == null) return;
        _spiderMoveFrom = new Vector2(_spider.Rect.X, _spider.Rect.Y);
        _spiderMoveT = 0f;
        _spiderMoving = true;
    }
    /// <summary>
    /// Smoothstep move to the corner, then it picks a wander target and plants its feet.
    /// </summary>
    private void UpdateSpiderReposition(float dt)
    {
        if (_spider == null) { _spiderMoving = false; return; }
        _spiderMoveT = MathF.Min(1f, _spiderMoveT + dt / 0.55f);
        float t = _spiderMoveT * _spiderMoveT * (3f - 2f * _spiderMoveT);
        var dest = new Vector2(FireSpiderCornerX, FireSpiderTopY);
        var cur = Vector2.Lerp(_spiderMoveFrom, dest, t);
        _spider.Rect = new RectF(cur.X, cur.Y, FireSpiderBodyW, FireSpiderBodyH);
        if (_spiderMoveT >= 1f)
        {
            _spiderMoving = false;
            PickSpiderTarget();
            SeedSpiderFeet(_spider);
        }
    }

    // Hub the legs radiate from — upper-center of the abdomen/thorax.
    private static Vector2 SpiderHub(RectF r)
        => new Vector2(r.X + r.W / 2f, r.Y + r.H * 0.42f);

    /// <summary>
    /// Tests each leg as two segments, hip to a raised knee to the foot, against the hero's box
    /// grown by 8px.
    /// </summary>
    private bool HeroTouchingSpiderLegs(Enemy e)
    {
        if (_spiderFeet == null) return false;
        var hub = SpiderHub(e.Rect);
        var box = new RectF(_player.X - 8f, _player.Y - 8f, _player.W + 16f, _player.H + 16f);
        for (int i = 0; i < FireSpiderLegs && i < _spiderFeet.Length; i++)
        {
            float ang = LegAngle(i);
            var knee = hub + new Vector2(MathF.Cos(ang), MathF.Sin(ang)) * 16f;
            var foot = _spiderFeet[i];
            // Sample each leg as knee→knee-high→foot.
            var kneeHigh = new Vector2((knee.X + foot.X) * 0.5f, (knee.Y + foot.Y) * 0.5f - 26f);
            // The raised point sits 26px above the middle of knee and foot.
            if (SegmentHitsBox(knee, kneeHigh, box) || SegmentHitsBox(kneeHigh, foot, box)) return true;
        }
        return false;
    }

    // True when any of seven evenly spaced points on the segment lies inside the box.
    private static bool SegmentHitsBox(Vector2 a, Vector2 b, RectF box)
    {
        // Seven samples, ends included.
        for (int s = 0; s <= 6; s++)
        {
            var p = Vector2.Lerp(a, b, s / 6f);
            if (p.X >= box.X && p.X <= box.Right && p.Y >= box.Y && p.Y <= box.Bottom) return true;
        }
        return false;
    }

    // Outward angle for leg i: alternating left/right, fanned out from near-horizontal.
    private static float LegAngle(int i)
    {
        // Odd legs go right and even legs left, four left and three right. Pairs fan from 0.15 to
        // 1.15 radians; with y down the left legs point down-left.
        bool right = (i % 2) != 0;
        int pair = i / 2;
        float up = MathHelper.Lerp(0.15f, 1.15f, pair / 3f);
        return right ? up : MathF.PI - up;
    }

    /// <summary>
    /// Roam box: the visible view inset 20px, kept inside the room inset 12px. An empty range
    /// collapses to its minimum.
    /// </summary>
    private void SpiderRoamBounds(out float minX, out float maxX, out float minY, out float maxY)
    {
        // Wander inside the current 800x480 viewport.
        minX = MathF.Max(CameraLeft() + 20f, 12f);
        maxX = MathF.Min(CameraLeft() + Width - FireSpiderBodyW - 20f, RoomW - FireSpiderBodyW - 12f);
        minY = MathF.Max(CameraTop() + 20f, 12f);
        maxY = MathF.Min(CameraTop() + Height - FireSpiderBodyH - 20f, RoomH - FireSpiderBodyH - 12f);
        if (maxX < minX) maxX = minX;
        if (maxY < minY) maxY = minY;
    }
    /// <summary>
    /// A random point in the roam box, with 4s to reach it.
    /// </summary>
    private void PickSpiderTarget()
    {
        SpiderRoamBounds(out float minX, out float maxX, out float minY, out float maxY);
        float tx = minX + (float)_rng.NextDouble() * (maxX - minX);
        float ty = minY + (float)_rng.NextDouble() * (maxY - minY);
        _spiderTarget = new Vector2(tx, ty);
        // 4s per target, then re-pick.
        _spiderDirTimer = 4f;
    }
    /// <summary>
    /// Plants every foot 133px out along its leg angle.
    /// </summary>
    private void SeedSpiderFeet(Enemy e)
    {
        _spiderFeet = new Vector2[FireSpiderLegs];
        var hub = SpiderHub(e.Rect);
        float len = 133f;
        for (int i = 0; i < FireSpiderLegs; i++)
        {
            float ang = LegAngle(i);
            _spiderFeet[i] = hub + new Vector2(MathF.Cos(ang), MathF.Sin(ang)) * len;
        }
    }
    /// <summary>
    /// The spider steps toward the target at 120px/s and re-picks on arrival (within 6px) or
    /// timeout.
    /// </summary>
    private void WanderSpider(Enemy e, float dt)
    {
        _spiderDirTimer -= dt;
        var cur = new Vector2(e.Rect.X, e.Rect.Y);
        var toTarget = _spiderTarget - cur;
        float dist = toTarget.Length();
        if (dist < 6f || _spiderDirTimer <= 0f)
        {
            PickSpiderTarget();
            toTarget = _spiderTarget - cur;
            dist = toTarget.Length();
        }
        // The unit direction is stored in the velocity, which the legs use as a lead.
        var dir = dist > 0.001f ? toTarget / dist : Vector2.Zero;
        e.VelocityX = dir.X;
        e.VelocityY = dir.Y;
        // Step toward the target, landing exactly on it, clamped to the room.
        float step = FireSpiderSpeed * dt;
        // The last step lands exactly on the target.
        var next = dist <= step ? _spiderTarget : cur + dir * step;
        next.X = MathHelper.Clamp(next.X, 12f, RoomW - FireSpiderBodyW - 12f);
        next.Y = MathHelper.Clamp(next.Y, 12f, RoomH - FireSpiderBodyH - 12f);
        e.Rect = new RectF(next.X, next.Y, FireSpiderBodyW, FireSpiderBodyH);
    }

    // Steps the spider's feet toward plant points around its hub, leading with its velocity.
    void UpdateSpiderLegs(Enemy e, float dt)
    {
        // Feet are seeded if the dark fight started without them.
        if (_spiderFeet == null) SeedSpiderFeet(e);
        _spiderGait += dt;

        Vector2 hub = SpiderHub(e.Rect);
        Vector2 bodyLead = new(e.VelocityX, e.VelocityY);
        bodyLead *= 26f;
        const float legReach = 133f;
        for (int i = 0; i < FireSpiderLegs; i++)
        {
            float baseAng = LegAngle(i);
            Vector2 plant = hub + new Vector2(MathF.Cos(baseAng), MathF.Sin(baseAng)) * legReach
                + bodyLead;
            // Alternating gait — a foot only steps when it falls well behind
            // and it's "its" beat.
            bool myBeat = (_spiderGait * 2.2f + i % 2 * 0.5f) % 1f < 0.5f;
            // A foot moves only on its beat and only when more than 24px from its plant; odd legs'
            // beats are offset by half a cycle.
            if (myBeat && Vector2.Distance(_spiderFeet[i], plant) > 24f)
                _spiderFeet[i] = Vector2.Lerp(_spiderFeet[i], plant,
                    MathF.Min(1f, dt * 14f));
        }
    }

    // Standing on the ground with no platform underfoot.
    bool HeroOnBlackFloor()
    {
        // Checks for a platform under the hero's feet; grounded with none means standing on the
        // black floor.
        if (!IsOnGround()) return false;
        var surfaces = new List<Collision.Surface>();
        for (int i = 0, n = _platforms.Count; i < n; i++)
            surfaces.Add(Collision.Surface.Ledge(_platforms[i]));
        int under = Collision.Support(_player, surfaces, grounded: true, LandStep);
        return under < 0;
    }

    // The Volcano Core drop waits until every *other* boss room is cleared.
    bool AllOtherBossRoomsCleared()
    {
        // Only bigskitter, bigpopper, bigslime and bigfiresnake spawns mark a room as a boss room.
        if (_map == null || _room == null) return false;
        foreach (Room room in _map.Rooms.Values)
        {
            if (room.Id == _room.Id) continue;
            bool hasBoss = false;
            foreach (EnemySpec es in room.Enemies)
            {
                string ty = es.Type;
                if (ty == "bigskitter" || ty == "bigpopper" || ty == "bigslime" || ty == "bigfiresnake")
                    hasBoss = true;
            }
            // A boss room the hero hasn't cleared yet keeps the way shut.
            if (hasBoss && !_bossRoomsCleared.Contains(room.Id)) return false;
        }
        return true;
    }

    // True while a planet core is in play — carried, or lying where one dropped.
    bool PlanetCoreInPlay()
    {
        // A core held by the pilot or lying on the ground counts.
        if (_pilot != null && _pilot.AnyPlanetCoreHeld()) return true;
        foreach (GroundItem gi in _groundItems)
            if (Trade.PlanetCoreGoods.Contains(gi.Good)) return true;
        return false;
    }

    Enemy MakeCrawler(EnemySpawn sp)
    {
        // A creeper stands on the host platform under its spawn, and starts spinning in a random
        // direction.
        if (sp.Kind == EnemyKind.Creeper)
        {
            // A creeper sits on the platform found under its spawn point.
            float feetY = sp.Y + EnemyHeight + 2f;
            // The feet are taken 2px below the body so a spawn resting on a platform finds it.
            RectF host = HostPlatformFor(sp.X + EnemyWidth / 2f, feetY);
            return new Enemy { Rect = new RectF(sp.X, host.Y - EnemyHeight, EnemyWidth, EnemyHeight),
                Health = CrawlerHealth,
                State = EnemyState.Walking, Kind = EnemyKind.Creeper, Surface = Surface.Floor,
                Host = host, Spawn = sp, SpinAngle = 0f,
                Spin = _rng.NextDouble() < 0.5 ? -1 : 1,
                DirTimer = CreeperDirMin + (float)_rng.NextDouble() * (CreeperDirMax - CreeperDirMin) };
        }
        // An Emberfang starts falling so it attaches to the first surface it meets.
        if (sp.Kind == EnemyKind.Emberfang)
        {
            return new Enemy { Rect = new RectF(sp.X, sp.Y, EmberfangW, EmberfangH),
                Health = EmberfangHealth,
                State = EnemyState.Falling, Kind = EnemyKind.Emberfang,
                Surface = Surface.Floor, Spawn = sp, SpinAngle = 0f };
        }
        // Others walk off in a random direction with their own crawl length.
        float v = (_rng.NextDouble() < 0.5 ? -1 : 1) * EnemySpeed;
        return new Enemy { Rect = new RectF(sp.X, sp.Y, EnemyWidth, EnemyHeight), VelocityX = v,
            Health = sp.Kind == EnemyKind.Flicker ? FlickerHealth : CrawlerHealth,
            State = EnemyState.Walking, Spawn = sp, Kind = sp.Kind, Surface = Surface.Floor,
            Stare = sp.Stare,
            CrawlLeft = EnemyAi.CrawlDistance(_rng.NextDouble()),
        };
    }

    // The platform a creeper clings to: the nearest platform top spanning cx
    // that lies below feetY or at most one body height above it. Falls back
    // to the first platform.
    RectF HostPlatformFor(float cx, float feetY)
    {
        // With no platforms the fallback is a 1px rect at the room bottom.
        RectF best = _platforms.Count > 0 ? _platforms[0] : new RectF(0, RoomH, 1, 1);
        float bestGap = float.MaxValue;
        for (int i = 0; i < _platforms.Count; i++)
        {
            RectF r = _platforms[i];
            if (cx < r.X || cx > r.Right) continue;
            float gap = r.Y - feetY;
            // Platforms up to one body height above the feet still count. With feet at 200, a top
            // at 190 (gap -10) beats one at 300 (gap 100).
            if (gap >= -EnemyHeight && gap < bestGap) { bestGap = gap; best = r; }
        }
        return best;
    }

    void KillEnemy(int index)
    {
        // Removes an enemy and rolls its drop. The spawn, the boss's add count and the brood are
        // told first.
        Enemy e = _enemies[index];
        if (e.Spawn != null) e.Spawn.Live = null;
        // A boss's add reports its death to the boss.
        if (e.BossAdd && _boss != null) _boss.OnAddKilled();
        // A killed blob takes its own count off its dripper's brood.
        if (_blobDrippers.TryGetValue(e, out BlobDripper? sac))
        {
            sac.ChildrenAlive--;
            _blobDrippers.Remove(e);
        }
        _enemies.RemoveAt(index);
        // Each kind rolls its own table; unknown kinds use the default.
        Good? drop = e.Kind switch
        {
            EnemyKind.Creeper => DropTable.RollCreeperKill(_rng.NextDouble()),
            EnemyKind.Blob => DropTable.RollOozer(_rng.NextDouble()),
            EnemyKind.Lurker => DropTable.RollLurker(_rng.NextDouble()),
            EnemyKind.Skitter => DropTable.RollSkitter(_rng.NextDouble()),
            EnemyKind.Popper => DropTable.RollPopper(_rng.NextDouble()),
            EnemyKind.Flicker => DropTable.RollFlickerKill(_rng.NextDouble()),
            EnemyKind.Scorcher => DropTable.RollScorcherKill(_rng.NextDouble()),
            EnemyKind.Emberfang => DropTable.RollEmberfangKill(_rng.NextDouble()),
            _ => DropTable.RollDefault(_rng.NextDouble()),
        };
        if (drop.HasValue)
        {
            Good prize = drop.Value;
            // A critter page becomes a permanent prize cube instead of a timed drop.
            bool critterPage = ItemActions.IsCritterPage(prize);
            _groundItems.Add(new GroundItem
            {
                Good = prize,
                X = e.Rect.X + e.Rect.W / 2f,
                Y = e.Rect.Y + e.Rect.H / 2f,
                Life = critterPage ? 0f : GroundItemLife,
                Prize = critterPage,
            });
        }
    }

    /// <summary>
    /// Pickup box: 20px for prizes, 12px for normal drops.
    /// </summary>
    static RectF GroundItemRect(GroundItem gi)
    {
        float s = gi.Prize ? PrizeCubeSize : GroundItemSize;
        return new RectF(gi.X - s / 2f, gi.Y - s / 2f, s, s);
    }

    /// <summary>
    /// Draws a prize cube whose face flickers with the bob phase, with the good's colour inside.
    /// </summary>
    void DrawPrizeCube(GroundItem gi, float y)
    {
        float s = PrizeCubeSize;
        var r = new RectF(gi.X - s / 2f, y - s / 2f, s, s);
        // Spinning-cube stand-in: front face flickers with the bob phase.
        Color face = ((int)(gi.Bob * 2f) % 2 == 0)
            ? new Color(245, 248, 255) : new Color(170, 178, 196);
        r.Draw(_spriteBatch, _pixel, face);
        new RectF(r.X + 2, r.Y + 2, s - 4, s - 4).Draw(_spriteBatch, _pixel, new Color(40, 56, 80));
        new RectF(gi.X - 4, y - 4, 8, 8).Draw(_spriteBatch, _pixel, InventoryScreen.GoodColor(gi.Good));
        new RectF(gi.X - 3, y - 3, 3, 2).Draw(_spriteBatch, _pixel, new Color(235, 240, 255));
    }

    /// <summary>
    /// Food heals one point when health is not full and is not stored. Anything else goes into the
    /// backpack; a prize also shows the toast.
    /// </summary>
    bool TryCollect(GroundItem gi)
    {
        // Food tops up the health bar when it isn't full.
        if (gi.Good == Good.Food && _health < MaxHealth)
        {
            _health = Math.Min(MaxHealth, _health + 1);
            return true;
        }
        // A zero result means the backpack is full and the drop stays.
        if (_pilot.Backpack.Add(gi.Good, 1) > 0)
        {
            _pilot.Save();
            if (gi.Prize)
            {
                _receivedText = "RECEIVED " + Trade.Label(gi.Good);
                _receivedTimer = ReceivedMsgTime;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when the spawn point, or its live enemy, is within 400px of the visible width.
    /// </summary>
    bool SpawnInRange(EnemySpawn sp)
    {
        float left = sp.Live?.Rect.X ?? sp.X;
        float right = (sp.Live?.Rect.Right ?? sp.X + EnemyWidth);
        float camLeft = CameraLeft();
        const float Margin = 400f;
        return right >= camLeft - Margin && left <= camLeft + Width + Margin;
    }

    /// <summary>
    /// Squared distance from the hero's centre against 420²; no square root is taken.
    /// </summary>
    bool SpawnPointSafe(EnemySpawn sp)
    {
        float dx = sp.X + EnemyWidth / 2f - (_player.X + _player.W / 2f);
        float dy = sp.Y + EnemyHeight / 2f - (_player.Y + _player.H / 2f);
        return dx * dx + dy * dy >= SafeSpawnDist * SafeSpawnDist;
    }

    /// <summary>
    /// Out of range, the live enemy is removed and the spawn re-armed. In range,
    /// EnemyAi.ShouldSpawn decides from the live, armed, spawned-before and safe flags.
    /// </summary>
    void UpdateSpawns()
    {
        foreach (EnemySpawn sp in _spawns)
        {
            if (!SpawnInRange(sp))
            {
                // Out of range: the live enemy is dropped and the spawn re-armed.
                if (sp.Live != null)
                {
                    _enemies.Remove(sp.Live);
                    sp.Live = null;
                }
                sp.Armed = true;
            }
            else if (EnemyAi.ShouldSpawn(sp.Live != null, sp.Armed, sp.HasSpawned,
                     SpawnPointSafe(sp)))
            {
                sp.Live = MakeCrawler(sp);
                sp.HasSpawned = true;
                _enemies.Add(sp.Live);
                sp.Armed = false;
            }
        }
    }

    /// <summary>
    /// Ground reaches the room bottom, columns are taller than wide, ceilings touch the top.
    /// </summary>
    bool IsGround(RectF p) => p.Bottom >= RoomH - 1f;
    bool IsColumn(RectF p) => p.H > p.W;
    bool IsCeiling(RectF p) => p.Y <= 0f;

    /// <summary>
    /// Height of the first ground platform, or 40 when there is none.
    /// </summary>
    float GroundHeight()
    {
        foreach (RectF p in _platforms)
            if (IsGround(p)) return p.H;
        return 40f;
    }

    /// <summary>
    /// Which door pieces are included: move-Y leaves out the side slabs, move-X leaves out the
    /// floor slabs, All and Point include both.
    /// </summary>
    enum Solid { All, MoveX, MoveY, Point }

    /// <summary>
    /// Walks the solid rect lists lazily, in order, each time it is enumerated. Lands and wall
    /// ledges are not included.
    /// </summary>
    IEnumerable<RectF> SolidRects(Solid use)
    {
        foreach (RectF p in _platforms) yield return p;
        foreach (RectF p in _tubeSolids) yield return p;
        foreach (RectF p in _borders) yield return p;
        foreach (RectF p in _chimneyWalls) yield return p;
        foreach (RectF p in _sideWalls) yield return p;
        if (ShipSolid()) yield return _ship;
        if (_bossColumn is RectF bc && _bossColumnDrop >= 1f) yield return bc;
        if (use != Solid.MoveY)
            foreach (RectF p in _doorWallsX) yield return p;
        if (use != Solid.MoveX)
            foreach (RectF p in _doorFloorsY) yield return p;
    }

    // True when (x, y) sits inside some loaded land mass's row span.
    bool LandSolidAt(float x, float y)
    {
        // Inside a land when x is over it and y lies between its surface and underside at x.
        foreach (LandMass lm in _lands)
            if (x >= lm.X && x <= lm.X + lm.W && y >= lm.SurfaceAt(x) && y <= lm.BottomAt(x))
                return true;
        return false;
    }

    // A shot stops on any solid, a wall ledge, or a land mass at its centre.
    bool BulletBlocked(RectF box)
    {
        // Bullets stop on solids (both door kinds), wall ledges, or a land at their centre.
        foreach (RectF r in SolidRects(Solid.Point))
            if (box.Intersects(r)) return true;
        foreach (RectF r in _wallLedges)
            if (box.Intersects(r)) return true;
        return LandSolidAt(box.X + box.W / 2f, box.Y + box.H / 2f);
    }

    // Highest non-ceiling land surface at x that lies at or below head;
    // float.MaxValue when there is none.
    float LandTopAt(float x, float head)
    {
        // The highest land surface under x that is not above head.
        float best = float.MaxValue;
        foreach (LandMass lm in _lands)
        {
            if (lm.Ceiling || x < lm.X || x > lm.X + lm.W) continue;
            float s = lm.SurfaceAt(x);
            if (s >= head && s < best) best = s;
        }
        return best;
    }

    // Lowest non-grounded land underside at x that lies above feet;
    // float.MinValue when there is none.
    float LandUndersideBelow(float x, float feet)
    {
        // The lowest underside at x that is still above feet, among lands not sitting on the
        // ground.
        float best = float.MinValue;
        foreach (LandMass lm in _lands)
        {
            if (lm.Grounded || x < lm.X || x > lm.X + lm.W) continue;
            float b = lm.BottomAt(x);
            if (b < feet) best = Math.Max(best, b);
        }
        return best;
    }

    // True when box overlaps a solid, a wall ledge, or a non-grounded land
    // mass at its centre column.
    bool OverheadBlocked(RectF box)
    {
        // Move-Y solids and ledges, then lands hanging over the box's centre column.
        foreach (RectF r in SolidRects(Solid.MoveY))
            if (box.Intersects(r)) return true;
        foreach (RectF r in _wallLedges)
            if (box.Intersects(r)) return true;
        float cx = box.X + box.W / 2f;
        foreach (LandMass lm in _lands)
            if (!lm.Grounded && cx >= lm.X && cx <= lm.X + lm.W
                && box.Y < lm.BottomAt(cx) && box.Bottom > lm.SurfaceAt(cx))
                return true;
        return false;
    }

    // The deepest ceiling-mass underside hanging over x; 140 when there is none.
    float CeilingUndersideAt(float x)
    {
        // Where blobs drip from: the lowest ceiling underside at x, or 140 with no ceiling there.
        float best = float.MinValue;
        foreach (LandMass lm in _lands)
            if (lm.Ceiling && x >= lm.X && x <= lm.X + lm.W)
                best = Math.Max(best, lm.BottomAt(x));
        return best > float.MinValue ? best : 140f;
    }

    // Top of the ground at x: the highest non-ceiling land surface or ground
    // platform there; falls back to the first platform.
    float GroundTopAt(float x)
    {
        // Land surfaces and ground platform tops are compared, and the highest (smallest Y) wins.
        float top = float.MaxValue;
        foreach (LandMass lm in _lands)
        {
            if (lm.Ceiling || x < lm.X || x > lm.X + lm.W) continue;
            top = MathF.Min(top, lm.SurfaceAt(x));
        }
        foreach (RectF p in _platforms)
            if (IsGround(p) && x >= p.X && x <= p.Right) top = MathF.Min(top, p.Y);
        if (top < float.MaxValue) return top;
        // With neither, the first platform's top, or 40px above the bottom in an empty room.
        return _platforms.Count > 0 ? _platforms[0].Y : RoomH - 40f;
    }

    // Floor inside a pit at x: the first non-ceiling land surface there,
    // clamped to the pit, else the pit's own bottom.
    float GooFloorAt(float x, RectF pit)
    {
        // The first land over x sets the floor, clamped inside the pit.
        foreach (LandMass lm in _lands)
        {
            if (lm.Ceiling || x < lm.X || x > lm.X + lm.W) continue;
            return MathHelper.Clamp(lm.SurfaceAt(x), pit.Y, pit.Bottom);
        }
        return pit.Bottom;
    }

    /// <summary>
    /// Lava uses the same floor rule as goo.
    /// </summary>
    float LavaFloorAt(float x, RectF pit) => GooFloorAt(x, pit);

    /// <summary>
    /// Rebakes the four surface textures. Their heights fit the deepest platform of each kind, at
    /// least 1px.
    /// </summary>
    void BakeSurfaceTextures(int seed)
    {
        int pd = 1, cd = 1, cly = 1; // floor / ledge, wall column, ceiling depths
        foreach (RectF p in _platforms)
        {
            if (IsGround(p)) continue;
            if (IsCeiling(p)) cly = Math.Max(cly, (int)p.H);
            else if (IsColumn(p)) cd = Math.Max(cd, (int)p.H);
            else pd = Math.Max(pd, (int)p.H);
        }
        _groundTex?.Dispose();
        _platformTex?.Dispose();
        _columnTex?.Dispose();
        _ceilingTex?.Dispose();
        // All are RoomW wide so they can be sampled at world X.
        _groundTex = BakeTerrainTexture(_groundColor, RoomW, (int)GroundHeight(), seed);
        _platformTex = BakeTerrainTexture(_platformColor, RoomW, pd, seed + 101);
        _columnTex = BakeBarkTexture(_groundColor, RoomW, cd, seed + 211);
        _ceilingTex = BakeTerrainTexture(_groundColor, RoomW, cly, seed + 307);
    }

    /// <summary>
    /// Disposes old land textures before baking the room's.
    /// </summary>
    void BuildLands(Room room)
    {
        foreach (LandMass land in _lands) land.Tex?.Dispose();
        _lands.Clear();
        foreach (LandSpec spec in room.Lands) _lands.Add(BakeLand(spec));
    }

    /// <summary>
    /// Linear scan of the movers for this platform index.
    /// </summary>
    bool IsMovingPlatform(int i)
    {
        foreach (PlatMover m in _platMovers)
            if (m.Index == i) return true;
        return false;
    }

    // Platform motion each frame: oscillate along platdef's move=dx;dy;speed.
    // The hero and riding enemies are found through Collision.Support and
    // carried along. When a mover meets a wall it turns around rather than
    // pushing in; when the *hero* is in the way the hero is pushed aside.
    void UpdateMovers(float dt)
    {
        // Finds what the hero and enemies stand on before anything moves, so riders are carried by
        // this frame's step.
        bool grounded = IsOnGround();
        var heroSurfaces = new List<Collision.Surface>();
        var riders = new List<object>();
        foreach (PlatMover m in _platMovers)
        {
            heroSurfaces.Add(Collision.Surface.Ledge(_platforms[m.Index]));
            riders.Add(m);
        }
        foreach (LandMass lm in _landMovers)
        {
            heroSurfaces.Add(Collision.Surface.Land(lm));
            riders.Add(lm);
        }
        // Surfaces and riders are filled in the same order, so a support index picks its rider.
        int rideIdx = Collision.Support(_player, heroSurfaces, grounded, LandStep);
        object? riding = rideIdx >= 0 ? riders[rideIdx] : null;
        // Only grounded flickers, lurkers and poppers ride.
        foreach (Enemy e in _enemies)
        {
            e.RideMover = null;
            if (e.Route != null) continue;
            if (e.State == EnemyState.Falling) continue; // a launch leaves the belt
            if (e.Kind != EnemyKind.Flicker && e.Kind != EnemyKind.Lurker && e.Kind != EnemyKind.Popper) continue;
            int under = Collision.Support(e.Rect, heroSurfaces, grounded: true, LandStep);
            if (under >= 0) e.RideMover = riders[under];
        }
        foreach (PlatMover m in _platMovers)
        {
            RectF old = _platforms[m.Index];
            // Pure vertical movers follow a 0..1 timeline and bounce at its ends.
            if (m.Move.Dy != 0 && m.Move.Dx == 0)
            {
                // Pure vertical belts follow their MoveT timeline between the
                // two ends rather than integrating position.
                m.MoveT += m.Move.Speed * dt / Math.Abs(m.Move.Dy) * m.MoveDir;
                // MoveT grows by Speed·dt/|Dy|; with Dy 150 and speed 46 one end-to-end pass takes
                // about 3.3s.
                if (m.MoveT >= 1f) { m.MoveT = 1f; m.MoveDir = -1; }
                else if (m.MoveT <= 0f) { m.MoveT = 0f; m.MoveDir = 1; }
                float oy = m.Y0 + m.Move.Dy * m.MoveT;
                float dy = oy - old.Y;
                _platforms[m.Index] = new RectF(old.X, oy, old.W, old.H);
                // The hero riding it moves by the same dy.
                if (riding == m) _player.Y += dy;
                if (dy != 0f) CarryRidersY(m, dy);
                continue;
            }
            // Horizontal movers step, and reverse without stepping when blocked.
            float step = m.Move.Speed * dt * m.MoveDir;
            var next = new RectF(old.X + step, old.Y, old.W, old.H);
            if (step != 0f && MoverBlockedX(old, next, m.Index, null))
            {
                m.MoveDir = -m.MoveDir;
                step = 0f;
            }
            _platforms[m.Index] = new RectF(old.X + step, old.Y, old.W, old.H);
            // A rider is carried; anyone else in the way is pushed.
            if (riding == m) _player.X += step;
            else if (step != 0f) PushHeroOffMover(Collision.Surface.Ledge(_platforms[m.Index], step), step);
            if (step != 0f) CarryRiders(m, step);
        }
        // Moving lands step the same way, using the land's current rect.
        foreach (LandMass lm in _landMovers)
        {
            float step = lm.Move.Speed * dt * lm.MoveDir;
            // The land's rect comes from its texture height and current vertical offset.
            var oldRect = new RectF(lm.X, lm.Pos.Y + lm.OffY, lm.W, lm.Tex.Height);
            var next = new RectF(lm.X + step, oldRect.Y, oldRect.W, oldRect.H);
            if (step != 0f && MoverBlockedX(oldRect, next, -1, lm))
            {
                lm.MoveDir = -lm.MoveDir;
                step = 0f;
            }
            lm.X += step;
            if (riding == lm) _player.X += step;
            else if (step != 0f) PushHeroOffMover(Collision.Surface.Land(lm, step), step);
            if (step != 0f) CarryRiders(lm, step);
        }
    }

    // Enemies riding a mover move along with it.
    void CarryRidersY(object mover, float step)
    {
        // Enemies recorded as riding this mover move with it.
        foreach (Enemy r in _enemies)
            if (r.RideMover == mover) r.Rect.Y += step;
    }

    void CarryRiders(object mover, float step)
    {
        foreach (Enemy r in _enemies)
            if (r.RideMover == mover) r.Rect.X += step;
    }

    // Pushes the hero aside by a mover, then parks him against the face of
    // any solid the push would have moved him into.
    void PushHeroOffMover(Collision.Surface mover, float step)
    {
        // Collision.MoverPush shoves the hero; any solid he was pushed into stops him at its face,
        // and he stays inside the room.
        float startX = _player.X;
        Collision.MoverPush(ref _player, mover, step, LandStep);
        if (_player.X == startX) return;
        float target = _player.X;
        var prev = _player;
        prev.X = startX;
        foreach (RectF r in SolidRects(Solid.MoveX))
            if (!prev.Intersects(r) && _player.Intersects(r))
                target = step > 0f ? Math.Min(target, r.X - _player.W) : Math.Max(target, r.Right);
        _player.X = MathHelper.Clamp(target, 0f, RoomW - _player.W);
    }

    // A belt stops dead at the room edges, walls, other platforms and floating
    // land masses (ignoring anything it's currently overlapping, so it can
    // always back off a wall it's bedded into).
    bool MoverBlockedX(RectF cur, RectF next, int selfPlat, LandMass? selfLand)
    {
        // Blocked only when moving further past a room edge; a mover already outside can come
        // back.
        if ((next.X < 0f && next.X < cur.X) || (next.Right > RoomW && next.Right > cur.Right))
            return true;
        // Only solids the mover does not overlap now count, so one bedded in can back out.
        foreach (RectF w in _sideWalls)
            if (next.Intersects(w) && !cur.Intersects(w)) return true;
        for (int i = 0; i < _platforms.Count; i++)
            if (i != selfPlat && next.Intersects(_platforms[i]) && !cur.Intersects(_platforms[i]))
                return true;
        foreach (LandMass lm in _lands)
        {
            // Only floating lands count; ground and ceiling lands are skipped.
            if (ReferenceEquals(lm, selfLand) || lm.Grounded || lm.Ceiling) continue;
            var lmRect = new RectF(lm.X, lm.Pos.Y + lm.OffY, lm.W, lm.Tex.Height);
            if (next.Intersects(lmRect) && !cur.Intersects(lmRect)) return true;
        }
        return false;
    }

    /// <summary>
    /// Bakes a land mass: a top and bottom per column, then a dithered texture from stone through
    /// soil to deep soil.
    /// </summary>
    LandMass BakeLand(LandSpec spec)
    {
        // One column per pixel, both ends included.
        int cols = (int)spec.W + 1;
        var top = new float[cols];
        var bottom = new float[cols];
        // Seed 0 is replaced by 1.
        int seed = spec.Seed == 0 ? 1 : spec.Seed;
        for (int i = 0; i < cols; i++)
        {
            float x = spec.X + i;
            // Base surface height from the spec's polyline, or its Y when there is none.
            float basis = InterpSurface(spec.Surface, x, spec.Y);
            // Two sine waves scaled by Amp roughen the surface.
            float wob = (MathF.Sin(i * 0.21f + seed) + MathF.Sin(i * 0.083f + seed * 1.7f))
                        * 0.5f * spec.Amp;
            // Ceiling masses fill from the room top down to the wavy underside.
            if (spec.Ceiling)
            {
                // Ceiling masses fill from the top of the room down to their
                // wavy underside.
                top[i] = 0f;
                bottom[i] = basis + wob;
            }
            else
            {
                top[i] = basis + wob;
                // Grounded masses reach the room bottom; slopes hang a body under their surface;
                // square masses end at Y+H; others use a rounded shape from Y.
                if (spec.Grounded)
                    bottom[i] = RoomH;
                else if (spec.Slope)
                {
                    // A slope's body hangs below its own surface.
                    float t = cols > 1 ? i / (float)(cols - 1) : 0f;
                    // Thickness is 0.42·H at the ends and full H in the middle, plus up to 9px of
                    // rough.
                    float shape = spec.H * (0.42f + 0.58f * MathF.Sin(MathF.PI * t));
                    float rough = (MathF.Sin(i * 0.4f + seed * 2.3f) * 0.5f + 0.5f) * 9f;
                    bottom[i] = top[i] + shape + rough;
                }
                else if (spec.Square)
                {
                    float rough = (MathF.Sin(i * 0.4f + seed * 2.3f) * 0.5f + 0.5f) * 4f;
                    bottom[i] = spec.Y + spec.H + rough;
                }
                else
                {
                    float t = cols > 1 ? i / (float)(cols - 1) : 0f;
                    float shape = spec.H * (0.42f + 0.58f * MathF.Sin(MathF.PI * t));
                    float rough = (MathF.Sin(i * 0.4f + seed * 2.3f) * 0.5f + 0.5f) * 9f;
                    bottom[i] = spec.Y + shape + rough;
                }
                // The band always has body (≥4px): a flat mesa sitting exactly
                // at spec.Y would otherwise bake an EMPTY texture — invisible
                // and collisionless.
                top[i] = MathF.Min(top[i], bottom[i] - 4f);
            }
        }
        // Bounding rows of all columns, to size the texture.
        float minTop = top[0], maxBottom = bottom[0];
        for (int i = 0; i < cols; i++)
        {
            minTop = MathF.Min(minTop, top[i]);
            maxBottom = MathF.Max(maxBottom, bottom[i]);
        }
        int y0 = (int)MathF.Floor(minTop);
        // At least one row.
        int th = Math.Max(1, (int)MathF.Ceiling(maxBottom) - y0);
        var px = new Color[cols * th];
        var rng = new Random(seed);
        var soilHi = Scale(_groundColor, 1.28f);
        var stoneColor = spec.Rock ? soilHi
            : Color.Lerp(_groundColor, new Color(118, 176, 78), 0.45f);
        var soilLo = _groundColor;
        var soilDeep = Scale(_groundColor, 0.4f);
        for (int i = 0; i < cols; i++)
        {
            // Texture rows of this column.
            int rt = (int)top[i] - y0, cb = (int)bottom[i] - y0;
            for (int y = Math.Max(0, rt); y < Math.Min(th, cb); y++)
            {
                // Depth from the exposed face: from the top down, or from the underside up for
                // ceilings.
                int from = spec.Ceiling ? cb - 1 - y : y - rt;
                float t = cb > rt ? (y - rt) / (float)(cb - rt) : 0f;
                if (spec.Ceiling) t = 1f - t;
                // The first 3px are the top colour, the next 3 light soil, then a gradient toward
                // deep soil.
                Color c = from < 3 ? stoneColor
                    : from < 6 ? soilHi : Color.Lerp(soilLo, soilDeep, t);
                // ±9 dither per pixel, seeded, so the same land always bakes the same.
                int dither = rng.Next(-9, 10);
                px[y * cols + i] = new Color(
                    MathHelper.Clamp(c.R + dither, 0, 255),
                    MathHelper.Clamp(c.G + dither, 0, 255),
                    MathHelper.Clamp(c.B + dither, 0, 255));
            }
        }
        // Pos holds the baked top-left; X0 keeps the start X so drawing can shift by movement.
        var tex = new Texture2D(GraphicsDevice, cols, th);
        tex.SetData(px);
        return new LandMass { X = spec.X, X0 = spec.X, W = spec.W, Surf = top,
            Bottom = bottom, Ceiling = spec.Ceiling, Grounded = spec.Grounded, Move = spec.Move, Tex = tex, Pos = new Vector2(spec.X, y0) };
    }

    // Linear interpolation over a JSON polyline at x (clamped at the ends).
    static float InterpSurface(List<Vector2>? pts, float x, float fallback)
    {
        // No points gives the fallback.
        if (pts == null || pts.Count == 0) return fallback;
        if (x <= pts[0].X) return pts[0].Y;
        for (int i = 0; i < pts.Count - 1; i++)
            if (x <= pts[i + 1].X)
            {
                // Span widths under 1 are treated as 1. Between (0,100) and (200,50), x 50 gives
                // 87.5.
                float t = (x - pts[i].X) / MathF.Max(1f, pts[i + 1].X - pts[i].X);
                return MathHelper.Lerp(pts[i].Y, pts[i + 1].Y, t);
            }
        // Past the last point the last height holds.
        return pts[^1].Y;
    }

    /// <summary>
    /// Seeded soil texture: a vertical gradient, a stone top band, speckles and moss patches.
    /// </summary>
    Texture2D BakeTerrainTexture(Color baseColor, int w, int h, int seed)
    {
        var rng = new Random(seed);
        var px = new Color[w * h];
        // Soil gradient, lighter at the top and darker below.
        var ground = Scale(baseColor, 1.18f);
        var deep = Scale(baseColor, 0.62f);
        for (int y = 0; y < h; y++)
        {
            Color c = Color.Lerp(ground, deep, h > 1 ? y / (float)(h - 1) : 0f);
            for (int x = 0; x < w; x++)
                px[y * w + x] = c;
        }
        // A thin stone band along the top.
        var stone = Scale(baseColor, 1.38f);
        for (int x = 0; x < w; x++)
        {
            // Stone band of 2 rows, or 3 for about 22% of columns.
            int blend = 2 + (rng.Next(100) < 22 ? 1 : 0);
            for (int k = 0; k < blend && k < h; k++)
                px[k * w + x] = stone;
        }
        // Speckle noise below the band.
        for (int x = 0; x < w; x++)
            for (int y = 2; y < h; y++)
                if (rng.Next(100) < 9)
                    px[y * w + x] = Scale(px[y * w + x], rng.Next(2) == 0 ? 1.12f : 0.84f);
        // Round moss patches, about one per 90 pixels of width.
        for (int mx = 0; h > 6 && mx < w / 90; mx++)
        {
            // About one moss patch per 90px of width; textures 6px tall or less get none.
            int cx = rng.Next(w);
            int cy = rng.Next(3, h - 2);
            int rad = rng.Next(2, 5);
            Color moss = Scale(baseColor, rng.Next(2) == 0 ? 0.55f : 1.25f);
            for (int dy = -rad; dy <= rad; dy++)
                for (int dx = -rad; dx <= rad; dx++)
                {
                    if (dx * dx + dy * dy > rad * rad) continue;
                    int px_ = cx + dx, py_ = cy + dy;
                    // Patch pixels outside the texture or in the top two rows are skipped.
                    if (px_ < 0 || px_ >= w || py_ < 2 || py_ >= h) continue;
                    px[py_ * w + px_] = moss;
                }
        }
        var tex = new Texture2D(GraphicsDevice, w, h);
        tex.SetData(px);
        return tex;
    }

    /// <summary>
    /// Seeded metal column texture: random plates with wavy seams, welds and flecks.
    /// </summary>
    Texture2D BakeBarkTexture(Color baseColor, int w, int h, int seed)
    {
        var rng = new Random(seed);
        var px = new Color[w * h];
        var ridge = Scale(baseColor, 0.45f);
        var groove = Scale(baseColor, 1.3f);
        // Vertical plated ribs: each plate its own shade and width.
        bool[] seam = new bool[w];
        // Plates 5 to 11px wide, each its own shade.
        for (int x = 0; x < w;)
        {
            int width = rng.Next(5, 12);
            float shade = 0.78f + (float)rng.NextDouble() * 0.42f;
            Color plate = Scale(baseColor, shade);
            for (int k = 0; k < width && x < w; k++, x++)
                for (int y = 0; y < h; y++)
                    px[y * w + x] = plate;
            // A seam marks the first column after each plate.
            if (x < w) seam[x] = true;
        }
        for (int x = 0; x < w; x++)
        {
            if (!seam[x]) continue;
            int sx = x;
            for (int y = 0; y < h; y++)
            {
                if (rng.Next(100) < 22) sx += rng.Next(2) == 0 ? -1 : 1;
                // Clamped to at least 1, so the groove at sx-1 stays inside the texture.
                sx = Math.Clamp(sx, 1, w - 1);
                px[y * w + sx] = ridge;          // rib centre runs wavy, down
                px[y * w + sx - 1] = groove;     // groove beside it
            }
        }
        // Horizontal weld seams across the plates.
        for (int i = 0; i < w * h / 1400; i++)
        {
            // About one weld per 1400 pixels.
            int rx = rng.Next(w);
            int ry = rng.Next(h);
            int rl = rng.Next(3, 9);
            for (int k = 0; k < rl && rx + k < w; k++)
                px[ry * w + rx + k] = ridge;
        }
        // Light and dark flecks.
        for (int i = 0; i < w * h / 14; i++)
        {
            // About one fleck per 14 pixels.
            int fx = rng.Next(w);
            int fy = rng.Next(h);
            px[fy * w + fx] = Scale(px[fy * w + fx], rng.Next(2) == 0 ? 1.15f : 0.82f);
        }
        var tex = new Texture2D(GraphicsDevice, w, h);
        tex.SetData(px);
        return tex;
    }

    /// <summary>
    /// Scales RGB with clamping; alpha is not passed, so the result is opaque.
    /// </summary>
    static Color Scale(Color c, float f)
    {
        return new Color((int)MathHelper.Clamp(c.R * f, 0, 255),
                         (int)MathHelper.Clamp(c.G * f, 0, 255),
                         (int)MathHelper.Clamp(c.B * f, 0, 255));
    }

    // ------------------------------------------------------------ planet cinematic
    void UpdatePlanetCinematic(float dt, KeyboardState kb, KeyboardState prev)
    {
        // Advances the landing, boarding, liftoff and death phases, and keeps the hero animating.
        _phaseTimer += dt;
        switch (_planetPhase)
        {
            case PlanetPhase.Descending:                        // ship comes down
                _ship.Y += ShipDropSpeed * dt;
                // The ship lands exactly at its rest Y, then a blink beat starts.
                if (_ship.Y >= _shipLandedY) { _ship.Y = _shipLandedY; _planetPhase = PlanetPhase.Blinking; _phaseTimer = 0f; }
                _hero.Set(HeroSprite.State.Idle);
                _hero.SetAim(HeroSprite.AimPose.Level); break;
            case PlanetPhase.Blinking:                          // a beat before play starts
                _hero.Set(HeroSprite.State.Idle);
                _hero.SetAim(HeroSprite.AimPose.Level);
                // Play begins with 0.6s of grace.
                if (_phaseTimer >= ArriveBlinkTime) { _planetPhase = PlanetPhase.Active; _invulnTimer = 0.6f; _beingCrushed = false; }
                break;
            case PlanetPhase.Boarding:                          // run aboard
                // The hero walks to the ship's centre and boards once within one step plus 2px.
                float targetX = _ship.X + ShipW / 2f;
                float sign = MathF.Sign(targetX - (_player.X + _player.W / 2f));
                if (sign != 0) _facing = (int)sign;
                _player.X += sign * BoardWalkSpeed * dt;
                _hero.Set(HeroSprite.State.Run);
                _hero.SetAim(HeroSprite.AimPose.Level);
                if (MathF.Abs(targetX - (_player.X + _player.W / 2f)) <= BoardWalkSpeed * dt + 2f)
                {
                    _player.X = targetX - _player.W / 2f;
                    _planetPhase = PlanetPhase.Liftoff; _phaseTimer = 0f;
                }
                break;
            case PlanetPhase.Liftoff:                           // the ship rises off
                // Speed grows with phase time, 280·(1+t), so the ship accelerates away.
                _ship.Y -= (ShipRiseSpeed + _phaseTimer * ShipRiseSpeed) * dt;
                // Once fully above the screen, the hero's money is banked, saved, and the cockpit
                // orbits this planet.
                if (_ship.Bottom < 0)                           // rises clear off the top of the screen
                {
                    _pilot.DepositShipMercury(); _pilot.Save();
                    _cockpit.EnterOrbitAround(_planetName); _scene = Scene.Cockpit;
                    _planetPhase = PlanetPhase.Active;
                }
                break;
            case PlanetPhase.Dying:
                UpdateDeath(dt, kb, prev);
                break;
        }
        _hero.Update(dt);
    }

    // ------------------------------------------------------------------ death
    // The death cinematic's key beats, in seconds. Shared by update and draw.
    const float DeathCenter = 0.7f;                              // hero reaches the centre
    /// <summary>
    /// Phase marks: centre at 0.7s, blast over at 1.05s, white full at 1.55s.
    /// </summary>
    float TCenter => DeathCenter;
    float TBoom => TCenter + DeathBoom;                              // detonation fades
    float TWhite => TBoom + DeathWhite;                                // the white void comes up

    /// <summary>
    /// Slides the hero to screen centre, marks the explosion, and wakes in orbit once white on a
    /// fresh key press or after 5s.
    /// </summary>
    void UpdateDeath(float dt, KeyboardState kb, KeyboardState prev)
    {
        _deathTimer += dt;

        // The hero glides in from where he fell, settling at the screen centre.
        Vector2 deathC = new Vector2(Width / 2f - _player.W / 2f, Height / 2f - _player.H / 2f);
        float d = MathHelper.Clamp(_deathTimer / DeathSlide, 0f, 1f);
        // Smoothstep easing of the slide.
        d = d * d * (3f - 2f * d);
        _deathHeroScreen = Vector2.Lerp(_deathHeroFrom, deathC, d);

        if (!_deathExploded && _deathTimer >= TCenter) _deathExploded = true;

        // A key counts only when none was held the frame before.
        bool anyKey = kb.GetPressedKeyCount() > 0 && prev.GetPressedKeyCount() == 0;
        if (_deathTimer >= TWhite)                                // once it's white, any key wakes you
        {
            if (anyKey || _deathTimer >= 5f) WakeInOrbit();
        }
    }

    // From the white, wake in orbit around the planet you died on, with the backpack emptied.
    void WakeInOrbit()
    {
        // Death empties the backpack, saves, and puts the ship in orbit of the planet of death.
        _pilot.Backpack.Clear();
        _pilot.Save();
        _cockpit.EnterOrbitAround(_deathPlanet);
        _scene = Scene.Cockpit;
        _planetPhase = PlanetPhase.Active;
        _health = MaxHealth;
    }

    // True when the hero is close enough to the ship to board it.
    bool PlayerNearShip()
    {
        // The boarding zone starts 60px left and 40px above the ship and extends 140px past its
        // right side.
        if (!_shipPresent) return false;
        RectF shipRect = new RectF(_ship.X - 60, _ship.Y - 40, _ship.W + 200, _ship.H + 80);
        return _player.Intersects(shipRect);
    }

    void BeginDeath()
    {
        // Records where on screen the hero was, stops his motion and clears his shots.
        _planetPhase = PlanetPhase.Dying;
        _deathTimer = 0f;
        _deathExploded = false;
        _deathPlanet = _planetName;
        // Start the cinematic from wherever the hero actually is, so dying to a boss in
        // mid-air doesn't snap him down to the floor first.
        _deathHeroFrom = _deathHeroScreen = new Vector2(_player.X - CameraLeft(), _player.Y - CameraTop());
        _velocity = Vector2.Zero; _isJumping = false; _bullets.Clear();
    }

    void StarveDeath()
    {
        // Starving kills the pilot and sends the cockpit home with full health.
        _pilot.Die();
        _cockpit.ResetToHome();
        _scene = Scene.Cockpit;
        _health = MaxHealth;
    }

    // The hero aims level by default; past a threshold either way he shifts to a
    // diagonal, and further still to straight up or down. aim.Y is measured down the
    // screen, so a negative value is up.
    static HeroSprite.AimPose AimPoseFor(Vector2 aim)
    {
        // Aim Y thresholds: past ±0.9 is straight, past ±0.2 is diagonal (about ±0.707), otherwise
        // level.
        if (aim.Y < -0.9f) return HeroSprite.AimPose.Up;
        if (aim.Y > 0.9f) return HeroSprite.AimPose.Down;
        if (aim.Y < -0.2f) return HeroSprite.AimPose.UpDiag;
        if (aim.Y > 0.2f) return HeroSprite.AimPose.DownDiag;
        return HeroSprite.AimPose.Level;
    }

    // ------------------------------------------------------------------ combat

    // The Reacher: shots travel further.
    float RangeMul() => _pilot.EquippedGun == Good.GunReacher ? ReacherRangeMul : 1f;

    // The Oucher: every hit your shots land counts for two.
    int ShotDamage() => _pilot.EquippedGun == Good.GunOucher ? OucherDamage : BulletDamage;

    // Where a shot appears: level or upward, just past the edge of the hero's box along
    // the aim, plus the barrel's length; aimed down, 14 out from the body's centre.
    Vector2 BarrelTip()
    {
        // Level right aim: the box edge is 16px out, plus 18, so the shot starts 34px right of
        // centre.
        Vector2 center = new Vector2(_player.X + _player.W / 2f, _player.Y + _player.H / 2f);
        if (_aim.Y > 0.2f) return center + _aim * DownBarrelReach;
        // An up-right diagonal leaves the 32x96 box through its side at (16,-16); the barrel adds
        // about (12.7,-12.7).
        return EdgeFromCenter(center, _aim, _player.W / 2f, _player.H / 2f) + _aim * BarrelLength;
    }

    // The point where a ray from the centre along dir leaves a box of the given half-extents.
    static Vector2 EdgeFromCenter(Vector2 center, Vector2 dir, float halfW, float halfH)
    {
        // The nearer of the two sides along dir wins; a zero component never limits.
        float sx = dir.X != 0 ? halfW / MathF.Abs(dir.X) : float.PositiveInfinity;
        float sy = dir.Y != 0 ? halfH / MathF.Abs(dir.Y) : float.PositiveInfinity;
        return center + dir * MathF.Min(sx, sy);
    }

    // A line drawn as a single pixel stretched and rotated along dir.
    void DrawLine(Vector2 start, Vector2 dir, float length, float thickness, Color color)
    {
        // The pixel is stretched to length by thickness; origin (0, 0.5) centres the thickness on
        // the line.
        float angle = MathF.Atan2(dir.Y, dir.X);
        _spriteBatch.Draw(_pixel, start, null, color, angle, new Vector2(0f, 0.5f),
                          new Vector2(length, thickness), SpriteEffects.None, 0f);
    }

    // A flame flicker: a faint glow, three flickering spikes, a tongue band along the
    // bottom and two glints, all white while flashing.
    void DrawFlicker(RectF rect, int facing, bool flash)
    {
        // The flame sits on the rect's bottom; the glow, spikes and tongue are measured from it.
        float cx = rect.X + rect.W / 2f;
        float bottom = rect.Bottom;
        float bandTop = bottom - 10f;                                          // the tongue's band

        void Spike(float x, float halfW, float height, Color col)
        {
            // One row per pixel of height, narrowing to the tip and leaning with the facing.
            for (int y = 0, n = (int)MathF.Max(1, height); y < n; y++)
            {
                float t = (float)y / n;
                float rowW = 2 * halfW * (1 - t), lean = facing * 2 * t;
                new RectF(x + lean - rowW / 2, bandTop - y, rowW, 1.6f).Draw(_spriteBatch, _pixel, col);
            }
        }

        // Flash turns every colour white.
        Color hot = flash ? Color.White : new Color(150, 34, 10);
        Color ember = flash ? Color.White : new Color(228, 74, 22);
        Color mid = flash ? Color.White : new Color(255, 138, 40);
        Color core = flash ? Color.White : new Color(255, 224, 130);

        // A faint pulsing glow behind the flames.
        float glow = 0.12f + 0.05f * MathF.Sin(_clock * 7f);
        new RectF(cx - 15f, bottom - 34f, 30f, 34f)
            .Draw(_spriteBatch, _pixel, (flash ? Color.White : new Color(255, 120, 40)) * glow);

        // Three flame spikes, each with a brighter core.
        foreach (var a in new[] { (8f, 5f, 20f, 0f), (0f, 5.2f, 14f, 1.7f), (-8f, 4.6f, 11f, 3.1f) })
        {
            // The spikes mirror with facing and each pulses at its own phase.
            float x = cx + a.Item1 * facing;
            float ih = a.Item3 * (0.82f + 0.18f * MathF.Sin(_clock * 9f + a.Item4));
            Spike(x, a.Item2, ih, ember);
            Spike(x, a.Item2 * 0.55f, ih * 0.7f, core);
        }

        // The tongue band, dark to bright.
        RectF tongue = new RectF(cx - 11, bandTop, 22, 11);
        // Tongue layers, dark to bright, each inset.
        tongue.Draw(_spriteBatch, _pixel, hot);
        tongue = new RectF(cx - 10, bandTop + 2, 20, 6);
        tongue.Draw(_spriteBatch, _pixel, ember);
        tongue = new RectF(cx - 9, bandTop + 4, 18, 2);
        tongue.Draw(_spriteBatch, _pixel, mid);

        // Two glints near the bottom, one each side of the centre line.
        if (!flash)
        {
            // The glints are skipped while flashing.
            float nosY = bandTop + 3.5f;
            float centreX = cx + facing * 2;
            foreach (float nx in new[] { -3.5f, 3f })
            {
                new RectF(centreX + nx - 1.5f, nosY, 3f, 4f).Draw(_spriteBatch, _pixel, new Color(30, 8, 4));
                new RectF(centreX + nx - 0.5f + facing * 0.5f, nosY + 0.5f, 1.2f, 1.5f)
                    .Draw(_spriteBatch, _pixel, new Color(255, 210, 120));
            }
        }
    }

    // The Scorcher: three flame tails fanned out behind, a low body with an ember-lit
    // brisket, a head with a glowing eye, and a flame waving off its back.
    void DrawScorcher(RectF rect, int facing, bool flash)
    {
        // Built from the rect centre; sign mirrors every part.
        float sign = facing;
        float cx = rect.X + rect.W / 2f, cy = rect.Y + rect.H / 2f;
        Color hide = flash ? Color.White : new Color(230, 74, 22);
        Color mane = flash ? Color.White : new Color(255, 138, 40);
        Color core = flash ? Color.White : new Color(255, 224, 130);

        // Three tails fanning back from behind the body, each with a brighter core.
        float bx = cx - sign * 12f;
        // Three tails fanning back, each with a pulsing length.
        for (int m = -1; m <= 1; m++)
        {
            float tl = 14f + 5 * MathF.Sin(_clock * 16f + m * 1.3f);
            Vector2 to = new Vector2(bx, cy + m * 4), d = new Vector2(-sign, m * 0.35f);
            d.Normalize();
            DrawLine(to, d, tl, 4.5f, mane);
            DrawLine(to, d, tl * 0.6f, 2.2f, core);
        }

        // Body.
        RectF r = new RectF(cx - 13, cy - 2, 26, 4);
        r.Draw(_spriteBatch, _pixel, hide);
        r = new RectF(cx - 9, cy - 4, 18, 8);
        r.Draw(_spriteBatch, _pixel, hide);
        r = new RectF(cx - 5, cy - 3, 10, 6);
        r.Draw(_spriteBatch, _pixel, core);                                // the brisket, ember lit

        // Head at the front, with a glowing eye socket and the eye itself.
        float hx = cx + sign * 11f;
        r = new RectF(hx - 3, cy - 5, 6, 7);
        r.Draw(_spriteBatch, _pixel, hide);                                // head
        r = new RectF(sign > 0 ? hx + 2 : hx - 6, cy - 3, 4, 2);
        r.Draw(_spriteBatch, _pixel, flash ? Color.White : new Color(255, 200, 90));   // eye-socket flame
        if (!flash)
        {
            r = new RectF(hx + sign - 0.5f, cy - 4, 1.6f, 1.6f);
            r.Draw(_spriteBatch, _pixel, new Color(255, 245, 210));         // the eye
        }

        // A flame waving up off his back.
        float wob = MathF.Sin(_clock * 20f);
        Vector2 at = new Vector2(cx - sign * 1f, cy - 2);
        Vector2 to2 = new Vector2(cx - sign * 9f, cy - 9 + wob * 6);
        Vector2 d2 = to2 - at; float len = d2.Length();
        if (len > 0.1f) d2 /= len;
        DrawLine(at, d2, len, 5f, mane);
        DrawLine(at, d2, len * 0.7f, 2.4f, core);
    }

    // A fire snake: a swaying column of embers rising from its base to a head with a
    // tongue and an eye, three flame sparks leaping from the jaw.
    void DrawFireSnake(Enemy e, int facing, bool flash)
    {
        RectF r = e.Rect;
        // A snake under 4px tall is not drawn.
        if (r.H < 4f) return;                                          // too short to draw yet
        float sign = facing;
        float bottom = r.Bottom;
        float cxL = r.X + r.W / 2f;
        Color hide = flash ? Color.White : new Color(214, 58, 20);
        Color mane = flash ? Color.White : new Color(255, 130, 36);
        Color core = flash ? Color.White : new Color(255, 216, 120);

        // A segment per 14px of height, at least 4, each swaying more toward the top.
        int segs = Math.Max(4, (int)(r.H / 14f));
        float headX = cxL, headY = r.Y;
        for (int i = 0; i <= segs; i++)
        {
            float t = (float)i / segs;
            float y = bottom - t * r.H;
            float sway = MathF.Sin(t * 5.5f - _clock * 5f) * (8f + 10f * t);
            float x = cxL + sway;
            float s = MathHelper.Lerp(15f, 8f, t);
            new RectF(x - s, y - s, s * 2, s * 2).Draw(_spriteBatch, _pixel, hide);
            new RectF(x - s * 0.55f, y - s * 0.55f, s * 1.1f, s * 1.1f).Draw(_spriteBatch, _pixel, mane);
            // The top segment's position becomes the head.
            if (i == segs) { headX = x; headY = y; }
        }
        // Head.
        float hs = 13f;
        new RectF(headX - hs, headY - hs, hs * 2, hs * 2).Draw(_spriteBatch, _pixel, hide);
        new RectF(headX - hs * 0.55f, headY - hs * 0.55f, hs * 1.1f, hs * 1.1f).Draw(_spriteBatch, _pixel, mane);
        new RectF(sign > 0 ? headX + hs - 3 : headX - hs - 6, headY - 3, 9, 6).Draw(_spriteBatch, _pixel, hide); // tongue
        if (!flash)
            new RectF(headX + sign * 5 - 1, headY - 5, 2.6f, 2.6f).Draw(_spriteBatch, _pixel, new Color(255, 245, 210)); // bright eye
        // Three flame sparks leaping from the jaw, fanning up.
        for (int k = -1; k <= 1; k++)
        {
            // Three jaw sparks fan upward with pulsing length.
            float tl = 12f + 5 * MathF.Sin(_clock * 15f + k * 1.4f);
            Vector2 start = new Vector2(headX + k * 5, headY - hs);
            Vector2 dir = new Vector2(k * 0.3f, -1f); dir.Normalize();
            DrawLine(start, dir, tl, 4f, mane);
            DrawLine(start, dir, tl * 0.6f, 2f, core);
        }
    }

    // A fire spider: a burning body on seven legs of fire, with two bright eyes and
    // flame sparks over its back.
    void DrawFireSpider(Enemy e, bool flash)
    {
        RectF r = e.Rect;
        // Skipped while under 4px tall.
        if (r.H < 4f) return;
        float cxS = r.X + r.W / 2f, cyS = r.Y + r.H * 0.42f;
        float rise = MathHelper.Clamp(e.SnakeRise, 0f, 1f);
        Color ember = flash ? Color.White : new Color(214, 58, 20);
        Color mid = flash ? Color.White : new Color(255, 130, 36);
        Color core = flash ? Color.White : new Color(255, 216, 120);

        // In the dark fight, standing still, the legs reach down to where its feet are
        // planted; otherwise they sprawl out from the body as it rises.
        if (_spiderFeet != null && _spiderStage == SpiderStage.DarkFight && !_spiderMoving)
        {
            Vector2 hip = new Vector2(cxS, cyS);
            for (int k = 0; k < FireSpiderLegs; k++)
            {
                float a = LegAngle(k);
                Vector2 knee = hip + new Vector2(MathF.Cos(a), MathF.Sin(a)) * 16f;
                Vector2 foot = _spiderFeet[k];
                Vector2 mid0 = (knee + foot) * 0.5f;
                Vector2 knee2 = new Vector2(mid0.X, mid0.Y - 26f);
                DrawSpiderLeg(knee, knee2, foot, ember, mid);
            }
        }
        else
        {
            float floor = e.SnakeBaseY;                    // the floor he's coming out of
            for (int k = 0; k < FireSpiderLegs; k++)
            {
                // Legs fan from 2.75 to 0.39 radians across the underside.
                float ang = MathHelper.Lerp(2.75f, 0.39f, k / 6f);   // fanning out across the underside
                float dist = FireSpiderLegLen * rise;
                Vector2 start = new Vector2(cxS + MathF.Cos(ang) * 18f, cyS);
                // Leg ends are kept above the floor the spider rises from.
                Vector2 end = new Vector2(cxS + MathF.Cos(ang) * dist, MathF.Min(floor, cyS + MathF.Sin(ang) * dist * 0.6f));
                DrawEmberRope(start, end, k * 0.8f, ember, mid);
            }
        }
        float bw = r.W * 0.42f, bh = r.H * 0.5f;
        new RectF(cxS - bw, cyS - bh, bw * 2, bh * 2).Draw(_spriteBatch, _pixel, ember);
        new RectF(cxS - bw * 0.6f, cyS - bh * 0.6f, bw * 1.2f, bh * 1.2f).Draw(_spriteBatch, _pixel, mid);
        new RectF(cxS - bw * 0.28f, cyS - bh * 0.3f, bw * 0.56f, bh * 0.6f).Draw(_spriteBatch, _pixel, core);
        if (!flash)
        {
            // The eyes look toward the side the velocity points.
            float fx = e.VelocityX >= 0 ? 1 : -1;
            new RectF(cxS + fx * bw * 0.3f - 3, cyS - 7, 5, 5).Draw(_spriteBatch, _pixel, new Color(255, 245, 210));
            new RectF(cxS + fx * bw * 0.62f - 3, cyS - 5, 4, 4).Draw(_spriteBatch, _pixel, new Color(255, 245, 210));
        }
        // Flicker sparks over the body.
        for (int k = -1; k <= 1; k++)
        {
            float tl = 12f + 5 * MathF.Sin(_clock * 15f + k * 1.4f);
            Vector2 start = new Vector2(cxS + k * 10, cyS - bh);
            Vector2 dir = new Vector2(k * 0.3f, -1f); dir.Normalize();
            DrawLine(start, dir, tl, 4f, mid);
            DrawLine(start, dir, tl * 0.6f, 2f, core);
        }
    }

    // A rope of embers from one point to another, swaying across its length and
    // tapering toward the far end; phase offsets the sway between ropes.
    void DrawEmberRope(Vector2 from, Vector2 to, float phase, Color ember, Color mid)
    {
        // Ropes shorter than 1px are skipped; segments follow one per 14px, at least 4.
        Vector2 span = to - from;
        float len = span.Length();
        if (len < 1f) return;
        int segs = Math.Max(4, (int)(len / 14f));
        Vector2 along = span / len;
        Vector2 across = new Vector2(-along.Y, along.X);
        for (int i = 0; i <= segs; i++)
        {
            float t = (float)i / segs;
            // Sway grows along the rope, offset by phase.
            float sway = MathF.Sin(t * 5.5f - _clock * 5f + phase) * (8f + 10f * t);
            Vector2 p = from + along * (len * t) + across * sway;
            float s = MathHelper.Lerp(15f, 8f, t);
            new RectF(p.X - s, p.Y - s, s * 2, s * 2).Draw(_spriteBatch, _pixel, ember);
            new RectF(p.X - s * 0.55f, p.Y - s * 0.55f, s * 1.1f, s * 1.1f).Draw(_spriteBatch, _pixel, mid);
        }
    }

    // A planted fire leg: hip to knee, then knee to foot, tapering, with a coal at the foot.
    void DrawSpiderLeg(Vector2 hip, Vector2 knee, Vector2 foot, Color ember, Color mid)
    {
        // Hip to knee tapers 15 to 10, knee to foot 10 to 5.
        DrawLegSeg(hip, knee, 15f, 10f, ember, mid);
        DrawLegSeg(knee, foot, 10f, 5f, ember, mid);
        new RectF(foot.X - 4, foot.Y - 3, 8, 6).Draw(_spriteBatch, _pixel, ember);
    }

    // One length of leg, tapering from r0 to r1, ember outside and mid inside.
    void DrawLegSeg(Vector2 a, Vector2 b, float r0, float r1, Color ember, Color mid)
    {
        float len = Vector2.Distance(a, b);
        // One square per 12px, at least 3 steps.
        for (int i = Math.Max(3, (int)(len / 12f)), k = 0; k <= i; k++)
        {
            float t = (float)k / i;
            Vector2 p = Vector2.Lerp(a, b, t);
            float s = MathHelper.Lerp(r0, r1, t);
            new RectF(p.X - s, p.Y - s, s * 2, s * 2).Draw(_spriteBatch, _pixel, ember);
            new RectF(p.X - s * 0.55f, p.Y - s * 0.55f, s * 1.1f, s * 1.1f).Draw(_spriteBatch, _pixel, mid);
        }
    }

    // A wall pipe: metal stub against one edge, dark throat in the end, a slow hot glow
    // from it.
    void DrawWallPipes()
    {
        foreach (var p in _wallPipes)
        {
            // A pipe juts from the left wall when Dir is positive, from the right otherwise.
            float baseX = p.Dir > 0 ? 0 : RoomW;
            float px = p.Dir > 0 ? baseX : baseX - PipeLen, py = p.Y - PipeH / 2f;
            new RectF(px, py, PipeLen, PipeH).Draw(_spriteBatch, _pixel, new Color(120, 126, 134));
            new RectF(px, py, PipeLen, 6).Draw(_spriteBatch, _pixel, new Color(182, 190, 200));
            new RectF(px, py + PipeH - 8, PipeLen, 8).Draw(_spriteBatch, _pixel, new Color(70, 74, 82));
            new RectF(px, p.Y - 2, PipeLen, 3).Draw(_spriteBatch, _pixel, new Color(210, 218, 228));
            float tx = baseX + p.Dir * PipeLen;
            new RectF(p.Dir > 0 ? tx - 6 : tx, py - 3, 6, 48).Draw(_spriteBatch, _pixel, new Color(150, 158, 168));
            float hx = p.Dir > 0 ? tx - 8 : tx + 2;
            new RectF(hx, p.Y - PipeBore / 2f, 6, PipeBore).Draw(_spriteBatch, _pixel, new Color(22, 18, 24));
            // The throat glow pulses with a phase set by the pipe's height.
            new RectF(hx, p.Y - 3, 6, 6).Draw(_spriteBatch, _pixel, new Color(210, 84, 30) * (0.35f + 0.2f * MathF.Sin(_clock * 4f + p.Y)));
        }
    }

    // A dropper: an overhead pipe hanging from the top of the room, a glow in its throat.
    void DrawFireDroppers()
    {
        foreach (var d in _fireDroppers)
        {
            // Hangs from y 0 down DropperDrop; the glow phase is set by X.
            float px = d.X - DropperGirth / 2f, py = 0, w = DropperGirth;
            new RectF(px, py, w, DropperDrop).Draw(_spriteBatch, _pixel, new Color(120, 126, 134));
            new RectF(px, py, 6, DropperDrop).Draw(_spriteBatch, _pixel, new Color(182, 190, 200));
            new RectF(px + w - 8, py, 8, DropperDrop).Draw(_spriteBatch, _pixel, new Color(70, 74, 82));
            new RectF(d.X - 1.5f, py, 3, DropperDrop).Draw(_spriteBatch, _pixel, new Color(210, 218, 228));    // the glint
            new RectF(px - 3, py + DropperDrop - 6, w + 6, 6).Draw(_spriteBatch, _pixel, new Color(150, 158, 168));
            new RectF(d.X - DropperBore / 2f, py + DropperDrop - 8, DropperBore, 8).Draw(_spriteBatch, _pixel, new Color(22, 18, 24));
            new RectF(d.X - DropperBore / 2f, py + DropperDrop - 6, DropperBore, 4).Draw(_spriteBatch, _pixel, new Color(210, 84, 30) * (0.35f + 0.2f * MathF.Sin(_clock * 4f + d.X)));
        }
    }

    // Fire boulders: a pulsing halo, a hot body with a bright core and two dark spinning
    // flecks; then the poofs they leave behind, growing and fading.
    void DrawFireBoulders()
    {
        // Halo, body, core and two dark flecks circling with Spin.
        foreach (var b in _fireBoulders)
        {
            RectF r = b.Rect;
            float open = 0.85f + 0.15f * MathF.Sin(_clock * 20f + b.Spin);
            new RectF(r.X - 4, r.Y - 4, r.W + 8, r.H + 8).Draw(_spriteBatch, _pixel, new Color(255, 90, 25) * (0.4f * open));
            r.Draw(_spriteBatch, _pixel, new Color(230, 70, 25));
            new RectF(r.X + 3, r.Y + 3, r.W - 6, r.H - 6).Draw(_spriteBatch, _pixel, new Color(255, 150, 45) * open);
            new RectF(r.X + 7, r.Y + 7, r.W - 14, r.H - 14).Draw(_spriteBatch, _pixel, new Color(255, 236, 190));
            for (int i = 0; i < 2; i++)
            {
                float sp = b.Spin + i * MathF.PI;
                float px = r.X + r.W / 2f + MathF.Cos(sp) * (r.W * 0.28f), py = r.Y + r.H / 2f + MathF.Sin(sp) * (r.H * 0.28f);
                new RectF(px - 2.5f, py - 2.5f, 5, 5).Draw(_spriteBatch, _pixel, new Color(120, 36, 18));
            }
        }
        foreach (var p in _boulderPoofs)
        {
            // A poof grows and fades over 0.32s, matching its removal age.
            float k = p.Age / 0.32f, rad = 8f + 22f * k, fade = 1f - k;
            new RectF(p.X - rad, p.Y - rad, rad * 2, rad).Draw(_spriteBatch, _pixel, new Color(255, 120, 40) * (0.5f * fade));
            new RectF(p.X - rad * 0.5f, p.Y - rad * 0.7f, rad, rad * 0.7f).Draw(_spriteBatch, _pixel, new Color(255, 210, 150) * (0.6f * fade));
        }
    }

    // A fire pillar: a faint wide glow, five flickering licks across it, then a bright
    // core down the middle.
    void DrawFirePillar(RectF col, float yOff)
    {
        // Glow, five flickering licks, then a bright core.
        float cx = col.X, pw = col.W, top = col.Y + yOff, ph = col.H;
        new RectF(cx - 7, top, pw + 14, ph).Draw(_spriteBatch, _pixel, new Color(255, 70, 20) * 0.28f);
        int licks = 5;
        float lw = pw / licks;
        for (int i = 0; i < licks; i++)
        {
            float ph2 = _clock * 9f + i * 1.7f;
            float hw = (0.5f + 0.5f * MathF.Sin(ph2)) * 4f;
            new RectF(cx + i * lw + hw * 0.5f, top, lw - hw, ph).Draw(_spriteBatch, _pixel, new Color(225, 78, 24));
        }
        float open = 0.85f + 0.15f * MathF.Sin(_clock * 13f);
        new RectF(cx + pw * 0.26f, top, pw * 0.48f, ph).Draw(_spriteBatch, _pixel, new Color(255, 150, 45) * open);
        new RectF(cx + pw * 0.42f, top, pw * 0.16f, ph).Draw(_spriteBatch, _pixel, new Color(255, 238, 195));
    }

    // Slimes clinging to the hero, one per anchor, mirrored with his facing.
    void DrawClingSlimes()
    {
        // One slime per anchor, at most seven.
        int n = Math.Min(_clingSlimes, ClingAnchors.Length);
        for (int i = 0; i < n; i++)
        {
            var (ax, ay) = ClingAnchors[i];
            // Anchors mirror horizontally when facing left.
            float face = _facing < 0 ? 1f - ax : ax;
            float jx = MathF.Sin(_clock * 6f + i * 1.7f) * 1.5f;    // a little jitter
            float jy = MathF.Cos(_clock * 5f + i * 2.3f) * 1.5f;
            // At the anchor on the hero's box.
            float sx = _player.X + face * _player.W + jx;
            float sy = _player.Y + ay * _player.H + jy;
            RectF b = new RectF(sx - 3.5f, sy - 3.5f, 7, 7);
            b.Draw(_spriteBatch, _pixel, new Color(20, 24, 30));
            new RectF(b.X + 2, b.Y + 2, b.W - 4, b.H - 4).Draw(_spriteBatch, _pixel, new Color(70, 200, 90));
        }
    }

    // The slime debuff marker: a faint green box with a slow-pulsing border and a
    // wiggling slime inside.
    void DrawSlimeDebuff()
    {
        // HUD box under the health bar, with a pulsing border.
        float x = HudX;
        float y = DebuffY, size = DebuffSize;
        new RectF(x, y, size, size).Draw(_spriteBatch, _pixel, GooColor * 0.22f);
        float pulse = 0.22f + 0.6f * (0.5f + 0.5f * MathF.Sin(_clock * 3.2f));
        Color goo = GooSurface * pulse;
        new RectF(x, y, size, 2).Draw(_spriteBatch, _pixel, goo);
        new RectF(x, y + size - 2, size, 2).Draw(_spriteBatch, _pixel, goo);
        new RectF(x, y, 2, size).Draw(_spriteBatch, _pixel, goo);
        new RectF(x + size - 2, y, 2, size).Draw(_spriteBatch, _pixel, goo);
        float wig = MathF.Sin(_clock * 2.6f) * 2.6f;
        DrawSlime(x + size / 2f, y + size - 4f, wig);
    }

    // ---------- slime boss ----------

    private void DrawSlime(float cx, float baseY, float lean)
    {
        // per-row half-widths + lean shift -> rounded dome silhouette
        float[] hs = { 6f, 6.2f, 6.3f, 6.2f, 5.9f, 5.4f, 4.8f, 4f, 3f, 2f, 1f }; // r = 0 .. 10
        // Eleven rows, base to cap; each row shifts by lean·t, so the cap leans most.
        int rows = hs.Length;                                                     // 11
        for (int r = 0; r < rows; r++)
        {
            float t = r / (rows - 1f);                        // 0 = base .. 1 = cap
            float shift = lean * t;
            Color c = Color.Lerp(GooColor, GooSurface, t * 0.8f);
            new RectF(cx + shift - hs[r], baseY - r, hs[r] * 2, 1).Draw(_spriteBatch, _pixel, c);
        }
        // inset rim below the base + dark eyes
        new RectF(cx - hs[0], baseY + 1, hs[0] * 2, 1).Draw(_spriteBatch, _pixel, GooColor * 0.7f);
        // Eyes at row 6, shifted by that row's lean.
        int dotR = 6, dr = dotR * 1;
        float dshift = lean * (dotR / (float)(rows - 1));
        new RectF(cx + dshift - 3, baseY - dr, 2, 2).Draw(_spriteBatch, _pixel, SlimeEye);
        new RectF(cx + dshift + 1, baseY - dr, 2, 2).Draw(_spriteBatch, _pixel, SlimeEye);
    }

    // Stretch + squash: stretched tall while falling, eased back after landing.
    private void DrawBlob(Enemy e, RectF rect, bool flash)
    {
        // Stretch grows with fall speed, up to 1.6 at the fall cap.
        float stretch = 1f + MathHelper.Clamp(MathF.Abs(e.VelocityY) / EnemyMaxFall, 0f, 0.6f);   // tall in the air, eased to ~1 on the ground
        // In the first 10px below its spawn the blob gets up to 0.25 extra stretch.
        float settle = 1f - MathHelper.Clamp((rect.Y - e.FallFromY) / 10f, 0f, 1f);
        stretch += settle * 0.25f;
        // Width is 1/stretch of height, so the area stays the same.
        _creatures.DrawStretched(_spriteBatch, "greenblob_drop", rect, 1f / stretch, stretch, _clock, flash, EnemyHitColor);
    }

    private void DrawBones(float cx, float gy)
    {
        // Two bones and a skull, placed from the prop's ground point.
        Color bone = new(222, 214, 196), boneSh = new(64, 58, 52);
        void Bone(float ax, float ay, float bx, float by, float th)
        {
            Vector2 a = new(ax, ay), b = new(bx, by);
            DrawLine(a, Vector2.Normalize(b - a), Vector2.Distance(a, b), th, bone);
            float j = th + 2;
            new RectF(ax - j / 2, ay - j / 2, j, j).Draw(_spriteBatch, _pixel, bone);
            new RectF(bx - j / 2, by - j / 2, j, j).Draw(_spriteBatch, _pixel, bone);
        }
        Bone(cx - 4, gy - 3, cx + 24, gy - 8, 4);            // spine bone
        Bone(cx + 2, gy - 9, cx + 26, gy - 2, 3);            // second rib
        float hx = cx - 18, hy = gy - 14;                    // the skull
        new RectF(hx, hy, 14, 11).Draw(_spriteBatch, _pixel, bone);           // top
        new RectF(hx + 2, hy + 11, 10, 3).Draw(_spriteBatch, _pixel, bone);   // jaw
        new RectF(hx + 2, hy + 4, 4, 4).Draw(_spriteBatch, _pixel, boneSh);  // eye socket
        new RectF(hx + 8, hy + 4, 4, 4).Draw(_spriteBatch, _pixel, boneSh);  // eye socket
    }

    // ---------- iris doors ----------

    private void UpdateDoors(float dt)
    {
        // Door slabs are rebuilt every frame from each door's opening.
        _doorWallsX.Clear();
        _doorFloorsY.Clear();
        if (_room == null) return;
        Vector2 ppos = new(_player.X + _player.W / 2f, _player.Y + _player.H / 2f);
        // Openings move toward open or closed at 1/0.3 per second.
        float rate = dt / DoorOpenTime;
        foreach (PortalDef p in _room.Portals)
        {
            if (p.Edge == PortalEdge.None || p.IsPlaced) continue;
            // The door opens while the hero's centre is within 120px.
            float target = Vector2.Distance(ppos, DoorCenter(p)) < DoorOpenRadius ? 1f : 0f;
            _doorOpen.TryGetValue(p, out float o);
            o = target > o ? MathF.Min(target, o + rate) : MathF.Max(target, o - rate);
            _doorOpen[p] = o;
            // Doors 90% open or more, and all top doors, make no slab.
            if (o >= DoorSolidUntil || p.Edge == PortalEdge.Top) continue;
            RectF slab = DoorSlab(p);
            // A slab that would overlap the hero is left out.
            if (slab.Intersects(_player)) continue;   // never seal the hero in
            if (p.Edge == PortalEdge.Left || p.Edge == PortalEdge.Right) _doorWallsX.Add(slab);
            else _doorFloorsY.Add(slab);
        }
    }

    /// <summary>
    /// Centre of the opening on its wall.
    /// </summary>
    private Vector2 DoorCenter(PortalDef p)
    {
        float half = p.Size / 2f;
        return p.Edge switch
        {
            PortalEdge.Left => new Vector2(0, p.At + half),
            PortalEdge.Right => new Vector2(RoomW, p.At + half),
            PortalEdge.Top => new Vector2(p.At + half, 0),
            _ => new Vector2(p.At + half, RoomH)
        };
    }

    /// <summary>
    /// Side doors give thin wall slabs; top and bottom give 40px floor slabs.
    /// </summary>
    private RectF DoorSlab(PortalDef p) => p.Edge switch
    {
        PortalEdge.Left => new RectF(0, p.At, DoorSlabT, p.Size),
        PortalEdge.Right => new RectF(RoomW - DoorSlabT, p.At, DoorSlabT, p.Size),
        PortalEdge.Top => new RectF(p.At, 0, p.Size, DoorFloorT),
        _ => new RectF(p.At, RoomH - DoorFloorT, p.Size, DoorFloorT)
    };

    /// <summary>
    /// Draws an iris door: a flattened ellipse seal inside the room, a pupil sized by the opening,
    /// and seven blades.
    /// </summary>
    private void DrawIrisDoor(PortalDef p, float open)
    {
        bool lr = p.Edge == PortalEdge.Left || p.Edge == PortalEdge.Right;
        float half = p.Size / 2f;
        float hy = half;                             // full semi-axis along the edge
        // A 120px door seals 12px deep.
        float closeDepth = half * DoorFlatten;              // the closed seal sits inside the room, so the door reads entirely on-screen
        float depth = lr ? closeDepth : hy;          // horizontal half-extent
        float along = lr ? hy : closeDepth;          // vertical half-extent
        float cx = p.Edge switch { PortalEdge.Left => depth, PortalEdge.Right => RoomW - depth, _ => p.At + half };
        float cy = p.Edge switch { PortalEdge.Top => along, PortalEdge.Bottom => RoomH - along, _ => p.At + half };
        Color housing = Scale(_platformColor, 0.55f);
        Color petal = Color.Lerp(_platformColor, Color.White, 0.3f);
        Color petalRim = Color.Lerp(_platformColor, Color.White, 0.6f);
        Color blade = Scale(petal, 0.45f);
        Color pupil = Scale(_background, 0.35f);

        // static seal: housing ring -> petal band -> lit inner rim (behind the blades)
        FillEllipse(cx, cy, depth + 4f, along + 4f, housing);
        FillEllipse(cx, cy, depth, along, petalRim);
        FillEllipse(cx, cy, depth * 0.86f, along * 0.86f, petal);

        // The pupil grows from the centre with the opening.
        float rdx = open * depth, rdy = open * along;  // opening pupil — radial from the unchanged center
        FillEllipse(cx, cy, rdx, rdy, pupil);

        // 7 blades from the pupil's rim to the seal; they twist as the door closes
        int blades = 7;
        // Blades turn up to 0.2π as the door closes.
        float rot = (1f - open) * (MathF.PI / 7f) * 1.4f;
        for (int i = 0; i < blades; i++)
        {
            float ang = i * (MathF.PI * 2f / blades) + rot;
            Vector2 dir = new(MathF.Cos(ang), MathF.Sin(ang));
            Vector2 inner = new(cx + dir.X * rdx, cy + dir.Y * rdy);
            Vector2 outer = new(cx + dir.X * depth, cy + dir.Y * along);
            Vector2 d = outer - inner;
            if (d.Length() > 1f) DrawLine(inner, Vector2.Normalize(d), d.Length(), 2f, blade);
        }
    }

    // Filled ellipse drawn as horizontal 1px scanline strips.
    private void FillEllipse(float cx, float cy, float rx, float ry, Color col)
    {
        // Radii under half a pixel draw nothing.
        if (rx < 0.5f || ry < 0.5f) return;
        int y0 = (int)MathF.Floor(cy - ry), y1 = (int)MathF.Ceiling(cy + ry);
        for (int y = y0; y <= y1; y++)
        {
            float v = ((y + 0.5f - cy) / ry);
            if (v < -1f || v > 1f) continue;
            // Each scanline's half-width is rx·√(1-v²).
            float half = rx * MathF.Sqrt(Math.Max(0f, 1f - v * v));
            new RectF(cx - half, y, half * 2f, 1).Draw(_spriteBatch, _pixel, col);
        }
    }

    // ---------- helpers ----------

    // Pulls a velocity toward zero by `amount` without overshoot — the momentum drag.
    private static float ApplyDrag(float v, float amount)
    {
        // Moves toward zero by amount and stops at zero.
        if (v > 0) return MathHelper.Max(0f, v - amount);
        if (v < 0) return MathHelper.Min(0f, v + amount);
        return 0f;
    }

    /// <summary>
    /// Compares with last frame's stored keyboard, so Update must store kb on every path.
    /// </summary>
    private bool JustPressed(KeyboardState now, Keys key) => now.IsKeyDown(key) && _prevKeyboard.IsKeyUp(key);
    private bool JustReleased(KeyboardState now, Keys key) => now.IsKeyUp(key) && _prevKeyboard.IsKeyDown(key);

    // The hero's ship is solid only while it is present on the planet during the active phase.
    private bool ShipSolid() => _shipPresent && _scene == Scene.Planet && _planetPhase == PlanetPhase.Active;

    // Snap the hero's feet onto whatever solid is just below him.
    private void SnapToGround()
    {
        // Puts the feet on the rest surface below.
        _player.Y = RestSurfaceY(_player) - _player.H;
    }

    // Where the hero's feet would rest from his current position (`r` at his current top):
    // the first solid whose top is at/below his top and which overlaps him horizontally, or the
    // land top under his center, whichever is higher; the room floor otherwise.
    private float RestSurfaceY(RectF r)
    {
        // Nearest solid top at or below the box top that overlaps it, or land under its centre;
        // else the room bottom.
        float restY = r.Y;
        float best = RoomH;
        var moving = SolidRects(Solid.MoveY);
        foreach (RectF sr in moving)
            if (sr.Y >= restY && r.Right > sr.X && r.X < sr.Right && sr.Y < best) best = sr.Y;
        float centerX = r.X + r.W / 2f;                                          // the land under his center
        float landTopY = LandTopAt(centerX, restY);
        if (landTopY < best) best = landTopY;
        return best;
    }

    // Would a hero of size `r` fit standing on his rest surface? True when nothing is overhead;
    // otherwise the gap between the rest surface and the lowest overhead underside must hold him.
    private bool HeroFitsAt(RectF r)
    {
        // Lowest overhead underside from solids and hanging lands; none means he fits.
        float floorY = RestSurfaceY(r);
        float ceilH = float.MinValue;
        var moving = SolidRects(Solid.MoveY);
        foreach (RectF sr in moving)
            if (sr.Bottom <= floorY && r.Right > sr.X && r.X < sr.Right) ceilH = MathF.Max(ceilH, sr.Bottom);
        ceilH = MathF.Max(ceilH, LandUndersideBelow(r.X + r.W / 2f, floorY));
        if (ceilH == float.MinValue) return true;                                // nothing overhead — a room has no need to declare a roof
        // The gap must be at least the box height.
        return floorY - ceilH >= r.H;
    }

    // Grounded = standing on top of any of the room's surfaces.
    private bool IsOnGround()
    {
        // Uses the move-Y set, so door wall slabs don't count as ground.
        return Collision.IsGrounded(_player, BuildSurfaces(Solid.MoveY), RoomH, LandStep);
    }

    // Whether a single point has a standable surface to keep going onto: the room floor, any solid
    // rect, or a non-ceiling land mass whose top is at or just below `y`. Used to
    // decide whether an enemy may walk forward or must turn around at a cliff edge.
    private bool HasSupportAt(float x, float y)
    {
        // A 1x2 probe; the room bottom always counts as support.
        RectF p = new(x, y, 1, 2);
        if (p.Bottom >= RoomH) return true;                                      // a step off the floor is still a walkable end
        var moving = SolidRects(Solid.MoveY);
        foreach (RectF s in moving) if (p.Intersects(s)) return true;
        foreach (LandMass land in _lands)
            if (!land.Ceiling && x >= land.X && x <= land.X + land.W && land.SurfaceAt(x) <= y + LandStep) return true;
        return false;
    }

    // Whether there's a walkable floor directly ahead (a small step off the feet) for an enemy walking.
    private bool GroundAhead(Enemy e)
    {
        // Probe 4px past the leading edge, 2px below the feet.
        float ax = e.VelocityX >= 0 ? e.Rect.Right + EnemyLedgeProbe : e.Rect.X - EnemyLedgeProbe;         // patch just past the leading edge
        return HasSupportAt(ax, e.Rect.Bottom + 2f);                             // no floor => it stops (turns around)
    }

    // Flickers: fall under gravity, patrol back and forth and shoot at the player in front of them;
    // a staring one only turns to face him.
    private void UpdateFlicker(Enemy e, float dt)
    {
        // Cooldown, gravity and Y first; a staring flicker only turns.
        if (e.ShootCooldown > 0) e.ShootCooldown -= dt;
        e.VelocityY = MathF.Min(e.VelocityY + EnemyGravity * dt, EnemyMaxFall);
        MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);

        if (e.Stare)                                                             // turret: only turns to face the player
        {
            float ecx = e.Rect.X + e.Rect.W / 2f, pcx = _player.X + _player.W / 2f;
            e.VelocityX = pcx >= ecx ? 1f : -1f;
            return;
        }

        // Patrol speed is forced each frame; walls and edges reverse it.
        float dir = e.VelocityX >= 0 ? 1f : -1f;
        e.VelocityX = dir * FlickerSpeed;
        bool blocked = MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt);
        if (blocked || AtPatrolEdge(e, dir)) { dir = -dir; e.VelocityX = dir * FlickerSpeed; }

        if (e.ShootCooldown <= 0)                                                // shoots at the player when he is in front and in range
        {
            float ecx = e.Rect.X + e.Rect.W / 2f, ecy = e.Rect.Y + e.Rect.H / 2f;
            float pcx = _player.X + _player.W / 2f, pcy = _player.Y + _player.H / 2f;
            float dx = pcx - ecx, dy = pcy - ecy;
            // Fires only when the hero is more than 6px ahead in its facing and within 200px.
            if (MathF.Abs(dx) > 6f && MathF.Sign(dx) == (int)dir && dx * dx + dy * dy <= FlickerSightRange * FlickerSightRange)
            {
                float fx = ecx + dir * (e.Rect.W / 2f + 4f);
                // Shot from just in front of the body at the hero's centre, reaching 360px.
                ShootFireball(fx, ecy - 2f, pcx - fx, pcy - (ecy - 2f), FlickerFireballRange);
                e.ShootCooldown = FlickerShootCooldown;
            }
        }
    }

    // Where a flicker's patrol ends: the edge of the land or platform it rides, or no ground ahead.
    // `dir` is +1 right / -1 left.
    private bool AtPatrolEdge(Enemy e, float dir)
    {
        // A rider patrols its mover's width; others use the ground probe.
        float leadEdge = (dir > 0 ? e.Rect.Right : e.Rect.X) + dir * EnemyLedgeProbe;         // probe x just past the leading side
        if (e.RideMover is LandMass mass)
            return leadEdge < mass.X || leadEdge > mass.X + mass.W;
        if (e.RideMover is PlatMover pm)
        {
            RectF pl = _platforms[pm.Index];
            return leadEdge < pl.X || leadEdge > pl.Right;
        }
        return !GroundAhead(e);
    }

    // ---------- fire snake ----------

    private void ShootFireball(float x, float y, float dx, float dy, float range = FireballRange)
    {
        // A near-zero direction becomes right; then normalized to fireball speed.
        Vector2 d = new(dx, dy);
        if (d.LengthSquared() < 1f) d = new Vector2(1f, 0f);
        d.Normalize();
        _fireballs.Add(new Fireball
        {
            Rect = RectF.FromCenter(x, y, FireballSize, FireballSize),
            Velocity = d * FireballSpeed,
            MaxRange = range
        });
    }

    /// <summary>
    /// Runs the snake's cycle: submerged, emerging, three shots, waiting, submerging. The body's
    /// height follows SnakeRise.
    /// </summary>
    private void UpdateFireSnake(Enemy e, float dt)
    {
        // always faces the player
        if (e.HitFlash > 0) e.HitFlash -= dt;
        float headX = e.Rect.X + FireSnakeW / 2f;
        float pcx = _player.X + _player.W / 2f;
        // Only the sign matters; it sets the facing and shot side.
        e.VelocityX = pcx >= headX ? 1f : -1f;

        e.SnakeTimer -= dt;
        switch (e.SnakePhase)
        {
            case FireSnakePhase.Submerged:
                e.SnakeRise = 0f;
                if (e.SnakeTimer <= 0f)
                {
                    e.SnakePhase = FireSnakePhase.Emerging;
                    e.SnakeTimer = FireSnakeEmergeTime;
                }
                break;
            case FireSnakePhase.Emerging:
                // Rise eases in as the timer falls.
                e.SnakeRise = 1f - MathHelper.Clamp(e.SnakeTimer / FireSnakeEmergeTime, 0f, 1f);
                if (e.SnakeTimer <= 0f)
                {
                    e.SnakeRise = 1f;
                    e.SnakePhase = FireSnakePhase.Firing;
                    e.SnakeShots = FireSnakeShots;
                    e.SnakeTimer = FireSnakeFirstShotDelay;
                }
                break;
            case FireSnakePhase.Firing:
                e.SnakeRise = 1f;
                if (e.SnakeTimer <= 0f)
                {
                    // Fired from the head side toward the hero's centre.
                    float dirSign = e.VelocityX >= 0f ? 1f : -1f;
                    float fx = headX + dirSign * 8f;
                    float fy = e.Rect.Y + 12f;
                    float torso = _player.Y + _player.H / 2f;
                    ShootFireball(fx, fy, pcx - fx, torso - fy, FireballRange);
                    e.SnakeShots--;
                    if (e.SnakeShots <= 0)
                    {
                        e.SnakePhase = FireSnakePhase.Waiting;
                        e.SnakeTimer = FireSnakeWaitTime;
                    }
                    else e.SnakeTimer = FireSnakeShotInterval;
                }
                break;
            case FireSnakePhase.Waiting:
                e.SnakeRise = 1f;
                if (e.SnakeTimer <= 0f)
                {
                    e.SnakePhase = FireSnakePhase.Submerging;
                    e.SnakeTimer = FireSnakeSubmergeTime;
                }
                break;
            case FireSnakePhase.Submerging:
                // Rise falls to 0 as the timer runs out.
                e.SnakeRise = MathHelper.Clamp(e.SnakeTimer / FireSnakeSubmergeTime, 0f, 1f);
                if (e.SnakeTimer <= 0f)
                {
                    e.SnakeRise = 0f;
                    e.SnakePhase = FireSnakePhase.Submerged;
                    e.SnakeTimer = FireSnakeSubmergedTime;
                }
                break;
        }

        // The body grows up from its base to 190px at full rise.
        float headH = e.SnakeRise * FireSnakeH;
        e.Rect = new RectF(e.Rect.X, e.SnakeBaseY - headH, FireSnakeW, headH);
    }

    // ---------- car body: scorcher pipes ----------

    private void BuildWallPipes(Room room)
    {
        // Escaped scorchers are cleared with the pipes.
        _wallPipes.Clear();
        _escapedBirds.Clear();
        var ys = new List<float>();
        foreach (WallPipeSpec ws in room.WallPipes)
        {
            // "right" puts the pipe on the right wall, pointing left.
            int d = string.Equals(ws.Side, "right", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
            float y;                                                 // scripted height, or a random one well clear of the floor/spawns
            if (ws.Y.HasValue) y = ws.Y.Value;
            else
            {
                // With room H 480 random heights lie in 170..260, up to 40 tries keeping 84px from
                // other pipes.
                float lo = PipeYTop, hi = room.H - PipeYBottomGap;
                int tries = 0;
                do { y = lo + (float)_rng.NextDouble() * (hi - lo); tries++; }
                while (tries < 40 && ys.Exists(v => MathF.Abs(v - y) < PipeMinSpacing));
            }
            ys.Add(y);
            // The first emergence comes after 0.6 to 7.1s.
            _wallPipes.Add(new WallPipe { Y = y, Dir = d, Timer = 0.6f + (float)_rng.NextDouble() * ScorcherIntervalMax });
        }
    }

    private void UpdateWallPipes(float dt)
    {
        foreach (WallPipe p in _wallPipes)
        {
            p.Timer -= dt;
            if (p.Timer > 0f) continue;
            // With four scorchers live, a due pipe skips its turn but still resets its timer.
            if (CountScorchers() < ScorcherCap) SpawnScorcher(p);    // a full bench skips the emergence this round
            p.Timer = ScorcherIntervalMin + (float)_rng.NextDouble() * (ScorcherIntervalMax - ScorcherIntervalMin);
        }
    }

    private int CountScorchers()
    {
        int n = 0;
        foreach (Enemy e in _enemies) if (e.Kind == EnemyKind.Scorcher) n++;
        return n;
    }

    private void SpawnScorcher(WallPipe pipe)
    {
        // The scorcher starts at the pipe mouth.
        float spawnX = (pipe.Dir > 0 ? 0f : RoomW) + pipe.Dir * PipeLen;
        _enemies.Add(new Enemy
        {
            Kind = EnemyKind.Scorcher,
            Rect = RectF.FromCenter(spawnX, pipe.Y, ScorcherW, ScorcherH),
            VelocityX = pipe.Dir * ScorcherSpeed,
            Health = ScorcherHealth,
            State = EnemyState.Walking
        });
    }

    // A scorcher flies straight across the room — it never falls — until it's past the far wall,
    // where it counts as escaped.
    private void UpdateScorcher(Enemy e, float dt)
    {
        // Flies without collision; once fully outside the room it is queued for removal.
        e.Rect.X += e.VelocityX * dt;
        if (e.Rect.Right < 0f || e.Rect.X > RoomW) _escapedBirds.Add(e);
    }

    // ---------- cathedral: dropping fireballs ----------

    private void BuildFireDroppers(Room room)
    {
        // Boulders and poofs reset with the droppers.
        _fireDroppers.Clear();
        _fireBoulders.Clear();
        _boulderPoofs.Clear();
        foreach (FireDropperSpec fd in room.FireDroppers)
            _fireDroppers.Add(new FireDropper { X = fd.X, Timer = 1.2f + (float)_rng.NextDouble() * DropperIntervalMax });
    }

    private void UpdateFireDroppers(float dt)
    {
        foreach (FireDropper fd in _fireDroppers)
        {
            fd.Timer -= dt;
            if (fd.Timer <= 0f)
            {
                // A due dropper adds a boulder under the cap, at y 63, falling at 60 to start.
                if (_fireBoulders.Count < FireBoulderCap)
                    _fireBoulders.Add(new FireBoulder { Rect = RectF.FromCenter(fd.X, 63f, FireBoulderSize, FireBoulderSize), VelY = 60f });
                fd.Timer = DropperIntervalMin + (float)_rng.NextDouble() * (DropperIntervalMax - DropperIntervalMin);
            }
        }
    }

    // ---------- volcano: vents ----------

    private void BuildFireVents(Room room)
    {
        // Placed vents first, then one at the middle of each land flagged Vent.
        _fireVents.Clear();
        foreach (FireVentSpec v in room.FireVents)
            _fireVents.Add(new FireVent { X = v.X, Y = v.Y, Timer = 0.8f + (float)_rng.NextDouble() * FireVentIntervalMax });
        // land-borne vents ride their land; the nozzle position is resolved from the land's
        // current surface every frame.
        for (int i = 0; i < room.Lands.Count && i < _lands.Count; i++)
        {
            var ls = room.Lands[i];
            if (!ls.Vent) continue;
            LandMass land = _lands[i];
            float off = land.W / 2f;
            _fireVents.Add(new FireVent { Ride = land, OffX = off, X = land.X + off, Y = land.SurfaceAt(land.X + off), Timer = 0.8f + (float)_rng.NextDouble() * FireVentIntervalMax });
        }
    }

    private void UpdateFireVents(float dt)
    {
        // Cycle: idle timer, warning 0.55s, active 0.85s, then a new idle of 2 to 3.6s.
        foreach (FireVent v in _fireVents)
        {
            if (v.Ride != null)                                      // the land is moving — the vent grows out of its live surface
            {
                // Riding vents follow their land's current surface.
                v.X = v.Ride.X + v.OffX;
                v.Y = v.Ride.SurfaceAt(v.X);
            }
            if (v.Active > 0f)
            {
                v.Active -= dt;
                RectF jet = new(v.X - FireVentWidth / 2f, v.Y - FireVentJetHeight, FireVentWidth, FireVentJetHeight);
                // The active jet hurts and pops the hero up, without sideways knockback.
                if (_player.Intersects(jet) && _invulnTimer <= 0)
                {
                    _health -= FireVentDamage; _invulnTimer = InvulnTime; _velocity.Y = -KnockbackY; _isJumping = false;
                    if (_health <= 0) BeginDeath();
                }
                if (v.Active <= 0f) v.Timer = FireVentIntervalMin + (float)_rng.NextDouble() * (FireVentIntervalMax - FireVentIntervalMin);
            }
            else if (v.Warn > 0f)
            {
                v.Warn -= dt;
                // Turning active also throws a flicker out of the nozzle.
                if (v.Warn <= 0f) { v.Active = FireVentActiveTime; SpawnVentFlicker(v); }
            }
            else
            {
                v.Timer -= dt;
                if (v.Timer <= 0f) v.Warn = FireVentWarnTime;
            }
        }
    }

    /// <summary>
    /// No flicker once six live; it goes toward the hero and pops up.
    /// </summary>
    private void SpawnVentFlicker(FireVent v)
    {
        int fl = 0;
        foreach (Enemy e in _enemies) if (e.Kind == EnemyKind.Flicker) fl++;
        if (fl >= FireVentFlickerCap) return;
        int dir = _player.X + _player.W / 2f < v.X ? -1 : 1;
        _enemies.Add(new Enemy
        {
            Rect = new RectF(v.X - EnemyWidth / 2f, v.Y - EnemyHeight, EnemyWidth, EnemyHeight),
            VelocityX = dir * FlickerSpeed,
            VelocityY = -FireVentFlickerPop,                                 // thrown out of the jet from the nozzle
            Health = FlickerHealth,
            State = EnemyState.Walking,
            Kind = EnemyKind.Flicker,
            Surface = Surface.Floor,
            Spawn = null,                                      // not tied to a spawn point
            CrawlLeft = EnemyAi.CrawlDistance(_rng.NextDouble(), SkitterCrawlMin, SkitterCrawlMax)
        });
    }

    /// <summary>
    /// Plinth, collar and opening; the glow flashes fast while warning.
    /// </summary>
    private void DrawFireVentTubes()
    {
        Color cap = new(84, 78, 74), rim = new(150, 158, 168), bore = new(20, 16, 20);
        foreach (FireVent v in _fireVents)
        {
            float w = FireVentWidth;
            new RectF(v.X - w / 2 - 4, v.Y - 12, w + 8, 14).Draw(_spriteBatch, _pixel, cap);   // squat plinth
            new RectF(v.X - w / 2 - 6, v.Y - 12, w + 12, 4).Draw(_spriteBatch, _pixel, rim);   // brass collar
            new RectF(v.X - w / 2, v.Y - 10, w, 10).Draw(_spriteBatch, _pixel, bore);          // dark opening
            float glow = v.Warn > 0 ? 0.55f + 0.45f * MathF.Abs(MathF.Sin(_clock * 22f)) : 0.3f + 0.15f * MathF.Sin(_clock * 4f + v.X);
            new RectF(v.X - w / 2 + 1, v.Y - 8, w - 2, 5).Draw(_spriteBatch, _pixel, new Color(230, 96, 30) * glow); // mouth glow
        }
    }

    /// <summary>
    /// Active jets: base pool, three tongues and sparks, with height following the remaining time.
    /// </summary>
    private void DrawFireVentJets()
    {
        foreach (FireVent v in _fireVents)
        {
            if (v.Active <= 0f) continue;
            float t = v.Active / FireVentActiveTime;
            // Height jumps to 15% at once and reaches full within the first 0.5 of the time ratio.
            float h = FireVentJetHeight * MathF.Min(1f, t * 1.7f + 0.15f);
            float w = FireVentWidth;
            new RectF(v.X - w * 0.75f, v.Y - 7, w * 1.5f, 8).Draw(_spriteBatch, _pixel, new Color(255, 150, 50) * 0.5f); // base pool
            DrawFlameTongue(v.X, v.Y, h, w * 1.05f, v.X * 1.3f);                                                 // main tongue
            DrawFlameTongue(v.X - w * 0.32f, v.Y, h * 0.78f, w * 0.6f, v.X * 2.1f + 11f);          // flicking side tongues
            DrawFlameTongue(v.X + w * 0.32f, v.Y, h * 0.72f, w * 0.55f, v.X * 0.7f + 37f);
            for (int k = 0; k < 3; k++)                                                      // a few sparks climbing the column
            {
                float phase = v.X + k * 21f;
                float sy = v.Y - h * (0.55f + 0.4f * Frac01(_clock * 0.6f + phase));
                new RectF(v.X + MathF.Sin(_clock * 9f + phase) * w * 0.6f - 1.5f, sy - 1.5f, 3, 3).Draw(_spriteBatch, _pixel, new Color(255, 210, 120) * 0.8f);
            }
        }
    }

    /// <summary>
    /// Sixteen bands from base to tip, narrowing, curling more near the tip and shading from pale
    /// to ember.
    /// </summary>
    private void DrawFlameTongue(float cx, float baseY, float h, float w, float phase)
    {
        float seg = h / 16f;
        for (int s = 0; s < 16; s++)
        {
            float f = s / 15f;                                    // 0 base .. 1 tip
            float segY = baseY - f * h;
            float width = w * (1f - f) * (0.85f + 0.3f * MathF.Sin(_clock * 10f + phase + f * 4f));
            float curl = MathF.Sin(_clock * 12f + phase + f * 6f) * (w * 0.55f) * f;
            float sway = cx + curl;
            Color c = f < 0.22f ? new Color(255, 244, 200) : f < 0.5f ? new Color(255, 178, 58) : f < 0.78f ? new Color(228, 92, 26) : new Color(150, 42, 16); // core → mid → edge → ember
            float flick = 0.72f + 0.28f * MathF.Sin(_clock * 26f + phase + s);
            new RectF(sway - width / 2, segY - seg, MathF.Max(2f, width), seg + 1).Draw(_spriteBatch, _pixel, c * flick);
        }
    }

    /// <summary>
    /// Fraction in 0..1, also for negative x.
    /// </summary>
    private static float Frac01(float x) => x - MathF.Floor(x);             // 0..1 fractional part (good for negatives too)

    // Dropped boulders fall, land and roll downhill off slopes; they burst on ground surfaces, near the
    // room's bottom, or against the hero (hurting him unless he wears fire armor). Poofs age out, and a
    // dead spider's area keeps bursting for a while.
    private void UpdateFireBoulders(float dt)
    {
        // Boulders burst once they reach 80px above the room bottom.
        float floorY = RoomH - BoulderFloorMargin;
        for (int i = _fireBoulders.Count - 1; i >= 0; i--)
        {
            FireBoulder fb = _fireBoulders[i];
            fb.Rect.X += fb.VelX * dt;                           // horizontal roll

            float rx = fb.Rect.X + fb.Rect.W / 2f;               // surface under the ball
            // Looks for surfaces from 20px above the ball's top downward.
            float topY = BoulderSurfaceAt(rx, fb.Rect.Y - BoulderReach, out bool onFloor, out LandMass onLand);
            // Lands only when falling and within 8px of the surface.
            bool landed = topY < float.MaxValue && fb.VelY >= 0f && fb.Rect.Y + fb.Rect.H >= topY - BoulderSnapBand;
            if (landed)
            {
                bool wasAir = !fb.Grounded;
                fb.Rect.Y = topY - fb.Rect.H;
                fb.VelY = 0f;
                fb.Grounded = true;
                // Newly landed or stopped boulders roll downhill on a land, or keep their
                // direction on the flat.
                if (wasAir || fb.VelX == 0f)                     // roll off the slope's downhill lean, or keep the current direction on flat ground
                {
                    int dh = SlopeDownhill(onLand);
                    if (dh == 0) dh = fb.VelX >= 0f ? 1 : -1;
                    fb.VelX = dh * FireBoulderRollSpeed;
                }
            }
            else
            {
                fb.Grounded = false;
                fb.VelY += FireBoulderGravity * dt;
                fb.Rect.Y += fb.VelY * dt;
            }

            // Spin follows roll speed, or fall speed while not rolling.
            fb.Spin += (fb.VelX != 0 ? fb.VelX : fb.VelY) * dt * 0.06f;
            float cx0 = fb.Rect.X + fb.Rect.W / 2f;
            // Landing on ground bursts; landing on a floating land keeps rolling.
            if (landed && onFloor)                               // thudded onto the ground: a soft pop
            {
                _boulderPoofs.Add(new BoulderPoof { X = cx0, Y = MathF.Min(fb.Rect.Y + fb.Rect.H, RoomH) });
                _fireBoulders.RemoveAt(i);
            }
            else if (fb.Rect.Y + fb.Rect.H >= floorY || fb.Rect.Y > RoomH + 60f)
            {
                _boulderPoofs.Add(new BoulderPoof { X = cx0, Y = MathF.Min(fb.Rect.Y + fb.Rect.H, RoomH) });
                _fireBoulders.RemoveAt(i);
            }
            else if (_player.Intersects(fb.Rect))
            {
                // With fire armor a boulder always bursts harmlessly; otherwise it bursts only
                // when it can hurt.
                if (_pilot.HasFireArmor || _invulnTimer <= 0)
                {
                    if (!_pilot.HasFireArmor)
                    {
                        _health -= FireBoulderDamage; _invulnTimer = InvulnTime;
                        int dir = _player.X + _player.W / 2f < cx0 ? -1 : 1;   // knocked away
                        _velocity.X = dir * KnockbackX;
                        _velocity.Y = -KnockbackY;
                        _isJumping = false;
                    }
                    _boulderPoofs.Add(new BoulderPoof { X = cx0, Y = fb.Rect.Y + fb.Rect.H });
                    _fireBoulders.RemoveAt(i);
                    if (_health <= 0) BeginDeath();
                }
            }
        }
        for (int k = _boulderPoofs.Count - 1; k >= 0; k--)
        {
            BoulderPoof poof = _boulderPoofs[k];
            poof.Age += dt;
            if (poof.Age >= 0.32f) _boulderPoofs.RemoveAt(k);
            else _boulderPoofs[k] = poof;
        }
        // Death bursts add a poof every 0.05s.
        if (_spiderDeathBurst > 0f)                                              // the dead spider's chamber keeps going off
        {
            _spiderDeathBurst -= dt; _spiderBurstTick -= dt;
            if (_spiderBurstTick <= 0f)
            {
                _spiderBurstTick = 0.05f;
                float bx = _spiderDeathArea.X + (float)_rng.NextDouble() * _spiderDeathArea.W;
                float by = _spiderDeathArea.Y + (float)_rng.NextDouble() * _spiderDeathArea.H;
                _boulderPoofs.Add(new BoulderPoof { X = bx, Y = by });
            }
        }
    }

    // Surface a boulder lands on: the nearest top at or below `refY`, of a non-ceiling land mass or a
    // ground platform. Reports whether that surface is ground and which land (if any) it belongs to.
    private float BoulderSurfaceAt(float x, float refY, out bool isGround, out LandMass onLand)
    {
        // The highest surface at or below refY among lands and ground platforms, reporting whether
        // it is ground and which land.
        float topY = float.MaxValue; isGround = false; onLand = null;
        foreach (LandMass land in _lands)
            if (!land.Ceiling && x >= land.X && x <= land.X + land.W)
            {
                float sy = land.SurfaceAt(x);
                if (sy >= refY && sy < topY) { topY = sy; isGround = land.Grounded; onLand = land; }
            }
        foreach (RectF r in _platforms)
            if (IsGround(r) && x >= r.X && x <= r.Right && r.Y >= refY && r.Y < topY)
            { topY = r.Y; isGround = true; onLand = null; }
        return topY;
    }

    // Downhill direction along a land's arc (-1 left, 1 right, 0 flat): the surface is sampled near both ends.
    private static int SlopeDownhill(LandMass land)
    {
        // Compares the surface 3px inside each end; equal means flat.
        if (land == null) return 0;
        float yl = land.SurfaceAt(land.X + 3f), yr = land.SurfaceAt(land.X + land.W - 3f);
        return yr > yl ? 1 : yl > yr ? -1 : 0;
    }

    // A skitter's probe point against the world: outside the room, any solid rect, or a land mass.
    private bool SkitterSolid(float x, float y)
    {
        // Outside the room sides or bottom counts as solid; the top does not.
        if (x < 0 || x >= RoomW || y >= RoomH) return true;
        RectF probe = new(x - 1, y - 1, 2, 2);
        var pts = SolidRects(Solid.Point);
        foreach (RectF r in pts) if (probe.Intersects(r)) return true;
        return LandSolidAt(x, y);
    }

    // The floor surface nearest a skitter's current bottom edge, if there's one within reach (a land
    // mass or a solid rect top); NaN otherwise.
    private float SkitterFloorY(float cx, float curBottom)
    {
        // The closest surface within 23px of the bottom.
        float best = float.NaN;
        float bestDist = 23f;
        foreach (LandMass land in _lands)
        {
            if (land.Ceiling || cx < land.X || cx > land.X + land.W) continue;
            float sy = land.SurfaceAt(cx);
            float d = MathF.Abs(sy - curBottom);
            if (d < bestDist) { bestDist = d; best = sy; }
        }
        var movRects = SolidRects(Solid.MoveY);
        foreach (RectF r in movRects)
        {
            if (cx < r.X || cx > r.Right) continue;
            float d = MathF.Abs(r.Y - curBottom);
            if (d < bestDist) { bestDist = d; best = r.Y; }
        }
        return best;
    }

    /// <summary>Enemies ride tubes as a transport network. An enemy
    /// overlapping a mouth enters that tube; inside, gravity stops and the
    /// enemy crawls the route at TubeSpeed.</summary>
    private bool TryEnterTube(Enemy e)
    {
        // The first tube whose mouth takes the enemy wins.
        foreach (var t in _tubes)
        {
            int entry = t.EntryMouth(e.Rect, e.VelocityX, e.VelocityY);
            if (entry >= 0) { EnterTube(e, t, entry); return true; }
        }
        return false;
    }

    // The enemy rides to a random other mouth (never back out
    // the one it came in by, unless the tube has only one).
    private void EnterTube(Enemy e, Tube t, int entryLeaf)
    {
        int dest = entryLeaf;
        // A new exit is drawn until it differs from the entry.
        if (t.Mouths.Count > 1)
            while (dest == entryLeaf) dest = _rng.Next(t.Mouths.Count);

        var c = new Vector2(e.Rect.X + e.Rect.W / 2f, e.Rect.Y + e.Rect.H / 2f);
        // Holes may cut the route short; it starts from the enemy's centre.
        var route = ApplyHoles(t, t.BuildRoute(entryLeaf, dest)).WithEntry(c);
        e.Route = route;
        e.RouteDist = 0f;
        e.VelocityX = 0f;
        e.VelocityY = 0f;
        // Snap onto the physical route start so draw and movement positions
        // agree exactly.
        var p = route.PointAt(0f);
        // The body snaps onto the route start.
        e.Rect = RectF.FromCenter(p.X, p.Y, e.Rect.W, e.Rect.H);
    }

    /// <summary>Holes in the tube's ceiling/floor. At each hole along
    /// the route (in route order) a coin flip decides whether the enemy leaves
    /// through it; if so the route ends there, exiting through the wall.</summary>
    private TubeRoute ApplyHoles(Tube t, TubeRoute route)
    {
        // Holes are tried in route order; each gives a 50% chance to leave through it.
        if (!_tubeHoles.TryGetValue(t, out var holes)) return route;
        var hits = new List<(float dist, bool top)>();
        foreach (var (pos, top) in holes)
        {
            float d = route.DistOf(pos);
            // Holes within 1px of either end are ignored.
            if (d > 1f && d < route.Length - 1f) hits.Add((d, top));
        }
        hits.Sort((a, b) => a.dist.CompareTo(b.dist));
        foreach (var (d, top) in hits)
        {
            if (_rng.NextDouble() >= 0.5 /* 50% */) continue;
            var pos = route.PointAt(d);
            var dir = new Vector2(0f, top ? -1f : 1f);   // through the wall
            // The route ends at the hole, with an exit just past the tube wall.
            return route.Sub(d, new Tube.Mouth(pos + dir * (t.Bore / 2f), dir));
        }
        return route;
    }

    /// <summary>Authored HoleAt positions are used as they are;
    /// otherwise hole candidates are placed every 150px along each horizontal
    /// run, on the side(s) named by HoleSide, and kept only where the space
    /// beyond the wall is clear of platforms.</summary>
    private void BuildTubeHoles()
    {
        _tubeHoles.Clear();
        foreach (var t in _tubes)
        {
            // Authored holes are used as given.
            if (t.HoleAt.Count > 0)
            {
                // Authored wall position(s) (the puzzle): exactly, every visit.
                _tubeHoles[t] = new List<(Vector2, bool)>(t.HoleAt);
                continue;
            }
            if (string.IsNullOrEmpty(t.HoleSide)) continue;
            // HoleSide names which walls get candidate holes.
            bool bottom = t.HoleSide == "bottom" || t.HoleSide == "both";
            bool top = t.HoleSide == "top" || t.HoleSide == "both";
            float halfBore = t.Bore / 2f, width = t.Bore;
            var holes = new List<(Vector2 pos, bool top)>();
            var pts = t.Points;
            for (int k = 0; k < pts.Count - 1; k++)
            {
                // Only horizontal runs get holes.
                if (MathF.Abs(pts[k].Y - pts[k + 1].Y) > 0.5f) continue;  // horizontals
                float y = pts[k].Y;
                float a = MathF.Min(pts[k].X, pts[k + 1].X), b = MathF.Max(pts[k].X, pts[k + 1].X);
                // Candidates every 150px, one bore in from each end; a run from 100 to 600 with
                // bore 40 gives 140, 290 and 440.
                for (float x = a + width; x <= b - width; x += 150f)      // one attempt/band
                {
                    // A hole is kept when 30px beyond the wall is clear.
                    if (bottom && ClearOfPlatforms(x, y + halfBore + 2f, +30f))
                        holes.Add((new Vector2(x, y), false));
                    if (top && ClearOfPlatforms(x, y - halfBore - 2f, -30f))
                        holes.Add((new Vector2(x, y), true));
                }
            }
            if (holes.Count > 0) _tubeHoles[t] = holes;
        }
    }

    /// <summary>Probes in 4px steps from fromY over dist (its sign gives the
    /// direction); false if the probe leaves the room or touches a platform.</summary>
    private bool ClearOfPlatforms(float x, float fromY, float dist)
    {
        // 4px steps; leaving the room counts as blocked.
        float s = dist > 0 ? 4f : -4f, to = fromY + dist;
        for (float y = fromY; dist > 0 ? y < to : y > to; y += s)
        {
            if (y >= RoomH || y <= 0) return false;
            var p = new RectF(x - 1, y - 1, 2, 2);
            foreach (var w in _platforms)
                if (p.Intersects(w)) return false;
        }
        return true;
    }

    /// <summary>Puts an enemy into the tube with the given id, entering at its
    /// first mouth.</summary>
    private void PlaceInTube(Enemy e, string tubeId)
    {
        // An unknown id leaves the enemy outside any tube.
        foreach (var t in _tubes)
            if (t.Id == tubeId) { EnterTube(e, t, 0); return; }
    }

    /// <summary>
    /// Crawls along the route at 70px/s and exits at its end.
    /// </summary>
    private void UpdateInTube(Enemy e, float dt)
    {
        e.RouteDist += TubeSpeed * dt;
        if (e.RouteDist >= e.Route.Length)
        {
            ExitTube(e, e.Route.Exit);
            return;
        }
        var p = e.Route.PointAt(e.RouteDist);
        e.Rect = RectF.FromCenter(p.X, p.Y, e.Rect.W, e.Rect.H);
    }

    /// <summary>Spit out of a mouth. The mouth's outward normal decides the
    /// exit behavior, up launch, down drop, side continue. The spawn puts the
    /// enemy 4px past the mouth.</summary>
    private void ExitTube(Enemy e, Tube.Mouth mouth)
    {
        e.Route = null;
        e.TubeCooldown = TubeReentryGrace;
        // Placed 4px past the mouth.
        var m = mouth.Pos + mouth.Out * (e.Rect.W * 0.5f + 4f);
        e.Rect = RectF.FromCenter(m.X, m.Y, e.Rect.W, e.Rect.H);
        e.State = EnemyState.Falling;
        e.TubeJump = false;
        bool skitter = e.Kind == EnemyKind.Skitter;
        // Down mouths drop; up mouths pop sideways; side mouths keep going that way.
        if (mouth.Out.Y > 0.5f)
        {
            e.VelocityX = 0f;
            e.VelocityY = 60f;
        }
        else if (mouth.Out.Y < -0.5f)
        {
            // Random bounce direction; non-skitters go twice as far sideways.
            float side = _rng.NextDouble() < 0.5 ? -1f : 1f;
            e.VelocityX = side * EnemySpeed * (skitter ? 1f : 2f);
            e.VelocityY = skitter ? -60f : -EnemyExitPop;
            e.TubeJump = true;
        }
        else
        {
            // Side exit: keep going the way the mouth faces.
            e.VelocityX = mouth.Out.X * EnemySpeed;
            e.VelocityY = skitter ? 60f : 0f;
            e.TubeJump = true;
        }
        // Non-skitters forget their fall start height.
        if (!skitter) e.FallFromY = -100000f;
    }

    /// <summary>
    /// Draws walls, the bore path, corner fillers, mouth cuts, holes and windows.
    /// </summary>
    private void DrawTubes()
    {
        if (_tubes.Count == 0) return;
        var body = new Color(74, 82, 100);     // shaft walls
        var bore = new Color(26, 30, 40);      // dim fill
        void R(float x, float y, float w, float h, Color c)
            => _spriteBatch.Draw(_pixel, new Rectangle((int)x, (int)y, (int)w, (int)h), c);
        var inner = new Color(54, 60, 76);     // window frame
        var off = new Color(16, 18, 26);       // window off-state
        foreach (var t in _tubes)
        {
            void DrawCorners(IReadOnlyList<Vector2> run, Vector2 skip, bool hasSkip)
            {
                for (int k = 1; k < run.Count - 1; k++)
                {
                    var a = run[k];
                    if (hasSkip && Vector2.DistanceSquared(a, skip) < 1) continue;
                    // Corners are vertices where the run turns on both axes.
                    int sx = Math.Sign(Math.Sign(a.X - run[k - 1].X) - Math.Sign(run[k + 1].X - a.X));
                    int sy = Math.Sign(Math.Sign(a.Y - run[k - 1].Y) - Math.Sign(run[k + 1].Y - a.Y));
                    if (sx == 0 || sy == 0) continue;
                    int half = (int)t.Bore / 2;
                    for (int x = (int)a.X - half; x <= (int)a.X + half; x++)
                        for (int y = (int)a.Y - half; y <= (int)a.Y + half; y++)
                        {
                            // Rounds the outer quadrant of a turn with distance bands.
                            bool beyondT = sx > 0 ? x >= a.X : x < a.X;
                            bool insideB = sy > 0 ? y >= a.Y : y < a.Y;
                            if (!beyondT || !insideB) continue;   // inside the turn-covering quadrant
                            float ddx = x + 0.5f - a.X, ddy = y + 0.5f - a.Y;
                            float d = MathF.Sqrt(ddx * ddx + ddy * ddy);
                            R(x, y, 1, 1, d > half ? _background : d > half - 5 ? body : bore);
                        }
                }
            }
            void DrawMouth(Tube.Mouth mo)
            {
                var cut = new Color(10, 12, 18);   // opening cut, base color
                // Mouth cuts follow a half-ellipse profile.
                float half = (t.Bore - 10f) / 2f;
                if (MathF.Abs(mo.Out.X) > 0.5f)     // side cut, widens into the opening
                {
                    for (int dy = -(int)half; dy <= (int)half; dy++)
                    {
                        int cx = (int)(5f * MathF.Sqrt(MathF.Max(0f, 1f - dy / half * (dy / half)))) + 2;
                        R(mo.Out.X < 0 ? mo.Pos.X : mo.Pos.X - cx, mo.Pos.Y + dy, cx, 1, cut);
                    }
                }
                else
                {
                    for (int dx = -(int)half; dx <= (int)half; dx++)
                    {
                        int cy = (int)(5f * MathF.Sqrt(MathF.Max(0f, 1f - dx / half * (dx / half)))) + 2;
                        R(mo.Pos.X + dx, mo.Out.Y < 0 ? mo.Pos.Y : mo.Pos.Y - cy, 1, cy, cut);
                    }
                }
            }
            foreach (var h in t.Solids) R(h.X, h.Y, h.W, h.H, body);
            // Interior opening derived from the route itself.
            int inset = (int)t.Bore - 10;
            void DrawBore(IReadOnlyList<Vector2> run)
            {
                for (int k = 0; k < run.Count - 1; k++)
                {
                    var p1 = run[k];
                    var p2 = run[k + 1];
                    // Bores are drawn per run segment.
                    if (MathF.Abs(p1.Y - p2.Y) <= 0.001f)   // horizontal run
                        R(MathF.Min(p1.X, p2.X), p1.Y - inset / 2f,
                          MathF.Abs(p2.X - p1.X), inset, bore);
                    else                                    // vertical run
                        R(p1.X - inset / 2f, MathF.Min(p1.Y, p2.Y),
                          inset, MathF.Abs(p2.Y - p1.Y), bore);
                }
            }
            // Branches draw their own bore and corners.
            bool fork = t.Branch != null && t.Branch.Count >= 2;
            DrawBore(t.Points);
            if (fork) DrawBore(t.Branch);
            // The junction is skipped on the main run so the branch opening
            // stays clear.
            DrawCorners(t.Points, fork ? t.Branch[0] : default, fork);
            if (fork)
                DrawCorners(t.Branch, default, false);
            foreach (var mt in t.Mouths) DrawMouth(mt);
            // Holes are cut as background-coloured slots.
            if (_tubeHoles.TryGetValue(t, out var hs))
            {
                int hh = (int)((t.Bore - 10f) / 2f);
                float hr = t.Bore / 2f;
                foreach (var (pos, top) in hs)
                    R(pos.X - hh, top ? pos.Y - hr : pos.Y + hr - 5, 2 * hh, 5, _background);
            }
            // Eye windows
            float wb = t.Bore * 0.55f;
            // Windows glow with nearby riders.
            foreach (var w in t.WindowPts)
            {
                R(w.X - wb / 2f - 1f, w.Y - wb / 2f - 1f, wb + 2f, wb + 2f, inner);
                R(w.X - wb / 2f, w.Y - wb / 2f, wb, wb, TubeWindowColor(w, t.Bore, off));
            }
        }
    }

    /// <summary>A window takes on the color of the nearest enemy riding
    /// a tube within one bore of it, stronger the closer the enemy is.</summary>
    private Color TubeWindowColor(Vector2 w, float bore, Color idle)
    {
        // The nearest rider within one bore colours the window, stronger when closer.
        float best = float.MaxValue;
        Color col = idle;
        bool hot = false;
        foreach (var e in _enemies)
        {
            if (e.Route == null) continue;
            float d = Vector2.Distance(
                new Vector2(e.Rect.X + e.Rect.W / 2f, e.Rect.Y + e.Rect.H / 2f), w);
            if (d < bore && d < best)
            {
                best = d;
                col = e.Kind == EnemyKind.Skitter ? SkitterColor : EnemyColor;
                hot = true;
            }
        }
        if (!hot) return idle;
        return Color.Lerp(idle, col, MathHelper.Clamp(1f - best / bore, 0f, 1f));
    }

    /// <summary>
    /// Floor and ceiling crawls are 48 to 160px; walls 130 to 430px.
    /// </summary>
    private float NewCrawl() => EnemyAi.CrawlDistance(_rng.NextDouble(), SkitterCrawlMin, SkitterCrawlMax);
    private float NewWallCrawl() => EnemyAi.CrawlDistance(_rng.NextDouble(), SkitterWallCrawlMin, SkitterWallCrawlMax);
    private float NewCrawl(Surface s) => s == Surface.LeftWall || s == Surface.RightWall ? NewWallCrawl() : NewCrawl();

    /// <summary>Jump off the current surface in the current move direction.</summary>
    private void SkitterJumpOff(Enemy e)
    {
        // EnemyAi.SkitterJump gives the jump velocity for the surface and direction.
        float dir = e.VelocityX >= 0 ? 1f : -1f;
        var (vx, vy) = EnemyAi.SkitterJump(e.Surface, dir, SkitterFloorJumpVx, SkitterFloorJumpVy,
            SkitterWallJumpVx, SkitterWallJumpVy);
        e.VelocityX = vx;
        e.VelocityY = vy;
        e.State = EnemyState.Falling;
    }

    private void SkitterStartDrop(Enemy e)
    {
        // Stop and pause before the drop.
        e.VelocityX = 0f;
        // A pause before the drop.
        e.State = EnemyState.Paused;
        e.PauseTimer = SkitterDropBlink;
    }

    // ---- Boss brains ----

    /// <summary>Boss brain: Poppers and Slimes use their own; any other kind
    /// falls under gravity, bounces off walls and, while grounded, hops on a
    /// fixed cadence, mostly toward Snake.</summary>
    private void UpdateBoss(Enemy e, float dt)
    {
        // Popper and slime bosses use their own brains.
        if (_bossKind == BossKind.Popper) { UpdatePopperBoss(e, dt); return; }
        if (_bossKind == BossKind.Slime) { UpdateSlimeBoss(e, dt); return; }
        e.VelocityY = MathF.Min(e.VelocityY + EnemyGravity * dt, EnemyMaxFall);
        // Gravity and walls, then hops.
        bool landed = MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);

        // Turn around at walls.
        if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt))
            e.VelocityX = -e.VelocityX;

        // Immune: stands still and restarts the hop timer.
        if (_boss != null && _boss.IsImmune)
        {
            // Immune: stand still and re-arm the hop.
            e.VelocityX = 0f;
            _bossHopTimer = BossHopCadence;
            return;
        }

        // On the ground, hops every 1.7s, toward the hero three times in four.
        if (landed)
        {
            // Hop when the cadence is due: 75% straight at Snake, else away.
            e.VelocityX = 0f;
            _bossHopTimer -= dt;
            if (_bossHopTimer <= 0f)
            {
                _bossHopTimer = BossHopCadence;
                float snakeSide = _player.X + _player.W / 2f < e.Rect.X + e.Rect.W / 2f ? -1f : 1f;
                float dir = _rng.NextDouble() < 0.75 ? snakeSide : -snakeSide;
                e.VelocityX = dir * BossHopVx;
                e.VelocityY = -BossHopVy;
            }
        }
    }

    /// <summary>Slime boss: crawls cliff-aware (turning back at walls and
    /// ledges), then jumps straight up; the landing shakes the screen for 0.5s
    /// and queues a brood spawn.</summary>
    private void UpdateSlimeBoss(Enemy e, float dt)
    {
        // Gravity first; a crawl timer then a straight-up leap, and a slam on landing.
        e.VelocityY = MathF.Min(e.VelocityY + EnemyGravity * dt, EnemyMaxFall);
        bool landed = MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);

        switch (_slimePhase)
        {
            case SlimePhase.Crawl:
                // A stopped slime starts crawling right.
                if (e.VelocityX == 0f) e.VelocityX = SlimeCrawlSpeed;
                float dir = e.VelocityX >= 0f ? 1f : -1f;
                // Walls and ledges reverse it.
                if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt)
                    || !GroundAhead(e))
                    e.VelocityX = -dir * SlimeCrawlSpeed;   // backtrack, never leap
                _slimeTimer -= dt;
                // Leaps only once landed and the crawl time is used.
                if (landed && _slimeTimer <= 0f)
                {
                    e.VelocityY = -SlimeLeapVy;   // straight up: a pop, not a chase
                    e.VelocityX = 0f;
                    _slimePhase = SlimePhase.Airborne;
                }
                break;
            case SlimePhase.Airborne:
                // The slam happens on landing from the leap.
                if (landed && e.VelocityY >= 0f)
                {
                    SlimeBossSlam();
                    _slimePhase = SlimePhase.Crawl;
                    _slimeTimer = SlimeCrawlTime;
                }
                break;
        }
    }

    private void SlimeBossSlam()
    {
        // Shake for 0.5s and queue the spawns.
        _shakeTimer = _shakeDur = 0.5f;
        _slimeSpawnPending = true;      // drained after this update
    }

    private void SpawnRainBlob(float x)
    {
        // Blobs start at the ceiling underside.
        float ceiling = CeilingUndersideAt(x);
        var blob = new Enemy
        {
            Kind = EnemyKind.Blob,
            State = EnemyState.Falling,   // falls from the ceiling underside
            Rect = new RectF(x - BlobWidth / 2f, ceiling, BlobWidth, BlobHeight),
            Health = 1,
            FallFromY = ceiling,
        };
        // Rain blobs are credited to the brood.
        _blobDrippers[blob] = _broodDripper;   // billed to the standing brood
        _broodDripper.ChildrenAlive++;
        _enemies.Add(blob);
    }

    /// <summary>The span blobs rain over: the platform the boss stands on,
    /// else the whole room.</summary>
    private (float left, float right) BossRainSpan()
    {
        // A boss standing on a non-ground platform rains over that platform; otherwise over the
        // whole room.
        if (_bossBody != null)
            foreach (var c in _platforms)
            {
                if (IsGround(c) || IsCeiling(c) || IsColumn(c)) continue;
                if (_bossBody.Rect.Right > c.X && _bossBody.Rect.X < c.Right
                    && MathF.Abs(_bossBody.Rect.Bottom - c.Y) < 8f)
                    return (c.X, c.Right);
            }
        return (0f, RoomW);
    }

    // ---- Boss-summoned adds ----
    private void SpawnBossAdd(Enemy from, EnemyKind kind, Color tint)
    {
        // Fragile (9 HP); not billed to a BlobDripper.
        float cx = from.Rect.X + from.Rect.W / 2f;
        // Adds burst from the boss centre in a random direction, thrown upward.
        float cy = from.Rect.Y + from.Rect.H / 2f;
        float ang = (float)_rng.NextDouble() * MathHelper.TwoPi;
        _enemies.Add(new Enemy
        {
            Rect = new RectF(cx - EnemyWidth / 2f, cy - EnemyHeight / 2f, EnemyWidth, EnemyHeight),
            VelocityX = MathF.Cos(ang) * 200f,
            VelocityY = MathF.Sin(ang) * 220f - 400f,
            Health = CrawlerHealth * AddHpMul,
            Kind = kind,
            State = EnemyState.Falling,
            BossAdd = true,
            Tint = tint,
        });
    }

    /// <summary>Live boss-summoned adds.</summary>
    private int LiveBossAdds()
    {
        // Counts boss adds.
        int n = 0;
        foreach (var a in _enemies)
            if (a.BossAdd) n++;
        return n;
    }

    /// <summary>Popper boss: chases Snake cliff-aware when in range and pops
    /// straight up on a cadence; out of range it wanders. While airborne it
    /// drifts toward Snake.</summary>
    private void UpdatePopperBoss(Enemy e, float dt)
    {
        // Quick rise, slow fall.
        float grav = e.VelocityY < 0f ? EnemyGravity : BossGlideGravity;
        // Quick rise, slow fall.
        e.VelocityY = MathF.Min(e.VelocityY + grav * dt, EnemyMaxFall);
        bool landed = MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);
        // Landing from a pop ends the airborne state.
        if (_bossAirborne && landed && e.VelocityY >= 0f) _bossAirborne = false;
        e.State = _bossAirborne ? EnemyState.Falling : EnemyState.Walking;

        // Immune: stands still, re-arms, stays grounded.
        if (_boss != null && _boss.IsImmune)
        {
            // Immune: stand still, re-arm the pop.
            e.VelocityX = 0f;
            _bossHopTimer = BossPopIntervalMin;
            _bossAirborne = false;
            return;
        }

        // The pop timer only runs on the ground.
        if (!_bossAirborne && _bossHopTimer > 0f) _bossHopTimer -= dt;

        float dirToPlayer = _player.X + _player.W / 2f - (e.Rect.X + e.Rect.W / 2f);
        // Grounded: chase within range and pop on cadence, or wander.
        if (!_bossAirborne)
        {
            if (MathF.Abs(dirToPlayer) < BossPopRange)
            {
                // Spotted: chase cliff-aware...
                e.VelocityX = (dirToPlayer >= 0f ? 1f : -1f) * BossCrawlSpeed;
                if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt) || !GroundAhead(e))
                    e.VelocityX = 0f;   // wall or cliff: stop

                // ...POP only on the cadence: a readable, reactable beat.
                if (_bossHopTimer <= 0f)
                {
                    // A pop speed between 620 and 1100.
                    e.VelocityY = -EnemyAi.CrawlDistance(_rng.NextDouble(), BossPopperHopVyMin, BossPopperHopVyMax);
                    e.VelocityX = 0f;
                    _bossAirborne = true;
                    _bossHopTimer = EnemyAi.CrawlDistance(_rng.NextDouble(), BossPopIntervalMin, BossPopIntervalMax);
                    return;
                }
            }
            else
            {
                // Patrol wander: pick a direction for a bounded time, crawl
                // cliff-aware, turn around at walls or cliffs.
                _bossWanderTimer -= dt;
                // A stopped boss picks a random direction.
                float dirNow = e.VelocityX > 0 ? 1f : (e.VelocityX < 0 ? -1f : (_rng.NextDouble() < 0.5 ? -1f : 1f));
                if (_bossWanderTimer <= 0f)
                {
                    dirNow = _rng.NextDouble() < 0.5 ? -1f : 1f;
                    _bossWanderTimer = EnemyAi.CrawlDistance(_rng.NextDouble(), BossWanderMin, BossWanderMax);
                }
                e.VelocityX = dirNow * BossCrawlSpeed;
                if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt) || !GroundAhead(e))
                {
                    e.VelocityX = -dirNow * BossCrawlSpeed;
                    _bossWanderTimer = EnemyAi.CrawlDistance(_rng.NextDouble(), BossWanderMin, BossWanderMax);
                }
            }
        }
        else
        {
            // Airborne: drift toward Snake.
            float d = dirToPlayer >= 0f ? 1f : -1f;
            // Airborne drift toward the hero via EnemyAi.PopperGlideVx.
            e.VelocityX = EnemyAi.PopperGlideVx(e.VelocityY, d, BossDriftVx);
            if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt)) e.VelocityX = 0f;
        }
    }

    /// <summary>
    /// Falling poppers either fall off a ledge (launched) or glide a pop.
    /// </summary>
    private void UpdatePopper(Enemy e, float dt)
    {
        // Airborne handling by cause.
        if (e.State == EnemyState.Falling)
        {
            if (e.Launched) { PopperLaunched(e, dt); return; }
            PopperAirborne(e, dt);
            return;
        }
        // Repop delay and walking with gravity.
        if (e.PauseTimer > 0f) e.PauseTimer -= dt;
        e.VelocityY = MathF.Min(e.VelocityY + EnemyGravity * dt, EnemyMaxFall);
        MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);
        float dir = e.VelocityX >= 0 ? 1f : -1f;
        if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt))
        { e.VelocityX = -dir * EnemySpeed; }          // wall: turn around
        else if (!GroundAhead(e))
        {
            // At a ledge it may fall off, rolled by FallAtLedge.
            if (EnemyAi.FallAtLedge(_rng.NextDouble()))
            {
                // Walk off the ledge and fall, remembering where it started.
                e.State = EnemyState.Falling;
                e.FallFromY = e.Rect.Y;
                e.Launched = true;
            }
            else
                e.VelocityX = -dir * EnemySpeed;      // ...or turns around instead
        }
        // Pops only when walking, off delay, and the hero within 240px.
        if (e.State == EnemyState.Walking && e.PauseTimer <= 0f
            && MathF.Abs(_player.X + _player.W / 2f - (e.Rect.X + e.Rect.W / 2f)) < PopperPopRange)
        {
            // Player within 240px: pop straight up at 520–940.
            e.VelocityY = -EnemyAi.CrawlDistance(_rng.NextDouble(), PopperPopVyMin, PopperPopVyMax);
            e.VelocityX = 0f;      // straight up, no forward drift
            e.State = EnemyState.Falling;
        }
    }

    /// <summary>
    /// Glide toward the hero; landing resets to walking with a repop delay.
    /// </summary>
    private void PopperAirborne(Enemy e, float dt)
    {
        // Glide up to 150px/s sideways toward the player through the arc.
        float toward = _player.X + _player.W / 2f >= e.Rect.X + e.Rect.W / 2f ? 1f : -1f;
        // Sideways glide speed from EnemyAi.PopperGlideVx.
        e.VelocityX = EnemyAi.PopperGlideVx(e.VelocityY, toward, PopperGlideVx);
        if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt)) { e.VelocityX = 0f; }
        // Rise under gravity 1200, fall under 600.
        float grav = e.VelocityY < 0f ? EnemyGravity : PopperGlideGravity;
        e.VelocityY = MathF.Min(e.VelocityY + grav * dt, EnemyMaxFall);
        if (MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt))
        {
            // Landed: walk in a random direction, short pause before next pop.
            e.State = EnemyState.Walking;
            e.VelocityX = (_rng.NextDouble() < 0.5 ? -1f : 1f) * EnemySpeed;
            e.VelocityY = 0f;
            e.PauseTimer = PopperRepopDelay;
        }
    }

    /// <summary>
    /// A launched popper falls until it lands below its start, or returns to walking if it hits a
    /// wall before dropping.
    /// </summary>
    private void PopperLaunched(Enemy e, float dt)
    {
        // Direction before collision.
        float dir = e.VelocityX >= 0 ? 1f : -1f;
        e.VelocityY = MathF.Min(e.VelocityY + EnemyGravity * dt, EnemyMaxFall);
        bool landed = MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);
        if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt))
        {
            if (e.Rect.Y <= e.FallFromY + 1f)   // impacted wall before ledge
            { e.Launched = false; e.State = EnemyState.Walking;
                e.VelocityX = -dir * EnemySpeed; e.VelocityY = 0f; }
            else
                e.VelocityX = -e.VelocityX;
        }
        // Landing below the start ends the fall.
        if (landed && e.Rect.Y > e.FallFromY + 1f)   // landed below ledge = fell off
        {
            e.Launched = false;
            e.State = EnemyState.Walking;
            e.VelocityX = (_rng.NextDouble() < 0.5 ? -1f : 1f) * EnemySpeed;
            e.VelocityY = 0f;
            e.PauseTimer = PopperRepopDelay;
        }
    }

    /// <summary>Blob: falls; touching Snake deals 1 damage with knockback and
    /// sprays little slimes, while landing splits it into two big slimes.</summary>
    private void UpdateBlob(Enemy e, float dt)
    {
        // Falls; touching the hero sprays, landing splits.
        e.VelocityY = MathF.Min(e.VelocityY + EnemyGravity * dt, EnemyMaxFall);
        bool landed = MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);

        // The hero touch is checked before landing.
        bool hitPlayer = _player.Intersects(e.Rect);
        if (hitPlayer)
        {
            if (_invulnTimer <= 0f)
            {
                _health -= ContactDamage;
                _invulnTimer = InvulnTime;
                int side = _player.X + _player.W / 2f < e.Rect.X + e.Rect.W / 2f ? -1 : 1;
                _velocity.X = side * KnockbackX;
                _velocity.Y = -KnockbackY;
                _isJumping = false;      // hit cancels the jump mid-air
                if (_health <= 0) { BeginDeath(); }
            }
            SprayLittle(e);
            return;
        }
        // Landed without hitting Snake: split.
        if (landed) { SplitGround(e); return; }
    }

    /// <summary>
    /// Queues the blob for removal and returns its owner, or null.
    /// </summary>
    private BlobDripper RetireBlob(Enemy e)
    {
        _landedBlobs.Add(e);
        if (!_blobDrippers.TryGetValue(e, out var owner)) return null;
        _blobDrippers.Remove(e);
        return owner;
    }

    /// <summary>
    /// Splits into two big slimes, unless the blob has no owner.
    /// </summary>
    private void SplitGround(Enemy e)
    {
        var owner = RetireBlob(e);
        if (owner == null) return;
        float cx = e.Rect.X + e.Rect.W / 2f;
        float bottom = e.Rect.Bottom;
        // EnemyAi.SplitDirs gives directions and whether the second is offset.
        var (left, right, sep) = EnemyAi.SplitDirs(_rng.NextDouble(), _rng.NextDouble());
        owner.ChildrenAlive += 1;   // the blob's own count becomes its two slimes
        SpawnBigSlime(cx, bottom, left, owner);
        SpawnBigSlime(cx + (sep ? BigSlimeSize : 0f), bottom, right, owner);
    }

    /// <summary>
    /// Sprays five little slimes at the blob's bottom.
    /// </summary>
    private void SprayLittle(Enemy e)
    {
        var owner = RetireBlob(e);
        if (owner == null) return;
        float cx = e.Rect.X + e.Rect.W / 2f;
        float bottom = e.Rect.Bottom;
        owner.ChildrenAlive += 4;   // the blob's own count becomes its five slimes
        SpawnLittleSlimesAt(cx, bottom, owner, LittleSprayCount);
    }

    /// <summary>
    /// Each slime gets a random direction and offset up to 20px that way.
    /// </summary>
    private void SpawnLittleSlimesAt(float cx, float cy, BlobDripper owner, int count)
    {
        for (int i = 0; i < count; i++)
        {
            int dir = EnemyAi.WanderStep(_rng.NextDouble());
            float offset = dir * (float)_rng.NextDouble() * LittleSlimeSize * 2f;
            SpawnLittleSlime(cx + offset, cy, dir, owner);
        }
    }

    /// <summary>
    /// A big slime with its bottom at bottom.
    /// </summary>
    private void SpawnBigSlime(float cx, float bottom, int dir, BlobDripper owner)
    {
        _bigSlimes.Add(new BigSlime
        {
            Rect = new RectF(cx - BigSlimeSize / 2f, bottom - BigSlimeSize, BigSlimeSize, BigSlimeSize),
            VX = dir * BigSlimeSpeed,
            DirTimer = BigSlimeWanderInterval,
            Owner = owner,
        });
    }

    /// <summary>
    /// A little slime that lives 10s.
    /// </summary>
    private void SpawnLittleSlime(float cx, float bottom, int dir, BlobDripper owner)
    {
        _littleSlimes.Add(new LittleSlime
        {
            Rect = new RectF(cx - LittleSlimeSize / 2f, bottom - LittleSlimeSize, LittleSlimeSize, LittleSlimeSize),
            VX = dir * LittleSlimeSpeed,
            DirTimer = LittleSlimeWanderInterval,
            Life = LittleSlimeLife,
            Owner = owner,
        });
    }

    // ── Creepers: walk the outline of their host block ─────────────────
    void UpdateCreeper(Enemy e, float dt)
    {
        // Holds still during a corner pause.
        if (e.PauseTimer > 0f)
        {
            e.PauseTimer -= dt;
            return;
        }
        // Every 10-15s a creeper turns round on its block.
        e.DirTimer -= dt;
        // Reverses direction every 10 to 15s.
        if (e.DirTimer <= 0f)
        {
            e.Spin = -e.Spin;
            e.DirTimer = CreeperDirMin + (float)_rng.NextDouble() * (CreeperDirMax - CreeperDirMin);
        }

        var before = e.Surface;
        var beforePos = new Vector2(e.Rect.X + e.Rect.W / 2f, e.Rect.Y + e.Rect.H / 2f);
        float step = CreeperSpeed * dt;
        RectF host = e.Host;
        float w = e.Rect.W, h = e.Rect.H;
        // Spin sets clockwise travel around the host.
        bool cw = e.Spin >= 0;

        switch (e.Surface)
        {
            // On the floor it walks along the top and rounds an end corner, or reverses.
            case Surface.Floor:
                e.Rect.Y = host.Y - h;
                e.VelocityX = cw ? 1f : -1f;
                e.Rect.X += cw ? step : -step;
                if (cw && e.Rect.Right >= host.Right)
                {
                    if (!CreeperTryTurn(e, Surface.LeftWall, host.Right, host.Y))
                    {
                        e.Rect.X = host.Right - w;
                        e.Spin = -e.Spin;
                    }
                }
                else if (!cw && e.Rect.X <= host.X && !CreeperTryTurn(e, Surface.RightWall, host.X - w, host.Y))
                {
                    e.Rect.X = host.X;
                    e.Spin = -e.Spin;
                }
                break;
            // On the host's right side it climbs up or down.
            case Surface.LeftWall:
                e.Rect.X = host.Right;
                e.Rect.Y += cw ? step : -step;
                if (cw && e.Rect.Bottom >= host.Bottom)
                {
                    if (!CreeperTryTurn(e, Surface.Ceiling, host.Right - w, host.Bottom))
                    {
                        e.Rect.Y = host.Bottom - h;
                        e.Spin = -e.Spin;
                    }
                }
                else if (!cw && e.Rect.Y <= host.Y && !CreeperTryTurn(e, Surface.Floor, host.Right - w, host.Y - h))
                {
                    e.Rect.Y = host.Y;
                    e.Spin = -e.Spin;
                }
                break;
            // Along the underside.
            case Surface.Ceiling:
                e.Rect.Y = host.Bottom;
                e.VelocityX = cw ? -1f : 1f;
                e.Rect.X += cw ? -step : step;
                if (cw && e.Rect.X <= host.X)
                {
                    if (!CreeperTryTurn(e, Surface.RightWall, host.X - w, host.Bottom - h))
                    {
                        e.Rect.X = host.X;
                        e.Spin = -e.Spin;
                    }
                }
                else if (!cw && e.Rect.Right >= host.Right && !CreeperTryTurn(e, Surface.LeftWall, host.Right, host.Bottom - h))
                {
                    e.Rect.X = host.Right - w;
                    e.Spin = -e.Spin;
                }
                break;
            // On the left side.
            case Surface.RightWall:
                e.Rect.X = host.X - w;
                e.Rect.Y += cw ? -step : step;
                if (cw && e.Rect.Y <= host.Y)
                {
                    if (!CreeperTryTurn(e, Surface.Floor, host.X, host.Y - h))
                    {
                        e.Rect.Y = host.Y;
                        e.Spin = -e.Spin;
                    }
                }
                else if (!cw && e.Rect.Bottom >= host.Bottom && !CreeperTryTurn(e, Surface.Ceiling, host.X, host.Bottom))
                {
                    e.Rect.Y = host.Bottom - h;
                    e.Spin = -e.Spin;
                }
                break;
        }

        // Rounded a corner: remember where from, for the eased turn, and hold still a moment.
        if (e.Surface != before)
        {
            e.TurnFromPos = beforePos;
            e.TurnFromAng = e.SpinAngle;
            e.SpinAngle += cw ? MathF.PI / 2f : -MathF.PI / 2f;
            e.PauseTimer = CreeperCornerPause;
        }
    }

    /// <summary>Move a creeper round a corner onto <paramref name="next"/>, unless the new spot
    /// leaves the room or runs into a platform.</summary>
    bool CreeperTryTurn(Enemy e, Surface next, float nx, float ny)
    {
        // The new spot must be inside the room and clear of platforms.
        var to = new RectF(nx, ny, e.Rect.W, e.Rect.H);
        if (to.X < 0f || to.Right > RoomW || to.Y < 0f || to.Bottom > RoomH) return false;
        foreach (var p in _platforms)
            if (to.Intersects(p)) return false;
        e.Rect.X = nx;
        e.Rect.Y = ny;
        e.Surface = next;
        return true;
    }

    // ── Skitters: crawl, drop, land on whatever they meet ───────────────
    void UpdateSkitter(Enemy e, float dt)
    {
        // Skitter states, then draw easing.
        switch (e.State)
        {
            // After a pause it lets go, dropping at 60.
            case EnemyState.Paused:
                e.PauseTimer -= dt;
                if (e.PauseTimer <= 0f)
                {
                    e.VelocityX = 0f;
                    e.VelocityY = 60f;
                    e.State = EnemyState.Falling;
                }
                break;
            case EnemyState.Walking:
                SkitterCrawl(e, dt);
                break;
            case EnemyState.Falling:
                SkitterAirborne(e, dt);
                break;
        }
        EaseCrawlerDraw(e, dt);
    }

    /// <summary>Ease the drawn position and angle toward the real ones; snap on the first frame
    /// or after a jump of more than 120px.</summary>
    void EaseCrawlerDraw(Enemy e, float dt)
    {
        // The drawn pose snaps on the first frame or after a jump over 120px.
        var target = new Vector2(e.Rect.X + e.Rect.W / 2f, e.Rect.Y + e.Rect.H / 2f);
        if (!e.DrawReady || Vector2.DistanceSquared(target, e.DrawPos) > 120f * 120f)
        {
            e.DrawPos = target;
            e.DrawAngle = e.SpinAngle;
            e.DrawReady = true;
            return;
        }
        // At 60fps the pose moves a third of the way each frame.
        float t = MathF.Min(1f, SkitterTurnRate * dt);
        e.DrawPos = Vector2.Lerp(e.DrawPos, target, t);
        e.DrawAngle = MathHelper.Lerp(e.DrawAngle, e.SpinAngle, t);
    }

    void SkitterCrawl(Enemy e, float dt)
    {
        // Crawls at 60px/s, spending crawl length.
        float step = 60f * dt;
        e.CrawlLeft -= step;
        // Floor and ceiling crawl sideways.
        if (e.Surface == Surface.Floor || e.Surface == Surface.Ceiling)
        {
            float dir = e.VelocityX >= 0f ? 1f : -1f;
            // A wall climbs from the floor or lets go from the ceiling.
            if (MoveCollideX(ref e.Rect, ref e.VelocityX, dir * step))
            {
                // Ran into a wall: climb it from the floor, let go of it from the ceiling.
                if (e.Surface == Surface.Floor)
                {
                    var from = e.Surface;
                    e.Surface = dir > 0f ? Surface.RightWall : Surface.LeftWall;
                    e.VelocityX = 0f;
                    e.CrawlLeft = NewWallCrawl();
                    SkitterCornerTurn(e, from);
                    return;
                }
                SkitterStartDrop(e);
                return;
            }
            // On the floor it follows small surface changes within 23px.
            if (e.Surface == Surface.Floor)
            {
                float floorY = SkitterFloorY(e.Rect.X + e.Rect.W / 2f, e.Rect.Bottom);
                if (!float.IsNaN(floorY)) e.Rect.Y = floorY - e.Rect.H;
            }
            // 3px ahead: nothing more to stand on (or hang from), or tired of crawling.
            float ahead = dir > 0f ? e.Rect.Right + SkitterProbe : e.Rect.X - SkitterProbe;
            // Edge check: no floor ahead, or nothing to hang from ahead on the ceiling.
            bool edge = e.Surface == Surface.Floor
                ? float.IsNaN(SkitterFloorY(ahead, e.Rect.Bottom))
                : !SkitterSolid(ahead, e.Rect.Y - SkitterProbe);
            // Floor edges jump off; ceiling edges drop.
            if (edge || e.CrawlLeft <= 0f)
            {
                if (e.Surface == Surface.Floor)
                {
                    SkitterJumpOff(e);
                    return;
                }
                SkitterStartDrop(e);
                return;
            }
        }
        else
        {
            // On a wall: always climbing.
            float velY = -1f;
            // On a wall it always climbs.
            MoveCollideY(ref e.Rect, ref velY, -step);
            // Blocked overhead turns onto the ceiling.
            if (velY == 0f)
            {
                var from = e.Surface;
                e.VelocityX = (e.Surface == Surface.LeftWall ? 1f : -1f) * 60f;
                e.Surface = Surface.Ceiling;
                e.CrawlLeft = NewCrawl();
                SkitterCornerTurn(e, from);
                return;
            }
            // Past the wall's top it steps onto it, or jumps off.
            float side = e.Surface == Surface.LeftWall ? e.Rect.X - SkitterProbe : e.Rect.Right + SkitterProbe;
            if (!SkitterSolid(side, e.Rect.Y + e.Rect.H / 2f))
            {
                if (!SkitterCornerOntoTop(e))
                {
                    SkitterJumpOff(e);
                    return;
                }
            }
            else if (e.CrawlLeft <= 0f)
            {
                SkitterJumpOff(e);
            }
        }
    }

    /// <summary>Climbed past the top of its wall: find the wall's top edge beside the body and
    /// step onto it as a floor.</summary>
    bool SkitterCornerOntoTop(Enemy e)
    {
        // Scans 2px steps beside the body for the wall's top.
        bool right = e.Surface == Surface.RightWall;
        float edgeX = right ? e.Rect.Right : e.Rect.X;
        float probeX = right ? edgeX + SkitterProbe : edgeX - SkitterProbe;
        for (float y = e.Rect.Y - 2f; y <= e.Rect.Bottom; y += 2f)
        {
            if (SkitterSolid(probeX, y))
            {
                var from = e.Surface;
                e.Rect.Y = y - e.Rect.H;
                e.Rect.X = right ? edgeX : edgeX - e.Rect.W;
                e.Surface = Surface.Floor;
                e.VelocityX = (right ? 1f : -1f) * 60f;
                e.CrawlLeft = NewCrawl();
                SkitterCornerTurn(e, from);
                return true;
            }
        }
        return false;
    }

    // ── Light ──────────────────────────────────────────────────────────
    void RenderLightMap()
    {
        // World-space point lights, drawn additively into the light map.
        GraphicsDevice.SetRenderTarget(_lightMap);
        // A black map with lights drawn additively in world space.
        GraphicsDevice.Clear(Color.Black);
        _spriteBatch.Begin(sortMode: SpriteSortMode.Deferred, blendState: BlendState.Additive,
            samplerState: SamplerState.PointClamp, transformMatrix: Matrix.CreateTranslation(-CameraLeft(), -CameraTop(), 0));
        // Burning enemies give flickering light low on their body.
        foreach (var e in _enemies)
        {
            if (e.Route is not null) continue;
            float r = FireLightRadius(e.Kind);
            if (r <= 0f) continue;
            float flick = 0.9f + 0.1f * MathF.Sin(_clock * 8f + e.Rect.X * 0.05f);
            // Light sits low on the body, where the fire is.
            DrawLight(new Vector2(e.Rect.X + e.Rect.W / 2f, e.Rect.Y + e.Rect.H * 0.7f), r * flick, FireLightColor);
        }
        // Fireballs light 55px.
        foreach (var f in _fireballs)
            DrawLight(new Vector2(f.Rect.X + f.Rect.W / 2f, f.Rect.Y + f.Rect.H / 2f), 55f, FireLightColor);
        // Lava: a row of flickering lights along the pit's surface, one at each end.
        foreach (var pit in _lavaPits)
        {
            float flick = 0.9f + 0.1f * MathF.Sin(_clock * 6f + pit.X * 0.03f);
            // Lava lights every 70px plus one at the right end.
            for (float x = pit.X; x < pit.Right; x += 70f)
                DrawLight(new Vector2(x, pit.Y), 60f * 2f * flick, LavaLightColor);
            DrawLight(new Vector2(pit.Right, pit.Y), 60f * 2f * flick, LavaLightColor);
        }
        // Hero's own light: the lamp, the flashlight with a dimmer glow, or the bare glow.
        var center = new Vector2(_player.X + _player.W / 2f, _player.Y + _player.H / 2f);
        // Lamp, flashlight with dim glow, or bare glow.
        if (_pilot.HasLamp)
            DrawLight(_lampTex, center, LampRadius, LampColor);
        else if (_pilot.HasFlashlight)
        {
            // The cone follows the aim, or the facing.
            var dir = _aim.LengthSquared() > 0.0001f ? _aim : new Vector2(_facing, 0);
            dir.Normalize();
            DrawCone(BarrelTip(), dir, FlashColor);
            DrawLight(center, HeroSelfRadius * 0.85f, HeroSelfColor);
        }
        else
            DrawLight(center, HeroSelfRadius, HeroSelfColor);
        _spriteBatch.End();
        GraphicsDevice.SetRenderTarget(_screen);
    }

    /// <summary>
    /// Lights are squares of the radial texture, radius times two.
    /// </summary>
    void DrawLight(Vector2 c, float radius, Color color) => DrawLight(_lightTex, c, radius, color);
    void DrawLight(Texture2D tex, Vector2 c, float radius, Color color)
        => _spriteBatch.Draw(tex, new Rectangle((int)(c.X - radius), (int)(c.Y - radius),
            (int)(radius * 2), (int)(radius * 2)), color);

    /// <summary>The cone texture points right; rotate it to <paramref name="dir"/> about its
    /// left-middle point.</summary>
    void DrawCone(Vector2 origin, Vector2 dir, Color color)
        => _spriteBatch.Draw(_coneTex, origin, null, color, MathF.Atan2(dir.Y, dir.X),
            new Vector2(0f, _coneTex.Height / 2f), 1f, SpriteEffects.None, 0f);

    /// <summary>
    /// Light radius per burning kind; others cast none.
    /// </summary>
    static float FireLightRadius(EnemyKind k) => k switch
    {
        EnemyKind.Flicker => 130f,
        EnemyKind.Scorcher => 135f,
        EnemyKind.Emberfang => 155f,
        EnemyKind.FireSnake => 200f,
        EnemyKind.FireSpider => 240f,
        _ => 0f,
    };

    /// <summary>Bake a white radial gradient: full out to coreFrac*r, then a smoothstep
    /// falloff to zero at the edge.</summary>
    Texture2D BakeRadialLight(int d, float coreFrac)
    {
        // Full out to coreFrac, then smoothstep to zero.
        var c = new Color[d * d];
        float half = d / 2f;
        for (int y = 0; y < d; y++)
            for (int x = 0; x < d; x++)
            {
                float dx = x - half + 0.5f, dy = y - half + 0.5f;
                float t = MathF.Sqrt(dx * dx + dy * dy) / half;
                // The pattern always matches, so f is the clamped falloff.
                float a = t <= coreFrac ? 1f
                    : MathHelper.Clamp((1f - t) / (1f - coreFrac + 1e-4f), 0f, 1f) is var f
                      ? f * f * (3f - 2f * f) : 0f;
                byte v = (byte)(255f * a);
                c[y * d + x] = new Color(v, v, v, v);
            }
        var tex = new Texture2D(GraphicsDevice, d, d);
        tex.SetData(c);
        return tex;
    }

    /// <summary>Bake a cone gradient: white pointing right, by halfAngle (radians) from the
    /// source, brightest near the source and along the axis, cut off at the cone's edge.</summary>
    Texture2D BakeCone(int w, int h, float halfAngle)
    {
        // Cone from the left-middle, pointing right.
        var c = new Color[w * h];
        float midY = h / 2f;
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                float dx = x, dy = y - midY;
                float dist = MathF.Sqrt(dx * dx + dy * dy);
                float ang = MathF.Atan2(MathF.Abs(dy), dx);
                float a = 0f;
                if (dist < w && ang < halfAngle)
                {
                    // Full brightness to two thirds of the length, then fading linearly.
                    float near = MathHelper.Clamp((1f - dist / w) * 3f, 0f, 1f);
                    float axial = MathHelper.Clamp(1f - ang / halfAngle, 0f, 1f);
                    // Half brightness at the edge angle, full along the axis.
                    a = near * (0.5f + 0.5f * axial * axial);
                }
                byte v = (byte)(255f * MathHelper.Clamp(a, 0f, 1f));
                c[y * w + x] = new Color(v, v, v, v);
            }
        var tex = new Texture2D(GraphicsDevice, w, h);
        tex.SetData(c);
        return tex;
    }

    /// <summary>
    /// A 3px strip above the body.
    /// </summary>
    bool SkitterCeilingAbove(Enemy e)
    {
        // A 3px strip right over its head: is there anything solid to hang from?
        var above = new RectF(e.Rect.X, e.Rect.Y - 3, e.Rect.W, 3);
        foreach (var p in SolidRects(Solid.Point))
            if (above.Intersects(p)) return true;
        return false;
    }

    /// <summary>
    /// Angle per surface; floor is 0.
    /// </summary>
    static float SurfaceAngle(Surface s) => s switch { Surface.Ceiling => MathF.PI, Surface.LeftWall => MathF.PI / 2f, Surface.RightWall => -MathF.PI / 2f, _ => 0f };

    /// <summary>Add the heading change between the surface a corner was rounded from and the
    /// one the body is on now.</summary>
    void SkitterCornerTurn(Enemy e, Surface from)
        => e.SpinAngle += MathHelper.WrapAngle(SurfaceAngle(e.Surface) - SurfaceAngle(from));

    /// <summary>
    /// A Skitter in the air: fall under gravity, collide, and attach to whatever floor, wall
    /// or ceiling it meets.
    /// </summary>
    void SkitterAirborne(Enemy e, float dt)
    {
        // Horizontal first, then vertical.
        float preVelX = e.VelocityX;
        // Horizontal then vertical.
        bool side = MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt);
        e.VelocityY = MathF.Min(e.VelocityY + EnemyGravity * dt, EnemyMaxFall);
        float dy = e.VelocityY * dt;
        float preVelY = e.VelocityY;
        bool headFlat = MoveCollideY(ref e.Rect, ref e.VelocityY, dy);
        // Rising and stopped without landing: it hit something overhead.
        bool head = !headFlat && preVelY < 0f && e.VelocityY == 0f;
        // The top of the room counts as a ceiling too.
        if (e.Rect.Y < 0f)
        {
            e.Rect = new RectF(e.Rect.X, 0f, e.Rect.W, e.Rect.H);
            if (e.VelocityY < 0f) e.VelocityY = 0f;
            head = true;
        }
        // EnemyAi.SkitterAttach picks the surface.
        var attached = EnemyAi.SkitterAttach(side && preVelX < 0, side && preVelX > 0,
            headFlat, head, preVelX, preVelY);
        // Only an Emberfang hangs from a ceiling with nothing solid right above its head.
        if (attached.HasValue && attached == Surface.Ceiling && e.Kind != EnemyKind.Emberfang
            && !SkitterCeilingAbove(e))
            attached = null;
        if (attached is Surface s)
        {
            e.Surface = s;
            e.SpinAngle = SurfaceAngle(s);
            e.VelocityY = 0f;
            // An Emberfang clings; a skitter crawls.
            if (e.Kind == EnemyKind.Emberfang)
            {
                e.VelocityX = 0f;
                e.PauseTimer = EmberfangClingTime;
                e.State = EnemyState.Paused;
            }
            else
            {
                e.VelocityX = s is Surface.Floor or Surface.Ceiling
                    ? (_rng.NextDouble() < 0.5 ? -1f : 1f) * 60f : 0f;
                e.CrawlLeft = NewCrawl(s);
                e.State = EnemyState.Walking;
            }
        }
    }

    /// <summary>
    /// Falls or clings, then leaps.
    /// </summary>
    void UpdateEmberfang(Enemy e, float dt)
    {
        switch (e.State)
        {
            case EnemyState.Falling:
                SkitterAirborne(e, dt);
                break;
            case EnemyState.Paused:
                // Hangs still where it landed, then leaps.
                e.PauseTimer -= dt;
                if (e.PauseTimer <= 0f) EmberfangLeap(e);
                break;
        }
        EaseCrawlerDraw(e, dt);
    }

    /// <summary>
    /// The Emberfang leaps off the surface it clings to — along a wall toward the hero's
    /// height, down off a ceiling, up off a floor — drifting sideways toward the hero.
    /// Landing on a surface ends the leap.
    /// </summary>
    void EmberfangLeap(Enemy e)
    {
        // The leap depends on the surface and the hero's position.
        float ex = e.Rect.X + e.Rect.W / 2f, ey = e.Rect.Y + e.Rect.H / 2f;
        float sx = _player.X + _player.W / 2f, sy = _player.Y + _player.H / 2f;
        const float away = EmberfangJumpVx;
        float vy = EmberfangJumpVyMin + (float)_rng.NextDouble() * (EmberfangJumpVy - EmberfangJumpVyMin);
        switch (e.Surface)
        {
            case Surface.LeftWall: e.VelocityX = away; e.VelocityY = (sy >= ey ? 1f : -1f) * vy; break;
            case Surface.RightWall: e.VelocityX = -away; e.VelocityY = (sy >= ey ? 1f : -1f) * vy; break;
            case Surface.Ceiling: e.VelocityX = (sx >= ex ? 1f : -1f) * away; e.VelocityY = vy; break;
            default: e.VelocityX = (sx >= ex ? 1f : -1f) * away; e.VelocityY = -vy; break;
        }
        // Each leap resets the angle and fall start.
        e.SpinAngle = 0f;
        // Each leap is its own fall, measured from here.
        e.FallFromY = e.Rect.Y;
        e.State = EnemyState.Falling;
    }

    // ── Room-derived geometry ───────────────────────────────────────────
    void BuildBorders()
    {
        // Borders, chimneys, walls and ledges rebuilt.
        _borders.Clear(); _chimneyWalls.Clear(); _sideWalls.Clear(); _wallLedges.Clear();
        // No room leaves them empty.
        if (_room is null) return;

        // Ceiling: gaps cut to each top opening's exact width, with a wall either side of
        // each gap reaching up out of the room.
        if (_room.Portals.Any(p => p.Edge == PortalEdge.Top))
        {
            var cursor = 0f;
            foreach (var p in _room.Portals.Where(p => p.Edge == PortalEdge.Top).OrderBy(p => p.At))
            {
                if (p.At > cursor) _borders.Add(new RectF(cursor, 0, p.At - cursor, BorderThick));
                cursor = p.At + p.Size;
                if (p.At > 0) _chimneyWalls.Add(new RectF(p.At - BorderThick, -ChimneyHeight, BorderThick, ChimneyHeight + BorderThick));
                if (p.At + p.Size < RoomW) _chimneyWalls.Add(new RectF(p.At + p.Size, -ChimneyHeight, BorderThick, ChimneyHeight + BorderThick));
            }
            if (cursor < RoomW) _borders.Add(new RectF(cursor, 0, RoomW - cursor, BorderThick));
        }

        // Sides: wall pieces between the openings on each edge.
        AddWallBorder(PortalEdge.Left);
        AddWallBorder(PortalEdge.Right);

        // Small-cave ledges: thin horizontal shelves jutting out from a side wall.
        foreach (var l in _room.WallLedges)
            _wallLedges.Add(new RectF(l.Left ? 0 : RoomW - l.Depth, l.Y, l.Depth, l.Thick));

        // Re-bake the facing rock texture wide enough for this room's deepest wall piece.
        float maxWall = WallMaxDepth;
        foreach (var s in _sideWalls) maxWall = MathF.Max(maxWall, s.W);
        foreach (var l in _wallLedges) maxWall = MathF.Max(maxWall, l.W);
        _wallTex?.Dispose();
        _wallTex = BakeTerrainTexture(_groundColor, (int)maxWall, RoomH, _planetSeed + _room.Id * 5501 + 409);
    }

    /// <summary>
    /// Cut the side wall of <paramref name="edge"/> into pieces between its openings (with
    /// 20px clear below each). Pieces are 46-85px tall and 26-59px deep, seeded per room;
    /// pieces within 110px of an opening stay at the minimum depth.
    /// </summary>
    void AddWallBorder(PortalEdge edge)
    {
        // Wall pieces fill each span between openings, with 20px clear below each.
        bool left = edge == PortalEdge.Left;
        var mouths = _room.Portals.Where(p => p.Edge == edge)
            .Select(p => (p.At, p.At + p.Size)).ToList();
        var reaching = new List<(float Top, float Bottom)>();
        float cursor = 0f;
        foreach (var p in _room.Portals.Where(p => p.Edge == edge).OrderBy(p => p.At))
        {
            if (p.At > cursor) reaching.Add((cursor, p.At));
            // Skips 20px below each opening.
            cursor = p.At + p.Size + 20f;
        }
        if (cursor < RoomH) reaching.Add((cursor, RoomH));

        foreach (var (a, b) in reaching)
        {
            // Seeded per span, so walls are stable.
            var rng = new Random(_planetSeed + _room.Id * 5501 + (int)a * 131 + (left ? 7 : 13));
            for (float y = a; y < b - 1f;)
            {
                // Pieces are 46 to 85px tall.
                float h = MathF.Min(b - y, 46f + rng.Next(0, 40));
                float w = WallMinDepth + rng.Next(0, (int)(WallMaxDepth - WallMinDepth));
                foreach (var (top, bottom) in mouths)
                    if (y + h > top - 110f && y < bottom + 110f) { w = WallMinDepth; break; }
                float x = left ? 0 : RoomW - w;
                _sideWalls.Add(new RectF(x, y, w, h));
                y += h;
            }
        }
    }

    /// <summary>
    /// Collision set for one axis of movement: platforms, tube, borders, walls, ledges, the ship
    /// when solid, the boss's column once it has dropped, and the room's door pieces — the
    /// walls left out of move-Y, the floors left out of move-X — plus the floating land masses.
    /// </summary>
    List<Collision.Surface> BuildSurfaces(Solid use)
    {
        // Refilled each call; lands join with no step.
        _surfaces.Clear();
        foreach (var p in _platforms) _surfaces.Add(Collision.Surface.Barrier(p));
        foreach (var r in _tubeSolids) _surfaces.Add(Collision.Surface.Barrier(r));
        foreach (var r in _borders) _surfaces.Add(Collision.Surface.Barrier(r));
        foreach (var r in _chimneyWalls) _surfaces.Add(Collision.Surface.Barrier(r));
        foreach (var r in _sideWalls) _surfaces.Add(Collision.Surface.Barrier(r));
        foreach (var r in _wallLedges) _surfaces.Add(Collision.Surface.Barrier(r));
        if (ShipSolid()) _surfaces.Add(Collision.Surface.Barrier(_ship));
        if (_bossColumn is RectF bc && _bossColumnDrop >= 1f) _surfaces.Add(Collision.Surface.Barrier(bc));
        if (use != Solid.MoveY) foreach (var w in _doorWallsX) _surfaces.Add(Collision.Surface.Barrier(w));
        if (use != Solid.MoveX)
            foreach (var f in _doorFloorsY) _surfaces.Add(Collision.Surface.Barrier(f));
        foreach (var l in _lands) _surfaces.Add(Collision.Surface.Land(l, 0f));
        return _surfaces;
    }

    /// <summary>Move one body along X against the move-X set, kept inside the room's width.</summary>
    bool MoveCollideX(ref RectF r, ref float velX, float dx)
    {
        // Collision.ResolveX, then clamped inside the room.
        var hit = Collision.ResolveX(ref r, ref velX, dx, BuildSurfaces(Solid.MoveX), LandStep);
        if (r.X < 0f) { r.X = 0f; velX = 0f; hit = true; }
        if (r.Right > RoomW) { r.X = RoomW - r.W; velX = 0f; hit = true; }
        return hit;
    }

    /// <summary>Move one body along Y against the move-Y set, within the room's height.</summary>
    bool MoveCollideY(ref RectF r, ref float velY, float dy)
    {
        // Collision.ResolveY within the room height.
        return Collision.ResolveY(ref r, ref velY, dy, BuildSurfaces(Solid.MoveY), RoomH, LandStep);
    }

    /// <summary>
    /// Moves the hero on X and undoes a step where he won't fit.
    /// </summary>
    void MoveAndCollideX(float dx)
    {
        float fromX = _player.X;
        MoveCollideX(ref _player, ref _velocity.X, dx);
        // A horizontal step that leaves the hero somewhere he doesn't fit is undone.
        if (dx != 0f && !HeroFitsAt(_player))
        {
            _player.X = fromX;
            _velocity.X = 0f;
        }
    }

    /// <summary>
    /// Moves the hero on Y.
    /// </summary>
    void MoveAndCollideY(float dy)
    {
        MoveCollideY(ref _player, ref _velocity.Y, dy);
    }
}
