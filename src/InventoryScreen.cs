using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

/// <summary>
/// The drag-and-drop inventory: drag items between backpack, equipment, storage panels, shops,
/// auction listings, and a sell sink. Each screen builds its own panel layout and this handles
/// drawing the slots, icons, and resolving the drops.
/// </summary>
public class InventoryScreen
{
    private readonly Texture2D _pixel;
    private readonly Player _player;

    private static readonly Color Backdrop = new Color(6, 8, 12) * 0.88f;
    private static readonly Color PanelBg = new Color(20, 26, 34);
    private static readonly Color SlotBg = new Color(30, 38, 50);
    private static readonly Color SlotEdge = new Color(70, 90, 116);
    private static readonly Color SellEdge = new Color(120, 80, 40);
    private static readonly Color DestroyFill = new Color(200, 40, 40) * 0.45f;
    private static readonly Color DestroyInk = new Color(255, 120, 120);
    private static readonly Color Ink = new Color(210, 226, 240);
    private static readonly Color Dim = new Color(120, 140, 160);
    private static readonly Color Gold = new Color(245, 206, 110);

    public bool IsOpen { get; private set; }

    /// <summary>
    /// When true, dropping a bag item away from every panel destroys it.
    /// </summary>
    public bool AllowDestroy;

    private const int DestroyMargin = 14;

    /// <summary>
    /// When true, a click on the dimmed backdrop (anywhere outside the panels) closes the
    /// screen.
    /// </summary>
    public bool CloseOnBackdropClick;

    /// <summary>
    /// Right-clicking a bag slot consumes it in place through this handler.
    /// </summary>
    public Func<Good, Inventory, ItemActions.Result> ConsumeHandler;

    public enum Mode { Container, SellSink, Shop, AuctionListing }

    public struct Panel
    {
        public string Title;
        public Inventory Inv;
        public int Cols, SlotCount;
        public Rectangle Area;
        public Mode Mode;
        public int TextScale; // 1 = normal; 2 = big
        public Func<Good, int> UnitPrice; // shop/sell override; null uses Trade.Price/SellValue
        public Func<Good, bool> Accepts;  // null accepts anything; otherwise which goods this
                                          // panel is for, so a drop that doesn't fit is
                                          // refused up front
        public IReadOnlyList<Listing> Listings;           // AuctionListing only
        public Func<Listing, int, bool> OnBuy;            // AuctionListing only
        public Func<Good, int, int, bool> OnPost;         // AuctionListing only
        public Func<Listing, bool> OnCancel;
    }

    private IReadOnlyList<Panel> _panels = Array.Empty<Panel>();
    private readonly List<(Rectangle R, int Panel, int Slot, Good G, int N)> _slotHits = new();
    private readonly List<(Rectangle R, int Panel, int Cell)> _cellHits = new();
    private readonly List<(Rectangle R, int Panel, Listing L)> _listingHits = new();
    private readonly List<(Rectangle R, int Panel)> _panelHits = new();

    // drag state
    private bool _dragging;
    private int _dragPanel, _dragSlot = -1;
    private Good _dragGood;
    private int _dragCount;
    /// <summary>Non-null while dragging a row that belongs to an auction listing rather than an
    /// inventory slot - drives the buy/cancel drop branches instead of the inventory ones.</summary>
    private Listing _dragListing;
    private Vector2 _mouse;
    private string _note = "";
    private float _noteT;
    /// <summary>When set, a split-off stack is on the cursor and the next click drops it,
    /// instead of needing a held left button.</summary>
    private bool _placing;
    private bool _splitOpen;
    private string _splitEntry = "";
    private int _splitMax;
    private KeyboardState _prevKb;

    // post-price entry: dragging a good onto an AuctionListing panel with OnPost opens a
    // number box for the unit price before posting
    private bool _priceOpen;
    private string _priceEntry = "";
    private Good _postGood;
    private int _postQty;
    private int _postPanel;

    /// <summary>True while the mouse is over any panel or within DestroyMargin of one.</summary>
    private bool NearAnyPanel()
    {
        foreach (var h in _panelHits)
        {
            var r = h.R;
            r.Inflate(DestroyMargin, DestroyMargin);
            if (r.Contains((int)_mouse.X, (int)_mouse.Y)) return true;
        }
        return false;
    }

    /// <summary>True while the mouse sits anywhere over an open panel.</summary>
    private bool OverAnyPanel()
    {
        foreach (var h in _panelHits)
            if (h.R.Contains((int)_mouse.X, (int)_mouse.Y)) return true;
        return false;
    }

