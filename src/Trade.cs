using System;
using System.Collections.Generic;

namespace Scroller;

public static class Trade
{
    public static readonly Good[] Goods = { Good.Water, Good.Grain, Good.Ore, Good.Cloth, Good.Spice, Good.Relic };
    public static readonly Good[] Scrapes = { Good.Scrap, Good.Alloy };

    // Goods the market (auction block) may handle: every ordinary trade good, every scrape,
    // plus ALUMINUM, LURKER BLOOD, DIRT, FOOD, PLANT, PLASTIC SCRAP, BATTERY, FLASHLIGHT, WAX, LAMP, COPPER, SULFUR, OOZE, COAL, INDRIUM, BURNING DOWN, EMBERFANG VENOM.
    // PRIZE collectibles (MAP PAGE / BOOK / SCHEMATIC / TOKEN, the gun, boots, gifts) are NOT
    // traded and are excluded here.
    public static readonly Good[] Auctionable =
    {
        Good.Water, Good.Grain, Good.Ore, Good.Cloth, Good.Spice, Good.Relic, Good.Scrap, Good.Alloy,
        Good.Aluminum, Good.LurkerBlood, Good.Dirt, Good.Food, Good.Plant, Good.PlasticScrap, Good.Battery,
        Good.Flashlight, Good.Wax, Good.Lamp, Good.Copper, Good.Sulfur, Good.Ooze, Good.Coal, Good.Indrium,
        Good.BurningDown, Good.EmberfangVenom,
    };
    private static readonly HashSet<Good> AuctionableSet = new HashSet<Good>(Auctionable);
    public static bool IsAuctionable(Good g) => AuctionableSet.Contains(g);

    // All = the Base cycle (goods + scrape + the locked tier-5 materials), then every PRIZE
    // collectible (each appears once, in first-appearance order: base cycle, BEACON, EMBER).
    // Built by a helper so the merge has no self-reference.
    private static readonly Good[] BaseAll =
    {
        Good.Water, Good.Grain, Good.Ore, Good.Cloth, Good.Spice, Good.Relic, Good.Scrap, Good.Alloy,
        Good.Mercury, Good.MapPage, Good.Plant, Good.Aluminum, Good.LurkerBlood, Good.Dirt, Good.Food,
        Good.PlasticScrap, Good.Battery, Good.Flashlight, Good.Wax, Good.Lamp,
        Good.ShipShield, Good.LongRangeDetector, Good.ShortRangeDetector, Good.AirTank,
        Good.MercuryRefineryToken, Good.DefenseFortToken, Good.LumberMillToken,
        Good.Wood, Good.Nails, Good.BeaconCore,
    };

    // PRIZE pool tables: one (good, label) per reward landmark PER PLANET. Each planet's
    // prize landmark resolves through that planet's table (PlanetPrizes), so a planet's
    // prize pool can differ. The BEACON pool (`Prizes`) is the original set; the EMBER pool
    // (`EmberPrizes`) is the alternate table on planet 2.
    public static readonly (Good Item, string Label)[] PrizeList =
    {
        (Good.BlueprintFarm, "BLUEPRINT: FARM"),
        (Good.BlueprintLumberMill, "BLUEPRINT: LUMBER MILL"),
        (Good.Cinnabar, "CINNABAR"),
        (Good.GunReacher, "GUN: REACHER"),
        (Good.SwiftBoots, "SWIFT BOOTS"),
        (Good.FarmToken, "FARM TOKEN"),
        (Good.AluminumBar, "ALUMINUM BAR"),
        (Good.Kiln, "KILN"),
        (Good.GasTorch, "GAS TORCH"),
        (Good.CorePlanetPage, "CORE'S PLANET PAGE"),
        (Good.BookCritters, "BOOK: CRITTERS"),
        (Good.SchematicShortRangeDetector, "SCHEMATIC: SHORT RANGE DETECTOR"),
        (Good.Pencil, "PENCIL"),
        // CONTRACT reward (also an EMBER prize).
        (Good.Contract, "CONTRACT"),
        (Good.MetallurgyNails, "METALLURGY: NAILS"),
        (Good.SchematicBattery, "SCHEMATIC: BATTERY"),
        (Good.SchematicFlashlight, "SCHEMATIC: FLASHLIGHT"),
        (Good.SchematicLamp, "SCHEMATIC: LAMP"),
        (Good.RecipeWax, "RECIPE: WAX"),
        (Good.GunOucher, "GUN: OUCHER"),
        (Good.FrozenMercuryBar, "FROZEN MERCURY BAR"),
        (Good.Notebook, "NOTEBOOK"),
        (Good.BeaconArmor, "BEACON ARMOR"),
    };
    public static readonly Good[] Prizes = Array.ConvertAll(PrizeList, p => p.Item);

