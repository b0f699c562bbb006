using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

/// <summary>
/// The diving phase: a side-scrolling shoot-'em-up in a planet's atmosphere.
/// The ship drops in from the top, then you dodge reefs and shoot aliens, or
/// lift off back out.
/// </summary>
public class ShmupScene
{
    const int W = 800, H = 480;

    static readonly Vector2 ShipSize = new Vector2(44, 22);
    static readonly Color BulletColor = new Color(255, 245, 170);
    static readonly Vector2 EnemySize = new Vector2(26, 24);
    static readonly Color HFill = new Color(80, 220, 120), HEmpty = new Color(60, 60, 80), HFrame = new Color(16, 20, 30);

    readonly GraphicsDevice _gd;
    readonly Texture2D _pixel;
    readonly Player _player;

    Vector2 _ship;          // ship centre
    const float ShipSpeed = 260f;
    float _tilt, _thrust;   // animation: nose pitch -1..1 and thruster 0..1, eased

    float _descend;         // 0..DescendTime while dropping in from the top
    const float DescendTime = 1.2f;
    bool Playing => _descend >= DescendTime;

    readonly List<(Vector2 pos, float endX)> _bullets = new();
    const float BulletSpeed = 600f, BulletSize = 7f, BulletRange = 200f;
    const int MaxBullets = 3;

    readonly List<Vector2> _enemies = new();
    const float EnemySpeed = 130f;
    float _spawnCd; const float SpawnInterval = 1.0f;
    int _spawnRow;

    readonly List<Vector4> _reefs = new();
    float _reefCd;
    int _reefsSpawned;     // reefs made this dive; picks the band

    float _scroll;          // terrain scroll offset
    const float ScrollSpeed = 120f;

    // Health (one pip per point), air and the drowning rate.
    const int MaxHealth = 28; const float AirSeconds = 30f, BarWidth = MaxHealth; const float DrownTime = 3f;
    float _health, _air, _invuln;
    const int HitDamage = 8; const float HitInvuln = 1f;

    // HUD geometry.
    const float HudX = 14f, HudY = 14f, HTickW = 4f, HTickH = 16f, HTickGap = 2f;

    bool _leaving;
    float _leaveT, _leaveStartY;

    public ShmupScene(GraphicsDevice gd, Texture2D pixel, Player player)
    {
        _gd = gd; _pixel = pixel; _player = player;
    }

    public void Enter(PlanetProfile profile)
    {
        _ship = new Vector2(150, -ShipSize.Y); // off-screen, will drop in
        _descend = 0;
        _bullets.Clear(); _enemies.Clear(); _reefs.Clear();
        _spawnCd = _reefCd = 0;
        _scroll = 0;
        _spawnRow = _reefsSpawned = 0;
        _tilt = _thrust = 0;
        _health = MaxHealth; _air = AirSeconds; _invuln = 0f; _leaving = false; _leaveT = 0f;
    }