    public InventoryScreen(Texture2D pixel, Player player) { _pixel = pixel; _player = player; }

    public void Toggle() { IsOpen = !IsOpen; CancelDrag(); }
    public void Close() { IsOpen = false; CancelDrag(); }

    /// <summary>
    /// True while this screen is consuming typed input (the split-stack amount box or the
    /// auction price box).
    /// </summary>
    public bool CapturingText => _splitOpen || _priceOpen;

    /// <summary>
    /// True while this screen has claimed input for something in progress - the split-stack
    /// amount box, the auction price box, or a split stack waiting to be dropped.
    /// </summary>
    public bool Busy => _splitOpen || _priceOpen || _placing;

    private void CancelDrag() { _dragging = false; _dragListing = null; _dragSlot = -1; _placing = false; _splitOpen = false; _splitEntry = ""; _priceOpen = false; _priceEntry = ""; }
    private void Flash(string m) { _note = m; _noteT = 2.5f; }

    private bool OverMatchingSlot(int panel, Good g)
    {
        foreach (var h in _slotHits)
            if (h.Panel == panel && h.G == g && h.R.Contains((int)_mouse.X, (int)_mouse.Y))
                return true;
        return false;
    }

    private int HoveredCell(int panelIdx)
    {
        foreach (var h in _cellHits)
            if (h.Panel == panelIdx && h.R.Contains((int)_mouse.X, (int)_mouse.Y))
                return h.Cell;
        return -1;
    }

    /// <summary>
    /// Removes from a source panel; for positional sources the slot the good was dragged from
    /// is what gets emptied, rather than any slot holding the same good.
    /// </summary>
    private bool RemoveFromSource(Panel src, Good g, int k)
    {
        if (k <= 0) return false;
        if (src.Inv.Positional && _dragSlot >= 0) return src.Inv.RemoveFromSlot(_dragSlot, k) == k;
        return src.Inv.Remove(g, k);
    }

    private bool KeyPressed(KeyboardState kb, Keys k) => kb.IsKeyDown(k) && _prevKb.IsKeyUp(k);

    /// <summary>
    /// Shift-click on a stack of more than one in a container panel opens an amount box instead
    /// of grabbing outright - type how many to split off, Enter confirms, then the split waits
    /// on the cursor (_placing = true) for a click to drop it; Escape cancels.
    /// </summary>
    private void OpenSplit(int panel, int slot, Good g, int count)
    {
        CancelDrag();
        _splitOpen = true;
        _splitEntry = "";
        _splitMax = count;
        _dragPanel = panel;
        _dragSlot = slot;
        _dragGood = g;
    }

    private void HandleSplitEntry(KeyboardState kb)
    {
        for (int d = 0; d <= 9; d++)
            if (KeyPressed(kb, Keys.D0 + d) || KeyPressed(kb, Keys.NumPad0 + d))
                if (_splitEntry.Length < 6) _splitEntry += (char)('0' + d);
        if (KeyPressed(kb, Keys.Back) && _splitEntry.Length > 0)
            _splitEntry = _splitEntry.Substring(0, _splitEntry.Length - 1);
        if (KeyPressed(kb, Keys.Escape)) { _splitOpen = false; _splitEntry = ""; }
        if (KeyPressed(kb, Keys.Enter)) ConfirmSplit();
    }

    private void ConfirmSplit()
    {
        _splitOpen = false;
        int.TryParse(_splitEntry, out int typed);
        _splitEntry = "";
        if (typed <= 0) return; // blank/0 just cancels
        _dragCount = Math.Clamp(typed, 1, _splitMax);
        _dragListing = null;
        _dragging = true;
        _placing = true;
    }

    private void OpenPriceBox(int panel, Good g, int qty)
    {
        CancelDrag();
        _postPanel = panel;
        _postGood = g;
        _postQty = qty;
        _priceEntry = "";
        _priceOpen = true;
    }

    private void HandlePriceEntry(KeyboardState kb)
    {
        for (int d = 0; d <= 9; d++)
            if (KeyPressed(kb, Keys.D0 + d) || KeyPressed(kb, Keys.NumPad0 + d))
                if (_priceEntry.Length < 6) _priceEntry += (char)('0' + d);
        if (KeyPressed(kb, Keys.Back) && _priceEntry.Length > 0)
            _priceEntry = _priceEntry.Substring(0, _priceEntry.Length - 1);
        if (KeyPressed(kb, Keys.Escape)) { _priceOpen = false; _priceEntry = ""; }
        if (KeyPressed(kb, Keys.Enter)) ConfirmPrice();
    }

