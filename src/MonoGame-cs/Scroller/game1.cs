using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

public partial class Game1 : Game
{
    private void DrawScene()
    {
        if (_scene == Scene.Cockpit)
        {
            GraphicsDevice.Clear(Color.Black);
            _cockpit.Draw(_spriteBatch);
            return;
        }

        if (_scene == Scene.Construction)
        {
            GraphicsDevice.Clear(Color.Black);
            return;
        }

        if (_scene == Scene.Merchant)
        {
            GraphicsDevice.Clear(Color.Black);
            _merchant.Draw(_spriteBatch);
            return;
        }

        if (_scene == Scene.Shmup)
        {
            GraphicsDevice.Clear(new Color(12, 30, 64));
            _shmup.Draw(_spriteBatch);
            return;
        }

        if (_scene == Scene.Login)
        {
            GraphicsDevice.Clear(new Color(SlimeRainCap, 20, 30));
            _login.Draw(_spriteBatch);
            return;
        }

        if (_darkRoom && !_darkArena)
            RenderLightMap();
        GraphicsDevice.Clear(_darkArena || _darkRoom ? Color.Black : _background);
        if (!_darkArena)
            _bg?.Draw(_spriteBatch, new BgView(CameraLeft(), CameraTop(), Width, Height, RoomW, RoomH, _clock));
        _spriteBatch.Begin(samplerState: SamplerState.PointClamp,
            transformMatrix: Matrix.CreateTranslation(-CameraLeft(), -CameraTop(), 0f));
        // textured back walls tile under everything, with a flat seam along the inner edge
        if (_wallTex != null)
            foreach (var w in _sideWalls.Concat(_wallLedges))
            {
                int h = Math.Min((int)w.H, _wallTex.Height - (int)w.Y);
                if (h <= 0) continue;
                _spriteBatch.Draw(_wallTex, new Rectangle((int)w.X, (int)w.Y, (int)w.W, (int)w.H),
                    new Rectangle(0, (int)w.Y, (int)w.W, h), Color.White);
                var seam = new RectF(w.X < RoomW / 2f ? w.Right - 3f : w.X, w.Y, 3f, w.H);
                seam.Draw(_spriteBatch, _pixel, Scale(_groundColor, HighJumpMul) * FireVentActiveTime);
            }
        foreach (var l in _lands)
            _spriteBatch.Draw(l.Tex, l.Pos + new Vector2(l.X - l.X0, l.OffY), Color.White);
        // dripper mouths: a dark lip with a darker opening inside
        Color plateSky = Color.Lerp(_groundColor, Color.Black, 0.72f);
        Color plateVoid = Color.Lerp(_groundColor, Color.Black, 0.9f);
        foreach (var d in _drippers)
        {
            float mw = d.W, mh = 10f;
            var mouth = new RectF(d.X - mw / 2f, d.MouthY - 6f, mw, mh);
            mouth.Draw(_spriteBatch, _pixel, plateSky);
            mouth = new RectF(mouth.X + 1, d.MouthY - 3f, mw - 2, mh - 5);
            mouth.Draw(_spriteBatch, _pixel, plateVoid);
        }
        // ----- PLATFORMS -----
        // Drawn before pits and enemies.
        foreach (var p in _platforms)
        {
            var tex = IsGround(p) ? _groundTex
                    : (IsCeiling(p) ? _ceilingTex
                    : (IsColumn(p) ? _columnTex : _platformTex));
            _spriteBatch.Draw(tex, new Rectangle((int)p.X, (int)p.Y, (int)p.W, (int)p.H),
                new Rectangle((int)p.X, 0, (int)p.W, Math.Min((int)p.H, tex.Height)), Color.White);
        }
        foreach (var b in _platformDecor)
            _spriteBatch.Draw(b.Tex, b.Pos, null, Color.White, 0f, b.Origin, 1f, b.Flip, 0f);
        foreach (var pit in _pits)
        {
            int left = (int)pit.X, right = (int)pit.Right;
            for (int x = left; x < right; x++)
            {
                float floor = GooFloorAt(x, pit);
                float surface = pit.Y + MathF.Sin(_clock * ReceivedMsgTime + x * 0.05f) * 2f;
                float h = floor - surface;
                if (h < 5) continue;
                new RectF(x, surface, 1, h).Draw(_spriteBatch, _pixel, GooColor * 0.7f);
                new RectF(x, surface, 1, MathF.Min(4f, h)).Draw(_spriteBatch, _pixel, GooSurface * 0.9f);
            }
        }
        foreach (var pit in _lavaPits)
        {
            int left = (int)pit.X, right = (int)pit.Right;
            for (int x = left; x < right; x++)
            {
                float floor = LavaFloorAt(x, pit);
                float surface = pit.Y + MathF.Sin(_clock * 3.2f + x * 0.06f) * 2f;
                float h = floor - surface;
                if (h < 5) continue;
                float flicker = FireVentActiveTime + 0.15f * MathF.Sin(_clock * 6f + x * DoorOpenTime);
                new RectF(x, surface, 1, h).Draw(_spriteBatch, _pixel, LavaColor * flicker);
                new RectF(x, surface, 1, MathF.Min(4f, h)).Draw(_spriteBatch, _pixel, LavaSurface * flicker);
            }
        }
        // route walkers: drawn absolutely, mirrored by heading
        foreach (var e in _enemies)
            if (e.Route != null)
            {
                float ccx = e.Rect.X + e.Rect.W / 2f;
                int facing = e.Route.PointAt(e.RouteDist + 2f).X < ccx - CoyoteTime ? -1 : 1;
                _creatures.Draw(_spriteBatch, e.Kind, e.Rect, facing, e.Surface, _clock,
                    e.HitFlash > 0, EnemyHitColor);
            }
        // ----- TUBE / COLUMN HAZARDS -----
        DrawTubes();
        if (_bossColumn is { } col)
        {
            float drop = -(1f - _bossColumnDrop) * col.H;        // smashes down from above
            if (_fireGateArmed) DrawFirePillar(col, drop);
            else _spriteBatch.Draw(_columnTex, new Rectangle((int)col.X, (int)(col.Y + drop), (int)col.W, (int)col.H),
                new Rectangle((int)col.X, 0, (int)col.W, Math.Min((int)col.H, _columnTex.Height)), Color.White);
        }
        foreach (var b in _borders)
            b.Draw(_spriteBatch, _pixel, _platformColor);
        // room props
        if (_room != null)
            foreach (var pr in _room.Props)
                if (pr.Type == "bones") DrawBones(pr.X, pr.Y);
        // iris doors on every unplaced portal edge, at their current opening
        if (_room != null)
            foreach (var pd in _room.Portals)
                if (pd.Edge != PortalEdge.None && !pd.IsPlaced)
                {
                    float lo = _doorOpen.TryGetValue(pd, out var o) ? o : 0f;
                    DrawIrisDoor(pd, lo);
                }
        // the landed ship, with a pulsing chevron above it while the player can board
        if (_shipPresent)
        {
            _spriteBatch.Draw(_shipTex, new Rectangle((int)_ship.X, (int)_ship.Y,
                (int)_ship.W, (int)_ship.H), Color.White);
            if (_planetPhase == PlanetPhase.Active && PlayerNearShip())
            {
                var o = _ship.X + _ship.W / 2f;
                float hy = _ship.Y - 12f;
                var clr = new Color(120, 220, 255) * (BossColumnDropTime + 0.6f * MathF.Abs(MathF.Sin(_clock * 3f)));
                DrawLine(new Vector2(o - 9f, hy), Vector2.Normalize(new Vector2(9f, -11f)), 14f, 3f, clr);
                DrawLine(new Vector2(o + 9f, hy), Vector2.Normalize(new Vector2(-9f, -11f)), 14f, 3f, clr);
            }
        }
        DrawWallPipes();
        DrawFireDroppers();
        DrawFireVentTubes();
        if (_darkArena) // dark arena: black out the room, keep the platforms glowing
        {
            var night = new RectF(0, 0, RoomW, RoomH);
            night.Draw(_spriteBatch, _pixel, Color.Black);
            for (int i = 0, n = _platforms.Count; i < n; i++)
            {
                var pf = _platforms[i];
                float fl = 0.5f + 0.25f * MathF.Sin(_clock * 3f + i);
                new RectF(pf.X - 5, pf.Y - 5, pf.W + 10, pf.H + 10).Draw(_spriteBatch, _pixel, new Color(255, 150, 50) * (0.35f * fl));
                pf.Draw(_spriteBatch, _pixel, new Color(90, 60, 40));
                new RectF(pf.X, pf.Y, pf.W, 4).Draw(_spriteBatch, _pixel, new Color(255, 196, 90));
            }
        }
        // free-roaming enemies, each kind with its own drawer
        foreach (var e in _enemies)
            if (e.Route == null)
            {
                bool flash = e.State == EnemyState.Paused && (int)(e.PauseTimer * 8f) % 2 == 0;
                int facing = e.VelocityX < 0 ? -1 : 1;
                var r = e.Rect;
                bool on = e.HitFlash > 0 || flash;
                if (e.Kind == EnemyKind.Flicker)
                    DrawFlicker(r, facing, on);
                else if (e.Kind == EnemyKind.Scorcher)
                    DrawScorcher(r, facing, on);
                else if (e.Kind == EnemyKind.FireSnake)
                    DrawFireSnake(e, facing, on);
                else if (e.Kind == EnemyKind.FireSpider)
                    DrawFireSpider(e, on);
                else if (e.Kind == EnemyKind.Creeper)
                {
                    var c = new Vector2(r.X + r.W / 2f, r.Y + r.H / 2f);
                    var at = c; float ang = e.SpinAngle;
                    if (e.PauseTimer > 0f)        // mid-turn: ease from the old pose to the new one
                    {
                        float k = 1f - e.PauseTimer / 0.35f;
                        at = Vector2.Lerp(e.TurnFromPos, c, k);
                        ang = MathHelper.Lerp(e.TurnFromAng, e.SpinAngle, k);
                    }
                    _creatures.DrawRotated(_spriteBatch, EnemyKind.Creeper, at, ang,
                        r.W, _clock, on, EnemyHitColor, null, true);
                }
                else if (e.Kind == EnemyKind.Skitter)
                    _creatures.DrawRotated(_spriteBatch, EnemyKind.Skitter, e.DrawPos,
                        e.DrawAngle, r.W, _clock, on, EnemyHitColor, e.Tint, true);
                else if (e.Kind == EnemyKind.Emberfang)
                    _creatures.DrawRotated(_spriteBatch, EnemyKind.Emberfang, e.DrawPos,
                        e.DrawAngle, r.W, _clock, on, EnemyHitColor, e.Tint, e.State == EnemyState.Falling);
                else if (e.Kind == EnemyKind.Blob)
                    DrawBlob(e, r, on);
                else if (e == _bossBody && _bossKind == BossKind.Slime)
                {
                    // slime boss: sways side to side without changing size
                    var wr = new RectF(r.X + MathF.Sin(_clock * 6f) * 3f, r.Y,
                        r.W, r.H);
                    _creatures.DrawStretched(_spriteBatch, "greenblob", wr,
                        1f, 1f, _clock, on, EnemyHitColor);
                }
                else
                {
                    var hide = e == _bossBody && _bossKind == BossKind.Popper
                        ? EnemyKind.BossPopper : e.Kind;   // boss-size Popper keeps hide mechanics
                    bool pfall = e.State == EnemyState.Falling
                        && (hide == EnemyKind.Popper || hide == EnemyKind.BossPopper);
                    if (e.Kind == EnemyKind.Boss && _boss != null && _boss.IsImmune)
                    {   // iframes read as a vibrating body, not a flicker
                        r = new RectF(r.X + MathF.Sin(_clock * 40f) * 4f, r.Y, r.W, r.H);
                        on = false;
                    }
                    _creatures.Draw(_spriteBatch, hide, r, facing, e.Surface, _clock,
                        on, EnemyHitColor, pfall, e.Tint);
                }
            }
        // ground loot: bobs, and blinks out during its last two seconds
        foreach (var it in _groundItems)
        {
            float by = it.Y + MathF.Sin(it.Bob) * 3f;
            if (it.Prize) { DrawPrizeCube(it, by); continue; }   // ? block: pixel art bobs on its own
            if (it.Life < 2f && (int)(it.Life * 8f) % 2 == 0) continue;
            var o = new RectF(it.X - 6, by - 6, 12, 12);
            o.Draw(_spriteBatch, _pixel, new Color(20, 24, 30));
            new RectF(o.X + 2, o.Y + 2, o.W - 4, o.H - 4).Draw(_spriteBatch, _pixel, InventoryScreen.GoodColor(it.Good));
        }
        foreach (var s in _littleSlimes)
        {
            if (s.Life < 1f && (int)(s.Life * 8f) % 2 == 0) continue;
            s.Rect.Draw(_spriteBatch, _pixel, new Color(20, 24, 30));
            new RectF(s.Rect.X + 2, s.Rect.Y + 2, s.Rect.W - 4, s.Rect.H - 4).Draw(_spriteBatch, _pixel, new Color(70, 200, 90));
        }
        // big slimes share the slime boss sprite
        foreach (var s in _bigSlimes)
            _creatures.DrawStretched(_spriteBatch, "greenblob", s.Rect,
                1f, 1f, _clock, false, EnemyHitColor);

        // ----- PLAYER + bullets (hidden while aboard; blink while invulnerable) -----
        {
            bool drawHero = _planetPhase switch
            {
                PlanetPhase.Descending => false,   // ship is still arriving
                PlanetPhase.Liftoff => false,      // taking off: hero safely aboard
                PlanetPhase.Dying => false,        // the death overlay draws the hero instead
                PlanetPhase.Blinking => (int)(_phaseTimer * 10f) % 2 == 0, // blink out
                _ => _invulnTimer <= 0f || (int)(_invulnTimer * 12f) % 2 != 0,
            };
            if (drawHero)
            {
                // worn armor tints the hero
                var heroTint = _pilot.HasFireArmor ? FireArmorTint
                    : _pilot.HasBeaconArmor ? BeaconArmorTint : Color.White;
                _hero.Draw(_spriteBatch, _player, _facing, heroTint,
                    _slimeDebuff > 0f ? _clock : -1f); // wet dark sheen only while affected
                // slimes clinging to the hero
                if (_clingSlimes > 0)
                    DrawClingSlimes();
                // aim line from the gun barrel — active play only
                if (_planetPhase == PlanetPhase.Active)
                {
                    var tip = BarrelTip() - _aim * BarrelLength;
                    DrawLine(tip, _aim, BarrelLength, 4f, BarrelColor);
                }
            }
            foreach (var b in _bullets)
                if (b.Ember)
                {
                    float fl = BossWanderMin + 0.2f * MathF.Sin(_clock * 22f + b.Traveled * 0.12f);
                    var y = b.Rect;
                    new RectF(y.X - 4f, y.Y - 4f, y.W + 8, y.H + 8).Draw(_spriteBatch, _pixel, new Color(255, 110, 30) * (0.5f * fl));
                    y.Draw(_spriteBatch, _pixel, new Color(255, 165, 55) * fl);
                    new RectF(y.X + 3, y.Y + 3, y.W - 6, y.H - 6).Draw(_spriteBatch, _pixel, new Color(255, 244, 205));
                }
                else
                    b.Rect.Draw(_spriteBatch, _pixel, BulletColor);
            // boss fireballs: animated glow — the flicker is the gameplay tell
            foreach (var bb in _fireballs)
            {
                float fl = BossWanderMin + 0.2f * MathF.Sin(_clock * 22f + bb.Traveled * 0.12f);
                var y = bb.Rect;
                new RectF(y.X - 3f, y.Y - 3f, y.W + 6, y.H + 6).Draw(_spriteBatch, _pixel, new Color(255, 110, 30) * (0.45f * fl));
                y.Draw(_spriteBatch, _pixel, new Color(255, 165, 55) * fl);
                new RectF(y.X + ReceivedMsgTime, y.Y + ReceivedMsgTime, y.W - 5, y.H - 5).Draw(_spriteBatch, _pixel, new Color(255, 244, 205));
            }
        }
        DrawFireBoulders();
        DrawFireVentJets();
        // portal trigger zones (debug only)
        if (_showRoomHud && _room != null)
            foreach (var p in _room.Portals)
            {
                var t = PortalTrigger(_room, p);
                t.Draw(_spriteBatch, _pixel, new Color(80, 200, 255) * 0.45f);
                Fonts.Draw(_spriteBatch, $"R{p.ToRoom}:{p.ToPortal}", (int)t.X, (int)t.Y - 8, 1, new Color(180, 235, 255));
            }
        _spriteBatch.End();   // world layer (camera) done

        // light-map composite for dark rooms: BEFORE the HUD
        if (_darkRoom && !_darkArena)
        {
            _spriteBatch.Begin(SpriteSortMode.Deferred, MultiplyBlend, SamplerState.PointClamp);
            _spriteBatch.Draw(_lightMap, new Rectangle(0, 0, Width, Height), Color.White);
            _spriteBatch.End();
        }

        // screen-space HUD: identity transform, so no camera shake
        _spriteBatch.Begin();
        {
            float barW = 6;
            float barMax = EnemyWidth * barW - 2;
            var hudFrame = new RectF(ShakeMag, ShakeMag, barMax + 6, 22);
            hudFrame.Draw(_spriteBatch, _pixel, HealthFrameColor);
            for (int i = 0; i < MaxHealth; i++)
            {
                Color fill = i < _health ? HealthColor : HealthEmptyColor;
                var tick = new RectF(14 + i * barW, 14, 4, HealthTickH);
                tick.Draw(_spriteBatch, _pixel, fill);
            }
            if (_slimeDebuff > 0f) DrawSlimeDebuff();
        }
        Fonts.Draw(_spriteBatch, _planetName, 14, 62, 2, new Color(220, 230, 240));
        // received-message toast, fading out over its last half second
        if (_receivedTimer > 0f && _receivedText != null && _planetPhase != PlanetPhase.Dying)
        {
            float a = MathHelper.Clamp(_receivedTimer / 0.5f, 0f, 1f);
            int w = Fonts.Width(_receivedText, 2);
            Fonts.Draw(_spriteBatch, _receivedText, (Width - w) / 2, 40, 2,
                new Color(245, 235, 140) * a);
        }
        // debug HUD: room id, name, size and player position
        if (_showRoomHud && _room != null)
            Fonts.Draw(_spriteBatch, $"ROOM {_room.Id} {_room.Name}  {_room.W}X{_room.H}  P {(int)_player.X},{(int)_player.Y}",
                14, 70, 2, new Color(120, 220, 255));
        if (_showRoomHud && _room != null)
        {
            // debug probe: nearest left doorway in detail (re-read each frame)
            PortalDef near = null; float nd = float.MaxValue;
            float cy = _player.Y + _player.H / 2f;
            foreach (var p in _room.Portals)
                if (p.Edge == PortalEdge.Left && !p.IsPlaced)
                {
                    float d = MathF.Abs(p.At + p.Size / 2f - cy);
                    if (d < nd) { nd = d; near = p; }
                }
            if (near != null)
            {
                _doorOpen.TryGetValue(near, out float op);
                float pd = Vector2.Distance(new Vector2(_player.X + _player.W / 2f, cy), DoorCenter(near));
                var probe = _player; probe.X -= 4f;
                bool fit = HeroFitsAt(probe);
                Fonts.Draw(_spriteBatch,
                    $"LDOOR y[{(int)near.At},{(int)(near.At + near.Size)}] feet={(int)_player.Bottom} open={op:0.00} dist={(int)pd} fitsL={fit}",
                    14, 106, 2, new Color(255, 200, 120));
            }
        }
        if (_planetPhase == PlanetPhase.Dying)
        {
            float dcx = 800 / 2f, dcy = 480 / 2f;
            float dark = MathHelper.Clamp(_deathTimer / 0.7f, 0f, 1f) * 0.7f;
            new RectF(0, 0, 800, 480).Draw(_spriteBatch, _pixel, Color.Black * dark);
            // hero: frozen in place until the explosion; then he vanishes
            if (!_deathExploded)
                _hero.Draw(_spriteBatch, new RectF(_deathHeroScreen.X, _deathHeroScreen.Y,
                        _player.W, _player.H), _facing, Color.White, -1f);
            // blast: expanding rings between TCenter and TBoom
            if (_deathTimer >= TCenter && _deathTimer < TBoom)
            {
                float bt = MathHelper.Clamp((_deathTimer - TCenter) / 0.35f, 0f, 1f);
                float maxR = 220f;
                for (int n = 0; n < 4; n++)
                {
                    float rr = maxR * bt * (BossColumnDropTime + 0.2f * n);
                    var core = n < 2 ? new Color(255, 250, 200) : new Color(255, 150, 40);
                    float a = (1f - bt) * (1f - n * 0.18f);
                    new RectF(dcx - rr, dcy - rr, rr * 2, rr * 2)
                        .Draw(_spriteBatch, _pixel, core * MathHelper.Clamp(a, 0f, 1f));
                }
            }
            // white-out: ramps in after TBoom, then settles to a soft haze
            float white;
            if (_deathTimer < TBoom) white = 0f;
            else if (_deathTimer < TWhite)
                white = MathHelper.Clamp((_deathTimer - TBoom) / 0.5f, 0f, 1f);
            else
                white = MathHelper.Lerp(1f, 0.35f, MathHelper.Clamp((_deathTimer - TWhite) / 0.5f, 0f, 1f));
            if (white > 0f)
                new RectF(0, 0, 800, 480).Draw(_spriteBatch, _pixel, Color.White * white);
            if (_deathTimer >= TWhite)
            {
                int fw = Fonts.Width("MISSION FAILED", 4);
                Fonts.Draw(_spriteBatch, "MISSION FAILED", (Width - fw) / 2, 220, 4, new Color(230, 70, 60));
                int pw = Fonts.Width("PRESS ANY KEY", 2);
                Fonts.Draw(_spriteBatch, "PRESS ANY KEY", (Width - pw) / 2, 280, 2, new Color(80, 80, 90));
            }
        }
        if (_fade > 0f)
            new RectF(0, 0, 800, 480).Draw(_spriteBatch, _pixel, Color.Black * _fade);
        _spriteBatch.End();
        // backpack overlay last, over the HUD, in its own batch
        if (_surfaceInv.IsOpen)
        {
            _spriteBatch.Begin(samplerState: SamplerState.PointClamp);
            _surfaceInv.Draw(_spriteBatch, SurfacePanels(), "BACKPACK");
            _spriteBatch.End();
        }
    }

