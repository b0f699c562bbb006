using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

public partial class Game1 : Game
{
    // ------------------------------------------------------------ planet cinematic
    void UpdatePlanetCinematic(float dt, KeyboardState kb, KeyboardState prev)
    {
        _phaseTimer += dt;
        switch (_planetPhase)
        {
            case PlanetPhase.Descending:                        // ship comes down
                _ship.Y += 360f * dt;
                if (_ship.Y >= _shipLandedY) { _ship.Y = _shipLandedY; _planetPhase = PlanetPhase.Blinking; _phaseTimer = 0f; }
                _hero.Set(HeroSprite.State.Idle);
                _hero.SetAim(HeroSprite.AimPose.Level); break;
            case PlanetPhase.Blinking:                          // a beat before play starts
                _hero.Set(HeroSprite.State.Idle);
                _hero.SetAim(HeroSprite.AimPose.Level);
                if (_phaseTimer >= ArriveBlinkTime) { _planetPhase = PlanetPhase.Active; _invulnTimer = 0.6f; _beingCrushed = false; }
                break;
            case PlanetPhase.Boarding:                          // run aboard
                float targetX = _ship.X + DebuffY;
                float sign = MathF.Sign(targetX - (_player.X + _player.W / 2f));
                if (sign != 0) _facing = (int)sign;
                _player.X += sign * 170f * dt;
                _hero.Set(HeroSprite.State.Run);
                _hero.SetAim(HeroSprite.AimPose.Level);
                if (MathF.Abs(targetX - (_player.X + _player.W / 2f)) <= 170f * dt + 2f)
                {
                    _player.X = targetX - _player.W / 2f;
                    _planetPhase = PlanetPhase.Liftoff; _phaseTimer = 0f;
                }
                break;
            case PlanetPhase.Liftoff:                           // the ship rises off
                _ship.Y -= (ShipRiseSpeed + _phaseTimer * ShipRiseSpeed) * dt;
                if (_ship.Bottom < 0)                           // rises clear off the top of the screen
                {
                    _pilot.DepositShipMercury(); _pilot.Save();
                    _cockpit.EnterOrbitAround(_planetName); _scene = Scene.Cockpit;
                    _planetPhase = PlanetPhase.Active;
                }
                break;
            case PlanetPhase.Dying:
                UpdateDeath(dt, kb, prev);
                break;
        }
        _hero.Update(dt);
    }

    // ------------------------------------------------------------------ death
    // The death cinematic's key beats, in seconds. Shared by update and draw.
    const float DeathCenter = 0.7f;                              // hero reaches the centre
    float TCenter => DeathCenter;
    float TBoom => TCenter + 0.35f;                              // detonation fades
    float TWhite => TBoom + 0.5f;                                // the white void comes up

    void UpdateDeath(float dt, KeyboardState kb, KeyboardState prev)
    {
        _deathTimer += dt;

        // The hero glides in from where he fell, settling at the screen centre.
        Vector2 deathC = new Vector2(400f - _player.W / 2f, 240f - _player.H / 2f);
        float d = MathHelper.Clamp(_deathTimer / 0.7f, 0f, 1f);
        d = d * d * (3f - 2f * d);
        _deathHeroScreen = Vector2.Lerp(_deathHeroFrom, deathC, d);

        if (!_deathExploded && _deathTimer >= TCenter) _deathExploded = true;

        bool anyKey = kb.GetPressedKeyCount() > 0 && prev.GetPressedKeyCount() == 0;
        if (_deathTimer >= TWhite)                                // once it's white, any key wakes you
        {
            if (anyKey || _deathTimer >= 5f) WakeInOrbit();
        }
    }

    // From the white, wake in orbit around the planet you died on, with the backpack emptied.
    void WakeInOrbit()
    {
        _pilot.Backpack.Clear();
        _pilot.Save();
        _cockpit.EnterOrbitAround(_deathPlanet);
        _scene = Scene.Cockpit;
        _planetPhase = PlanetPhase.Active;
        _health = MaxHealth;
    }

    // True when the hero is close enough to the ship to board it.
    bool PlayerNearShip()
    {
        if (!_shipPresent) return false;
        RectF shipRect = new RectF(_ship.X - 60, _ship.Y - 40, _ship.W + 200, _ship.H + BoulderFloorMargin);
        return _player.Intersects(shipRect);
    }

