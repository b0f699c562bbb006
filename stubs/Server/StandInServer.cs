// Stand-in for the game's server (the real one is not part of this project). It does the work the
// client asks of it, in memory and on loopback only: accounts and sign-in tokens, each account's
// character text, the Mercury wallet, and the auction board.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Scroller.StandIn;

/// <summary>
/// Build maps JSON routes onto one web app whose state sits in locals the handlers capture:
/// accounts keyed by email ignoring case, bearer tokens pointing at accounts, the listing board and
/// an id counter, each touched only inside one lock. Register and login hand out a fresh random
/// token, and Caller maps the Authorization header back to its account. A wallet stays null, so GET
/// gives 404, until the first delta is posted. A buy moves UnitPrice times Qty Mercury from buyer
/// to seller and drops the listing when its quantity reaches zero. Refusals come back as ok false
/// with status 200.
/// </summary>
public static class StandInServer
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    private sealed class Account
    {
        public string Email, Username, PasswordHash, PlayerSav, ShipSav;
        public long? Wallet;
    }

    public sealed class Listing
    {
        public string Id { get; set; }
        public string Good { get; set; }
        public int Qty { get; set; }
        public int UnitPrice { get; set; }
        public string Seller { get; set; }
        public DateTime PostedUtc { get; set; }
    }

    public record Credentials(string Email, string Password, string Username);
    public record CharacterBody(string PlayerSav, string ShipSav);
    public record WalletDelta(long Delta);
    public record PostBody(string Good, int Qty, int UnitPrice);
    public record IdBody(string Id, int Qty);

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls(DefaultUrl);
        var app = builder.Build();

        var gate = new object();
        var accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        var tokens = new Dictionary<string, Account>();
        var board = new List<Listing>();
        int nextId = 0;

        static string Hash(string s) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(s)));
        static IResult Error(int status, string msg) => Results.Json(new { error = msg }, statusCode: status);
        static IResult Refuse(string msg) => Results.Json(new { ok = false, error = msg });
        Account Caller(HttpRequest req)
        {
            string auth = req.Headers.Authorization.ToString();
            return auth.StartsWith("Bearer ") && tokens.TryGetValue(auth[7..], out var a) ? a : null;
        }
        IResult SignedIn(Account a)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            tokens[token] = a;
            return Results.Json(new { username = a.Username, token });
        }

        app.MapPost("/api/register", (Credentials c) =>
        {
            lock (gate)
            {
                if (string.IsNullOrWhiteSpace(c?.Email) || string.IsNullOrWhiteSpace(c.Username) || string.IsNullOrEmpty(c.Password))
                    return Error(400, "Email, username and password are required.");
                if (accounts.ContainsKey(c.Email.Trim())) return Error(409, "That email is already registered.");
                if (accounts.Values.Any(a => a.Username.Equals(c.Username.Trim(), StringComparison.OrdinalIgnoreCase)))
                    return Error(409, "That username is taken.");
                var acc = new Account { Email = c.Email.Trim(), Username = c.Username.Trim(), PasswordHash = Hash(c.Password) };
                accounts[acc.Email] = acc;
                return SignedIn(acc);
            }
        });

        app.MapPost("/api/login", (Credentials c) =>
        {
            lock (gate)
            {
                if (c?.Email == null || !accounts.TryGetValue(c.Email.Trim(), out var acc) || acc.PasswordHash != Hash(c.Password ?? ""))
                    return Error(401, "Wrong email or password.");
                return SignedIn(acc);
            }
        });

        app.MapGet("/api/character", (HttpRequest req) =>
        {
            lock (gate)
            {
                var a = Caller(req);
                if (a == null) return Error(401, "Sign in first.");
                return a.PlayerSav == null ? Results.NotFound() : Results.Json(new { playerSav = a.PlayerSav, shipSav = a.ShipSav });
            }
        });

        app.MapPut("/api/character", (HttpRequest req, CharacterBody body) =>
        {
            lock (gate)
            {
                var a = Caller(req);
                if (a == null) return Error(401, "Sign in first.");
                a.PlayerSav = body.PlayerSav;
                a.ShipSav = body.ShipSav;
                return Results.NoContent();
            }
        });

        app.MapGet("/api/wallet", (HttpRequest req) =>
        {
            lock (gate)
            {
                var a = Caller(req);
                if (a == null) return Error(401, "Sign in first.");
                return a.Wallet is long w ? Results.Json(new { mercury = w }) : Results.NotFound();
            }
        });

        // What the client gained or spent since its last sync; the first sync opens the wallet.
        app.MapPost("/api/wallet", (HttpRequest req, WalletDelta d) =>
        {
            lock (gate)
            {
                var a = Caller(req);
                if (a == null) return Error(401, "Sign in first.");
                a.Wallet = Math.Max(0, (a.Wallet ?? 0) + d.Delta);
                return Results.Json(new { mercury = a.Wallet });
            }
        });

        app.MapGet("/api/auction", () => { lock (gate) return Results.Json(board.ToList()); });

        app.MapPost("/api/auction/post", (HttpRequest req, PostBody p) =>
        {
            lock (gate)
            {
                var a = Caller(req);
                if (a == null) return Error(401, "Sign in first.");
                if (string.IsNullOrEmpty(p.Good) || p.Qty <= 0 || p.UnitPrice <= 0) return Refuse("BAD LISTING");
                var l = new Listing { Id = "S" + ++nextId, Good = p.Good, Qty = p.Qty, UnitPrice = p.UnitPrice, Seller = a.Username, PostedUtc = DateTime.UtcNow };
                board.Add(l);
                return Results.Json(new { ok = true, mercury = a.Wallet ?? 0, listing = l });
            }
        });

        app.MapPost("/api/auction/buy", (HttpRequest req, IdBody b) =>
        {
            lock (gate)
            {
                var a = Caller(req);
                if (a == null) return Error(401, "Sign in first.");
                var l = board.Find(x => x.Id == b.Id);
                if (l == null) return Refuse("GONE");
                if (l.Seller == a.Username) return Refuse("YOUR OWN LISTING");
                if (b.Qty <= 0 || b.Qty > l.Qty) return Refuse("NOT THAT MANY");
                long cost = (long)l.UnitPrice * b.Qty;
                if ((a.Wallet ?? 0) < cost) return Refuse("NOT ENOUGH MERCURY");
                a.Wallet = (a.Wallet ?? 0) - cost;
                var seller = accounts.Values.FirstOrDefault(x => x.Username == l.Seller);
                if (seller != null) seller.Wallet = (seller.Wallet ?? 0) + cost;
                l.Qty -= b.Qty;
                if (l.Qty == 0) board.Remove(l);
                return Results.Json(new { ok = true, mercury = a.Wallet, listing = l });
            }
        });

        app.MapPost("/api/auction/cancel", (HttpRequest req, IdBody b) =>
        {
            lock (gate)
            {
                var a = Caller(req);
                if (a == null) return Error(401, "Sign in first.");
                var l = board.Find(x => x.Id == b.Id && x.Seller == a.Username);
                if (l == null) return Refuse("NOT YOURS");
                board.Remove(l);
                return Results.Json(new { ok = true, mercury = a.Wallet ?? 0, listing = l });
            }
        });

        return app;
    }
}
