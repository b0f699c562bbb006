using System;
using System.Collections.Generic;
using System.Linq;

namespace Scroller;

public class Slot { public Good Good; public int Count; public int Pos = -1; }

public class Inventory
{
    /// <summary>Slot budget, mutable so an upgrade item can raise it mid-game.
    /// Raising just sets it; lowering never drops below the current slot count.</summary>
    public int Capacity { get; private set; }

    public void SetCapacity(int capacity)
    {
        if (capacity >= Capacity) { Capacity = capacity; return; }
        capacity = Math.Max(capacity, _slots.Count);   // the final budget: never strand an item
        // On a shrink, vacate any slot position that now falls outside the new budget BEFORE
        // setting Capacity — otherwise a live positional slot keeps its out-of-range Pos
        // (TryPlaceAt rejects pos >= Capacity) and FirstFreePos ignores it. Every displaced
        // item is routed to a free in-range position where one exists.
        if (Positional)
        {
            foreach (var s in _slots)
            {
                if (s.Pos < capacity) continue;
                int freePos = -1;
                for (int p = 0; p < capacity && freePos < 0; p++)
                    if (!_slots.Exists(o => o.Pos == p)) freePos = p;
                if (freePos >= 0) s.Pos = freePos;   // no free in-range spot: leave Pos as-is
            }
        }
        Capacity = Math.Max(capacity, _slots.Count);   // never strand an item
    }

    /// <summary>Positional mode: the inventory is a GRID — capacity is the total slot count
    /// and every item occupies a fixed slot index. Off by default so the inventory packs in
    /// acquisition order.</summary>
    public bool Positional { get; }

    public Inventory(int capacity = int.MaxValue, bool positional = false)
    { Capacity = capacity; Positional = positional; }

    /// <summary>
    /// Starting cash for a fresh run: 1200, less 300 for each of <paramref name="runsCompleted"/>
    /// (0..3), never below zero.
    /// </summary>
    public static int StartingCashFor(int runsCompleted) => Math.Max(0, 1200 - 300 * runsCompleted);

    private readonly List<Slot> _slots = new List<Slot>();
    public IReadOnlyList<Slot> Slots => _slots;
    public int UsedSlots => _slots.Count;
    public bool HasFreeSlot => _slots.Count < Capacity;
    public int FreeSlots => Capacity == int.MaxValue ? int.MaxValue : Math.Max(0, Capacity - _slots.Count);

    /// <summary>The slot holding grid position <paramref name="pos"/>, or null if that slot is
    /// empty / out of range. Positional mode only ever consults position-tagged slots; in
    /// packed mode (Pos = -1 everywhere) this degrades to plain index access.</summary>
    public Slot SlotAt(int pos)
    {
        if (pos < 0) return null;
        if (Positional) return _slots.Find(s => s.Pos == pos);
        return pos < _slots.Count ? _slots[pos] : null;
    }

    /// <summary>The lowest free grid position, or -1. An unbounded packed inventory answers the
    /// next packed index. Goods fill the lowest free position first.</summary>
    public int FirstFreePos()
    {
        if (Capacity == int.MaxValue && !Positional) return HasFreeSlot ? _slots.Count : -1;
        for (int p = 0; p < Capacity; p++)
        {
            bool taken = false;
            foreach (var s in _slots) if (s.Pos == p) { taken = true; break; }
            if (!taken) return p;
        }
        return -1;
    }

    public int Count(Good g)
    {
        int n = 0;
        foreach (var s in _slots) if (s.Good == g) n += s.Count;
        return n;
    }

    /// <summary>Total item count across every stack (scrape + trade goods).</summary>
    public int Total
    {
        get { int n = 0; foreach (var s in _slots) n += s.Count; return n; }
    }

    /// <summary>How many of <paramref name="g"/> fit RIGHT NOW (0..n) without overflowing: the
    /// remaining room in its stackable pile, bounded by free slots; a non-stackable good takes
    /// one fresh slot each (0 once every slot is used). Callers use this to cap a buy so goods
    /// can never silently vanish past the inventory budget — what doesn't fit stays in the shop.</summary>
    public int AcceptCount(Good g, int n)
    {
        if (n <= 0) return 0;
        if (Trade.Stackable(g))
        {
            var existing = _slots.Find(s => s.Good == g);
            int cap = Trade.StackCap(g);
            if (existing != null) return Math.Min(n, cap - existing.Count);
            if (!HasFreeSlot) return 0;
            return Math.Min(n, cap);
        }
        int free = Capacity == int.MaxValue ? n : Math.Max(0, Capacity - _slots.Count);
        return Math.Min(n, free);
    }

    public bool CanAccept(Good g, int n) => AcceptCount(g, n) >= n && n > 0;

