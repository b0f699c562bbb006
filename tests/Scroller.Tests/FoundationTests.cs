/*
 * Checks small building blocks: rectangle overlap and centring, the value copy of RectF,
 * pixel-font widths and case folding, and that a planet's seed follows its name. Each test calls
 * the library directly, with no game running.
 */
using Scroller;
using Xunit;

public class FoundationTests
{
    [Fact]
    public void RectsThatOnlyTouchDoNotIntersect()
    {
        var a = new RectF(0, 0, 10, 10);
        Assert.False(a.Intersects(new RectF(10, 0, 5, 5)));   // flush on the right
        Assert.False(a.Intersects(new RectF(0, 10, 5, 5)));   // flush below
        // Half a pixel of overlap on each axis is enough to count as intersecting.
        Assert.True(a.Intersects(new RectF(9.5f, 9.5f, 5, 5)));
        var c = RectF.FromCenter(50, 40, 20, 10);
        // A 20 by 10 box centred on (50, 40) spans 40 to 60 across and 35 to 45 down.
        Assert.Equal((40f, 35f, 60f, 45f), (c.X, c.Y, c.Right, c.Bottom));
    }

    [Fact]
    public void RectIsAValueThatCopiesOnAssignment()
    {
        var player = new RectF(100, 0, 32, 96);
        var probe = player;
        probe.X -= 4;
        Assert.Equal(100, player.X);
        Assert.Equal(96, probe.X);
    }

    [Fact]
    public void TextWidthIsFourPixelsAGlyphLessTheLastGap()
    {
        // Each glyph adds 4 pixels and the trailing 1-pixel gap is dropped: one glyph is 3 wide,
        // three glyphs are 3*4-1 = 11. The scale multiplies the whole width.
        Assert.Equal(3, Fonts.Width("A", 1));
        Assert.Equal(11, Fonts.Width("ABC", 1));
        Assert.Equal(Fonts.Width("ABC", 1) * 4, Fonts.Width("abc", 4));
        Assert.Equal(0, Fonts.Width("", 2));
    }

    [Fact]
    public void LowerCaseDrawsTheSameInkAsUpperCase()
    {
        var upper = new System.Collections.Generic.List<(int, int, int, int)>();
        var lower = new System.Collections.Generic.List<(int, int, int, int)>();
        // The callback records every filled rectangle, so equal lists mean both cases put ink in
        // exactly the same places.
        PixelText.Draw((x, y, w, h, c) => upper.Add((x, y, w, h)), "MAIL@X.IO", 0, 0, 2, Microsoft.Xna.Framework.Color.White);
        PixelText.Draw((x, y, w, h, c) => lower.Add((x, y, w, h)), "mail@x.io", 0, 0, 2, Microsoft.Xna.Framework.Color.White);
        Assert.NotEmpty(upper);
        Assert.Equal(upper, lower);
        Assert.All(upper, r => Assert.True(r.Item2 >= 0 && r.Item2 + r.Item4 <= 10));   // 5 rows at scale 2
    }

    [Fact]
    public void PlanetSeedIsFixedForAName()
    {
        // Changing only the biome keeps the seed, while changing the name alters it.
        Assert.Equal(new PlanetProfile("BEACON", Biome.Lush).Seed, new PlanetProfile("BEACON", Biome.Barren).Seed);
        Assert.NotEqual(new PlanetProfile("BEACON", Biome.Lush).Seed, new PlanetProfile("EMBER", Biome.Lush).Seed);
        Assert.True(Trade.IsScrape(Good.Scrap) && Trade.IsScrape(Good.Alloy) && !Trade.IsScrape(Good.Mercury));
    }
}
