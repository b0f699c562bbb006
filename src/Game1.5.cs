using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

public partial class Game1 : Game
{
    // ---------- slime boss ----------

    private void DrawSlime(float cx, float baseY, float lean)
    {
        // per-row half-widths + lean shift -> rounded dome silhouette
        float[] hs = { 6f, 6.2f, 6.3f, 6.2f, 5.9f, 5.4f, 4.8f, 4f, 3f, 2f, 1f }; // r = 0 .. 10
        int rows = hs.Length;                                                     // 11
        for (int r = 0; r < rows; r++)
        {
            float t = r / (rows - 1f);                        // 0 = base .. 1 = cap
            float shift = lean * t;
            Color c = Color.Lerp(GooColor, GooSurface, t * BossWanderMin);
            new RectF(cx + shift - hs[r], baseY - r, hs[r] * 2, 1).Draw(_spriteBatch, _pixel, c);
        }
        // inset rim below the base + dark eyes
        new RectF(cx - hs[0], baseY + 1, hs[0] * 2, 1).Draw(_spriteBatch, _pixel, GooColor * 0.7f);
        int dotR = 6, dr = dotR * 1;
        float dshift = lean * (dotR / (float)(rows - 1));
        new RectF(cx + dshift - 3, baseY - dr, 2, 2).Draw(_spriteBatch, _pixel, SlimeEye);
        new RectF(cx + dshift + 1, baseY - dr, 2, 2).Draw(_spriteBatch, _pixel, SlimeEye);
    }

    // Stretch + squash: stretched tall while falling, eased back after landing.
    private void DrawBlob(Enemy e, RectF rect, bool flash)
    {
        float stretch = 1f + MathHelper.Clamp(MathF.Abs(e.VelocityY) / EnemyMaxFall, 0f, 0.6f);   // tall in the air, eased to ~1 on the ground
        float settle = 1f - MathHelper.Clamp((rect.Y - e.FallFromY) / 10f, 0f, 1f);
        stretch += settle * 0.25f;
        _creatures.DrawStretched(_spriteBatch, "greenblob_drop", rect, 1f / stretch, stretch, _clock, flash, EnemyHitColor);
    }

    private void DrawBones(float cx, float gy)
    {
        Color bone = new(222, 214, 196), boneSh = new(64, 58, 52);
        void Bone(float ax, float ay, float bx, float by, float th)
        {
            Vector2 a = new(ax, ay), b = new(bx, by);
            DrawLine(a, Vector2.Normalize(b - a), Vector2.Distance(a, b), th, bone);
            float j = th + 2;
            new RectF(ax - j / 2, ay - j / 2, j, j).Draw(_spriteBatch, _pixel, bone);
            new RectF(bx - j / 2, by - j / 2, j, j).Draw(_spriteBatch, _pixel, bone);
        }
        Bone(cx - 4, gy - 3, cx + 24, gy - 8, 4);            // spine bone
        Bone(cx + 2, gy - 9, cx + 26, gy - 2, 3);            // second rib
        float hx = cx - BarrelLength, hy = gy - 14;          // skull at the barrel
        new RectF(hx, hy, 14, ShakeMag).Draw(_spriteBatch, _pixel, bone);           // top
        new RectF(hx + 2, hy + ShakeMag, 10, 3).Draw(_spriteBatch, _pixel, bone);   // jaw
        new RectF(hx + 2, hy + 4, 4, 4).Draw(_spriteBatch, _pixel, boneSh);  // eye socket
        new RectF(hx + 8, hy + 4, 4, 4).Draw(_spriteBatch, _pixel, boneSh);  // eye socket
    }

    // ---------- iris doors ----------

    private void UpdateDoors(float dt)
    {
        _doorWallsX.Clear();
        _doorFloorsY.Clear();
        if (_room == null) return;
        Vector2 ppos = new(_player.X + _player.W / 2f, _player.Y + _player.H / 2f);
        float rate = dt / DoorOpenTime;
        foreach (PortalDef p in _room.Portals)
        {
            if (p.Edge == PortalEdge.None || p.IsPlaced) continue;
            float target = Vector2.Distance(ppos, DoorCenter(p)) < 120f ? 1f : 0f;
            _doorOpen.TryGetValue(p, out float o);
            o = target > o ? MathF.Min(target, o + rate) : MathF.Max(target, o - rate);
            _doorOpen[p] = o;
            if (o >= 0.9f || p.Edge == PortalEdge.Top) continue;
            RectF slab = DoorSlab(p);
            if (slab.Intersects(_player)) continue;   // never seal the hero in
            if (p.Edge == PortalEdge.Left || p.Edge == PortalEdge.Right) _doorWallsX.Add(slab);
            else _doorFloorsY.Add(slab);
        }
    }