    /// <summary>Steps the dive. Returns true once it is over (lifted off, crashed or drowned).</summary>
    public bool Update(float dt, KeyboardState kb, KeyboardState prev)
    {
        _scroll += ScrollSpeed * dt;

        // Leaving: lift off back to the ship. No damage, no collisions.
        if (_leaving)
        {
            _leaveT += dt;
            float u = MathHelper.Clamp(_leaveT / DescendTime, 0, 1);
            _ship.Y = MathHelper.Lerp(_leaveStartY, -ShipSize.Y - 12f, u * u); // ease in
            return _leaveT >= DescendTime;
        }

        // Still arriving: scripted drop from above, no input yet.
        if (!Playing)
        {
            _descend += dt;
            float u = MathHelper.Clamp(_descend / DescendTime, 0, 1);
            float e = 1 - (1 - u) * (1 - u); // ease-out: fast fall, gentle settle
            _ship = new Vector2(150, MathHelper.Lerp(-ShipSize.Y, H * 0.5f, e));
            return false;
        }

        // L — lift off and leave the planet early.
        if (kb.IsKeyDown(Keys.L) && !prev.IsKeyDown(Keys.L))
        {
            _leaving = true; _leaveT = 0f; _leaveStartY = _ship.Y;
            return false;
        }

        // No air tank: the air runs out, then the hull drains.
        if (!_player.HasAirTank)
        {
            if (_air > 0) _air = MathF.Max(0f, _air - dt);
            else
            {
                _health = MathF.Max(0f, _health - BarWidth / DrownTime * dt);
                if (_health <= 0) return true; // drowned: the dive ends here
            }
        }

        // Movement: arrow keys, all four ways, kept on the screen.
        var move = Vector2.Zero;
        if (kb.IsKeyDown(Keys.Left)) move.X -= 1;
        if (kb.IsKeyDown(Keys.Right)) move.X += 1;
        if (kb.IsKeyDown(Keys.Up)) move.Y -= 1;
        if (kb.IsKeyDown(Keys.Down)) move.Y += 1;
        if (move != Vector2.Zero) { move.Normalize(); _ship += move * ShipSpeed * dt; }
        _ship.X = MathHelper.Clamp(_ship.X, ShipSize.X / 2, W - ShipSize.X / 2);
        _ship.Y = MathHelper.Clamp(_ship.Y, ShipSize.Y / 2, H - ShipSize.Y / 2);

        // Banking: nose follows up/down.
        float tiltTarget = (kb.IsKeyDown(Keys.Up) ? 1f : 0f) - (kb.IsKeyDown(Keys.Down) ? 1f : 0f);
        _tilt += (tiltTarget - _tilt) * MathF.Min(1f, 12f * dt);
        // The thruster brightens while you fly forwards.
        float thrustTarget = kb.IsKeyDown(Keys.Right) ? 1f : 0f;
        _thrust += (thrustTarget - _thrust) * MathF.Min(1f, 10f * dt);

        // Fire: X or space, a few shots at once, each short-ranged.
        if ((kb.IsKeyDown(Keys.X) || kb.IsKeyDown(Keys.Space))
            && !prev.IsKeyDown(Keys.X) && !prev.IsKeyDown(Keys.Space)
            && _bullets.Count < MaxBullets)
        {
            float x = _ship.X + ShipSize.X / 2;
            _bullets.Add((new Vector2(x, _ship.Y), x + BulletRange));
        }

        for (int i = _bullets.Count - 1; i >= 0; i--)
        {
            var (p, endX) = _bullets[i];
            p.X += BulletSpeed * dt;
            if (p.X >= endX || p.X - BulletSize / 2 > W) _bullets.RemoveAt(i);
            else _bullets[i] = (p, endX);
        }

        // Aliens: a steady stream marching on from the right edge.
        _spawnCd -= dt;
        if (_spawnCd <= 0)
        {
            float y = 60 + (_spawnRow % 6) * 72; // rows down the screen
            _enemies.Add(new Vector2(W + EnemySize.X, y));
            _spawnRow++;
            _spawnCd = SpawnInterval;
        }
        for (int i = _enemies.Count - 1; i >= 0; i--)
        {
            var e = _enemies[i];
            e.X -= EnemySpeed * dt;
            _enemies[i] = e;
            if (e.X + EnemySize.X / 2 < 0) _enemies.RemoveAt(i);
        }

        // Bullets vs aliens.
        for (int i = _enemies.Count - 1; i >= 0; i--)
        {
            var er = Centred(_enemies[i], EnemySize);
            for (int j = _bullets.Count - 1; j >= 0; j--)
                if (Centred(_bullets[j].pos, new Vector2(BulletSize, BulletSize)).Intersects(er))
                {
                    _enemies.RemoveAt(i); _bullets.RemoveAt(j); break;
                }
        }

        // Terrain: a reef spawns on alternating ceiling/floor bands.
        _reefCd -= dt;
        if (_reefCd <= 0)
        {
            bool top = (_reefsSpawned & 1) == 0;
            float h = 40 + (_reefsSpawned++ % 3) * 18; // varying thickness
            _reefs.Add(new Vector4(W + 30, top ? 0 : H - h, 60, h));
            _reefCd = 1.4f;
        }
        for (int i = _reefs.Count - 1; i >= 0; i--)
        {
            var r = _reefs[i];
            r.X -= ScrollSpeed * dt;
            _reefs[i] = r;
            if (r.X + r.Z < 0) _reefs.RemoveAt(i);
        }

        // Hits: a reef ends the dive; an alien takes health. Only one alien
        // hit counts at a time, followed by a short invulnerability.
        if (_invuln > 0) _invuln = MathF.Max(0f, _invuln - dt);
        var hitbox = Centred(_ship, new Vector2(30, ShipSize.Y - 9));
        foreach (var r in _reefs)
            if (new Rectangle((int)r.X, (int)r.Y, (int)r.Z, (int)r.W).Intersects(hitbox)) return true;
        if (_invuln <= 0f)
            for (int i = _enemies.Count - 1; i >= 0; i--)
                if (Centred(_enemies[i], EnemySize).Intersects(hitbox))
                {
                    _enemies.RemoveAt(i);
                    _health = MathF.Max(0f, _health - HitDamage);
                    _invuln = HitInvuln;
                    if (_health <= 0) return true;
                    break;
                }

        return false;
    }

