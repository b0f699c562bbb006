namespace Scroller;

/// <summary>
/// Every item the game knows. Trade.BaseAll's order comes first (the catalogue order inventories list
/// in), then the prize pools, then the rest. Scrap and Alloy stay side by side: Trade.IsScrape reads
/// the range between them. Saves write goods by name, so the order may grow.
/// </summary>
public enum Good
{
    Water, Grain, Ore, Cloth, Spice, Relic, Scrap, Alloy,
    Mercury, MapPage, Plant, Aluminum, LurkerBlood, Dirt, Food,
    PlasticScrap, Battery, Flashlight, Wax, Lamp,
    ShipShield, LongRangeDetector, ShortRangeDetector, AirTank,
    MercuryRefineryToken, DefenseFortToken, LumberMillToken,
    Wood, Nails, BeaconCore,

    BlueprintFarm, BlueprintLumberMill, Cinnabar, GunReacher, SwiftBoots, FarmToken, AluminumBar, Kiln, GasTorch,
    CorePlanetPage, BookCritters, SchematicShortRangeDetector, Pencil, Contract, MetallurgyNails, SchematicBattery,
    SchematicFlashlight, SchematicLamp, RecipeWax, GunOucher, FrozenMercuryBar, Notebook, BeaconArmor,

    BlueprintBaseToken, GunRapidFire, GunEmberCannon, SchematicAirTank, CopperBar, BridgeToken, PlanetPageBeacon,
    PlanetPageEmber, SchematicLongRangeDetector, BlueprintMercuryRefinery, BootsHighJump, SchematicShipShield,
    BlueprintDefenseFort, Backpack4Slot, FireArmor,

    BaseToken, MetallurgySmelting, Copper, Sulfur, Ooze, Coal, Indrium, BurningDown, EmberfangVenom,
    CritterPageLurker, CritterPageSkitter, CritterPagePopper, CritterPageCreeper, CritterPageOozer,
    CritterPageFlicker, CritterPageScorcher, CritterPageEmberfang,
}

/// <summary>Which equipment slot a good goes in; None for everything that isn't worn.</summary>
public enum EquipKind { None, Gun, Boost, Armor }

/// <summary>A world's climate. Barren is first: it is the fallback for anything unknown.</summary>
public enum Biome { Barren, Lush, Volcanic, Ocean, Alien }

/// <summary>Which side of a block a crawler clings to.</summary>
public enum Surface { Floor, LeftWall, RightWall, Ceiling }

/// <summary>A planet as the scenes hand it around: its name and biome, and a seed for its looks.</summary>
public class PlanetProfile
{
    public string Name { get; }
    public Biome Biome { get; }

    public PlanetProfile(string name, Biome biome) { Name = name; Biome = biome; }

    /// <summary>The same on every run for the same name (FNV-1a over the name's characters).</summary>
    public int Seed
    {
        get
        {
            uint h = 2166136261;
            foreach (char c in Name ?? "") h = (h ^ c) * 16777619;
            return (int)(h & 0x7FFFFFFF);
        }
    }
}