    private Vector2 DoorCenter(PortalDef p)
    {
        float half = p.Size / 2f;
        return p.Edge switch
        {
            PortalEdge.Left => new Vector2(0, p.At + half),
            PortalEdge.Right => new Vector2(RoomW, p.At + half),
            PortalEdge.Top => new Vector2(p.At + half, 0),
            _ => new Vector2(p.At + half, RoomH)
        };
    }

    private RectF DoorSlab(PortalDef p) => p.Edge switch
    {
        PortalEdge.Left => new RectF(0, p.At, 14, p.Size),
        PortalEdge.Right => new RectF(RoomW - 14, p.At, 14, p.Size),
        PortalEdge.Top => new RectF(p.At, 0, p.Size, 40),
        _ => new RectF(p.At, RoomH - 40, p.Size, 40)
    };

    private void DrawIrisDoor(PortalDef p, float open)
    {
        bool lr = p.Edge == PortalEdge.Left || p.Edge == PortalEdge.Right;
        float half = p.Size / 2f;
        float hy = half;                             // full semi-axis along the edge
        float closeDepth = half * 0.2f;              // the closed seal sits inside the room, so the door reads entirely on-screen
        float depth = lr ? closeDepth : hy;          // horizontal half-extent
        float along = lr ? hy : closeDepth;          // vertical half-extent
        float cx = p.Edge switch { PortalEdge.Left => depth, PortalEdge.Right => RoomW - depth, _ => p.At + half };
        float cy = p.Edge switch { PortalEdge.Top => along, PortalEdge.Bottom => RoomH - along, _ => p.At + half };
        Color housing = Scale(_platformColor, 0.55f);
        Color petal = Color.Lerp(_platformColor, Color.White, DoorOpenTime);
        Color petalRim = Color.Lerp(_platformColor, Color.White, 0.6f);
        Color blade = Scale(petal, 0.45f);
        Color pupil = Scale(_background, 0.35f);

        // static seal: housing ring -> petal band -> lit inner rim (behind the blades)
        FillEllipse(cx, cy, depth + 4f, along + 4f, housing);
        FillEllipse(cx, cy, depth, along, petalRim);
        FillEllipse(cx, cy, depth * 0.86f, along * 0.86f, petal);

        float rdx = open * depth, rdy = open * along;  // opening pupil — radial from the unchanged center
        FillEllipse(cx, cy, rdx, rdy, pupil);

        // 7 blades from the pupil's rim to the seal; they twist as the door closes
        int blades = 7;
        float rot = (1f - open) * (MathF.PI / 7f) * HighJumpMul;
        for (int i = 0; i < blades; i++)
        {
            float ang = i * (MathF.PI * 2f / blades) + rot;
            Vector2 dir = new(MathF.Cos(ang), MathF.Sin(ang));
            Vector2 inner = new(cx + dir.X * rdx, cy + dir.Y * rdy);
            Vector2 outer = new(cx + dir.X * depth, cy + dir.Y * along);
            Vector2 d = outer - inner;
            if (d.Length() > 1f) DrawLine(inner, Vector2.Normalize(d), d.Length(), 2f, blade);
        }
    }

    // Filled ellipse drawn as horizontal 1px scanline strips.
    private void FillEllipse(float cx, float cy, float rx, float ry, Color col)
    {
        if (rx < 0.5f || ry < 0.5f) return;
        int y0 = (int)MathF.Floor(cy - ry), y1 = (int)MathF.Ceiling(cy + ry);
        for (int y = y0; y <= y1; y++)
        {
            float v = ((y + 0.5f - cy) / ry);
            if (v < -1f || v > 1f) continue;
            float half = rx * MathF.Sqrt(System.Math.Max(0f, 1f - v * v));
            new RectF(cx - half, y, half * 2f, 1).Draw(_spriteBatch, _pixel, col);
        }
    }

    // ---------- helpers ----------

