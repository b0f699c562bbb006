namespace Scroller;

/// Pure colony-housing math (unit-testable without MonoGame). Each farm tower gives 4
/// units of population room.
public static class Housing
{
    public const int PerFarm = 4;   // bunkrooms per farm tower

    public static int Capacity(int farms) => PerFarm * System.Math.Max(0, farms);

    /// True while the colony has unfilled bunkroom slots for another recruit.
    public static bool CanHire(int population, int farms) => population < Capacity(farms);
}
