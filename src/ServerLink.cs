using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Scroller;

/// <summary>Where the game's server is: SCROLLER_SERVER, else server.txt beside the program, else this
/// machine on the stand-in's port.</summary>
public static class ServerConfig
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    public static string BaseUrl
    {
        get
        {
            string url = Environment.GetEnvironmentVariable("SCROLLER_SERVER");
            if (string.IsNullOrWhiteSpace(url))
            {
                try
                {
                    string file = Path.Combine(AppContext.BaseDirectory, "server.txt");
                    if (File.Exists(file)) url = File.ReadAllText(file).Trim();
                }
                catch (IOException) { }
            }
            return (string.IsNullOrWhiteSpace(url) ? DefaultUrl : url.Trim()).TrimEnd('/');
        }
    }
}

/// <summary>
/// The signed-in session: the character kept on the server, and the wallet. Every call carries the
/// token LoginScene set; a failed call leaves the local state standing.
/// </summary>
public static class ServerLink
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(5) };
    private static long _syncedWallet;
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } };

    public static string Token { get; set; }
    public static bool Online => !string.IsNullOrEmpty(Token);

    private record CharacterDto(string PlayerSav, string ShipSav);
    private record WalletDto(long Mercury);

    internal static HttpRequestMessage Request(HttpMethod method, string path, object body = null)
    {
        var req = new HttpRequestMessage(method, ServerConfig.BaseUrl + path);
        req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Token ?? "");
        if (body != null) req.Content = JsonContent.Create(body, options: Json);
        return req;
    }

    /// <summary>Sends and reads a JSON answer; default when the call fails or is refused.</summary>
    internal static T Call<T>(HttpMethod method, string path, object body, out HttpStatusCode status)
    {
        status = 0;
        try
        {
            using var resp = Http.Send(Request(method, path, body));
            status = resp.StatusCode;
            if (!resp.IsSuccessStatusCode || resp.Content.Headers.ContentLength == 0) return default;
            return resp.Content.ReadFromJsonAsync<T>(Json).GetAwaiter().GetResult();
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException or IOException) { return default; }
    }

    /// <summary>The account's character: Has is false when the server holds none (or can't be reached).</summary>
    public static async Task<(bool Has, string PlayerSav, string ShipSav)> DownloadCharacter()
    {
        try
        {
            using var resp = await Http.SendAsync(Request(HttpMethod.Get, "/api/character"));
            if (!resp.IsSuccessStatusCode) return (false, null, null);
            var c = await resp.Content.ReadFromJsonAsync<CharacterDto>(Json);
            return c == null || string.IsNullOrEmpty(c.PlayerSav) ? (false, null, null) : (true, c.PlayerSav, c.ShipSav);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException) { return (false, null, null); }
    }

    /// <summary>Uploads in the background: called from Update, it must not hold up the frame.</summary>
    public static void UploadCharacter(string playerSav, string shipSav)
        => Task.Run(() => UploadCharacterBlocking(playerSav, shipSav));

    public static void UploadCharacterBlocking(string playerSav, string shipSav)
        => Call<object>(HttpMethod.Put, "/api/character", new CharacterDto(playerSav ?? "", shipSav ?? ""), out _);

    /// <summary>The server's wallet; below 0 when the account has none yet or the server can't be reached.</summary>
    public static long FetchWallet()
    {
        var w = Call<WalletDto>(HttpMethod.Get, "/api/wallet", null, out var status);
        return status == HttpStatusCode.OK && w != null ? w.Mercury : -1;
    }

    /// <summary>The amount both sides agreed on last.</summary>
    public static void SetSyncedWallet(long amount) => _syncedWallet = amount;

    /// <summary>Sends what the wallet gained or spent here since the last sync and takes the server's
    /// amount (sales and purchases made elsewhere included); the local amount on failure.</summary>
    public static float ReconcileWallet(float local)
    {
        long delta = (long)MathF.Floor(local) - _syncedWallet;
        var w = Call<WalletDto>(HttpMethod.Post, "/api/wallet", new { delta }, out _);
        if (w == null) return local;
        _syncedWallet = w.Mercury;
        return w.Mercury;
    }
}

/// <summary>
/// The auction house on the server's board, replacing the local board at sign-in. Browse and MyListings
/// answer from a copy refreshed by Tick and after each trade; the server decides every trade, and the
/// goods and Mercury move in the player's backpack and wallet as on the local board.
/// </summary>
public class ServerAuctionService : IAuctionService
{
    private readonly Player _player;
    private readonly string _account;
    private List<Listing> _board = new();

    private record TradeDto(bool Ok, string Error, long Mercury, Listing Listing);

    public ServerAuctionService(Player player, string accountName)
    {
        _player = player;
        _account = accountName ?? "";
    }

    public void Tick(DateTime utcNow) => Refresh();

    private void Refresh()
    {
        var board = ServerLink.Call<List<Listing>>(HttpMethod.Get, "/api/auction", null, out _);
        if (board != null) _board = board;
    }

    public IEnumerable<Listing> Browse(Good g) => _board.Where(l => l.Good == g);

    public IReadOnlyList<Listing> MyListings() => _board.Where(l => l.Seller == _account).ToList();

    private static ItemActions.Result Result(bool ok, string message) => new() { Ok = ok, Message = message };

    // Trades are settled against the server's wallet: push what changed here first.
    private TradeDto Settle(string path, object body)
    {
        _player.Mercury = ServerLink.ReconcileWallet(_player.Mercury);
        var r = ServerLink.Call<TradeDto>(HttpMethod.Post, path, body, out var status);
        if (r == null && status == 0) return new TradeDto(false, "SERVER UNREACHABLE", 0, null);
        r ??= new TradeDto(false, "REFUSED", 0, null);
        if (r.Ok)
        {
            _player.Mercury = r.Mercury;
            ServerLink.SetSyncedWallet(r.Mercury);
        }
        Refresh();
        return r;
    }

    public ItemActions.Result Post(Good g, int qty, int unitPrice)
    {
        if (!Trade.IsAuctionable(g) || unitPrice <= 0 || qty <= 0 || _player.Backpack.Count(g) < qty)
            return Result(false, "CAN'T POST");
        _player.Backpack.Remove(g, qty);
        var r = Settle("/api/auction/post", new { good = g.ToString(), qty, unitPrice });
        if (!r.Ok) _player.Backpack.Add(g, qty);   // refused: the goods come back
        return Result(r.Ok, r.Ok ? "POSTED" : r.Error);
    }

    public ItemActions.Result Buy(string id, int qty)
    {
        var l = _board.Find(x => x.Id == id);
        if (l == null || !_player.Backpack.CanAccept(l.Good, qty)) return Result(false, "NO ROOM IN BACKPACK");
        var r = Settle("/api/auction/buy", new { id, qty });
        if (r.Ok) _player.Backpack.Add(l.Good, qty);
        return Result(r.Ok, r.Ok ? "BOUGHT" : r.Error);
    }

    public ItemActions.Result Cancel(string id)
    {
        var l = _board.Find(x => x.Id == id && x.Seller == _account);
        if (l == null || !_player.Backpack.CanAccept(l.Good, l.Qty)) return Result(false, "CAN'T TAKE IT BACK");
        var r = Settle("/api/auction/cancel", new { id });
        if (r.Ok) _player.Backpack.Add(l.Good, r.Listing?.Qty ?? l.Qty);
        return Result(r.Ok, r.Ok ? "CANCELLED" : r.Error);
    }
}