    public void Draw(SpriteBatch sb)
    {
        sb.Begin(samplerState: SamplerState.PointClamp);

        // Star-streak backdrop in three parallax speeds.
        for (int i = 0; i < 26; i++)
        {
            float y = (i * 37 + 11) % H, span = W + 40;
            float x = W - ((_scroll * (0.4f + (i % 3) * 0.3f) + i * 53) % span);
            Rect(sb, x, y, 22, 2, new Color(30, 60, 110));
        }

        // Reefs: base plate plus a brighter lip on the inner edge.
        foreach (var r in _reefs)
        {
            Rect(sb, r.X, r.Y, r.Z, r.W, new Color(72, 94, 128));
            float lipY = r.Y <= 0.5f ? r.Y + r.W - 3 : r.Y; // bottom reef: lip on top
            Rect(sb, r.X, lipY, r.Z, 3, new Color(142, 172, 208));
        }

        // Aliens.
        foreach (var e in _enemies) DrawEnemy(sb, e);

        // Bullets.
        foreach (var b in _bullets)
            Rect(sb, b.pos.X - BulletSize / 2, b.pos.Y - BulletSize / 2, BulletSize, BulletSize, BulletColor);

        // HUD last (health pips, frame, air, prompt).
        DrawHud(sb);
        sb.End();
    }

    void DrawHud(SpriteBatch sb)
    {
        // Health, top-left: green pips on a dark frame.
        float tick = HTickW + HTickGap;
        float barW = MaxHealth * tick - HTickGap;
        Rect(sb, HudX - 3, HudY - 3, barW + 6, HTickH + 6, HFrame);
        for (int i = 0; i < MaxHealth; i++)
            Rect(sb, HudX + i * tick, HudY, HTickW, HTickH, i < _health ? HFill : HEmpty);

        if (!_player.HasAirTank)
        {
            float ox = HudX + barW + 12;
            int oy = (int)(HudY + 2);
            if (_air > 0) Fonts.Draw(sb, "AIR  " + FormatTime(_air), (int)ox, oy, 2, new Color(150, 210, 255));
            else Fonts.Draw(sb, "DROWNING!", (int)ox, oy, 2, new Color(255, 90, 80));
        }

        Fonts.Draw(sb, "ARROWS MOVE    X FIRE    L LIFT OFF", 12, H - 16, 1, new Color(180, 190, 210));
    }

    /// <summary>Minutes:seconds for the HUD, rounded up so the last second shows as 0:01.</summary>
    static string FormatTime(float seconds)
    {
        int s = (int)MathF.Ceiling(seconds);
        return $"{s / 60}:{s % 60:00}";
    }

