/*
 * Runs the in-flight cockpit of a space game. Each frame, Update reads keyboard and mouse and
 * sends input to whichever overlay is open: note box, thaw prompt, bookshelf, a book, the NAV
 * editor, the chart or the inventory. With no overlay open, input drives manual flight, orbit or
 * the autopilot; afterwards Update pushes the ship out of planet bodies and checks capture,
 * stranding, landing range and the L/C keys. Draw paints the sky, planets, dashboard, mini map and
 * overlays, and refreshes the click rectangles that the next Update tests. A leg in flight lives
 * in voyage.sav and a parked ship in ship.sav, and writing either one deletes the other; the log,
 * critters and notes are saved separately.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

/// <summary>
/// Procedural in-flight cockpit. Stars and planets are drawn in the canopy
/// view above the dashboard. The dashboard carries the consoles, gauges,
/// mini map and NAV plate.
/// </summary>
public class CockpitScene
{
    /// <summary>
    /// Palette for the sky, hull, dashboard, lamps and holo screens. The parchment, page and ink
    /// group further down paints the books and the note box.
    /// </summary>
    private static readonly Color SpaceBg = new Color(6, 7, 14);
    private static readonly Color Hull = new Color(16, 19, 27);
    private static readonly Color HullEdge = new Color(58, 68, 86);
    private static readonly Color DashColor = new Color(21, 25, 35);
    private static readonly Color DashHi = new Color(44, 52, 68);
    private static readonly Color DashLo = new Color(9, 11, 16);
    private static readonly Color Steel = new Color(96, 108, 130);
    private static readonly Color Amber = new Color(230, 170, 70);
    private static readonly Color Alert = new Color(255, 140, 60);
    private static readonly Color LampOff = new Color(34, 40, 52);
    private static readonly Color Holo = new Color(80, 210, 255);
    private static readonly Color HoloDim = new Color(40, 110, 140);
    private static readonly Color InRangeOn = new Color(90, 230, 130);
    private static readonly Color Parchment = new Color(222, 202, 159);
    private static readonly Color ParchHi = new Color(236, 221, 185);
    private static readonly Color ParchSh = new Color(196, 173, 128);
    private static readonly Color PageEdge = new Color(120, 96, 60);
    private static readonly Color Spine = new Color(92, 66, 38);
    private static readonly Color Ink = new Color(58, 42, 26);
    private static readonly Color InkDim = new Color(122, 98, 64);
    /// <summary>
    /// Virtual screen size in pixels. Update divides mouse coordinates by the scale factor to map
    /// them into this space, and every hit rectangle is stored in it.
    /// </summary>
    private const int W = 800, H = 480;
    private const float DashTop = 322f;        // screen clip line
    /// <summary>
    /// Projection centre (the reticle) and perspective factor. Project computes sx = ViewCx + x /
    /// camZ * Focal. For example, a planet of radius 50 at depth 1600 draws with radius 50 * 320 /
    /// 1600 = 10 px.
    /// </summary>
    private const float ViewCx = 400f, ViewCy = 150f, Focal = 320f;
    private const float MinLandmarkRadius = 1.5f;  // never collapses to sub-pixel
    /// <summary>
    /// Project rejects any point whose depth along the nose is at most this value, which also keeps
    /// its divide away from zero.
    /// </summary>
    private const float Near = 2f;
    private const float TurnRate = 1.5f;       // rad/s nose+roll slew
    private const float ThrustAccel = 15f;     // hull W/S (main engine)
    private const float RcsAccel = 10f;        // hull A/D/R/F (thrusters)
    private const float BrakeAccel = 20f;      // X brake
    /// <summary>
    /// Caps hull speed in manual flight. It is also the cruise speed the autopilot burn plan
    /// targets, and the full-scale value for the throttle handle and the rumble pitch.
    /// </summary>
    private const float MaxSpeed = 50f;
    /// <summary>
    /// Measured as surface clearance (centre distance minus radius). Under this, a planet gets the
    /// IN RANGE bracket, the green blip and the lamp.
    /// </summary>
    private const float LandingRange = 70f;
    private const float OrbitRange = 240f;     // O engages orbit within this
    private const float OrbitAngSpeed = 0.5f;  // default prograde drift (rad/s)
    private const float OrbitAngAccel = 0.4f;  // A/D retrograde/prograde (rad/s²)
    private const float MaxOrbitAngSpeed = 1.5f;
    private const float OrbitAltRate = 120f;   // R/F outward/inward (u/s)
    private const float MaxOrbitAltitude = 600f; // ceiling above the surface
    /// <summary>
    /// Also the lowest orbit radius: a planet of radius 40 is orbited no closer than 95 units from
    /// its centre.
    /// </summary>
    private const float OrbitAltitude = 55f;   // standoff from the surface
    private const float OrbitSpiralRate = 1.5f; // radius easing toward standoff
    private const float OrbitFaceRate = 3f;    // nose slerp while auto-facing
    private const float FuelBurnRate = 3f;     // Hg per thrusting second (~5.5 min full flight)
    private const float RestSpeed = 0.5f;      // below this the ship counts as stopped
    private const float StrandGrace = 3f;      // seconds stranded before drifting home
    private const float DriftDuration = 1800f; // length of the drift home
    private readonly Texture2D _pixel;
    private readonly Texture2D _sphere, _flat; // baked discs (lit sphere / flat)
    private readonly Player _player;
    private readonly InventoryScreen _inv;
    /// <summary>
    /// Edge length of the two baked disc textures. Disc stretches them to any requested radius.
    /// </summary>
    private const int DiscPx = 128;

    private Vector3 _pos, _vel;                // world units
    private float _thrustInput;                // -1..1 along ship forward
    private bool _thrustActive;                // drives the glow lamps and rumble
    private float _restTimer;                  // seconds stranded -> drift home
    private bool _drifting;
    private bool _orbiting;                    // locked-on to planets[_orbitIdx]
    private int _orbitIdx;
    /// <summary>
    /// Eased toward _orbitTargetRadius each orbit step by Flight.EaseRadius.
    /// </summary>
    private float _orbitRadius;                // current distance from the center
    private float _orbitTargetRadius;          // R/F eases this; _orbitRadius follows
    private float _orbitAngSpeed = OrbitAngSpeed;  // ±: prograde(+)/retrograde(-) drift
    /// <summary>
    /// Axis the radial vector turns around in UpdateOrbit. EngageOrbitOn sets it perpendicular to
    /// both the radial and the approach tangent.
    /// </summary>
    private Vector3 _orbitNormal = Vector3.UnitY;
    private bool _orbitAutoFace;               // nose tracks the planet until aim input
    private float _gravityGlow;                // 0..1; dash perimeter glow near bodies
    private PlanetProfile? _landed;
    private bool _openConstruct;                   // C pressed: open construction on the orbited planet
    private SoundEffectInstance? _thrust;
    private float _thrustVol;
    /// <summary>
    /// Index into _navField: 0, 1 and 2 are the X, Y and Z fields. Tab and the arrows cycle it
    /// modulo 3.
    /// </summary>
    private int _navActive;                    // focused nav-plate field: X/Y/Z
    // NAV plate: a typed course, up to NavMaxDigits digits per axis plus sign.
    private const int NavMaxDigits = 10;
    /// <summary>
    /// Each entry is a decimal integer string, optionally led by '-', never empty. The edit helpers
    /// fall back to "0", and ParseNav reads them back.
    /// </summary>
    private readonly string[] _navField = { "0", "0", "0" };
    private bool _navEdit;                         // N opens/closes the editor
    private bool _shelfOpen;                       // B opens the bookshelf
    private BookId _openBook = BookId.None;
    private int _logSel;                           // flipped PLANET LOG spread
    private int _critSel;
    private int _schemSel;
    private int _recipeSel;
    /// <summary>
    /// Written by DrawBookFrame during Draw and tested by Update on the next frame. Before any book
    /// has been drawn they are empty rectangles, so clicks on them miss.
    /// </summary>
    private Rectangle _bookPrevArrow, _bookNextArrow;
    private Rectangle _bookBackTab;

    private bool _mapOpen;                     // M toggles the 3D stellar chart
    private float _mapYaw;                     // chart camera yaw (←→)
    private float _mapPitch = 0.5f;            // chart camera pitch (↑↓)
    /// <summary>
    /// Half-width of the chart in world units. HandleMapInput scales it between MapRangeFloor and
    /// MapRangeCeil.
    /// </summary>
    private float _mapRange = 180000f;         // world radius shown (- / + zoom)
    private const float MapRangeFloor = 15000f;
    private const float MapRangeCeil = 4320000f;
    private const float MapZoomPerSec = 2.5f;     // exponential zoom
    private bool _autopilot;                   // G: cruise to course; steering keys cancel it
    private bool _courseHeld;                  // paused leg waiting for G
    private Vector3 _navDest;
    private int _navPlanet = -1;               // resolved destination body, -1 = free space
    // Real seconds of voyage per world unit.
    private const double TimeScale = 0.02;
    private const double OneYearSeconds = 365 * 24 * 3600.0;
    /// <summary>
    /// 50 * 31,536,000 = 1,576,800,000 world units. At TimeScale that radius is 31,536,000 s of
    /// flight, one year from the centre. ClampToBorder, EngageAutopilot and LoadShip all keep
    /// positions inside it.
    /// </summary>
    private const float BorderRadius = (float)(50 * OneYearSeconds);
    private Vector3 _origin;                   // departure point of the current leg
    private DateTime _departUtc;
    /// <summary>
    /// Wall-clock length of the current leg. UpdateAutopilot compares it with the time elapsed
    /// since _departUtc.
    /// </summary>
    private double _etaSeconds;                // real flight time at TimeScale
    private float _voyageFuel;                 // Hg budgeted for this leg's burns
    /// <summary>
    /// Set in EngageAutopilot: seconds of full thrust to reach cruise speed and to stop.
    /// UpdateAutopilot burns fuel only inside these two windows.
    /// </summary>
    private float _boostDur, _brakeDur;        // voyage burn plan
    private float _autosaveTimer;              // throttled in-flight position save
    private const float AutosaveInterval = 4f;

    // Discovery log: orbited bodies are charted and persist.
    private readonly List<LogEntry> _log = new();
    private readonly List<PlanetPage> _pages = new();
    private readonly HashSet<string> _crittersFound = new();
    private readonly Dictionary<string, Texture2D> _critterPortraits = new();
    private readonly List<(BookId Book, Rectangle Rect, bool On)> _shelfHits = new();
    /// <summary>
    /// Stars wrap so the field always surrounds the ship. WrapAxis maps every star offset into
    /// [-1600, 1600) on each axis.
    /// </summary>
    private const float StarCube = 3200f;            // star field wraps in a cube this wide
    private readonly Vector3[] _stars = new Vector3[1200];
    private float _t;
    // Landmarks: distant clusters anchored to fixed directions, far beyond
    // the star wall, drawn first (they are the sky behind everything).
    private readonly List<Landmark> _landmarks = new();
    /// <summary>
    /// Project never subtracts the ship position from a landmark, and x / camZ is the same at any
    /// distance. Only orientation moves landmarks; this value just has to exceed Near.
    /// </summary>
    private const float LandmarkDist = 10000000f;
    /// <summary>
    /// Fixed seed, so the star layout and the landmark shapes built from this generator come out
    /// the same on every launch.
    /// </summary>
    private readonly Random _rng = new(20260620);

    // Hand-placed seed worlds followed by the generated field.
    private readonly List<SpacePlanet> _planets = new();
    /// <summary>
    /// Parallel to _planets: index i is the same world in both. The indices returned by the Gravity
    /// helpers are used directly as planet indices.
    /// </summary>
    private GravityBody[] _bodies = Array.Empty<GravityBody>();
    /// <summary>
    /// Refilled by DrawMiniMap each frame with each blip's screen position. MiniBlipUnder searches
    /// it on clicks and for the hover label.
    /// </summary>
    private readonly List<(int PlanetIdx, Vector2 Pos)> _miniBlips = new();
    private readonly List<(Rectangle Rect, Good Good)> _equipHits = new();  // loadout bay click targets
    private float _dashNoteT;
    private string _dashNote = "";
    private float _detectT;                    // LRD detector: marks the nearest undiscovered world on the map for 30s
    private const float DetectorDuration = 30f;
    private int _detectedIdx = -1;
    private float _radarT;                     // SRD radar: ship contacts on the mini map for 30s
    private readonly List<(string Name, Vector3 Pos)> _radarShips = new(); // sensor blips, never planet data
    /// <summary>
    /// Filled by DrawMiniMap in the same order as _radarShips, so an index from ShipBlipUnder can
    /// be used on _radarShips directly.
    /// </summary>
    private readonly List<(Rectangle Rect, string Name, Vector3 Pos)> _shipHits = new();
    private Vector2 _mousePos;
    /// <summary>
    /// Set by DrawFuelPort each frame. Update tests the click against it on the next frame.
    /// </summary>
    private Rectangle _fuelBtnRect;
    private float _fuelLidOpen;
    /// <summary>
    /// Mercury still to move into the tank. Any value above zero means a refuel is running, and
    /// StartRefuel refuses to start another.
    /// </summary>
    private float _fuelDrainRemaining;
    /// <summary>
    /// Fixed when a refuel starts so that the whole amount moves in FuelDrainDuration seconds.
    /// </summary>
    private float _fuelDrainRate;
    private const float FuelDrainDuration = 2.5f;
    private const float FuelLidSpeed = 5f;
    private bool _thawPrompt;
    private Rectangle _thawYesRect, _thawNoRect;
    private bool _noteOpen;
    private Inventory? _notePencilSrc;
    private string _noteEntry = "";
    private int _notebookSel;
    /// <summary>
    /// Recomputed every Update: the nearest planet within LandingRange of the surface, or -1 if
    /// none is that close.
    /// </summary>
    private int _rangeIdx = -1;
    /// <summary>
    /// Book page rectangle in screen pixels, shared by every book frame and the bookshelf plate.
    /// </summary>
    private const int BookX = 90, BookY = 14, BookW = 620, BookH = 300;
    private const int NotebookPerSide = 6;

    /// <summary>
    /// Start point when neither a ship save nor a dev planet applies, and the destination of the
    /// drift home.
    /// </summary>
    private static readonly Vector3 HomePoint = new Vector3(0f, 0f, -200f);
    /// <summary>
    /// All save files sit next to the executable.
    /// </summary>
    private static readonly string LogPath = Path.Combine(AppContext.BaseDirectory, "discovered.sav");
    private static readonly string CrittersPath = Path.Combine(AppContext.BaseDirectory, "critters.sav");
    private static readonly string VoyagePath = Path.Combine(AppContext.BaseDirectory, "voyage.sav");
    private static readonly string ShipPath = Path.Combine(AppContext.BaseDirectory, "ship.sav");

    /// <summary>
    /// Keyed by planet name. RebuildPages uses these texts only for log entries whose survey page
    /// has been filed.
    /// </summary>
    private static readonly Dictionary<string, string> PlanetDescriptions = new()
    {
        ["CORE"] = "The golden heart of the galaxy. Every coordinate is measured from this ancient star, so navigators simply call it home.",
        ["VERDANT"] = "A green, breathing world wrapped in old forest and warm rain. The first living planet anyone charted this far out.",
        ["EMBER"] = "Cracked black plains lit from beneath by slow rivers of fire. The air tastes of iron and ash, and never cools.",
        ["AZURE"] = "A single endless blue sea, broken only by drifting storms and a handful of stone reefs that barely clear the surface.",
        ["BEACON"] = "A quiet green moon a short hop from the core - the first stop most new pilots ever dare to make.",
    };

    private static readonly Dictionary<string, string> PlanetNotes = new()
    {
        ["CORE"] = "Refuelled here. Gravity is fierce - keep the brake ready on approach.",
        ["VERDANT"] = "Fresh water in the northern valley. Good place to set down.",
    };

    /// <summary>
    /// Builds the scene in a fixed order: textures, stars, landmarks, the hand-placed worlds, then
    /// 300 generated worlds, the parallel gravity bodies, landmark flags, the start position, saved
    /// state, and audio last. Audio failure leaves _thrust null, and UpdateThrustSound then only
    /// smooths the volume.
    /// </summary>
    public CockpitScene(GraphicsDevice gd, Texture2D pixel, Player player)
    {
        _pixel = pixel;
        _player = player;
        _inv = new InventoryScreen(pixel, player);
        _inv.AllowDestroy = true;
        _inv.CloseOnBackdropClick = true;
        // The tests run in order and the first match wins, so Mercury is banked before any page or
        // learnable check. Anything unmatched falls through to the generic consume against the
        // ship resources.
        _inv.ConsumeHandler = (g, inv) => g == Good.Mercury
            ? ItemActions.BankMercury(inv, ref _player.Mercury)
            : ItemActions.IsCritterPage(g) ? UseCritterPage(g, inv)
            : ItemActions.IsPlanetPage(g) ? UsePlanetPage(g, inv)
            : Trade.IsLearnable(g) ? RecordKnowledge(g, inv)
            : g == Good.Notebook ? UseNotebookItem(inv)
            : g == Good.Pencil ? UsePencilItem(inv)
            : ItemActions.Consume(g, inv, _player.Resources);
        _sphere = BakeDisc(gd, sphere: true);
        _flat = BakeDisc(gd, sphere: false);
        // Only critters whose lower-cased sprite key exists in CreatureArt get a portrait. The
        // critters book draws a flat steel disc for the rest.
        foreach (var c in CritterCodex.All)
            if (CreatureArt.All.TryGetValue(c.Sprite.ToLowerInvariant(), out var cd))
                _critterPortraits[c.Key] = PixelArt.Bake(gd, cd.Frames[0], cd.Palette); // held still

        // Each axis is uniform in [-half, half), which fills the StarCube-wide cube centred on the
        // origin.
        float half = StarCube / 2f;
        for (int i = 0; i < _stars.Length; i++)
            _stars[i] = new Vector3(
                ((float)_rng.NextDouble() * 2f - 1f) * half,
                ((float)_rng.NextDouble() * 2f - 1f) * half,
                ((float)_rng.NextDouble() * 2f - 1f) * half);
        BuildLandmarks();
        // The six hand-placed worlds take indices 0 to 5, and the generated field follows.
        // FRONTIER sits 9,000,000 units out along +Z.
        _planets.Add(new SpacePlanet {
            Name = "CORE", Color = new Color(235, 200, 90),
            Pos = new Vector3(0, 0, 0), Radius = 50, Biome = Biome.Barren });
        _planets.Add(new SpacePlanet {
            Name = "VERDANT", Color = new Color(90, 200, 120),
            Pos = new Vector3(-44600, 22300, 33400), Radius = 40, Biome = Biome.Lush });
        _planets.Add(new SpacePlanet {
            Name = "EMBER", Color = new Color(214, 120, 70),
            Pos = new Vector3(32500, -43300, -26000), Radius = 34, Biome = Biome.Volcanic });
        _planets.Add(new SpacePlanet {
            Name = "AZURE", Color = new Color(90, 150, 235),
            Pos = new Vector3(38800, 30200, -34500), Radius = 52, Biome = Biome.Ocean });
        _planets.Add(new SpacePlanet {
            Name = "FRONTIER", Color = new Color(180, 120, 220),
            Pos = new Vector3(0, 0, 9000000), Radius = 60, Biome = Biome.Alien });
        // Hand-placed training world a short hop from the core.
        _planets.Add(new SpacePlanet {
            Name = "BEACON", Color = new Color(120, 220, 150),
            Pos = new Vector3(18000, 0, 23480), Radius = 45, Biome = Biome.Lush });
        GeneratePlanets(300);
        // Built once here and never rebuilt, so planets must not be added after this point.
        _bodies = new GravityBody[_planets.Count];
        for (int i = 0; i < _planets.Count; i++)
            _bodies[i] = new GravityBody(_planets[i].Pos, _planets[i].Radius);

        // Top 5 by radius are "landmark" planets: they never shrink below a
        // visible dot in the canopy view.
        var byRadius = new List<int>();
        for (int i = 0; i < _planets.Count; i++) byRadius.Add(i);
        byRadius.Sort((a, b) => _planets[b].Radius.CompareTo(_planets[a].Radius));
        for (int i = 0; i < 5 && i < byRadius.Count; i++)
            _planets[byRadius[i]].Landmark = true;

        // Dev scaffolding: boot beside the named planet.
        string? devPlanet = DevOptions.OrbitPlanet;
        // List.Find returns null when no name matches. The start then falls back to the ship save,
        // then to HomePoint. A dev planet start sits 150 units outside its surface on the -Z side.
        var target = devPlanet != null ? _planets.Find(p => p.Name == devPlanet) : null;
        if (target != null)
            _pos = target.Pos - new Vector3(0, 0, target.Radius + 150f);
        else if (!LoadShip())
            _pos = HomePoint;
        // Must follow the position setup. A paused voyage overwrites _pos with its frozen
        // position; a running one is repositioned from elapsed time by the first UpdateAutopilot.
        LoadVoyage();
        LoadLog();
        LoadCritters();
        // Runs after LoadLog so that the pages reflect the saved log.
        RebuildPages();
        try
        {
            // 1.2 s at 44100 Hz is 52,920 mono samples, which play as a seamless loop.
            var fx = new SoundEffect(SynthRumble(44100, 1.2f), 44100, AudioChannels.Mono);
            _thrust = fx.CreateInstance();
            _thrust.IsLooped = true;
            _thrust.Volume = 0f;
            Console.WriteLine("[audio] thrust rumble ready");
        }
        catch (Exception ex) { _thrust = null; Console.WriteLine("[audio] disabled: " + ex.Message); }
    }

    /// <summary>Seeded fill of the galaxy: uniform directions, distances
    /// uniform by volume out to the border, radii with a long tail of big
    /// worlds.</summary>
    private void GeneratePlanets(int count)
    {
        // Its own fixed seed, separate from _rng, so the generated galaxy (positions, radii,
        // biomes, names) is identical on every launch.
        var rng = new Random(97155045);
        var biomes = (Biome[])Enum.GetValues(typeof(Biome));
        double minCube = 400.0 * 400.0 * 400.0;
        double maxCube = (double)BorderRadius * BorderRadius * BorderRadius;

        for (int i = 0; i < count; i++)
        {
            // z uniform in [-1, 1] plus a uniform angle gives directions spread evenly over the
            // sphere. s is the radius of the circle at that height.
            double z = rng.NextDouble() * 2 - 1, a = rng.NextDouble() * Math.PI * 2;
            double s = Math.Sqrt(1 - z * z);
            var dir = new Vector3((float)(s * Math.Cos(a)), (float)(s * Math.Sin(a)), (float)z);
            // Taking the cube root of a uniform draw between 400³ and BorderRadius³ spreads worlds
            // evenly by volume. A draw halfway gives about 0.794 * BorderRadius, so most worlds
            // lie far out.
            float dist = (float)Math.Cbrt(minCube + rng.NextDouble() * (maxCube - minCube));
            // Cubing the draw skews radii small: the median draw 0.5 gives 10 + 0.125 * 230 =
            // 38.75, and only the top draws approach the maximum of 240.
            float radius = 10f + MathF.Pow((float)rng.NextDouble(), 3f) * 230f;
            // Uniform over every Biome value in the enum.
            var biome = biomes[rng.Next(biomes.Length)];
            _planets.Add(new SpacePlanet {
                Name = GenName(rng, i), Color = BiomeColor(biome, rng),
                Pos = dir * dist, Radius = radius, Biome = biome });
        }
    }

    /// <summary>
    /// Two or three consonant-vowel syllables, a dash, and the index plus one in at least three
    /// digits; i = 0 gives a suffix of "-001". The suffix keeps names distinct when stems repeat,
    /// which matters because the log, pages and lookups match planets by name.
    /// </summary>
    private static string GenName(Random rng, int i)
    {
        const string cons = "BCDFGKLMNPRSTVXZ", vows = "AEIOUY";
        int syl = 2 + rng.Next(2);
        string stem = "";
        for (int s = 0; s < syl; s++)
            stem += cons[rng.Next(cons.Length)].ToString() + vows[rng.Next(vows.Length)];
        return $"{stem}-{(i + 1):000}";
    }

    /// <summary>
    /// Takes a base colour per biome, with unlisted biomes using the grey-brown default, and scales
    /// it by a random factor from 0.75 to 1.1. For example, Lush green 200 * 1.1 = 220; the clamp
    /// only binds for channels above about 232.
    /// </summary>
    private static Color BiomeColor(Biome b, Random rng)
    {
        var c = b switch
        {
            Biome.Lush => new Color(120, 200, 120),
            Biome.Volcanic => new Color(214, 120, 70),
            Biome.Ocean => new Color(120, 150, 235),
            Biome.Alien => new Color(180, 120, 220),
            _ => new Color(160, 145, 120),
        };
        float j = 0.75f + (float)rng.NextDouble() * 0.35f;
        return new Color(
            (int)Math.Clamp(c.R * j, 0, 255),
            (int)Math.Clamp(c.G * j, 0, 255),
            (int)Math.Clamp(c.B * j, 0, 255));
    }

    /// <summary>
    /// Shows the message for 2.5 s, and DrawRightConsole fades it over the last 0.6 s. A null or
    /// empty message leaves the current note untouched.
    /// </summary>
    private void DashFlash(string m)
    {
        if (string.IsNullOrEmpty(m)) return;
        _dashNote = m;
        _dashNoteT = 2.5f;
    }

    /// <summary>
    /// Basis of the ship frame: local +Z is the nose, +X right, +Y up. Projection, thrust and the
    /// chart all use these.
    /// </summary>
    private Vector3 Forward => Vector3.Transform(Vector3.UnitZ, _orient);
    private Vector3 Right => Vector3.Transform(Vector3.UnitX, _orient);
    private Vector3 Up => Vector3.Transform(Vector3.UnitY, _orient);
    private Quaternion _orient = Quaternion.Identity;

    /// <summary>Any overlay or modal is open (note box, thaw prompt, shelf,
    /// book, chart, NAV editor or inventory).</summary>
    public bool AnyPanelOpen => _noteOpen || _thawPrompt || _shelfOpen
        || _openBook != BookId.None || _mapOpen || _navEdit || _inv.IsOpen;

    // === Input ===

    /// <summary>One frame of cockpit input and flight. Returns true when the
    /// pilot presses L to land on the orbited planet.</summary>
    public bool Update(float dt, KeyboardState kb, KeyboardState prev,
        MouseState mouse, MouseState prevMouse, int scale)
    {
        // Edge test: true only on the frame a key goes down.
        bool JP(Keys k) => kb.IsKeyDown(k) && prev.IsKeyUp(k);
        _t += dt;
        // Every 4 s PersistOnExit writes the ship save. It does nothing while a leg is running or
        // held, because the voyage file already covers those.
        _autosaveTimer += dt;
        if (_autosaveTimer >= AutosaveInterval)
        {
            _autosaveTimer = 0f;
            PersistOnExit();
        }
        if (_dashNoteT > 0f) _dashNoteT -= dt;
        if (_detectT > 0f) _detectT -= dt;
        if (_radarT > 0f)
        {
            _radarT -= dt;
            // Radar contacts disappear when their timer runs out; the detector mark only checks
            // _detectT while drawing.
            if (_radarT <= 0f) _radarShips.Clear();
        }
        UpdateFuelDrain(dt);
        // Converts window pixels into the 800x480 virtual space using the integer scale factor.
        _mousePos = new Vector2(mouse.X / (float)scale, mouse.Y / (float)scale);
        bool click = mouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton == ButtonState.Released;
        bool Hit(Rectangle r) => click && r.Contains((int)_mousePos.X, (int)_mousePos.Y);

        // The note box owns the keyboard until it is saved or cancelled.
        if (_noteOpen)
        {
            if (JP(Keys.Enter))
            {
                // The text comes from OnTextInput. The pencil source is null when the box was
                // opened with W in the notebook.
                if (_player.WriteNote(_noteEntry, _notePencilSrc))
                {
                    _player.Save();
                    DashFlash("NOTED");
                }
                else DashFlash("CAN'T WRITE");
                _noteOpen = false;
                _notePencilSrc = null;
            }
            else if (JP(Keys.Escape))
            {
                _noteOpen = false;
                _notePencilSrc = null;
            }
            else if (JP(Keys.Back) && _noteEntry.Length > 0)
                _noteEntry = _noteEntry[..^1];
            return false;
        }

        // A click is handled by at most one layer per frame, in this order: thaw prompt, shelf,
        // open book, then the dashboard.
        if (_thawPrompt)
        {
            if (Hit(_thawYesRect))
            {
                if (ItemActions.ThawFrozenMercury(_player.Loadout))
                {
                    _player.Mercury += ItemActions.FrozenMercuryYield;
                    _player.Save();
                    DashFlash("THAWED +" + ItemActions.FrozenMercuryYield);
                }
                _thawPrompt = false;
            }
            else if (Hit(_thawNoRect))
                _thawPrompt = false;
        }
        else if (_shelfOpen)
        {
            // Covers marked off, the locked books, ignore clicks.
            if (click)
                foreach (var hit in _shelfHits)
                    if (hit.On && hit.Rect.Contains((int)_mousePos.X, (int)_mousePos.Y))
                    {
                        _openBook = hit.Book;
                        _shelfOpen = false;
                        break;
                    }
        }
        else if (_openBook != BookId.None)
        {
            if (Hit(_bookBackTab))
            {
                _openBook = BookId.None;
                _shelfOpen = true;
            }
            else if (_openBook == BookId.PlanetLog)
            {
                if (Hit(_bookPrevArrow)) FlipPage(-1);
                else if (Hit(_bookNextArrow)) FlipPage(1);
            }
            else if (_openBook == BookId.Critters)
            {
                // PlanetLog.Step moves the selection within the entry count for each book.
                if (Hit(_bookPrevArrow)) _critSel = PlanetLog.Step(_critSel, _crittersFound.Count, -1);
                else if (Hit(_bookNextArrow)) _critSel = PlanetLog.Step(_critSel, _crittersFound.Count, 1);
            }
            else if (_openBook == BookId.Schematics)
            {
                int n = KnowledgeEntries(Trade.IsSchematic).Count;
                if (Hit(_bookPrevArrow)) _schemSel = PlanetLog.Step(_schemSel, n, -1);
                else if (Hit(_bookNextArrow)) _schemSel = PlanetLog.Step(_schemSel, n, 1);
            }
            else if (_openBook == BookId.Recipes)
            {
                int n = KnowledgeEntries(Trade.IsRecipeRecord).Count;
                if (Hit(_bookPrevArrow)) _recipeSel = PlanetLog.Step(_recipeSel, n, -1);
                else if (Hit(_bookNextArrow)) _recipeSel = PlanetLog.Step(_recipeSel, n, 1);
            }
            else if (_openBook == BookId.Notebook)
            {
                if (Hit(_bookPrevArrow)) _notebookSel = PlanetLog.Step(_notebookSel, NotebookPageCount(), -1);
                else if (Hit(_bookNextArrow)) _notebookSel = PlanetLog.Step(_notebookSel, NotebookPageCount(), 1);
            }
        }
        else if (!_mapOpen && click && !_inv.IsOpen && !_navEdit)
        {
            if (_fuelBtnRect.Contains((int)_mousePos.X, (int)_mousePos.Y))
                StartRefuel();
            else
            {
                int eq = -1;
                for (int i = 0; i < _equipHits.Count; i++)
                    if (_equipHits[i].Rect.Contains((int)_mousePos.X, (int)_mousePos.Y)) { eq = i; break; }
                if (eq >= 0)
                {
                    var good = _equipHits[eq].Good;
                    if (ItemActions.IsThawable(good)) _thawPrompt = true;
                    else if (good == Good.LongRangeDetector) FireDetector();
                    else if (good == Good.ShortRangeDetector) FireShortDetector();
                }
                else
                {
                    int ship = ShipBlipUnder(_mousePos);
                    if (ship >= 0)
                    {
                        var s = _radarShips[ship];
                        DashFlash(s.Name + "  @  " + (int)s.Pos.X + "," + (int)s.Pos.Y + "," + (int)s.Pos.Z);
                    }
                    else
                    {
                        int blip = MiniBlipUnder(_mousePos);
                        if (blip >= 0) FlyTo(blip);
                    }
                }
            }
        }

        // Held-key flags read once per frame. translate covers main engine and thrusters,
        // mainThrust breaks orbit, and steering cancels the autopilot or a held course.
        bool translate = kb.IsKeyDown(Keys.W) || kb.IsKeyDown(Keys.S) || kb.IsKeyDown(Keys.A)
            || kb.IsKeyDown(Keys.D) || kb.IsKeyDown(Keys.R) || kb.IsKeyDown(Keys.F);
        bool mainThrust = kb.IsKeyDown(Keys.W) || kb.IsKeyDown(Keys.S);
        bool steering = translate || kb.IsKeyDown(Keys.Left) || kb.IsKeyDown(Keys.Right)
            || kb.IsKeyDown(Keys.Up) || kb.IsKeyDown(Keys.Down)
            || kb.IsKeyDown(Keys.Q) || kb.IsKeyDown(Keys.E);

        if (JP(Keys.N))
        {
            _navEdit = !_navEdit;
            if (_navEdit)
            {
                _shelfOpen = false;
                _openBook = BookId.None;
                _mapOpen = false;
                _inv.Close();
            }
        }
        // Ignored while a book is open, because HandleBookInput uses B to return to the shelf.
        if (JP(Keys.B) && _openBook == BookId.None)
        {
            _shelfOpen = !_shelfOpen;
            if (_shelfOpen)
            {
                _navEdit = false;
                _mapOpen = false;
                _inv.Close();
            }
        }
        if (JP(Keys.M))
        {
            _mapOpen = !_mapOpen;
            if (_mapOpen)
            {
                _navEdit = false;
                _shelfOpen = false;
                _openBook = BookId.None;
                _inv.Close();
            }
        }
        if (JP(Keys.I))
        {
            _inv.Toggle();
            if (_inv.IsOpen)
            {
                _navEdit = false;
                _shelfOpen = false;
                _openBook = BookId.None;
                _mapOpen = false;
            }
        }
        // Escape closes one panel per press, in priority order. With a book open it is left to
        // HandleBookInput, and the inventory does not close while it reports Busy.
        if (JP(Keys.Escape) && _openBook == BookId.None)
        {
            if (_thawPrompt) _thawPrompt = false;
            else if (_navEdit) _navEdit = false;
            else if (_mapOpen) _mapOpen = false;
            else if (_shelfOpen) _shelfOpen = false;
            else if (_inv.IsOpen && !_inv.Busy) _inv.Close();
        }

        // While a panel owns input, the ship only coasts, keeping any leg, orbit or drift going.
        // Flight keys act only in the last branch.
        if (_navEdit)
        {
            HandleNavTyping(kb, prev);
            CoastWhileBusy(dt);
        }
        else if (_shelfOpen)
            CoastWhileBusy(dt);
        else if (_openBook != BookId.None)
        {
            HandleBookInput(kb, prev);
            CoastWhileBusy(dt);
        }
        else if (_mapOpen)
        {
            HandleMapInput(kb, dt);
            CoastWhileBusy(dt);
        }
        else if (_inv.IsOpen)
        {
            _inv.Update(mouse, prevMouse, scale, dt);
            CoastWhileBusy(dt);
        }
        else
        {
            // Any steering input takes the ship back from the autopilot.
            if (_autopilot && steering && !_drifting)
            {
                _autopilot = false;
                DeleteVoyage();
            }
            if (_courseHeld && steering)
            {
                _courseHeld = false;
                DeleteVoyage();
            }
            // W or S, or O again, breaks orbit. Outside orbit, O engages the nearest planet within
            // OrbitRange of its surface.
            if (_orbiting)
            {
                if (JP(Keys.O) || mainThrust) _orbiting = false;
            }
            else if (JP(Keys.O))
                TryEngageOrbit();
            // G starts a leg from the NAV fields, and UpdateAutopilot runs on the very same frame.
            if (JP(Keys.G)) EngageAutopilot();

            if (_autopilot) UpdateAutopilot(dt);
            else if (_orbiting)
            {
                // Auto-facing ends at the first aim or orbit key and stays off until orbit is
                // engaged again.
                if (_orbitAutoFace && OrbitControlInput(kb)) _orbitAutoFace = false;
                if (_orbitAutoFace) FacePlanet(dt);
                else ApplyAim(dt, kb);
                UpdateOrbit(dt, kb);
            }
            else FlyManual(dt, kb);
            UpdateThrustSound(dt);
        }

        // Runs in every mode, after movement, so no path leaves the ship inside a planet.
        _pos = Gravity.ClampOutsideBodies(_pos, _bodies);
        // Capture is checked only when nothing is steering the ship. CoastWhileBusy clears
        // _thrustActive, so a coasting ship can be captured while a panel is open.
        if (!_autopilot && !_orbiting && !_thrustActive)
        {
            int capture = Gravity.CaptureTarget(_pos, _bodies);
            if (capture >= 0) EngageOrbitOn(capture);
        }

        // Out of fuel and at rest: after a grace period the ship drifts home.
        bool stranded = _player.Fuel <= 0f && !_autopilot && !_orbiting && !_drifting
            && !_thrustActive && _vel.Length() < RestSpeed;
        if (stranded)
        {
            _restTimer += dt;
            // BeginDriftHome sets _drifting and _autopilot, so the ship stops counting as
            // stranded. _restTimer keeps its value until the drift ends.
            if (_restTimer >= StrandGrace) BeginDriftHome();
        }
        else if (!_drifting)
            _restTimer = 0f;

        // Clearance is centre distance minus radius. For example, a radius-40 planet 100 units
        // away has clearance 60, which is under 70, so it is in range; the glow is then 1 - 60 /
        // 240 = 0.75.
        _rangeIdx = -1;
        float best = float.MaxValue, nearest = float.MaxValue;
        for (int i = 0; i < _planets.Count; i++)
        {
            float clear = (_planets[i].Pos - _pos).Length() - _planets[i].Radius;
            if (clear < nearest) nearest = clear;
            if (clear < LandingRange && clear < best) { best = clear; _rangeIdx = i; }
        }
        _gravityGlow = Math.Clamp(1f - nearest / OrbitRange, 0f, 1f);

        // L and C in orbit are ignored while the NAV editor, the shelf or a book is open. Only L
        // sets the return value.
        bool land = !_navEdit && !_shelfOpen && _openBook == BookId.None && _orbiting && JP(Keys.L);
        if (land)
        {
            var p = _planets[_orbitIdx];
            _landed = new PlanetProfile(p.Name, p.Biome);
        }
        if (!_navEdit && !_shelfOpen && _openBook == BookId.None && _orbiting && JP(Keys.C))
        {
            var p = _planets[_orbitIdx];
            // Construction is refused at CORE. Elsewhere C also sets _landed, so LandedPlanet
            // reports the orbited world for the construction screen.
            if (p.Name != "CORE")
            {
                _landed = new PlanetProfile(p.Name, p.Biome);
                _openConstruct = true;
            }
        }
        return land;
    }

    /// <summary>
    /// The last planet chosen with L or C. Nothing in this class clears it.
    /// </summary>
    public PlanetProfile? LandedPlanet => _landed;

    /// <summary>True once after C was pressed in orbit.</summary>
    public bool ConsumeConstruct()
    {
        bool v = _openConstruct;
        _openConstruct = false;
        return v;
    }

    // === Audio ===

    private void UpdateThrustSound(float dt)
    {
        float target = _thrustActive ? 1f : 0f;
        _thrustVol += (target - _thrustVol) * MathF.Min(1f, dt * 6f);
        // The smoothing runs first even without audio, because the burn lamps read _thrustVol.
        if (_thrust == null) return;
        try
        {
            if (_thrustVol > 0.01f)
            {
                if (_thrust.State != SoundState.Playing) _thrust.Play();
                _thrust.Volume = _thrustVol * 0.55f;
                _thrust.Pitch = Math.Clamp(_vel.Length() / MaxSpeed * 0.3f, 0f, 0.3f);
            }
            else if (_thrust.State == SoundState.Playing)
                _thrust.Pause();
        }
        catch { }
    }

    /// <summary>
    /// Mutes at once, without the fade, for use when the cockpit stops updating.
    /// </summary>
    public void Silence()
    {
        _thrustVol = 0f;
        try { _thrust?.Pause(); } catch { }
    }

    /// <summary>Looping engine hum as 16-bit mono PCM: four low sines
    /// (44..117 Hz) with loop-exact whole cycles plus a low-passed noise
    /// rumble, a slow swell, and a crossfaded loop seam.</summary>
    private static byte[] SynthRumble(int sampleRate, float seconds)
    {
        // Buffer length in samples; every later pass loops over these n samples.
        int n = (int)(sampleRate * seconds);
        var s = new float[n];
        float[] freqs = { 44f, 66f, 88f, 117f };
        float[] amps = { 1f, 0.6f, 0.35f, 0.2f };
        for (int k = 0; k < freqs.Length; k++)
        {
            // Rounds each frequency to a whole number of cycles in the loop. 44 Hz * 1.2 s = 52.8
            // rounds to 53 cycles, about 44.17 Hz, so each sine ends where it began.
            float f = MathF.Max(1f, MathF.Round(freqs[k] * seconds)) / seconds;
            for (int i = 0; i < n; i++)
                s[i] += amps[k] * MathF.Sin(2f * MathF.PI * f * i / sampleRate);
        }
        var rng = new Random(7);
        var noise = new float[n];
        float lp = 0f;
        for (int i = 0; i < n; i++)
        {
            float w = (float)(rng.NextDouble() * 2 - 1);
            lp += 0.02f * (w - lp); // one-pole lowpass: soft air, not hiss
            noise[i] = lp;
        }
        // Blend the noise tail over the head so the loop boundary has no step.
        int x = n / 10;
        for (int i = 0; i < x; i++)
        {
            float w = (float)i / x;
            noise[i] = noise[i] * w + noise[n - x + i] * (1f - w);
        }
        // Scales the noise up to sit with the summed sines before the mix is normalised.
        for (int i = 0; i < n; i++) s[i] += noise[i] * 4f;
        // sin(4πi/n) runs exactly two cycles over the buffer, so the 0.7 to 1.0 gain ends where it
        // starts.
        for (int i = 0; i < n; i++) // slow engine swell
            s[i] *= 0.85f + 0.15f * MathF.Sin(4f * MathF.PI * i / n);

        // The 0.0001 floor avoids dividing by zero on a silent buffer. The mix is then scaled so
        // its loudest sample reaches 85 % of full scale.
        float peak = 0.0001f;
        for (int i = 0; i < n; i++) peak = MathF.Max(peak, MathF.Abs(s[i]));
        float k2 = 0.85f / peak;
        var bytes = new byte[n * 2];
        for (int i = 0; i < n; i++)
        {
            // Writes 16-bit signed samples, low byte first, as SoundEffect expects for PCM.
            short v = (short)(Math.Clamp(s[i] * k2, -1f, 1f) * 32767f);
            bytes[i * 2] = (byte)(v & 0xFF);
            bytes[i * 2 + 1] = (byte)((v >> 8) & 0xFF);
        }
        return bytes;
    }

    // === Flight ===

    // Arrow keys yaw/pitch the nose, Q/E roll it.
    private void ApplyAim(float dt, KeyboardState kb)
    {
        // Each axis is -1, 0 or +1 from opposing keys, times TurnRate. Holding Right for one
        // second yaws 1.5 rad, about 86°.
        float yaw = (kb.IsKeyDown(Keys.Right) ? 1f : 0f) - (kb.IsKeyDown(Keys.Left) ? 1f : 0f);
        float pitch = (kb.IsKeyDown(Keys.Up) ? 1f : 0f) - (kb.IsKeyDown(Keys.Down) ? 1f : 0f);
        float roll = (kb.IsKeyDown(Keys.E) ? 1f : 0f) - (kb.IsKeyDown(Keys.Q) ? 1f : 0f);
        var inc = Quaternion.CreateFromYawPitchRoll(yaw * TurnRate * dt, -pitch * TurnRate * dt, roll * TurnRate * dt);
        // Renormalising every frame stops rounding from growing the quaternion away from unit
        // length.
        _orient = Quaternion.Normalize(_orient * inc);
    }

    /// <summary>Smooth nose slew toward the anchored planet (orbit entry);
    /// any control key cedes control to ApplyAim.</summary>
    private void FacePlanet(float dt)
    {
        // LookRotation normalises its input, so a zero offset is skipped.
        var to = _planets[_orbitIdx].Pos - _pos;
        if (to.LengthSquared() < 1e-6f) return;
        var want = LookRotation(to, Vector3.UnitY);
        // The blend fraction is dt * 3, about 5 % per frame at 60 fps, which gives an eased turn
        // toward the planet.
        _orient = Quaternion.Slerp(_orient, want, MathF.Min(1f, dt * OrbitFaceRate));
    }

    /// <summary>Any aim or orbit control key: arrows, Q/E, A/D, R/F.</summary>
    private static bool OrbitControlInput(KeyboardState kb) =>
        kb.IsKeyDown(Keys.Left) || kb.IsKeyDown(Keys.Right)
        || kb.IsKeyDown(Keys.Up) || kb.IsKeyDown(Keys.Down)
        || kb.IsKeyDown(Keys.Q) || kb.IsKeyDown(Keys.E)
        || kb.IsKeyDown(Keys.A) || kb.IsKeyDown(Keys.D)
        || kb.IsKeyDown(Keys.R) || kb.IsKeyDown(Keys.F);

    private void FlyManual(float dt, KeyboardState kb)
    {
        // The brake takes the whole frame: no aiming and no thrust while X is held.
        if (kb.IsKeyDown(Keys.X)) { BrakeAssist(dt); return; }
        ApplyAim(dt, kb);
        _thrustInput = (kb.IsKeyDown(Keys.W) ? 1f : 0f) - (kb.IsKeyDown(Keys.S) ? 1f : 0f);
        float strafe = (kb.IsKeyDown(Keys.D) ? 1f : 0f) - (kb.IsKeyDown(Keys.A) ? 1f : 0f);
        float vert = (kb.IsKeyDown(Keys.R) ? 1f : 0f) - (kb.IsKeyDown(Keys.F) ? 1f : 0f);
        // accel is this frame's velocity change. Full W for one frame at 60 fps adds 15 / 60 =
        // 0.25 units/s along the nose.
        var accel = Forward * (_thrustInput * ThrustAccel * dt)
            + Right * (strafe * RcsAccel * dt) + Up * (vert * RcsAccel * dt);
        bool thrustKeys = _thrustInput != 0f || strafe != 0f || vert != 0f;
        _thrustActive = false;
        if (thrustKeys)
        {
            // Flight.ResolveThrust gets the current velocity, the wanted velocity, the speed cap
            // and whether fuel remains. It returns the velocity to use and whether fuel should
            // burn. Fuel burns at one rate however many axes are pushed.
            var (cap, thrust) = Flight.ResolveThrust(_vel, _vel + accel, MaxSpeed, _player.Fuel > 0f);
            bool burning = (cap - _vel).LengthSquared() > 1e-6f;
            _vel = cap;
            // Main engine and thrusters draw from the same fuel tank.
            if (thrust) _player.Fuel = MathF.Max(0f, _player.Fuel - FuelBurnRate * dt);
            _thrustActive = burning;
            if (!burning) _thrustInput = 0f; // clamp zone: nothing left to burn
        }

        // Also caps velocity carried over from orbit, from a loaded save or from another mode.
        if (_vel.Length() > MaxSpeed) _vel = Vector3.Normalize(_vel) * MaxSpeed;
        _pos += _vel * dt;
        ClampToBorder();
    }

    /// <summary>X: brake the hull toward a stop.</summary>
    private void BrakeAssist(float dt)
    {
        float before = _vel.Length();
        _vel = Flight.Brake(_vel, BrakeAccel * dt);
        _thrustInput = 0f;
        // The 0.5 threshold matches RestSpeed, so the glow stops about when the ship counts as
        // stopped.
        _thrustActive = before > 0.5f; // glow while the brake is effective
        _pos += _vel * dt;
        ClampToBorder();
    }

    /// <summary>Integrate autopilot/orbit/coasting while an overlay owns the
    /// screen, so the ship keeps moving without flight input.</summary>
    public void CoastInBackground(float dt) => CoastWhileBusy(dt);

    /// <summary>
    /// Used whenever a panel owns input: flight input is zeroed, but a leg, an orbit or a straight
    /// coast keeps integrating. Orbit receives an empty keyboard state, so A/D/R/F do nothing.
    /// </summary>
    private void CoastWhileBusy(float dt)
    {
        _thrustInput = 0f;
        _thrustActive = false;
        if (_autopilot) UpdateAutopilot(dt);
        else if (_orbiting) UpdateOrbit(dt, default);
        else { _pos += _vel * dt; ClampToBorder(); }
        UpdateThrustSound(dt);
    }

    /// <summary>
    /// Puts an escaping ship back on the border sphere and removes only the outward part of its
    /// velocity. A ship sliding along the border keeps its tangential speed.
    /// </summary>
    private void ClampToBorder()
    {
        float r = _pos.Length();
        if (r <= BorderRadius) return;
        var outward = _pos / r;
        _pos = outward * BorderRadius;
        float radial = Vector3.Dot(_vel, outward);
        if (radial > 0f) _vel -= outward * radial; // no flying off the map
    }

    /// <summary>
    /// Picks the planet with the smallest surface clearance under OrbitRange; if none qualifies,
    /// nothing happens.
    /// </summary>
    private void TryEngageOrbit()
    {
        int idx = -1; float best = float.MaxValue;
        for (int i = 0; i < _planets.Count; i++)
        {
            float clear = (_planets[i].Pos - _pos).Length() - _planets[i].Radius;
            if (clear < OrbitRange && clear < best) { best = clear; idx = i; }
        }
        if (idx >= 0) EngageOrbitOn(idx);
    }

    /// <summary>Drop into a parking orbit around the planet with this name
    /// (case-insensitive); unknown names fall back to CORE.</summary>
    public void EnterOrbitAround(string planetName)
    {
        int idx = _planets.FindIndex(p => p.Name.Equals(planetName, StringComparison.OrdinalIgnoreCase));
        if (idx < 0)
            idx = _planets.FindIndex(p => p.Name == "CORE");
        if (idx < 0) return;
        var p = _planets[idx];
        // Enter at the orbit standoff along X: a deterministic start.
        var axis = Vector3.UnitX;
        _pos = p.Pos + axis * (p.Radius + OrbitAltitude);
        _vel = Vector3.Cross(axis, Vector3.UnitY) * 30f;
        _drifting = false;
        _autopilot = false;
        DeleteVoyage();
        EngageOrbitOn(idx);
    }

    /// <summary>Anchor to a planet and lock onto it: the current distance
    /// carries over (never below the standoff) and the approach tangent sets
    /// the orbit plane.</summary>
    private void EngageOrbitOn(int idx)
    {
        var p = _planets[idx];
        var rel = _pos - p.Pos;
        float r = rel.Length();
        var radial = r > 1e-4f ? rel / r : Vector3.UnitX;
        _orbitTargetRadius = p.Radius + OrbitAltitude;
        // The starting radius keeps the current distance, and UpdateOrbit eases it down toward the
        // standoff.
        _orbitRadius = MathF.Max(r, _orbitTargetRadius); // never start under the standoff
        // The approach tangent gives the plane; a near-still entry uses the
        // ship's up vector instead.
        var tangent = _vel - radial * Vector3.Dot(_vel, radial);
        var normal = tangent.LengthSquared() > 1f
            ? Vector3.Normalize(tangent)
            : Vector3.Cross(radial, Up);
        // If up lies along the radial, their cross product vanishes, so X is used instead.
        if (normal.LengthSquared() < 1e-4f) normal = Vector3.Cross(radial, Vector3.UnitX);
        normal = Vector3.Normalize(normal);
        _orbitNormal = Vector3.Normalize(Vector3.Cross(radial, normal));
        _orbitAngSpeed = OrbitAngSpeed;
        _orbitIdx = idx;
        _orbiting = true;
        _orbitAutoFace = true;
        _autopilot = false;
        _drifting = false;
        _courseHeld = false;
        DeleteVoyage();
        RecordDiscovery(idx); // orbit marks the world in the planet log
    }

    /// <summary>Has the pilot logged this planet?</summary>
    private bool IsDiscovered(int idx) => _log.Exists(e => e.Name == _planets[idx].Name);

    /// <summary>Long-range detector: marks the nearest undiscovered planet
    /// on the mini map for DetectorDuration seconds.</summary>
    private void FireDetector()
    {
        if (_player == null || _player.Loadout.Count(Good.LongRangeDetector) == 0)
        {
            DashFlash("NO DETECTOR EQUIPPED"); return;
        }
        int near = -1;
        float best = float.MaxValue;
        for (int i = 0; i < _planets.Count; i++)
        {
            if (IsDiscovered(i)) continue;
            float clear = (_planets[i].Pos - _pos).Length() - _planets[i].Radius;
            if (clear < best) { best = clear; near = i; }
        }
        if (near < 0) { DashFlash("NO UNDISCOVERED WORLDS FOUND"); return; }
        _detectedIdx = near;
        _detectT = DetectorDuration;
        DashFlash("CONTACT: " + _planets[near].Name);
    }

    /// <summary>Short-range detector: marks enemy ships in range on the mini
    /// map, and the nearest undiscovered planet within the same range.</summary>
    private void FireShortDetector()
    {
        if (_player == null || _player.Loadout.Count(Good.ShortRangeDetector) == 0)
        {
            DashFlash("NO DETECTOR EQUIPPED"); return;
        }
        _radarShips.Clear();
        foreach (var blip in NearbyEnemyShips(Detector.ShortRange)) _radarShips.Add(blip);
        _radarT = _radarShips.Count > 0 ? DetectorDuration : 0f;
        int near = -1;
        float best = Detector.ShortRange;
        for (int i = 0; i < _planets.Count; i++)
        {
            if (IsDiscovered(i)) continue;
            float clear = (_planets[i].Pos - _pos).Length() - _planets[i].Radius;
            if (clear < best) { best = clear; near = i; }
        }
        if (near >= 0) { _detectedIdx = near; _detectT = DetectorDuration; }
        if (_radarShips.Count > 0)
            DashFlash("CONTACTS: " + _radarShips.Count + " SHIP" + (_radarShips.Count == 1 ? "" : "S"));
        else if (near >= 0) DashFlash("CONTACT: " + _planets[near].Name);
        else DashFlash("NO CONTACTS IN RANGE");
    }

    /// <summary>Enemy ships within range as (call-sign, world position);
    /// none exist yet.</summary>
    private IEnumerable<(string, Vector3)> NearbyEnemyShips(float range)
    {
        yield break;
    }

    /// <summary>Ship blip under a screen point, or -1.</summary>
    private int ShipBlipUnder(Vector2 p)
    {
        for (int i = 0; i < _shipHits.Count; i++)
            if (_shipHits[i].Rect.Contains((int)p.X, (int)p.Y)) return i;
        return -1;
    }

    /// <summary>
    /// Tab or Down moves to the next field, and Up moves back by adding 2 modulo 3 (0 → 2). Keys.D0
    /// + d and Keys.NumPad0 + d rely on the digit keys being consecutive enum values. Enter or G
    /// starts the leg.
    /// </summary>
    private void HandleNavTyping(KeyboardState kb, KeyboardState prev)
    {
        bool JP(Keys k) => kb.IsKeyDown(k) && prev.IsKeyUp(k);
        if (JP(Keys.Tab) || JP(Keys.Down)) _navActive = (_navActive + 1) % 3;
        if (JP(Keys.Up)) _navActive = (_navActive + 2) % 3;
        for (int d = 0; d <= 9; d++)
            if (JP(Keys.D0 + d) || JP(Keys.NumPad0 + d)) AppendNavDigit(d);
        if (JP(Keys.OemMinus) || JP(Keys.Subtract)) ToggleNavSign();
        if (JP(Keys.Back)) NavBackspace();
        if (JP(Keys.Enter) || JP(Keys.G)) EngageAutopilot();
    }

    /// <summary>Digits left to right: a lone 0 is replaced by the first
    /// digit, max NavMaxDigits.</summary>
    private void AppendNavDigit(int d)
    {
        var cur = _navField[_navActive];
        bool neg = cur.StartsWith("-");
        var digits = neg ? cur[1..] : cur;
        if (digits == "0") digits = ""; // first digit lands in the 0
        if (digits.Length < NavMaxDigits) digits += ((char)('0' + d)).ToString();
        _navField[_navActive] = (neg ? "-" : "") + (digits == "" ? "0" : digits);
    }

    /// <summary>
    /// "0" becomes "-0", which ParseNav still reads as 0.
    /// </summary>
    private void ToggleNavSign()
    {
        var cur = _navField[_navActive];
        _navField[_navActive] = cur.StartsWith("-") ? cur[1..] : "-" + cur;
    }

    /// <summary>
    /// "15" becomes "1"; "-7" becomes "-" and then "0"; "7" becomes "" and then "0".
    /// </summary>
    private void NavBackspace()
    {
        var cur = _navField[_navActive];
        cur = cur.Length > 0 ? cur[..^1] : cur; // also drops a lone sign
        _navField[_navActive] = cur == "" || cur == "-" ? "0" : cur;
    }

    /// <summary>
    /// Parses through long, and anything unparsable reads as 0, so a NAV field never breaks a leg.
    /// </summary>
    private static float ParseNav(string s) =>
        long.TryParse(s, out long v) ? v : 0f; // digits-only: no float rounding

    /// <summary>Nearest mini map blip within 9 px of a screen point, or -1.</summary>
    private int MiniBlipUnder(Vector2 p)
    {
        int best = -1;
        float bestD = 9f;
        foreach (var (idx, sp) in _miniBlips)
        {
            float d = Vector2.Distance(p, sp);
            if (d < bestD) { bestD = d; best = idx; }
        }
        return best;
    }

    /// <summary>
    /// Undiscovered worlds show as UNKNOWN on the mini map labels and the chart.
    /// </summary>
    private string PlanetLabel(int idx) => IsDiscovered(idx) ? _planets[idx].Name : "UNKNOWN";

    /// <summary>Clicking a mini map blip sets the NAV plate to that planet
    /// and engages the autopilot.</summary>
    private void FlyTo(int idx)
    {
        var inv = CultureInfo.InvariantCulture;
        var p = _planets[idx].Pos;
        _navField[0] = ((long)MathF.Round(p.X)).ToString(inv);
        _navField[1] = ((long)MathF.Round(p.Y)).ToString(inv);
        _navField[2] = ((long)MathF.Round(p.Z)).ToString(inv);
        EngageAutopilot();
    }

    // === NAV autopilot ===
    // The ship drifts from origin to destination over the ETA; fuel burns
    // only in the boost window at the start and the brake window at the end.

    private void EngageAutopilot()
    {
        _navDest = new Vector3(ParseNav(_navField[0]), ParseNav(_navField[1]), ParseNav(_navField[2]));
        // Scales an out-of-bounds request back onto the border sphere, keeping its direction.
        if (_navDest.Length() > BorderRadius) _navDest = Vector3.Normalize(_navDest) * BorderRadius; // request clamp
        (_navPlanet, _navDest) = Gravity.ResolveDestination(_pos, _navDest, _bodies);
        _origin = _pos;
        var leg = _navDest - _origin;
        float legLength = leg.Length();
        var vMid = legLength > 1e-3f ? leg / legLength * MaxSpeed : Vector3.Zero;
        _boostDur = (vMid - _vel).Length() / ThrustAccel; // time full thrust needs to reach cruise
        _brakeDur = MaxSpeed / ThrustAccel;
        float needed = (_boostDur + _brakeDur) * FuelBurnRate;
        if (_player.Fuel < needed) return; // autopilot cannot start without fuel for both burns
        _voyageFuel = needed;
        _departUtc = DateTime.UtcNow;
        // ETA is straight-line length times TimeScale: 45000 units → 900 s.
        _etaSeconds = (_navDest - _origin).Length() * TimeScale;
        _autopilot = true;
        _drifting = false;
        _courseHeld = false;
        _navEdit = false;
        _shelfOpen = false;
        _openBook = BookId.None;
        _orbiting = false;
        // Writes voyage.sav and deletes ship.sav, so a restart resumes this leg from its departure
        // time.
        SaveVoyage();
    }

    /// <summary>
    /// Wall-clock time, so a leg keeps progressing while the game is closed and catches up at the
    /// next launch.
    /// </summary>
    private double VoyageElapsed() => (DateTime.UtcNow - _departUtc).TotalSeconds;

    /// <summary>Compact remaining-time label for the cockpit screens.</summary>
    private static string FormatEta(double s)
    {
        if (s < 0) s = 0;
        int t = (int)s;
        if (t >= 86400) return $"{t / 86400}D{t % 86400 / 3600}H";
        if (t >= 3600) return $"{t / 3600}H{t % 3600 / 60}M";
        if (t >= 60) return $"{t / 60}M{t % 60}S";
        return $"{t}S";
    }

    /// <summary>A NAV leg is flying right now (not the drift home).</summary>
    public bool VoyageInProgress => _autopilot && !_drifting;

    /// <summary>Manual flight, unanchored, still moving: no leg, no orbit,
    /// no drift.</summary>
    public bool Coasting => !_autopilot && !_orbiting && !_drifting
        && _vel.Length() >= RestSpeed;

    /// <summary>The pilot is mid-flight: logout shows the KEEP/STOP dialog.</summary>
    public bool LogoutHasTrajectory => VoyageInProgress || Coasting;

    /// <summary>KEEP: the leg continues from its saved timer, or a coast
    /// keeps its velocity in the ship save.</summary>
    public void LogoutKeepGoing()
    {
        if (VoyageInProgress) { DeleteShip(); return; }
        SaveShipState(keepVelocity: true);
    }

    /// <summary>STOP here: pause the leg and hold in place, or zero the drive
    /// and save the ship where it is.</summary>
    public void LogoutStopHere()
    {
        if (VoyageInProgress) { StopVoyageAndHold(); return; }
        SaveShipState(keepVelocity: false);
    }

    /// <summary>Logout save-in-place when no leg is running or held.</summary>
    public void LogoutSaveInPlace()
    {
        if (_autopilot || _courseHeld) return; // those routes go through the voyage save
        SaveShipState(keepVelocity: false);
    }

    /// <summary>Periodic and exit save of the ship when no leg is running or
    /// held; a coast keeps its velocity.</summary>
    public void PersistOnExit()
    {
        if (_autopilot || _courseHeld) return;
        SaveShipState(Coasting);
    }

    /// <summary>
    /// Stops the ship, puts the destination back in the NAV fields and writes a paused voyage.
    /// LoadVoyage turns that file into a held course on the next launch.
    /// </summary>
    private void StopVoyageAndHold()
    {
        _autopilot = false;
        _vel = Vector3.Zero;
        _thrustActive = false;
        LoadNavField(_navDest); // resume target for the next leg
        WriteVoyage(paused: true, frozenPos: _pos); // freeze where we were, not at the destination
    }

    /// <summary>Persist the voyage timer the next session resumes from.</summary>
    private void WriteVoyage(bool paused, Vector3 frozenPos)
    {
        var st = new VoyageState(
            _departUtc.Ticks, _origin, _navDest, _etaSeconds, _navPlanet, paused, frozenPos);
        try { File.WriteAllLines(VoyagePath, Voyage.Serialize(st)); }
        catch { } // best effort; the pilot keeps flying either way
        DeleteShip(); // never two sources for one position
    }
    private void SaveVoyage() => WriteVoyage(paused: false, frozenPos: default);

    /// <summary>Parked snapshot across launches.</summary>
    private void SaveShipState(bool keepVelocity)
    {
        DeleteVoyage(); // a live timer would resume on next launch
        var st = new ShipState(DateTime.UtcNow.Ticks, _pos,
            keepVelocity ? _vel : Vector3.Zero, _orient);
        try { File.WriteAllLines(ShipPath, ShipSave.Serialize(st)); }
        catch { }
    }

    /// <summary>Load the saved ship; returns false if there is no valid save.</summary>
    private bool LoadShip()
    {
        try
        {
            if (!File.Exists(ShipPath)) return false;
            if (!ShipSave.TryParse(File.ReadAllLines(ShipPath), out var st)) return false;
            _pos = ShipSave.ResumePosition(st, DateTime.UtcNow);
            if (_pos.Length() > BorderRadius) _pos = Vector3.Normalize(_pos) * BorderRadius;
            _vel = st.Vel;
            if (st.Orient != default) _orient = Quaternion.Normalize(st.Orient);
            return true;
        }
        catch { return false; }
    }

    private static void DeleteShip()
    {
        try { if (File.Exists(ShipPath)) File.Delete(ShipPath); } catch { }
    }

    /// <summary>Resume a saved trip (or a held course) across launches.</summary>
    private void LoadVoyage()
    {
        try
        {
            if (!File.Exists(VoyagePath)) return; // first launch
            if (!Voyage.TryParse(File.ReadAllLines(VoyagePath), out var st)) return;
            _departUtc = new DateTime(st.DepartUtcTicks, DateTimeKind.Utc);
            _origin = st.Origin;
            _navDest = st.Dest;
            _etaSeconds = st.EtaSeconds;
            _navPlanet = st.Planet;
            if (st.Paused)
            {
                _pos = Voyage.ResumePosition(st, DateTime.UtcNow);
                _vel = Vector3.Zero;
                _autopilot = false;
                _courseHeld = true;
            }
            else
                _autopilot = true;
            LoadNavField(_navDest);
        }
        catch { } // start clean rather than hang on a bad file
    }

    private void LoadNavField(Vector3 v)
    {
        var inv = CultureInfo.InvariantCulture;
        _navField[0] = ((long)MathF.Round(v.X)).ToString(inv);
        _navField[1] = ((long)MathF.Round(v.Y)).ToString(inv);
        _navField[2] = ((long)MathF.Round(v.Z)).ToString(inv);
    }

    /// <summary>Remove the save when a leg ends (completion, abort, return).</summary>
    private static void DeleteVoyage()
    {
        try { if (File.Exists(VoyagePath)) File.Delete(VoyagePath); } catch { }
    }

    /// <summary>
    /// Repeat orbits of a logged world do nothing, so the log and its file are written only for new
    /// names.
    /// </summary>
    private void RecordDiscovery(int idx)
    {
        var p = _planets[idx];
        if (_log.Exists(e => e.Name == p.Name)) return;
        _log.Add(new LogEntry { Name = p.Name, Pos = p.Pos });
        SaveLog();
        RebuildPages();
    }

    // === USE actions ===

    /// <summary>A survey page files the world in the planet log with its
    /// description; the page is consumed.</summary>
    private ItemActions.Result UsePlanetPage(Good g, Inventory from)
    {
        var name = ItemActions.PlanetPageName(g);
        if (name == null) return new ItemActions.Result { Ok = false, Message = "CAN'T USE " + Trade.Label(g) };
        if (from.Count(g) <= 0) return new ItemActions.Result { Ok = false, Message = "NONE TO USE" };
        var existing = _log.Find(e => e.Name == name);
        if (existing != null && existing.PageKnown)
            return new ItemActions.Result { Ok = false, Message = name + " PAGE ALREADY LOGGED" };
        if (!from.Remove(g, 1))
            return new ItemActions.Result { Ok = false, Message = "NONE TO USE" };
        if (existing != null)
            existing.PageKnown = true;
        else
        {
            var p = PlanetByName(name);
            _log.Add(new LogEntry { Name = name, Pos = p != null ? p.Pos : Vector3.Zero, PageKnown = true });
        }
        SaveLog();
        RebuildPages();
        _player.Save();
        return new ItemActions.Result { Ok = true, Message = name + " ADDED TO PLANET LOG" };
    }

    /// <summary>Adds a critter to the found set and persists it at once.</summary>
    private bool DiscoverCritter(string key)
    {
        if (CritterCodex.Find(key) == null || !_crittersFound.Add(key)) return false;
        try { File.WriteAllText(CrittersPath, CritterCodex.Serialize(_crittersFound)); }
        catch { }
        return true;
    }

    private void LoadCritters()
    {
        try
        {
            if (!File.Exists(CrittersPath)) return;
            // Added into the set, so repeated keys in the file collapse.
            foreach (var k in CritterCodex.Parse(File.ReadAllText(CrittersPath)))
                _crittersFound.Add(k);
        }
        catch { } // a bad/absent file is just an empty book
    }

    /// <summary>
    /// The page is consumed even when the critter was already known; fresh only changes the
    /// message.
    /// </summary>
    private ItemActions.Result UseCritterPage(Good g, Inventory from)
    {
        var key = ItemActions.CritterPageName(g);
        if (key == null) return new ItemActions.Result { Ok = false, Message = "NOT A CRITTER PAGE" };
        if (!_player.Owns(Good.BookCritters))
            return new ItemActions.Result { Ok = false, Message = "NEED CRITTERS BOOK" };
        if (from.Count(g) <= 0) return new ItemActions.Result { Ok = false, Message = "NONE TO USE" };
        bool fresh = !_crittersFound.Contains(key);
        if (!from.Remove(g, 1)) return new ItemActions.Result { Ok = false, Message = "NONE TO USE" };
        DiscoverCritter(key);
        _player.Save();
        return new ItemActions.Result { Ok = true, Message = key + (fresh ? " ADDED TO CRITTERS BOOK" : " ALREADY KNOWN") };
    }

    /// <summary>USE a schematic/recipe item to file it in the SCHEMATICS or
    /// RECIPES book; the item is consumed on first use.</summary>
    private ItemActions.Result RecordKnowledge(Good g, Inventory from)
    {
        if (!Trade.IsLearnable(g))
            return new ItemActions.Result { Ok = false, Message = "CAN'T RECORD" };
        if (from.Count(g) <= 0) return new ItemActions.Result { Ok = false, Message = "NONE TO USE" };
        if (_player.Learned.Contains(g))
            return new ItemActions.Result { Ok = true, Message = Trade.Label(g) + " ALREADY RECORDED" };
        if (!from.Remove(g, 1)) return new ItemActions.Result { Ok = false, Message = "NONE TO USE" };
        _player.Learned.Add(g);
        _player.Save();
        return new ItemActions.Result { Ok = true, Message = "RECORDED: " + Trade.Label(g) };
    }

    /// <summary>
    /// Player.UnlockNotebook takes the item from the given inventory. A false result reads as
    /// already owning one.
    /// </summary>
    private ItemActions.Result UseNotebookItem(Inventory from)
    {
        if (_player.UnlockNotebook(from))
        {
            _player.Save();
            return new ItemActions.Result { Ok = true, Message = "NOTEBOOK OPENED" };
        }
        return new ItemActions.Result { Ok = false, Message = "ALREADY HAVE A NOTEBOOK" };
    }

    /// <summary>
    /// Opens the note box with this inventory as the pencil source. The box itself closes the
    /// inventory.
    /// </summary>
    private ItemActions.Result UsePencilItem(Inventory from)
    {
        if (!_player.NotebookUnlocked)
            return new ItemActions.Result { Ok = false, Message = "NEED A NOTEBOOK" };
        OpenNoteBox(from);
        return new ItemActions.Result { Ok = true, Message = "WRITE A NOTE" };
    }

    /// <summary>
    /// Clears any old text and closes the inventory so that the note box is the only panel drawn
    /// over the cockpit.
    /// </summary>
    private void OpenNoteBox(Inventory? pencilSource)
    {
        _noteOpen = true;
        _noteEntry = "";
        _notePencilSrc = pencilSource;
        _inv.Close();
    }

    /// <summary>Typed characters for the note box (printable ASCII, max 48).</summary>
    public void OnTextInput(char c)
    {
        if (!_noteOpen) return;
        if (c >= ' ' && c <= '~' && _noteEntry.Length < 48)
            _noteEntry += c.ToString();
    }

    // === Planet log ===

    private SpacePlanet? PlanetByName(string name) => _planets.Find(p => p.Name == name);

    /// <summary>
    /// Every log entry gets a page, and names always show. Coordinates, description and notes
    /// appear only once a survey page is filed, so a world found by orbiting shows UNKNOWN
    /// coordinates. A name with no planet gets a steel tint and radius 30. The selection is clamped
    /// in case the list shrank.
    /// </summary>
    private void RebuildPages()
    {
        var pages = new List<PlanetPage>();
        foreach (var e in _log)
        {
            var p = PlanetByName(e.Name);
            bool known = e.PageKnown;
            string? desc = null, note = null;
            if (known)
            {
                PlanetDescriptions.TryGetValue(e.Name, out desc);
                PlanetNotes.TryGetValue(e.Name, out note);
            }
            pages.Add(new PlanetPage {
                TrueName = e.Name,
                Biome = p != null ? p.Biome : default,
                Tint = p != null ? p.Color : Steel,
                Radius = p != null ? p.Radius : 30f,
                Coords = e.Pos,
                NameKnown = true,
                CoordsKnown = known,
                Description = desc,
                Notes = note });
        }
        _pages.Clear();
        _pages.AddRange(PlanetLog.Order(pages));
        _logSel = Math.Clamp(_logSel, 0, Math.Max(0, _pages.Count - 1));
    }

    /// <summary>
    /// Escape or B returns to the shelf rather than closing it. An empty planet log ignores every
    /// other key.
    /// </summary>
    private void HandleBookInput(KeyboardState kb, KeyboardState prev)
    {
        bool JP(Keys k) => kb.IsKeyDown(k) && prev.IsKeyUp(k);
        if (JP(Keys.Escape) || JP(Keys.B))
        {
            _openBook = BookId.None;
            _shelfOpen = true;
            return;
        }
        if (_openBook == BookId.PlanetLog)
        {
            if (_pages.Count == 0) return;
            if (JP(Keys.Right)) FlipPage(1);
            if (JP(Keys.Left)) FlipPage(-1);
            if (JP(Keys.Enter) || JP(Keys.G)) FlyToPage(_logSel);
        }
        else if (_openBook == BookId.Critters)
        {
            if (JP(Keys.Right)) _critSel = PlanetLog.Step(_critSel, _crittersFound.Count, 1);
            if (JP(Keys.Left)) _critSel = PlanetLog.Step(_critSel, _crittersFound.Count, -1);
        }
        else if (_openBook == BookId.Schematics)
        {
            int n = KnowledgeEntries(Trade.IsSchematic).Count;
            if (JP(Keys.Right)) _schemSel = PlanetLog.Step(_schemSel, n, 1);
            if (JP(Keys.Left)) _schemSel = PlanetLog.Step(_schemSel, n, -1);
        }
        else if (_openBook == BookId.Recipes)
        {
            int n = KnowledgeEntries(Trade.IsRecipeRecord).Count;
            if (JP(Keys.Right)) _recipeSel = PlanetLog.Step(_recipeSel, n, 1);
            if (JP(Keys.Left)) _recipeSel = PlanetLog.Step(_recipeSel, n, -1);
        }
        else if (_openBook == BookId.Notebook)
        {
            // W opens the note box with no pencil source, and only when the player can write.
            if (JP(Keys.W) && _player.CanWriteNote()) OpenNoteBox(null);
            if (JP(Keys.Right)) _notebookSel = PlanetLog.Step(_notebookSel, NotebookPageCount(), 1);
            if (JP(Keys.Left)) _notebookSel = PlanetLog.Step(_notebookSel, NotebookPageCount(), -1);
        }
    }

    private void FlipPage(int dir) => _logSel = PlanetLog.Step(_logSel, _pages.Count, dir);

    /// <summary>Set the NAV plate to a logged page's coordinates and go.</summary>
    private void FlyToPage(int i)
    {
        if (i < 0 || i >= _pages.Count) return;
        var pg = _pages[i];
        if (!pg.CoordsKnown) return;
        _navField[0] = ((int)MathF.Round(pg.Coords.X)).ToString();
        _navField[1] = ((int)MathF.Round(pg.Coords.Y)).ToString();
        _navField[2] = ((int)MathF.Round(pg.Coords.Z)).ToString();
        EngageAutopilot();
    }

    /// <summary>
    /// One line per entry: name, X, Y, Z and a 0/1 page flag, separated by semicolons, in the
    /// invariant culture, e.g. "CORE;0;0;0;1". Failures are swallowed.
    /// </summary>
    private void SaveLog()
    {
        try
        {
            var inv = CultureInfo.InvariantCulture;
            var lines = new List<string>();
            foreach (var e in _log)
                lines.Add($"{e.Name};{e.Pos.X.ToString(inv)};{e.Pos.Y.ToString(inv)};{e.Pos.Z.ToString(inv)};{(e.PageKnown ? 1 : 0)}");
            File.WriteAllLines(LogPath, lines);
        }
        catch { }
    }

    /// <summary>
    /// Lines with fewer than four fields are skipped, and a missing fifth field means no page. A
    /// parse error jumps to the catch, keeping the entries read before it.
    /// </summary>
    private void LoadLog()
    {
        try
        {
            if (!File.Exists(LogPath)) return;
            var inv = CultureInfo.InvariantCulture;
            _log.Clear();
            foreach (var line in File.ReadAllLines(LogPath))
            {
                var parts = line.Split(';');
                if (parts.Length < 4) continue;
                _log.Add(new LogEntry {
                    Name = parts[0],
                    Pos = new Vector3(float.Parse(parts[1], inv), float.Parse(parts[2], inv), float.Parse(parts[3], inv)),
                    PageKnown = parts.Length >= 5 && parts[4] == "1" });
            }
        }
        catch { }
    }

    /// <summary>Planet within 30 units of a point, or -1.</summary>
    private int PlanetAt(Vector3 dest)
    {
        for (int i = 0; i < _planets.Count; i++)
            if ((_planets[i].Pos - dest).Length() < 30f) return i;
        return -1;
    }

    /// <summary>
    /// Position depends only on wall-clock progress, so dt drives just the nose slew and the fuel
    /// burn. _vel is the average leg velocity: a 45000-unit leg over 900 s gives 50. Fuel burns
    /// inside the boost and brake windows, limited to what is left of _voyageFuel.
    /// </summary>
    private void UpdateAutopilot(float dt)
    {
        float progress = _etaSeconds <= 0 ? 1f : (float)Math.Clamp(VoyageElapsed() / _etaSeconds, 0.0, 1.0);
        _pos = Flight.DriftPosition(_origin, _navDest, VoyageElapsed(), _etaSeconds);
        var toDest = _navDest - _pos;
        if (toDest.LengthSquared() > 0.25f)
        {
            var want = LookRotation(toDest, Vector3.UnitY);
            _orient = Quaternion.Slerp(_orient, want, MathF.Min(1f, dt * TurnRate));
        }
        var leg = _navDest - _origin;
        _vel = _etaSeconds > 0 && leg.LengthSquared() > 0f ? leg / (float)_etaSeconds : Vector3.Zero;
        double elapsed = VoyageElapsed();
        bool burning = !_drifting && _voyageFuel > 0f
            && (elapsed < _boostDur || elapsed > _etaSeconds - _brakeDur);
        if (burning)
        {
            float burn = MathF.Min(FuelBurnRate * dt, _voyageFuel);
            _player.Fuel = MathF.Max(0f, _player.Fuel - burn);
            _voyageFuel -= burn;
        }
        _thrustActive = burning;
        // On arrival, a drift home refills the tank. Otherwise any unspent budget is charged at
        // once, and the ship orbits the resolved body or stops in open space.
        if (progress < 1f) return;

        _autopilot = false;
        DeleteVoyage();
        if (_drifting)
        {
            // Home again: the tank is refilled.
            _drifting = false;
            _restTimer = 0f;
            _player.Fuel = Player.TankMax;
            _vel = Vector3.Zero;
            return;
        }
        if (_voyageFuel > 0f)
        {
            _player.Fuel = MathF.Max(0f, _player.Fuel - _voyageFuel);
            _voyageFuel = 0f;
        }
        if (_navPlanet >= 0)
        {
            EngageOrbitOn(_navPlanet);
            return;
        }
        _vel = Vector3.Zero;
    }

    /// <summary>Stranded without fuel: drift back to the home point.</summary>
    private void BeginDriftHome()
    {
        _origin = _pos;
        _navDest = HomePoint;
        _navPlanet = -1;
        _departUtc = DateTime.UtcNow;
        _etaSeconds = DriftDuration;
        _voyageFuel = 0f;
        _autopilot = true;
        _drifting = true;
        _navEdit = false;
        _shelfOpen = false;
        _openBook = BookId.None;
    }

    /// <summary>Reset to the home point with no voyage.</summary>
    public void ResetToHome()
    {
        _pos = HomePoint;
        _vel = Vector3.Zero;
        _autopilot = false;
        _orbiting = false;
        _drifting = false;
        _restTimer = 0f;
        DeleteVoyage();
        _navPlanet = -1;
        _navDest = Vector3.Zero;
        _origin = Vector3.Zero;
        _departUtc = default;
        _etaSeconds = 0;
        _voyageFuel = 0f;
    }

    // === Orbit ===
    // Anchored circle: A/D speed up or reverse the drift, R/F raise or lower
    // the orbit; both burn fuel.

    private void UpdateOrbit(float dt, KeyboardState kb)
    {
        _thrustInput = 0f;
        _thrustActive = false;
        var body = _planets[_orbitIdx];
        float yaw = (kb.IsKeyDown(Keys.D) ? 1f : 0f) - (kb.IsKeyDown(Keys.A) ? 1f : 0f);
        float alt = (kb.IsKeyDown(Keys.R) ? 1f : 0f) - (kb.IsKeyDown(Keys.F) ? 1f : 0f);
        if (yaw != 0f || alt != 0f)
        {
            if (_player.Fuel > 0f)
            {
                _orbitAngSpeed = Math.Clamp(_orbitAngSpeed + yaw * OrbitAngAccel * dt,
                    -MaxOrbitAngSpeed, MaxOrbitAngSpeed);
                _orbitTargetRadius = Math.Clamp(_orbitTargetRadius + alt * OrbitAltRate * dt,
                    body.Radius + OrbitAltitude, body.Radius + MaxOrbitAltitude);
                _player.Fuel = Math.Max(0f, _player.Fuel - FuelBurnRate * dt);
                _thrustActive = true;
            }
        }

        // The eased radius trails the target, so R/F spiral the ship out or in rather than
        // jumping.
        _orbitRadius = Flight.EaseRadius(_orbitRadius, _orbitTargetRadius,
            dt, OrbitSpiralRate); // eased altitude change
        var radial = _pos - body.Pos;
        radial = radial.LengthSquared() > 1e-4f ? Vector3.Normalize(radial) : Vector3.UnitX;
        // Turns the radial by ω dt about the orbit axis. The ship is then placed at the current
        // radius, and its velocity is the tangent of length ω r: at ω 0.5 and r 95, that is 47.5
        // units/s.
        radial = Vector3.Transform(radial, Quaternion.CreateFromAxisAngle(_orbitNormal, _orbitAngSpeed * dt));
        _pos = body.Pos + radial * _orbitRadius;
        _vel = Vector3.Cross(_orbitNormal, radial) * (_orbitAngSpeed * _orbitRadius);
    }

    /// <summary>Orientation looking along forward with up as reference.</summary>
    private static Quaternion LookRotation(Vector3 forward, Vector3 up)
    {
        forward = Vector3.Normalize(forward);
        var right = Vector3.Cross(up, forward);
        if (right.LengthSquared() < 1e-6f) right = Vector3.Cross(Vector3.UnitY, forward);
        right = Vector3.Normalize(right);
        var up2 = Vector3.Cross(forward, right);
        return Quaternion.CreateFromRotationMatrix(new Matrix(
            right.X, right.Y, right.Z, 0, up2.X, up2.Y, up2.Z, 0,
            forward.X, forward.Y, forward.Z, 0, 0, 0, 0, 1));
    }

    // === Drawing ===

    public void Draw(SpriteBatch sb)
    {
        sb.Begin(SpriteSortMode.Deferred, samplerState: SamplerState.LinearClamp);

        var fwd = Forward; var right = Right; var up = Up;
        Rect(sb, 0, 0, W, (int)DashTop, SpaceBg);

        // Landmarks: fixed directions, far beyond the star wall; only the
        // orientation matters, never distance from the pilot.
        DrawLandmarks(sb, fwd, right, up);

        // Each star is wrapped into the cube around the ship, so the field never runs out however
        // far the ship flies. The twinkle phase comes from the star's X.
        foreach (var s in _stars)
        {
            var rel = new Vector3(
                WrapAxis(s.X - _pos.X), WrapAxis(s.Y - _pos.Y), WrapAxis(s.Z - _pos.Z));
            if (Project(rel, fwd, right, up, out float sx, out float sy, out float camZ)
                && sy < DashTop)
            {
                float tw = 0.7f + 0.3f * MathF.Sin(_t * 3f + s.X * 9f);
                Dot(sb, sx, sy, 2f, Color.White * tw);
            }
        }

        // Painter's order, far to near.
        var order = new List<int>();
        for (int i = 0; i < _planets.Count; i++) order.Add(i);
        order.Sort((a, b) => (_planets[b].Pos - _pos).LengthSquared()
            .CompareTo((_planets[a].Pos - _pos).LengthSquared()));
        foreach (int i in order)
        {
            var p = _planets[i];
            var rel = p.Pos - _pos;
            if (!Project(rel, fwd, right, up, out float sx, out float sy, out float camZ)) continue;
            // Projected radius shrinks with depth: radius 50 at depth 3200 gives 5 px. The five
            // landmark worlds never drop below 1.5 px.
            float r = p.Radius * Focal / camZ;
            if (p.Landmark) r = MathF.Max(r, MinLandmarkRadius);
            // Skips a disc whose top edge lies below the dashboard line.
            if (sy - r > DashTop) continue; // entirely behind the dash
            sb.Draw(_sphere, new Rectangle((int)(sx - r), (int)(sy - r), (int)(r * 2), (int)(r * 2)), p.Color);
            if (_orbiting && i == _orbitIdx)
                RangeBrackets(sb, sx, sy, r + 14, Holo);
            else if (i == _rangeIdx)
                RangeBrackets(sb, sx, sy, r + 12, InRangeOn);
        }

        // Reticle, held centre-screen.
        var rc = new Color(120, 140, 160);
        // Four short ticks around (400, 150), leaving a gap at the centre.
        Line(sb, new Vector2(390, ViewCy), new Vector2(396, ViewCy), 1f, rc);
        Line(sb, new Vector2(404, ViewCy), new Vector2(410, ViewCy), 1f, rc);
        Line(sb, new Vector2(ViewCx, 140), new Vector2(ViewCx, 146), 1f, rc);
        Line(sb, new Vector2(ViewCx, 154), new Vector2(ViewCx, 160), 1f, rc);

        DrawCanopy(sb);
        DrawDashboard(sb);
        DrawDashGlow(sb); // on top of the dashboard so it never punches its hull
        DrawMiniMap(sb, 690, 96);
        if (_shelfOpen) DrawBookshelf(sb);
        else if (_openBook == BookId.PlanetLog) DrawLog(sb);
        else if (_openBook == BookId.Critters) DrawCrittersBook(sb);
        else if (_openBook == BookId.Schematics) DrawSchematicsBook(sb);
        else if (_openBook == BookId.Recipes) DrawRecipesBook(sb);
        else if (_openBook == BookId.Notebook) DrawNotebook(sb);
        if (_noteOpen) DrawNoteBox(sb);
        if (_mapOpen) DrawMapOverlay(sb);
        if (!_inv.IsOpen)
        {
            string mercStr = $"Hg {(int)MathF.Floor(_player.Mercury)}";
            int mercW = Fonts.Width(mercStr, 2);
            const int mercIconW = 13;
            const int mercGap = 3;
            const int mercPad = 6;
            int mercX = W - (mercIconW + mercGap + mercW + mercPad);
            var mIcon = ItemIcons.Get(Good.Mercury);
            if (mIcon != null) sb.Draw(mIcon, new Rectangle(mercX, 3, mercIconW, 16), Color.White);
            Fonts.Draw(sb, mercStr, mercX + mercIconW + mercGap, 6, 2, Amber);
        }

        if (_thawPrompt) DrawThawPrompt(sb);

        if (_inv.IsOpen)
        {
            sb.End();
            sb.Begin(samplerState: SamplerState.PointClamp);
            _inv.Draw(sb, BuildShipPanels(), "INVENTORY");
        }

        sb.End();
    }

    // Inventory panels: backpack, ship hold, the four loadout slots, and the
    // GUN / ARMOR / BOOST equipment slots that accept only their kind.
    private List<InventoryScreen.Panel> BuildShipPanels()
    {
        var ps = new List<InventoryScreen.Panel>
        {
            new()
            {
                Title = "BACKPACK", Inv = _player.Backpack, Cols = 2, SlotCount = _player.Backpack.Capacity,
                Area = new Rectangle(70, 90, 240, 200),
            },
            new()
            {
                Title = "SHIP HOLD", Inv = _player.Ship, Cols = 4, SlotCount = 16,
                Area = new Rectangle(420, 90, 320, 268),
            },
            new()
            {
                Title = "SHIP LOADOUT", Inv = _player.Loadout, Cols = 4, SlotCount = 4,
                Area = new Rectangle(420, 402, 320, 60),
            },
        };
        ps.Add(new() { Title = "GUN", Inv = _player.Gun, Cols = 1, SlotCount = 1,
            Area = new Rectangle(70, 360, 70, 74), Accepts = g => Trade.EquipKindOf(g) == EquipKind.Gun });
        ps.Add(new() { Title = "ARMOR", Inv = _player.Armor, Cols = 1, SlotCount = 1,
            Area = new Rectangle(150, 360, 70, 74), Accepts = g => Trade.EquipKindOf(g) == EquipKind.Armor });
        ps.Add(new() { Title = "BOOST", Inv = _player.Boost, Cols = 1, SlotCount = 1,
            Area = new Rectangle(230, 360, 70, 74), Accepts = g => Trade.EquipKindOf(g) == EquipKind.Boost });
        return ps;
    }

    /// <summary>Draws the open two-page book (edges, ruling, spine, back tab,
    /// flip arrows, page counter and footer) and returns the spine x.</summary>
    private int DrawBookFrame(SpriteBatch sb, int page, int pageCount, string footer)
    {
        int ax = W / 2; // the spine: the two pages part here
        Rect(sb, 86, 10, W - 172, H - 172, PageEdge);         // page edges under the spine
        Rect(sb, BookX, BookY, BookW, BookH, Parchment);

        Rect(sb, BookX, BookY, BookW, 3, ParchHi);                 // top-lit page edge
        Rect(sb, BookX, BookY + BookH - 3, BookW, 3, ParchSh);                // lower page edge
        // A few faint ruling lines across both pages.
        for (int ry = 54; ry < 284; ry += 16)
            Rect(sb, 98, ry, W - 196, 1, ParchSh * 0.5f);
        // Shading fades away from the spine on both sides.
        for (int d = 1; d <= 10; d++)
        {
            var shade = ParchSh * (0.5f * (1f - d / 11f));
            Rect(sb, ax - d, BookY, 1, BookH, shade);
            Rect(sb, ax + d, BookY, 1, BookH, shade);
        }
        Rect(sb, ax - 2, BookY, 4, BookH, Spine);            // the fold

        int backX = 102, backY = 24;

        int backW = Fonts.Width("< BOOKS", 1);
        _bookBackTab = new Rectangle(backX - 5, backY - 4, backW + 10, 13);
        Rect(sb, _bookBackTab.X, _bookBackTab.Y, _bookBackTab.Width, _bookBackTab.Height,
            ParchSh * 0.6f);
        Fonts.Draw(sb, "< BOOKS", backX, backY, 1, Ink);

        // Large flip arrows with a generous click area.
        if (pageCount > 0)
        {
            const int arScale = 4;
            int arrowY = 268;
            int arW8 = Fonts.Width("<", arScale);  // glyph bounding box
            int lx = 108, rx = 692 - arW8;
            Fonts.Draw(sb, "<", lx, arrowY, arScale, Ink);
            Fonts.Draw(sb, ">", rx, arrowY, arScale, Ink);
            // The click box pads the glyph by 8 px on every side. The code takes the glyph as 5
            // rows tall, so at scale 4 the box is 5 * 4 + 16 = 36 px high.
            _bookPrevArrow = new Rectangle(lx - 8, arrowY - 8, arW8 + 16, 5 * arScale + 16);
            _bookNextArrow = new Rectangle(rx - 8, arrowY - 8, arW8 + 16, 5 * arScale + 16);
            DrawCenter(sb, $"{page + 1} / {pageCount}", ax, 274, scale: 2, Ink);
        }
        DrawCenter(sb, footer, ax, 298, scale: 1, InkDim);
        return ax;
    }

    /// <summary>Planet log spread: left page portrait, name, class and
    /// description; right page coordinates and notes.</summary>
    private void DrawLog(SpriteBatch sb)
    {
        int ax = DrawBookFrame(sb, _logSel, _pages.Count, "< > FLIP   G FLY   B BOOKS");
        if (_pages.Count == 0)
        {
            DrawCenter(sb, "THE JOURNAL IS EMPTY", ax, 134, 2, Ink);
            DrawCenter(sb, "ORBIT A PLANET TO BEGIN A PAGE", ax, 164, 1, InkDim);
            return;
        }
        _logSel = Math.Clamp(_logSel, 0, _pages.Count - 1);
        var pg = _pages[_logSel];

        // Left page: portrait, name, class, description.
        int left = BookX + 155;
        int bodyL = ax + 22;
        // (400 - 22 - 108) / 8 = 33 characters per line at scale 2.
        int wrapL = (ax - 22 - 108) / 8;
        DrawPortrait(sb, left, 84, 42, pg);
        string title = pg.NameKnown ? pg.TrueName : "UNKNOWN";
        DrawCenter(sb, title, left, 138, scale: 3, Ink);
        if (pg.CoordsKnown)
            DrawCenter(sb, $"{pg.Biome} {PlanetLog.SizeClass(pg.Radius)}".ToUpperInvariant(), left, 164, scale: 2, InkDim);
        // Lines are drawn at 186, 206, 226 and 246; the fifth would start at 266, past yMax, so at
        // most four lines show.
        int dy = 186, yMax = 262;
        if (string.IsNullOrEmpty(pg.Description))
            foreach (var w in PlanetLog.WrapText("NO RECORD - FIND A SURVEY PAGE OR WRITE WITH A PENCIL.", wrapL))
            { if (dy > yMax) break; Fonts.Draw(sb, w, 108, dy, 2, InkDim); dy += 20; }
        else
            foreach (var w in PlanetLog.WrapText(pg.Description, wrapL))
            { if (dy > yMax) break; Fonts.Draw(sb, w, 108, dy, 2, Ink); dy += 20; }

        // Right page: coordinates, then notes.
        Fonts.Draw(sb, "COORDINATES", bodyL, 38, 2, Ink);
        if (pg.CoordsKnown)
        {
            Fonts.Draw(sb, $"X {(int)MathF.Round(pg.Coords.X)}", bodyL + 6, 62, 2, Ink);
            Fonts.Draw(sb, $"Y {(int)MathF.Round(pg.Coords.Y)}", bodyL + 6, 84, 2, Ink);
            Fonts.Draw(sb, $"Z {(int)MathF.Round(pg.Coords.Z)}", bodyL + 6, 106, 2, Ink);
        }
        else Fonts.Draw(sb, "UNKNOWN", bodyL + 6, 70, 2, InkDim);

        Fonts.Draw(sb, "NOTES", bodyL, 146, 2, Ink);
        dy = 170;
        // (692 - 422) / 8 = 33 characters per line on the right page.
        int wrapR = (692 - bodyL) / 8;
        if (string.IsNullOrEmpty(pg.Notes))
            Fonts.Draw(sb, "- - -", bodyL + 6, dy, 2, InkDim);
        else
            foreach (var w in PlanetLog.WrapText(pg.Notes, wrapR))
            { if (dy > yMax) break; Fonts.Draw(sb, w, bodyL + 6, dy, 2, Ink); dy += 20; }
    }

    /// <summary>Shelf of book covers; locked books show as "???". Hit boxes
    /// are refilled each frame for the click routes.</summary>
    private void DrawBookshelf(SpriteBatch sb)
    {
        Rect(sb, 86, 10, W - 172, H - 172, HullEdge);                 // shelf trim
        Rect(sb, BookX, BookY, BookW, BookH, new Color(46, 32, 20));        // shelf plate
        Rect(sb, BookX, BookY, BookW, 3, new Color(70, 50, 32));
        Rect(sb, BookX, BookY + BookH - 3, BookW, 3, new Color(28, 19, 12));
        DrawCenter(sb, "BOOKS", W / 2, 32, scale: 3, Parchment);

        var books = new (BookId Book, string Title, bool On)[]
        {
            (BookId.PlanetLog, "PLANET LOG", true),
            (BookId.Critters, "CRITTERS", _player.Owns(Good.BookCritters)),
            (BookId.Schematics, "SCHEMATICS", _player.Learned.Any(Trade.IsSchematic)),
            (BookId.Recipes, "RECIPES", _player.Learned.Any(Trade.IsRecipeRecord)),
            (BookId.Notebook, "NOTEBOOK", _player.NotebookUnlocked),
            (BookId.None, "BOSS", false),
        };
        _shelfHits.Clear();
        int coverH = 170, gap = 30;
        // Six covers with 30 px gaps: (600 - 150) / 6 = 75 px wide, under the 120 px cap. The row
        // is 600 px wide and starts at x = 90 + 10 = 100.
        int coverW = Math.Min(120, (600 - (books.Length - 1) * gap) / books.Length);
        int total = books.Length * coverW + (books.Length - 1) * gap;
        int startX = BookX + (BookW - total) / 2, coverY = 78;
        for (int i = 0; i < books.Length; i++)
        {
            var bk = books[i];
            int bx = startX + i * (coverW + gap);
            var hit = new Rectangle(bx, coverY, coverW, coverH);
            if (bk.On)
            {
                Rect(sb, bx - 2, coverY - 2, coverW + 4, coverH + 4, new Color(24, 16, 10)); // outline
                Rect(sb, bx, coverY, coverW, coverH, new Color(150, 60, 52));             // dye
                Rect(sb, bx, coverY, 10, coverH, new Color(96, 36, 30));                  // spine
                Rect(sb, bx + 10, coverY + 6, coverW - 16, 2, new Color(198, 96, 84));   // rule
                Rect(sb, bx + 14, coverY + 20, coverW - 24, coverH - 40, new Color(120, 44, 38)); // panel
                var lines = WrapCover(bk.Title);                          // split on break
                int ty = coverY + coverH / 2 - 6 - (lines.Count - 1) * 8;
                foreach (var line in lines)
                {
                    int w = Fonts.Width(line, 2);
                    Fonts.Draw(sb, line, bx + (coverW - w) / 2, ty, 2, Parchment);
                    ty += 16;
                }
            }
            else
            {
                Rect(sb, bx, coverY, coverW, coverH, new Color(40, 34, 30));             // dye
                Rect(sb, bx, coverY, 10, coverH, new Color(30, 26, 22));                  // spine
                DrawCenter(sb, "???", bx + coverW / 2, coverY + coverH / 2 - 8, 3,
                    new Color(88, 80, 72));
            }
            // The BookId.None cover gets no hit box at all.
            if (bk.Book != BookId.None) _shelfHits.Add((bk.Book, hit, bk.On));
        }
        DrawCenter(sb, "CLICK A BOOK   B CLOSE", W / 2, 296, 1, new Color(150, 130, 100));
    }

    /// <summary>Two lines max per cover: break at the first space
    /// ("PLANET","LOG"), else the title reads as one line.</summary>
    private static List<string> WrapCover(string title)
    {
        int cut = title.IndexOf(' ');
        return cut >= 0 ? new List<string> { title[..cut], title[(cut + 1)..] }
                       : new List<string> { title };
    }

    /// <summary>
    /// Shows one found critter per spread in codex order: portrait, name and description on the
    /// left, habitat and threat on the right.
    /// </summary>
    private void DrawCrittersBook(SpriteBatch sb)
    {
        var critters = CritterCodex.FoundOrdered(_crittersFound).ToList();
        int ax = DrawBookFrame(sb, _critSel, critters.Count, "< > FLIP   B BOOKS");
        if (critters.Count == 0)
        {
            DrawCenter(sb, "NO CRITTERS RECORDED", ax, 134, 2, Ink);
            DrawCenter(sb, "COLLECT A CRITTER PAGE", ax, 164, 1, InkDim);
            return;
        }
        _critSel = Math.Clamp(_critSel, 0, critters.Count - 1);
        var m = critters[_critSel];
        int px = BookX + 155, bodyL = ax + 22;
        int wrapL = (ax - 22 - 108) / 8;
        if (_critterPortraits.TryGetValue(m.Key, out var img) && img != null)
        {
            // Integer scale that fits within 150x96, never below 1. A 32x24 sprite gives min(4, 4)
            // = 4 and draws at 128x96.
            int s = Math.Max(1, Math.Min(150 / img.Width, 96 / img.Height));
            int dw = img.Width * s, dh = img.Height * s;
            sb.Draw(img, new Rectangle(px - dw / 2, 84 - dh / 2, dw, dh), Color.White);
        }
        else Disc(sb, _flat, px, 84, 34, Steel);
        DrawCenter(sb, m.Name, px, 138, scale: 3, Ink);
        int dy = 186;
        foreach (var w in PlanetLog.WrapText(m.Description, wrapL))
        { if (dy > 262) break; Fonts.Draw(sb, w, 108, dy, 2, Ink); dy += 20; }
        Fonts.Draw(sb, "HABITAT", bodyL, 38, 2, Ink);
        Fonts.Draw(sb, m.Habitat, bodyL + 6, 62, 2, Ink);
        Fonts.Draw(sb, "THREAT", bodyL, 98, 2, Ink);
        Fonts.Draw(sb, m.Threat, bodyL + 6, 122, 2, Ink);
    }

    /// <summary>Learned items of one category, in catalogue order.</summary>
    private List<Good> KnowledgeEntries(Func<Good, bool> category) =>
        Trade.All.Where(g => category(g) && _player.Learned.Contains(g)).ToList();

    private void DrawSchematicsBook(SpriteBatch sb)
        => DrawKnowledgeBook(sb, "SCHEMATIC", Trade.IsSchematic, ref _schemSel);

    private void DrawRecipesBook(SpriteBatch sb)
        => DrawKnowledgeBook(sb, "RECIPE", Trade.IsRecipeRecord, ref _recipeSel);

    /// <summary>Shared page body: the learned item on the left (icon over its
    /// wrapped name), the recipe it unlocks on the right -- what it builds
    /// and the parts it needs.</summary>
    private void DrawKnowledgeBook(SpriteBatch sb, string kind, Func<Good, bool> category, ref int sel)
    {
        var entries = KnowledgeEntries(category);
        int ax = DrawBookFrame(sb, sel, entries.Count, "< > FLIP   B BOOKS");
        if (entries.Count == 0)
        {
            DrawCenter(sb, "NOTHING RECORDED", ax, 134, 2, Ink);
            DrawCenter(sb, "USE A " + kind + " IN THE COCKPIT", ax, 164, 1, InkDim);
            return;
        }
        sel = Math.Clamp(sel, 0, entries.Count - 1);
        var g = entries[sel];
        int left = BookX + 155, bodyL = ax + 22;
        // (400 - 22 - 108) / 4 = 67, halved at the call to 33 characters per line for the item
        // name.
        int wrapL = (ax - 22 - 108) / 4;
        var icon = ItemIcons.Get(g);
        if (icon != null) sb.Draw(icon, new Rectangle(left - 24, 58, 48, 48), Color.White);
        else Disc(sb, _flat, left, 82, 24, Steel);
        int dy = 118;
        foreach (var w in PlanetLog.WrapText(Trade.Label(g), Math.Max(1, wrapL / 2)))
        { DrawCenter(sb, w, left, dy, scale: 2, Ink); dy += 20; }
        // Only the first recipe built from this item is shown.
        var recipes = Crafting.All.Where(r => r.Schematic == g).ToList();
        Fonts.Draw(sb, "RECIPE", bodyL, 38, 2, Ink);
        if (recipes.Count == 0)
        {
            Fonts.Draw(sb, "NO BUILD RECIPE", bodyL + 6, 66, 2, InkDim);
            Fonts.Draw(sb, "REFERENCE ONLY", bodyL + 6, 90, 2, InkDim);
            return;
        }
        var r0 = recipes[0];
        Fonts.Draw(sb, "BUILDS: " + Trade.Label(r0.Output), bodyL + 6, 66, 2, Ink);
        Fonts.Draw(sb, "PARTS", bodyL, 98, 2, Ink);
        int pdy = 122, pMax = 262;
        foreach (var (good, n) in r0.Parts)
        {
            if (pdy > pMax) break;
            Fonts.Draw(sb, Trade.Label(good), bodyL + 6, pdy, 2, Ink);
            string count = "x" + n;
            Fonts.Draw(sb, count, 692 - Fonts.Width(count, 2), pdy, 2, Ink);
            pdy += 20;
        }
    }

    /// <summary>Notebook spreads: NotebookPerSide notes on each page, 12 per
    /// spread.</summary>
    private int NotebookPageCount() =>
        Math.Max(1, (_player.Notes.Count + NotebookPerSide * 2 - 1) / (NotebookPerSide * 2));

    private void DrawNotebook(SpriteBatch sb)
    {
        int pages = NotebookPageCount();
        _notebookSel = Math.Clamp(_notebookSel, 0, pages - 1);
        int ax = DrawBookFrame(sb, _notebookSel, pages, "W WRITE   < > FLIP   B BOOKS");
        int charges = _player.PencilWritesLeft;
        string chargeLine = "PENCIL: " + (charges > 0 ? charges + (charges == 1 ? " WRITE" : " WRITES") + " LEFT" : "NONE");
        Fonts.Draw(sb, chargeLine, 108, 32, 1, InkDim);
        if (_player.Notes.Count == 0)
        {
            DrawCenter(sb, "THE NOTEBOOK IS BLANK", ax, 134, 2, Ink);
            DrawCenter(sb, _player.CanWriteNote() ? "PRESS W TO WRITE A LINE" : "FIND A PENCIL TO WRITE", ax, 164, 1, InkDim);
            return;
        }
        const int spacing = 30;
        // Spread k starts at note 12k. The first six go on the left page, the next six on the
        // right.
        int start = _notebookSel * NotebookPerSide * 2;
        int leftW = ax - 18 - 108;
        int rightX = ax + 18, rightW = 692 - rightX;
        int ty = 58, ty2 = 58;
        for (int i = 0; i < NotebookPerSide * 2; i++)
        {
            int idx = start + i;
            if (idx >= _player.Notes.Count) break;
            string line = (idx + 1) + ". " + _player.Notes[idx];
            bool isLeft = i < NotebookPerSide;
            line = FitWidth(line, isLeft ? leftW : rightW, 2);
            if (isLeft) { Fonts.Draw(sb, line, 108, ty, 2, Ink); ty += spacing; }
            else { Fonts.Draw(sb, line, rightX, ty2, 2, Ink); ty2 += spacing; }
        }
    }

    /// <summary>Truncates with "..", no wrap: each note stays one line.</summary>
    private static string FitWidth(string text, int maxW, int scale)
    {
        if (Fonts.Width(text, scale) <= maxW) return text;
        while (text.Length > 0 && Fonts.Width(text + "..", scale) > maxW)
            text = text[..^1];
        return text + "..";
    }

    private void DrawNoteBox(SpriteBatch sb)
    {
        int boxW = 460, boxH = 120;
        int bx = (W - boxW) / 2, by = (H - boxH) / 2;
        Rect(sb, bx - 4, by - 4, boxW + 8, boxH + 8, PageEdge);
        Rect(sb, bx, by, boxW, boxH, Parchment);                       // hand-held page
        Rect(sb, bx, by, boxW, 3, ParchHi);
        DrawCenter(sb, "WRITE A NOTE", bx + boxW / 2, by + 14, scale: 2, Ink);
        int fx = bx + 16, fy = by + 50, fw = boxW - 32;
        Rect(sb, fx, fy - 4, fw, 26, ParchSh * 0.6f);                  // writing slab
        // The cursor toggles every half second: (int)(_t * 2) changes parity twice per second.
        string shown = _noteEntry + (((int)(_t * 2f) & 1) == 0 ? "_" : " ");
        Fonts.Draw(sb, shown, fx + 6, fy, 2, Ink);
        DrawCenter(sb, "ENTER SAVE   ESC CANCEL", bx + boxW / 2, by + boxH - 20, 1, InkDim);
    }

    private void DrawCenter(SpriteBatch sb, string text, int cx, int y, int scale, Color c) =>
        Fonts.Draw(sb, text, cx - Fonts.Width(text, scale) / 2, y, scale, c);

    /// <summary>Planet portrait: a tinted sphere with speckles seeded by
    /// the planet's name.</summary>
    private void DrawPortrait(SpriteBatch sb, int cx, int cy, int r, PlanetPage pg)
    {
        Disc(sb, _sphere, cx, cy, r, pg.Tint);
        int seed = 0; foreach (char ch in pg.TrueName ?? "") seed = seed * 31 + ch;
        var rng = new Random(seed == 0 ? 1 : seed);
        var dark = new Color((int)(pg.Tint.R * 0.55f), (int)(pg.Tint.G * 0.55f), (int)(pg.Tint.B * 0.55f));
        // The dark tone is 55 % of the tint. The light tone is 130 % plus 18, capped at 255 per
        // channel.
        var light = new Color(Math.Min(255, (int)(pg.Tint.R * 1.3f) + 18), Math.Min(255, (int)(pg.Tint.G * 1.3f) + 18), Math.Min(255, (int)(pg.Tint.B * 1.3f) + 18));
        for (int i = 0; i < 16; i++)
        {
            double ang = rng.NextDouble() * Math.PI * 2, d = rng.NextDouble() * r * 0.68;
            float dx = cx + (float)(Math.Cos(ang) * d), dy = cy + (float)(Math.Sin(ang) * d);
            Dot(sb, dx, dy, rng.Next(2, 4), rng.Next(2) == 0 ? dark : light);
        }
    }

    /// <summary>
    /// Draws the canopy frame: two angled rails, a centre pane bar and the side window frames.
    /// </summary>
    private void DrawCanopy(SpriteBatch sb)
    {
        int top = (int)DashTop;

        // Canopy rails angle from the dash corners up to a vertex above the
        // reticle; the dashboard drawn afterwards masks their lower ends.
        Line(sb, new Vector2(0, DashTop), new Vector2(ViewCx, -4), 14f, Hull);
        Line(sb, new Vector2(800, DashTop), new Vector2(ViewCx, -4), 14f, Hull);
        Line(sb, new Vector2(8, DashTop), new Vector2(ViewCx, 3), 2f, HullEdge);
        Line(sb, new Vector2(792, DashTop), new Vector2(ViewCx, 3), 2f, HullEdge);
        Rect(sb, 395, 200, 10, top - 200, Hull);                   // pane bar
        Rect(sb, 395, 200, 2, top - 200, HullEdge);
        Rect(sb, 0, 0, 12, top, Hull);                         // side window frames
        Rect(sb, 12, 0, 2, top, HullEdge);
        Rect(sb, 788, 0, 12, top, Hull);
        Rect(sb, 786, 0, 2, top, HullEdge);
    }

    /// <summary>Red halo around the dashboard edges that strengthens as the
    /// nearest planet gets closer than orbit range.</summary>
    private void DrawDashGlow(SpriteBatch sb)
    {
        if (_gravityGlow <= 0.01f) return;
        int h = (int)DashTop, bottom = H - h;
        int thickness = 26; // band width along each edge
        var red = new Color(255, 45, 30);
        for (int s = 0; s < thickness; s++)
        {
            var c = red * (_gravityGlow * 0.5f * (1f - (float)s / thickness));
            Rect(sb, 0, h + s, W, 1, c);            // top edge
            Rect(sb, 0, H - 1 - s, W, 1, c);        // bottom edge
            Rect(sb, s, h, 1, bottom, c);           // left
            Rect(sb, W - 1 - s, h, 1, bottom, c);   // right
        }
    }

    /// <summary>
    /// Draws the dashboard body and bevel, two console seams at x = 214 and 586, then the three
    /// consoles.
    /// </summary>
    private void DrawDashboard(SpriteBatch sb)
    {
        int top = (int)DashTop;
        Rect(sb, 0, top, W, H - top, DashColor);
        Rect(sb, 0, top, W, 2, Steel);             // lit coaming
        Rect(sb, 0, top + 2, W, 11, DashHi);
        Rect(sb, 0, top + 13, W, 2, DashLo);       // shadowed riser edge
        Rect(sb, 0, 473, W, 7, DashLo);            // floor ledge

        PanelSeam(sb, 214);                        // seams between the consoles
        PanelSeam(sb, 586);

        DrawLeftConsole(sb);
        DrawCenterConsole(sb);
        DrawRightConsole(sb);
    }

    /// <summary>Shadow-then-highlight seam (2px dark + 1px lit).</summary>
    private void PanelSeam(SpriteBatch sb, int x)
    {
        int ctop = (int)DashTop + 15;
        Rect(sb, x, ctop, 2, H - ctop, DashLo);
        Rect(sb, x + 2, ctop, 1, H - ctop, DashHi);
    }

    /// <summary>
    /// The throttle handle rides with speed: at full speed it sits at y 348, at rest at 348 + 92 =
    /// 440.
    /// </summary>
    private void DrawLeftConsole(SpriteBatch sb)
    {
        int px = 42, top = 348, h = 104, w = 18;
        Rect(sb, px, top, w, h, DashLo);
        Rect(sb, px, top, w, 2, Steel);            // lit top of the recess
        // Throttle: tick marks beside the slot, the handle rides with speed.
        for (int i = 0; i <= 4; i++) Rect(sb, px + 23, top + 4 + i * (h - 8) / 4, 7, 1, HullEdge);
        float speedFrac = Math.Clamp(_vel.Length() / MaxSpeed, 0f, 1f);
        int tiy = top + (int)((h - 12) * (1f - speedFrac));
        Rect(sb, px - 5, tiy, 28, 12, Steel);
        Rect(sb, px - 5, tiy + 2, 28, 2, HullEdge); // handle face
        Rect(sb, px - 5, tiy + 6, 28, 1, DashLo);
        // Burn lamps light in turn as the engine rumble swells.
        bool firing = _thrustActive;
        for (int i = 0; i < 4; i++)
        {
            bool on = firing && i <= (int)(_thrustVol * 3.9f);
            Disc(sb, _flat, 96 + i * 16, 360, 4.5f, on ? new Color(255, 120, 80) : LampOff);
        }
        Disc(sb, _flat, 104, 392, 4f, new Color(90, 160, 90));
        Disc(sb, _flat, 124, 392, 4f, Amber);
        for (int i = 0; i < 5; i++) Rect(sb, 152, 350 + i * 6, 46, 2, DashLo);
        DrawLifeSupport(sb, 94, 408);
        DrawFuelPort(sb);
    }

    // FUEL inlet on the left flank. A click drains Mercury into the fuel
    // tank over 2.5s while the lid lifts. Amount = min(room in the tank,
    // mercury on hand).
    private void StartRefuel()
    {
        if (_fuelDrainRemaining > 0f) return;
        float need = MathF.Min(Player.TankMax - _player.Fuel, _player.Mercury);
        if (need <= 0f) { DashFlash(_player.Mercury <= 0f ? "NO MERCURY" : "TANK FULL"); return; }
        _fuelDrainRemaining = need;
        _fuelDrainRate = need / FuelDrainDuration;
    }

    /// <summary>
    /// Each frame moves the least of rate * dt, the remainder, the Mercury on hand and the room in
    /// the tank. If nothing can move, the refuel ends. The player is saved once when it finishes.
    /// The lid opens or closes fully in 0.2 s.
    /// </summary>
    private void UpdateFuelDrain(float dt)
    {
        if (_fuelDrainRemaining > 0f)
        {
            _fuelLidOpen = MathF.Min(1f, _fuelLidOpen + FuelLidSpeed * dt);
            float want = MathF.Min(_fuelDrainRate * dt, _fuelDrainRemaining);
            want = MathF.Min(want, _player.Mercury);
            want = MathF.Min(want, Player.TankMax - _player.Fuel);
            if (want > 0f)
            {
                _player.Mercury -= want;
                _player.Fuel += want;
                _fuelDrainRemaining -= want;
            }
            else
                _fuelDrainRemaining = 0f;           // nothing left to take: stop
            if (_fuelDrainRemaining <= 0f) _player.Save();
        }
        else if (_fuelLidOpen > 0f)
            _fuelLidOpen = MathF.Max(0f, _fuelLidOpen - FuelLidSpeed * dt);
    }

    /// <summary>
    /// Draws the inlet, the lifting lid and the FUEL button, and stores the button rectangle for
    /// the next Update.
    /// </summary>
    private void DrawFuelPort(SpriteBatch sb)
    {
        int px = 54, py = 468, r = 7;                   // bottom-left FUEL inlet
        Disc(sb, _flat, px, py, r + 1, Steel);
        Disc(sb, _flat, px, py, r, new Color(10, 14, 20));
        // Fluid seen down the pipe once the cap is off.
        if (_fuelLidOpen > 0.05f)
            Disc(sb, _flat, px, py, r * 0.6f, new Color(190, 198, 214) * (0.35f + 0.5f * _fuelLidOpen));
        // The lid rises a few px and thins as it opens.
        float lift = _fuelLidOpen * 9f;
        // The lid's height shrinks from 14 px closed to 5 px open, never below 2.
        int lw = Math.Max(2, (int)(r * 2 * (1f - 0.6f * _fuelLidOpen)));
        int cy = py - r - (int)lift;
        Rect(sb, px - r, cy, r * 2, lw, new Color(122, 132, 152));   // cap body
        Rect(sb, px - r, cy, r * 2, 2, new Color(178, 188, 206));    // bright top lip
        Dot(sb, px - r, py - r, 2, Steel);              // hinge nub

        // FUEL button to the right of the pipe.
        int bx = px + 18, by = py - 8, bw = 42, bh = 16;
        bool busy = _fuelDrainRemaining > 0f;
        Rect(sb, bx, by, bw, bh, busy ? new Color(64, 118, 70) : new Color(40, 52, 66));
        Rect(sb, bx, by, bw, 2, HullEdge);                    // lit top bezel
        Rect(sb, bx, by + bh - 2, bw, 2, new Color(10, 14, 20)); // shadowed floor
        Fonts.Draw(sb, "FUEL", bx + (bw - Fonts.Width("FUEL", 2)) / 2, by + 4, 2, busy ? Color.White : Holo);
        _fuelBtnRect = new Rectangle(bx, by, bw, bh);
    }

    /// <summary>YES/NO prompt to thaw frozen Mercury from the loadout with
    /// the ship engine.</summary>
    private void DrawThawPrompt(SpriteBatch sb)
    {
        Rect(sb, 0, 0, W, H, new Color(0, 0, 0, 150));
        int bw = 360, bh = 130, bx = (W - bw) / 2, by = (H - bh) / 2;
        Rect(sb, bx - 2, by - 2, bw + 4, bh + 4, new Color(40, 48, 62));
        Rect(sb, bx, by, bw, bh, new Color(12, 16, 24));
        Rect(sb, bx, by, bw, 2, HullEdge);
        DrawCenter(sb, "USE THE SHIP ENGINE", bx + bw / 2, by + 22, scale: 2, Holo);
        DrawCenter(sb, "TO THAW MERCURY?", bx + bw / 2, by + 44, scale: 2, Holo);
        int bw2 = 96, bh2 = 28, gap = 28;
        int yy = by + bh - bh2 - 16;
        int yesX = bx + bw / 2 - bw2 - gap / 2, noX = bx + bw / 2 + gap / 2;
        _thawYesRect = new Rectangle(yesX, yy, bw2, bh2);
        _thawNoRect = new Rectangle(noX, yy, bw2, bh2);
        Rect(sb, yesX, yy, bw2, bh2, new Color(50, 92, 56));
        Rect(sb, yesX, yy, bw2, 2, HullEdge);
        Rect(sb, noX, yy, bw2, bh2, new Color(96, 56, 56));
        Rect(sb, noX, yy, bw2, 2, HullEdge);
        DrawCenter(sb, "YES", yesX + bw2 / 2, yy + 8, scale: 2, Color.White);
        DrawCenter(sb, "NO", noX + bw2 / 2, yy + 8, scale: 2, Color.White);
    }

    /// <summary>Life-support gauges: food against 14 days, water against 8
    /// days, power against 100; food and water turn red below 20%. Hovering
    /// a gauge shows its percentage.</summary>
    private void DrawLifeSupport(SpriteBatch sb, int x, int y)
    {
        var r = _player.Resources;
        float foodFrac = (float)(r.Food / ShipResources.FoodFull);
        float waterFrac = (float)(r.Water / ShipResources.WaterFull);
        float energyFrac = (float)(r.Energy / ShipResources.EnergyFull);
        DrawGauge(sb, x, y, 18, 36, 5, "FOOD", foodFrac, foodFrac < 0.2f ? Alert : new Color(120, 200, 120));
        DrawGauge(sb, x, y + 11, 18, 36, 5, "H2O", waterFrac, waterFrac < 0.2f ? Alert : new Color(90, 150, 235));
        DrawGauge(sb, x, y + 22, 18, 36, 5, "PWR", energyFrac, new Color(90, 200, 210));
        var gauges = new (string Label, float Frac)[]
        {
            ("FOOD", foodFrac), ("H2O", waterFrac), ("PWR", energyFrac),
        };
        for (int i = 0; i < gauges.Length; i++)
        {
            var rect = new Rectangle(x, y + i * 11 - 1, 18 + 36, 8);
            if (!rect.Contains((int)_mousePos.X, (int)_mousePos.Y)) continue;
            int pct = (int)Math.Round(Math.Clamp(gauges[i].Frac, 0f, 1f) * 100);
            string txt = $"{gauges[i].Label} {pct}%";
            int tw3 = Fonts.Width(txt, 1), tlx = x + 18 + 36 + 6, tty = y + i * 11 - 1;
            Rect(sb, tlx - 2, tty - 1, tw3 + 3, 8, new Color(0, 0, 0, 210));
            Fonts.Draw(sb, txt, tlx, tty, 1, Color.White);
        }
    }

    /// <summary>Label plus a filled bar.</summary>
    private void DrawGauge(SpriteBatch sb, int x, int y, int barX, int barW, int barH,
        string label, float frac, Color fill)
    {
        frac = Math.Clamp(frac, 0f, 1f);
        Fonts.Draw(sb, label, x, y, 1, Steel);
        Rect(sb, x + barX, y, barW, barH, new Color(8, 12, 18));
        Rect(sb, x + barX, y, (int)System.Math.Round(frac * barW), barH, fill);
    }

    /// <summary>
    /// Draws the centre spine and knob bar, then the position screen on the left side.
    /// </summary>
    private void DrawCenterConsole(SpriteBatch sb)
    {
        int cx = 400, top = 374;
        // Central spine.
        Rect(sb, cx - 4, top, 8, H - top, Steel);
        Rect(sb, cx - 4, top, 2, H - top, HullEdge);
        // Master knob bar with end caps and a lit centre.
        Line(sb, new Vector2(cx - 46, top), new Vector2(cx + 46, top), 9f, Steel);
        Line(sb, new Vector2(cx - 46, top - 3), new Vector2(cx + 46, top - 3), 2f, HullEdge);
        Disc(sb, _flat, cx - 46, top, 8f, DashHi);
        Disc(sb, _flat, cx + 46, top, 8f, DashHi);
        Disc(sb, _flat, cx, top, 7f, Steel);
        Disc(sb, _flat, cx, top, 3f, new Color(255, 90, 60));
        DrawPosScreen(sb, 244, 350, 80, 110);
    }

    /// <summary>Right cluster: status lamps, the loadout bay, the NAV screen
    /// and dash messages.</summary>
    private void DrawRightConsole(SpriteBatch sb)
    {
        Rect(sb, 600, 340, 188, 128, DashLo);
        Rect(sb, 600, 340, 188, 2, DashHi);
        bool near = false;
        foreach (var p in _planets)
            if ((p.Pos - _pos).Length() - p.Radius < OrbitRange) { near = true; break; }
        Lamp(sb, 614, 366, _rangeIdx >= 0, InRangeOn);              // IN RANGE
        Lamp(sb, 614, 396, _orbiting, Holo, near ? HoloDim : (Color?)null); // ORBIT (dim when one is reachable)
        Lamp(sb, 614, 426, false, Amber);
        Lamp(sb, 644, 366, true, new Color(90, 160, 90));            // SYSTEMS (always on)
        Lamp(sb, 644, 396, _thrustActive, new Color(255, 120, 80));   // THRUST
        Lamp(sb, 644, 426, false, new Color(80, 140, 220));
        DrawEquipBay(sb, 670, 358);
        DrawNavScreen(sb, 700, 356, 80, 96);
        if (_dashNoteT > 0f && _dashNote.Length > 0)
        {
            // The dash note fades over its last 0.6 s: with 0.3 s left it draws at half strength.
            float fade = Math.Min(1f, _dashNoteT / 0.6f);
            Fonts.Draw(sb, _dashNote, 606, 454, 2, Amber * fade);
        }
    }

    /// <summary>2x2 loadout slots; clicking a filled slot uses its item
    /// (detectors fire, frozen Mercury prompts a thaw).</summary>
    private void DrawEquipBay(SpriteBatch sb, int bx, int by)
    {
        _equipHits.Clear();
        var slots = _player.Loadout.Slots;
        for (int i = 0; i < 4; i++)
        {
            int sx = bx + i % 2 * 16, sy = by + i / 2 * 16;
            Rect(sb, sx - 1, sy - 1, 15, 15, Steel);
            Rect(sb, sx, sy, 13, 13, DashLo);
            if (i >= slots.Count) continue;
            var good = slots[i].Good;
            _equipHits.Add((new Rectangle(sx - 1, sy - 1, 15, 15), good));
            var icon = ItemIcons.Get(good);
            if (icon != null)
            {
                int s = Math.Max(1, Math.Min(12 / icon.Width, 12 / icon.Height));
                int dw = icon.Width * s, dh = icon.Height * s;
                sb.Draw(icon, new Rectangle(sx + (13 - dw) / 2, sy + (13 - dh) / 2, dw, dh), Color.White);
            }
            else Rect(sb, sx + 2, sy + 2, 9, 9, InventoryScreen.GoodColor(good));
        }
    }

    /// <summary>NAV plate: heading line, the three course fields and the
    /// autopilot status.</summary>
    private void DrawNavScreen(SpriteBatch sb, int x, int y, int w, int h)
    {
        Rect(sb, x - 2, y - 2, w + 4, h + 4, Steel);
        Rect(sb, x, y, w, h, new Color(8, 12, 18));
        int tx = x + 3, ty = y + 4, lh = 13, s = 2;
        var dim = new Color(70, 150, 170);
        var dest = new Vector3(ParseNav(_navField[0]), ParseNav(_navField[1]), ParseNav(_navField[2]));
        int hit = PlanetAt(dest);
        string head = _autopilot ? "AUTO" : hit >= 0 && IsDiscovered(hit) ? _planets[hit].Name : "COURSE";
        Fonts.Draw(sb, head, tx, ty, s, Holo);
        string[] axes = { "X", "Y", "Z" };
        for (int i = 0; i < 3; i++)
        {
            var col = _navEdit && _navActive == i ? Color.White : dim;
            Fonts.Draw(sb, axes[i] + _navField[i], tx, ty + lh * (i + 1), s, col);
        }
        string status = _autopilot ? "ETA " + FormatEta(_etaSeconds - VoyageElapsed())
            : _navEdit ? "EDIT" : _courseHeld ? "HELD G:GO" : "G:GO";
        var statusCol = _autopilot ? InRangeOn : _courseHeld ? new Color(255, 190, 70) : dim;
        Fonts.Draw(sb, status, tx, ty + lh * 4, s, statusCol);
    }

    /// <summary>Position screen: coordinates, ETA at current speed to the
    /// NAV course, speed, fuel and flight state.</summary>
    private void DrawPosScreen(SpriteBatch sb, int x, int y, int w, int h)
    {
        Rect(sb, x - 2, y - 2, w + 4, h + 4, Steel);
        Rect(sb, x, y, w, h, new Color(8, 12, 18));
        int tx = x + 3, ty = y + 3, lh = 13, s = 2;
        var dim = new Color(70, 150, 170);
        Fonts.Draw(sb, "POS", tx, ty, s, Holo);
        Fonts.Draw(sb, "X" + (int)MathF.Round(_pos.X), tx, ty + lh, s, dim);
        Fonts.Draw(sb, "Y" + (int)MathF.Round(_pos.Y), tx, ty + lh * 2, s, dim);
        Fonts.Draw(sb, "Z" + (int)MathF.Round(_pos.Z), tx, ty + lh * 3, s, dim);
        float speed = _vel.Length();
        var dest = new Vector3(ParseNav(_navField[0]), ParseNav(_navField[1]), ParseNav(_navField[2]));
        double eta = speed > 0.5f ? (dest - _pos).Length() / speed : double.PositiveInfinity;
        string etaStr = eta < 8.64e6 ? "ETA" + FormatEta(eta) : "ETA--";
        Fonts.Draw(sb, etaStr, tx, ty + lh * 4, s, dim);
        Fonts.Draw(sb, "SPD" + (int)MathF.Round(speed), tx, ty + lh * 5, s, dim);
        bool empty = _player.Fuel <= 0f;
        string fuel = empty ? "Hg0" : "Hg" + (int)MathF.Ceiling(_player.Fuel);
        Fonts.Draw(sb, fuel, tx, ty + lh * 6, s, empty ? Alert : dim);
        string state;
        Color stateCol;
        if (_drifting) { state = "RTN" + FormatEta(DriftDuration - VoyageElapsed()); stateCol = Alert; }
        else if (empty) { state = "ADRIFT"; stateCol = Alert; }
        else if (_thrustActive) { state = "THRUST"; stateCol = Holo; }
        else { state = "COAST"; stateCol = dim; }
        Fonts.Draw(sb, state, tx, ty + lh * 7, s, stateCol);
    }

    /// <summary>
    /// Bezel, dark well, then the lamp: onColor when lit, else the dim colour if given, else
    /// LampOff.
    /// </summary>
    private void Lamp(SpriteBatch sb, int x, int y, bool on, Color onColor, Color? dim = null)
    {
        Disc(sb, _flat, x, y, 8f, HullEdge);                 // bezel
        Disc(sb, _flat, x, y, 6f, new Color(12, 15, 21));
        Disc(sb, _flat, x, y, 4.5f, on ? onColor : dim ?? LampOff);
        Rect(sb, x + 12, y - 1, 12, 2, HullEdge);
    }

    /// <summary>Ship-relative 3D mini map: planets within 90000 units as
    /// clickable blips with their height stalks, detector and radar marks,
    /// the velocity marker and the nose arrow.</summary>
    private void DrawMiniMap(SpriteBatch sb, float cx, float cy)
    {
        var ex = new Vector2(56f, 0f);
        var ey = new Vector2(22f, -14f);
        var ez = new Vector2(0f, -36f);
        var ctr = new Vector2(cx, cy);
        var inv = Quaternion.Conjugate(_orient);
        Vector2 ToScreen(Vector3 p) => ctr + ex * p.X + ey * p.Y + ez * p.Z;
        void Ring(Vector3 a, Vector3 b, Vector3 off, Color col)
        {
            var last = default(Vector2);
            for (int i = 0; i <= 28; i++)
            {
                float t = MathHelper.TwoPi * i / 28f;
                var pt = ToScreen(Vector3.Transform(off + a * MathF.Cos(t) + b * MathF.Sin(t), inv));
                if (i > 0) Line(sb, last, pt, 1f, col);
                last = pt;
            }
        }

        // Box half-extents from the axis vectors: √(56² + 22²) ≈ 60.2 px wide and √(14² + 36²) ≈
        // 38.6 px tall, plus a 6 px margin.
        float halfW = MathF.Sqrt(ex.X * ex.X + ey.X * ey.X + ez.X * ez.X);
        float halfH = MathF.Sqrt(ex.Y * ex.Y + ey.Y * ey.Y + ez.Y * ez.Y);
        int bx = (int)(cx - halfW - 6f), bw = (int)(2f * halfW + 12f);
        int by = (int)(cy - halfH - 6f), bh = (int)(2f * halfH + 12f);
        Rect(sb, bx - 2, by - 2, bw + 4, bh + 4, new Color(40, 48, 62));
        Rect(sb, bx, by, bw, bh, new Color(6, 10, 16));
        Rect(sb, bx, by, bw, 2, HullEdge);
        Ring(Vector3.UnitX, Vector3.UnitZ, Vector3.Zero, HoloDim);
        Ring(Vector3.UnitX, Vector3.UnitY, Vector3.Zero, HoloDim * 0.7f);
        Ring(Vector3.UnitZ, Vector3.UnitY, Vector3.Zero, HoloDim * 0.7f);
        Ring(Vector3.UnitX * 0.8f, Vector3.UnitZ * 0.8f, Vector3.UnitY * 0.6f, HoloDim * 0.45f);
        Ring(Vector3.UnitX * 0.8f, Vector3.UnitZ * 0.8f, Vector3.UnitY * -0.6f, HoloDim * 0.45f);

        float speed = _vel.Length();
        var heading = speed > 0.5f ? _vel / speed : Vector3.Zero;
        var amber = new Color(255, 190, 70);
        _miniBlips.Clear();
        for (int i = 0; i < _planets.Count; i++)
        {
            var rel = _planets[i].Pos - _pos;
            if (rel.LengthSquared() > 90000f * 90000f) continue;
            var n = Vector3.Transform(rel, inv) / 90000f;
            n = new Vector3(Math.Clamp(n.X, -1f, 1f), Math.Clamp(n.Y, -1f, 1f), Math.Clamp(n.Z, -1f, 1f));
            var at = ToScreen(n);
            _miniBlips.Add((i, at));
            // The foot is the point projected into the ship's X-Z plane. The stalk to it shows
            // height above or below.
            var foot = ToScreen(new Vector3(n.X, 0f, n.Z));
            bool inRange = i == _rangeIdx;
            var col = inRange ? InRangeOn : new Color(_planets[i].Color, 0.9f);
            Line(sb, foot, at, 1f, col * 0.5f);
            Dot(sb, foot.X, foot.Y, 2f, HoloDim);
            Disc(sb, _flat, at.X, at.Y, inRange ? 5f : 3.5f, col);
            if (_orbiting && i == _orbitIdx) Ellipse(sb, at.X, at.Y, 9f, 9f, Holo, 18);
            float dist = rel.Length();
            // "Ahead" means within about 5° of the velocity (cosine 0.996). Its label is minutes
            // at the current speed: 30000 units at 50 units/s is 10 minutes, shown as "10M".
            bool ahead = speed > 0.5f && dist > 1f && Vector3.Dot(heading, rel / dist) > 0.996f;
            bool held = _courseHeld && !_autopilot && i == _navPlanet;
            if (ahead || held)
            {
                Ellipse(sb, at.X, at.Y, 7f, 7f, amber, 16);
                double mins = dist / speed / 60d;
                string label = held ? "HELD" : mins < 90 ? $"{mins:0}M" : $"{mins / 60:0.0}H";
                Fonts.Draw(sb, PlanetLabel(i) + " " + label, (int)at.X + 6, (int)at.Y - 4, 1, amber);
            }
            else if (IsDiscovered(i))
                Fonts.Draw(sb, _planets[i].Name, (int)at.X + 6, (int)at.Y - 4, 1, new Color(_planets[i].Color, 0.95f));
        }

        // Detector mark: pinned to the box edge in the planet's direction.
        if (_detectT > 0f && _detectedIdx >= 0 && _detectedIdx < _planets.Count && !IsDiscovered(_detectedIdx))
        {
            var d = Vector3.Transform(_planets[_detectedIdx].Pos - _pos, inv);
            float m = MathF.Max(MathF.Abs(d.X), MathF.Max(MathF.Abs(d.Y), MathF.Abs(d.Z)));
            if (m > 0.0001f) d /= m;
            var at = ToScreen(d);
            _miniBlips.Add((_detectedIdx, at));
            float pulse = 0.5f + 0.5f * MathF.Sin(_t * 6f);
            var mark = new Color(120, 235, 180);
            Ellipse(sb, at.X, at.Y, 6f + 3f * pulse, 6f + 3f * pulse, mark, 16);
            Disc(sb, _flat, at.X, at.Y, 3f, mark);
            Fonts.Draw(sb, _planets[_detectedIdx].Name, (int)at.X + 6, (int)at.Y - 4, 1, mark);
        }

        _shipHits.Clear();
        if (_radarT > 0f)
        {
            var blipCol = new Color(240, 220, 90);
            float pulse = 0.5f + 0.5f * MathF.Sin(_t * 6f);
            foreach (var ship in _radarShips)
            {
                // Contacts within 90000 units keep their scaled position; farther ones are pushed
                // to the box edge.
                var d = Vector3.Transform(ship.Pos - _pos, inv) / 90000f;
                float m = MathF.Max(MathF.Abs(d.X), MathF.Max(MathF.Abs(d.Y), MathF.Abs(d.Z)));
                if (m > 1f) d /= m;
                else d = new Vector3(Math.Clamp(d.X, -1f, 1f), Math.Clamp(d.Y, -1f, 1f), Math.Clamp(d.Z, -1f, 1f));
                var at = ToScreen(d);
                Ellipse(sb, at.X, at.Y, 5f + 2f * pulse, 5f + 2f * pulse, blipCol, 14);
                Disc(sb, _flat, at.X, at.Y, 3f, blipCol);
                Fonts.Draw(sb, ship.Name, (int)at.X + 6, (int)at.Y - 4, 1, blipCol);
                _shipHits.Add((new Rectangle((int)at.X - 5, (int)at.Y - 5, 11, 11), ship.Name, ship.Pos));
            }
        }

        if (speed > 0.5f)
        {
            var vm = ToScreen(Vector3.Transform(heading, inv));
            Ellipse(sb, vm.X, vm.Y, 4f, 4f, amber, 14);
            Dot(sb, vm.X, vm.Y, 2f, amber);
        }
        var nose = ToScreen(Vector3.UnitZ);
        Line(sb, ctr, nose, 1f, Color.White * 0.25f);
        Line(sb, nose + new Vector2(-4f, 4f), nose, 1.5f, Color.White);
        Line(sb, nose + new Vector2(4f, 4f), nose, 1.5f, Color.White);
        Disc(sb, _flat, cx, cy, 2.5f, Color.White);

        // The hover label is suppressed while the chart is open.
        int hov = _mapOpen ? -1 : MiniBlipUnder(_mousePos);
        if (hov >= 0)
        {
            var hp = _miniBlips.Find(b => b.PlanetIdx == hov).Pos;
            string label = PlanetLabel(hov);
            int lw = Fonts.Width(label, 1);
            int lx = (int)hp.X + 6, ly = (int)hp.Y - 11;
            Rect(sb, lx - 2, ly - 1, lw + 3, 8, new Color(0, 0, 0, 210));
            Fonts.Draw(sb, label, lx, ly, 1, Color.White);
        }
    }

    /// <summary>Chart controls: ←→ spin the field, ↑↓ tip it, - / + zoom.</summary>
    private void HandleMapInput(KeyboardState kb, float dt)
    {
        _mapYaw += ((kb.IsKeyDown(Keys.Right) ? 1f : 0f) - (kb.IsKeyDown(Keys.Left) ? 1f : 0f)) * 1.4f * dt;
        _mapPitch += ((kb.IsKeyDown(Keys.Up) ? 1f : 0f) - (kb.IsKeyDown(Keys.Down) ? 1f : 0f)) * 1.4f * dt;
        _mapPitch = Math.Clamp(_mapPitch, 0.12f, 1.45f);
        float zoom = (kb.IsKeyDown(Keys.OemMinus) || kb.IsKeyDown(Keys.Subtract) ? 1f : 0f)
            - (kb.IsKeyDown(Keys.OemPlus) || kb.IsKeyDown(Keys.Add) ? 1f : 0f);
        if (zoom != 0f)
            _mapRange = Math.Clamp(_mapRange * MathF.Pow(MapZoomPerSec, zoom * dt), MapRangeFloor, MapRangeCeil);
    }

    /// <summary>Stellar chart overlay: planets within range around the ship,
    /// range rings, travel-time labels and the ship's heading.</summary>
    private void DrawMapOverlay(SpriteBatch sb)
    {
        Rect(sb, 0, 0, W, H, new Color(0, 0, 0, 180));
        int mw = 540, mh = 384;
        int mx = (W - mw) / 2, my = (H - mh) / 2 - 4;
        Rect(sb, mx - 2, my - 2, mw + 4, mh + 4, new Color(40, 48, 62));
        Rect(sb, mx, my, mw, mh, new Color(5, 9, 15));
        Rect(sb, mx, my, mw, 2, HullEdge);
        Fonts.Draw(sb, "STELLAR MAP", mx + 10, my + 8, 2, Holo);
        float range = _mapRange;
        double rangeMins = range * TimeScale / 60d;
        string rangeStr = rangeMins < 60 ? $"{rangeMins:0} MIN" : rangeMins < 1439.5 ? $"{rangeMins / 60:0.0} HR" : "1 DAY";
        Fonts.Draw(sb, "RANGE " + rangeStr, mx + mw - 120, my + 10, 2, HoloDim);

        var ctr = new Vector2(mx + mw / 2f, my + mh * 0.56f);
        float scale = MathF.Min(mw, mh) * 0.42f / range;
        float cosY = MathF.Cos(_mapYaw), sinY = MathF.Sin(_mapYaw);
        float cosP = MathF.Cos(_mapPitch), sinP = MathF.Sin(_mapPitch);
        var rightW = new Vector3(cosY, 0f, -sinY);
        var upW = Vector3.UnitY * cosP + new Vector3(sinY, 0f, cosY) * sinP;
        Vector2 ToMap(Vector3 rel) => ctr + scale * new Vector2(Vector3.Dot(rel, rightW), -Vector3.Dot(rel, upW));

        for (int ring = 1; ring <= 3; ring++)
        {
            float rr = scale * range * ring / 3f;
            // A horizontal circle seen at pitch p is flattened to sin p of its height.
            Ellipse(sb, ctr.X, ctr.Y, rr, rr * sinP, HoloDim, 40);
        }
        foreach (var axis in new[] { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitZ, -Vector3.UnitZ })
            Line(sb, ctr, ToMap(axis * range), 1f, HoloDim * 0.5f);

        for (int i = 0; i < _planets.Count; i++)
        {
            var rel = _planets[i].Pos - _pos;
            if (rel.LengthSquared() > range * range) continue;
            var at = ToMap(rel);
            var foot = ToMap(new Vector3(rel.X, 0f, rel.Z));
            bool inRange = i == _rangeIdx;
            var col = inRange ? InRangeOn : new Color(_planets[i].Color, 0.95f);
            Line(sb, foot, at, 1f, col * 0.5f);
            Dot(sb, foot.X, foot.Y, 2f, HoloDim);
            Disc(sb, _flat, at.X, at.Y, inRange ? 5f : 4f, col);
            if (_orbiting && i == _orbitIdx) Ellipse(sb, at.X, at.Y, 9f, 9f, Holo, 18);
            // Straight-line flight time at TimeScale: 30000 units → 600 s → "10M".
            double travel = rel.Length() * TimeScale / 60d;
            string label = travel < 90 ? $"{travel:0}M" : $"{travel / 60:0.0}H";
            Fonts.Draw(sb, PlanetLabel(i) + " " + label, (int)at.X + 7, (int)at.Y - 4, 1, col);
        }

        // The nose projected onto the chart plane. A nose pointing straight at the viewer has no
        // direction, so no arrow is drawn.
        var dir = new Vector2(Vector3.Dot(Forward, rightW), -Vector3.Dot(Forward, upW));
        if (dir.LengthSquared() > 0.0001f)
        {
            dir.Normalize();
            Line(sb, ctr, ctr + dir * 22f, 1.5f, Color.White);
        }
        Disc(sb, _flat, ctr.X, ctr.Y, 3f, Color.White);
        Fonts.Draw(sb, "ARROWS ROTATE   +/- ZOOM   M CLOSE", mx + 10, my + mh - 16, 1, HoloDim);
    }

    /// <summary>Wraps a star offset into the cube around the ship.</summary>
    private static float WrapAxis(double rel)
    {
        rel %= StarCube;
        if (rel < 0) rel += StarCube;
        return (float)(rel - StarCube / 2);
    }

    /// <summary>Perspective projection into the canopy view; false when the
    /// point is behind the near plane.</summary>
    private bool Project(Vector3 rel, Vector3 fwd, Vector3 right, Vector3 up,
        out float sx, out float sy, out float camZ)
    {
        camZ = Vector3.Dot(rel, fwd);
        sx = sy = 0f;
        if (camZ <= Near) return false;
        float x = Vector3.Dot(rel, right);
        float y = Vector3.Dot(rel, up);
        sx = ViewCx + x / camZ * Focal;
        sy = ViewCy - y / camZ * Focal;
        return true;
    }

    /// <summary>White disc texture with an anti-aliased rim; the sphere
    /// variant is lit from the upper left.</summary>
    private static Texture2D BakeDisc(GraphicsDevice gd, bool sphere)
    {
        int n = DiscPx;
        var px = new Color[n * n];
        float c = (n - 1) / 2f;
        var light = new Vector3(-0.5f, -0.55f, 0.67f);
        light.Normalize();
        for (int y = 0; y < n; y++)
            for (int x = 0; x < n; x++)
            {
                float u = (x - c) / c, v = (y - c) / c;
                float d2 = u * u + v * v;
                if (d2 > 1f) { px[y * n + x] = Color.Transparent; continue; }
                float edge = MathF.Min(1f, (1f - MathF.Sqrt(d2)) * 12f);
                float shade = 1f;
                if (sphere)
                {
                    float z = MathF.Sqrt(MathF.Max(0f, 1f - d2));
                    shade = Math.Clamp(Vector3.Dot(new Vector3(u, v, z), light), 0f, 1f);
                    shade = 0.22f + 0.78f * shade;
                }
                px[y * n + x] = new Color(shade, shade, shade, 1f) * edge;
            }
        var tex = new Texture2D(gd, n, n);
        tex.SetData(px);
        return tex;
    }

    private void Rect(SpriteBatch sb, int x, int y, int w, int h, Color c) =>
        sb.Draw(_pixel, new Rectangle(x, y, w, h), c);

    /// <summary>
    /// A square of side size centred on (x, y).
    /// </summary>
    private void Dot(SpriteBatch sb, float x, float y, float size, Color c) =>
        sb.Draw(_pixel, new Rectangle((int)(x - size / 2f), (int)(y - size / 2f), (int)size, (int)size), c);

    private void Disc(SpriteBatch sb, Texture2D disc, float cx, float cy, float r, Color c) =>
        sb.Draw(disc, new Rectangle((int)(cx - r), (int)(cy - r), (int)(2f * r), (int)(2f * r)), c);

    /// <summary>
    /// Stretches the 1x1 pixel to length by thickness and rotates it about its left-middle origin,
    /// so the stroke is centred on the line from a to b.
    /// </summary>
    private void Line(SpriteBatch sb, Vector2 a, Vector2 b, float thick, Color c)
    {
        var d = b - a;
        float len = d.Length();
        float angle = MathF.Atan2(d.Y, d.X);
        sb.Draw(_pixel, a, null, c, angle, new Vector2(0f, 0.5f), new Vector2(len, thick), SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Drawn as seg separate 2 px dots around the ellipse, not joined strokes.
    /// </summary>
    private void Ellipse(SpriteBatch sb, float cx, float cy, float rx, float ry, Color c, int seg = 40)
    {
        for (int i = 0; i < seg; i++)
        {
            float t = MathHelper.TwoPi * i / seg;
            Dot(sb, cx + MathF.Cos(t) * rx, cy + MathF.Sin(t) * ry, 2f, c);
        }
    }

    // === Landmarks ===

    private void BuildLandmarks()
    {
        _landmarks.Add(new Landmark {
            Dir = Vector3.Normalize(new Vector3(0.55f, 0.2f, 0.78f)),
            Parts = BuildGalaxy(new Color(255, 240, 205), new Color(150, 180, 235), 150f, 0.6f) });
        _landmarks.Add(new Landmark {
            Dir = Vector3.Normalize(new Vector3(-0.15f, 0.95f, 0.2f)),
            Parts = BuildNebula(new Color(208, 92, 165), new Color(120, 95, 205), 26f, 22) });
        _landmarks.Add(new Landmark {
            Dir = Vector3.Normalize(new Vector3(0.6f, -0.3f, -0.74f)),
            Parts = BuildCluster(new Color(200, 210, 235), 11f, 24) });
    }

    /// <summary>
    /// Culls landmarks whose centre is more than 90 px off the sides or the top, or below y 412.
    /// The dashboard, drawn later, covers the lower part.
    /// </summary>
    private void DrawLandmarks(SpriteBatch sb, Vector3 fwd, Vector3 right, Vector3 up)
    {
        foreach (var lm in _landmarks)
        {
            if (!Project(lm.Dir * LandmarkDist, fwd, right, up, out float sx, out float sy, out _)) continue;
            if (sx < -90f || sx > 890f || sy < -90f || sy > 412f) continue;
            foreach (var (dx, dy, r, c) in lm.Parts)
                Disc(sb, _flat, sx + dx, sy + dy, r, c);
        }
    }

    /// <summary>
    /// The square root spreads puffs evenly over the area, and the 0.15 floor leaves the centre
    /// thin. Puffs are squashed to 0.8 vertically and kept faint, with alpha from 0.12 to 0.26.
    /// </summary>
    private List<(float X, float Y, float R, Color C)> BuildNebula(Color a, Color b, float spread, int puffs)
    {
        var parts = new List<(float X, float Y, float R, Color C)>();
        for (int i = 0; i < puffs; i++)
        {
            float ang = MathHelper.TwoPi * (float)_rng.NextDouble();
            float dist = spread * (0.15f + 0.85f * (float)Math.Sqrt(_rng.NextDouble()));
            float x = MathF.Cos(ang) * dist;
            float y = MathF.Sin(ang) * dist * 0.8f;
            float r = 5f + 9f * (float)_rng.NextDouble();
            var c = Color.Lerp(a, b, (float)_rng.NextDouble());
            parts.Add((x, y, r, c * (0.12f + 0.14f * (float)_rng.NextDouble())));
        }
        return parts;
    }

    /// <summary>Two-armed spiral galaxy: a soft halo, a bright core, and arm
    /// dots that fade outward, tilted on screen.</summary>
    private List<(float X, float Y, float R, Color C)> BuildGalaxy(Color core, Color arm, float size, float tilt)
    {
        var parts = new List<(float X, float Y, float R, Color C)>();
        float ct = MathF.Cos(tilt), st = MathF.Sin(tilt);
        for (int i = 0; i < 5; i++)
            parts.Add((0f, 0f, size * (0.5f + 0.5f * (1f - i / 5f)), core * 0.05f));
        parts.Add((0f, 0f, size * 0.16f, core * 0.85f));
        parts.Add((0f, 0f, size * 0.1f, Color.White * 0.9f));
        int steps = Math.Max(46, (int)(size * 1.4f));
        float dotR = MathF.Max(1.7f, size * 0.022f);
        for (int armIdx = 0; armIdx < 2; armIdx++)
        {
            float phase = armIdx * MathHelper.Pi;
            for (int i = 0; i < steps; i++)
            {
                float f = (i + 1f) / steps;
                float t = phase + f * 5.2f;
                float rad = size * (0.12f + 0.9f * f);
                float x = MathF.Cos(t) * rad;
                float y = MathF.Sin(t) * rad * 0.42f;
                float jx = ((float)_rng.NextDouble() - 0.5f) * size * 0.04f;
                float jy = ((float)_rng.NextDouble() - 0.5f) * size * 0.04f;
                float px = x * ct - y * st + jx;
                float py = x * st + y * ct + jy;
                float fade = 1f - 0.55f * f;
                parts.Add((px, py, dotR, arm * (0.55f * fade)));
            }
        }
        return parts;
    }

    /// <summary>
    /// Squaring u pulls the stars toward the bright centre dot.
    /// </summary>
    private List<(float X, float Y, float R, Color C)> BuildCluster(Color c, float spread, int n)
    {
        var parts = new List<(float X, float Y, float R, Color C)> { (0f, 0f, 2.4f, c * 0.8f) };
        for (int i = 0; i < n; i++)
        {
            float ang = MathHelper.TwoPi * (float)_rng.NextDouble();
            float u = (float)_rng.NextDouble();
            float dist = spread * u * u;
            parts.Add((MathF.Cos(ang) * dist, MathF.Sin(ang) * dist, 1.5f, c * (0.4f + 0.5f * (float)_rng.NextDouble())));
        }
        return parts;
    }

    /// <summary>Four corner brackets around a planet.</summary>
    private void RangeBrackets(SpriteBatch sb, float cx, float cy, float r, Color color)
    {
        const float arm = 14f;
        foreach (var (sx, sy) in new[] { (-1f, -1f), (1f, -1f), (-1f, 1f), (1f, 1f) })
        {
            var corner = new Vector2(cx + sx * r, cy + sy * r);
            Line(sb, corner, corner - new Vector2(sx * arm, 0f), 2f, color);
            Line(sb, corner, corner - new Vector2(0f, sy * arm), 2f, color);
        }
    }

    /// <summary>
    /// Pos is the planet's position when it was logged, or the origin for a page whose name matched
    /// no planet.
    /// </summary>
    private class LogEntry
    {
        public string Name = "";
        public Vector3 Pos;
        public bool PageKnown;
    }

    private class Landmark
    {
        public Vector3 Dir;
        public List<(float X, float Y, float R, Color C)> Parts = new();
    }

    /// <summary>
    /// Landmark is set in the constructor for the five largest radii and makes the canopy draw keep
    /// a minimum size.
    /// </summary>
    private class SpacePlanet
    {
        public string Name = "";
        public Color Color;
        public Vector3 Pos;
        public float Radius;
        public Biome Biome;
        public bool Landmark;
    }

    /// <summary>
    /// None means no book is open. It also marks the shelf cover that has no book behind it.
    /// </summary>
    private enum BookId { None, PlanetLog, Critters, Schematics, Recipes, Notebook }
}