    private void ConfirmPrice()
    {
        int.TryParse(_priceEntry, out int price);
        if (price <= 0) { Flash("PRICE MUST BE MORE THAN 0"); return; } // keep the box open to retype
        _priceOpen = false;
        _priceEntry = "";
        if (_postPanel < _panels.Count && _panels[_postPanel].OnPost != null)
            Flash(_panels[_postPanel].OnPost(_postGood, _postQty, price)
                ? $"POSTED {_postQty} {Trade.Label(_postGood)} @ {price}Hg" : "CAN'T POST " + Trade.Label(_postGood));
    }

    public void Update(MouseState mouse, MouseState prevMouse, int scale, float dt)
    {
        if (_noteT > 0) _noteT -= dt;
        _mouse = new Vector2((float)mouse.X / scale, (float)mouse.Y / scale);
        var kb = Keyboard.GetState();
        bool clicked = mouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton == ButtonState.Released;
        bool released = mouse.LeftButton == ButtonState.Released && prevMouse.LeftButton == ButtonState.Pressed;

        if (_splitOpen) { HandleSplitEntry(kb); _prevKb = kb; return; }
        if (_priceOpen) { HandlePriceEntry(kb); _prevKb = kb; return; }

        if (_placing)
        {
            if (KeyPressed(kb, Keys.Escape)) { CancelDrag(); _prevKb = kb; return; }
            if (clicked)
            {
                // Whichever panel's bounds contain the click is the destination.
                bool droppedOnPanel = false;
                foreach (var h in _panelHits)
                {
                    if (!h.R.Contains((int)_mouse.X, (int)_mouse.Y)) continue;
                    ResolveDrop(_dragPanel, h.Panel);
                    droppedOnPanel = true;
                    break;
                }
                // Dropped clear of every panel: destroy the item, where this screen allows it.
                if (!droppedOnPanel && AllowDestroy && !NearAnyPanel()
                    && _dragPanel < _panels.Count
                    && _panels[_dragPanel].Mode == Mode.Container
                    && _panels[_dragPanel].Inv != null
                    && _panels[_dragPanel].Inv.Remove(_dragGood, _dragCount))
                {
                    Flash($"DESTROYED {_dragCount} {Trade.Label(_dragGood)}");
                    _player.Save();
                }
                // A drop that opened an entry box keeps it open.
                if (!CapturingText) CancelDrag();
            }
            _prevKb = kb;
            return;
        }

        if (clicked && !_dragging)
        {
            bool shift = kb.IsKeyDown(Keys.LeftShift) || kb.IsKeyDown(Keys.RightShift);
            bool hit = false;
            foreach (var h in _slotHits)
                if (h.R.Contains((int)_mouse.X, (int)_mouse.Y))
                {
                    if (shift && h.N > 1 && h.Panel < _panels.Count && _panels[h.Panel].Mode == Mode.Container)
                        OpenSplit(h.Panel, h.Slot, h.G, h.N);
                    else
                    {
                        _dragging = true; _dragPanel = h.Panel; _dragSlot = h.Slot;
                        _dragGood = h.G; _dragCount = h.N; _dragListing = null;
                    }
                    hit = true;
                    break;
                }
            if (!hit)
                foreach (var h in _listingHits)
                    if (h.R.Contains((int)_mouse.X, (int)_mouse.Y))
                    {
                        _dragging = true; _dragPanel = h.Panel; _dragSlot = -1;
                        _dragGood = h.L.Good; _dragCount = h.L.Qty; _dragListing = h.L;
                        hit = true;
                        break;
                    }
            if (!hit && CloseOnBackdropClick && !OverAnyPanel())
                Close();
        }
        else if (released && _dragging)
        {
            // Whichever panel's bounds contain the release point is the destination.
            bool droppedOnPanel = false;
            foreach (var h in _panelHits)
            {
                if (!h.R.Contains((int)_mouse.X, (int)_mouse.Y)) continue;
                ResolveDrop(_dragPanel, h.Panel);
                droppedOnPanel = true;
                break;
            }
            // Dropped clear of every panel: destroy the item, where this screen allows it.
            if (!droppedOnPanel && AllowDestroy && !NearAnyPanel()
                && _dragPanel < _panels.Count
                && _panels[_dragPanel].Mode == Mode.Container
                && _panels[_dragPanel].Inv != null
                && _panels[_dragPanel].Inv.Remove(_dragGood, _dragCount))
            {
                Flash($"DESTROYED {_dragCount} {Trade.Label(_dragGood)}");
                _player.Save();
            }
            // A drop that opened an entry box keeps it open.
            if (!CapturingText) CancelDrag();
        }
        _prevKb = kb;

        // Right-click a container panel's slot: consume the item in place through
        // ConsumeHandler. Shop stock and other panels' slots pass through untouched.
        if (mouse.RightButton == ButtonState.Pressed && prevMouse.RightButton == ButtonState.Released && !_dragging)
        {
            foreach (var h in _slotHits)
            {
                if (!h.R.Contains((int)_mouse.X, (int)_mouse.Y)) continue;
                if (ConsumeHandler == null || h.Panel >= _panels.Count) break;
                var p = _panels[h.Panel];
                if (p.Mode != Mode.Container || p.Inv == null) break;
                var r = ConsumeHandler(h.G, p.Inv);
                Flash(r.Message);
                if (r.Ok) _player.Save();
                break;
            }
        }
    }