    /// <summary>Stacks <paramref name="n"/> of <paramref name="g"/>, grouping like goods —
    /// stackable goods merge into one stack, up to the per-good cap (mercury: 50); non-stackables
    /// stay one-per-slot. Returns how many actually fit (the rest are left unplaced); callers
    /// should check CanAccept first so this never partially lands.</summary>
    public int Add(Good g, int n)
    {
        if (n <= 0) return 0;
        if (Positional) return AddPositional(g, n);
        if (Trade.Stackable(g))
        {
            var existing = _slots.Find(s => s.Good == g);
            if (existing == null)
            {
                if (!HasFreeSlot) return 0;
                existing = new Slot { Good = g, Count = 0 };
                _slots.Add(existing);
            }
            int take = Math.Min(n, Trade.StackCap(g) - existing.Count);   // a packed stack caps (mercury: 50)
            existing.Count += take;
            if (existing.Count == 0) _slots.Remove(existing);   // don't strand an empty entry
            return take;
        }
        int placed = 0;
        while (n > 0 && HasFreeSlot)
        {
            _slots.Add(new Slot { Good = g, Count = 1 });
            placed++;
            n--;
        }
        return placed;
    }

    /// <summary>Positional fill: extend existing stacks of the good, then occupy successive
    /// fresh grid positions in ascending order. Partial placement is honoured.</summary>
    private int AddPositional(Good g, int n)
    {
        int cap = Trade.Stackable(g) ? Trade.StackCap(g) : 1;
        int placed = 0;
        if (Trade.Stackable(g))
        {
            foreach (var s in _slots)
            {
                if (n <= 0) break;
                if (s.Good != g) continue;
                int take = Math.Min(n, cap - s.Count);
                s.Count += take; n -= take; placed += take;
            }
        }
        while (n > 0)
        {
            int pos = FirstFreePos();
            if (pos < 0) break;
            int take = Math.Min(n, cap);
            _slots.Add(new Slot { Good = g, Count = take, Pos = pos });
            n -= take; placed += take;
        }
        return placed;
    }

    // ---- grow-free stowing ----
    // Equipment/prizes/gifts need a NEW slot each and never stow past Capacity.

    /// <summary>Would taking n of a NEW stack of g fit without growing? Yes when the slot
    /// budget has room.</summary>
    public bool CanAddNewStack(Good g, int n)
    {
        if (n <= 0) return false;
        return HasFreeSlot;
    }

    /// <summary>Adds a FRESH stack (own slot) without growing the budget. Callers check the
    /// predicate first so this lands as a whole. Stackables respect the per-good cap (mercury:
    /// 50); non-stackables take one per slot. Positional inventories: the new slot takes the
    /// first free grid spot in budget (FirstFreePos stops at Capacity).
    /// </summary>
    public int AddNewStack(Good g, int n)
    {
        if (n <= 0 || !HasFreeSlot) return 0;
        int take = Trade.Stackable(g) ? Math.Min(n, Trade.StackCap(g)) : 1;
        int pos = -1;
        if (Positional) { pos = FirstFreePos(); if (pos < 0) return 0; }
        _slots.Add(new Slot { Good = g, Count = take, Pos = pos });
        return take;
    }

    /// <summary>Merges every stack of g into canonical stacks (max StackCap each).</summary>
    public void Consolidate(Good g)
    {
        int count = Count(g);
        if (count == 0) return;
        int cap = Trade.Stackable(g) ? Trade.StackCap(g) : 1;
        if (Positional)
        {
            var positions = new List<int>();
            foreach (var s in _slots) if (s.Good == g) positions.Add(s.Pos);
            positions.Sort();
            _slots.RemoveAll(s => s.Good == g);
            int i = 0;
            while (count > 0)
            {
                int take = Math.Min(count, cap);
                _slots.Add(new Slot { Good = g, Count = take, Pos = positions[i++] });
                count -= take;
            }
        }
        else
        {
            _slots.RemoveAll(s => s.Good == g);
            while (count > 0)
            {
                int take = Math.Min(count, cap);
                _slots.Add(new Slot { Good = g, Count = take });
                count -= take;
            }
        }
    }

    /// <summary>Merge n of g into the existing stack at grid position pos; an empty in-budget
    /// position takes a fresh stack up to StackCap; a conflicting good => 0. Positional
    /// inventories only.</summary>
    public int TryPlaceAt(Good g, int n, int pos)
    {
        if (n <= 0 || !Positional || pos < 0 || pos >= Capacity) return 0;
        int cap = Trade.Stackable(g) ? Trade.StackCap(g) : 1;   // non-stackables (MAP PAGE): one per slot
        var s = _slots.Find(x => x.Pos == pos);
        if (s == null)
        {
            int take = Math.Min(n, cap);
            _slots.Add(new Slot { Good = g, Count = take, Pos = pos });
            return take;
        }
        if (s.Good != g) return 0;
        int placed = Math.Min(n, Math.Max(0, cap - s.Count));   // a full stack refuses
        s.Count += placed;
        return placed;
    }

