/*
 * Runs a scene in three stages: timed intro fades over a desert vista and title, an interactive
 * canteen menu, and a leaving fade. Update returns true once that fade ends. The phase, panel,
 * selection, drag-screen and overlay fields decide which layer takes input and which is drawn.
 * Draw rebuilds the click hotspots and the auction no-close rectangles every frame, and Update
 * tests clicks against them, so Draw has to run between Updates for clicks to land. Drag screens
 * are handed to InventoryScreen with panel lists built per frame. Auction trades go through
 * IAuctionService, and the player is saved after each successful trade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

/// <summary>
/// The merchant encounter as a play scene (vista → title → the village canteen → leave). The venue is the Calrachus
/// village canteen, and the merchant Olm is a bartender: the canteen is the MAIN MENU — bar, auction house,
/// workshop, leave. The bar panel talks to Olm, the auction house opens the auction board, the workshop room leads
/// to the crafting bench and the storage shed.
/// </summary>
public class MerchantScene
{
    /// <summary>
    /// Virtual resolution. Every layout number, and the mouse position after it is divided by the
    /// window scale, is in this 800×480 space.
    /// </summary>
    private const int W = 800, H = 480;

    private readonly Texture2D _pixel;
    /// <summary>
    /// Two baked frames of the keeper sprite, played by _idle as a looping animation.
    /// </summary>
    private readonly Texture2D[] _keeper;
    private readonly Animation _idle;

    /// <summary>
    /// Current stage of the visit. Update moves through the timed stages in the enum's declaration
    /// order.
    /// </summary>
    private Phase _phase;
    /// <summary>
    /// Seconds spent in the current timed phase. When a phase ends, the overshoot carries into the
    /// next phase instead of being dropped.
    /// </summary>
    private float _timer;
    private Panel _panel;
    /// <summary>
    /// In the Root panel this is the highlighted tab index; in Talk it is the highlighted opener
    /// index. Both arrays have four entries, so a value stays in range when the panel switches.
    /// </summary>
    private int _sel;
    /// <summary>
    /// Count of reply characters revealed. It grows at 45 per second while a reply is showing and
    /// is reset to zero by each new ask.
    /// </summary>
    private float _reveal;
    /// <summary>
    /// Seconds left for the flashed heading note; the note is drawn only while this is positive.
    /// </summary>
    private float _noteT;
    /// <summary>
    /// Seconds since the scene was built, never reset. It drives the leave-panel art and the
    /// search-box caret blink.
    /// </summary>
    private float _artT;
    private readonly Player _player;
    private IAuctionService _auction;

    // The inventory screen drives the drag screens (core inventory, auction board) over the canteen.
    private readonly InventoryScreen _inv;
    private DragScreen _drag = DragScreen.None;       // the drag screen open over the canteen
    private bool _buildPrompt;             // "sit down and build?" gate before the workbench
    private bool _craftOpen;               // the two-panel crafting screen
    private Vector2 _mouse;                // mouse in virtual coords, for the console hotspots

    /// <summary>
    /// Tab indices follow the RootItems order, so _sel can be passed straight to ActivateTab.
    /// </summary>
    private const int TabBar = 0, TabAuction = 1, TabWorkshop = 2, TabLeave = 3;
    // Nav bar on the left, content panel on the right.
    private const int MX = 16, MY = 46, MW = 160, MH = 420;
    /// <summary>
    /// The content panel starts at MX + MW + 16 = 192 and shares the nav bar's top and height, so
    /// both end at y 466.
    /// </summary>
    private const int PX = 192, PY = 46, PW = 592, PH = 420;

    /// <summary>Replaces the auction service the auction house reads and trades through.</summary>
    public void SetAuction(IAuctionService auction)
    {
        // Later calls from Enter, the auction board and the trade callbacks use this service.
        _auction = auction;
    }

    private readonly Animator _anim = new Animator();
    private string _input = "";
    private string _lastAsked = "";
    private string _note = "";
    /// <summary>
    /// Holds the ask in flight. Its State decides whether DrawTalk shows thinking dots, the
    /// typewriter reply, or the idle line.
    /// </summary>
    private readonly Bartender _bar = new Bartender();
    /// <summary>
    /// Uppercased search text of at most 24 characters. It filters the BUY panel and sets its
    /// title.
    /// </summary>
    private string _auctionQuery = "";
    // Screen rects where a click does not close the auction board: the search box and the board's panels.
    private readonly List<Rectangle> _auctionNoCloseRects = new List<Rectangle>();
    /// <summary>
    /// Stock with unbounded capacity and no slot positions, filled once in the constructor.
    /// </summary>
    private readonly Inventory _merchantStock = new Inventory(int.MaxValue, positional: false);
    /// <summary>
    /// -1 means no recipe is chosen. DrawCraftScreen also bounds-checks it against the current
    /// recipe list.
    /// </summary>
    private int _craftSel = -1;

    /// <summary>
    /// Click targets rebuilt by each draw. RunHot fires only the first zone containing the cursor,
    /// so a zone added earlier wins where zones overlap.
    /// </summary>
    private readonly List<(Rectangle Zone, System.Action Act)> _hot = new();

    public MerchantScene(GraphicsDevice gd, Texture2D pixel, Player player, IAuctionService auction)
    {
        _pixel = pixel;
        _player = player;
        _auction = auction;
        _inv = new InventoryScreen(pixel, player);
        // Stock is filled once per scene object. Enter does not refill it.
        _merchantStock.Add(Good.Water, 20);
        _merchantStock.Add(Good.Grain, 10);
        _merchantStock.Add(Good.Cloth, 6);
        // Both frames are baked with the same palette, so they differ only in their pixel rows.
        _keeper = new[] { PixelArt.Bake(gd, KeeperA, KeeperPal), PixelArt.Bake(gd, KeeperB, KeeperPal) };
        _idle = new Animation(_keeper, 0.5f, loop: true);
    }

    public void Enter()
    {
        // The auction service is ticked with the current UTC time before any listing is read this
        // visit.
        _auction.Tick(DateTime.UtcNow);
        // Every visit replays from the vista fade and lands on the BAR tab.
        _phase = Phase.VistaIn; _timer = 0; _panel = Panel.Root; _sel = 0;
        _drag = DragScreen.None;
        _input = ""; _lastAsked = ""; _reveal = 0f; _note = ""; _noteT = 0f;
        // Closes any drag state left on the inventory screen from the last visit.
        _inv.Close();
        _bar.Reset();
        _anim.Play(_idle);
    }

    // Typing lands here. Two callers share it: the Olm talk panel, and the auction board's LISTING SEARCH.
    // CapturingText gates both: the inventory screen takes the stream while it is typing.
    public void OnTextInput(char c)
    {
        if (_inv.CapturingText) return;
        // The auction board's search box takes typing before the talk panel does.
        if (_phase == Phase.Interactive && _drag == DragScreen.Auction)
        {
            if (c == '\b')
            {
                // Backspace drops the last character; on an empty query it does nothing.
                if (_auctionQuery.Length > 0) _auctionQuery = _auctionQuery[..^1];
            }
            else if (char.IsLetterOrDigit(c) || c == ' ')
            {
                // One printable at a time, capped at the box.
                if (_auctionQuery.Length < 24) _auctionQuery += char.ToUpperInvariant(c).ToString();
            }
            return;
        }
        // Talk typing is only accepted once the menu is live and the talk panel is open.
        if (_phase != Phase.Interactive || _panel != Panel.Talk) return;
        if (c == '\b')
        {
            if (_input.Length > 0) _input = _input[..^1];
            else _panel = Panel.Root;   // backspace on an empty box backs out to the canteen menu
            return;
        }
        if (c is '\r' or '\n') return;  // Enter asks via the keyboard path; don't double-send
        // Control characters are dropped, and input stops at 80 characters.
        if (!char.IsControl(c) && _input.Length < 80) _input += c;
    }

    /// <summary>A drag screen, the crafting screen or the build prompt is open.</summary>
    public bool AnyPanelOpen => _drag != DragScreen.None || _craftOpen || _buildPrompt;

    /// <summary>Walk out: starts the leaving fade.</summary>
    public void RequestLeave()
    {
        _phase = Phase.Leaving; _timer = 0;
    }

    public bool Update(float dt, KeyboardState kb, KeyboardState prev, MouseState mouse, MouseState prevMouse, int scale)
    {
        // Edge test: true only on the frame a key goes from up to down, so holding a key fires
        // once.
        bool JP(Keys k) => kb.IsKeyDown(k) && prev.IsKeyUp(k);
        _anim.Update(dt);       // Olm's idle pose cycle
        _artT += dt;
        if (_noteT > 0) _noteT -= dt;
        // Window pixels become virtual pixels. At scale 2, a mouse at (400, 300) maps to (200,
        // 150).
        _mouse = new Vector2(mouse.X / (float)scale, mouse.Y / (float)scale);
        // A click is the press edge of the left button, not the button being held.
        bool click = mouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton == ButtonState.Released;

        // Timed intro phases. Enter or a click skips straight to the interactive menu.
        if (_phase != Phase.Interactive && _phase != Phase.Leaving)
        {
            _timer += dt;
            if (JP(Keys.Enter) || click) { _phase = Phase.Interactive; _panel = Panel.Root; _sel = 0; return false; }
            // Example: in VistaIn (1.2 s) with _timer at 1.18, dt 0.05 makes 1.23, so _timer
            // becomes 0.03 and the phase becomes TitleIn. BarIn advances to Interactive the same
            // way.
            if (_timer >= Dur[_phase]) { _timer -= Dur[_phase]; _phase++; }
            return false;
        }
        if (_phase == Phase.Leaving)
        {
            _timer += dt;
            // The true result tells the caller the leaving fade has finished and the scene is
            // done.
            return _timer >= Dur[Phase.Leaving];
        }

        // Typewriter speed is 45 characters per second, and only while a reply is showing.
        if (_bar.State == Bartender.Status.Replied) _reveal += dt * 45f;   // typewriter for Olm's reply

        // An open drag screen takes all input; the menu below it gets none.
        if (_drag != DragScreen.None)
        {
            if (_drag == DragScreen.Auction)
            {
                // Esc, or a click away from the board's panels and search box, closes the auction board
                // unless the inventory screen is busy.
                if (!_inv.Busy && (JP(Keys.Escape) || click && !OverAuctionNoClose()))
                {
                    _drag = DragScreen.None;
                    _inv.Close();
                    return false;
                }
            }
            else if (JP(Keys.I) || JP(Keys.Back) || JP(Keys.Escape))
            {
                _drag = DragScreen.None;
                _inv.Close();
                return false;
            }
            // While a drag screen is open, the inventory screen handles the mouse.
            _inv.Update(mouse, prevMouse, scale, dt);
            return false;
        }

        if (_craftOpen || _buildPrompt)
        {
            if (JP(Keys.Escape) || JP(Keys.Back))
            {
                // Esc or Backspace closes whichever overlay is open. Yes in the prompt clears the
                // prompt flag, so at most one is set through the prompt.
                if (_craftOpen) _craftOpen = false;
                else _buildPrompt = false;
            }
            // DrawMenu rebuilt _hot with only the overlay's zones, so a click cannot reach the
            // menu underneath.
            if (click) RunHot();
            return false;
        }

        // I opens the core inventory from the menu.
        if (_panel != Panel.Talk && JP(Keys.I)) { _drag = DragScreen.CoreInv; return false; }

        // Clicks run before keys, so a click and an Enter on the same frame act on the state the
        // click left.
        if (click) RunHot();   // menu / ask / back / drag targets

        if (_panel == Panel.Talk) HandleTalk(JP);
        else HandleNav(JP);
        return false;
    }

    private void ActivateTab(int i)
    {
        // TabWorkshop has no case: Enter on it leaves the tab selected, and its room is reached by
        // clicking inside the panel.
        switch (i)
        {
            case TabBar: _panel = Panel.Talk; _sel = 0; break;            // straight to asking Olm
            case TabAuction: _drag = DragScreen.Auction; break;           // the auction board
            case TabLeave: RequestLeave(); break;                         // walk out
        }
    }

    // Run the hotspot under the cursor (console screens only).
    private void RunHot()
    {
        foreach (var (Zone, Act) in _hot)
        {
            // The hotspot list comes from the last draw, so a zone must have been drawn to be
            // clickable.
            if (Zone.Contains((int)_mouse.X, (int)_mouse.Y)) { Act(); return; }
        }
    }

    private void SendAsk(string text)
    {
        // A new question is ignored while Olm is still answering, or if it is blank.
        if (_bar.Busy || string.IsNullOrWhiteSpace(text)) return;
        // The previous reply's reveal restarts at zero for the new reply.
        _lastAsked = text; _input = ""; _reveal = 0f;
        _bar.Talk(text);
    }

    // Transient one-line note in the menu heading (build results).
    private void Flash(string msg) { _note = msg; _noteT = 2.5f; }

    private void HandleNav(System.Func<Keys, bool> JP)
    {
        // Wraps both ways. Up from 0 gives (0 - 1 + 4) % 4 = 3, the LEAVE tab.
        if (JP(Keys.Down)) _sel = (_sel + 1) % RootItems.Length;
        if (JP(Keys.Up)) _sel = (_sel - 1 + RootItems.Length) % RootItems.Length;
        if (JP(Keys.Enter)) ActivateTab(_sel);
    }

    private void HandleTalk(System.Func<Keys, bool> JP)
    {
        if (JP(Keys.Down)) _sel = (_sel + 1) % Openers.Length;
        if (JP(Keys.Up)) _sel = (_sel - 1 + Openers.Length) % Openers.Length;
        // Typed text wins over the highlighted opener. With a blank box, Enter sends
        // Openers[_sel].
        if (JP(Keys.Enter))
            SendAsk(_input.Trim().Length > 0 ? _input.Trim() : Openers[_sel]);
    }

    // ======================================================== RENDERING

    public void Draw(SpriteBatch sb)
    {
        // Point sampling keeps the scaled pixel art and blocky fonts sharp.
        sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null);
        DrawScene(sb);
        sb.End();
    }

    /// <summary>
    /// Greedy word wrap. "AB CD EF" at 5 gives "AB CD" (exactly 5) and then "EF". A word longer
    /// than maxChars stays whole on its own line.
    /// </summary>
    private static List<string> Wrap(string text, int maxChars)
    {
        var lines = new List<string>();
        if (string.IsNullOrWhiteSpace(text)) return lines;
        var cur = "";
        // Empty entries are dropped, so runs of spaces collapse into single breaks.
        foreach (string w in text.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
        {
            if (cur.Length == 0) cur = w;
            else if (cur.Length + 1 + w.Length <= maxChars) cur += " " + w;
            else { lines.Add(cur); cur = w; }
        }
        if (cur.Length > 0) lines.Add(cur);
        return lines;
    }

    // ----- per-phase durations (title/vista pacing) -----
    private static readonly Dictionary<Phase, float> Dur = new()
    {
        [Phase.VistaIn] = 1.2f, [Phase.TitleIn] = 0.8f, [Phase.TitleHold] = 1.6f,
        [Phase.TitleOut] = 0.8f, [Phase.VistaOut] = 0.6f, [Phase.BarIn] = 0.8f, [Phase.Leaving] = 0.8f
    };
    /// <summary>
    /// Order must match TabBar through TabLeave.
    /// </summary>
    private static readonly string[] RootItems = { "BAR", "AUCTION HOUSE", "WORK SHOP", "LEAVE" };
    /// <summary>
    /// Canned questions. The talk panel highlights them by _sel and sends one on click or Enter.
    /// </summary>
    private static readonly string[] Openers =
    {
        "WHAT IS THIS PLACE?",
        "ANY RUMORS FROM THE LANES?",
        "WHAT ARE YOU POURING?",
        "WHO RUNS CALRACHUS?",
    };

    // ----- palette (desert) -----
    private static readonly Color SkyTop = new(54, 38, 78), SkyLow = new(232, 138, 66), Sun = new(255, 224, 158);
    private static readonly Color Dune1 = new(186, 134, 84), Dune2 = new(150, 104, 64), Dune3 = new(104, 74, 50), FgDune = new(58, 42, 30);
    private static readonly Color Build = new(48, 36, 34), WinLit = new(255, 198, 110);
    private static readonly Color CounterHi = new(132, 92, 58);      // trim for the main-menu panels
    private static readonly Color Ink = new(238, 224, 196), InkDim = new(150, 132, 104), Gold = new(245, 206, 110), SelBg = new(120, 80, 40);

    /// <summary>
    /// Maps each sprite character to a color for PixelArt.Bake.
    /// </summary>
    private static readonly Dictionary<char, Color> KeeperPal = new()
    {
        ['K'] = new Color(40, 32, 28), ['S'] = new Color(210, 170, 130), ['B'] = new Color(186, 186, 186),
        ['R'] = new Color(220, 205, 170), ['V'] = new Color(40, 92, 92), ['G'] = new Color(150, 220, 235),
    };
    /// <summary>
    /// Idle frame A of the keeper sprite: 16 rows of 12 characters.
    /// </summary>
    private static readonly string[] KeeperA =
    {
        "...KKKKKK...",
        "..KKKKKKKK..",
        "..KSSSSSSK..",
        "..KSSSSSSK..",
        "..KSBBBBSK..",
        "...SBBBBS...",
        "...RRRRRR...",
        "..RRVVVVRR..",
        ".RRRVVVVRRR.",
        ".R.RVVVVR.R.",
        ".R.RVVVVR.R.",
        "...RVVVVR...",
        "...RRRRRR...",
        "...R....R...",
        "...R....R...",
        "..RR....RR..",
    };
    /// <summary>
    /// Frame B matches frame A except on the left side of rows 6, 7, 9 and 10 (counting from 0),
    /// where 'G' cells take the place of the arm.
    /// </summary>
    private static readonly string[] KeeperB =
    {
        "...KKKKKK...",
        "..KKKKKKKK..",
        "..KSSSSSSK..",
        "..KSSSSSSK..",
        "..KSBBBBSK..",
        "...SBBBBS...",
        ".G.RRRRRR...",
        ".GRRVVVVRR..",
        ".RRRVVVVRRR.",
        "...RVVVVR.R.",
        "...RVVVVR.R.",
        "...RVVVVR...",
        "...RRRRRR...",
        "...R....R...",
        "...R....R...",
        "..RR....RR..",
    };

    private void DrawScene(SpriteBatch sb)
    {
        // Phase progress from 0 to 1. Phases without a duration use 1, which only protects the
        // division.
        float t = System.Math.Clamp(_timer / Dur.GetValueOrDefault(_phase, 1f), 0f, 1f);
        // Relies on the Phase declaration order: BarIn, Interactive and Leaving draw the bar
        // backdrop, and the earlier phases draw the vista.
        if (_phase >= Phase.BarIn) DrawBar(sb);
        else DrawVista(sb);
        if (_phase == Phase.TitleIn || _phase == Phase.TitleHold || _phase == Phase.TitleOut)
        {
            // The title fades in over TitleIn, stays solid through TitleHold, and fades out over
            // TitleOut.
            float a = _phase == Phase.TitleIn ? t : _phase == Phase.TitleOut ? 1f - t : 1f;
            DrawTitle(sb, a);
        }
        if (_phase == Phase.Interactive)
        {
            if (_drag == DragScreen.CoreInv) _inv.Draw(sb, CoreInvPanels(), "INVENTORY");
            else if (_drag == DragScreen.Auction) DrawAuctionBoard(sb);
            else DrawMenu(sb);
        }
        // Black overlay. The vista and the bar fade in from black, and VistaOut and Leaving fade
        // to black.
        float fade = _phase switch
        {
            Phase.VistaIn => 1f - t,
            Phase.VistaOut => t,
            Phase.BarIn => 1f - t,
            Phase.Leaving => t,
            _ => 0f,
        };
        // Skips the full-screen rectangle when it would be invisible.
        if (fade > 0.001f) Rect(sb, 0, 0, W, H, Color.Black * fade);
    }

    private void DrawVista(SpriteBatch sb)
    {
        // Dusk sky, layered dunes, a couple of tiny sheds and the bar building.
        int horizon = 250;
        // Sky gradient drawn one row at a time from top color to horizon color.
        for (int y = 0; y < horizon; y++) Rect(sb, 0, y, W, 1, Color.Lerp(SkyTop, SkyLow, y / (float)horizon));
        Rect(sb, 0, horizon, W, H - horizon, SkyLow);
        FillCircle(sb, 600, horizon - 6, 34, Sun);
        // Draw order is back to front. The sheds sit between the far and near dunes, so the near
        // dunes cover their bases.
        DrawDune(sb, horizon + 6, 18, 0.4f, Dune1);
        DrawDune(sb, horizon + 34, 26, 2.1f, Dune2);
        DrawShed(sb, 250, 250);
        DrawShed(sb, 300, 256);
        DrawBuildingBar(sb, 360, 244);
        DrawShed(sb, 452, 256);
        DrawShed(sb, 502, 250);
        DrawDune(sb, horizon + 70, 30, 4.0f, Dune3);
        DrawDune(sb, 410, 40, 1.2f, FgDune);
    }

    private void DrawDune(SpriteBatch sb, int baseY, int amp, float phase, Color c)
    {
        for (int x = 0; x < W; x++)
        {
            // Sine over 1.5π across the screen. At x = 0 with phase 0.4 and amp 18, y = baseY -
            // (int)(18 × 0.389) = baseY - 7.
            int y = baseY - (int)(amp * MathF.Sin((x / (float)W) * MathF.PI * 1.5f + phase));
            // Each column is filled from the curve down to the bottom of the screen, so later
            // dunes paint over earlier ones.
            Rect(sb, x, y, 1, H - y, c);
        }
    }
    private void DrawShed(SpriteBatch sb, int x, int y)
    {
        Rect(sb, x, y, 34, 28, Build);
        // Roof as stacked strips: each strip one pixel higher and two pixels wider than the last.
        for (int i = 0; i < 5; i++) Rect(sb, x - i, y - i, 34 + 2 * i, 2, Build);
        Rect(sb, x + 6, y + 8, 7, 9, WinLit); Rect(sb, x + 21, y + 8, 7, 9, WinLit);
    }
    private void DrawBuildingBar(SpriteBatch sb, int x, int y)
    {
        Rect(sb, x, y, 64, 42, Build);
        // The bar building gets a seven-strip roof, wider than a shed's.
        for (int i = 0; i < 7; i++) Rect(sb, x - i, y - i, 64 + 2 * i, 2, Build);
        Rect(sb, x + 10, y - 14, 44, 9, WinLit);   // BAR sign
        for (int wx = 0; wx < 4; wx++)
            for (int wy = 0; wy < 2; wy++) Rect(sb, x + 8 + wx * 14, y + 8 + wy * 16, 8, 10, WinLit);
    }

    private void DrawTitle(SpriteBatch sb, float a)
    {
        Center(sb, "CALRACHUS", 400, 70, 6, Gold * a);
        Center(sb, "TRADE VILLAGE", 400, 122, 4, Ink * a);
    }

    private void DrawBar(SpriteBatch sb)
    {
        // Dark vertical gradient behind the canteen menu.
        for (int y = 0; y < H; y++)
            Rect(sb, 0, y, W, 1, Color.Lerp(new Color(26, 18, 21), new Color(12, 9, 11), y / (float)H));
    }

    // ----- the main menu: the nav bar on the left, the selected tab's panel on the right. -----
    private void DrawMenu(SpriteBatch sb)
    {
        // The hotspot list starts empty each frame. Everything below adds the zones that are live
        // this frame.
        _hot.Clear();
        // Mercury is floored (12.9 shows as 12), while fuel is rounded up (3.2 shows as 4).
        string hgTxt = $"Hg {(int)System.MathF.Floor(_player.Mercury)}";
        Fonts.Draw(sb, hgTxt, W - Fonts.Width(hgTxt, 2) - 12, 8, 2, Gold);
        string fuelTxt = $"FUEL {(int)System.MathF.Ceiling(_player.Fuel)}/{Player.TankMax}";
        Fonts.Draw(sb, fuelTxt, W - Fonts.Width(fuelTxt, 1) - 12, 28, 1, InkDim);
        Fonts.Draw(sb, "THE CALRACHUS CANTINA", 20, 12, 2, Gold);
        if (_noteT > 0) Fonts.Draw(sb, _note, 20, 30, 1, Gold);
        DrawNavBar(sb);
        // In Root the right panel follows the highlighted tab; in Talk it is always the talk
        // panel.
        if (_panel == Panel.Talk) DrawTalk(sb);
        else switch (_sel)
            {
                case TabAuction: DrawAuctionTab(sb); break;
                case TabWorkshop: DrawWorkshopTab(sb); break;
                case TabLeave: DrawLeaveTab(sb); break;
                default: DrawBarTab(sb); break;
            }
        // Modal overlays wipe the menu's hotspots, so only their own buttons stay clickable.
        if (_craftOpen) { _hot.Clear(); DrawCraftScreen(sb); }
        else if (_buildPrompt) { _hot.Clear(); DrawBuildPrompt(sb); }
    }

    // -- bartender scene: click the panel to ask Olm.
    private void DrawBarTab(SpriteBatch sb)
    {
        Rect(sb, PX - 2, PY - 2, PW + 4, PH + 4, CounterHi);
        // The scene art is drawn in panel-local coordinates, offset here by the panel origin.
        Scenes.DrawBar((x, y, w, h, c) => Rect(sb, x + PX, y + PY, w, h, c));
        // A click anywhere in the bar panel opens the talk panel with the first opener
        // highlighted.
        _hot.Add((new Rectangle(PX, PY, PW, PH), () =>
        {
            _panel = Panel.Talk; _sel = 0;
        }));
    }

    // -- auction: clicking the panel enters the auction board.
    private void DrawAuctionTab(SpriteBatch sb)
    {
        Rect(sb, PX - 2, PY - 2, PW + 4, PH + 4, CounterHi);
        Scenes.DrawAuction((x, y, w, h, c) => Rect(sb, x + PX, y + PY, w, h, c));
        Fonts.Draw(sb, "CLICK TO ENTER THE AUCTION BOARD", 208, PY + 396, 1, Ink);
        _hot.Add((new Rectangle(PX, PY, PW, PH), () => _drag = DragScreen.Auction));
    }

    // The leave option: clicking the panel walks out.
    private void DrawLeaveTab(SpriteBatch sb)
    {
        Rect(sb, PX - 2, PY - 2, PW + 4, PH + 4, CounterHi);
        Scenes.DrawLeave((x, y, w, h, c) => Rect(sb, x + PX, y + PY, w, h, c), _artT);
        _hot.Add((new Rectangle(PX, PY, PW, PH), () => RequestLeave()));
    }

    // -- workshop: the workshop room scaled into the panel; the chair opens the build prompt, the manual
    //    flashes its title, the locker opens the core inventory.
    private void DrawWorkshopTab(SpriteBatch sb)
    {
        Rect(sb, PX - 2, PY - 2, PW + 4, PH + 4, CounterHi);
        Rect(sb, PX, PY, PW, PH, new Color(8, 8, 11));
        Rect(sb, PX, PY, PW, 3, CounterHi);
        // Uniform fit of the 800×480 room into the panel: s = min(592/800, 420/480) = 0.74, giving
        // 592×355, with oy = 46 + 32 = 78.
        float s = MathF.Min(PW / (float)W, PH / (float)H);
        int sw = (int)(W * s), sh = (int)(H * s);
        int ox = PX + (PW - sw) / 2, oy = PY + (PH - sh) / 2;
        RoomArt.DrawWorkshop((x, y, w, h, c) =>
        {
            // Floor on the start and ceiling on the end make a scaled rectangle grow outward, so
            // neighbouring rectangles leave no gaps.
            int x0 = (int)MathF.Floor(x * s) + ox;
            int y0 = (int)MathF.Floor(y * s) + oy;
            int x1 = (int)MathF.Ceiling((x + w) * s) + ox;
            int y1 = (int)MathF.Ceiling((y + h) * s) + oy;
            // Clipped to the panel so rounding cannot bleed over the border trim.
            x0 = Math.Max(x0, PX);
            y0 = Math.Max(y0, PY);
            x1 = Math.Min(x1, PX + PW);
            y1 = Math.Min(y1, PY + PH);
            if (x1 > x0 && y1 > y0) Rect(sb, x0, y0, x1 - x0, y1 - y0, c);
        });
        // Hotspots are scaled with the same rounding as the art, so the clickable areas line up
        // with what is drawn.
        _hot.Add((ScaleInto(RoomArt.ChairHotspot, s, ox, oy), () => _buildPrompt = true));
        _hot.Add((ScaleInto(RoomArt.ManualHotspot, s, ox, oy), () => Flash("THE BUILDING MANUAL")));
        _hot.Add((ScaleInto(RoomArt.LockerHotspot, s, ox, oy), () => _drag = DragScreen.CoreInv));
    }

    private static Rectangle ScaleInto(Rectangle r, float s, int ox, int oy)
    {
        // Same floor/ceiling rounding as the workshop draw callback, applied to a single
        // rectangle.
        int x0 = (int)MathF.Floor(r.X * s) + ox;
        int y0 = (int)MathF.Floor(r.Y * s) + oy;
        int x1 = (int)MathF.Ceiling(r.Right * s) + ox;
        int y1 = (int)MathF.Ceiling(r.Bottom * s) + oy;
        return new Rectangle(x0, y0, x1 - x0, y1 - y0);
    }

    private void DrawNavBar(SpriteBatch sb)
    {
        Rect(sb, MX - 2, MY - 2, MW + 4, MH + 4, CounterHi);
        Rect(sb, MX, MY, MW, MH, new Color(20, 14, 12) * 0.94f);
        Rect(sb, MX, MY, MW, 3, CounterHi);
        // In Talk, no tab is highlighted.
        int active = _panel == Panel.Root ? _sel : -1;
        int top = 70;
        for (int i = 0; i < RootItems.Length; i++)
        {
            // Rows 42 pixels apart starting at y 70. Each click zone starts 7 pixels above the
            // text and is 32 pixels tall.
            int y = top + i * 42;
            var zone = new Rectangle(MX + 6, y - 7, MW - 12, 32);
            bool sel = i == active;
            if (sel)
            {
                Rect(sb, zone.X, zone.Y, zone.Width, zone.Height, SelBg);
                Rect(sb, zone.X, zone.Y, 3, zone.Height, Gold);
            }
            Fonts.Draw(sb, RootItems[i], MX + 16, y, 2, sel ? Color.White : Ink);
            // The loop variable is copied so that each closure captures its own index, not the
            // final value.
            int idx = i;
            _hot.Add((zone, () =>
            {
                _panel = Panel.Root;
                _sel = idx;
                // Clicking a tab only selects it and shows its panel, except LEAVE, which walks
                // out at once.
                if (idx == TabLeave) ActivateTab(idx);
            }));
        }
        Fonts.Draw(sb, "UP/DN  ENTER", MX + 12, 444, 1, InkDim);
    }

    // ---------------------------------------------------------------- helpers

    private List<InventoryScreen.Panel> MerchantPanels() => new()
    {
        new InventoryScreen.Panel { Title = "FOR SALE", Inv = _merchantStock, Cols = 1, SlotCount = 5,
            Area = new Rectangle(40, 120, 200, 300), Mode = InventoryScreen.Mode.Shop, UnitPrice = Trade.Price },
        new InventoryScreen.Panel { Title = "BACKPACK", Inv = _player.Backpack, Cols = 2, SlotCount = 4,
            Area = new Rectangle(300, 150, 200, 200), Mode = InventoryScreen.Mode.Container },
        new InventoryScreen.Panel { Title = "SELL", Inv = null, Cols = 1, SlotCount = 1,
            Area = new Rectangle(560, 150, 200, 130), Mode = InventoryScreen.Mode.SellSink, UnitPrice = Trade.SellValue },
    };

    /// <summary>
    /// Backpack and storage shed side by side, built fresh each frame for the inventory screen.
    /// </summary>
    private List<InventoryScreen.Panel> CoreInvPanels() => new()
    {
        new InventoryScreen.Panel { Title = "BACKPACK", Inv = _player.Backpack, Cols = 2, SlotCount = 4,
            Area = new Rectangle(80, 150, 260, 230), Mode = InventoryScreen.Mode.Container },
        new InventoryScreen.Panel { Title = "STORAGE SHED", Inv = _player.CoreWarehouse, Cols = 4, SlotCount = 16,
            Area = new Rectangle(430, 120, 300, 300), Mode = InventoryScreen.Mode.Container },
    };

    // -- talk panel: Olm's reply (typewriter), the canned asks, and the typed question box.
    private void DrawTalk(SpriteBatch sb)
    {
        Rect(sb, PX - 2, PY - 2, PW + 4, PH + 4, CounterHi);
        Rect(sb, PX, PY, PW, PH, new Color(20, 14, 12) * 0.94f);
        Rect(sb, PX, PY, PW, 3, CounterHi);
        Fonts.Draw(sb, "OLM, THE BARKEEP", 212, 62, 2, Gold);
        int y = 98;
        // The reply area shows thinking dots, the reply being revealed, or an idle line, depending
        // on the bartender's state.
        if (_bar.State == Bartender.Status.Thinking)
        {
            Fonts.Draw(sb, "OLM IS THINKING" + Dots(), 212, y, 1, InkDim);
        }
        else if (_bar.State == Bartender.Status.Replied)
        {
            string reply = _bar.Reply;
            // Example: with a 100-character reply and _reveal at 30.7, the first 30 characters are
            // wrapped at 64 per line.
            int shown = Math.Min(reply.Length, (int)_reveal);
            foreach (string line in Wrap(reply[..shown], 64))
            {
                Fonts.Draw(sb, line, 212, y, 1, Ink);
                y += 15;
            }
        }
        else
        {
            Fonts.Draw(sb, "OLM POLISHES A GLASS AND WAITS.", 212, y, 1, InkDim);
        }
        int askY = 316;
        Fonts.Draw(sb, "ASK:", 212, askY, 1, InkDim);
        for (int i = 0; i < Openers.Length; i++)
        {
            // Openers are listed 18 pixels apart under the ASK label. Clicking one selects it and
            // sends it immediately.
            int oy = askY + 16 + i * 18;
            var zone = new Rectangle(208, oy - 3, 560, 17);
            if (i == _sel) Rect(sb, zone.X, zone.Y, zone.Width, zone.Height, SelBg);
            Fonts.Draw(sb, (i == _sel ? "> " : "  ") + Openers[i], 212, oy, 1, i == _sel ? Gold : Ink);
            // Copied for the closure, as in the nav bar loop.
            int idx = i;
            _hot.Add((zone, () =>
            {
                _sel = idx;
                SendAsk(Openers[idx]);
            }));
        }
        int inputY = 414;
        Rect(sb, 208, inputY, 560, 18, new Color(10, 8, 6));
        Fonts.Draw(sb, "> " + _input + ((int)(_reveal * 2f) % 2 == 0 ? "_" : " "), 212, inputY + 3, 1, Ink);
        Fonts.Draw(sb, "TYPE, OR UP/DN+ENTER OR CLICK AN ASK   BKSP DELETE/BACK", 212, 438, 1, InkDim);
        DrawBack(sb);
    }

    private void DrawAuctionBoard(SpriteBatch sb)
    {
        // Built fresh each frame, so the listings and the BUY title follow the current query.
        var panels = AuctionPanels();
        _inv.Draw(sb, panels, "CORE AUCTION");
        // These rectangles are refilled every draw, so Update's click-away test always matches the
        // layout last shown.
        _auctionNoCloseRects.Clear();
        foreach (var p in panels) _auctionNoCloseRects.Add(p.Area);
        DrawAuctionSearch(sb);
    }

    private void DrawAuctionSearch(SpriteBatch sb)
    {
        var box = new Rectangle(24, 62, 500, 24);
        Rect(sb, box.X - 2, box.Y - 2, box.Width + 4, box.Height + 4, CounterHi);
        Rect(sb, box.X, box.Y, box.Width, box.Height, new Color(10, 8, 6));
        Fonts.Draw(sb, "SEARCH:", box.X + 6, box.Y + 5, 2, InkDim);
        string caret = (int)(_artT * 2f) % 2 == 0 ? "_" : " ";
        Fonts.Draw(sb, _auctionQuery + caret, box.X + 84, box.Y + 5, 2, Ink);
        Fonts.Draw(sb, "TYPE TO SEARCH   ESC OR CLICK AWAY TO CLOSE", box.X + box.Width + 12, box.Y + 7, 1, InkDim);
        // The search box itself also counts as a no-close area.
        _auctionNoCloseRects.Add(box);
    }

    // A click over the search box or the board's panels doesn't close the auction board.
    private bool OverAuctionNoClose()
    {
        // True if the cursor is inside any stored panel or the search box.
        foreach (var r in _auctionNoCloseRects) if (r.Contains((int)_mouse.X, (int)_mouse.Y)) return true;
        return false;
    }

    private List<InventoryScreen.Panel> AuctionPanels() => new()
    {
        // BUY: the listings matching the search box, or the whole board when the box is empty.
        new InventoryScreen.Panel { Title = _auctionQuery.Trim().Length == 0 ? "BUY: ALL" : "BUY: " + _auctionQuery.Trim(), Cols = 2, SlotCount = 8, Area = new Rectangle(24, 130, 300, 280), Mode = InventoryScreen.Mode.AuctionListing, Listings = FilteredListings(), OnBuy = AuctionBuy, TextScale = 2 },
        new InventoryScreen.Panel { Title = "BACKPACK", Inv = _player.Backpack, Cols = 2, SlotCount = 4, Area = new Rectangle(344, 130, 180, 200), Mode = InventoryScreen.Mode.Container, TextScale = 2 },
        new InventoryScreen.Panel { Title = "POST / MY LISTINGS", Cols = 2, SlotCount = 8, Area = new Rectangle(544, 130, 232, 280), Mode = InventoryScreen.Mode.AuctionListing,
            Listings = _auction.MyListings(), OnPost = AuctionPost, OnCancel = AuctionCancel, TextScale = 2 },
    };

    // Listings of every auctionable good whose label contains the query (case-insensitive; all goods when
    // the query is empty), sorted price-ascending, then posted-oldest-first, then id-ascending.
    private List<Listing> FilteredListings()
    {
        // A blank query after trimming matches every auctionable good.
        string q = _auctionQuery.Trim();
        var f = new List<Listing>();
        foreach (Good g in Trade.Auctionable)
            if (q.Length == 0 || Trade.Label(g).IndexOf(q, System.StringComparison.OrdinalIgnoreCase) >= 0)
                f.AddRange(_auction.Browse(g));
        // Cheapest first. Equal prices go to the older post, then to the ordinal id, so the order
        // is stable from frame to frame.
        f.Sort((a, b) =>
        {
            int c = a.UnitPrice.CompareTo(b.UnitPrice); if (c != 0) return c;
            c = a.PostedUtc.CompareTo(b.PostedUtc); if (c != 0) return c;
            return string.CompareOrdinal(a.Id, b.Id);
        });
        return f;
    }

    private bool AuctionBuy(Listing l, int qty)
    {
        var r = _auction.Buy(l.Id, qty);
        // The player is saved only when the service reports success.
        if (r.Ok) _player.Save();     // save the purchase right away
        return r.Ok;
    }

    private bool AuctionPost(Good g, int qty, int price)
    {
        var r = _auction.Post(g, qty, price);
        if (r.Ok) _player.Save();
        return r.Ok;
    }

    private bool AuctionCancel(Listing l)
    {
        // Only the player's own listings can be cancelled.
        bool mine = false;
        // The listing must appear in the player's own listings; otherwise nothing is cancelled and
        // false is returned.
        foreach (var x in _auction.MyListings()) if (x.Id == l.Id) { mine = true; break; }
        if (!mine) return false;
        _auction.Cancel(l.Id);
        _player.Save();
        return true;
    }

    private void DrawBack(SpriteBatch sb)
    {
        // Top-right corner of the talk panel. Clicking returns to Root with the BAR tab
        // highlighted.
        var rect = new Rectangle(PX + PW - 54, PY + 12, 44, 20);
        Rect(sb, rect.X, rect.Y, rect.Width, rect.Height, SelBg);
        Fonts.Draw(sb, "BACK", rect.X + 6, rect.Y + 4, 1, Color.White);
        _hot.Add((rect, () =>
        {
            _panel = Panel.Root;
            _sel = 0;
        }));
    }

    /// <summary>
    /// Cycles from one to three dots as _timer × 3 moves through whole numbers.
    /// </summary>
    private string Dots() => new string('.', 1 + ((int)(_timer * 3) % 3));
    private void Rect(SpriteBatch sb, int x, int y, int w, int h, Color c) => sb.Draw(_pixel, new Rectangle(x, y, w, h), c);
    private void FillCircle(SpriteBatch sb, int cx, int cy, int r, Color c)
    {
        for (int dy = -r; dy <= r; dy++)
        {
            // Half-width of each row from the circle equation. With r = 34 and dy = 0, the row is
            // 68 pixels wide.
            int half = (int)MathF.Sqrt(r * r - dy * dy);
            Rect(sb, cx - half, cy + dy, 2 * half, 1, c);
        }
    }
    private void Center(SpriteBatch sb, string text, int cx, int y, int scale, Color c) =>
        Fonts.Draw(sb, text, cx - Fonts.Width(text, scale) / 2, y, scale, c);

    // ---- crafting screen: a two-panel INVENTORY-style layout (no backdrop) ----------

    private void WorkshopBack(SpriteBatch sb, System.Action onClick)
    {
        // Bottom-left back button, shared by the workshop overlays.
        var rect = new Rectangle(14, 452, 72, 20);
        Rect(sb, rect.X, rect.Y, rect.Width, rect.Height, SelBg);
        Rect(sb, rect.X, rect.Y, rect.Width, 2, CounterHi);
        Fonts.Draw(sb, "< BACK", rect.X + 8, rect.Y + 5, 1, Color.White);
        _hot.Add((rect, onClick));
    }

    private void DrawBuildPrompt(SpriteBatch sb)
    {
        Rect(sb, 0, 0, W, H, new Color(0, 0, 0) * 0.55f);
        // A 320×120 box centered on the screen over a dimmed backdrop.
        int pw = 320, ph = 120, px = (W - pw) / 2, py = (H - ph) / 2;
        Rect(sb, px - 2, py - 2, pw + 4, ph + 4, CounterHi);
        Rect(sb, px, py, pw, ph, Build);
        Center(sb, "SIT DOWN AND BUILD?", W / 2, py + 26, 2, Ink);
        int bw = 92, bh = 28, bgap = 30;
        int byy = py + ph - bh - 16;
        // Buttons sit on either side of the center line, 30 pixels apart: YES at x 293 and NO at x
        // 415.
        var yesR = new Rectangle(W / 2 - bw - bgap / 2, byy, bw, bh);
        var noR = new Rectangle(W / 2 + bgap / 2, byy, bw, bh);
        Rect(sb, yesR.X, yesR.Y, yesR.Width, yesR.Height, new Color(60, 100, 58));
        Rect(sb, noR.X, noR.Y, noR.Width, noR.Height, new Color(112, 60, 52));
        Center(sb, "YES", yesR.X + bw / 2, byy + 8, 2, Color.White);
        Center(sb, "NO", noR.X + bw / 2, byy + 8, 2, Color.White);
        // YES swaps the prompt for the crafting screen with no recipe selected.
        _hot.Add((yesR, () => { _buildPrompt = false; _craftOpen = true; _craftSel = -1; }));
        _hot.Add((noR, () => { _buildPrompt = false; }));
    }

    private void DrawCraftScreen(SpriteBatch sb)
    {
        Rect(sb, 0, 0, W, H, new Color(10, 10, 14) * 0.94f);
        Center(sb, "CORE WORKBENCH", W / 2, 12, 2, Gold);
        // Recipes for the player's learned set, listed in the order Crafting.Learned yields them.
        var recipes = Crafting.Learned(_player.Learned).ToList();
        // left panel: recipe list
        int lx = 40, ly = 60, lw = 300, lh = 360;
        Rect(sb, lx - 2, ly - 2, lw + 4, lh + 4, CounterHi);
        Rect(sb, lx, ly, lw, lh, Build);
        Fonts.Draw(sb, "LEARNED RECIPES", lx + 10, ly + 10, 2, Gold);
        if (recipes.Count == 0)
        {
            Fonts.Draw(sb, "NO RECIPES LEARNED.", lx + 10, ly + 44, 2, InkDim);
            Fonts.Draw(sb, "FIND SCHEMATICS TO LEARN.", lx + 10, ly + 68, 2, InkDim);
        }
        for (int i = 0; i < recipes.Count; i++)
        {
            // Recipe rows are 22 pixels apart, and clicking a row selects it.
            int ry = ly + 36 + i * 22;
            var zone = new Rectangle(lx + 6, ry - 3, lw - 12, 20);
            bool sel = i == _craftSel;
            if (sel) Rect(sb, zone.X, zone.Y, zone.Width, zone.Height, SelBg);
            Fonts.Draw(sb, Trade.Label(recipes[i].Output), lx + 12, ry, 2, sel ? Color.White : Ink);
            int idx = i;
            _hot.Add((zone, () => _craftSel = idx));
        }
        // right panel: requirements + BUILD IT
        int rx = 400, ry0 = 60, rw = 360, rh = 360;
        Rect(sb, rx - 2, ry0 - 2, rw + 4, rh + 4, CounterHi);
        Rect(sb, rx, ry0, rw, rh, Build);
        Fonts.Draw(sb, "REQUIRES", rx + 10, ry0 + 10, 2, Gold);
        // The selection is checked against the current list, so a stale index shows the SELECT
        // prompt instead.
        if (_craftSel >= 0 && _craftSel < recipes.Count)
        {
            var recipe = recipes[_craftSel];
            Fonts.Draw(sb, "BUILDS: " + Trade.Label(recipe.Output) + (recipe.OutputCount > 1 ? " x" + recipe.OutputCount : ""), rx + 10, ry0 + 36, 2, Ink);
            int y = ry0 + 66;
            bool readyAll = true;
            foreach (var (good, count) in recipe.Parts)
            {
                // Part counts are read from the storage shed, not the backpack. A part is met when
                // have ≥ count, as in 3/2.
                int have = _player.CoreWarehouse.Count(good);
                bool ok = have >= count;
                if (!ok) readyAll = false;
                Fonts.Draw(sb, Trade.Label(good), rx + 14, y, 2, Ink);
                string cs = have + "/" + count;
                Fonts.Draw(sb, cs, rx + rw - Fonts.Width(cs, 2) - 14, y, 2, ok ? new Color(120, 200, 120) : new Color(220, 90, 80));
                y += 22;
            }
            foreach (var tool in recipe.Tools)
            {
                // A tool needs only one copy in the storage shed. Its count is not part of the
                // recipe.
                bool ok = _player.CoreWarehouse.Count(tool) >= 1;
                if (!ok) readyAll = false;
                Fonts.Draw(sb, Trade.Label(tool) + " (TOOL)", rx + 14, y, 2, Ink);
                string status = ok ? "READY" : "NEEDED";
                Fonts.Draw(sb, status, rx + rw - Fonts.Width(status, 2) - 14, y, 2, ok ? new Color(120, 200, 120) : new Color(220, 90, 80));
                y += 22;
            }
            var btn = new Rectangle(rx + rw - 112, ry0 + rh - 40, 102, 28);
            Rect(sb, btn.X, btn.Y, btn.Width, btn.Height, readyAll ? new Color(60, 110, 60) : new Color(50, 52, 58));
            Rect(sb, btn.X, btn.Y, btn.Width, 2, readyAll ? new Color(120, 200, 120) : InkDim);
            Center(sb, "BUILD IT", btn.X + btn.Width / 2, btn.Y + 8, 2, readyAll ? Color.White : InkDim);
            // The BUILD IT zone is added only when every part and tool is met, so a grey button
            // does nothing.
            if (readyAll)
            {
                // Crafting.Build works on the storage shed. The save and the BUILT flash happen
                // only when it reports success.
                _hot.Add((btn, () =>
                {
                    // Builds from the storage shed's contents.
                    if (Crafting.Build(recipe, _player.CoreWarehouse))
                    { _player.Save(); Flash("BUILT " + Trade.Label(recipe.Output) + (recipe.OutputCount > 1 ? " x" + recipe.OutputCount : "")); }
                }));
            }
        }
        else
        {
            Fonts.Draw(sb, "SELECT A RECIPE.", rx + 10, ry0 + 36, 2, InkDim);
        }
        // Back closes the crafting screen and returns to the menu.
        WorkshopBack(sb, () => _craftOpen = false);
    }

    /// <summary>
    /// Which drag screen is drawn over the canteen; None means the menu itself is live.
    /// </summary>
    private enum DragScreen
    {
        None = 0,
        Merchant = 1,
        CoreInv = 2,
        Auction = 3,
    }

    private enum Panel
    {
        Root = 0,
        Talk = 1,
    }

    /// <summary>
    /// Order matters: Update advances timed phases with ++, and DrawScene compares against BarIn,
    /// so reordering changes the sequence.
    /// </summary>
    private enum Phase
    {
        VistaIn = 0,
        TitleIn = 1,
        TitleHold = 2,
        TitleOut = 3,
        VistaOut = 4,
        BarIn = 5,
        Interactive = 6,
        Leaving = 7,
    }
}