    /// <summary>
    /// Taking off the backpack expansion while more than 4 backpack slots are in use would
    /// strand the items past the base bag; flashes and blocks instead.
    /// </summary>
    private bool UnequipOverflowsPack(Good leavingEquip) =>
        leavingEquip == Good.Backpack4Slot && _player.Backpack.UsedSlots > 4;

    private void ResolveDrop(int srcIdx, int dstIdx)
    {
        if (srcIdx >= _panels.Count || dstIdx >= _panels.Count) return;
        var src = _panels[srcIdx];
        var dst = _panels[dstIdx];
        var g = _dragGood;
        int drag = _dragCount;

        // Dropping an inventory item onto a positional container panel: place it in the cell
        // under the cursor.
        if (_dragListing == null && dst.Mode == Mode.Container
            && dst.Inv != null && dst.Inv.Positional
            && src.Mode == Mode.Container && src.Inv != null)
        {
            // A panel may be type-restricted - a drop the panel doesn't accept goes back where
            // it came from.
            if (dst.Accepts != null && !dst.Accepts(g)) { Flash("WRONG SLOT"); return; }
            if (src.Accepts != null && UnequipOverflowsPack(g)) { Flash("PACK FULL - FREE A SLOT FIRST"); return; }
            int hovered = HoveredCell(dstIdx);

            if (hovered < 0)
            {
                // Didn't land on any cell: add whatever the inventory can take.
                int fits = dst.Inv.AcceptCount(g, drag);
                if (fits > 0 && RemoveFromSource(src, g, fits))
                { dst.Inv.Add(g, fits); _player.Save(); }
                return;
            }

            bool samePanel = srcIdx == dstIdx;
            var existing = dst.Inv.SlotAt(hovered);

            if (existing == null)
            {
                if (samePanel && hovered == _dragSlot) return; // back where it started
                int n = Math.Min(drag, Trade.StackCap(g));
                if (RemoveFromSource(src, g, n)) { dst.Inv.TryPlaceAt(g, n, hovered); _player.Save(); }
            }
            else if (existing.Good == g)
            {
                if (samePanel && hovered == _dragSlot) return; // dropped back on its own source cell
                int room = Trade.StackCap(g) - existing.Count;
                if (room <= 0) { Flash("STACK FULL"); return; }
                int n = Math.Min(drag, room);
                if (RemoveFromSource(src, g, n)) { dst.Inv.TryPlaceAt(g, n, hovered); _player.Save(); }
            }
            else if (!samePanel && src.Inv != null && src.Accepts != null && src.Accepts(existing.Good))
            {
                if (UnequipOverflowsPack(g)) { Flash("PACK FULL - FREE A SLOT FIRST"); return; }
                // Occupied by a different good: swap - the dragged stack takes the cell and the
                // existing one goes to the source inventory.
                var other = existing.Good;
                int oc = existing.Count;
                if (RemoveFromSource(src, g, drag))
                {
                    dst.Inv.RemoveFromSlot(hovered, oc);
                    dst.Inv.TryPlaceAt(g, drag, hovered);
                    src.Inv.Add(other, oc);
                    _player.Save();
                }
            }
            else Flash("SQUARE TAKEN");
            return;
        }

        // Dropping a split-off stack into a container: merge into the matching stack under the
        // cursor, otherwise start a new stack.
        if (_placing && src.Mode == Mode.Container && src.Inv != null
            && dst.Mode == Mode.Container && dst.Inv != null)
        {
            if (dst.Accepts != null && !dst.Accepts(g)) { Flash("WRONG SLOT"); return; }
            if (OverMatchingSlot(dstIdx, g))
            {
                int fits = dst.Inv.AcceptCount(g, drag);
                if (fits <= 0) { Flash("STACK FULL"); return; }
                int n = Math.Min(drag, fits);
                if (src.Inv.Remove(g, n)) { dst.Inv.Add(g, n); _player.Save(); }
            }
            else
            {
                int n = Math.Min(drag, Trade.StackCap(g));
                if (!dst.Inv.CanAddNewStack(g, n)) { Flash("NO FREE SLOT"); return; }
                if (src.Inv.Remove(g, n)) { dst.Inv.AddNewStack(g, n); _player.Save(); }
            }
            return;
        }

        if (srcIdx == dstIdx)
        {
            // Same container panel dropped back on itself: consolidate this good's stacks.
            if (_dragListing == null && src.Mode == Mode.Container && src.Inv != null)
            {
                src.Inv.Consolidate(g);
                _player.Save();
            }
            return;
        }

        // A listing row dragged into a container: buy it, or cancel one's own listing.
        if (_dragListing != null && dst.Mode == Mode.Container && dst.Inv != null)
        {
            if (src.OnBuy != null)
                Flash(src.OnBuy(_dragListing, _dragListing.Qty) ? "BOUGHT " + Trade.Label(g) : "CAN'T BUY THAT");
            else if (src.OnCancel != null && src.OnCancel(_dragListing))
                Flash("CANCELLED " + Trade.Label(g));
            return;
        }
        if (_dragListing == null && dst.Mode == Mode.AuctionListing && dst.OnPost != null && src.Mode == Mode.Container)
        {
            if (!Trade.IsAuctionable(g)) { Flash("CAN'T LIST " + Trade.Label(g)); return; }
            OpenPriceBox(dstIdx, g, drag);
            return;
        }

        if (dst.Mode == Mode.Container && dst.Inv != null && dst.Accepts != null && !dst.Accepts(g))
        {
            Flash("WRONG SLOT");
            return;  // nothing moves - the item goes back where the drag began
        }

        if (dst.Mode == Mode.SellSink && src.Mode == Mode.Container)
        {
            int unit = dst.UnitPrice?.Invoke(g) ?? Trade.SellValue(g);
            if (unit <= 0) { Flash("NO BUYER FOR " + Trade.Label(g)); return; }
            if (src.Inv.Remove(g, drag))
            {
                _player.Mercury += unit * drag;
                Flash($"SOLD {drag} {Trade.Label(g)}  +{unit * drag} Hg");
                _player.Save();
            }
            return;
        }

        if (dst.Mode == Mode.Container && src.Mode == Mode.Shop)
        {
            int price = src.UnitPrice?.Invoke(g) ?? Trade.Price(g);
            int canPay = price > 0 ? (int)(_player.Mercury / price) : drag;
            int n = Math.Min(Math.Min(drag, dst.Inv.AcceptCount(g, drag)), canPay);
            if (n > 0)
            {
                _player.Mercury -= n * price;
                src.Inv.Remove(g, n);
                dst.Inv.Add(g, n);
                Flash($"BOUGHT {n} {Trade.Label(g)}  -{n * price} Hg");
                _player.Save();
            }
            else Flash(canPay < 1 ? "NOT ENOUGH MERCURY" : "NO ROOM IN BACKPACK");
            return;
        }

        if (dst.Mode == Mode.Container && src.Mode == Mode.Container)
        {
            int fits = dst.Inv.AcceptCount(g, drag);
            if (fits > 0 && RemoveFromSource(src, g, fits))
            { dst.Inv.Add(g, fits); _player.Save(); return; }
            // A restricted panel that takes none of it: swap its current good back to the
            // source.
            if (fits == 0 && dst.Accepts != null)
            {
                Good other = Good.Water;
                int oc = 0;
                foreach (var pair in dst.Inv.Items()) { other = pair.Item1; oc = pair.Item2; break; }
                if (oc > 0 && other != g
                    && (src.Accepts == null || src.Accepts(other)))
                {
                    if (UnequipOverflowsPack(other)) { Flash("PACK FULL - FREE A SLOT FIRST"); return; }
                    if (RemoveFromSource(src, g, drag))
                    {
                        dst.Inv.Remove(other, oc);
                        dst.Inv.Add(g, drag);
                        if (src.Inv.Positional && _dragSlot >= 0) src.Inv.TryPlaceAt(other, oc, _dragSlot);
                        else src.Inv.Add(other, oc);
                        _player.Save();
                    }
                }
            }
        }
    }

