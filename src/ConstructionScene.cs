/*
 * Runs one planet's colony screen. SetPlanet picks or creates that planet's colony and flags an
 * arrival; the next Update adds lumber for the hours since the colony's last stamp, notes the gain
 * and saves. Update then sends clicks to the zones Draw registered on the last frame, and keys to
 * the build menu (B, arrows, Enter) or to hiring (H). Build spends one carried token and appends a
 * building, so a building's place in the list is its plot. Every colony sits in one dictionary
 * keyed by planet name and is written to colonies.sav, one line each.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

/// <summary>
/// A planet's colony, opened from orbit. Building tokens carried aboard become buildings on the
/// planet's plots; farms give bunkrooms for recruits (Housing); lumber mills fill their reservoir on
/// the clock, also while the pilot is away (Lumber). Every colony is kept in colonies.sav.
/// </summary>
public class ConstructionScene
{
    /// <summary>
    /// W and H are the unscaled screen that every drawing and click coordinate uses; Plots caps the
    /// buildings, laid out four to a row.
    /// </summary>
    private const int W = 800, H = 480, Plots = 8;
    /// <summary>
    /// This order is the build menu's order; TokensHeld keeps only the kinds the pilot carries.
    /// </summary>
    public static readonly Good[] BuildingTokens =
        { Good.BaseToken, Good.FarmToken, Good.LumberMillToken, Good.MercuryRefineryToken, Good.DefenseFortToken, Good.BridgeToken };

    private static readonly Color Gold = new(245, 206, 110), Ink = new(225, 232, 240), Dim = new(140, 150, 168), Panel = new(16, 20, 28);

    /// <summary>One planet's colony as it is saved.</summary>
    public class Colony
    {
        public string Planet = "";
        public readonly List<Good> Buildings = new();
        public int Population;
        public float Lumber;
        /// <summary>
        /// Zero means never stamped, so the first arrival counts no hours of lumber.
        /// </summary>
        public long LastUtcTicks;
        public int Count(Good token) => Buildings.Count(b => b == token);
    }

    private readonly Texture2D _pixel;
    private readonly Player _player;
    /// <summary>
    /// Names compare ignoring case, so two spellings differing only in case share one colony.
    /// </summary>
    private readonly Dictionary<string, Colony> _colonies = new(StringComparer.OrdinalIgnoreCase);
    private PlanetProfile _planet;
    private Colony _colony;
    private bool _arrived;
    /// <summary>
    /// The lumber the last arrival added, shown in the panel until the next arrival.
    /// </summary>
    private float _gained;
    private int _menuSel;
    private string _note = "";
    private float _noteT;
    /// <summary>
    /// Rebuilt by every Draw, so a click in Update acts on the zones of the frame last drawn.
    /// </summary>
    private readonly List<(Rectangle Zone, Action Act)> _hot = new();

    public bool BuildMenuOpen { get; private set; }

    private static string SavePath => Path.Combine(AppContext.BaseDirectory, "colonies.sav");

    public ConstructionScene(GraphicsDevice gd, Texture2D pixel, Player player)
    {
        _pixel = pixel;
        _player = player;
        Load();
    }

    /// <summary>Shows this planet's colony next; the lumber is counted when the scene runs.</summary>
    public void SetPlanet(PlanetProfile planet)
    {
        if (planet == null) return;
        _planet = planet;
        // A new colony goes into the dictionary at once, so the next save writes it even with
        // nothing built.
        if (!_colonies.TryGetValue(planet.Name, out _colony))
            _colonies[planet.Name] = _colony = new Colony { Planet = planet.Name };
        // The lumber is counted on the next Update, not here.
        _arrived = true;
        BuildMenuOpen = false;
    }

    /// <summary>Tokens of a kind the pilot carries: in the backpack and the ship's hold.</summary>
    private int Carried(Good token) => _player.Backpack.Count(token) + _player.Ship.Count(token);

    private List<Good> TokensHeld() => BuildingTokens.Where(t => Carried(t) > 0).ToList();

    public void Update(float dt, KeyboardState kb, KeyboardState prevKb, MouseState mouse, MouseState prevMouse, int scale)
    {
        // Nothing happens until SetPlanet has chosen a colony.
        if (_colony == null) return;
        bool JP(Keys k) => kb.IsKeyDown(k) && prevKb.IsKeyUp(k);
        if (_noteT > 0f) _noteT -= dt;
        if (_arrived)
        {
            _arrived = false;
            var now = DateTime.UtcNow;
            // Hours since the last stamp; for instance a stamp three hours old with two mills
            // passes 3.0 and 2 to Lumber.Accrue.
            double hours = _colony.LastUtcTicks > 0 ? (now - new DateTime(_colony.LastUtcTicks, DateTimeKind.Utc)).TotalHours : 0;
            float before = _colony.Lumber;
            _colony.Lumber = Lumber.Accrue(before, hours, _colony.Count(Good.LumberMillToken));
            _gained = _colony.Lumber - before;
            // Stamping now keeps the same hours from being counted again on the next visit.
            _colony.LastUtcTicks = now.Ticks;
            Save();
        }

        // A click is a press on this frame after a release on the last one.
        bool click = mouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton == ButtonState.Released;
        if (click)
        {
            // Window pixels are divided by the scale to land in the same units as the zones.
            var m = new Point(mouse.X / scale, mouse.Y / scale);
            // The first zone hit acts and Update returns, so the click is not also read as keys
            // this frame.
            foreach (var (zone, act) in _hot)
                if (zone.Contains(m)) { act(); return; }
        }

        if (BuildMenuOpen)
        {
            // Counted afresh each frame, as building can empty a kind from the list.
            var held = TokensHeld();
            if (JP(Keys.Escape) || JP(Keys.B)) BuildMenuOpen = false;
            else if (held.Count > 0)
            {
                // The choice wraps: with three tokens Down from row 2 goes to row 0, and Up from
                // row 0 goes to row 2.
                if (JP(Keys.Down)) _menuSel = (_menuSel + 1) % held.Count;
                if (JP(Keys.Up)) _menuSel = (_menuSel - 1 + held.Count) % held.Count;
                // The clamp covers a choice left beyond the end when the list has shrunk.
                if (JP(Keys.Enter)) Build(held[Math.Clamp(_menuSel, 0, held.Count - 1)]);
            }
            // While the menu is open H and B are not read as hire and open.
            return;
        }
        if (JP(Keys.B)) { BuildMenuOpen = true; _menuSel = 0; }
        if (JP(Keys.H)) Hire();
    }

    /// <summary>Uses up one carried token and raises its building on a free plot.</summary>
    private void Build(Good token)
    {
        // Plots are checked before a token is spent, so a full colony loses nothing.
        if (_colony.Buildings.Count >= Plots) { Flash("NO FREE PLOT"); return; }
        // The backpack pays first; the ship's hold is tried only if the backpack has none.
        if (!_player.Backpack.Remove(token, 1) && !_player.Ship.Remove(token, 1)) { Flash("NO " + Trade.Label(token)); return; }
        // A mill's reservoir starts filling from the day it is built.
        if (token == Good.LumberMillToken && _colony.Count(Good.LumberMillToken) == 0) _colony.LastUtcTicks = DateTime.UtcNow.Ticks;
        // Appended last, so the building takes the first free plot.
        _colony.Buildings.Add(token);
        BuildMenuOpen = false;
        // Both the player and the colonies are saved, as the token left one and the building
        // joined the other.
        _player.Save();
        Save();
        Flash("BUILT " + BuildingName(token));
    }

    private void Hire()
    {
        // Which message shows depends only on whether any farm stands.
        if (!Housing.CanHire(_colony.Population, _colony.Count(Good.FarmToken)))
        {
            Flash(_colony.Count(Good.FarmToken) == 0 ? "NO BUNKS: BUILD A FARM" : "BUNKS FULL: BUILD ANOTHER FARM");
            return;
        }
        _colony.Population++;
        Save();
        Flash("RECRUIT HIRED");
    }

    /// <summary>
    /// Shown for 2.5 seconds, counted down by dt in Update.
    /// </summary>
    private void Flash(string m) { _note = m; _noteT = 2.5f; }

    private static string BuildingName(Good token)
    {
        string label = Trade.Label(token);
        // A label ending in " TOKEN" loses those six characters: "FARM TOKEN" would show as
        // "FARM".
        return label.EndsWith(" TOKEN") ? label[..^6] : label;
    }

    // ---------------------------------------------------------------- saving

    private void Save()
    {
        var inv = CultureInfo.InvariantCulture;
        // One line per colony: planet | building names joined by commas | population | lumber in
        // round-trip form | ticks of the last stamp.
        var lines = _colonies.Values.Select(c => string.Join("|", c.Planet, string.Join(",", c.Buildings),
            c.Population.ToString(inv), c.Lumber.ToString("R", inv), c.LastUtcTicks.ToString(inv)));
        // A failed write is ignored and the colonies stay as they are in memory.
        try { File.WriteAllLines(SavePath, lines); }
        catch (IOException) { }
    }

    private void Load()
    {
        try
        {
            if (!File.Exists(SavePath)) return;
            var inv = CultureInfo.InvariantCulture;
            foreach (var line in File.ReadAllLines(SavePath))
            {
                var f = line.Split('|');
                // Lines without exactly five fields are skipped.
                if (f.Length != 5) continue;
                var c = new Colony
                {
                    Planet = f[0], Population = int.Parse(f[2], inv), Lumber = float.Parse(f[3], inv), LastUtcTicks = long.Parse(f[4], inv),
                };
                // Empty entries are dropped, so a colony with no buildings reads back empty; names
                // that are not a Good are left out.
                foreach (var b in f[1].Split(',', StringSplitOptions.RemoveEmptyEntries))
                    if (Enum.TryParse(b, out Good g)) c.Buildings.Add(g);
                // A later line for the same planet replaces an earlier one.
                _colonies[c.Planet] = c;
            }
        }
        catch (Exception e) when (e is IOException or FormatException or OverflowException) { }
    }

    // ---------------------------------------------------------------- drawing

    /// <summary>Drawn on the window at <paramref name="scale"/>, after the 800x480 screen is blown up.</summary>
    public void Draw(SpriteBatch sb, int scale)
    {
        if (_colony == null) return;
        // Emptied every frame, and the buttons below register their zones again.
        _hot.Clear();
        sb.Begin(samplerState: SamplerState.PointClamp);
        // Every shape goes through R, which multiplies unscaled coordinates by the scale.
        void R(int x, int y, int w, int h, Color c) => sb.Draw(_pixel, new Rectangle(x * scale, y * scale, w * scale, h * scale), c);
        void T(string s, int x, int y, int sc, Color c) => PixelText.Draw(R, s, x, y, sc, c);

        // _planet is set alongside _colony in SetPlanet, so it is there whenever this runs.
        var (sky, ground) = Palette(_planet.Biome);
        // Four hundred one-pixel rows, fading the sky toward black by up to 60% at the horizon.
        for (int y = 0; y < 400; y++) R(0, y, W, 1, Color.Lerp(sky, Color.Black, 0.6f * y / 400f));
        R(0, 400, W, 80, ground);
        R(0, 400, W, 3, Color.Lerp(ground, Color.White, 0.25f));
        T("COLONY: " + _planet.Name, 24, 16, 3, Gold);
        if (_noteT > 0f) T(_note, 24, 44, 2, Gold);

        for (int i = 0; i < Plots; i++)
        {
            // Column from i % 4, row from i / 4: plot 5 sits at x = 220, y = 232.
            int x = 30 + i % 4 * 190, y = 70 + i / 4 * 162, w = 170, h = 150;
            if (i < _colony.Buildings.Count) DrawBuilding(R, _colony.Buildings[i], x, y, w, h);
            else
            {
                R(x, y, w, h, Color.Black * 0.25f);
                R(x, y, w, 2, Dim * 0.5f); R(x, y + h - 2, w, 2, Dim * 0.5f);
                T("FREE PLOT", x + (w - PixelText.Width("FREE PLOT", 1)) / 2, y + h / 2 - 2, 1, Dim);
            }
        }

        int farms = _colony.Count(Good.FarmToken), mills = _colony.Count(Good.LumberMillToken);
        R(0, 404, W, 76, Panel * 0.85f);
        T($"BUNKS {_colony.Population}/{Housing.Capacity(farms)}", 24, 414, 2, Ink);
        // Draws the button and registers its zone, so hiring works by click as well as by H.
        Button(R, T, new Rectangle(190, 410, 96, 20), "H  HIRE", Hire);
        T(mills > 0 ? $"LUMBER {(int)_colony.Lumber}/{(int)Lumber.BufferCap(mills)}  +{(int)_gained} SINCE LAST VISIT" : "LUMBER: NO MILL YET",
            310, 414, 2, Ink);
        Button(R, T, new Rectangle(24, 442, 110, 22), "B  BUILD", () => { BuildMenuOpen = true; _menuSel = 0; });
        T("ESC  BACK TO THE COCKPIT", 160, 448, 1, Dim);
        // Drawn last so it covers the screen.
        if (BuildMenuOpen) DrawBuildMenu(R, T);
        sb.End();
    }

    private void Button(Action<int, int, int, int, Color> r, Action<string, int, int, int, Color> t, Rectangle z, string label, Action act)
    {
        r(z.X, z.Y, z.Width, z.Height, new Color(52, 104, 68));
        r(z.X, z.Y, z.Width, 2, new Color(120, 200, 150));
        t(label, z.X + 8, z.Y + (z.Height - 10) / 2, 2, Color.White);
        // The zone is kept in unscaled units, as Update compares it with the divided mouse
        // position.
        _hot.Add((z, act));
    }

    private void DrawBuildMenu(Action<int, int, int, int, Color> r, Action<string, int, int, int, Color> t)
    {
        // Clearing here drops the panel buttons, so only the menu's rows take clicks while it is
        // open.
        _hot.Clear();
        r(0, 0, W, H, Color.Black * 0.6f);
        int x = 170, y = 90, w = 460, h = 290;
        r(x - 2, y - 2, w + 4, h + 4, new Color(96, 116, 148));
        r(x, y, w, h, Panel);
        t("BUILD", x + 16, y + 14, 3, Gold);
        var held = TokensHeld();
        if (held.Count == 0)
        {
            t("NO BUILDING TOKENS ABOARD.", x + 16, y + 60, 2, Ink);
            t("CRAFT THEM AT THE CORE WORKBENCH", x + 16, y + 90, 2, Dim);
            t("FROM BLUEPRINTS, OR FIND THEM", x + 16, y + 110, 2, Dim);
            t("AS PRIZES ON PLANET SURFACES.", x + 16, y + 130, 2, Dim);
        }
        for (int i = 0; i < held.Count; i++)
        {
            var zone = new Rectangle(x + 12, y + 52 + i * 30, w - 24, 26);
            if (i == _menuSel) r(zone.X, zone.Y, zone.Width, zone.Height, new Color(52, 104, 68));
            t(BuildingName(held[i]), zone.X + 8, zone.Y + 8, 2, Ink);
            string n = "x" + Carried(held[i]);
            t(n, zone.Right - 8 - PixelText.Width(n, 2), zone.Y + 8, 2, Dim);
            // A copy per row, so each click action keeps its own token instead of the loop index.
            var token = held[i];
            _hot.Add((zone, () => Build(token)));
        }
        t("UP/DN  ENTER BUILD    ESC CLOSE", x + 16, y + h - 20, 1, Dim);
    }

    private static (Color Sky, Color Ground) Palette(Biome b) => b switch
    {
        Biome.Lush => (new Color(70, 120, 150), new Color(60, 96, 52)),
        Biome.Volcanic => (new Color(90, 40, 30), new Color(70, 40, 36)),
        Biome.Ocean => (new Color(40, 80, 130), new Color(56, 86, 120)),
        Biome.Alien => (new Color(70, 50, 100), new Color(84, 60, 110)),
        _ => (new Color(80, 78, 96), new Color(92, 86, 80)),
    };

    // Farms and mills have art of their own; the other buildings stand behind the placeholder frame.
    private static void DrawBuilding(Action<int, int, int, int, Color> r, Good token, int x, int y, int w, int h)
    {
        string name = BuildingName(token);
        if (token == Good.FarmToken)
        {
            r(x, y + h - 40, w, 40, new Color(110, 84, 52));
            for (int row = 0; row < 4; row++) r(x + 6, y + h - 34 + row * 9, w - 12, 4, new Color(120, 190, 90));
            r(x + 24, y + 40, 70, 70, new Color(168, 56, 44));
            ArtKit.FillQuad(r, y + 14, y + 40, x + 59, x + 59, x + 18, x + 100, new Color(120, 40, 32), new Color(150, 50, 40));
            r(x + 48, y + 76, 22, 34, new Color(80, 30, 24));
            r(x + 112, y + 30, 30, 80, new Color(180, 180, 170));
            ArtKit.FillEllipse(r, x + 127, y + 30, 15, 8, new Color(150, 150, 140));
        }
        else if (token == Good.LumberMillToken)
        {
            r(x + 10, y + 50, 100, 60, new Color(120, 86, 56));
            ArtKit.FillQuad(r, y + 26, y + 50, x + 60, x + 60, x + 4, x + 116, new Color(86, 60, 40), new Color(104, 74, 48));
            ArtKit.FillCircle(r, x + 60, y + 80, 18, new Color(170, 176, 186));
            ArtKit.FillCircle(r, x + 60, y + 80, 5, new Color(80, 84, 92));
            for (int k = 0; k < 4; k++) r(x + 116, y + h - 18 - k * 12, 48, 10, k % 2 == 0 ? new Color(140, 100, 60) : new Color(120, 84, 50));
        }
        else RoomArt.DrawComingSoon(r, x, y, w, h);
        // The name is centred ten units above the plot.
        PixelText.Draw(r, name, x + (w - PixelText.Width(name, 1)) / 2, y - 10, 1, Gold);
    }
}