    /// <summary>
    /// The player's ship at hi-res, drawn in its own Begin/End pair at the
    /// given scale: it tilts with banking, shows an exhaust plume while
    /// thrusting, and flickers after a hit.
    /// </summary>
    public void DrawShipHiRes(SpriteBatch sb, int scale)
    {
        if (_invuln > 0f && (int)(_invuln * 12) % 2 == 0) return; // got hit: flicker
        float cx = _ship.X * scale, cy = _ship.Y * scale;
        float a = -_tilt * 0.13f;           // ~7deg nose-up when climbing
        float ca = MathF.Cos(a), sa = MathF.Sin(a);
        float s = scale * 0.5f;             // design units to screen pixels
        Vector2 T(float x, float y) => new(cx + s * (x * ca - y * sa), cy + s * (x * sa + y * ca));

        // Flat greys: shade, hull, lit top.
        var dark = new Color(44, 47, 54);   // nozzles, underside shade
        var mid = new Color(86, 92, 102);   // hull sides
        var lit = new Color(150, 158, 168); // top-lit hull

        sb.Begin(samplerState: SamplerState.PointClamp);
        if (_thrust > 0.02f) // engines lit: plume behind the hull
        {
            float t = _thrust;
            Tri(sb, T(-38, -4), T(-38, 4), T(-38 - 26 * t, 0), new Color(255, 190, 70) * (0.65f * t));
            Tri(sb, T(-38, -2.4f), T(-38, 2.4f), T(-38 - 16 * t, 0), new Color(255, 240, 180) * (0.9f * t));
        }
        // Endcap.
        Tri(sb, T(-26, -5), T(-14, -5), T(-40, -20), mid);
        // Underside.
        Quad(sb, T(-6, 4), T(16, 4), T(-16, 20), T(-34, 18), dark);
        // Fuselage cube.
        Quad(sb, T(-40, -6), T(24, -6), T(24, 6), T(-40, 6), mid);
        // Chisel nose.
        Tri(sb, T(24, -6), T(24, 6), T(50, 0), mid);
        // Lit top layer: nose corner to bow tip.
        Quad(sb, T(-36, -6), T(46, 0), T(24, -1), T(-36, -3), lit);
        // Exhausts.
        Quad(sb, T(-36, 3), T(24, 3), T(24, 6), T(-36, 6), dark);
        Quad(sb, T(-42, -4), T(-38, -4), T(-38, 4), T(-42, 4), dark);
        // Red top fitting with a pale highlight.
        Quad(sb, T(4, -6), T(18, -6), T(15, -11), T(7, -11), new Color(214, 62, 56));
        Quad(sb, T(7, -9.5f), T(14, -9.5f), T(13, -11), T(8, -11), new Color(250, 210, 190));
        sb.End();
    }

    /// <summary>
    /// Hi-res ship helpers: a triangle as scanlines (solid fill, no edge
    /// anti-aliasing), and a quad as two triangles.
    /// </summary>
    void Tri(SpriteBatch sb, Vector2 a, Vector2 b, Vector2 c, Color col)
    {
        var p = new[] { a, b, c };
        Array.Sort(p, (u, v) => u.Y.CompareTo(v.Y)); // p[0] top, p[2] bottom
        int from = (int)MathF.Floor(p[0].Y), to = (int)MathF.Ceiling(p[2].Y);
        for (int py = from; py < to; py++)
        {
            float y = py + 0.5f;
            if (y < p[0].Y || y > p[2].Y) continue;
            float xl = EdgeX(p[0], p[2], y);
            float xr = y < p[1].Y ? EdgeX(p[0], p[1], y) : EdgeX(p[1], p[2], y);
            float lo = MathF.Min(xl, xr), hi = MathF.Max(xl, xr);
            sb.Draw(_pixel, new Rectangle((int)MathF.Floor(lo), py,
                Math.Max(1, (int)MathF.Ceiling(hi - lo)), 1), col);
        }
    }

    void Quad(SpriteBatch sb, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color col)
    {
        Tri(sb, a, b, c, col);
        Tri(sb, a, c, d, col);
    }

    static float EdgeX(Vector2 a, Vector2 b, float y)
    {
        // Callers only ask for y within both endpoints' span.
        return a.Y == b.Y ? a.X : a.X + (b.X - a.X) * ((y - a.Y) / (b.Y - a.Y));
    }

    void DrawEnemy(SpriteBatch sb, Vector2 c)
    {
        float x = c.X - EnemySize.X / 2, y = c.Y - EnemySize.Y / 2;
        Rect(sb, x, y, EnemySize.X, EnemySize.Y, new Color(210, 80, 80));
        Rect(sb, x + 3, y + 6, 7, 7, new Color(255, 200, 120)); // eye
    }

    static Rectangle Centred(Vector2 c, Vector2 size) =>
        new((int)(c.X - size.X / 2), (int)(c.Y - size.Y / 2), (int)size.X, (int)size.Y);

    void Rect(SpriteBatch sb, float x, float y, float w, float h, Color c) =>
        sb.Draw(_pixel, new Rectangle((int)x, (int)y, (int)w, (int)h), c);
}