    void BeginDeath()
    {
        _planetPhase = PlanetPhase.Dying;
        _deathTimer = 0f;
        _deathExploded = false;
        _deathPlanet = _planetName;
        // Start the cinematic from wherever the hero actually is, so dying to a boss in
        // mid-air doesn't snap him down to the floor first.
        _deathHeroFrom = _deathHeroScreen = new Vector2(_player.X - CameraLeft(), _player.Y - CameraTop());
        _velocity = Vector2.Zero; _isJumping = false; _bullets.Clear();
    }

    void StarveDeath()
    {
        _pilot.Die();
        _cockpit.ResetToHome();
        _scene = Scene.Cockpit;
        _health = MaxHealth;
    }

    // The hero aims level by default; past a threshold either way he shifts to a
    // diagonal, and further still to straight up or down. aim.Y is measured down the
    // screen, so a negative value is up.
    static HeroSprite.AimPose AimPoseFor(Vector2 aim)
    {
        if (aim.Y < -0.9f) return HeroSprite.AimPose.Up;
        if (aim.Y > 0.9f) return HeroSprite.AimPose.Down;
        if (aim.Y < -0.2f) return HeroSprite.AimPose.UpDiag;
        if (aim.Y > 0.2f) return HeroSprite.AimPose.DownDiag;
        return HeroSprite.AimPose.Level;
    }

    // ------------------------------------------------------------------ combat

    // The Reacher: shots travel further.
    float RangeMul() => _pilot.EquippedGun == Good.GunReacher ? 1.5f : 1f;

    // The Oucher: every hit your shots land counts for two.
    int ShotDamage() => _pilot.EquippedGun == Good.GunOucher ? 2 : 1;

    // Where a shot appears: level or upward, just past the edge of the hero's box along
    // the aim, plus the barrel's length; aimed down, 14 out from the body's centre.
    Vector2 BarrelTip()
    {
        Vector2 center = new Vector2(_player.X + _player.W / 2f, _player.Y + _player.H / 2f);
        if (_aim.Y > 0.2f) return center + _aim * 14f;
        return EdgeFromCenter(center, _aim, _player.W / 2f, _player.H / 2f) + _aim * BarrelLength;
    }

    // The point where a ray from the centre along dir leaves a box of the given half-extents.
    static Vector2 EdgeFromCenter(Vector2 center, Vector2 dir, float halfW, float halfH)
    {
        float sx = dir.X != 0 ? halfW / MathF.Abs(dir.X) : float.PositiveInfinity;
        float sy = dir.Y != 0 ? halfH / MathF.Abs(dir.Y) : float.PositiveInfinity;
        return center + dir * MathF.Min(sx, sy);
    }

    // A line drawn as a single pixel stretched and rotated along dir.
    void DrawLine(Vector2 start, Vector2 dir, float length, float thickness, Color color)
    {
        float angle = MathF.Atan2(dir.Y, dir.X);
        _spriteBatch.Draw(_pixel, start, null, color, angle, new Vector2(0f, 0.5f),
                          new Vector2(length, thickness), SpriteEffects.None, 0f);
    }