    // EMBER-planet (ID 2) prize landmarks — the alternate pool.
    public static readonly (Good Item, string Label)[] EmberPrizeList =
    {
        // The base token blueprint itself is a prize here.
        (Good.BlueprintBaseToken, "BLUEPRINT: BASE TOKEN"),
        (Good.GunRapidFire, "GUN: RAPID FIRE"),
        // The cannon itself as a prize (gun order: REACHER → OUCHER → RAPID FIRE → EMBER CANNON).
        (Good.GunEmberCannon, "GUN: EMBER CANNON"),
        (Good.SchematicAirTank, "SCHEMATIC: AIR TANK"),
        (Good.CopperBar, "COPPER BAR"),
        (Good.BridgeToken, "BRIDGE TOKEN"),
        (Good.PlanetPageBeacon, "PLANET: BEACON PAGE"),
        (Good.PlanetPageEmber, "PLANET: EMBER PAGE"),
        (Good.SchematicLongRangeDetector, "SCHEMATIC: LONG RANGE DETECTOR"),
        (Good.BlueprintMercuryRefinery, "BLUEPRINT: MERCURY REFINERY"),
        // CONTRACT reward (also a BEACON prize).
        (Good.Contract, "CONTRACT"),
        (Good.BootsHighJump, "BOOTS: HIGH JUMP"),
        (Good.SchematicShipShield, "SCHEMATIC: SHIP SHIELD"),
        (Good.BlueprintDefenseFort, "BLUEPRINT: DEFENSE FORT"),
        (Good.Backpack4Slot, "4 SLOT BACKPACK"),
        // The 2% ultra-rare EMBER drop (see PlanetRarePrize below).
        (Good.FireArmor, "FIRE ARMOR"),
    };
    public static readonly Good[] EmberPrizes = Array.ConvertAll(EmberPrizeList, p => p.Item);

    public const double EmberFireArmorChance = 0.02;

    // Critter Page subsets per landmark planet: BEACON = the five original critter types,
    // EMBER = the three EMBER critter types.
    public static readonly Good[] BeaconCritterPages =
    {
        Good.CritterPageLurker, Good.CritterPageSkitter, Good.CritterPagePopper,
        Good.CritterPageCreeper, Good.CritterPageOozer,
    };
    public static readonly Good[] EmberCritterPages =
    {
        Good.CritterPageFlicker, Good.CritterPageScorcher, Good.CritterPageEmberfang,
    };
    public static readonly Good[] CritterPages =
    {
        Good.CritterPageLurker, Good.CritterPageSkitter, Good.CritterPagePopper, Good.CritterPageCreeper,
        Good.CritterPageOozer, Good.CritterPageFlicker, Good.CritterPageScorcher, Good.CritterPageEmberfang,
    };
    private static readonly Dictionary<string, Good[]> PlanetCritterPageTables =
        new Dictionary<string, Good[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["BEACON"] = BeaconCritterPages,
            ["EMBER"] = EmberCritterPages,
        };
    public static Good[] PlanetCritterPages(string? planet) =>
        (planet != null && PlanetCritterPageTables.TryGetValue(planet, out var a)) ? a : CritterPages;

    private static readonly Dictionary<Good, string> CritterPageLabels = new Dictionary<Good, string>
    {
        [Good.CritterPageLurker] = "LURKER PAGE",
        [Good.CritterPageSkitter] = "SKITTER PAGE",
        [Good.CritterPagePopper] = "POPPER PAGE",
        [Good.CritterPageCreeper] = "CREEPER PAGE",
        [Good.CritterPageOozer] = "OOZER PAGE",
        [Good.CritterPageEmberfang] = "EMBERFANG PAGE",
        [Good.CritterPageFlicker] = "FLICKER PAGE",
        [Good.CritterPageScorcher] = "SCORCHER PAGE",
    };

    private static Dictionary<Good, string> BuildPrizeLabels()
    {
        var d = new Dictionary<Good, string>();
        foreach (var (item, label) in PrizeList) d[item] = label;
        foreach (var (item, label) in EmberPrizeList) d[item] = label;
        return d;
    }
    private static readonly Dictionary<Good, string> PrizeLabels = BuildPrizeLabels();

    public static readonly Good[] All = BuildAll();

    private static Good[] BuildAll()
    {
        var list = new List<Good>(BaseAll.Length + Prizes.Length + EmberPrizes.Length);
        var seen = new HashSet<Good>();
        foreach (var g in BaseAll) if (seen.Add(g)) list.Add(g);
        foreach (var g in Prizes) if (seen.Add(g)) list.Add(g);
        foreach (var g in EmberPrizes) if (seen.Add(g)) list.Add(g);
        return list.ToArray();
    }

    private static readonly HashSet<Good> NonStackable = new HashSet<Good> { Good.MapPage, Good.Plant };

    public static EquipKind EquipKindOf(Good g)
    {
        switch (g)
        {
            case Good.GunReacher:
            case Good.GunOucher:
            case Good.GunRapidFire:
            case Good.GunEmberCannon:
                return EquipKind.Gun;
            case Good.SwiftBoots:
            case Good.Flashlight:
            case Good.Lamp:
            case Good.BootsHighJump:
            case Good.Backpack4Slot:
                return EquipKind.Boost;
            case Good.BeaconArmor:
            case Good.FireArmor:
                return EquipKind.Armor;
            default:
                return EquipKind.None;
        }
    }

