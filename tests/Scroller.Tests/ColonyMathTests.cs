/*
 * Checks the colony math: 8 lumber per hour per mill, so one mill stops at 192 (8 times 24). Zero
 * mills or negative time add nothing, and each farm houses 4.
 */
using Scroller;
using Xunit;

public class ColonyMathTests
{
    [Fact]
    public void LumberAccruesEightAnHourAMillAndStopsAtADaysOutput()
    {
        Assert.Equal(16f, Lumber.Accrue(0f, 1.0, 2));
        Assert.Equal(192f, Lumber.Accrue(100f, 1000.0, 1));
        Assert.Equal(5f, Lumber.Accrue(5f, 3.0, 0));
        Assert.Equal(5f, Lumber.Accrue(5f, -1.0, 3));
    }

    [Fact]
    public void HousingGivesFourBunksAFarm()
    {
        Assert.Equal(8, Housing.Capacity(2));
        Assert.Equal(0, Housing.Capacity(-1));
        Assert.True(Housing.CanHire(3, 1));
        Assert.False(Housing.CanHire(4, 1));
    }
}