    public void Draw(SpriteBatch sb, IReadOnlyList<Panel> panels, string title = "INVENTORY")
    {
        _panels = panels;
        _slotHits.Clear(); _cellHits.Clear(); _listingHits.Clear(); _panelHits.Clear();

        Rect(sb, 0, 0, 800, 480, Backdrop);
        Fonts.Draw(sb, title, 24, 14, 3, Gold);
        string mercury = $"Hg {(int)MathF.Floor(_player.Mercury)}";
        Fonts.Draw(sb, mercury, 800 - Fonts.Width(mercury, 2) - 14, 16, 2, Gold);
        if (_noteT > 0) Fonts.Draw(sb, _note, 24, 44, 2, Ink);
        Fonts.Draw(sb, "DRAG TO MOVE / TRADE   I OR BKSP CLOSE", 24, 452, 1, Dim);

        for (int i = 0; i < panels.Count; i++) DrawPanel(sb, panels[i], i);

        if (_dragging)
        {
            bool destroying = AllowDestroy && !NearAnyPanel();
            var r = new Rectangle((int)_mouse.X - 28, (int)_mouse.Y - 24, 56, 48);
            DrawChip(sb, r, _dragGood, _dragCount, floating: true, 0);
            if (destroying)
            {
                Rect(sb, r.X, r.Y, r.Width, r.Height, DestroyFill);
                Fonts.Draw(sb, "DESTROY", r.X - 4, r.Y - 12, 1, DestroyInk);
            }
        }

        if (_splitOpen) DrawSplitOverlay(sb);
        if (_priceOpen) DrawPriceOverlay(sb);
    }