    // Surface view: the backpack plus the three equipment slots, each taking only its own kind.
    private List<InventoryScreen.Panel> SurfacePanels() => new()
    {
        new InventoryScreen.Panel { Title = "BACKPACK", Inv = _pilot.Backpack, Cols = 2,
            SlotCount = _pilot.Backpack.Capacity,
            Area = new(280, 150, 240, 200) },
        new InventoryScreen.Panel { Title = "GUN", Inv = _pilot.Gun, Cols = 1,
            Area = new(280, 360, 70, 74), SlotCount = 1,
            Accepts = g => Trade.EquipKindOf(g) == EquipKind.Gun },
        new InventoryScreen.Panel { Title = "ARMOR", Inv = _pilot.Armor, Cols = 1,
            Area = new(360, 360, 70, 74), SlotCount = 1,
            Accepts = g => Trade.EquipKindOf(g) == EquipKind.Armor },
        new InventoryScreen.Panel { Title = "BOOST", Inv = _pilot.Boost, Cols = 1,
            Area = new(440, 360, 70, 74), SlotCount = 1,
            Accepts = g => Trade.EquipKindOf(g) == EquipKind.Boost },
    };

    // the camera centres on the player, clamped to the room, plus any shake
    private float CameraLeft()
        => MathHelper.Clamp(_player.X + _player.W / 2f - 400f, 0, Math.Max(0, RoomW - Width)) + ShakeOffset(BossCrawlSpeed);
    private float CameraTop()
        => MathHelper.Clamp(_player.Bottom - 48f - 240f, 0, Math.Max(0, RoomH - Height)) + ShakeOffset(BoulderFloorMargin);

