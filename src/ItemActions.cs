namespace Scroller;

/// <summary>
/// One place that owns what each item BECOMES when its tile is selected in the exterior inventory.
/// It only ever consumes an item the player EXPLICITLY selected.
/// </summary>
public static class ItemActions
{
    /// <summary>Days of supply restored per eaten / drunk unit.</summary>
    public const double FoodRestoreDays = 1.0 / 3;
    public const double WaterRestoreDays = 1.0 / 3;

    /// <summary>Banked cash a Frozen Mercury bar is worth once thawed.</summary>
    public const int FrozenMercuryYield = 50;

    /// <summary>Result of an item action: why it did/didn't happen, for the eyeball's flash line.</summary>
    public struct Result
    {
        public bool Ok;
        public string Message;
    }
    static Result No(string m) => new() { Ok = false, Message = m };
    static Result Yes(string m) => new() { Ok = true, Message = m };

    // ---------- consumables ----------

    /// <summary>
    /// Supply gate — water can be drunk while below 8 days of stores, food eaten while below 14.
    /// </summary>
    public static bool CanConsume(Good g, ShipResources res) => g switch
    {
        Good.Water => res.Water < ShipResources.WaterFull,
        Good.Food  => res.Food  < ShipResources.FoodFull,
        _ => false,
    };

    /// <summary>Eat/drink one unit (not before <see cref="CanConsume"/>): restore days + remove the item.</summary>
    public static Result Consume(Good g, Inventory from, ShipResources res)
    {
        if (from.Count(g) <= 0) return No("NONE TO USE");
        if (!CanConsume(g, res)) return No(g == Good.Food ? "FOOD STORES FULL" : g == Good.Water ? "WATER STORES FULL" : "CAN'T USE " + Trade.Label(g));
        if (!from.Remove(g, 1)) return No("NONE TO USE");
        switch (g)
        {
            case Good.Food: res.AddFood(FoodRestoreDays); return Yes("ATE FOOD");
            case Good.Water: res.AddWater(WaterRestoreDays); return Yes("DRANK WATER");
            default: return No("CAN'T USE");
        }
    }

    /// <summary>
    /// Eat one food for +1 health ON FOOT (exterior inventory). The returned <paramref name="heal"/> is
    /// applied by the caller to its own health state; nothing here earns or sells anything.
    /// </summary>
    public static Result ConsumeOnFoot(Good g, Inventory from, int health, int maxHealth, out int heal)
    {
        heal = 0;
        if (g != Good.Food) return No(g == Good.Water ? "CAN'T DRINK ON FOOT" : "CAN'T USE " + Trade.Label(g));
        if (from.Count(Good.Food) <= 0) return No("NO FOOD");
        if (health >= maxHealth) return No("HEALTH FULL");
        if (!from.Remove(Good.Food, 1)) return No("NO FOOD");
        heal = 1;
        return Yes("ATE FOOD +1 HP");
    }

    // ---------- planet information page ----------

    /// <summary>Display name of a planet page, or null when <paramref name="g"/> is not one.</summary>
    public static string PlanetPageName(Good g) => g switch
    {
        Good.CorePlanetPage => "CORE",
        Good.PlanetPageBeacon => "BEACON",
        Good.PlanetPageEmber => "EMBER",
        _ => null,
    };

    /// <summary>Is <paramref name="g"/> a planet page (sellable at a rock terminal)?</summary>
    public static bool IsPlanetPage(Good g) => PlanetPageName(g) != null;

    /// <summary>
    /// Creature-page name for the inventory section, or null when <paramref name="g"/> is not one.
    /// </summary>
    public static string CritterPageName(Good g) => g switch
    {
        Good.CritterPageLurker => "LURKER",
        Good.CritterPageSkitter => "SKITTER",
        Good.CritterPagePopper => "POPPER",
        Good.CritterPageCreeper => "CREEPER",
        Good.CritterPageOozer => "OOZER",
        Good.CritterPageEmberfang => "EMBERFANG",
        Good.CritterPageFlicker => "FLICKER",
        Good.CritterPageScorcher => "SCORCHER",
        _ => null,
    };

    /// <summary>Is <paramref name="g"/> a natives page (sellable at a rock terminal)?</summary>
    public static bool IsCritterPage(Good g) => CritterPageName(g) != null;

    // ---------- frozen mercury ----------

    /// <summary>Only a Frozen Mercury bar can be thawed.</summary>
    public static bool IsThawable(Good g) => g == Good.FrozenMercuryBar;

    /// <summary>Thaw a bar: removes one Frozen Mercury bar from the inventory; false when there is none.</summary>
    public static bool ThawFrozenMercury(Inventory from)
        => from.Count(Good.FrozenMercuryBar) > 0 && from.Remove(Good.FrozenMercuryBar, 1);

    /// <summary>
    /// Banked Mercury is the wallet — so BANK dumps every unit of Mercury you carry into the wallet
    /// in one go (the exterior inventory's bank section).
    /// </summary>
    public static Result BankMercury(Inventory from, ref float wallet)
    {
        int n = from.Count(Good.Mercury);
        if (n <= 0) return No("NO MERCURY");
        if (!from.Remove(Good.Mercury, n)) return No("NO MERCURY");
        wallet += n;
        return Yes("BANKED +" + n + " Hg");
    }

    // ---------- dashboard hold (ship exterior, A at F1/F2) ----------

    /// <summary>
    /// Whether THIS good offers the dashboard's contextual action row.
    /// </summary>
    public static bool HasDashboardAction(Good g) => g == Good.Mercury;

    /// <summary>
    /// Charge the ship tank from a Mercury stock: consume what the tank can take — fuel +1 each
    /// (Mercury and fuel 1:1). Returns why/how-much for the hold flash.
    /// </summary>
    public static Result DashboardActivate(Good g, Inventory from, ref float fuel, float tankMax)
    {
        if (g != Good.Mercury) return No("");
        int have = from.Count(Good.Mercury);
        int room = (int)System.MathF.Max(0, tankMax - fuel);
        int n = System.Math.Min(have, room);
        if (n <= 0) return No(have <= 0 ? "NO MERCURY" : "TANK FULL");
        from.Remove(Good.Mercury, n);
        fuel += n;
        return Yes("FUELED +" + n);
    }
}
