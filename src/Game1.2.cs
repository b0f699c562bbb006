using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller
{
    public partial class Game1 : Game
    {
        private readonly GraphicsDeviceManager _graphics;
        private SpriteBatch _spriteBatch;
        private Texture2D _pixel;
        private RenderTarget2D _screen;   // game renders here at 800x480; the window is a blow-up of it
        private const int Width = 800;
        private const int Height = 480;
        private const int WindowScale = 2;   // 800x480 virtual → 1600x960 window

        private const int WorldWidth = 2400;

        private const float PlayerWidth = 32f;
        private const float PlayerHeight = 96f;
        private const float CrouchHeight = 48f;

        // The ship — home port (spawn point)
        private Color _background = new Color(43, 43, 68);    // active sky colour
        private string _planetName = "";                      // name shown on the travel screen
        private const int ShipW = 72, ShipH = 48, ShipHomeX = 100;
        private const float ShipDropSpeed = 360f;
        private const float ShipRiseSpeed = 280f;

        private Color _groundColor = new Color(74, 74, 106);
        private Color _platformColor = new Color(106, 90, 205);
        private Texture2D _shipTex;     // loaded in LoadContent, tinted per planet
        private Texture2D _groundTex, _platformTex, _columnTex, _ceilingTex, _wallTex;
        private IBackground _bg;                  // rich sky scene + parallax far layer
        private readonly List<PlatformDecor.Bit> _platformDecor = new List<PlatformDecor.Bit>();
        private PlatformDecor _decor;

        private readonly List<RectF> _platforms = new List<RectF>();
        private IReadOnlyList<Tube> _tubes = Array.Empty<Tube>();
        private readonly List<RectF> _tubeSolids = new List<RectF>();
        private readonly Dictionary<Tube, List<(Vector2, bool)>> _tubeHoles = new Dictionary<Tube, List<(Vector2, bool)>>();
        private readonly List<RectF> _borders = new List<RectF>();
        private readonly List<RectF> _chimneyWalls = new List<RectF>();
        private readonly List<RectF> _sideWalls = new List<RectF>();
        private readonly List<RectF> _wallLedges = new List<RectF>();
        private readonly List<RectF> _pits = new List<RectF>();
        private readonly List<RectF> _lavaPits = new List<RectF>();
        private readonly List<PlatMover> _platMovers = new List<PlatMover>();
        private readonly List<LandMass> _landMovers = new List<LandMass>();
        private readonly List<BlobDripper> _drippers = new List<BlobDripper>();
        private readonly Dictionary<Enemy, BlobDripper> _blobDrippers = new Dictionary<Enemy, BlobDripper>();
        private readonly List<Enemy> _landedBlobs = new List<Enemy>();
        private readonly List<LittleSlime> _littleSlimes = new List<LittleSlime>();
        private readonly List<BigSlime> _bigSlimes = new List<BigSlime>();
        private readonly List<LandMass> _lands = new List<LandMass>();

        private const float BorderThick = 8f;
        private const float ChimneyHeight = 400f;
        private const float WallMinDepth = 26f;
        private const float WallMaxDepth = 60f;
        private const float DripInterval = 5f;
        private const float BlobWidth = 26f;
        private const float BlobHeight = 26f;
        private const float LittleSlimeSize = 10f;
        private const float LittleSlimeLife = 10f;
        private const float LittleSlimeSpeed = 40f;
        private const float LittleSlimeWanderInterval = 0.5f;
        private const int LittleSprayCount = 5;
        private const float BigSlimeSize = 26f;
        private const float BigSlimeSpeed = 50f;
        private const float BigSlimeWanderInterval = 0.6f;
        private const float LandStep = 20f;

        private RectF _ship;                      // home port

        // ----- 2D sprite billboards -----
        private HeroSprite _hero;
        private CreatureSprite _creatures;

        private Scene _scene;
        private bool _quitPrompt;              // Esc → quit confirm — one more Esc/Enter quits
        private bool _paused;                  // pause overlay on the free roam
        private CockpitScene _cockpit;
        private ConstructionScene _construction;
        private MerchantScene _merchant;
        private ShmupScene _shmup;
        private LoginScene _login;
        private float _syncTimer;
        private InventoryScreen _surfaceInv;
        private Player _pilot;
        private string _accountName = "";
        private PlanetPhase _planetPhase = PlanetPhase.Active;
        private string _deathPlanet = "";
        private float _deathTimer;
        private bool _deathExploded;
        private Vector2 _deathHeroScreen;
        private Vector2 _deathHeroFrom;
        private float _phaseTimer;
        private float _shipLandedY;
        private const float DeathSlide = 0.7f;
        private const float DeathBoom = 0.35f;
        private const float DeathWhite = 0.5f;

        private PlanetMap _map;
        private Room _room;
        private int _planetSeed;               // seed of the current planet
        private bool _shipPresent;             // home port only
        private bool _showRoomHud;             // room name toast
        private float _fade;                   // 0..1 black overlay
        private int _fadeDir;                  // +1 fading out, -1 fading in
        private int _pendingRoom;
        private string _pendingPortal;
        private bool _crossedGrounded;
        private int _crossedDir = 1;
        private int _arrivalRoomId;
        private string _arrivalPortalId;

        // door opening progress per portal
        private readonly Dictionary<PortalDef, float> _doorOpen = new Dictionary<PortalDef, float>();
        // closed doors seal the opening with real solid rects (x then y)
        private readonly List<RectF> _doorWallsX = new List<RectF>(), _doorFloorsY = new List<RectF>();
        private const float DoorOpenRadius = 120f;
        private const float DoorOpenTime = 0.3f;
        private const float DoorSolidUntil = 0.9f;
        private const float DoorSlabT = 14f;
        private const float DoorFloorT = 40f;
        private const float DoorFlatten = 0.2f;

        private RectF _player;
        private Vector2 _velocity;
        private float _clock;  // wall-clock seconds — gates input during the arrival blinks
        private const float ArriveBlinkTime = 1.2f;  // the two arrival blinks
        private const float BoardWalkSpeed = 170f;   // dipped-head walk toward the pod after a landing
        private const float MoveSpeed = 220f;
        private const float Acceleration = 1800f;   // ~0.12s to top speed — starts settle, don't snap
        private const float Drag = 1600f;           // no input → decelerate, don't stop on a dime
        private const float JumpVelocity = 700f;
        // minimum sideways speed kept on an angled jump
        private const float AngledJumpMinVX = 120f;
        private const float JumpCut = 0.2f;
        private const float CrouchJumpScale = 0.707f;   // grounded jump while ducked — √2-ish shorter
        private const float Gravity = 1500f;
        private const float CoyoteTime = 0.1f;
        private const float JumpBuffer = 0.12f;
        private float _coyoteTimer;
        private float _jumpBufferTimer;
        private bool _isJumping;
        private bool _crouching;
        private bool _forcedSquat;
        private int _facing = 1;
        private Vector2 _aim = new Vector2(1f, 0f);
        private const float BarrelLength = 18f;
        private const float BarrelThickness = 4f;
        private const float BulletSpeed = 600f;
        private const float BulletRange = 200f;
        private const float DownBulletRange = 110f;
        private const float DownBarrelReach = 14f;
        private const float BulletSize = 7f;
        private const int MaxBullets = 3;
        private const int BulletDamage = 1;
        private const float ReacherRangeMul = 1.5f;
        private const int OucherDamage = 2;
        private const float RapidFireInterval = 0.12f;  // hold-X cadence with the Rapid Reloader
        private const float EmberBulletRange = 820f;   // straight pellet — long reach to pick off distant crawlers
        private const float EmberBulletSize = 12f;
        private const int EmberBulletDamage = 2;
        private const float BootsSpeedMul = 1.3f;
        private const float HighJumpMul = 1.4f;

        private const float EnemyWidth = 28f;
        private const float EnemyHeight = 24f;
        private const float EnemySpeed = 60f;
        private const float CreeperSpeed = 105f;
        private const float CreeperCornerPause = 0.35f;
        private const float CreeperDirMin = 10f;
        private const float CreeperDirMax = 15f;
        private const int CrawlerHealth = 3;
        private const float HitFlashTime = 0.08f;
        private const float EnemyGravity = 1200f;
        private const float EnemyMaxFall = 900f;
        private const float EnemyLandPause = 1f;
        private const float EnemyBlinkRate = 8f;
        private const float EnemyLedgeProbe = 4f;
        private const float TubeSpeed = 70f;
        private const float EnemyExitPop = 320f;
        private const float TubeReentryGrace = 0.6f;
        private const float SkitterCrawlMin = 48f;
        private const float SkitterCrawlMax = 160f;
        private const float SkitterWallCrawlMin = 130f;
        private const float SkitterWallCrawlMax = 430f;
        private const float SkitterFloorJumpVx = 140f;
        private const float SkitterFloorJumpVy = 380f;
        private const float SkitterWallJumpVx = 160f;
        private const float SkitterWallJumpVy = 260f;
        private const float SkitterDropBlink = 0.7f;
        private const float SkitterProbe = 3f;
        private const float SkitterTurnRate = 20f;
        private const float EmberfangW = 56f;
        private const float EmberfangH = 48f;
        private const int EmberfangHealth = 8;
        private const float EmberfangClingTime = 0.6f;
        private const float EmberfangJumpVy = 760f;
        private const float EmberfangJumpVyMin = 420f;
        private const float EmberfangJumpVx = 200f;
        private const float PopperPopRange = 240f;
        private const float PopperPopVyMin = 520f;
        private const float PopperPopVyMax = 940f;
        private const float PopperGlideGravity = 600f;
        private const float PopperGlideVx = 150f;
        private const float PopperRepopDelay = 0.7f;
        private const float FlickerSpeed = 46f;
        private const int FlickerHealth = 2;
        private const float FlickerSightRange = 200f;
        private const float FlickerFireballRange = 360f;
        private const float FlickerShootCooldown = 1.5f;
        private const float FireballSpeed = 250f;
        private const float FireballSize = 10f;
        private const float FireballRange = 560f;
        private const int FireballDamage = 1;
        private const float ScorcherSpeed = 300f;
        private const float ScorcherW = 34f;
        private const float ScorcherH = 20f;
        private const int ScorcherHealth = 2;
        private const int ScorcherCap = 4;
        private const float ScorcherIntervalMin = 3.5f;
        private const float ScorcherIntervalMax = 6.5f;
        private const float PipeLen = 44f;
        private const float PipeH = 42f;
        private const float PipeBore = 26f;
        private const float PipeYTop = 170f;
        private const float PipeYBottomGap = 220f;
        private const float BubbleScale = 2f * PipeH;   // least height between two pipes placed at random
        private const float ScorcherClearance = 170f;
        private const float DropperGirth = 42f;
        private const float DropperDrop = 46f;
        private const float DropperBore = 24f;
        private const float FireBoulderSize = 30f;
        private const float FireBoulderGravity = 1400f;
        private const float FireBoulderRollSpeed = 130f;
        private const int FireBoulderDamage = 1;
        private const int FireBoulderCap = 3;
        private const float DropperIntervalMin = 1.75f;
        private const float DropperIntervalMax = 3.25f;
        private const float BoulderFloorMargin = 80f;
        private const float BoulderSnapBand = 8f;
        private const float BoulderReach = 20f;
        private const float FireVentWidth = 26f;
        private const float FireVentJetHeight = 104f;
        private const float FireVentIntervalMin = 2f;
        private const float FireVentIntervalMax = 3.6f;
        private const float FireVentActiveTime = 0.85f;
        private const float FireVentWarnTime = 0.55f;
        private const int FireVentDamage = 1;
        private const int FireVentFlickerCap = 6;
        private const float FireVentFlickerPop = 320f;

        private BossEncounter _boss;
        private Enemy _bossBody;
        private BossKind _bossKind;
        private bool _popperBossDefeated;
        private float _bossHopTimer;
        private float _bossWanderTimer;
        private bool _bossAirborne;
        private RectF? _bossColumn;
        private bool _bossLocked;
        private float _bossColumnDrop;
        private bool _bossColumnRaising;
        private float _bossColumnX;
        private float _bossTriggerX;
        private bool _bossTriggerEast;
        private bool _bossDefeated;
        private const float BossScale = 7f;
        private const float BossWidth = 196f;
        private const float BossHeight = 168f;
        private const float BossHopCadence = 1.7f;
        private const float BossHopVx = 200f;
        private const float BossHopVy = 520f;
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
        private const float BossTriggerX = 300f;
        private const float BossColumnX = 150f;
        private const float BossColumnW = 48f;
        private const float BossColumnDropTime = 0.4f;

        private SlimePhase _slimePhase;
        private int _slimeBossHp;
        private float _slimeTimer;
        private BlobDripper _broodDripper;
        private bool _slimeSpawnPending;
        private const int SlimeBossHits = 45;
        private const float SlimeCrawlTime = 6.4f;
        private const float SlimeCrawlSpeed = 45f;
        private const float SlimeLeapVy = 700f;
        private const int SlimeRainCount = 8;
        private const int SlimeRainCap = 16;
        private const int SlimeAddsPerSlam = 2;
        private const int SlimeAddCap = 8;
        private const int AddHpMul = 3;
        private float _slimeDebuff;
        private const float SlimeDebuffDuration = 30f;
        private const float SlimeSlowFactor = 0.5f;
        private float _burnTick;
        private const float BurnTickInterval = 0.6f;
        private int _clingSlimes;
        private float _clingPeelTimer;
        private const int ClingCap = 7;
        private const float ClingMaxSlow = 0.9f;
        private const float ClingPeelInterval = 0.2f;

        private float _shakeTimer;
        private float _shakeDur;
        private const float ShakeMag = 11f;

        private float _fireSnakeX, _fireSnakeY;
        private Enemy _spider;
        private float _spiderEmergeT;
        private SpiderStage _spiderStage;
        private bool _spiderRoom;                   // any spider boss room (input gating)
        private bool _cutsceneLock;                 // spider screaming — no input, no boss state
        private float _spiderShotTimer;
        private bool _spiderMoving;
        private Vector2 _spiderMoveFrom;
        private float _spiderMoveT;
        private Vector2 _spiderTarget;
        private float _spiderDirTimer;
        private float _spiderDeathBurst;
        private float _spiderBurstTick;
        private RectF _spiderDeathArea;
        private float _spiderGait;
        private Vector2[] _spiderFeet;
        private const float FireSpiderBodyW = 140f;
        private const float FireSpiderBodyH = 96f;
        private const int FireSpiderHealth = 24;
        private const float FireSpiderSpeed = 120f;
        private const float FireSpiderEmergeTime = 3f;
        private const float FireSpiderLegLen = 190f;
        private const int FireSpiderLegs = 7;
        private const float FireSpiderShotInterval = 2.1f;
        private const int FireSpiderShots = 3;
        private const float FireSpiderThrowTime = 0.55f;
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
        private Vector2 _throwFrom;
        private float _throwT;
        private const float FireSnakeW = 60f;
        private const float FireSnakeH = 190f;
        private const int FireSnakeHealth = 24;
        private const float FireSnakeSubmergedTime = 2.2f;
        private const float FireSnakeEmergeTime = 0.55f;
        private const int FireSnakeShots = 3;
        private const float FireSnakeFirstShotDelay = 0.35f;
        private const float FireSnakeShotInterval = 0.6f;
        private const float FireSnakeWaitTime = 2f;        // hiding after its last round
        private const float FireSnakeSubmergeTime = 0.5f;
        private const float FireSnakeExposedRise = 0.5f;   // float-up length
        private const float SafeSpawnDist = 420f;
        private const float GroundItemSize = 12f;
        private const float PrizeCubeSize = 20f;
        private const float ReceivedMsgTime = 2.5f;
        private const float GroundItemLife = 10f;
        private const float GroundItemBob = 3f;
        private const float GroundItemBobRate = 3f;
        private const float GroundItemBlinkRate = 8f;
        private readonly List<Bullet> _bullets = new List<Bullet>();
        private readonly List<Fireball> _fireballs = new List<Fireball>();
        private readonly List<WallPipe> _wallPipes = new List<WallPipe>();
        private readonly List<Enemy> _escapedBirds = new List<Enemy>();  // birds that flew out of rooms — roam the map
        private bool _fireGateArmed;   // arena flag: land on the ground, then the boss emerges
        private bool _fireGatePending; // set in ActivateRoom, consumed by the player's landing update
        private readonly List<FireDropper> _fireDroppers = new List<FireDropper>();
        private readonly List<FireBoulder> _fireBoulders = new List<FireBoulder>();
        private readonly List<BoulderPoof> _boulderPoofs = new List<BoulderPoof>();
        private readonly List<FireVent> _fireVents = new List<FireVent>();
        private float _fireTimer;
        private Microsoft.Xna.Framework.Input.KeyboardState _prevKeyboard;   // edge-detect key presses
        private MouseState _prevMouse;
        private readonly List<Enemy> _enemies = new List<Enemy>();
        private readonly HashSet<int> _bossRoomsCleared = new HashSet<int>();
        private readonly List<GroundItem> _groundItems = new List<GroundItem>();
        private string _receivedText;
        private float _receivedTimer;
        private readonly Random _rng = new Random();
        private readonly List<EnemySpawn> _spawns = new List<EnemySpawn>();

        private readonly List<Collision.Surface> _surfaces = new List<Collision.Surface>();

        private int _health;
        private float _invulnTimer;
        private bool _beingCrushed;
        private RectF _spawnPlayer;
        private const int MaxHealth = 28;
        private const int ContactDamage = 1;
        private const int CrushDamage = 1;
        private const float CrushEpsilon = 1.5f;
        private const float InvulnTime = 1.0f;
        private const float KnockbackX = 240f;
        private const float KnockbackY = 320f;
        private const float HudX = 14f, HudY = 14f;
        private const float HealthTickW = 4f, HealthTickH = 16f, HealthTickGap = 2f;
        private const float DebuffSize = 20f;
        private const float DebuffY = HudY + HealthTickH + 6f;
        private const float HudNameY = HudY + 16f + 6f + DebuffSize + 6f;
        private int RoomW => _room?.W ?? WorldWidth;
        private int RoomH => _room?.H ?? Height;

        public Game1()
        {
            _graphics = new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 1600, PreferredBackBufferHeight = 960 };
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
            Window.Title = "Scroller  —  COCKPIT: arrows/QE fly  WSADRF thrust  X brake  O orbit  G autopilot  N nav-entry  P journal  M map  L land   PLANET: arrows  Space jump  X fire  B base  L (at ship) liftoff";
        }

        protected override void Initialize()
        {
            base.Initialize();   // LoadContent makes the pilot, the sprites and the decor a --planet start needs
            bool devShmup = false;
            bool devMerchant = false;
            string devShmupPlanet = null;
            Biome devShmupBiome = Biome.Barren;
            if (DevOptions.SurfacePlanet != null)
            {
                var dev = DevLaunchTarget();
                string dp = dev.planet;
                Biome db = dev.biome;
                int? droom = dev.room;
                if (string.Equals(dp, "CORE", StringComparison.OrdinalIgnoreCase))
                    devMerchant = true;   // the CORE base
                else if (db == Biome.Ocean)
                { devShmup = true; devShmupPlanet = dp; devShmupBiome = db; }   // ocean worlds play a shmup
                else
                {
                    GeneratePlanetSurface(new PlanetProfile(dp, db));
                    if (droom is int rid && _map != null && _map.Rooms.TryGetValue(rid, out Room r))
                        ActivateRoom(r, null);     // --room N opens the planet map at that room
                    _scene = Scene.Planet;
                    _health = MaxHealth;
                }
            }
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
            if (DevOptions.SurfacePlanet == null && DevOptions.OrbitPlanet == null)
                _scene = Scene.Login;   // live launch — name screen first, then cockpit autoboard
        }

        // --planet / --room overrides for launching straight onto a planet or boss room
        private static (string planet, Biome biome, int? room) DevLaunchTarget()
        {
            var biomeByName = new Dictionary<string, Biome>(StringComparer.OrdinalIgnoreCase)
            {
                ["CORE"] = Biome.Barren, ["VERDANT"] = Biome.Lush, ["EMBER"] = Biome.Volcanic,
                ["AZURE"] = Biome.Ocean, ["FRONTIER"] = Biome.Alien, ["BEACON"] = Biome.Lush
            };
            // BEACON by default; --planet/--room open anywhere.
            string planet = "BEACON";
            int? room = null;
            var args = System.Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Length - 1; i++)
            {
                if (args[i].Equals("--planet", StringComparison.OrdinalIgnoreCase))
                    planet = args[i + 1].ToUpperInvariant();
                else if (args[i].Equals("--room", StringComparison.OrdinalIgnoreCase)
                         && int.TryParse(args[i + 1], out int r))
                    room = r;
            }
            Biome biome = biomeByName.GetValueOrDefault(planet, Biome.Lush);
            return (planet, biome, room);
        }

        private void GeneratePlanetSurface(PlanetProfile p)
        {
            _planetName = p.Name;
            _planetSeed = p.Seed;
            ApplySurfaceBiome(p.Biome);
            // Load the committed planet map; if it doesn't exist yet, fall back to procedural.
            _map = PlanetMap.Load(p.Name);
            if (_map != null && _map.Rooms.ContainsKey(_map.Start))
            {
                ActivateRoom(_map.Rooms[_map.Start], null);
                return;     // ActivateRoom already gave the player a fresh spawn
            }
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
            BuildBorders();   // no room: the walls and ledges go too
            _bg?.Dispose(); _bg = null;   // procedural surface stays flat-sky
            _platforms.Add(RectF.FromCenter(WorldWidth / 2f, 460f, WorldWidth, 40f));
            _enemies.Clear();
            _groundItems.Clear();
            _spawns.Clear();

            var rng = new Random(p.Seed);
            BuildProceduralSurface(rng);
            BakeSurfaceTextures(p.Seed);

            _shipPresent = true;
            _player = RectF.FromCenter(60f, ShipRiseSpeed, PlayerWidth, PlayerHeight);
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
            for (int i = 0; i < count; i++)
            {
                float x = WorldWidth * (i + 0.5f) / count + rng.Next(-80, 81);
                float y = rng.Next(150, 340);
                float w = rng.Next(140, 221);
                _platforms.Add(RectF.FromCenter(x, y, w, 24f));
            }
            float groundTop = _platforms[0].Y;
            int n = rng.Next(1, 4);
            for (int i = 0; i < n; i++)
                AddCrawler(rng.Next(400, 1880), groundTop - EnemyHeight, 120f, EnemyKind.Lurker, false);
        }
    }
}