    private float ShakeOffset(float freq)
        => _shakeTimer > 0 ? MathF.Sin(_clock * freq) * ShakeMag * (_shakeTimer / _shakeDur) : 0f;

    private void LandOnPlanet()
    {
        var profile = _cockpit.LandedPlanet;
        if (profile.Name == "CORE")         // the sanctuary strip: not part of the run
        {
            _merchant.Enter();
            _scene = Scene.Merchant;
            return;
        }
        if (profile.Biome == Biome.Ocean)    // ocean worlds play as the shooter, no ground stage
        {
            _shmup.Enter(profile);
            _scene = Scene.Shmup;
            return;
        }
        _bossDefeated = false;                 // fresh surface run
        _popperBossDefeated = false;
        _bossRoomsCleared.Clear();
        GeneratePlanetSurface(profile);
        _construction.SetPlanet(profile);      // construction knows the planet's materials
        float noseY = GroundTopAt(136f);       // the ship settles where the player will touch down
        _shipLandedY = noseY - 48f;            // ship bottom meets the player's bottom
        // the ship starts above the screen and falls in
        _ship = new RectF(BossDriftVx, -88f, 72f, 48f);
        _player = RectF.FromCenter(_ship.X + DebuffY, _shipLandedY - 48f,
            PlayerWidth, 96f);
        _spawnPlayer = _player;
        _velocity = Vector2.Zero;
        _health = MaxHealth;             // fresh dive
        _invulnTimer = 0f;
        _beingCrushed = false;
        _crouching = false;
        _isJumping = false;
        _planetPhase = PlanetPhase.Descending;
        _phaseTimer = 0f;
        _scene = Scene.Planet;
    }
}