    private void DrawSplitOverlay(SpriteBatch sb)
    {
        Rect(sb, 0, 0, 800, 480, new Color(0, 0, 0) * 0.55f);
        int w = 320, h = 116;
        int x = (800 - w) / 2, y = (480 - h) / 2;
        Rect(sb, x - 2, y - 2, w + 4, h + 4, SlotEdge);
        Rect(sb, x, y, w, h, PanelBg);
        Fonts.Draw(sb, "SPLIT " + Trade.Label(_dragGood), x + 16, y + 14, 2, Gold);
        string box = "AMOUNT: " + (_splitEntry.Length == 0 ? "_" : _splitEntry) + " / " + _splitMax;
        Fonts.Draw(sb, box, x + 16, y + 46, 2, Ink);
        Fonts.Draw(sb, "ENTER = GRAB   ESC = CANCEL", x + 16, y + 84, 1, Dim);
    }

    private void DrawPriceOverlay(SpriteBatch sb)
    {
        Rect(sb, 0, 0, 800, 480, new Color(0, 0, 0) * 0.55f);
        int w = 340, h = 116;
        int x = (800 - w) / 2, y = (480 - h) / 2;
        Rect(sb, x - 2, y - 2, w + 4, h + 4, SlotEdge);
        Rect(sb, x, y, w, h, PanelBg);
        Fonts.Draw(sb, "LIST " + Trade.Label(_postGood) + " x" + _postQty, x + 16, y + 14, 2, Gold);
        string box = "PRICE: " + (_priceEntry.Length == 0 ? "_" : _priceEntry) + " Hg EACH";
        Fonts.Draw(sb, box, x + 16, y + 46, 2, Ink);
        Fonts.Draw(sb, "ENTER = LIST   ESC = CANCEL", x + 16, y + 84, 1, Dim);
    }

