/*
 * Tests the auction board kept in a local file and the bartender's timed replies. xUnit builds a
 * new instance of the class for each test, so the constructor clears the player and board saves
 * every time. Most tests then start from Fresh, whose fixed seed stocks the same board each run.
 * The bartender test waits in real time for its reply, so it takes at least ThinkSeconds to run.
 */
using System;
using System.Linq;
using Scroller;
using Xunit;

public class CanteenTests
{
    /// <summary>
    /// Every board in this class uses this one file, which the constructor clears before each test
    /// so that no listing carries over from an earlier test.
    /// </summary>
    private static readonly string Board = Saves.PathOf("auction-test.sav");

    public CanteenTests() => Saves.Clear("player.sav", "auction-test.sav");

    /// <summary>
    /// Seed 20260622 with 20 stocks a board of 20 lots, as the test at 270 counts. Passing false
    /// instead, as at 254, reads the board back from the file rather than stocking it from the
    /// seed.
    /// </summary>
    private static (Player, LocalAuctionService) Fresh(float mercury = 1000f)
    {
        var p = new Player { Mercury = mercury };
        return (p, new LocalAuctionService(p, 20260622, 20, Board, true));
    }

    [Fact]
    public void PostListsABackpackGoodAndRefusesWhatCannotBeListed()
    {
        var (p, board) = Fresh();
        p.Backpack.Add(Good.Ore, 3);
        p.Backpack.Add(Good.GunReacher, 1);
        Assert.False(board.Post(Good.Ore, 4, 10).Ok);          // not that many held
        Assert.False(board.Post(Good.Ore, 1, 0).Ok);           // no price
        Assert.False(board.Post(Good.GunReacher, 1, 50).Ok);   // prizes aren't traded
        // Posting 2 of the 3 ore held takes those 2 out of the backpack, which leaves 1.
        Assert.True(board.Post(Good.Ore, 2, 12).Ok);
        Assert.Equal(1, p.Backpack.Count(Good.Ore));
        var mine = Assert.Single(board.MyListings());
        Assert.Equal((Good.Ore, 2, 12), (mine.Good, mine.Qty, mine.UnitPrice));
        Assert.Contains(board.Browse(Good.Ore), l => l.Id == mine.Id);
    }

    [Fact]
    public void BuyPaysMercuryForTheGoodsAndRefusesShortMercuryOrAFullPack()
    {
        var (p, board) = Fresh(mercury: 0f);
        // The first lot found across every tradable good is one of the stocked lots, since this
        // player has posted nothing.
        var lot = Trade.Auctionable.SelectMany(board.Browse).First();
        Assert.False(board.Buy(lot.Id, 1).Ok);                                 // no Mercury
        p.Mercury = 1000f;
        // Four new flashlight stacks fill the backpack. The no-room check is skipped when the lot
        // is itself a flashlight, because that lot could join one of the held stacks.
        for (int i = 0; i < 4; i++) p.Backpack.AddNewStack(Good.Flashlight, 1);
        if (lot.Good != Good.Flashlight) Assert.False(board.Buy(lot.Id, 1).Ok);   // no room
        p.Backpack.Clear();
        Assert.True(board.Buy(lot.Id, 1).Ok);
        // One unit costs exactly its unit price: a lot at 12 would take 1000 down to 988.
        Assert.Equal(1000f - lot.UnitPrice, p.Mercury);
        Assert.Equal(1, p.Backpack.Count(lot.Good));
    }

    [Fact]
    public void CancelGivesYourGoodsBackAndTheBoardReadsBackFromItsFile()
    {
        var (p, board) = Fresh();
        p.Backpack.Add(Good.Wax, 5);
        board.Post(Good.Wax, 5, 9);
        var id = board.MyListings()[0].Id;
        // A board read back with another seed lists the same ids as the board that wrote the file.
        var reread = new LocalAuctionService(p, 1, 20, Board, false);          // another seed: read, not restocked
        Assert.Equal(board.Browse(Good.Ore).Select(l => l.Id), reread.Browse(Good.Ore).Select(l => l.Id));
        // Both boards share player p, so the read-back board sees the Wax listing as this player's
        // own and refuses to sell it to them.
        Assert.False(reread.Buy(id, 1).Ok);                                     // one's own lot isn't bought
        Assert.True(reread.Cancel(id).Ok);
        Assert.Equal(5, p.Backpack.Count(Good.Wax));
        Assert.Empty(reread.MyListings());
        // After the cancel, the first lot found is a stocked one, so cancelling it is refused.
        Assert.False(reread.Cancel(Trade.Auctionable.SelectMany(reread.Browse).First().Id).Ok);   // not yours
    }

    [Fact]
    public void TheSameSeedStocksTheSameBoardAndTickTopsItUp()
    {
        // The lots are ordered by Id before they are joined, so two boards compare equal whatever
        // order Browse returns.
        string Lots(LocalAuctionService b) => string.Join(",", Trade.Auctionable.SelectMany(b.Browse).OrderBy(l => l.Id).Select(l => $"{l.Good}{l.Qty}@{l.UnitPrice}"));
        var (p, a) = Fresh();
        var b = new LocalAuctionService(p, 20260622, 20, Saves.PathOf("auction-test.sav"), true);
        Assert.Equal(Lots(a), Lots(b));
        Assert.Equal(20, Trade.Auctionable.SelectMany(a.Browse).Count());
        var lot = Trade.Auctionable.SelectMany(a.Browse).First();
        // Buying a whole lot takes it off the board, leaving 19. The Tick that follows brings the
        // count back to 20.
        a.Buy(lot.Id, lot.Qty);
        a.Tick(DateTime.UtcNow);
        Assert.Equal(20, Trade.Auctionable.SelectMany(a.Browse).Count());
    }

    [Theory]
    [InlineData("WHAT IS THIS PLACE?", "CANTEEN")]
    [InlineData("ANY RUMORS FROM THE LANES?", "EMBER")]
    [InlineData("WHAT ARE YOU POURING?", "WATER")]
    [InlineData("WHO RUNS CALRACHUS?", "NOBODY RUNS")]
    [InlineData("how's the weather", "ASK ME ABOUT")]
    public void OlmThinksABeatThenAnswersByTopic(string question, string expected)
    {
        var olm = new Bartender();
        Assert.Equal(Bartender.Status.Idle, olm.State);
        olm.Talk(question);
        Assert.True(olm.Busy);
        Assert.Equal("", olm.Reply);
        // The sleep is 0.1 s longer than ThinkSeconds so that the reply is ready when the state is
        // read.
        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(Bartender.ThinkSeconds + 0.1));
        Assert.Equal(Bartender.Status.Replied, olm.State);
        Assert.Contains(expected, olm.Reply);
        olm.Reset();
        Assert.Equal(Bartender.Status.Idle, olm.State);
    }
}
