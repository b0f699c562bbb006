namespace Scroller;

/// <summary>
/// The single shared inventory for the truss + exterior suit cargo — Cavernous Bag B / the short-haul
/// hopper / Creative's mound all read and write THIS (ARCHITECTURE, items/containers model).
///
/// Deliberately separate from <see cref="ShipResources"/> (core hull + reactor HP, always on, own
/// subsystems). Inventory holds the mutable goods the player carries / stores / sells.
/// </summary>
public sealed class Inventory
{
    /// <summary>What's in it — SortedDictionary ordered by <see cref="Good"/> enum value (resource-catalog order).</summary>
    public readonly SortedDictionary<Good, int> Goods = new();

    /// <summary>Fixed start for Flight Sim / Combat (ship-baseline). Throwaway — Menu/Start/Load ignore it.</summary>
    public const int StartingCash = 300;

    /// <summary>
    /// Starting cash for a FRESH run — derived, NOT hard-gated (a hard floor birthed the 150-Hg dead stick
    /// into the debtor tavern). <paramref name="runsCompleted"/> = BonusProgress's 3-flag fold (Mamba down /
    /// tank open / reactor open ⇒ 0..3): 1200 − 300·n. ⇒ NEW: 1200 (≈half a truss ≈ one reactor upgrade)
    /// · after First Steps: 900 (a coasting shuttle — Managed/Gun/Spaced-out) · after many: 600 (mine ~3
    /// ticks, can't carry one back — the small wall: mine more / fight more / shuttle). So "many runs"
    /// can exit the small wall but can't dodge the mercury loop into it.
    /// HYGIENE: migrates when the starter ROSTER changes; a first-death fresh run is the planned telling test.
    /// </summary>
    public static int StartingCashFor(int runsCompleted) => System.Math.Max(0, 1200 - 300 * runsCompleted);

    public int Count(Good g) => Goods.TryGetValue(g, out var n) ? n : 0;

    public void Add(Good g, int n = 1)
    {
        if (n <= 0) return;
        Goods[g] = Count(g) + n;     // Good enum order keeps Goods enumerating in catalog order
    }

    public bool Remove(Good g, int n = 1)
    {
        int have = Count(g);
        if (n <= 0 || have < n) return false;
        if (have == n) Goods.Remove(g);
        else Goods[g] = have - n;
        return true;
    }
}
