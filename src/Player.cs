using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Scroller;

/// <summary>Life support aboard: food and water in days of supply, power in percent.</summary>
public class ShipResources
{
    public const double FoodFull = 14, WaterFull = 8, EnergyFull = 100;

    public double Food = FoodFull, Water = WaterFull, Energy = EnergyFull;

    /// <summary>Out of food or out of water.</summary>
    public bool Starved => Food <= 0 || Water <= 0;

    public void AddFood(double days) => Food = Math.Min(FoodFull, Food + days);
    public void AddWater(double days) => Water = Math.Min(WaterFull, Water + days);
}

/// <summary>
/// The character every scene reads and changes: what is carried, worn and stored, the wallet and the
/// tank, what has been learned and written. Kept offline in player.sav beside the program.
/// </summary>
public class Player
{
    public const float TankMax = 1000f;
    /// <summary>Writes one Pencil adds to the notebook.</summary>
    public const int PencilWrites = 10;
    private const double SecondsPerDay = 24 * 3600.0;

    public readonly Inventory Backpack = new(4, positional: true);
    public readonly Inventory Ship = new(16, positional: true);
    public readonly Inventory Loadout = new(4, positional: true);
    public readonly Inventory CoreWarehouse = new(16, positional: true);
    public readonly Inventory Gun = new(1), Armor = new(1), Boost = new(1);

    public float Mercury = Inventory.StartingCashFor(0);
    public float Fuel = TankMax;
    public readonly ShipResources Resources = new();
    public readonly HashSet<Good> Learned = new();
    public readonly List<string> Notes = new();
    public bool NotebookUnlocked { get; private set; }
    public int PencilWritesLeft { get; private set; }

    private static string SavePath => Path.Combine(AppContext.BaseDirectory, "player.sav");

    public Player()
    {
        try { if (File.Exists(SavePath)) LoadFromText(File.ReadAllText(SavePath)); }
        catch (Exception e) when (e is IOException or FormatException or OverflowException) { }   // a fresh character then
    }

    private (string Name, Inventory Inv)[] Inventories => new[]
    {
        ("GUN", Gun), ("ARMOR", Armor), ("BOOST", Boost), ("BACKPACK", Backpack),
        ("SHIP", Ship), ("LOADOUT", Loadout), ("WAREHOUSE", CoreWarehouse),
    };

    public Good? EquippedGun => Gun.Slots.Count > 0 ? Gun.Slots[0].Good : null;
    public bool HasFireArmor => Armor.Count(Good.FireArmor) > 0;
    public bool HasBeaconArmor => Armor.Count(Good.BeaconArmor) > 0;
    public bool HasBoots => Boost.Count(Good.SwiftBoots) > 0;
    public bool HasHighJump => Boost.Count(Good.BootsHighJump) > 0;
    public bool HasLamp => Boost.Count(Good.Lamp) > 0;
    public bool HasFlashlight => Boost.Count(Good.Flashlight) > 0;
    public bool HasAirTank => Loadout.Count(Good.AirTank) > 0;

    /// <summary>Held anywhere: carried, worn, aboard or in the storage shed.</summary>
    public bool Owns(Good g) => Inventories.Any(i => i.Inv.Count(g) > 0);

    public bool AnyPlanetCoreHeld() => Trade.PlanetCoreGoods.Any(Owns);

    /// <summary>The four-slot backpack doubles the bag while it sits in the boost slot.</summary>
    public void SyncBackpackCapacity() => Backpack.SetCapacity(Boost.Count(Good.Backpack4Slot) > 0 ? 8 : 4);

    /// <summary>Uses up a Notebook from <paramref name="from"/>; false when one is already open.</summary>
    public bool UnlockNotebook(Inventory from)
    {
        if (NotebookUnlocked || !from.Remove(Good.Notebook, 1)) return false;
        NotebookUnlocked = true;
        return true;
    }

    public bool CanWriteNote() => NotebookUnlocked && PencilWritesLeft > 0;

