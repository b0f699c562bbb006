/*
 * Exercises Inventory in positional and plain modes, the TradeOps buy, sell and refuel helpers,
 * and Crafting. Positional inventories are checked cell by cell: placing, refusing a taken cell,
 * reusing freed cells and shrinking capacity without losing items. The trade and crafting tests
 * also check that a refused operation leaves money and stock as they were.
 */
using Scroller;
using Xunit;

public class InventoryTests
{
    [Fact]
    public void PositionalInventoryPlacesByCellAndRefusesATakenCell()
    {
        var inv = new Inventory(4, positional: true);
        // TryPlaceAt takes the good, a count and a cell, and returns how many it placed; 0 means
        // refused.
        Assert.Equal(1, inv.TryPlaceAt(Good.GunReacher, 1, 2));
        Assert.Equal(0, inv.TryPlaceAt(Good.Lamp, 1, 2));          // another good holds the cell
        // A capacity of 4 gives cells 0 to 3, so cell 4 is out of range.
        Assert.Equal(0, inv.TryPlaceAt(Good.Ore, 1, 4));           // past the capacity
        Assert.Equal(5, inv.Add(Good.Ore, 5));                      // fills the lowest free cell
        Assert.Equal(Good.Ore, inv.SlotAt(0).Good);
        Assert.Equal(1, inv.FirstFreePos());
        Assert.Equal(Good.GunReacher, inv.SlotAt(2).Good);

        var unbounded = new Inventory(positional: true);
        unbounded.Add(Good.Lamp, 1);
        unbounded.Add(Good.Flashlight, 1);
        unbounded.RemoveFromSlot(0, 1);
        unbounded.Add(Good.Ore, 1);                                 // takes the freed cell, not the held one
        Assert.Equal((Good.Ore, Good.Flashlight), (unbounded.SlotAt(0)?.Good, unbounded.SlotAt(1)?.Good));
    }

    [Fact]
    public void CapacityShrinkMovesOutOfRangeCellsInAndNeverStrandsItems()
    {
        var inv = new Inventory(8, positional: true);
        inv.TryPlaceAt(Good.Lamp, 1, 6);
        // The lamp in cell 6 lies outside the new four cells and moves to cell 0, the lowest free
        // one.
        inv.SetCapacity(4);
        Assert.Equal(4, inv.Capacity);
        Assert.Equal(Good.Lamp, inv.SlotAt(0)?.Good);
        for (int i = 0; i < 4; i++) inv.AddNewStack(Good.Flashlight, 1);
        Assert.Equal(4, inv.UsedSlots);
        // Four cells are in use, so a request for two leaves the capacity at four.
        inv.SetCapacity(2);
        Assert.Equal(4, inv.Capacity);                              // never below what is held

        var wide = new Inventory(8, positional: true);
        foreach (int cell in new[] { 0, 1, 2, 7 }) wide.TryPlaceAt(Good.Lamp, 1, cell);
        wide.SetCapacity(2);                                        // held to four cells: the fourth is free
        Assert.Equal(4, wide.Capacity);
        Assert.NotNull(wide.SlotAt(3));
    }

    [Fact]
    public void StackablesMergeWithMercuryCappedAtFifty()
    {
        var inv = new Inventory(2);
        // Only 50 of the 70 go in, into a single slot. After that no more mercury is accepted,
        // although the second slot is still free.
        Assert.Equal(50, inv.Add(Good.Mercury, 70));
        Assert.Equal(1, inv.UsedSlots);
        Assert.False(inv.CanAccept(Good.Mercury, 1));
        Assert.Equal(1, inv.Add(Good.Lamp, 3));                     // equipment takes a slot each
        Assert.False(inv.HasFreeSlot);
    }

    [Fact]
    public void TradeOpsRefuseAWholeLotThatDoesNotFitOrIsNotAfforded()
    {
        float hg = 100;
        var pack = new Inventory(1);
        // Two ore at 15 Hg each cost 30, leaving 70 of the 100.
        Assert.True(TradeOps.Buy(ref hg, pack, Good.Ore, 2));       // 15 each
        Assert.Equal(70, hg);
        Assert.False(TradeOps.Buy(ref hg, pack, Good.Relic, 1));    // no free slot, no charge
        // A price of 71 is more than the 70 held, so it is refused and nothing is charged.
        Assert.False(TradeOps.BuyAt(ref hg, pack, Good.Ore, 1, 71));
        Assert.Equal(70, hg);
        // Selling the two ore back returns the 30 Hg, and a further sale fails because none are
        // left.
        Assert.True(TradeOps.Sell(ref hg, pack, Good.Ore, 2));
        Assert.Equal(100, hg);
        Assert.False(TradeOps.Sell(ref hg, pack, Good.Ore, 1));
        float fuel = 990;
        // Topping 990 up to the 1000 limit takes 10 units: the call returns 10, and the wallet
        // drops by 10 Hg.
        Assert.Equal(10, TradeOps.Refuel(ref hg, ref fuel, 1000));
        Assert.Equal((90f, 1000f), (hg, fuel));
        Assert.Equal(1200, Inventory.StartingCashFor(0));
        Assert.Equal(0, Inventory.StartingCashFor(9));
    }

    [Fact]
    public void CraftingConsumesPartsKeepsToolsAndRefusesShortStock()
    {
        var wax = System.Array.Find(Crafting.All, r => r.Output == Good.Wax);
        var shed = new Inventory(16, positional: true);
        shed.Add(Good.LurkerBlood, 4);
        shed.Add(Good.GasTorch, 1);
        // Four blood is not enough for the wax recipe, and the failed build takes nothing.
        Assert.False(Crafting.Build(wax, shed));
        Assert.Equal(4, shed.Count(Good.LurkerBlood));
        shed.Add(Good.LurkerBlood, 1);
        Assert.True(Crafting.Build(wax, shed));
        // With five blood, the build uses all five, yields one wax and leaves the torch in place
        // as a tool.
        Assert.Equal((0, 1, 1), (shed.Count(Good.LurkerBlood), shed.Count(Good.Wax), shed.Count(Good.GasTorch)));
        // Learned maps the schematic goods given to it onto the recipes they unlock.
        Assert.Contains(Crafting.Learned(new[] { Good.RecipeWax }), r => r.Output == Good.Wax);
    }
}
