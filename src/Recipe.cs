/*
 * Defines crafting recipes as immutable values, a fixed table of every recipe, and helpers that
 * filter and use that table against an Inventory. Build calls CanBuild first, then consumes the
 * parts and adds the output. Tools must be held to build, but they are never consumed.
 */
using System.Collections.Generic;
using System.Linq;

namespace Scroller;

public readonly struct Recipe
{
    public readonly Good Output;
    public readonly int OutputCount;
    public readonly Good Schematic;
    public readonly (Good, int)[] Parts;
    /// <summary>
    /// Each tool needs a count of at least one in stock; Build never removes tools.
    /// </summary>
    public readonly Good[] Tools;

    /// <summary>
    /// Makes one unit of output and needs no tools.
    /// </summary>
    public Recipe(Good output, Good schematic, params (Good, int)[] parts)
        : this(output, 1, schematic, System.Array.Empty<Good>(), parts)
    {
    }

    public Recipe(Good output, Good schematic, Good[] tools, (Good, int)[] parts)
        : this(output, 1, schematic, tools, parts)
    {
    }

    public Recipe(Good output, int outputCount, Good schematic, Good[] tools, (Good, int)[] parts)
    {
        Output = output;
        OutputCount = outputCount;
        Schematic = schematic;
        // A null tools array becomes empty, so the tool checks in CanBuild and MissingTools pass
        // trivially.
        Tools = tools ?? System.Array.Empty<Good>();
        Parts = parts;
    }
}

public static class Crafting
{
    /// <summary>
    /// Aluminum and Copper both use MetallurgySmelting, so learning that one schematic unlocks both
    /// refining recipes.
    /// </summary>
    public static readonly Recipe[] All = new[]
    {
        // Schematic + simple parts (materials or other manufactured things); no fabricator machine
        new Recipe(Good.Battery, Good.SchematicBattery, (Good.Cinnabar, 2), (Good.AluminumBar, 1)),
        new Recipe(Good.Flashlight, Good.SchematicFlashlight, (Good.PlasticScrap, 3), (Good.Battery, 1), (Good.Aluminum, 2), (Good.CopperBar, 1)),
        // Wax: lurker blood boiled at the gas torch
        new Recipe(Good.Wax, Good.RecipeWax, new[] { Good.GasTorch }, new[] { (Good.LurkerBlood, 5) }),
        new Recipe(Good.Lamp, Good.SchematicLamp, (Good.Aluminum, 15), (Good.Wax, 10)),
        new Recipe(Good.ShipShield, Good.SchematicShipShield, (Good.AluminumBar, 3), (Good.Indrium, 2)),
        new Recipe(Good.LongRangeDetector, Good.SchematicLongRangeDetector, (Good.AluminumBar, 2), (Good.CopperBar, 1)),
        new Recipe(Good.ShortRangeDetector, Good.SchematicShortRangeDetector, (Good.AluminumBar, 1), (Good.CopperBar, 1)),
        new Recipe(Good.AirTank, Good.SchematicAirTank, (Good.AluminumBar, 2), (Good.PlasticScrap, 4), (Good.CopperBar, 1)),
        new Recipe(Good.BaseToken, Good.BlueprintBaseToken, (Good.AluminumBar, 4), (Good.CopperBar, 1)),
        new Recipe(Good.MercuryRefineryToken, Good.BlueprintMercuryRefinery, (Good.AluminumBar, 3), (Good.CopperBar, 1)),
        new Recipe(Good.DefenseFortToken, Good.BlueprintDefenseFort, (Good.AluminumBar, 4), (Good.CopperBar, 1)),
        new Recipe(Good.FarmToken, Good.BlueprintFarm, (Good.AluminumBar, 2), (Good.PlasticScrap, 3), (Good.Plant, 2)),
        new Recipe(Good.LumberMillToken, Good.BlueprintLumberMill, (Good.AluminumBar, 3), (Good.PlasticScrap, 2)),

        // Metallurgy project byproducts; man-made
        new Recipe(Good.Nails, Good.MetallurgyNails, new[] { Good.Kiln, Good.GasTorch }, new[] { (Good.Aluminum, 2) }),
        // Refining shares the smelting schematic (one bar -> 10 units).
        new Recipe(Good.Aluminum, 10, Good.MetallurgySmelting, new[] { Good.Kiln, Good.GasTorch }, new[] { (Good.AluminumBar, 1) }),
        new Recipe(Good.Copper, 10, Good.MetallurgySmelting, new[] { Good.Kiln, Good.GasTorch }, new[] { (Good.CopperBar, 1) }),
    };

    public static IEnumerable<Recipe> Learned(ICollection<Good> learned)
    {
        // Returns recipes in table order and is evaluated lazily, so it reflects the learned
        // collection when enumerated.
        return All.Where(r => learned.Contains(r.Schematic));
    }

    public static bool CanBuild(Recipe r, Inventory stock)
    {
        // Both conditions must hold. For Lamp with 15 Aluminum and 9 Wax, the Wax check (9 >= 10)
        // fails, so the result is false.
        return r.Parts.All(p => stock.Count(p.Item1) >= p.Item2) && r.Tools.All(t => stock.Count(t) >= 1);
    }

    public static System.Collections.Generic.IEnumerable<Good> MissingTools(Recipe r, Inventory stock)
    {
        // Lists the required tools whose stock count is zero or less; it is lazy like Learned.
        return r.Tools.Where(t => stock.Count(t) <= 0);
    }

    public static bool Build(Recipe r, Inventory stock)
    {
        // Checking before any removal means a failed build leaves the stock untouched.
        if (!CanBuild(r, stock))
        {
            return false;
        }

        foreach ((Good good, int count) in r.Parts)
        {
            stock.Remove(good, count);
        }

        // Adds OutputCount units; for example, smelting one AluminumBar yields 10 Aluminum.
        stock.Add(r.Output, r.OutputCount);
        return true;
    }
}