    private void DrawPanel(SpriteBatch sb, Panel p, int idx)
    {
        Rect(sb, p.Area.X - 4, p.Area.Y - 4, p.Area.Width + 8, p.Area.Height + 8, p.Mode == Mode.SellSink ? SellEdge : SlotEdge);
        Rect(sb, p.Area.X, p.Area.Y, p.Area.Width, p.Area.Height, PanelBg);
        Fonts.Draw(sb, p.Title, p.Area.X + 6, p.Area.Y - 22, 2, Ink);
        _panelHits.Add((p.Area, idx));

        if (p.Mode == Mode.SellSink)
        {
            Fonts.Draw(sb, "DROP AN ITEM", p.Area.X + 14, p.Area.Y + p.Area.Height / 2 - 14, 1, Dim);
            Fonts.Draw(sb, "HERE TO SELL", p.Area.X + 14, p.Area.Y + p.Area.Height / 2, 1, Dim);
            return;
        }

        if (p.Mode == Mode.AuctionListing) { DrawListings(sb, p, idx); return; }

        int rows = (p.SlotCount + p.Cols - 1) / p.Cols;
        int slotW = p.Area.Width / p.Cols;
        int slotH = p.Area.Height / rows;

        const int inset = 5;
        for (int i = 0; i < p.SlotCount; i++)
        {
            int col = i % p.Cols, row = i / p.Cols;
            var r = new Rectangle(p.Area.X + col * slotW + inset, p.Area.Y + row * slotH + inset, slotW - 2 * inset, slotH - 2 * inset);
            Rect(sb, r.X, r.Y, r.Width, r.Height, SlotBg);
            _cellHits.Add((r, idx, i));

            // The slot being dragged is hidden; while a split is on the cursor, only the part
            // left behind is shown.
            var hold = p.Inv.SlotAt(i);
            if (hold == null) continue;
            bool hidden = _dragging && _dragPanel == idx && i == _dragSlot;
            int unitPrice = p.Mode == Mode.Shop ? (p.UnitPrice?.Invoke(hold.Good) ?? Trade.Price(hold.Good)) : 0;
            int showCount = hold.Count;
            bool show = true;
            if (hidden)
            {
                if (_placing) { showCount = hold.Count - _dragCount; show = showCount > 0; } else show = false;
            }
            if (show) DrawChip(sb, r, hold.Good, showCount, floating: false, unitPrice, Math.Max(1, p.TextScale));
            _slotHits.Add((r, idx, i, hold.Good, hold.Count));
        }
    }

    /// <summary>
    /// An AuctionListing panel draws Listing entries instead of inventory slots, each with its
    /// quantity, unit price, and the seller's name.
    /// </summary>
    private void DrawListings(SpriteBatch sb, Panel p, int idx)
    {
        var listings = p.Listings ?? Array.Empty<Listing>();
        int rows = (p.SlotCount + p.Cols - 1) / p.Cols;
        int slotW = p.Area.Width / p.Cols;
        int slotH = p.Area.Height / rows;
        const int inset = 5;
        int textScale = Math.Max(1, p.TextScale);

        for (int i = 0; i < p.SlotCount; i++)
        {
            int col = i % p.Cols, row = i / p.Cols;
            var r = new Rectangle(p.Area.X + col * slotW + inset, p.Area.Y + row * slotH + inset,
                slotW - 2 * inset, slotH - 2 * inset);
            Rect(sb, r.X, r.Y, r.Width, r.Height, SlotBg);

            if (i >= listings.Count) continue;
            var l = listings[i];
            bool hidden = _dragging && _dragPanel == idx && ReferenceEquals(_dragListing, l);
            if (!hidden) DrawListingChip(sb, r, l, textScale);
            _listingHits.Add((r, idx, l));
        }

        if (listings.Count == 0)
        {
            // Posting panel (OnPost set) and empty hint differ: "drag a good" vs "no listings".
            bool posting = p.OnPost != null;
            Fonts.Draw(sb, posting ? "DRAG A GOOD" : "NO LISTINGS", p.Area.X + 12, p.Area.Y + p.Area.Height / 2 - 14, textScale, Dim);
            Fonts.Draw(sb, posting ? "HERE TO POST" : "FOR THIS GOOD", p.Area.X + 12, p.Area.Y + p.Area.Height / 2, textScale, Dim);
        }
    }

    private void DrawListingChip(SpriteBatch sb, Rectangle r, Listing l, int textScale)
    {
        DrawChip(sb, r, l.Good, l.Qty, floating: false, l.UnitPrice, textScale);
        string seller = l.Seller.Length > 6 ? l.Seller.Substring(0, 6) : l.Seller;
        Fonts.Draw(sb, seller, r.X + r.Width - Fonts.Width(seller, 1) - 3, r.Y + 3, 1, Dim);
    }

