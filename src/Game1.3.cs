using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

public partial class Game1 : Game
{
    // Steps the spider's feet toward plant points around its hub, leading with its velocity.
    void UpdateSpiderLegs(Enemy e, float dt)
    {
        if (_spiderFeet == null) SeedSpiderFeet(e);
        _spiderGait += dt;

        Vector2 hub = SpiderHub(e.Rect);
        Vector2 bodyLead = new(e.VelocityX, e.VelocityY);
        bodyLead *= 26f;
        const float legReach = 133f;
        for (int i = 0; i < 7; i++)
        {
            float baseAng = LegAngle(i);
            Vector2 plant = hub + new Vector2(MathF.Cos(baseAng), MathF.Sin(baseAng)) * legReach
                + bodyLead;
            // Alternating gait — a foot only steps when it falls well behind
            // and it's "its" beat.
            bool myBeat = (_spiderGait * 2.2f + i % 2 * 0.5f) % 1f < 0.5f;
            if (myBeat && Vector2.Distance(_spiderFeet[i], plant) > 24f)
                _spiderFeet[i] = Vector2.Lerp(_spiderFeet[i], plant,
                    MathF.Min(1f, dt * 14f));
        }
    }

    // Standing on the ground with no platform underfoot.
    bool HeroOnBlackFloor()
    {
        if (!IsOnGround()) return false;
        var surfaces = new List<Collision.Surface>();
        for (int i = 0, n = _platforms.Count; i < n; i++)
            surfaces.Add(Collision.Surface.Ledge(_platforms[i]));
        int under = Collision.Support(_player, surfaces, grounded: true, 20f);
        return under < 0;
    }

    // The Volcano Core drop waits until every *other* boss room is cleared.
    bool AllOtherBossRoomsCleared()
    {
        if (_map == null || _room == null) return false;
        foreach (Room room in _map.Rooms.Values)
        {
            if (room.Id == _room.Id) continue;
            bool hasBoss = false;
            foreach (EnemySpec es in room.Enemies)
            {
                string ty = es.Type;
                if (ty == "bigskitter" || ty == "bigpopper" || ty == "bigslime" || ty == "bigfiresnake")
                    hasBoss = true;
            }
            // A boss room the hero hasn't cleared yet keeps the way shut.
            if (hasBoss && !_bossRoomsCleared.Contains(room.Id)) return false;
        }
        return true;
    }

    // True while a planet core is in play — carried, or lying where one dropped.
    bool PlanetCoreInPlay()
    {
        if (_pilot != null && _pilot.AnyPlanetCoreHeld()) return true;
        foreach (GroundItem gi in _groundItems)
            if (Trade.PlanetCoreGoods.Contains(gi.Good)) return true;
        return false;
    }

    Enemy MakeCrawler(EnemySpawn sp)
    {
        if (sp.Kind == EnemyKind.Creeper)
        {
            // A creeper sits on the platform found under its spawn point.
            float feetY = sp.Y + 24f + 2f;
            RectF host = HostPlatformFor(sp.X + 14f, feetY);
            return new Enemy { Rect = new RectF(sp.X, host.Y - 24f, EnemyWidth, 24f),
                Health = 3,
                State = EnemyState.Walking, Kind = EnemyKind.Creeper, Surface = Surface.Floor,
                Host = host, Spawn = sp, SpinAngle = 0f,
                Spin = _rng.NextDouble() < 0.5 ? -1 : 1,
                DirTimer = 10f + (float)_rng.NextDouble() * 5f };
        }
        if (sp.Kind == EnemyKind.Emberfang)
        {
            return new Enemy { Rect = new RectF(sp.X, sp.Y, EmberfangW, 48f),
                Health = 8,
                State = EnemyState.Falling, Kind = EnemyKind.Emberfang,
                Surface = Surface.Floor, Spawn = sp, SpinAngle = 0f };
        }
        float v = (_rng.NextDouble() < 0.5 ? -1 : 1) * 60f;
        return new Enemy { Rect = new RectF(sp.X, sp.Y, EnemyWidth, 24f), VelocityX = v,
            Health = sp.Kind == EnemyKind.Flicker ? 2 : 3,
            State = EnemyState.Walking, Spawn = sp, Kind = sp.Kind, Surface = Surface.Floor,
            Stare = sp.Stare,
            CrawlLeft = EnemyAi.CrawlDistance(_rng.NextDouble()),
        };
    }

