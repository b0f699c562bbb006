using System;

namespace Scroller;

/// <summary>
/// The lumber mill — the endless currency source, and the one that makes ownership worth anything:
/// ship money has to stop being the only number that goes up.
///
/// Pure logic, because the rate and the cap are the whole balance story and must be testable without a
/// ship: a mill makes 8 LM an hour, the reservoir holds 24 hours of output, and past that full is just
/// full — play for six days straight and you're no richer than after one.
/// </summary>
public static class Lumber
{
    /// <summary>Lumber per hour, per mill.</summary>
    public const float PerHour = 8f;

    /// <summary>Hours of output a reservoir can hold — the away-game accumulation that rewards coming back.</summary>
    public const float CapHours = 24f;

    /// <summary>The reservoir size: <see cref="CapHours"/> hours of <paramref name="mills"/> mills.</summary>
    public static float BufferCap(int mills) => PerHour * CapHours * Math.Max(0, mills);

    /// <summary>
    /// Accrue production into a buffer — pure, so the same math answers for the live ship and for a
    /// snapshot on disk. Clamps at the cap: production can't be banked on top of a full reservoir,
    /// it's simply lost, which is what makes spending matter.
    /// </summary>
    public static float Accrue(float current, double hours, int mills)
    {
        if (mills <= 0 || hours <= 0) return current;
        return Math.Min(BufferCap(mills), current + (float)(hours * PerHour * mills));
    }
}