    // A flame flicker: a faint glow, three flickering spikes, a tongue band along the
    // bottom and two glints, all white while flashing.
    void DrawFlicker(RectF rect, int facing, bool flash)
    {
        float cx = rect.X + rect.W / 2f;
        float bottom = rect.Bottom;
        float bandTop = bottom - 10f;                                          // the tongue's band

        void Spike(float w, float halfW, float height, Color col)
        {
            for (int y = 0, n = (int)MathF.Max(1, height); y < n; y++)
            {
                float t = (float)y / n;
                float ax = 2 * halfW * (1 - t), ay = facing * 2 * t;
                new RectF(w + ay - ax / 2, bandTop - y, ax, 1.6f).Draw(_spriteBatch, _pixel, col);
            }
        }

        Color hot = flash ? Color.White : new Color(150, 34, 10);
        Color ember = flash ? Color.White : new Color(228, 74, 22);
        Color mid = flash ? Color.White : new Color(255, 138, 40);
        Color core = flash ? Color.White : new Color(255, 224, 130);

        // A faint pulsing glow behind the flames.
        float glow = 0.12f + 0.05f * MathF.Sin(_clock * 7f);
        new RectF(cx - CreeperDirMax, bottom - ScorcherW, 30f, ScorcherW)
            .Draw(_spriteBatch, _pixel, (flash ? Color.White : new Color(255, 120, 40)) * glow);

        // Three flame spikes, each with a brighter core.
        foreach (var a in new[] { (8f, 5f, 20f, 0f), (0f, 5.2f, 14f, BossHopCadence), (-8f, 4.6f, ShakeMag, 3.1f) })
        {
            float w = cx + a.Item1 * facing;
            float ih = a.Item3 * (0.82f + 0.18f * MathF.Sin(_clock * 9f + a.Item4));
            Spike(w, a.Item2, ih, ember);
            Spike(w, a.Item2 * 0.55f, ih * 0.7f, core);
        }

        // The tongue band, dark to bright.
        RectF tongue = new RectF(cx - ShakeMag, bandTop, 22, ShakeMag);
        tongue.Draw(_spriteBatch, _pixel, hot);
        tongue = new RectF(cx - 10, bandTop + 2, 20, 6);
        tongue.Draw(_spriteBatch, _pixel, ember);
        tongue = new RectF(cx - 9, bandTop + 4, BarrelLength, 2);
        tongue.Draw(_spriteBatch, _pixel, mid);

        // Two glints near the bottom, one each side of the centre line.
        if (!flash)
        {
            float nosY = bandTop + ScorcherIntervalMin;
            float centreX = cx + facing * 2;
            foreach (float nx in new[] { -3.5f, 3f })
            {
                new RectF(centreX + nx - 1.5f, nosY, 3f, 4f).Draw(_spriteBatch, _pixel, new Color(30, 8, 4));
                new RectF(centreX + nx - 0.5f + facing * 0.5f, nosY + 0.5f, ArriveBlinkTime, 1.5f)
                    .Draw(_spriteBatch, _pixel, new Color(255, 210, 120));
            }
        }
    }

    // The Scorcher: three flame tails fanned out behind, a low body with an ember-lit
    // brisket, a head with a glowing eye, and a flame waving off its back.
    void DrawScorcher(RectF rect, int facing, bool flash)
    {
        float sign = facing;
        float cx = rect.X + rect.W / 2f, cy = rect.Y + rect.H / 2f;
        Color hide = flash ? Color.White : new Color(230, 74, 22);
        Color mane = flash ? Color.White : new Color(255, 138, 40);
        Color core = flash ? Color.White : new Color(255, 224, 130);

        // Three tails fanning back from behind the body, each with a brighter core.
        float bx = cx - sign * 12f;
        for (int m = -1; m <= 1; m++)
        {
            float tl = 14f + 5 * MathF.Sin(_clock * HealthTickH + m * BootsSpeedMul);
            Vector2 to = new Vector2(bx, cy + m * 4), d = new Vector2(-sign, m * 0.35f);
            d.Normalize();
            DrawLine(to, d, tl, 4.5f, mane);
            DrawLine(to, d, tl * 0.6f, 2.2f, core);
        }

        // Body.
        RectF r = new RectF(cx - 13, cy - 2, 26, 4);
        r.Draw(_spriteBatch, _pixel, hide);
        r = new RectF(cx - 9, cy - 4, BarrelLength, 8);
        r.Draw(_spriteBatch, _pixel, hide);
        r = new RectF(cx - 5, cy - 3, 10, 6);
        r.Draw(_spriteBatch, _pixel, core);                                // the brisket, ember lit

        // Head at the front, with a glowing eye socket and the eye itself.
        float hx = cx + sign * ShakeMag;
        r = new RectF(hx - 3, cy - 5, 6, 7);
        r.Draw(_spriteBatch, _pixel, hide);                                // head
        r = new RectF(sign > 0 ? hx + 2 : hx - 6, cy - 3, 4, 2);
        r.Draw(_spriteBatch, _pixel, flash ? Color.White : new Color(255, 200, 90));   // eye-socket flame
        if (!flash)
        {
            r = new RectF(hx + sign - 0.5f, cy - 4, 1.6f, 1.6f);
            r.Draw(_spriteBatch, _pixel, new Color(255, 245, 210));         // the eye
        }

        // A flame waving up off his back.
        float wob = MathF.Sin(_clock * 20f);
        Vector2 at = new Vector2(cx - sign * 1f, cy - 2);
        Vector2 to2 = new Vector2(cx - sign * 9f, cy - 9 + wob * 6);
        Vector2 d2 = to2 - at; float len = d2.Length();
        if (len > CoyoteTime) d2 /= len;
        DrawLine(at, d2, len, 5f, mane);
        DrawLine(at, d2, len * 0.7f, 2.4f, core);
    }