    // The platform a creeper clings to: the nearest platform top spanning cx
    // that lies below feetY or at most one body height above it. Falls back
    // to the first platform.
    RectF HostPlatformFor(float cx, float feetY)
    {
        RectF best = _platforms.Count > 0 ? _platforms[0] : new RectF(0, RoomH, 1, 1);
        float bestGap = float.MaxValue;
        for (int i = 0; i < _platforms.Count; i++)
        {
            RectF r = _platforms[i];
            if (cx < r.X || cx > r.Right) continue;
            float gap = r.Y - feetY;
            if (gap >= -24f && gap < bestGap) { bestGap = gap; best = r; }
        }
        return best;
    }

    void KillEnemy(int index)
    {
        Enemy e = _enemies[index];
        if (e.Spawn != null) e.Spawn.Live = null;
        // A boss's add reports its death to the boss.
        if (e.BossAdd && _boss != null) _boss.OnAddKilled();
        // A killed blob takes its own count off its dripper's brood.
        if (_blobDrippers.TryGetValue(e, out BlobDripper? sac))
        {
            sac.ChildrenAlive--;
            _blobDrippers.Remove(e);
        }
        _enemies.RemoveAt(index);
        Good? drop = e.Kind switch
        {
            EnemyKind.Creeper => DropTable.RollCreeperKill(_rng.NextDouble()),
            EnemyKind.Blob => DropTable.RollOozer(_rng.NextDouble()),
            EnemyKind.Lurker => DropTable.RollLurker(_rng.NextDouble()),
            EnemyKind.Skitter => DropTable.RollSkitter(_rng.NextDouble()),
            EnemyKind.Popper => DropTable.RollPopper(_rng.NextDouble()),
            EnemyKind.Flicker => DropTable.RollFlickerKill(_rng.NextDouble()),
            EnemyKind.Scorcher => DropTable.RollScorcherKill(_rng.NextDouble()),
            EnemyKind.Emberfang => DropTable.RollEmberfangKill(_rng.NextDouble()),
            _ => DropTable.RollDefault(_rng.NextDouble()),
        };
        if (drop.HasValue)
        {
            Good prize = drop.Value;
            bool critterPage = ItemActions.IsCritterPage(prize);
            _groundItems.Add(new GroundItem
            {
                Good = prize,
                X = e.Rect.X + e.Rect.W / 2f,
                Y = e.Rect.Y + e.Rect.H / 2f,
                Life = critterPage ? 0f : 10f,
                Prize = critterPage,
            });
        }
    }

    static RectF GroundItemRect(GroundItem gi)
    {
        float s = gi.Prize ? 20f : 12f;
        return new RectF(gi.X - s / 2f, gi.Y - s / 2f, s, s);
    }

    void DrawPrizeCube(GroundItem gi, float y)
    {
        float s = 20f;
        var r = new RectF(gi.X - s / 2f, y - s / 2f, s, s);
        // Spinning-cube stand-in: front face flickers with the bob phase.
        Color face = ((int)(gi.Bob * 2f) % 2 == 0)
            ? new Color(245, 248, 255) : new Color(170, 178, 196);
        r.Draw(_spriteBatch, _pixel, face);
        new RectF(r.X + 2, r.Y + 2, s - 4, s - 4).Draw(_spriteBatch, _pixel, new Color(40, 56, 80));
        new RectF(gi.X - 4, y - 4, 8, 8).Draw(_spriteBatch, _pixel, InventoryScreen.GoodColor(gi.Good));
        new RectF(gi.X - 3, y - 3, 3, 2).Draw(_spriteBatch, _pixel, new Color(235, 240, 255));
    }