    // Pulls a velocity toward zero by `amount` without overshoot — the momentum drag.
    private static float ApplyDrag(float v, float amount)
    {
        if (v > 0) return MathHelper.Max(0f, v - amount);
        if (v < 0) return MathHelper.Min(0f, v + amount);
        return 0f;
    }

    private bool JustPressed(KeyboardState now, Keys key) => now.IsKeyDown(key) && _prevKeyboard.IsKeyUp(key);
    private bool JustReleased(KeyboardState now, Keys key) => now.IsKeyUp(key) && _prevKeyboard.IsKeyDown(key);

    // ================= detailed challenge =================

    // The hero's ship is solid only while it is present on the planet during the active phase.
    private bool ShipSolid() => _shipPresent && _scene == Scene.Planet && _planetPhase == PlanetPhase.Active;

    // Snap the hero's feet onto whatever solid is just below him.
    private void SnapToGround()
    {
        _player.Y = RestSurfaceY(_player) - _player.H;
    }

    // Where the hero's feet would rest from his current position (`r` at his current top):
    // the first solid whose top is at/below his top and which overlaps him horizontally, or the
    // land top under his center, whichever is higher; the room floor otherwise.
    private float RestSurfaceY(RectF r)
    {
        float restY = r.Y;
        float best = RoomH;
        var moving = SolidRects(Solid.MoveY);
        foreach (RectF sr in moving)
            if (sr.Y >= restY && r.Right > sr.X && r.X < sr.Right && sr.Y < best) best = sr.Y;
        float centerX = r.X + r.W / 2f;                                          // the land under his center
        float landTopY = LandTopAt(centerX, restY);
        if (landTopY < best) best = landTopY;
        return best;
    }

    // Would a hero of size `r` fit standing on his rest surface? True when nothing is overhead;
    // otherwise the gap between the rest surface and the lowest overhead underside must hold him.
    private bool HeroFitsAt(RectF r)
    {
        float floorY = RestSurfaceY(r);
        float ceilH = float.MinValue;
        var moving = SolidRects(Solid.MoveY);
        foreach (RectF sr in moving)
            if (sr.Bottom <= floorY && r.Right > sr.X && r.X < sr.Right) ceilH = MathF.Max(ceilH, sr.Bottom);
        ceilH = MathF.Max(ceilH, LandUndersideBelow(r.X + r.W / 2f, floorY));
        if (ceilH == float.MinValue) return true;                                // nothing overhead — a room has no need to declare a roof
        return floorY - ceilH >= r.H;
    }

    // Grounded = standing on top of any of the room's surfaces.
    private bool IsOnGround()
    {
        return Collision.IsGrounded(_player, BuildSurfaces(Solid.MoveY), RoomH, 20f);
    }

    // Whether a single point has a standable surface to keep going onto: the room floor, any solid
    // rect, or a non-ceiling land mass whose top is at or just below `y`. Used to
    // decide whether an enemy may walk forward or must turn around at a cliff edge.
    private bool HasSupportAt(float x, float y)
    {
        RectF p = new(x, y, 1, 2);
        if (p.Bottom >= RoomH) return true;                                      // a step off the floor is still a walkable end
        var moving = SolidRects(Solid.MoveY);
        foreach (RectF s in moving) if (p.Intersects(s)) return true;
        foreach (LandMass land in _lands)
            if (!land.Ceiling && x >= land.X && x <= land.X + land.W && land.SurfaceAt(x) <= y + 20f) return true;
        return false;
    }

    // Whether there's a walkable floor directly ahead (a small step off the feet) for an enemy walking.
    private bool GroundAhead(Enemy e)
    {
        float ax = e.VelocityX >= 0 ? e.Rect.Right + 4f : e.Rect.X - 4f;         // patch just past the leading edge
        return HasSupportAt(ax, e.Rect.Bottom + 2f);                             // no floor => it stops (turns around)
    }

    // Flickers: fall under gravity, patrol back and forth and shoot at the player in front of them;
    // a staring one only turns to face him.
    private void UpdateFlicker(Enemy e, float dt)
    {
        if (e.ShootCooldown > 0) e.ShootCooldown -= dt;
        e.VelocityY = MathF.Min(e.VelocityY + 1200f * dt, EnemyMaxFall);
        MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);

        if (e.Stare)                                                             // turret: only turns to face the player
        {
            float ecx = e.Rect.X + e.Rect.W / 2f, pcx = _player.X + _player.W / 2f;
            e.VelocityX = pcx >= ecx ? 1f : -1f;
            return;
        }