    // A fire snake: a swaying column of embers rising from its base to a head with a
    // tongue and an eye, three flame sparks leaping from the jaw.
    void DrawFireSnake(Enemy e, int facing, bool flash)
    {
        RectF r = e.Rect;
        if (r.H < 4f) return;                                          // too short to draw yet
        float sign = facing;
        float bottom = r.Bottom;
        float cxL = r.X + r.W / 2f;
        Color hide = flash ? Color.White : new Color(214, 58, 20);
        Color mane = flash ? Color.White : new Color(255, 130, 36);
        Color core = flash ? Color.White : new Color(255, 216, 120);

        int segs = Math.Max(4, (int)(r.H / 14f));
        float headX = cxL, headY = r.Y;
        for (int i = 0; i <= segs; i++)
        {
            float t = (float)i / segs;
            float y = bottom - t * r.H;
            float sway = MathF.Sin(t * 5.5f - _clock * 5f) * (8f + 10f * t);
            float x = cxL + sway;
            float s = MathHelper.Lerp(CreeperDirMax, 8f, t);
            new RectF(x - s, y - s, s * 2, s * 2).Draw(_spriteBatch, _pixel, hide);
            new RectF(x - s * 0.55f, y - s * 0.55f, s * BossPopIntervalMin, s * BossPopIntervalMin).Draw(_spriteBatch, _pixel, mane);
            if (i == segs) { headX = x; headY = y; }
        }
        // Head.
        float hs = 13f;
        new RectF(headX - hs, headY - hs, hs * 2, hs * 2).Draw(_spriteBatch, _pixel, hide);
        new RectF(headX - hs * 0.55f, headY - hs * 0.55f, hs * BossPopIntervalMin, hs * BossPopIntervalMin).Draw(_spriteBatch, _pixel, mane);
        new RectF(sign > 0 ? headX + hs - 3 : headX - hs - 6, headY - 3, 9, 6).Draw(_spriteBatch, _pixel, hide); // tongue
        if (!flash)
            new RectF(headX + sign * 5 - 1, headY - 5, 2.6f, 2.6f).Draw(_spriteBatch, _pixel, new Color(255, 245, 210)); // bright eye
        // Three flame sparks leaping from the jaw, fanning up.
        for (int k = -1; k <= 1; k++)
        {
            float tl = 12f + 5 * MathF.Sin(_clock * CreeperDirMax + k * HighJumpMul);
            Vector2 start = new Vector2(headX + k * 5, headY - hs);
            Vector2 dir = new Vector2(k * DoorOpenTime, -1f); dir.Normalize();
            DrawLine(start, dir, tl, 4f, mane);
            DrawLine(start, dir, tl * 0.6f, 2f, core);
        }
    }