    bool TryCollect(GroundItem gi)
    {
        // Food tops up the health bar when it isn't full.
        if (gi.Good == Good.Food && _health < MaxHealth)
        {
            _health = Math.Min(MaxHealth, _health + 1);
            return true;
        }
        if (_pilot.Backpack.Add(gi.Good, 1) > 0)
        {
            _pilot.Save();
            if (gi.Prize)
            {
                _receivedText = "RECEIVED " + Trade.Label(gi.Good);
                _receivedTimer = ReceivedMsgTime;
            }
            return true;
        }
        return false;
    }

    bool SpawnInRange(EnemySpawn sp)
    {
        float left = sp.Live?.Rect.X ?? sp.X;
        float right = (sp.Live?.Rect.Right ?? sp.X + EnemyWidth);
        float camLeft = CameraLeft();
        const float Margin = 400f;
        return right >= camLeft - Margin && left <= camLeft + 800f + Margin;
    }

    bool SpawnPointSafe(EnemySpawn sp)
    {
        float dx = sp.X + 14f - (_player.X + _player.W / 2f);
        float dy = sp.Y + 12f - (_player.Y + _player.H / 2f);
        return dx * dx + dy * dy >= 420f * 420f;
    }

    void UpdateSpawns()
    {
        foreach (EnemySpawn sp in _spawns)
        {
            if (!SpawnInRange(sp))
            {
                // Out of range: the live enemy is dropped and the spawn re-armed.
                if (sp.Live != null)
                {
                    _enemies.Remove(sp.Live);
                    sp.Live = null;
                }
                sp.Armed = true;
            }
            else if (EnemyAi.ShouldSpawn(sp.Live != null, sp.Armed, sp.HasSpawned,
                     SpawnPointSafe(sp)))
            {
                sp.Live = MakeCrawler(sp);
                sp.HasSpawned = true;
                _enemies.Add(sp.Live);
                sp.Armed = false;
            }
        }
    }

    bool IsGround(RectF p) => p.Bottom >= RoomH - 1f;
    bool IsColumn(RectF p) => p.H > p.W;
    bool IsCeiling(RectF p) => p.Y <= 0f;

    float GroundHeight()
    {
        foreach (RectF p in _platforms)
            if (IsGround(p)) return p.H;
        return 40f;
    }

    enum Solid { All, MoveX, MoveY, Point }

    IEnumerable<RectF> SolidRects(Solid use)
    {
        foreach (RectF p in _platforms) yield return p;
        foreach (RectF p in _tubeSolids) yield return p;
        foreach (RectF p in _borders) yield return p;
        foreach (RectF p in _chimneyWalls) yield return p;
        foreach (RectF p in _sideWalls) yield return p;
        if (ShipSolid()) yield return _ship;
        if (_bossColumn is RectF bc && _bossColumnDrop >= 1f) yield return bc;
        if (use != Solid.MoveY)
            foreach (RectF p in _doorWallsX) yield return p;
        if (use != Solid.MoveX)
            foreach (RectF p in _doorFloorsY) yield return p;
    }

    // True when (x, y) sits inside some loaded land mass's row span.
    bool LandSolidAt(float x, float y)
    {
        foreach (LandMass lm in _lands)
            if (x >= lm.X && x <= lm.X + lm.W && y >= lm.SurfaceAt(x) && y <= lm.BottomAt(x))
                return true;
        return false;
    }

    // A shot stops on any solid, a wall ledge, or a land mass at its centre.
    bool BulletBlocked(RectF box)
    {
        foreach (RectF r in SolidRects(Solid.Point))
            if (box.Intersects(r)) return true;
        foreach (RectF r in _wallLedges)
            if (box.Intersects(r)) return true;
        return LandSolidAt(box.X + box.W / 2f, box.Y + box.H / 2f);
    }