    public static bool Stackable(Good g) =>
        !NonStackable.Contains(g) && EquipKindOf(g) == EquipKind.None;

    public static int StackCap(Good g) => g == Good.Mercury ? 50 : (Stackable(g) ? int.MaxValue : 1);

    private static readonly Dictionary<Good, int> Values = new Dictionary<Good, int>
    {
        [Good.Water] = 4,    // LOW product
        [Good.Grain] = 7,    // MID product (living)
        [Good.Ore] = 15,     // MID product (mineral)
        [Good.Cloth] = 22,   // processed
        [Good.Spice] = 40,   // luxury
        [Good.Relic] = 120,  // exotic
        [Good.Scrap] = 3,    // scrape
        [Good.Alloy] = 9,    // finished scrape
    };

    public static int Value(Good g) => Values.GetValueOrDefault(g, 0);   // 0 = no listed value

    public static int Price(Good g) => Value(g);

    public static int SellValue(Good g) => Value(g);

    // Auction-block reserve: the good's value, or a default when it has no listed value.
    private const int DefaultAuctionValue = 6;
    public static int AuctionValue(Good g) => Value(g) > 0 ? Value(g) : DefaultAuctionValue;

    // Planet cores.
    public static IEnumerable<Good> PlanetCoreGoods => PlanetCores.Values;
    private static readonly Dictionary<string, Good> PlanetCores = new Dictionary<string, Good>(StringComparer.OrdinalIgnoreCase) { ["BEACON"] = Good.BeaconCore, };
    public static Good? PlanetCore(string? planet) => planet != null && PlanetCores.TryGetValue(planet, out var g) ? g : null;
    public static bool IsScrape(Good g) => g >= Good.Scrap && g <= Good.Alloy;

    // Per-planet prize tables; an unknown planet falls back to the BEACON pool.
    private static readonly Dictionary<string, Good[]> PlanetPrizeTables =
        new Dictionary<string, Good[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["BEACON"] = Prizes,
            ["EMBER"] = EmberPrizes,
        };
    public static Good[] PlanetPrizes(string? planet) =>
        (planet != null && PlanetPrizeTables.TryGetValue(planet, out var a)) ? a : Prizes;

    // The planet's rare prize and its drop chance; only EMBER has one (FIRE ARMOR).
    public static (Good? Item, double Chance) PlanetRarePrize(string? planet)
    {
        if (!string.Equals(planet, "EMBER", StringComparison.OrdinalIgnoreCase)) return (null, 0d);
        return (Good.FireArmor, EmberFireArmorChance);
    }

    // Learnable records: schematics, recipe records and blueprints.
    private static readonly HashSet<Good> Schematics = new HashSet<Good>
    {
        Good.SchematicShortRangeDetector, Good.SchematicBattery, Good.SchematicFlashlight,
        Good.SchematicLamp, Good.SchematicAirTank, Good.SchematicLongRangeDetector,
        Good.SchematicShipShield,
    };
    public static bool IsSchematic(Good g) => Schematics.Contains(g);

    private static readonly HashSet<Good> RecipeRecords = new HashSet<Good> { Good.MetallurgyNails, Good.RecipeWax,
        Good.MetallurgySmelting, };
    private static readonly HashSet<Good> Blueprints = new HashSet<Good> { Good.BlueprintBaseToken, Good.BlueprintMercuryRefinery, Good.BlueprintDefenseFort, Good.BlueprintFarm, Good.BlueprintLumberMill, };
    public static bool IsRecipeRecord(Good g) => RecipeRecords.Contains(g);
    public static bool IsBlueprint(Good g) => Blueprints.Contains(g);
    public static bool IsLearnable(Good g) => IsSchematic(g) || IsRecipeRecord(g) || IsBlueprint(g);

    public static string Label(Good g)
    {
        if (PrizeLabels.TryGetValue(g, out var pl)) return pl;
        if (CritterPageLabels.TryGetValue(g, out var cl)) return cl;
        switch (g)
        {
            case Good.LumberMillToken: return "LUMBER MILL TOKEN";
            case Good.DefenseFortToken: return "DEFENSE FORT TOKEN";
            case Good.MercuryRefineryToken: return "MERCURY REFINERY TOKEN";
            case Good.BaseToken: return "BASE TOKEN";
            case Good.PlasticScrap: return "PLASTIC SCRAP";
            case Good.LurkerBlood: return "LURKER BLOOD";
        }
        switch (g)
        {
            case Good.EmberfangVenom: return "EMBERFANG VENOM";
            case Good.BurningDown: return "BURNING DOWN";
            case Good.BeaconCore: return "BEACON'S CORE";
        }
        switch (g)
        {
            case Good.MetallurgySmelting: return "METALLURGY: SMELTING";
            case Good.AirTank: return "AIR TANK";
            case Good.ShortRangeDetector: return "SHORT RANGE DETECTOR";
            case Good.LongRangeDetector: return "LONG RANGE DETECTOR";
            case Good.ShipShield: return "SHIP SHIELD";
        }
        return g.ToString().ToUpperInvariant();   // fallback for any good without a label
    }
}