    // A fire spider: a burning body on seven legs of fire, with two bright eyes and
    // flame sparks over its back.
    void DrawFireSpider(Enemy e, bool flash)
    {
        RectF r = e.Rect;
        if (r.H < 4f) return;
        float cxS = r.X + r.W / 2f, cyS = r.Y + r.H * 0.42f;
        float rise = MathHelper.Clamp(e.SnakeRise, 0f, 1f);
        Color ember = flash ? Color.White : new Color(214, 58, 20);
        Color mid = flash ? Color.White : new Color(255, 130, 36);
        Color core = flash ? Color.White : new Color(255, 216, 120);

        // In the dark fight, standing still, the legs reach down to where its feet are
        // planted; otherwise they sprawl out from the body as it rises.
        if (_spiderFeet != null && _spiderStage == SpiderStage.DarkFight && !_spiderMoving)
        {
            Vector2 hip = new Vector2(cxS, cyS);
            for (int k = 0; k < 7; k++)
            {
                float a = LegAngle(k);
                Vector2 knee = hip + new Vector2(MathF.Cos(a), MathF.Sin(a)) * HealthTickH;
                Vector2 foot = _spiderFeet[k];
                Vector2 mid0 = (knee + foot) * 0.5f;
                Vector2 knee2 = new Vector2(mid0.X, mid0.Y - 26f);
                DrawSpiderLeg(knee, knee2, foot, ember, mid);
            }
        }
        else
        {
            float floor = e.SnakeBaseY;                    // the floor he's coming out of
            for (int k = 0; k < 7; k++)
            {
                float ang = MathHelper.Lerp(2.75f, 0.39f, k / 6f);   // fanning out across the underside
                float dist = 190f * rise;
                Vector2 start = new Vector2(cxS + MathF.Cos(ang) * BarrelLength, cyS);
                Vector2 end = new Vector2(cxS + MathF.Cos(ang) * dist, MathF.Min(floor, cyS + MathF.Sin(ang) * dist * 0.6f));
                DrawEmberRope(start, end, k * BossWanderMin, ember, mid);
            }
        }
        float bw = r.W * 0.42f, bh = r.H * 0.5f;
        new RectF(cxS - bw, cyS - bh, bw * 2, bh * 2).Draw(_spriteBatch, _pixel, ember);
        new RectF(cxS - bw * 0.6f, cyS - bh * 0.6f, bw * ArriveBlinkTime, bh * ArriveBlinkTime).Draw(_spriteBatch, _pixel, mid);
        new RectF(cxS - bw * 0.28f, cyS - bh * DoorOpenTime, bw * 0.56f, bh * 0.6f).Draw(_spriteBatch, _pixel, core);
        if (!flash)
        {
            float fx = e.VelocityX >= 0 ? 1 : -1;
            new RectF(cxS + fx * bw * DoorOpenTime - 3, cyS - 7, 5, 5).Draw(_spriteBatch, _pixel, new Color(255, 245, 210));
            new RectF(cxS + fx * bw * 0.62f - 3, cyS - 5, 4, 4).Draw(_spriteBatch, _pixel, new Color(255, 245, 210));
        }
        // Flicker sparks over the body.
        for (int k = -1; k <= 1; k++)
        {
            float tl = 12f + 5 * MathF.Sin(_clock * CreeperDirMax + k * HighJumpMul);
            Vector2 start = new Vector2(cxS + k * 10, cyS - bh);
            Vector2 dir = new Vector2(k * DoorOpenTime, -1f); dir.Normalize();
            DrawLine(start, dir, tl, 4f, mid);
            DrawLine(start, dir, tl * 0.6f, 2f, core);
        }
    }

    // A rope of embers from one point to another, swaying across its length and
    // tapering toward the far end; phase offsets the sway between ropes.
    void DrawEmberRope(Vector2 from, Vector2 to, float phase, Color ember, Color mid)
    {
        Vector2 span = to - from;
        float len = span.Length();
        if (len < 1f) return;
        int segs = Math.Max(4, (int)(len / 14f));
        Vector2 along = span / len;
        Vector2 across = new Vector2(-along.Y, along.X);
        for (int i = 0; i <= segs; i++)
        {
            float t = (float)i / segs;
            float sway = MathF.Sin(t * 5.5f - _clock * 5f + phase) * (8f + 10f * t);
            Vector2 p = from + along * (len * t) + across * sway;
            float s = MathHelper.Lerp(CreeperDirMax, 8f, t);
            new RectF(p.X - s, p.Y - s, s * 2, s * 2).Draw(_spriteBatch, _pixel, ember);
            new RectF(p.X - s * 0.55f, p.Y - s * 0.55f, s * BossPopIntervalMin, s * BossPopIntervalMin).Draw(_spriteBatch, _pixel, mid);
        }
    }

    // A planted fire leg: hip to knee, then knee to foot, tapering, with a coal at the foot.
    void DrawSpiderLeg(Vector2 hip, Vector2 knee, Vector2 foot, Color ember, Color mid)
    {
        DrawLegSeg(hip, knee, CreeperDirMax, 10f, ember, mid);
        DrawLegSeg(knee, foot, 10f, 5f, ember, mid);
        new RectF(foot.X - 4, foot.Y - 3, 8, 6).Draw(_spriteBatch, _pixel, ember);
    }

