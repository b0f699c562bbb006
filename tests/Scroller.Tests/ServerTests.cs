/*
 * Drives LoginScene against a server that the fixture starts in-process on Saves.ServerUrl,
 * covering registration, sign-in, error messages, character upload and download, and an auction
 * between two accounts with wallet reconciliation. ServerLink is static, so its token and wallet
 * carry from scene to scene. The auction test relies on this when it switches Token back to the
 * seller. Submit is the shared path: it types into the form, presses Enter and polls Update until
 * the scene finishes or shows a final status.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Xna.Framework.Input;
using Scroller;
using Scroller.StandIn;
using Xunit;

/// <summary>The stand-in for the game's server, started on this machine for the sign-in tests.</summary>
public sealed class StandInFixture : IDisposable
{
    public WebApplication App { get; private set; }
    public StandInFixture() => Start();
    /// <summary>
    /// The server takes command-line style arguments, and the start is waited on so that it is
    /// listening before any test runs. Start and Stop can be called again, as the offline test
    /// does.
    /// </summary>
    public void Start() { App = StandInServer.Build(new[] { "--urls", Saves.ServerUrl }); App.StartAsync().GetAwaiter().GetResult(); }
    public void Stop() => App.StopAsync().GetAwaiter().GetResult();
    public void Dispose() => Stop();
}

/// <summary>
/// The class fixture shares one running server across all the tests in this class.
/// </summary>
public class ServerTests : IClassFixture<StandInFixture>
{
    private readonly StandInFixture _server;
    /// <summary>
    /// Every test starts without player.sav.
    /// </summary>
    public ServerTests(StandInFixture server) { _server = server; Saves.Clear("player.sav"); }

    /// <summary>
    /// Reads the scene's private status message through reflection.
    /// </summary>
    private static string Status(LoginScene s) =>
        (string)typeof(LoginScene).GetField("_status", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(s);

    /// <summary>
    /// Runs one Update with only the given key down.
    /// </summary>
    private static void Key(LoginScene s, Keys k) => s.Update(0.016f, new KeyboardState(k), default, default, default, 1);

    /// <summary>
    /// Feeds each character through OnTextInput, which is how the form receives typed text.
    /// </summary>
    private static void Type(LoginScene s, string text) { foreach (char c in text) s.OnTextInput(c); }

    /// <summary>Fills the form (a click on the toggle first for the register form), presses Enter and
    /// waits for the answer; true when the scene is done.</summary>
    private static bool Submit(LoginScene s, bool register, string email, string password, string username = "")
    {
        if (register)
        {
            // The left button pressed at (260, 308) on the toggle switches the scene to the
            // register form.
            var toggle = new MouseState(260, 150 + 2 * 46 + 14 + 52, 0, ButtonState.Pressed, 0, 0, 0, 0);
            s.Update(0.016f, default, default, toggle, default, 1);
        }
        Type(s, email);
        Key(s, Keys.Tab);
        // The register form puts the username between the email and the password in Tab order.
        if (register) { Type(s, username); Key(s, Keys.Tab); }
        Type(s, password);
        Key(s, Keys.Enter);
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed < TimeSpan.FromSeconds(10))
        {
            // Update returns true once the scene is finished.
            if (s.Update(0.016f, default, default, default, default, 1)) return true;
            // A status ending in "..." means the scene is still waiting; any other non-empty
            // status is a final failure.
            if (Status(s).Length > 0 && !Status(s).EndsWith("...")) return false;
            System.Threading.Thread.Sleep(10);
        }
        return false;
    }

    /// <summary>
    /// Six hex characters of a new GUID keep the accounts of different tests apart on the shared
    /// server.
    /// </summary>
    private static string Unique(string stem) => stem + Guid.NewGuid().ToString("N")[..6];

    [Fact]
    public void RegisterThenSignInWithTheSameAccount()
    {
        string email = Unique("pilot") + "@calrachus.net", name = Unique("ann");
        var reg = new LoginScene(null, null);
        Assert.True(Submit(reg, true, email, "hunter2", name));
        Assert.Equal(name, reg.AccountUsername);
        Assert.True(ServerLink.Online);
        // A newly registered account has no stored character yet.
        Assert.False(reg.HasServerCharacter);
        var again = new LoginScene(null, null);
        // A new scene signs in with the same email and password and gets the same username back.
        Assert.True(Submit(again, false, email, "hunter2"));
        Assert.Equal(name, again.AccountUsername);
    }

    [Fact]
    public void EmptyFieldsWrongPasswordsTakenNamesAndADeadServerAreRefusedWithTheirMessages()
    {
        var empty = new LoginScene(null, null);
        Key(empty, Keys.Enter);
        Assert.Equal("Enter your email and password.", Status(empty));
        // An empty username makes registration fail.
        Assert.False(Submit(new LoginScene(null, null), true, "x@y.z", "pw", ""));

        string email = Unique("bo") + "@x.net", name = Unique("bo");
        Assert.True(Submit(new LoginScene(null, null), true, email, "right", name));
        var wrong = new LoginScene(null, null);
        Assert.False(Submit(wrong, false, email, "wrong"));
        Assert.Equal("Wrong email or password.", Status(wrong));
        var taken = new LoginScene(null, null);
        Assert.False(Submit(taken, true, Unique("other") + "@x.net", "pw", name));
        Assert.Equal("That username is taken.", Status(taken));

        // With the server stopped, sign-in fails with a message saying it cannot be reached. The
        // finally restarts the server so that the class's other tests still have one.
        _server.Stop();
        try
        {
            var offline = new LoginScene(null, null);
            Assert.False(Submit(offline, false, email, "right"));
            Assert.StartsWith("Can't reach the server", Status(offline));
        }
        finally { _server.Start(); }
    }

    [Fact]
    public void TheCharacterGoesUpAndComesBackAtTheNextSignIn()
    {
        string email = Unique("cy") + "@x.net";
        Assert.True(Submit(new LoginScene(null, null), true, email, "pw", Unique("cy")));
        var p = new Player();
        p.Backpack.Add(Good.Relic, 2);
        p.Save();
        // Save writes player.sav, and its text is uploaded together with a ship string.
        ServerLink.UploadCharacterBlocking(System.IO.File.ReadAllText(Saves.PathOf("player.sav")), "pos=1;2;3");
        var back = new LoginScene(null, null);
        Assert.True(Submit(back, false, email, "pw"));
        Assert.True(back.HasServerCharacter);
        Assert.Equal("pos=1;2;3", back.ServerShipSav);
        var q = new Player();
        // A new Player reads the local player.sav, which already holds the relics. Clearing the
        // backpack first shows that the two relics come from ServerPlayerSav.
        q.Backpack.Clear();
        q.LoadFromText(back.ServerPlayerSav);
        Assert.Equal(2, q.Backpack.Count(Good.Relic));
    }

    [Fact]
    public void AListingPostedByOneAccountIsBoughtByAnotherAndTheMercuryMoves()
    {
        var seller = new LoginScene(null, null);
        Assert.True(Submit(seller, true, Unique("s") + "@x.net", "pw", Unique("seller")));
        // The static Token changes when the buyer registers, so the seller's token is kept here to
        // switch back to later.
        string sellerToken = ServerLink.Token;
        Assert.True(ServerLink.FetchWallet() < 0);                  // no wallet until the first sync
        ServerLink.SetSyncedWallet(0);
        Assert.Equal(1200f, ServerLink.ReconcileWallet(1200f));
        // After 50 is spent locally, reconciling moves the server's wallet to 1150 as well.
        Assert.Equal(1150f, ServerLink.ReconcileWallet(1150f));    // spent 50 here: the server follows
        Assert.Equal(1150, ServerLink.FetchWallet());

        var sp = new Player { Mercury = 1150f };
        sp.Backpack.Add(Good.Spice, 3);
        var sellerBoard = new ServerAuctionService(sp, seller.AccountUsername);
        // Posts 3 spice at 40 each; posting takes them out of the backpack.
        Assert.True(sellerBoard.Post(Good.Spice, 3, 40).Ok);
        Assert.Equal(0, sp.Backpack.Count(Good.Spice));
        var lot = Assert.Single(sellerBoard.MyListings());

        var buyer = new LoginScene(null, null);
        Assert.True(Submit(buyer, true, Unique("b") + "@x.net", "pw", Unique("buyer")));
        // The buyer's wallet is synced fresh at 0.
        ServerLink.SetSyncedWallet(0);
        var bp = new Player { Mercury = 100f };
        var buyerBoard = new ServerAuctionService(bp, buyer.AccountUsername);
        buyerBoard.Tick(DateTime.UtcNow);
        Assert.Contains(buyerBoard.Browse(Good.Spice), l => l.Id == lot.Id);
        Assert.False(buyerBoard.Buy(lot.Id, 3).Ok);                 // 120 Hg with 100 in the wallet
        // Two at 40 cost 80, leaving 20 of the buyer's 100.
        Assert.True(buyerBoard.Buy(lot.Id, 2).Ok);
        Assert.Equal(20f, bp.Mercury);
        Assert.Equal(2, bp.Backpack.Count(Good.Spice));

        ServerLink.Token = sellerToken;
        ServerLink.SetSyncedWallet(1150);
        // Reconciling the seller's wallet brings in the sale: 1150 + 80 = 1230.
        Assert.Equal(1230f, ServerLink.ReconcileWallet(sp.Mercury));
        sellerBoard.Tick(DateTime.UtcNow);
        // Cancelling returns the one unsold spice and removes the listing.
        Assert.True(sellerBoard.Cancel(lot.Id).Ok);
        Assert.Equal(1, sp.Backpack.Count(Good.Spice));
        Assert.Empty(sellerBoard.MyListings());
    }
}