    // Highest non-ceiling land surface at x that lies at or below head;
    // float.MaxValue when there is none.
    float LandTopAt(float x, float head)
    {
        float best = float.MaxValue;
        foreach (LandMass lm in _lands)
        {
            if (lm.Ceiling || x < lm.X || x > lm.X + lm.W) continue;
            float s = lm.SurfaceAt(x);
            if (s >= head && s < best) best = s;
        }
        return best;
    }

    // Lowest non-grounded land underside at x that lies above feet;
    // float.MinValue when there is none.
    float LandUndersideBelow(float x, float feet)
    {
        float best = float.MinValue;
        foreach (LandMass lm in _lands)
        {
            if (lm.Grounded || x < lm.X || x > lm.X + lm.W) continue;
            float b = lm.BottomAt(x);
            if (b < feet) best = Math.Max(best, b);
        }
        return best;
    }

    // True when box overlaps a solid, a wall ledge, or a non-grounded land
    // mass at its centre column.
    bool OverheadBlocked(RectF box)
    {
        foreach (RectF r in SolidRects(Solid.MoveY))
            if (box.Intersects(r)) return true;
        foreach (RectF r in _wallLedges)
            if (box.Intersects(r)) return true;
        float cx = box.X + box.W / 2f;
        foreach (LandMass lm in _lands)
            if (!lm.Grounded && cx >= lm.X && cx <= lm.X + lm.W
                && box.Y < lm.BottomAt(cx) && box.Bottom > lm.SurfaceAt(cx))
                return true;
        return false;
    }

    // The deepest ceiling-mass underside hanging over x; 140 when there is none.
    float CeilingUndersideAt(float x)
    {
        float best = float.MinValue;
        foreach (LandMass lm in _lands)
            if (lm.Ceiling && x >= lm.X && x <= lm.X + lm.W)
                best = Math.Max(best, lm.BottomAt(x));
        return best > float.MinValue ? best : 140f;
    }

    // Top of the ground at x: the highest non-ceiling land surface or ground
    // platform there; falls back to the first platform.
    float GroundTopAt(float x)
    {
        float top = float.MaxValue;
        foreach (LandMass lm in _lands)
        {
            if (lm.Ceiling || x < lm.X || x > lm.X + lm.W) continue;
            top = MathF.Min(top, lm.SurfaceAt(x));
        }
        foreach (RectF p in _platforms)
            if (IsGround(p) && x >= p.X && x <= p.Right) top = MathF.Min(top, p.Y);
        if (top < float.MaxValue) return top;
        return _platforms.Count > 0 ? _platforms[0].Y : RoomH - 40f;
    }

    // Floor inside a pit at x: the first non-ceiling land surface there,
    // clamped to the pit, else the pit's own bottom.
    float GooFloorAt(float x, RectF pit)
    {
        foreach (LandMass lm in _lands)
        {
            if (lm.Ceiling || x < lm.X || x > lm.X + lm.W) continue;
            return Microsoft.Xna.Framework.MathHelper.Clamp(lm.SurfaceAt(x), pit.Y, pit.Bottom);
        }
        return pit.Bottom;
    }

    float LavaFloorAt(float x, RectF pit) => GooFloorAt(x, pit);

    void BakeSurfaceTextures(int seed)
    {
        int pd = 1, cd = 1, cly = 1; // floor / ledge, wall column, ceiling depths
        foreach (RectF p in _platforms)
        {
            if (IsGround(p)) continue;
            if (IsCeiling(p)) cly = Math.Max(cly, (int)p.H);
            else if (IsColumn(p)) cd = Math.Max(cd, (int)p.H);
            else pd = Math.Max(pd, (int)p.H);
        }
        _groundTex?.Dispose();
        _platformTex?.Dispose();
        _columnTex?.Dispose();
        _ceilingTex?.Dispose();
        _groundTex = BakeTerrainTexture(_groundColor, RoomW, (int)GroundHeight(), seed);
        _platformTex = BakeTerrainTexture(_platformColor, RoomW, pd, seed + 101);
        _columnTex = BakeBarkTexture(_groundColor, RoomW, cd, seed + 211);
        _ceilingTex = BakeTerrainTexture(_groundColor, RoomW, cly, seed + 307);
    }