    /// <summary>Removes up to n from the slot at grid position pos. May empty the slot.</summary>
    public int RemoveFromSlot(int pos, int n)
    {
        if (n <= 0) return 0;
        int i = Positional ? _slots.FindIndex(s => s.Pos == pos) : (pos >= 0 && pos < _slots.Count ? pos : -1);
        if (i < 0) return 0;
        int take = Math.Min(n, _slots[i].Count);
        _slots[i].Count -= take;
        if (_slots[i].Count == 0) _slots.RemoveAt(i);
        return take;
    }

    public bool Remove(Good g, int n)
    {
        if (n <= 0 || Count(g) < n) return false;
        int left = n;
        for (int i = _slots.Count - 1; i >= 0 && left > 0; i--)
        {
            if (_slots[i].Good != g) continue;
            int take = Math.Min(left, _slots[i].Count);
            _slots[i].Count -= take;
            left -= take;
            if (_slots[i].Count == 0) _slots.RemoveAt(i);
        }
        return true;
    }

    public void Clear() => _slots.Clear();

    /// <summary>Held goods with count > 0, canonical order. Iterate <see cref="Trade.All"/>
    /// (MAP PAGES and other non-traded prizes included).</summary>
    public IEnumerable<(Good Good, int Count)> Items()
    {
        foreach (var g in Trade.All)
        {
            int n = Count(g);
            if (n > 0) yield return (g, n);
        }
    }

    public IEnumerable<(Good Good, int Count)> ScrapeItems()
    {
        foreach (var g in Trade.Scrapes)
        {
            int n = Count(g);
            if (n > 0) yield return (g, n);
        }
    }
}

/// <summary>Trade verbs: move mercury for goods. Goods and scrape move freely within an
/// inventory; only the cross-inventory moves enforce whole-op capacity.</summary>
public static class TradeOps
{
    /// <summary>Buy qty of g with mercury into dest's inventory; false if unaffordable or
    /// dest.CanAccept says no (the whole op is refused—never a partial stock move);
    /// mercury and inventory change only on success.</summary>
    public static bool Buy(ref float mercury, Inventory dest, Good g, int qty)
        => BuyAt(ref mercury, dest, g, qty, Trade.Price(g));

    /// <summary>Buy at an explicit unit price — lets a hub quote discounted or inflated prices
    /// without changing the good's canonical <see cref="Trade.Price"/>. Same capacity/mercury gates as Buy.</summary>
    public static bool BuyAt(ref float mercury, Inventory dest, Good g, int qty, int unitPrice)
    {
        if (qty <= 0 || !dest.CanAccept(g, qty)) return false;
        float cost = unitPrice * qty;
        if (mercury < cost) return false;
        mercury -= cost;
        dest.Add(g, qty);
        return true;
    }

    /// <summary>Sell qty of g from from's inventory for mercury at SellValue; false if it isn't held.</summary>
    public static bool Sell(ref float mercury, Inventory from, Good g, int qty)
        => SellAt(ref mercury, from, g, qty, Trade.SellValue(g));

    /// <summary>Sell at an explicit unit price — lets a hub quote discounted or inflated prices
    /// without changing the good's canonical <see cref="Trade.SellValue"/>. Same hold-gate as Sell.</summary>
    public static bool SellAt(ref float mercury, Inventory from, Good g, int qty, int unitPrice)
    {
        if (qty <= 0 || !from.Remove(g, qty)) return false;
        mercury += unitPrice * qty;
        return true;
    }

    /// <summary>Move qty of g from one inventory to another; false if from lacks it or to can't accept the lot.</summary>
    public static bool Move(Inventory from, Inventory to, Good g, int qty)
    {
        if (qty <= 0 || ReferenceEquals(from, to) || !to.CanAccept(g, qty)) return false;
        if (!from.Remove(g, qty)) return false;
        to.Add(g, qty);
        return true;
    }

    /// <summary>Pour up to whole mercury into the tank, capped at tankMax.
    /// Returns the amount actually moved (0 if nothing to pour / full).</summary>
    public static float Refuel(ref float mercury, ref float fuel, float tankMax)
    {
        float room = tankMax - fuel;
        if (room <= 0f || mercury <= 0f) return 0f;
        float amount = MathF.Min(room, mercury);
        fuel += amount;
        mercury -= amount;
        return amount;
    }
}
