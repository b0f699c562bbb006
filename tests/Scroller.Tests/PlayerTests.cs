/*
 * Tests Player defaults, saving and reloading through player.sav, equipment flags read from slots,
 * backpack capacity following the worn pack, notebook and pencil use, supply ticking and death,
 * and the banking of carried mercury. Every test starts with player.sav deleted, so a new Player
 * starts from its defaults. A second Player built after a Save reads back what the first one
 * wrote. One test runs the whole game through GameDriver to drag an item on the inventory screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Scroller;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the save is deleted before every test.
    /// </summary>
    public PlayerTests() => Saves.Clear("player.sav");

    [Fact]
    public void WhatThePlayerHoldsBanksLearnsAndWritesSurvivesARestart()
    {
        var p = new Player();
        Assert.Equal(1200f, p.Mercury);
        Assert.Equal(1000f, p.Fuel);
        p.Backpack.TryPlaceAt(Good.Ore, 7, 3);
        p.Ship.Add(Good.Food, 5);
        p.Gun.Add(Good.GunOucher, 1);
        p.Boost.Add(Good.Backpack4Slot, 1);
        // The four-slot pack in the boost slot raises the backpack to eight cells, which the lamp
        // placed at cell 6 needs.
        p.SyncBackpackCapacity();
        p.Backpack.TryPlaceAt(Good.Lamp, 1, 6);
        p.CoreWarehouse.Add(Good.BaseToken, 2);
        p.Mercury = 321.5f;
        p.Fuel = 640f;
        p.Learned.Add(Good.SchematicLamp);
        p.Backpack.Add(Good.Notebook, 1);
        p.Backpack.Add(Good.Pencil, 1);
        // The notebook has to be unlocked, and a pencil spent, before the note is kept.
        Assert.True(p.UnlockNotebook(p.Backpack));
        Assert.True(p.WriteNote("fresh water on verdant", p.Backpack));
        p.Resources.Food = 3.25;
        p.Save();

        var q = new Player();
        Assert.Equal((321.5f, 640f, 3.25), (q.Mercury, q.Fuel, q.Resources.Food));
        Assert.Equal(Good.Ore, q.Backpack.SlotAt(3).Good);
        Assert.Equal(7, q.Backpack.SlotAt(3).Count);
        Assert.Equal(Good.Lamp, q.Backpack.SlotAt(6).Good);
        // Eight cells come back because the pack was saved in the boost slot.
        Assert.Equal(8, q.Backpack.Capacity);
        Assert.Equal(5, q.Ship.Count(Good.Food));
        Assert.Equal(2, q.CoreWarehouse.Count(Good.BaseToken));
        Assert.Equal(Good.GunOucher, q.EquippedGun);
        Assert.Contains(Good.SchematicLamp, q.Learned);
        Assert.Equal(new[] { "fresh water on verdant" }, q.Notes);
        Assert.True(q.NotebookUnlocked);
        // The single note written used up one of the pencil's writes.
        Assert.Equal(Player.PencilWrites - 1, q.PencilWritesLeft);

        // Null and empty text leave the values already loaded untouched.
        q.LoadFromText(null);
        q.LoadFromText("");
        Assert.Equal(321.5f, q.Mercury);
    }

    [Fact]
    public void EquipmentFlagsReadTheirSlots()
    {
        var p = new Player();
        // A fresh player has no equipment flags set and no gun.
        Assert.False(p.HasFireArmor || p.HasBeaconArmor || p.HasBoots || p.HasHighJump || p.HasLamp || p.HasFlashlight || p.HasAirTank);
        Assert.Null(p.EquippedGun);
        p.Armor.Add(Good.FireArmor, 1);
        p.Boost.Add(Good.SwiftBoots, 1);
        p.Loadout.Add(Good.AirTank, 1);
        // Each flag reads its own slot: the armor, the boost slot and the loadout.
        Assert.True(p.HasFireArmor && p.HasBoots && p.HasAirTank);
        Assert.False(p.HasBeaconArmor || p.HasHighJump);
        p.Boost.Clear();
        // The boots flag clears as soon as the boots leave the slot, and a lamp in the boost slot
        // counts as a lamp.
        p.Boost.Add(Good.Lamp, 1);
        Assert.True(p.HasLamp && !p.HasBoots && !p.HasFlashlight);
        Assert.False(p.AnyPlanetCoreHeld());
        p.CoreWarehouse.Add(Good.BeaconCore, 1);
        Assert.True(p.AnyPlanetCoreHeld() && p.Owns(Good.BeaconCore));
    }

    [Fact]
    public void TheBackpackHasEightSlotsOnlyWhileTheFourSlotPackIsWorn()
    {
        var p = new Player();
        // Without the pack, syncing leaves the backpack at four cells.
        p.SyncBackpackCapacity();
        Assert.Equal(4, p.Backpack.Capacity);
        p.Boost.Add(Good.Backpack4Slot, 1);
        p.SyncBackpackCapacity();
        Assert.Equal(8, p.Backpack.Capacity);
        p.Backpack.TryPlaceAt(Good.Ore, 1, 7);
        p.Boost.Clear();
        p.SyncBackpackCapacity();
        Assert.Equal(4, p.Backpack.Capacity);
        Assert.Equal(1, p.Backpack.Count(Good.Ore));   // moved into the smaller bag, not lost
    }

    [Fact]
    public void TheFourSlotPackCannotBeDraggedIntoTheBagWhileItHoldsMoreThanFour()
    {
        using var g = new GameDriver();
        // The running game's own player and inventory screen are used, read through private
        // fields.
        var p = g.Get<Player>("_pilot");
        p.Boost.Add(Good.Backpack4Slot, 1);
        p.SyncBackpackCapacity();
        // Five lamps take more than four cells, so removing the pack would leave one with no cell.
        for (int i = 0; i < 5; i++) p.Backpack.AddNewStack(Good.Lamp, 1);
        var screen = g.Get<InventoryScreen>("_surfaceInv");
        var sb = g.Get<SpriteBatch>("_spriteBatch");
        // The screen is drawn once before the mouse updates, so that _cellHits holds the on-screen
        // cell rectangles read next.
        sb.Begin();
        screen.Draw(sb, (List<InventoryScreen.Panel>)g.Call("SurfacePanels"));
        sb.End();
        var cells = (IList)typeof(InventoryScreen).GetField("_cellHits", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
        var freeCell = ((Rectangle R, int Panel, int Cell))cells[6];   // the backpack's seventh cell
        var boost = new Point(475, 397);                             // the BOOST slot
        // Builds a mouse state at a point with the left button pressed or released.
        MouseState At(Point at, bool down) => new(at.X, at.Y, 0, down ? ButtonState.Pressed : 0, 0, 0, 0, 0);
        // These two updates press on the boost slot and release over the free cell, which is a
        // drag of the pack into the bag.
        screen.Update(At(boost, true), At(boost, false), 1, 0.016f);
        screen.Update(At(freeCell.R.Center, false), At(freeCell.R.Center, true), 1, 0.016f);
        // The drop is refused: the pack stays in the boost slot and cell 6 stays empty.
        Assert.Equal(1, p.Boost.Count(Good.Backpack4Slot));
        Assert.Null(p.Backpack.SlotAt(6));
    }

    [Fact]
    public void NotesNeedTheNotebookAndAPencilsWrites()
    {
        var p = new Player();
        var pack = p.Backpack;
        Assert.False(p.UnlockNotebook(pack));                     // no notebook to use up
        pack.Add(Good.Notebook, 2);
        pack.Add(Good.Pencil, 1);
        // A note cannot be written before the notebook is unlocked.
        Assert.False(p.WriteNote("too soon", pack));
        Assert.True(p.UnlockNotebook(pack));
        Assert.False(p.UnlockNotebook(pack));                     // already open: the second stays
        Assert.Equal(1, pack.Count(Good.Notebook));
        Assert.False(p.CanWriteNote());
        // With no pencil spent yet and no inventory to take one from, writing fails.
        Assert.False(p.WriteNote("from the book", null));         // no writes yet
        Assert.False(p.WriteNote("   ", pack));                   // nothing written, pencil kept
        Assert.Equal(1, pack.Count(Good.Pencil));
        // The first note uses up the pencil, which gives PencilWrites writes in all; one of them
        // is used here.
        Assert.True(p.WriteNote("first", pack));
        Assert.Equal(0, pack.Count(Good.Pencil));
        Assert.True(p.CanWriteNote());
        // The remaining writes need no inventory. Once they are gone, the next note is refused and
        // the count stays at PencilWrites.
        for (int i = 1; i < Player.PencilWrites; i++) Assert.True(p.WriteNote("line " + i, null));
        Assert.False(p.CanWriteNote());
        Assert.False(p.WriteNote("one too many", null));
        Assert.Equal(Player.PencilWrites, p.Notes.Count);
    }

    [Fact]
    public void SuppliesRunDownToStarvationAndDyingRefillsThem()
    {
        var p = new Player();
        Assert.False(p.Resources.Starved);
        p.Backpack.Add(Good.Food, 1);
        Assert.False(ItemActions.Consume(Good.Food, p.Backpack, p.Resources).Ok);   // stores full
        // Three days in seconds (259,200) leave 11 days of food.
        p.TickResources(3 * 24 * 3600f);
        Assert.Equal(11, p.Resources.Food, 3);
        Assert.True(ItemActions.Consume(Good.Food, p.Backpack, p.Resources).Ok);
        // Eating now adds FoodRestoreDays to the 11.
        Assert.Equal(11 + ItemActions.FoodRestoreDays, p.Resources.Food, 3);
        p.TickResources(8 * 24 * 3600f);
        Assert.True(p.Resources.Starved);                       // the water ran out first
        // Dying refills the supplies.
        p.Die();
        Assert.False(p.Resources.Starved);
        Assert.False(new Player().Resources.Starved);           // and the revival is saved
    }

    [Fact]
    public void LiftoffBanksTheCarriedMercury()
    {
        var p = new Player();
        p.Backpack.Add(Good.Mercury, 30);
        // Banking adds the 30 carried to the starting 1200, making 1230, and takes the mercury out
        // of the backpack.
        p.DepositShipMercury();
        Assert.Equal(1230f, p.Mercury);
        Assert.Equal(0, p.Backpack.Count(Good.Mercury));
    }
}