    private void DrawChip(SpriteBatch sb, Rectangle r, Good g, int count, bool floating, int price, int textScale = 1)
    {
        if (floating) Rect(sb, r.X, r.Y, r.Width, r.Height, PanelBg);

        var icon = ItemIcons.Get(g);
        string name = Trade.Label(g);
        while (name.Length > 3 && Fonts.Width(name, textScale) > r.Width - 8) name = name.Substring(0, name.Length - 1);

        // The icon is scaled to leave room below it for the text lines at the current text
        // scale.
        int iconReserve = textScale >= 2 ? 40 : 30;
        int textLine = textScale >= 2 ? 16 : 12;
        int nextY;
        if (icon != null)
        {
            int maxH = Math.Max(8, r.Height - iconReserve);
            int s = Math.Max(1, Math.Min((r.Width - 8) / icon.Width, maxH / icon.Height));
            int iw = icon.Width * s, ih = icon.Height * s;
            sb.Draw(icon, new Rectangle(r.X + (r.Width - iw) / 2, r.Y + 4, iw, ih), Color.White);
            nextY = r.Y + 4 + ih + 2;
        }
        else
        {
            Rect(sb, r.X + 4, r.Y + 4, r.Width - 8, 12, GoodColor(g));
            nextY = r.Y + 19;
        }
        Fonts.Draw(sb, name, r.X + 4, nextY, textScale, Ink);
        if (Trade.Stackable(g) || count > 1)
        {
            string n = "x" + count;
            Fonts.Draw(sb, n, r.X + r.Width - Fonts.Width(n, textScale) - 4, r.Y + r.Height - textLine, textScale, Gold);
        }
        if (price > 0) Fonts.Draw(sb, price + "Hg", r.X + 4, r.Y + r.Height - textLine, textScale, Gold);
    }

    public static Color GoodColor(Good g) => g switch
    {
        Good.Mercury => new Color(200, 200, 212),
        Good.Water => new Color(90, 150, 235),
        Good.Grain => new Color(210, 190, 110),
        Good.Ore => new Color(150, 130, 110),
        Good.Cloth => new Color(180, 120, 200),
        Good.Spice => new Color(214, 120, 70),
        Good.Relic => new Color(180, 120, 220),
        Good.Scrap => new Color(140, 140, 140),
        Good.Alloy => new Color(170, 180, 190),
        Good.MapPage => new Color(230, 220, 180),
        Good.Plant => new Color(110, 200, 120),
        Good.Aluminum => new Color(170, 178, 186),
        Good.LurkerBlood => new Color(150, 40, 48),
        Good.Dirt => new Color(120, 92, 64),
        Good.Food => new Color(228, 150, 70),
        Good.Copper => new Color(190, 110, 70),
        Good.Sulfur => new Color(220, 205, 80),
        Good.Ooze => new Color(80, 200, 90),
        Good.BurningDown => new Color(240, 110, 45),
        Good.GunRapidFire => new Color(200, 96, 74),
        Good.GunEmberCannon => new Color(196, 74, 46),
        Good.BootsHighJump => new Color(90, 140, 210),
        Good.FireArmor => new Color(220, 90, 50),
        Good.CopperBar => new Color(190, 110, 70),
        Good.BridgeToken => new Color(180, 186, 196),
        Good.MercuryRefineryToken => new Color(200, 130, 118),
        Good.DefenseFortToken => new Color(150, 158, 168),
        Good.FarmToken => new Color(150, 190, 110),
        Good.BlueprintFarm => new Color(150, 190, 110),
        Good.LumberMillToken => new Color(150, 110, 66),
        Good.BlueprintLumberMill => new Color(150, 110, 66),
        Good.Wood => new Color(150, 108, 66),
        Good.Nails => new Color(170, 176, 188),
        Good.Kiln => new Color(200, 130, 80),
        Good.GasTorch => new Color(120, 190, 240),
        Good.Contract => new Color(205, 95, 80),
        Good.BlueprintBaseToken => new Color(230, 200, 110),
        Good.BlueprintMercuryRefinery => new Color(200, 208, 218),
        Good.BlueprintDefenseFort => new Color(180, 150, 110),
        Good.SchematicAirTank => new Color(150, 215, 240),
        Good.SchematicLongRangeDetector => new Color(140, 235, 190),
        Good.LongRangeDetector => new Color(120, 230, 180),
        Good.ShortRangeDetector => new Color(235, 210, 120),
        Good.SchematicShipShield => new Color(160, 180, 245),
        Good.ShipShield => new Color(110, 185, 245),
        Good.AirTank => new Color(120, 210, 240),
        Good.PlanetPageBeacon => new Color(120, 200, 235),
        Good.PlanetPageEmber => new Color(230, 110, 55),
        Good.Backpack4Slot => new Color(170, 120, 78),
        _ => new Color(120, 120, 120),
    };

    private void Rect(SpriteBatch sb, int x, int y, int w, int h, Color c) =>
        sb.Draw(_pixel, new Rectangle(x, y, w, h), c);
}