        float dir = e.VelocityX >= 0 ? 1f : -1f;
        e.VelocityX = dir * 46f;
        bool blocked = MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt);
        if (blocked || AtPatrolEdge(e, dir)) { dir = -dir; e.VelocityX = dir * 46f; }

        if (e.ShootCooldown <= 0)                                                // shoots at the player when he is in front and in range
        {
            float ecx = e.Rect.X + e.Rect.W / 2f, ecy = e.Rect.Y + e.Rect.H / 2f;
            float pcx = _player.X + _player.W / 2f, pcy = _player.Y + _player.H / 2f;
            float dx = pcx - ecx, dy = pcy - ecy;
            if (MathF.Abs(dx) > 6f && MathF.Sign(dx) == (int)dir && dx * dx + dy * dy <= 40000f)
            {
                float fx = ecx + dir * (e.Rect.W / 2f + 4f);
                ShootFireball(fx, ecy - 2f, pcx - fx, pcy - (ecy - 2f), 360f);
                e.ShootCooldown = 1.5f;
            }
        }
    }

    // Where a flicker's patrol ends: the edge of the land or platform it rides, or no ground ahead.
    // `dir` is +1 right / -1 left.
    private bool AtPatrolEdge(Enemy e, float dir)
    {
        float leadEdge = (dir > 0 ? e.Rect.Right : e.Rect.X) + dir * 4f;         // probe x just past the leading side
        if (e.RideMover is LandMass mass)
            return leadEdge < mass.X || leadEdge > mass.X + mass.W;
        if (e.RideMover is PlatMover pm)
        {
            RectF pl = _platforms[pm.Index];
            return leadEdge < pl.X || leadEdge > pl.Right;
        }
        return !GroundAhead(e);
    }

    // ---------- fire snake ----------

    private void ShootFireball(float x, float y, float dx, float dy, float range = 560f)
    {
        Vector2 d = new(dx, dy);
        if (d.LengthSquared() < 1f) d = new Vector2(1f, 0f);
        d.Normalize();
        _fireballs.Add(new Fireball
        {
            Rect = RectF.FromCenter(x, y, 10f, 10f),
            Velocity = d * FireballSpeed,
            MaxRange = range
        });
    }

    private void UpdateFireSnake(Enemy e, float dt)
    {
        // always faces the player
        if (e.HitFlash > 0) e.HitFlash -= dt;
        float headX = e.Rect.X + 30f;
        float pcx = _player.X + _player.W / 2f;
        e.VelocityX = pcx >= headX ? 1f : -1f;

        e.SnakeTimer -= dt;
        switch (e.SnakePhase)
        {
            case FireSnakePhase.Submerged:
                e.SnakeRise = 0f;
                if (e.SnakeTimer <= 0f)
                {
                    e.SnakePhase = FireSnakePhase.Emerging;
                    e.SnakeTimer = 0.55f;
                }
                break;
            case FireSnakePhase.Emerging:
                e.SnakeRise = 1f - MathHelper.Clamp(e.SnakeTimer / 0.55f, 0f, 1f);
                if (e.SnakeTimer <= 0f)
                {
                    e.SnakeRise = 1f;
                    e.SnakePhase = FireSnakePhase.Firing;
                    e.SnakeShots = 3;
                    e.SnakeTimer = 0.35f;
                }
                break;
            case FireSnakePhase.Firing:
                e.SnakeRise = 1f;
                if (e.SnakeTimer <= 0f)
                {
                    float dirSign = e.VelocityX >= 0f ? 1f : -1f;
                    float fx = headX + dirSign * 8f;
                    float fy = e.Rect.Y + 12f;
                    float torso = _player.Y + _player.H / 2f;
                    ShootFireball(fx, fy, pcx - fx, torso - fy, FireballRange);
                    e.SnakeShots--;
                    if (e.SnakeShots <= 0)
                    {
                        e.SnakePhase = FireSnakePhase.Waiting;
                        e.SnakeTimer = 2f;
                    }
                    else e.SnakeTimer = 0.6f;
                }
                break;
            case FireSnakePhase.Waiting:
                e.SnakeRise = 1f;
                if (e.SnakeTimer <= 0f)
                {
                    e.SnakePhase = FireSnakePhase.Submerging;
                    e.SnakeTimer = 0.5f;
                }
                break;
            case FireSnakePhase.Submerging:
                e.SnakeRise = MathHelper.Clamp(e.SnakeTimer / 0.5f, 0f, 1f);
                if (e.SnakeTimer <= 0f)
                {
                    e.SnakeRise = 0f;
                    e.SnakePhase = FireSnakePhase.Submerged;
                    e.SnakeTimer = 2.2f;
                }
                break;
        }

        float headH = e.SnakeRise * 190f;
        e.Rect = new RectF(e.Rect.X, e.SnakeBaseY - headH, 60f, headH);
    }

    // ---------- car body: scorcher pipes ----------

    private void BuildWallPipes(Room room)
    {
        _wallPipes.Clear();
        _escapedBirds.Clear();
        var ys = new List<float>();
        foreach (WallPipeSpec ws in room.WallPipes)
        {
            int d = string.Equals(ws.Side, "right", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
            float y;                                                 // scripted height, or a random one well clear of the floor/spawns
            if (ws.Y.HasValue) y = ws.Y.Value;
            else
            {
                float lo = 170f, hi = room.H - 220f;
                int tries = 0;
                do { y = lo + (float)_rng.NextDouble() * (hi - lo); tries++; }
                while (tries < 40 && ys.Exists(v => MathF.Abs(v - y) < BubbleScale));
            }
            ys.Add(y);
            _wallPipes.Add(new WallPipe { Y = y, Dir = d, Timer = 0.6f + (float)_rng.NextDouble() * ScorcherIntervalMax });
        }
    }

    private void UpdateWallPipes(float dt)
    {
        foreach (WallPipe p in _wallPipes)
        {
            p.Timer -= dt;
            if (p.Timer > 0f) continue;
            if (CountScorchers() < 4) SpawnScorcher(p);    // a full bench skips the emergence this round
            p.Timer = ScorcherIntervalMin + (float)_rng.NextDouble() * 3f;
        }
    }

    private int CountScorchers()
    {
        int n = 0;
        foreach (Enemy e in _enemies) if (e.Kind == EnemyKind.Scorcher) n++;
        return n;
    }

    private void SpawnScorcher(WallPipe pipe)
    {
        float spawnX = (pipe.Dir > 0 ? 0f : RoomW) + pipe.Dir * PipeLen;
        _enemies.Add(new Enemy
        {
            Kind = EnemyKind.Scorcher,
            Rect = RectF.FromCenter(spawnX, pipe.Y, ScorcherW, 20f),
            VelocityX = pipe.Dir * 300f,
            Health = 2,
            State = EnemyState.Walking
        });
    }

    // A scorcher flies straight across the room — it never falls — until it's past the far wall,
    // where it counts as escaped.
    private void UpdateScorcher(Enemy e, float dt)
    {
        e.Rect.X += e.VelocityX * dt;
        if (e.Rect.Right < 0f || e.Rect.X > RoomW) _escapedBirds.Add(e);
    }

    // ---------- cathedral: dropping fireballs ----------

    private void BuildFireDroppers(Room room)
    {
        _fireDroppers.Clear();
        _fireBoulders.Clear();
        _boulderPoofs.Clear();
        foreach (FireDropperSpec fd in room.FireDroppers)
            _fireDroppers.Add(new FireDropper { X = fd.X, Timer = ArriveBlinkTime + (float)_rng.NextDouble() * DropperIntervalMax });
    }

    private void UpdateFireDroppers(float dt)
    {
        foreach (FireDropper fd in _fireDroppers)
        {
            fd.Timer -= dt;
            if (fd.Timer <= 0f)
            {
                if (_fireBoulders.Count < 3)
                    _fireBoulders.Add(new FireBoulder { Rect = RectF.FromCenter(fd.X, 63f, 30f, 30f), VelY = 60f });
                fd.Timer = DropperIntervalMin + (float)_rng.NextDouble() * 1.5f;
            }
        }
    }

    // ---------- volcano: vents ----------

    private void BuildFireVents(Room room)
    {
        _fireVents.Clear();
        foreach (FireVentSpec v in room.FireVents)
            _fireVents.Add(new FireVent { X = v.X, Y = v.Y, Timer = BossWanderMin + (float)_rng.NextDouble() * FireVentIntervalMax });
        // land-borne vents ride their land; the nozzle position is resolved from the land's
        // current surface every frame.
        for (int i = 0; i < room.Lands.Count && i < _lands.Count; i++)
        {
            var ls = room.Lands[i];
            if (!ls.Vent) continue;
            LandMass land = _lands[i];
            float off = land.W / 2f;
            _fireVents.Add(new FireVent { Ride = land, OffX = off, X = land.X + off, Y = land.SurfaceAt(land.X + off), Timer = BossWanderMin + (float)_rng.NextDouble() * FireVentIntervalMax });
        }
    }

    private void UpdateFireVents(float dt)
    {
        foreach (FireVent v in _fireVents)
        {
            if (v.Ride != null)                                      // the land is moving — the vent grows out of its live surface
            {
                v.X = v.Ride.X + v.OffX;
                v.Y = v.Ride.SurfaceAt(v.X);
            }
            if (v.Active > 0f)
            {
                v.Active -= dt;
                RectF jet = new(v.X - 13f, v.Y - FireVentJetHeight, 26f, FireVentJetHeight);
                if (_player.Intersects(jet) && _invulnTimer <= 0)
                {
                    _health--; _invulnTimer = 1f; _velocity.Y = -320f; _isJumping = false;
                    if (_health <= 0) BeginDeath();
                }
                if (v.Active <= 0f) v.Timer = 2f + (float)_rng.NextDouble() * 1.5999999f;
            }
            else if (v.Warn > 0f)
            {
                v.Warn -= dt;
                if (v.Warn <= 0f) { v.Active = FireVentActiveTime; SpawnVentFlicker(v); }
            }
            else
            {
                v.Timer -= dt;
                if (v.Timer <= 0f) v.Warn = 0.55f;
            }
        }
    }

    private void SpawnVentFlicker(FireVent v)
    {
        int fl = 0;
        foreach (Enemy e in _enemies) if (e.Kind == EnemyKind.Flicker) fl++;
        if (fl >= 6) return;
        int dir = _player.X + _player.W / 2f < v.X ? -1 : 1;
        _enemies.Add(new Enemy
        {
            Rect = new RectF(v.X - 14f, v.Y - 24f, EnemyWidth, 24f),
            VelocityX = dir * 46f,
            VelocityY = -320f,                                 // thrown out of the jet from the nozzle
            Health = 2,
            State = EnemyState.Walking,
            Kind = EnemyKind.Flicker,
            Surface = global::Scroller.Surface.Floor,
            Spawn = null,                                      // not tied to a spawn point
            CrawlLeft = EnemyAi.CrawlDistance(_rng.NextDouble(), 48f, 160f)
        });
    }

    private void DrawFireVentTubes()
    {
        Color cap = new(84, 78, 74), rim = new(150, 158, 168), bore = new(20, SlimeRainCap, 20);
        foreach (FireVent v in _fireVents)
        {
            float w = 26f;
            new RectF(v.X - w / 2 - 4, v.Y - 12, w + 8, 14).Draw(_spriteBatch, _pixel, cap);   // squat plinth
            new RectF(v.X - w / 2 - 6, v.Y - 12, w + 12, 4).Draw(_spriteBatch, _pixel, rim);   // brass collar
            new RectF(v.X - w / 2, v.Y - 10, w, 10).Draw(_spriteBatch, _pixel, bore);          // dark opening
            float glow = v.Warn > 0 ? 0.55f + 0.45f * MathF.Abs(MathF.Sin(_clock * 22f)) : DoorOpenTime + 0.15f * MathF.Sin(_clock * 4f + v.X);
            new RectF(v.X - w / 2 + 1, v.Y - 8, w - 2, 5).Draw(_spriteBatch, _pixel, new Color(230, 96, 30) * glow); // mouth glow
        }
    }

    private void DrawFireVentJets()
    {
        foreach (FireVent v in _fireVents)
        {
            if (v.Active <= 0f) continue;
            float t = v.Active / FireVentActiveTime;
            float h = FireVentJetHeight * MathF.Min(1f, t * BossHopCadence + 0.15f);
            float w = 26f;
            new RectF(v.X - w * 0.75f, v.Y - 7, w * 1.5f, 8).Draw(_spriteBatch, _pixel, new Color(255, 150, 50) * 0.5f); // base pool
            DrawFlameTongue(v.X, v.Y, h, w * 1.05f, v.X * BootsSpeedMul);                                                 // main tongue
            DrawFlameTongue(v.X - w * 0.32f, v.Y, h * 0.78f, w * 0.6f, v.X * FireSpiderShotInterval + ShakeMag);          // flicking side tongues
            DrawFlameTongue(v.X + w * 0.32f, v.Y, h * 0.72f, w * 0.55f, v.X * 0.7f + 37f);
            for (int k = 0; k < 3; k++)                                                      // a few sparks climbing the column
            {
                float phase = v.X + k * 21f;
                float sy = v.Y - h * (0.55f + BossColumnDropTime * Frac01(_clock * 0.6f + phase));
                new RectF(v.X + MathF.Sin(_clock * 9f + phase) * w * 0.6f - 1.5f, sy - 1.5f, 3, 3).Draw(_spriteBatch, _pixel, new Color(255, 210, 120) * BossWanderMin);
            }
        }
    }

    private void DrawFlameTongue(float cx, float baseY, float h, float w, float phase)
    {
        float seg = h / HealthTickH;
        for (int s = 0; s < SlimeRainCap; s++)
        {
            float f = s / CreeperDirMax;                                    // 0 base .. 1 tip
            float segY = baseY - f * h;
            float width = w * (1f - f) * (FireVentActiveTime + DoorOpenTime * MathF.Sin(_clock * 10f + phase + f * 4f));
            float curl = MathF.Sin(_clock * 12f + phase + f * 6f) * (w * 0.55f) * f;
            float sway = cx + curl;
            Color c = f < 0.22f ? new Color(255, 244, 200) : f < 0.5f ? new Color(255, 178, 58) : f < 0.78f ? new Color(228, 92, 26) : new Color(150, 42, SlimeRainCap); // core → mid → edge → ember
            float flick = 0.72f + 0.28f * MathF.Sin(_clock * 26f + phase + s);
            new RectF(sway - width / 2, segY - seg, MathF.Max(2f, width), seg + 1).Draw(_spriteBatch, _pixel, c * flick);
        }
    }

    private static float Frac01(float x) => x - MathF.Floor(x);             // 0..1 fractional part (good for negatives too)

    // Dropped boulders fall, land and roll downhill off slopes; they burst on ground surfaces, near the
    // room's bottom, or against the hero (hurting him unless he wears fire armor). Poofs age out, and a
    // dead spider's area keeps bursting for a while.
    private void UpdateFireBoulders(float dt)
    {
        float floorY = RoomH - BoulderFloorMargin;
        for (int i = _fireBoulders.Count - 1; i >= 0; i--)
        {
            FireBoulder fb = _fireBoulders[i];
            fb.Rect.X += fb.VelX * dt;                           // horizontal roll

            float rx = fb.Rect.X + fb.Rect.W / 2f;               // surface under the ball
            float topY = BoulderSurfaceAt(rx, fb.Rect.Y - 20f, out bool onFloor, out LandMass onLand);
            bool landed = topY < float.MaxValue && fb.VelY >= 0f && fb.Rect.Y + fb.Rect.H >= topY - 8f;
            if (landed)
            {
                bool wasAir = !fb.Grounded;
                fb.Rect.Y = topY - fb.Rect.H;
                fb.VelY = 0f;
                fb.Grounded = true;
                if (wasAir || fb.VelX == 0f)                     // roll off the slope's downhill lean, or keep the current direction on flat ground
                {
                    int dh = SlopeDownhill(onLand);
                    if (dh == 0) dh = fb.VelX >= 0f ? 1 : -1;
                    fb.VelX = dh * 130f;
                }
            }
            else
            {
                fb.Grounded = false;
                fb.VelY += FireBoulderGravity * dt;
                fb.Rect.Y += fb.VelY * dt;
            }

            fb.Spin += (fb.VelX != 0 ? fb.VelX : fb.VelY) * dt * 0.06f;
            float cx0 = fb.Rect.X + fb.Rect.W / 2f;
            if (landed && onFloor)                               // thudded onto the ground: a soft pop
            {
                _boulderPoofs.Add(new BoulderPoof { X = cx0, Y = MathF.Min(fb.Rect.Y + fb.Rect.H, RoomH) });
                _fireBoulders.RemoveAt(i);
            }
            else if (fb.Rect.Y + fb.Rect.H >= floorY || fb.Rect.Y > RoomH + 60f)
            {
                _boulderPoofs.Add(new BoulderPoof { X = cx0, Y = MathF.Min(fb.Rect.Y + fb.Rect.H, RoomH) });
                _fireBoulders.RemoveAt(i);
            }
            else if (_player.Intersects(fb.Rect))
            {
                if (_pilot.HasFireArmor || _invulnTimer <= 0)
                {
                    if (!_pilot.HasFireArmor)
                    {
                        _health--; _invulnTimer = 1f;
                        int dir = _player.X + _player.W / 2f < cx0 ? -1 : 1;   // knocked away
                        _velocity.X = dir * 240f;
                        _velocity.Y = -320f;
                        _isJumping = false;
                    }
                    _boulderPoofs.Add(new BoulderPoof { X = cx0, Y = fb.Rect.Y + fb.Rect.H });
                    _fireBoulders.RemoveAt(i);
                    if (_health <= 0) BeginDeath();
                }
            }
        }
        for (int k = _boulderPoofs.Count - 1; k >= 0; k--)
        {
            BoulderPoof poof = _boulderPoofs[k];
            poof.Age += dt;
            if (poof.Age >= 0.32f) _boulderPoofs.RemoveAt(k);
            else _boulderPoofs[k] = poof;
        }
        if (_spiderDeathBurst > 0f)                                              // the dead spider's chamber keeps going off
        {
            _spiderDeathBurst -= dt; _spiderBurstTick -= dt;
            if (_spiderBurstTick <= 0f)
            {
                _spiderBurstTick = 0.05f;
                float bx = _spiderDeathArea.X + (float)_rng.NextDouble() * _spiderDeathArea.W;
                float by = _spiderDeathArea.Y + (float)_rng.NextDouble() * _spiderDeathArea.H;
                _boulderPoofs.Add(new BoulderPoof { X = bx, Y = by });
            }
        }
    }

    // Surface a boulder lands on: the nearest top at or below `refY`, of a non-ceiling land mass or a
    // ground platform. Reports whether that surface is ground and which land (if any) it belongs to.
    private float BoulderSurfaceAt(float x, float refY, out bool isGround, out LandMass onLand)
    {
        float topY = float.MaxValue; isGround = false; onLand = null;
        foreach (LandMass land in _lands)
            if (!land.Ceiling && x >= land.X && x <= land.X + land.W)
            {
                float sy = land.SurfaceAt(x);
                if (sy >= refY && sy < topY) { topY = sy; isGround = land.Grounded; onLand = land; }
            }
        foreach (RectF r in _platforms)
            if (IsGround(r) && x >= r.X && x <= r.Right && r.Y >= refY && r.Y < topY)
            { topY = r.Y; isGround = true; onLand = null; }
        return topY;
    }

    // Downhill direction along a land's arc (-1 left, 1 right, 0 flat): the surface is sampled near both ends.
    private static int SlopeDownhill(LandMass land)
    {
        if (land == null) return 0;
        float yl = land.SurfaceAt(land.X + 3f), yr = land.SurfaceAt(land.X + land.W - 3f);
        return yr > yl ? 1 : yl > yr ? -1 : 0;
    }

    // A skitter's probe point against the world: outside the room, any solid rect, or a land mass.
    private bool SkitterSolid(float x, float y)
    {
        if (x < 0 || x >= RoomW || y >= RoomH) return true;
        RectF probe = new(x - 1, y - 1, 2, 2);
        var pts = SolidRects(Solid.Point);
        foreach (RectF r in pts) if (probe.Intersects(r)) return true;
        return LandSolidAt(x, y);
    }

    // The floor surface nearest a skitter's current bottom edge, if there's one within reach (a land
    // mass or a solid rect top); NaN otherwise.
    private float SkitterFloorY(float cx, float curBottom)
    {
        float best = float.NaN;
        float bestDist = 23f;
        foreach (LandMass land in _lands)
        {
            if (land.Ceiling || cx < land.X || cx > land.X + land.W) continue;
            float sy = land.SurfaceAt(cx);
            float d = MathF.Abs(sy - curBottom);
            if (d < bestDist) { bestDist = d; best = sy; }
        }
        var movRects = SolidRects(Solid.MoveY);
        foreach (RectF r in movRects)
        {
            if (cx < r.X || cx > r.Right) continue;
            float d = MathF.Abs(r.Y - curBottom);
            if (d < bestDist) { bestDist = d; best = r.Y; }
        }
        return best;
    }
}