    void BuildLands(Room room)
    {
        foreach (LandMass land in _lands) land.Tex?.Dispose();
        _lands.Clear();
        foreach (LandSpec spec in room.Lands) _lands.Add(BakeLand(spec));
    }

    bool IsMovingPlatform(int i)
    {
        foreach (PlatMover m in _platMovers)
            if (m.Index == i) return true;
        return false;
    }

    // Platform motion each frame: oscillate along platdef's move=dx;dy;speed.
    // The hero and riding enemies are found through Collision.Support and
    // carried along. When a mover meets a wall it turns around rather than
    // pushing in; when the *hero* is in the way the hero is pushed aside.
    void UpdateMovers(float dt)
    {
        bool grounded = IsOnGround();
        var heroSurfaces = new List<Collision.Surface>();
        var riders = new List<object>();
        foreach (PlatMover m in _platMovers)
        {
            heroSurfaces.Add(Collision.Surface.Ledge(_platforms[m.Index]));
            riders.Add(m);
        }
        foreach (LandMass lm in _landMovers)
        {
            heroSurfaces.Add(Collision.Surface.Land(lm));
            riders.Add(lm);
        }
        int rideIdx = Collision.Support(_player, heroSurfaces, grounded, 20f);
        object? riding = rideIdx >= 0 ? riders[rideIdx] : null;
        foreach (Enemy e in _enemies)
        {
            e.RideMover = null;
            if (e.Route != null) continue;
            if (e.State == EnemyState.Falling) continue; // a launch leaves the belt
            if (e.Kind != EnemyKind.Flicker && e.Kind != EnemyKind.Lurker && e.Kind != EnemyKind.Popper) continue;
            int under = Collision.Support(e.Rect, heroSurfaces, grounded: true, 20f);
            if (under >= 0) e.RideMover = riders[under];
        }
        foreach (PlatMover m in _platMovers)
        {
            RectF old = _platforms[m.Index];
            if (m.Move.Dy != 0 && m.Move.Dx == 0)
            {
                // Pure vertical belts follow their MoveT timeline between the
                // two ends rather than integrating position.
                m.MoveT += m.Move.Speed * dt / Math.Abs(m.Move.Dy) * m.MoveDir;
                if (m.MoveT >= 1f) { m.MoveT = 1f; m.MoveDir = -1; }
                else if (m.MoveT <= 0f) { m.MoveT = 0f; m.MoveDir = 1; }
                float oy = m.Y0 + m.Move.Dy * m.MoveT;
                float dy = oy - old.Y;
                _platforms[m.Index] = new RectF(old.X, oy, old.W, old.H);
                if (riding == (object)m) _player.Y += dy;
                if (dy != 0f) CarryRidersY(m, dy);
                continue;
            }
            float step = m.Move.Speed * dt * m.MoveDir;
            var next = new RectF(old.X + step, old.Y, old.W, old.H);
            if (step != 0f && MoverBlockedX(old, next, m.Index, null))
            {
                m.MoveDir = -m.MoveDir;
                step = 0f;
            }
            _platforms[m.Index] = new RectF(old.X + step, old.Y, old.W, old.H);
            if (riding == (object)m) _player.X += step;
            else if (step != 0f) PushHeroOffMover(Collision.Surface.Ledge(_platforms[m.Index], step), step);
            if (step != 0f) CarryRiders(m, step);
        }
        foreach (LandMass lm in _landMovers)
        {
            float step = lm.Move.Speed * dt * lm.MoveDir;
            var oldRect = new RectF(lm.X, lm.Pos.Y + lm.OffY, lm.W, lm.Tex.Height);
            var next = new RectF(lm.X + step, oldRect.Y, oldRect.W, oldRect.H);
            if (step != 0f && MoverBlockedX(oldRect, next, -1, lm))
            {
                lm.MoveDir = -lm.MoveDir;
                step = 0f;
            }
            lm.X += step;
            if (riding == (object)lm) _player.X += step;
            else if (step != 0f) PushHeroOffMover(Collision.Surface.Land(lm, step), step);
            if (step != 0f) CarryRiders(lm, step);
        }
    }

