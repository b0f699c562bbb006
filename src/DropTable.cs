/*
 * Turns a random value r, expected in [0,1), into an item drop, or null for no drop, by testing
 * cumulative cutoffs in ascending order, so each band's width is that good's probability. Any
 * value past a table's last cutoff drops nothing. The kill wrappers first give a 0.01% chance of a
 * creature-specific critter page, then rescale r and pass it to that creature's base table. The
 * class holds only constants and keeps no state between calls.
 */
using System;

namespace Scroller;

public static class DropTable
{
    // Metals (2%): Mercury 1%, Aluminum 1%.
    private const double MetalEnd = 0.020;

    // Organic share (10%), split evenly: LurkerBlood, Dirt, Water.
    private const double Organic = 0.100;
    /// <summary>
    /// Org1 and Org2 are cumulative cutoffs at 0.02 + 0.1/3 and 0.02 + 2·0.1/3, which gives each
    /// organic good a 3.33% band ending at OrganicEnd (0.12).
    /// </summary>
    private const double Org1 = 0.05333333333333333;
    private const double Org2 = 0.08666666666666667;

    // Food (5%).
    private const double OrganicEnd = 0.12;
    private const double FoodEnd = 0.17;

    // Critter pages: a 0.01% chance checked before the creature's base table.
    private const double PageChance = 0.0001;

    // ---------- default table ----------

    public static Good? RollDefault(double r)
    {
        // The checks must stay in ascending order, because each one only bounds the band from
        // above. For example, r = 0.06 passes the metal cutoffs and Org1 (0.0533), then falls
        // under Org2 (0.0867) and returns Dirt.
        if (r < 0.01)
            return Good.Mercury;
        if (r < MetalEnd)
            return Good.Aluminum;
        if (r < Org1)
            return Good.LurkerBlood;
        if (r < Org2)
            return Good.Dirt;
        if (r < OrganicEnd)
            return Good.Water;
        if (r < FoodEnd)
            return Good.Food;

        // Any r of 0.17 or more, which is 83% of the range, drops nothing.
        return null;
    }

    // Alias for the default table.
    public static Good? Roll(double r) => RollDefault(r);

    // Creeper: food 5%, water 5%, mercury 5%, copper 2%, sulfur 2%.
    public static Good? RollCreeper(double r)
    {
        const double CreeperMercury = 0.15;
        const double CreeperSulfur = 0.19;

        // The comment's percentages are band widths, so the cumulative cutoffs are 0.05, 0.10,
        // 0.15, 0.17 and 0.19, and 81% of rolls drop nothing.
        if (r < 0.05) return Good.Food;
        if (r < 0.10) return Good.Water;
        if (r < CreeperMercury) return Good.Mercury;
        if (r < 0.17) return Good.Copper;
        if (r < CreeperSulfur) return Good.Sulfur;
        return null;
    }

    // Flicker: indrium 1%, mercury 3%, coal 3%, sulfur 3%, food 7%.
    public static Good? RollFlicker(double r)
    {
        const double FlickerIndrium = 0.01;

        if (r < FlickerIndrium) return Good.Indrium;
        if (r < 0.04) return Good.Mercury;
        if (r < 0.07) return Good.Coal;
        if (r < 0.10) return Good.Sulfur;
        if (r < 0.17) return Good.Food;
        return null;
    }

    // Scorcher: burning down 10%, indrium 1%, mercury 3%, coal 3%, sulfur 3%, food 5%.
    public static Good? RollScorcher(double r)
    {
        if (r < 0.10) return Good.BurningDown;
        if (r < 0.11) return Good.Indrium;
        if (r < 0.14) return Good.Mercury;
        if (r < 0.17) return Good.Coal;
        if (r < 0.20) return Good.Sulfur;
        if (r < 0.25) return Good.Food;
        // Bands reach 0.25 here, so 75% of rolls drop nothing.
        return null;
    }

    // Slime: ooze 5%, food 5%, water 5%.
    public static Good? RollSlime(double r)
    {
        const double Slime = 0.05;
        const double Food = 0.10;
        const double Water = 0.15;

        // The local Food and Water constants are cutoffs; the goods are written as Good.Food and
        // Good.Water, so the names don't clash.
        if (r < Slime) return Good.Ooze;
        if (r < Food) return Good.Food;
        if (r < Water) return Good.Water;
        return null;
    }

    // ---------- critter page wrappers ----------

    private static Good? RollWithPage(double r, Good page, Func<double, Good?> baseRoll)
    {
        // r below 0.0001 returns the page. Otherwise the roll is mapped from [PageChance,1) back
        // onto [0,1), so the base table keeps its proportions, each scaled by 0.9999 overall. For
        // example, r = 0.5 becomes 0.4999/0.9999 ≈ 0.49995.
        if (r < PageChance)
            return page;
        // Remainder funnels through the creature's own base table.
        return baseRoll((r - PageChance) / (1.0 - PageChance));
    }

    /// <summary>
    /// Lurker, Skitter and Popper all use the default table and differ only in the page they can
    /// drop.
    /// </summary>
    public static Good? RollLurker(double r) => RollWithPage(r, Good.CritterPageLurker, RollDefault);

    public static Good? RollSkitter(double r) => RollWithPage(r, Good.CritterPageSkitter, RollDefault);

    public static Good? RollPopper(double r) => RollWithPage(r, Good.CritterPagePopper, RollDefault);

    public static Good? RollCreeperKill(double r) => RollWithPage(r, Good.CritterPageCreeper, RollCreeper);

    public static Good? RollOozer(double r) => RollWithPage(r, Good.CritterPageOozer, RollSlime);

    public static Good? RollFlickerKill(double r) => RollWithPage(r, Good.CritterPageFlicker, RollFlicker);

    public static Good? RollScorcherKill(double r) => RollWithPage(r, Good.CritterPageScorcher, RollScorcher);

    /// <summary>
    /// RollEmberfangBase is private, so Emberfang drops are reachable only through this wrapper,
    /// with its page check.
    /// </summary>
    public static Good? RollEmberfangKill(double r) => RollWithPage(r, Good.CritterPageEmberfang, RollEmberfangBase);

    // Emberfang: venom 10%, indrium 2%, mercury 7%, coal 4%, sulfur 4%, food 8%.
    private static Good? RollEmberfangBase(double r)
    {
        if (r < 0.10)
            return Good.EmberfangVenom;

        if (r < 0.12) return Good.Indrium;
        if (r < 0.19) return Good.Mercury;
        if (r < 0.23) return Good.Coal;
        if (r < 0.27) return Good.Sulfur;
        if (r < 0.35) return Good.Food;
        // The bands end at 0.35, so 65% of rescaled rolls drop nothing.
        return null;
    }
}