    // One length of leg, tapering from r0 to r1, ember outside and mid inside.
    void DrawLegSeg(Vector2 a, Vector2 b, float r0, float r1, Color ember, Color mid)
    {
        float len = Vector2.Distance(a, b);
        for (int i = Math.Max(3, (int)(len / 12f)), k = 0; k <= i; k++)
        {
            float t = (float)k / i;
            Vector2 p = Vector2.Lerp(a, b, t);
            float s = MathHelper.Lerp(r0, r1, t);
            new RectF(p.X - s, p.Y - s, s * 2, s * 2).Draw(_spriteBatch, _pixel, ember);
            new RectF(p.X - s * 0.55f, p.Y - s * 0.55f, s * BossPopIntervalMin, s * BossPopIntervalMin).Draw(_spriteBatch, _pixel, mid);
        }
    }

    // A wall pipe: metal stub against one edge, dark throat in the end, a slow hot glow
    // from it.
    void DrawWallPipes()
    {
        foreach (var p in _wallPipes)
        {
            float baseX = p.Dir > 0 ? 0 : RoomW;
            float px = p.Dir > 0 ? baseX : baseX - PipeLen, py = p.Y - 21;
            new RectF(px, py, PipeLen, 42).Draw(_spriteBatch, _pixel, new Color(120, 126, 134));
            new RectF(px, py, PipeLen, 6).Draw(_spriteBatch, _pixel, new Color(182, 190, 200));
            new RectF(px, py + 42 - 8, PipeLen, 8).Draw(_spriteBatch, _pixel, new Color(70, 74, 82));
            new RectF(px, p.Y - 2, PipeLen, 3).Draw(_spriteBatch, _pixel, new Color(210, 218, 228));
            float tx = baseX + p.Dir * PipeLen;
            new RectF(p.Dir > 0 ? tx - 6 : tx, py - 3, 6, 48).Draw(_spriteBatch, _pixel, new Color(150, 158, 168));
            float hx = p.Dir > 0 ? tx - 8 : tx + 2;
            new RectF(hx, p.Y - 13, 6, 26).Draw(_spriteBatch, _pixel, new Color(22, 18, 24));
            new RectF(hx, p.Y - 3, 6, 6).Draw(_spriteBatch, _pixel, new Color(210, 84, 30) * (0.35f + 0.2f * MathF.Sin(_clock * 4f + p.Y)));
        }
    }

    // A dropper: an overhead pipe hanging from the top of the room, a glow in its throat.
    void DrawFireDroppers()
    {
        foreach (var d in _fireDroppers)
        {
            float px = d.X - 21, py = 0, w = 42;
            new RectF(px, py, w, 46).Draw(_spriteBatch, _pixel, new Color(120, 126, 134));
            new RectF(px, py, 6, 46).Draw(_spriteBatch, _pixel, new Color(182, 190, 200));
            new RectF(px + w - 8, py, 8, 46).Draw(_spriteBatch, _pixel, new Color(70, 74, 82));
            new RectF(d.X - 1.5f, py, 3, 46).Draw(_spriteBatch, _pixel, new Color(210, 218, 228));    // the glint
            new RectF(px - 3, py + 46 - 6, w + 6, 6).Draw(_spriteBatch, _pixel, new Color(150, 158, 168));
            new RectF(d.X - 12, py + 46 - 8, 24, 8).Draw(_spriteBatch, _pixel, new Color(22, 18, 24));
            new RectF(d.X - 12, py + 46 - 6, 24, 4).Draw(_spriteBatch, _pixel, new Color(210, 84, 30) * (0.35f + 0.2f * MathF.Sin(_clock * 4f + d.X)));
        }
    }

    // Fire boulders: a pulsing halo, a hot body with a bright core and two dark spinning
    // flecks; then the poofs they leave behind, growing and fading.
    void DrawFireBoulders()
    {
        foreach (var b in _fireBoulders)
        {
            RectF r = b.Rect;
            float open = FireVentActiveTime + 0.15f * MathF.Sin(_clock * 20f + b.Spin);
            new RectF(r.X - 4, r.Y - 4, r.W + 8, r.H + 8).Draw(_spriteBatch, _pixel, new Color(255, 90, 25) * (BossColumnDropTime * open));
            r.Draw(_spriteBatch, _pixel, new Color(230, 70, 25));
            new RectF(r.X + 3, r.Y + 3, r.W - 6, r.H - 6).Draw(_spriteBatch, _pixel, new Color(255, 150, SlimeBossHits) * open);
            new RectF(r.X + 7, r.Y + 7, r.W - 14, r.H - 14).Draw(_spriteBatch, _pixel, new Color(255, 236, 190));
            for (int i = 0; i < 2; i++)
            {
                float sp = b.Spin + i * MathF.PI;
                float px = r.X + r.W / 2f + MathF.Cos(sp) * (r.W * 0.28f), py = r.Y + r.H / 2f + MathF.Sin(sp) * (r.H * 0.28f);
                new RectF(px - ReceivedMsgTime, py - ReceivedMsgTime, 5, 5).Draw(_spriteBatch, _pixel, new Color(120, 36, 18));
            }
        }
        foreach (var p in _boulderPoofs)
        {
            float k = p.Age / 0.32f, rad = 8f + 22f * k, fade = 1f - k;
            new RectF(p.X - rad, p.Y - rad, rad * 2, rad).Draw(_spriteBatch, _pixel, new Color(255, 120, 40) * (0.5f * fade));
            new RectF(p.X - rad * 0.5f, p.Y - rad * 0.7f, rad, rad * 0.7f).Draw(_spriteBatch, _pixel, new Color(255, 210, 150) * (0.6f * fade));
        }
    }