    // Enemies riding a mover move along with it.
    void CarryRidersY(object mover, float step)
    {
        foreach (Enemy r in _enemies)
            if (r.RideMover == mover) r.Rect.Y += step;
    }

    void CarryRiders(object mover, float step)
    {
        foreach (Enemy r in _enemies)
            if (r.RideMover == mover) r.Rect.X += step;
    }

    // Pushes the hero aside by a mover, then parks him against the face of
    // any solid the push would have moved him into.
    void PushHeroOffMover(Collision.Surface mover, float step)
    {
        float startX = _player.X;
        Collision.MoverPush(ref _player, mover, step, 20f);
        if (_player.X == startX) return;
        float target = _player.X;
        var prev = _player;
        prev.X = startX;
        foreach (RectF r in SolidRects(Solid.MoveX))
            if (!prev.Intersects(r) && _player.Intersects(r))
                target = step > 0f ? Math.Min(target, r.X - _player.W) : Math.Max(target, r.Right);
        _player.X = Microsoft.Xna.Framework.MathHelper.Clamp(target, 0f, RoomW - _player.W);
    }

    // A belt stops dead at the room edges, walls, other platforms and floating
    // land masses (ignoring anything it's currently overlapping, so it can
    // always back off a wall it's bedded into).
    bool MoverBlockedX(RectF cur, RectF next, int selfPlat, LandMass? selfLand)
    {
        if ((next.X < 0f && next.X < cur.X) || (next.Right > RoomW && next.Right > cur.Right))
            return true;
        foreach (RectF w in _sideWalls)
            if (next.Intersects(w) && !cur.Intersects(w)) return true;
        for (int i = 0; i < _platforms.Count; i++)
            if (i != selfPlat && next.Intersects(_platforms[i]) && !cur.Intersects(_platforms[i]))
                return true;
        foreach (LandMass lm in _lands)
        {
            if (ReferenceEquals(lm, selfLand) || lm.Grounded || lm.Ceiling) continue;
            var lmRect = new RectF(lm.X, lm.Pos.Y + lm.OffY, lm.W, lm.Tex.Height);
            if (next.Intersects(lmRect) && !cur.Intersects(lmRect)) return true;
        }
        return false;
    }

