using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Scroller;

/// <summary>One lot on the auction board: Qty of a good at UnitPrice Mercury each.</summary>
public class Listing
{
    public string Id { get; set; } = "";
    public Good Good { get; set; }
    public int Qty { get; set; }
    public int UnitPrice { get; set; }
    public string Seller { get; set; } = "";
    public DateTime PostedUtc { get; set; }
}

/// <summary>The auction board the canteen trades through: offline the local board, signed in the server's.</summary>
public interface IAuctionService
{
    /// <summary>Called each time the canteen opens.</summary>
    void Tick(DateTime utcNow);
    IEnumerable<Listing> Browse(Good g);
    IReadOnlyList<Listing> MyListings();
    /// <summary>Pays for qty of a listing and puts the goods in the backpack.</summary>
    ItemActions.Result Buy(string id, int qty);
    /// <summary>Takes qty of an auctionable good out of the backpack and lists it.</summary>
    ItemActions.Result Post(Good g, int qty, int unitPrice);
    /// <summary>Takes one's own listing back into the backpack.</summary>
    ItemActions.Result Cancel(string id);
}

/// <summary>
/// The offline board. Other sellers' lots are stocked from the seed (the same ones for the same seed)
/// at prices near Trade.AuctionValue and topped up on Tick; the board and the goods listed on it are
/// kept in auction.sav, written on each change.
/// </summary>
public class LocalAuctionService : IAuctionService
{
    public const string Me = "YOU";
    private static readonly string[] Sellers = { "KESS", "VARO", "DRUNE", "MIRA", "TOLLAN", "SABE", "ORRIN", "PELL" };
    private static readonly DateTime Opening = new(2026, 6, 22, 0, 0, 0, DateTimeKind.Utc);

    private readonly Player _player;
    private readonly int _seed, _count;
    private readonly string _savePath;
    private readonly List<Listing> _board = new();
    private int _made;   // listings ever made: ids and the stock's random stream follow it

    public LocalAuctionService(Player player, int seed, int count, string savePath, bool fresh)
    {
        _player = player;
        _seed = seed;
        _count = count;
        _savePath = savePath;
        if (fresh || !Load()) { Stock(Opening); Save(); }
    }

    public void Tick(DateTime utcNow)
    {
        if (_board.Count(l => l.Seller != Me) < _count) { Stock(utcNow); Save(); }
    }

    public IEnumerable<Listing> Browse(Good g) => _board.Where(l => l.Good == g).ToList();

    public IReadOnlyList<Listing> MyListings() => _board.Where(l => l.Seller == Me).ToList();

    public ItemActions.Result Post(Good g, int qty, int unitPrice)
    {
        if (!Trade.IsAuctionable(g)) return No("CAN'T LIST " + Trade.Label(g));
        if (unitPrice <= 0 || qty <= 0) return No("PRICE MUST BE MORE THAN 0");
        if (!_player.Backpack.Remove(g, qty)) return No("NOT IN YOUR BACKPACK");
        _board.Add(new Listing { Id = NextId(), Good = g, Qty = qty, UnitPrice = unitPrice, Seller = Me, PostedUtc = DateTime.UtcNow });
        Save();
        return Yes("POSTED");
    }

    public ItemActions.Result Buy(string id, int qty)
    {
        var l = _board.Find(x => x.Id == id);
        if (l == null) return No("GONE");
        if (l.Seller == Me) return No("YOUR OWN LISTING");
        if (qty <= 0 || qty > l.Qty) return No("NOT THAT MANY");
        if (!TradeOps.BuyAt(ref _player.Mercury, _player.Backpack, l.Good, qty, l.UnitPrice))
            return No(_player.Mercury < (float)l.UnitPrice * qty ? "NOT ENOUGH MERCURY" : "NO ROOM IN BACKPACK");
        l.Qty -= qty;
        if (l.Qty <= 0) _board.Remove(l);
        Save();
        return Yes("BOUGHT");
    }

    public ItemActions.Result Cancel(string id)
    {
        var l = _board.Find(x => x.Id == id && x.Seller == Me);
        if (l == null) return No("NOT YOURS");
        if (!_player.Backpack.CanAccept(l.Good, l.Qty)) return No("NO ROOM IN BACKPACK");
        _player.Backpack.Add(l.Good, l.Qty);
        _board.Remove(l);
        Save();
        return Yes("CANCELLED");
    }

    private static ItemActions.Result No(string m) => new() { Ok = false, Message = m };
    private static ItemActions.Result Yes(string m) => new() { Ok = true, Message = m };

    private string NextId() => "L" + (++_made).ToString(CultureInfo.InvariantCulture);

    // Other sellers' lots until there are _count of them; each draw continues the seeded stream.
    private void Stock(DateTime postedUtc)
    {
        while (_board.Count(l => l.Seller != Me) < _count)
        {
            var rng = new Random(unchecked(_seed * 31 + _made));
            var g = Trade.Auctionable[rng.Next(Trade.Auctionable.Length)];
            int price = Math.Max(1, (int)MathF.Round(Trade.AuctionValue(g) * (0.8f + (float)rng.NextDouble() * 0.5f)));
            _board.Add(new Listing
            {
                Id = NextId(), Good = g, Qty = rng.Next(1, 6), UnitPrice = price,
                Seller = Sellers[rng.Next(Sellers.Length)], PostedUtc = postedUtc,
            });
        }
    }

    private void Save()
    {
        var inv = CultureInfo.InvariantCulture;
        var lines = new List<string> { "MADE " + _made.ToString(inv) };
        foreach (var l in _board)
            lines.Add(string.Join("|", "L", l.Id, l.Good, l.Qty.ToString(inv), l.UnitPrice.ToString(inv), l.Seller, l.PostedUtc.Ticks.ToString(inv)));
        try { File.WriteAllLines(_savePath, lines); }
        catch (IOException) { }
    }

    private bool Load()
    {
        try
        {
            if (!File.Exists(_savePath)) return false;
            var inv = CultureInfo.InvariantCulture;
            var board = new List<Listing>();
            int made = -1;
            foreach (var line in File.ReadAllLines(_savePath))
            {
                if (line.StartsWith("MADE ")) { made = int.Parse(line[5..], inv); continue; }
                var f = line.Split('|');
                if (f.Length != 7 || f[0] != "L" || !Enum.TryParse(f[2], out Good g)) return false;
                board.Add(new Listing
                {
                    Id = f[1], Good = g, Qty = int.Parse(f[3], inv), UnitPrice = int.Parse(f[4], inv), Seller = f[5],
                    PostedUtc = new DateTime(long.Parse(f[6], inv), DateTimeKind.Utc),
                });
            }
            if (made < 0) return false;
            _made = made;
            _board.AddRange(board);
            return true;
        }
        catch (Exception e) when (e is IOException or FormatException or OverflowException) { return false; }
    }
}