    // A fire pillar: a faint wide glow, five flickering licks across it, then a bright
    // core down the middle.
    void DrawFirePillar(RectF col, float yOff)
    {
        float cx = col.X, pw = col.W, top = col.Y + yOff, ph = col.H;
        new RectF(cx - 7, top, pw + 14, ph).Draw(_spriteBatch, _pixel, new Color(255, 70, 20) * 0.28f);
        int licks = 5;
        float lw = pw / licks;
        for (int i = 0; i < licks; i++)
        {
            float ph2 = _clock * 9f + i * BossHopCadence;
            float hw = (0.5f + 0.5f * MathF.Sin(ph2)) * 4f;
            new RectF(cx + i * lw + hw * 0.5f, top, lw - hw, ph).Draw(_spriteBatch, _pixel, new Color(225, 78, 24));
        }
        float open = FireVentActiveTime + 0.15f * MathF.Sin(_clock * 13f);
        new RectF(cx + pw * 0.26f, top, pw * 0.48f, ph).Draw(_spriteBatch, _pixel, new Color(255, 150, SlimeBossHits) * open);
        new RectF(cx + pw * 0.42f, top, pw * 0.16f, ph).Draw(_spriteBatch, _pixel, new Color(255, 238, 195));
    }

    // Slimes clinging to the hero, one per anchor, mirrored with his facing.
    void DrawClingSlimes()
    {
        int n = Math.Min(_clingSlimes, ClingAnchors.Length);
        for (int i = 0; i < n; i++)
        {
            var (ax, ay) = ClingAnchors[i];
            float face = _facing < 0 ? 1f - ax : ax;
            float jx = MathF.Sin(_clock * 6f + i * BossHopCadence) * 1.5f;    // a little jitter
            float jy = MathF.Cos(_clock * 5f + i * 2.3f) * 1.5f;
            // At the anchor on the hero's box.
            float sx = _player.X + face * _player.W + jx;
            float sy = _player.Y + ay * _player.H + jy;
            RectF b = new RectF(sx - ScorcherIntervalMin, sy - ScorcherIntervalMin, 7, 7);
            b.Draw(_spriteBatch, _pixel, new Color(20, 24, 30));
            new RectF(b.X + 2, b.Y + 2, b.W - 4, b.H - 4).Draw(_spriteBatch, _pixel, new Color(70, 200, 90));
        }
    }

    // The slime debuff marker: a faint green box with a slow-pulsing border and a
    // wiggling slime inside.
    void DrawSlimeDebuff()
    {
        float x = 14f;
        float y = DebuffY, size = 20f;
        new RectF(x, y, size, size).Draw(_spriteBatch, _pixel, GooColor * 0.22f);
        float pulse = 0.22f + 0.6f * (0.5f + 0.5f * MathF.Sin(_clock * 3.2f));
        Color goo = GooSurface * pulse;
        new RectF(x, y, size, 2).Draw(_spriteBatch, _pixel, goo);
        new RectF(x, y + size - 2, size, 2).Draw(_spriteBatch, _pixel, goo);
        new RectF(x, y, 2, size).Draw(_spriteBatch, _pixel, goo);
        new RectF(x + size - 2, y, 2, size).Draw(_spriteBatch, _pixel, goo);
        float wig = MathF.Sin(_clock * 2.6f) * 2.6f;
        DrawSlime(x + size / 2f, y + size - 4f, wig);
    }
}