    LandMass BakeLand(LandSpec spec)
    {
        int cols = (int)spec.W + 1;
        var top = new float[cols];
        var bottom = new float[cols];
        int seed = spec.Seed == 0 ? 1 : spec.Seed;
        for (int i = 0; i < cols; i++)
        {
            float x = spec.X + i;
            float basis = InterpSurface(spec.Surface, x, spec.Y);
            float wob = (MathF.Sin(i * 0.21f + seed) + MathF.Sin(i * 0.083f + seed * BossHopCadence))
                        * 0.5f * spec.Amp;
            if (spec.Ceiling)
            {
                // Ceiling masses fill from the top of the room down to their
                // wavy underside.
                top[i] = 0f;
                bottom[i] = basis + wob;
            }
            else
            {
                top[i] = basis + wob;
                if (spec.Grounded)
                    bottom[i] = RoomH;
                else if (spec.Slope)
                {
                    // A slope's body hangs below its own surface.
                    float t = cols > 1 ? i / (float)(cols - 1) : 0f;
                    float shape = spec.H * (0.42f + 0.58f * MathF.Sin(MathF.PI * t));
                    float rough = (MathF.Sin(i * BossColumnDropTime + seed * 2.3f) * 0.5f + 0.5f) * 9f;
                    bottom[i] = top[i] + shape + rough;
                }
                else if (spec.Square)
                {
                    float rough = (MathF.Sin(i * BossColumnDropTime + seed * 2.3f) * 0.5f + 0.5f) * 4f;
                    bottom[i] = spec.Y + spec.H + rough;
                }
                else
                {
                    float t = cols > 1 ? i / (float)(cols - 1) : 0f;
                    float shape = spec.H * (0.42f + 0.58f * MathF.Sin(MathF.PI * t));
                    float rough = (MathF.Sin(i * BossColumnDropTime + seed * 2.3f) * 0.5f + 0.5f) * 9f;
                    bottom[i] = spec.Y + shape + rough;
                }
                // The band always has body (≥4px): a flat mesa sitting exactly
                // at spec.Y would otherwise bake an EMPTY texture — invisible
                // and collisionless.
                top[i] = MathF.Min(top[i], bottom[i] - 4f);
            }
        }
        float minTop = top[0], maxBottom = bottom[0];
        for (int i = 0; i < cols; i++)
        {
            minTop = MathF.Min(minTop, top[i]);
            maxBottom = MathF.Max(maxBottom, bottom[i]);
        }
        int y0 = (int)MathF.Floor(minTop);
        int th = Math.Max(1, (int)MathF.Ceiling(maxBottom) - y0);
        var px = new Color[cols * th];
        var rng = new Random(seed);
        var soilHi = Scale(_groundColor, 1.28f);
        var stoneColor = spec.Rock ? soilHi
            : Color.Lerp(_groundColor, new Color(118, 176, 78), 0.45f);
        var soilLo = _groundColor;
        var soilDeep = Scale(_groundColor, BossColumnDropTime);
        for (int i = 0; i < cols; i++)
        {
            int rt = (int)top[i] - y0, cb = (int)bottom[i] - y0;
            for (int y = Math.Max(0, rt); y < Math.Min(th, cb); y++)
            {
                int from = spec.Ceiling ? cb - 1 - y : y - rt;
                float t = cb > rt ? (y - rt) / (float)(cb - rt) : 0f;
                if (spec.Ceiling) t = 1f - t;
                Color c = from < 3 ? stoneColor
                    : from < 6 ? soilHi : Color.Lerp(soilLo, soilDeep, t);
                int dither = rng.Next(-9, 10);
                px[y * cols + i] = new Color(
                    Microsoft.Xna.Framework.MathHelper.Clamp(c.R + dither, 0, 255),
                    Microsoft.Xna.Framework.MathHelper.Clamp(c.G + dither, 0, 255),
                    Microsoft.Xna.Framework.MathHelper.Clamp(c.B + dither, 0, 255));
            }
        }
        var tex = new Texture2D(GraphicsDevice, cols, th);
        tex.SetData(px);
        return new LandMass { X = spec.X, X0 = spec.X, W = spec.W, Surf = top,
            Bottom = bottom, Ceiling = spec.Ceiling, Grounded = spec.Grounded, Move = spec.Move, Tex = tex, Pos = new Vector2(spec.X, y0) };
    }

    // Linear interpolation over a JSON polyline at x (clamped at the ends).
    static float InterpSurface(List<Vector2>? pts, float x, float fallback)
    {
        if (pts == null || pts.Count == 0) return fallback;
        if (x <= pts[0].X) return pts[0].Y;
        for (int i = 0; i < pts.Count - 1; i++)
            if (x <= pts[i + 1].X)
            {
                float t = (x - pts[i].X) / MathF.Max(1f, pts[i + 1].X - pts[i].X);
                return Microsoft.Xna.Framework.MathHelper.Lerp(pts[i].Y, pts[i + 1].Y, t);
            }
        return pts[^1].Y;
    }