    /// <summary>Writes a line in the notebook. From the notebook (<paramref name="pencilSource"/> null) it
    /// spends a write already held; with a source, a Pencil from it is used up for fresh writes.</summary>
    public bool WriteNote(string text, Inventory pencilSource)
    {
        if (!NotebookUnlocked || string.IsNullOrWhiteSpace(text)) return false;
        if (pencilSource != null)
        {
            if (!pencilSource.Remove(Good.Pencil, 1)) return false;
            PencilWritesLeft += PencilWrites;
        }
        if (PencilWritesLeft <= 0) return false;
        PencilWritesLeft--;
        Notes.Add(text.Trim());
        return true;
    }

    /// <summary>Banks the Mercury carried in the backpack into the wallet (at liftoff).</summary>
    public void DepositShipMercury() => ItemActions.BankMercury(Backpack, ref Mercury);

    /// <summary>Food and water run down a day of supply per day spent aboard.</summary>
    public void TickResources(float dt)
    {
        Resources.Food = Math.Max(0, Resources.Food - dt / SecondsPerDay);
        Resources.Water = Math.Max(0, Resources.Water - dt / SecondsPerDay);
    }

    /// <summary>Starvation: the pilot is revived at home with full stores.</summary>
    public void Die()
    {
        Resources.Food = ShipResources.FoodFull;
        Resources.Water = ShipResources.WaterFull;
        Save();
    }

    public void Save()
    {
        try { File.WriteAllText(SavePath, ToText()); }
        catch (IOException) { }
    }

    private string ToText()
    {
        var inv = CultureInfo.InvariantCulture;
        var lines = new List<string>
        {
            "MERCURY " + Mercury.ToString("R", inv),
            "FUEL " + Fuel.ToString("R", inv),
            "FOOD " + Resources.Food.ToString("R", inv),
            "WATER " + Resources.Water.ToString("R", inv),
            "ENERGY " + Resources.Energy.ToString("R", inv),
            "NOTEBOOK " + (NotebookUnlocked ? 1 : 0),
            "PENCIL " + PencilWritesLeft.ToString(inv),
        };
        foreach (var g in Learned) lines.Add("LEARNED " + g);
        foreach (var (name, i) in Inventories)
            foreach (var s in i.Slots)
                lines.Add($"INV {name} {s.Good} {s.Count.ToString(inv)} {s.Pos.ToString(inv)}");
        foreach (var n in Notes) lines.Add("NOTE " + n);
        return string.Join("\n", lines) + "\n";
    }

    /// <summary>Takes a save's text (from player.sav or the server); null or empty text changes nothing.</summary>
    public void LoadFromText(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        var inv = CultureInfo.InvariantCulture;
        foreach (var (_, i) in Inventories) i.Clear();
        Backpack.SetCapacity(8);   // room for an expanded bag's cells until the boost slot is read
        Learned.Clear();
        Notes.Clear();
        foreach (var raw in text.Split('\n'))
        {
            string line = raw.TrimEnd('\r');
            int sp = line.IndexOf(' ');
            if (sp < 0) continue;
            string key = line[..sp], rest = line[(sp + 1)..];
            string[] f = rest.Split(' ');
            switch (key)
            {
                case "MERCURY": Mercury = float.Parse(rest, inv); break;
                case "FUEL": Fuel = float.Parse(rest, inv); break;
                case "FOOD": Resources.Food = double.Parse(rest, inv); break;
                case "WATER": Resources.Water = double.Parse(rest, inv); break;
                case "ENERGY": Resources.Energy = double.Parse(rest, inv); break;
                case "NOTEBOOK": NotebookUnlocked = rest == "1"; break;
                case "PENCIL": PencilWritesLeft = int.Parse(rest, inv); break;
                case "NOTE": Notes.Add(rest); break;
                case "LEARNED":
                    if (Enum.TryParse(rest, out Good lg)) Learned.Add(lg);
                    break;
                case "INV":
                    if (f.Length < 4 || !Enum.TryParse(f[1], out Good g)) break;
                    var target = Array.Find(Inventories, x => x.Name == f[0]).Inv;
                    int n = int.Parse(f[2], inv), pos = int.Parse(f[3], inv);
                    if (target == null) break;
                    if (target.Positional && pos >= 0) target.TryPlaceAt(g, n, pos);
                    else target.Add(g, n);
                    break;
            }
        }
        SyncBackpackCapacity();
    }
}
