/*
 * Runs the signed-out account screen as a scene polled once per frame. OnTextInput edits the
 * focused field, and Update handles Tab, Enter and mouse clicks. Submit checks the form and starts
 * a background SendAsync request, which Update checks on later frames without blocking. While
 * _busy is set and _pending holds that task, all input is ignored. A successful request stores the
 * server token on ServerLink and downloads the character before the result reaches the public
 * properties that Main reads.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

/// <summary>
/// Account screen drawn behind the main menu while signed out: create an account (e-mail + chosen
/// username + password), sign in, or play offline on the solo record. On success the scene reports who
/// you are and whether the server already holds a character to continue.
/// </summary>
public class LoginScene
{
    /// <summary>
    /// Carries the whole outcome of one request back to Update; on failure only Ok and Message
    /// matter, and the save fields are null.
    /// </summary>
    private readonly record struct AuthResult(bool Ok, string Message, string Username, bool HasChar, string? PlayerSav, string? ShipSav);

    /// <summary>
    /// Virtual screen size used for centring; mouse positions are divided by the window scale to
    /// land in this space.
    /// </summary>
    private const int W = 800, H = 480;

    private readonly Texture2D _pixel;

    private string _email = "", _username = "", _password = "";
    private bool _register;          // register form (three fields) vs sign-in form (two fields)
    /// <summary>
    /// Reset to 0 whenever the form is toggled, so it never points past the sign-in form's two
    /// fields.
    /// </summary>
    private int _field;              // focused field index; see FieldCount / Field()

    private string _status = "";
    private bool _statusIsError;
    private bool _busy;
    /// <summary>
    /// Non-null only while _busy is true; Update clears both together once the task finishes.
    /// </summary>
    private Task<AuthResult>? _pending;

    /// <summary>
    /// Seconds accumulated since the scene started; Draw shows the cursor when (int)(_caret*2) is
    /// even, e.g. 0.3 shows it and 0.7 hides it, so it blinks every half second.
    /// </summary>
    private float _caret;
    public bool Done { get; private set; }
    public bool Offline { get; private set; }
    /// <summary>Signed-in and the server answered with a save — the client just continues on it.</summary>
    public bool HasServerCharacter { get; private set; }
    public string? ServerPlayerSav { get; private set; }
    public string? ServerShipSav { get; private set; }
    /// <summary>Game-visible name when signed in (the username the server returns; empty in offline mode).</summary>
    public string AccountUsername { get; private set; } = "";

    private static readonly string ServerUrl = ServerConfig.BaseUrl;
    /// <summary>
    /// One client is shared by every request; a call running past the 8-second timeout throws, and
    /// SendAsync reports that as the unreachable-server message.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(8) };

    // ---- Layout ----
    private const int FieldX = 250, FieldW = 300, FieldH = 30;
    private const int FieldsY = 150, FieldPitch = 46;

    public LoginScene(GraphicsDevice gd, Texture2D pixel)
    {
        _pixel = pixel;
    }

    // ---- Form fields: EMAIL, [USERNAME if registering,] PASSWORD ----
    private int FieldCount => _register ? 3 : 2;
    /// <summary>
    /// Returns a reference so callers edit the backing string in place; index 1 means username only
    /// when registering, and any other index above 0 means password.
    /// </summary>
    private ref string Field(int i) => ref (i == 0 ? ref _email
                                           : ref (_register && i == 1 ? ref _username
                                           : ref _password));
    /// <summary>
    /// The password is always the last field: index 2 when registering, 1 when signing in.
    /// </summary>
    private static bool IsPasswordField(bool register, int i) => i == (register ? 2 : 1);
    private string Label(int i) => i switch { 0 => "EMAIL", 1 when _register => "USERNAME", _ => "PASSWORD" };

    /// <summary>Feed a typed character while this scene is up.</summary>
    public void OnTextInput(char c)
    {
        // Typing is dropped while a request is in flight so the form stays as submitted.
        if (_busy) return;
        ref var f = ref Field(_field);
        if (c == '\b') { if (f.Length > 0) f = f[..^1]; return; }
        if (c is '\t' or '\n' or '\r') return;
        // Only printable ASCII from space to tilde is kept, and each field is capped at 60
        // characters.
        if (c < ' ' || c > '~') return;
        if (f.Length < 60) f += c;
    }

    /// <summary>Returns true when finished (signed in, or chose offline) — Offline tells Main not to write the server.</summary>
    public bool Update(float dt, KeyboardState kb, KeyboardState prev, MouseState mouse, MouseState prevMouse, int scale)
    {
        // Edge-triggered: true only on the frame the key goes from up to down.
        bool Pressed(Keys k) => kb.IsKeyDown(k) && !prev.IsKeyDown(k);
        _caret += dt;

        // Async result from a sign-in / register attempt.
        if (_busy && _pending is { IsCompleted: true })
        {
            var result = _pending.Result;
            _busy = false;
            _pending = null;
            if (result.Ok)
            {
                AccountUsername = result.Username;
                HasServerCharacter = result.HasChar;
                ServerPlayerSav = result.PlayerSav;
                ServerShipSav = result.ShipSav;
                Done = true;
                return true;
            }
            else
            {
                _status = result.Message;
                _statusIsError = true;
            }
        }
        // Covers both a request still running and one started earlier this frame; nothing else is
        // handled until it ends.
        if (_busy) return false;

        if (Pressed(Keys.Tab))
        {
            int dir = kb.IsKeyDown(Keys.LeftShift) || kb.IsKeyDown(Keys.RightShift) ? -1 : 1;
            // Adding FieldCount before the modulo keeps Shift+Tab non-negative: from field 0 with
            // two fields, (0 - 1 + 2) % 2 = 1.
            _field = (_field + dir + FieldCount) % FieldCount;
        }

        // Returning here keeps a click on the same frame from also being handled.
        if (Pressed(Keys.Enter)) { Submit(); return false; }

        if (mouse.LeftButton == ButtonState.Pressed && prevMouse.LeftButton == ButtonState.Released)
        {
            // Window pixels map to layout space, e.g. scale 2 turns a click at (600, 320) into
            // (300, 160), inside field 0 (x 250–550, y 150–180).
            var m = new Point(mouse.X / scale, mouse.Y / scale);
            for (int i = 0; i < FieldCount; i++) if (FieldRect(i).Contains(m)) _field = i;
            // Toggling the form also clears any old status message; choosing offline finishes at
            // once without touching the server.
            if (SubmitRect().Contains(m)) { Submit(); }
            else if (ToggleRect().Contains(m)) { _register = !_register; _field = 0; _status = ""; }
            else if (OfflineRect().Contains(m)) { Offline = true; Done = true; return true; }
        }
        return false;
    }

    private void Submit()
    {
        if (_busy) return;
        // Email and username are trimmed before both checking and sending; the password is sent
        // exactly as typed.
        string email = _email.Trim();
        string username = _username.Trim();
        if (email.Length == 0 || _password.Length == 0) { Fail("Enter your email and password."); return; }
        if (_register && username.Length == 0) { Fail("Choose a username for your character."); return; }
        _busy = true; _statusIsError = false;
        _status = _register ? "Creating account..." : "Signing in...";
        // The task is stored rather than awaited; Update picks up its result on a later frame.
        _pending = SendAsync(_register, email, username, _password);
    }

    private void Fail(string msg) { _status = msg; _statusIsError = true; }

    private static async Task<AuthResult> SendAsync(bool register, string email, string username, string password)
    {
        try
        {
            // The JSON body includes the username only when registering.
            string path = register ? "/api/register" : "/api/login";
            var body = new StringContent(
                JsonSerializer.Serialize(register ? new { email, password, username } : (object)new { email, password }),
                Encoding.UTF8, "application/json");
            var resp = await Http.PostAsync(ServerUrl + path, body);
            string json = await resp.Content.ReadAsStringAsync();
            if (resp.IsSuccessStatusCode)
            {
                var root = JsonDocument.Parse(json).RootElement;
                string name = root.GetProperty("username").GetString();
                // The token is set before DownloadCharacter runs; a reply without a token leaves
                // it null.
                ServerLink.Token = root.TryGetProperty("token", out var tok) ? tok.GetString() : null;
                var data = await ServerLink.DownloadCharacter();
                // Falls back to the typed username if the server's username value is null.
                return new AuthResult(true, "", name ?? username, data.Has, data.PlayerSav, data.ShipSav);
            }
            string err = "Something went wrong.";
            // If the error body is not JSON or has no "error" string, the generic message stays.
            try { err = JsonDocument.Parse(json).RootElement.GetProperty("error").GetString() ?? err; } catch { }
            return new AuthResult(false, err, "", false, null, null);
        }
        catch (Exception)
        {
            return new AuthResult(false, "Can't reach the server — is it running?", "", false, null, null);
        }
    }

    private static Rectangle FieldRect(int i) => new(FieldX, FieldsY + i * FieldPitch, FieldW, FieldH);
    /// <summary>
    /// The buttons move down with the field count: 150 + 2*46 + 14 = 256 when signing in, 302 when
    /// registering.
    /// </summary>
    private int ButtonsY => FieldsY + FieldCount * FieldPitch + 14;
    private Rectangle SubmitRect() => new(FieldX, ButtonsY, FieldW, 34);
    private Rectangle ToggleRect() => new(FieldX, ButtonsY + 48, 144, 22);
    private Rectangle OfflineRect() => new(FieldX + 156, ButtonsY + 48, 144, 22);

    public void Draw(SpriteBatch sb)
    {
        // Point sampling keeps the scaled bitmap font and solid rectangles from blurring.
        sb.Begin(samplerState: SamplerState.PointClamp);

        Center(sb, "SCROLLER", W / 2, 70, 4, new Color(120, 220, 150));
        Center(sb, _register ? "CREATE ACCOUNT" : "SIGN IN", W / 2, 112, 2, new Color(200, 214, 230));

        for (int i = 0; i < FieldCount; i++)
        {
            var r = FieldRect(i);
            bool focused = i == _field;
            Fonts.Draw(sb, Label(i), r.X, r.Y - 15, 1, new Color(150, 162, 180));
            // Drawn as an outer rectangle with the dark box on top, leaving a 2-pixel border that
            // turns green when focused.
            Rect(sb, r.X - 2, r.Y - 2, r.Width + 4, r.Height + 4, focused ? new Color(120, 200, 150) : new Color(60, 66, 80));
            Rect(sb, r.X, r.Y, r.Width, r.Height, new Color(26, 28, 40));
            string shown = IsPasswordField(_register, i) ? new string('*', Field(i).Length) : Field(i);
            if (focused && ((int)(_caret * 2) % 2) == 0) shown += "_";
            Fonts.Draw(sb, shown, r.X + 8, r.Y + 8, 2, new Color(225, 232, 240));
        }

        var submit = SubmitRect();
        // The submit button greys out while busy, though its label stays the same.
        Rect(sb, submit.X, submit.Y, submit.Width, submit.Height, _busy ? new Color(50, 54, 64) : new Color(52, 104, 68));
        Rect(sb, submit.X, submit.Y, submit.Width, 2, new Color(120, 200, 150));
        Center(sb, _register ? "CREATE ACCOUNT" : "SIGN IN", submit.Center.X, submit.Y + 9, 2, Color.White);

        var toggle = ToggleRect();
        Center(sb, _register ? "HAVE AN ACCOUNT? SIGN IN" : "NEW? CREATE ACCOUNT", toggle.Center.X, toggle.Y + 6, 1, new Color(150, 190, 235));
        var off = OfflineRect();
        Center(sb, "PLAY OFFLINE", off.Center.X, off.Y + 6, 1, new Color(150, 162, 180));

        // Shown under the toggle row; red for errors, blue for progress.
        if (_status.Length > 0)
            Center(sb, _status, W / 2, ButtonsY + 84, 1, _statusIsError ? new Color(230, 110, 100) : new Color(150, 200, 240));

        Center(sb, "TAB switch field    ENTER submit", W / 2, H - 24, 1, new Color(96, 104, 120));

        sb.End();
    }

    private void Rect(SpriteBatch sb, float x, float y, float w, float h, Color c)
        => sb.Draw(_pixel, new Rectangle((int)x, (int)y, (int)w, (int)h), c);

    /// <summary>
    /// Integer division centres on cx, leaning one pixel left for odd widths.
    /// </summary>
    private static void Center(SpriteBatch sb, string text, int cx, int y, int scale, Color c)
        => Fonts.Draw(sb, text, cx - Fonts.Width(text, scale) / 2, y, scale, c);
}