    Texture2D BakeTerrainTexture(Color baseColor, int w, int h, int seed)
    {
        var rng = new Random(seed);
        var px = new Color[w * h];
        // Soil gradient, lighter at the top and darker below.
        var ground = Scale(baseColor, 1.18f);
        var deep = Scale(baseColor, 0.62f);
        for (int y = 0; y < h; y++)
        {
            Color c = Color.Lerp(ground, deep, h > 1 ? y / (float)(h - 1) : 0f);
            for (int x = 0; x < w; x++)
                px[y * w + x] = c;
        }
        // A thin stone band along the top.
        var stone = Scale(baseColor, 1.38f);
        for (int x = 0; x < w; x++)
        {
            int blend = 2 + (rng.Next(ShipHomeX) < 22 ? 1 : 0);
            for (int k = 0; k < blend && k < h; k++)
                px[k * w + x] = stone;
        }
        // Speckle noise below the band.
        for (int x = 0; x < w; x++)
            for (int y = 2; y < h; y++)
                if (rng.Next(ShipHomeX) < 9)
                    px[y * w + x] = Scale(px[y * w + x], rng.Next(2) == 0 ? 1.12f : 0.84f);
        // Round moss patches, about one per 90 pixels of width.
        for (int mx = 0; h > 6 && mx < w / 90; mx++)
        {
            int cx = rng.Next(w);
            int cy = rng.Next(3, h - 2);
            int rad = rng.Next(2, 5);
            Color moss = Scale(baseColor, rng.Next(2) == 0 ? 0.55f : 1.25f);
            for (int dy = -rad; dy <= rad; dy++)
                for (int dx = -rad; dx <= rad; dx++)
                {
                    if (dx * dx + dy * dy > rad * rad) continue;
                    int px_ = cx + dx, py_ = cy + dy;
                    if (px_ < 0 || px_ >= w || py_ < 2 || py_ >= h) continue;
                    px[py_ * w + px_] = moss;
                }
        }
        var tex = new Texture2D(GraphicsDevice, w, h);
        tex.SetData(px);
        return tex;
    }

    Texture2D BakeBarkTexture(Color baseColor, int w, int h, int seed)
    {
        var rng = new Random(seed);
        var px = new Color[w * h];
        var ridge = Scale(baseColor, 0.45f);
        var groove = Scale(baseColor, BootsSpeedMul);
        // Vertical plated ribs: each plate its own shade and width.
        bool[] seam = new bool[w];
        for (int x = 0; x < w;)
        {
            int width = rng.Next(5, 12);
            float shade = 0.78f + (float)rng.NextDouble() * 0.42f;
            Color plate = Scale(baseColor, shade);
            for (int k = 0; k < width && x < w; k++, x++)
                for (int y = 0; y < h; y++)
                    px[y * w + x] = plate;
            if (x < w) seam[x] = true;
        }
        for (int x = 0; x < w; x++)
        {
            if (!seam[x]) continue;
            int sx = x;
            for (int y = 0; y < h; y++)
            {
                if (rng.Next(ShipHomeX) < 22) sx += rng.Next(2) == 0 ? -1 : 1;
                sx = Math.Clamp(sx, 1, w - 1);
                px[y * w + sx] = ridge;          // rib centre runs wavy, down
                px[y * w + sx - 1] = groove;     // groove beside it
            }
        }
        // Horizontal weld seams across the plates.
        for (int i = 0; i < w * h / 1400; i++)
        {
            int ry = rng.Next(w);
            int ry2 = rng.Next(h);
            int rl = rng.Next(3, 9);
            for (int k = 0; k < rl && ry + k < w; k++)
                px[ry2 * w + ry + k] = ridge;
        }
        // Light and dark flecks.
        for (int i = 0; i < w * h / 14; i++)
        {
            int fx = rng.Next(w);
            int fy = rng.Next(h);
            px[fy * w + fx] = Scale(px[fy * w + fx], rng.Next(2) == 0 ? 1.15f : 0.82f);
        }
        var tex = new Texture2D(GraphicsDevice, w, h);
        tex.SetData(px);
        return tex;
    }

    static Color Scale(Color c, float f)
    {
        return new Color((int)Microsoft.Xna.Framework.MathHelper.Clamp(c.R * f, 0, 255),
                         (int)Microsoft.Xna.Framework.MathHelper.Clamp(c.G * f, 0, 255),
                         (int)Microsoft.Xna.Framework.MathHelper.Clamp(c.B * f, 0, 255));
    }
}
