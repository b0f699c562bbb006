using System;
using System.Collections.Generic;
using System.Linq;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller
{
    public partial class Game1 : Game
    {
        /// <summary>Step 6.2: enemies ride tubes as a transport network. An enemy
        /// overlapping a mouth enters that tube; inside, gravity stops and the
        /// enemy crawls the route at TubeSpeed.</summary>
        private bool TryEnterTube(Enemy e)
        {
            foreach (var t in _tubes)
            {
                int entry = t.EntryMouth(e.Rect, e.VelocityX, e.VelocityY);
                if (entry >= 0) { EnterTube(e, t, entry); return true; }
            }
            return false;
        }

        // Step 6.3–6.4: the enemy rides to a random other mouth (never back out
        // the one it came in by, unless the tube has only one).
        private void EnterTube(Enemy e, Tube t, int entryLeaf)
        {
            int dest = entryLeaf;
            if (t.Mouths.Count > 1)
                while (dest == entryLeaf) dest = _rng.Next(t.Mouths.Count);

            var c = new Vector2(e.Rect.X + e.Rect.W / 2f, e.Rect.Y + e.Rect.H / 2f);
            var route = ApplyHoles(t, t.BuildRoute(entryLeaf, dest)).WithEntry(c);
            e.Route = route;
            e.RouteDist = 0f;
            e.VelocityX = 0f;
            e.VelocityY = 0f;
            // Snap onto the physical route start so draw and movement positions
            // agree exactly.
            var p = route.PointAt(0f);
            e.Rect = RectF.FromCenter(p.X, p.Y, e.Rect.W, e.Rect.H);
        }

        /// <summary>Step 6.5a: holes in the tube's ceiling/floor. At each hole along
        /// the route (in route order) a coin flip decides whether the enemy leaves
        /// through it; if so the route ends there, exiting through the wall.</summary>
        private TubeRoute ApplyHoles(Tube t, TubeRoute route)
        {
            if (!_tubeHoles.TryGetValue(t, out var holes)) return route;
            var hits = new List<(float dist, bool top)>();
            foreach (var (pos, top) in holes)
            {
                float d = route.DistOf(pos);
                if (d > 1f && d < route.Length - 1f) hits.Add((d, top));
            }
            hits.Sort((a, b) => a.dist.CompareTo(b.dist));
            foreach (var (d, top) in hits)
            {
                if (_rng.NextDouble() >= 0.5 /* 50% */) continue;
                var pos = route.PointAt(d);
                var dir = new Vector2(0f, top ? -1f : 1f);   // through the wall
                return route.Sub(d, new Tube.Mouth(pos + dir * (t.Bore / 2f), dir));
            }
            return route;
        }

        /// <summary>Step 6.5: authored HoleAt positions are used as they are;
        /// otherwise hole candidates are placed every 150px along each horizontal
        /// run, on the side(s) named by HoleSide, and kept only where the space
        /// beyond the wall is clear of platforms.</summary>
        private void BuildTubeHoles()
        {
            _tubeHoles.Clear();
            foreach (var t in _tubes)
            {
                if (t.HoleAt.Count > 0)
                {
                    // Authored wall position(s) (the puzzle): exactly, every visit.
                    _tubeHoles[t] = new List<(Vector2, bool)>(t.HoleAt);
                    continue;
                }
                if (string.IsNullOrEmpty(t.HoleSide)) continue;
                bool bottom = t.HoleSide == "bottom" || t.HoleSide == "both";
                bool top = t.HoleSide == "top" || t.HoleSide == "both";
                float halfBore = t.Bore / 2f, width = t.Bore;
                var holes = new List<(Vector2 pos, bool top)>();
                var pts = t.Points;
                for (int k = 0; k < pts.Count - 1; k++)
                {
                    if (MathF.Abs(pts[k].Y - pts[k + 1].Y) > 0.5f) continue;  // horizontals
                    float y = pts[k].Y;
                    float a = MathF.Min(pts[k].X, pts[k + 1].X), b = MathF.Max(pts[k].X, pts[k + 1].X);
                    for (float x = a + width; x <= b - width; x += 150f)      // one attempt/band
                    {
                        if (bottom && ClearOfPlatforms(x, y + halfBore + 2f, +30f))
                            holes.Add((new Vector2(x, y), false));
                        if (top && ClearOfPlatforms(x, y - halfBore - 2f, -30f))
                            holes.Add((new Vector2(x, y), true));
                    }
                }
                if (holes.Count > 0) _tubeHoles[t] = holes;
            }
        }

        /// <summary>Probes in 4px steps from fromY over dist (its sign gives the
        /// direction); false if the probe leaves the room or touches a platform.</summary>
        private bool ClearOfPlatforms(float x, float fromY, float dist)
        {
            float s = dist > 0 ? 4f : -4f, to = fromY + dist;
            for (float y = fromY; dist > 0 ? y < to : y > to; y += s)
            {
                if (y >= RoomH || y <= 0) return false;
                var p = new RectF(x - 1, y - 1, 2, 2);
                foreach (var w in _platforms)
                    if (p.Intersects(w)) return false;
            }
            return true;
        }

        /// <summary>Puts an enemy into the tube with the given id, entering at its
        /// first mouth.</summary>
        private void PlaceInTube(Enemy e, string tubeId)
        {
            foreach (var t in _tubes)
                if (t.Id == tubeId) { EnterTube(e, t, 0); return; }
        }

        private void UpdateInTube(Enemy e, float dt)
        {
            e.RouteDist += TubeSpeed * dt;
            if (e.RouteDist >= e.Route.Length)
            {
                ExitTube(e, e.Route.Exit);
                return;
            }
            var p = e.Route.PointAt(e.RouteDist);
            e.Rect = RectF.FromCenter(p.X, p.Y, e.Rect.W, e.Rect.H);
        }

        /// <summary>Spit out of a mouth. The mouth's outward normal decides the
        /// exit behavior, up launch, down drop, side continue. The spawn puts the
        /// enemy 4px past the mouth.</summary>
        private void ExitTube(Enemy e, Tube.Mouth mouth)
        {
            e.Route = null;
            e.TubeCooldown = 0.6f;
            var m = mouth.Pos + mouth.Out * (e.Rect.W * 0.5f + 4f);
            e.Rect = RectF.FromCenter(m.X, m.Y, e.Rect.W, e.Rect.H);
            e.State = EnemyState.Falling;
            e.TubeJump = false;
            bool skitter = e.Kind == EnemyKind.Skitter;
            if (mouth.Out.Y > 0.5f)
            {
                e.VelocityX = 0f;
                e.VelocityY = 60f;
            }
            else if (mouth.Out.Y < -0.5f)
            {
                // Random bounce direction; non-skitters go twice as far sideways.
                float side = _rng.NextDouble() < 0.5 ? -1f : 1f;
                e.VelocityX = side * 60f * (skitter ? 1f : 2f);
                e.VelocityY = skitter ? -60f : -320f;
                e.TubeJump = true;
            }
            else
            {
                // Side exit: keep going the way the mouth faces.
                e.VelocityX = mouth.Out.X * 60f;
                e.VelocityY = skitter ? 60f : 0f;
                e.TubeJump = true;
            }
            // Non-skitters forget their fall start height.
            if (!skitter) e.FallFromY = -100000f;
        }

        private void DrawTubes()
        {
            if (_tubes.Count == 0) return;
            var body = new Color(74, 82, 100);     // shaft walls
            var bore = new Color(26, 30, 40);      // dim fill
            void R(float x, float ax, float w, float ay, Color bx)
                => _spriteBatch.Draw(_pixel, new Rectangle((int)x, (int)ax, (int)w, (int)ay), bx);
            var inner = new Color(54, 60, 76);     // window frame
            var off = new Color(16, 18, 26);       // window off-state
            foreach (var t in _tubes)
            {
                void DrawCorners(IReadOnlyList<Vector2> run, Vector2 skip, bool hasSkip)
                {
                    for (int k = 1; k < run.Count - 1; k++)
                    {
                        var a = run[k];
                        if (hasSkip && Vector2.DistanceSquared(a, skip) < 1) continue;
                        int sx = Math.Sign(Math.Sign(a.X - run[k - 1].X) - Math.Sign(run[k + 1].X - a.X));
                        int sy = Math.Sign(Math.Sign(a.Y - run[k - 1].Y) - Math.Sign(run[k + 1].Y - a.Y));
                        if (sx == 0 || sy == 0) continue;
                        int half = (int)t.Bore / 2;
                        for (int x = (int)a.X - half; x <= (int)a.X + half; x++)
                            for (int y = (int)a.Y - half; y <= (int)a.Y + half; y++)
                            {
                                bool beyondT = sx > 0 ? x >= a.X : x < a.X;
                                bool insideB = sy > 0 ? y >= a.Y : y < a.Y;
                                if (!beyondT || !insideB) continue;   // inside the turn-covering quadrant
                                float ddx = x + 0.5f - a.X, ddy = y + 0.5f - a.Y;
                                float d = MathF.Sqrt(ddx * ddx + ddy * ddy);
                                R(x, y, 1, 1, d > half ? _background : d > half - 5 ? body : bore);
                            }
                    }
                }
                void DrawMouth(Tube.Mouth mo)
                {
                    var cut = new Color(10, 12, 18);   // opening cut, base color
                    float half = (t.Bore - 10f) / 2f;
                    if (MathF.Abs(mo.Out.X) > 0.5f)     // side cut, widens into the opening
                    {
                        for (int dy = -(int)half; dy <= (int)half; dy++)
                        {
                            int cx = (int)(5f * MathF.Sqrt(MathF.Max(0f, 1f - dy / half * (dy / half)))) + 2;
                            R(mo.Out.X < 0 ? mo.Pos.X : mo.Pos.X - cx, mo.Pos.Y + dy, cx, 1, cut);
                        }
                    }
                    else
                    {
                        for (int dx = -(int)half; dx <= (int)half; dx++)
                        {
                            int cy = (int)(5f * MathF.Sqrt(MathF.Max(0f, 1f - dx / half * (dx / half)))) + 2;
                            R(mo.Pos.X + dx, mo.Out.Y < 0 ? mo.Pos.Y : mo.Pos.Y - cy, 1, cy, cut);
                        }
                    }
                }
                foreach (var h in t.Solids) R(h.X, h.Y, h.W, h.H, body);
                // Interior opening derived from the route itself.
                int inset = (int)t.Bore - 10;
                void DrawBore(IReadOnlyList<Vector2> run)
                {
                    for (int k = 0; k < run.Count - 1; k++)
                    {
                        var p1 = run[k];
                        var p2 = run[k + 1];
                        if (MathF.Abs(p1.Y - p2.Y) <= 0.001f)   // horizontal run
                            R(MathF.Min(p1.X, p2.X), p1.Y - inset / 2f,
                              MathF.Abs(p2.X - p1.X), inset, bore);
                        else                                    // vertical run
                            R(p1.X - inset / 2f, MathF.Min(p1.Y, p2.Y),
                              inset, MathF.Abs(p2.Y - p1.Y), bore);
                    }
                }
                bool fork = t.Branch != null && t.Branch.Count >= 2;
                DrawBore(t.Points);
                if (fork) DrawBore(t.Branch);
                // The junction is skipped on the main run so the branch opening
                // stays clear.
                DrawCorners(t.Points, fork ? t.Branch[0] : default, fork);
                if (fork)
                    DrawCorners(t.Branch, default, false);
                foreach (var mt in t.Mouths) DrawMouth(mt);
                if (_tubeHoles.TryGetValue(t, out var hs))
                {
                    int hh = (int)((t.Bore - 10f) / 2f);
                    float hr = t.Bore / 2f;
                    foreach (var (pos, top) in hs)
                        R(pos.X - hh, top ? pos.Y - hr : pos.Y + hr - 5, 2 * hh, 5, _background);
                }
                // Eye windows
                float wb = t.Bore * 0.55f;
                foreach (var w in t.WindowPts)
                {
                    R(w.X - wb / 2f - 1f, w.Y - wb / 2f - 1f, wb + 2f, wb + 2f, inner);
                    R(w.X - wb / 2f, w.Y - wb / 2f, wb, wb, TubeWindowColor(w, t.Bore, off));
                }
            }
        }

        /// <summary>Step 6.6: a window takes on the color of the nearest enemy riding
        /// a tube within one bore of it, stronger the closer the enemy is.</summary>
        private Color TubeWindowColor(Vector2 w, float bore, Color idle)
        {
            float best = float.MaxValue;
            Color col = idle;
            bool hot = false;
            foreach (var e in _enemies)
            {
                if (e.Route == null) continue;
                float d = Vector2.Distance(
                    new Vector2(e.Rect.X + e.Rect.W / 2f, e.Rect.Y + e.Rect.H / 2f), w);
                if (d < bore && d < best)
                {
                    best = d;
                    col = e.Kind == EnemyKind.Skitter ? SkitterColor : EnemyColor;
                    hot = true;
                }
            }
            if (!hot) return idle;
            return Color.Lerp(idle, col, MathHelper.Clamp(1f - best / bore, 0f, 1f));
        }

        private float NewCrawl() => EnemyAi.CrawlDistance(_rng.NextDouble(), 48f, 160f);
        private float NewWallCrawl() => EnemyAi.CrawlDistance(_rng.NextDouble(), 130f, SkitterWallCrawlMax);
        private float NewCrawl(Surface s) => s == Surface.LeftWall || s == Surface.RightWall ? NewWallCrawl() : NewCrawl();

        /// <summary>Jump off the current surface in the current move direction.</summary>
        private void SkitterJumpOff(Enemy e)
        {
            float dir = e.VelocityX >= 0 ? 1f : -1f;
            var (vx, vy) = EnemyAi.SkitterJump(e.Surface, dir, 140f, SkitterFloorJumpVy,
                160f, SkitterWallJumpVy);
            e.VelocityX = vx;
            e.VelocityY = vy;
            e.State = EnemyState.Falling;
        }

        private void SkitterStartDrop(Enemy e)
        {
            // Stop and pause before the drop.
            e.VelocityX = 0f;
            e.State = EnemyState.Paused;
            e.PauseTimer = 0.7f;
        }

        // ---- Boss brains (Plan 4) ----

        /// <summary>Boss brain: Poppers and Slimes use their own; any other kind
        /// falls under gravity, bounces off walls and, while grounded, hops on a
        /// fixed cadence, mostly toward Snake.</summary>
        private void UpdateBoss(Enemy e, float dt)
        {
            if (_bossKind == BossKind.Popper) { UpdatePopperBoss(e, dt); return; }
            if (_bossKind == BossKind.Slime) { UpdateSlimeBoss(e, dt); return; }
            e.VelocityY = MathF.Min(e.VelocityY + 1200f * dt, EnemyMaxFall);
            bool landed = MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);

            // Turn around at walls.
            if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt))
                e.VelocityX = -e.VelocityX;

            if (_boss != null && _boss.IsImmune)
            {
                // Immune: stand still and re-arm the hop.
                e.VelocityX = 0f;
                _bossHopTimer = BossHopCadence;
                return;
            }

            if (landed)
            {
                // Hop when the cadence is due: 75% straight at Snake, else away.
                e.VelocityX = 0f;
                _bossHopTimer -= dt;
                if (_bossHopTimer <= 0f)
                {
                    _bossHopTimer = BossHopCadence;
                    float snakeSide = _player.X + _player.W / 2f < e.Rect.X + e.Rect.W / 2f ? -1f : 1f;
                    float dir = _rng.NextDouble() < 0.75 ? snakeSide : -snakeSide;
                    e.VelocityX = dir * 200f;
                    e.VelocityY = -520f;
                }
            }
        }

        /// <summary>Slime boss: crawls cliff-aware (turning back at walls and
        /// ledges), then jumps straight up; the landing shakes the screen for 0.5s
        /// and queues a brood spawn.</summary>
        private void UpdateSlimeBoss(Enemy e, float dt)
        {
            e.VelocityY = MathF.Min(e.VelocityY + 1200f * dt, EnemyMaxFall);
            bool landed = MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);

            switch (_slimePhase)
            {
                case SlimePhase.Crawl:
                    if (e.VelocityX == 0f) e.VelocityX = SlimeCrawlSpeed;
                    float dir = e.VelocityX >= 0f ? 1f : -1f;
                    if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt)
                        || !GroundAhead(e))
                        e.VelocityX = -dir * SlimeCrawlSpeed;   // backtrack, never leap
                    _slimeTimer -= dt;
                    if (landed && _slimeTimer <= 0f)
                    {
                        e.VelocityY = -700f;   // straight up: a pop, not a chase
                        e.VelocityX = 0f;
                        _slimePhase = SlimePhase.Airborne;
                    }
                    break;
                case SlimePhase.Airborne:
                    if (landed && e.VelocityY >= 0f)
                    {
                        SlimeBossSlam();
                        _slimePhase = SlimePhase.Crawl;
                        _slimeTimer = SlimeCrawlTime;
                    }
                    break;
            }
        }

        private void SlimeBossSlam()
        {
            _shakeTimer = _shakeDur = 0.5f;
            _slimeSpawnPending = true;      // drained after this update
        }

        private void SpawnRainBlob(float x)
        {
            float ceiling = CeilingUndersideAt(x);
            var blob = new Enemy
            {
                Kind = EnemyKind.Blob,
                State = EnemyState.Falling,   // falls from the ceiling underside
                Rect = new RectF(x - 13f, ceiling, 26f, 26f),
                Health = 1,
                FallFromY = ceiling,
            };
            _blobDrippers[blob] = _broodDripper;   // billed to the standing brood
            _broodDripper.ChildrenAlive++;
            _enemies.Add(blob);
        }

        /// <summary>The span blobs rain over: the platform the boss stands on,
        /// else the whole room.</summary>
        private (float left, float right) BossRainSpan()
        {
            if (_bossBody != null)
                foreach (var c in _platforms)
                {
                    if (IsGround(c) || IsCeiling(c) || IsColumn(c)) continue;
                    if (_bossBody.Rect.Right > c.X && _bossBody.Rect.X < c.Right
                        && MathF.Abs(_bossBody.Rect.Bottom - c.Y) < 8f)
                        return (c.X, c.Right);
                }
            return (0f, RoomW);
        }

        // ---- Boss-summoned adds ----
        private void SpawnBossAdd(Enemy from, EnemyKind kind, Color tint)
        {
            // Fragile (9 HP); not billed to a BlobDripper.
            float cx = from.Rect.X + from.Rect.W / 2f;
            float cy = from.Rect.Y + from.Rect.H / 2f;
            float ang = (float)_rng.NextDouble() * MathHelper.TwoPi;
            _enemies.Add(new Enemy
            {
                Rect = new RectF(cx - EnemyWidth / 2f, cy - 12f, EnemyWidth, 24f),
                VelocityX = MathF.Cos(ang) * 200f,
                VelocityY = MathF.Sin(ang) * 220f - 400f,
                Health = 9,
                Kind = kind,
                State = EnemyState.Falling,
                BossAdd = true,
                Tint = tint,
            });
        }

        /// <summary>Live boss-summoned adds.</summary>
        private int LiveBossAdds()
        {
            int n = 0;
            foreach (var a in _enemies)
                if (a.BossAdd) n++;
            return n;
        }

        /// <summary>Popper boss: chases Snake cliff-aware when in range and pops
        /// straight up on a cadence; out of range it wanders. While airborne it
        /// drifts toward Snake.</summary>
        private void UpdatePopperBoss(Enemy e, float dt)
        {
            // Quick rise, slow fall.
            float grav = e.VelocityY < 0f ? 1200f : 400f;
            e.VelocityY = MathF.Min(e.VelocityY + grav * dt, EnemyMaxFall);
            bool landed = MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);
            if (_bossAirborne && landed && e.VelocityY >= 0f) _bossAirborne = false;
            e.State = _bossAirborne ? EnemyState.Falling : EnemyState.Walking;

            if (_boss != null && _boss.IsImmune)
            {
                // Immune: stand still, re-arm the pop.
                e.VelocityX = 0f;
                _bossHopTimer = BossPopIntervalMin;
                _bossAirborne = false;
                return;
            }

            // The pop timer only runs on the ground.
            if (!_bossAirborne && _bossHopTimer > 0f) _bossHopTimer -= dt;

            float dirToPlayer = _player.X + _player.W / 2f - (e.Rect.X + e.Rect.W / 2f);
            if (!_bossAirborne)
            {
                if (MathF.Abs(dirToPlayer) < BossPopRange)
                {
                    // Spotted: chase cliff-aware...
                    e.VelocityX = (dirToPlayer >= 0f ? 1f : -1f) * BossCrawlSpeed;
                    if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt) || !GroundAhead(e))
                        e.VelocityX = 0f;   // wall or cliff: stop

                    // ...POP only on the cadence: a readable, reactable beat.
                    if (_bossHopTimer <= 0f)
                    {
                        e.VelocityY = -EnemyAi.CrawlDistance(_rng.NextDouble(), BossPopperHopVyMin, BossPopperHopVyMax);
                        e.VelocityX = 0f;
                        _bossAirborne = true;
                        _bossHopTimer = EnemyAi.CrawlDistance(_rng.NextDouble(), BossPopIntervalMin, 2.2f);
                        return;
                    }
                }
                else
                {
                    // Patrol wander: pick a direction for a bounded time, crawl
                    // cliff-aware, turn around at walls or cliffs.
                    _bossWanderTimer -= dt;
                    float dirNow = e.VelocityX > 0 ? 1f : (e.VelocityX < 0 ? -1f : (_rng.NextDouble() < 0.5 ? -1f : 1f));
                    if (_bossWanderTimer <= 0f)
                    {
                        dirNow = _rng.NextDouble() < 0.5 ? -1f : 1f;
                        _bossWanderTimer = EnemyAi.CrawlDistance(_rng.NextDouble(), BossWanderMin, 2.2f);
                    }
                    e.VelocityX = dirNow * BossCrawlSpeed;
                    if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt) || !GroundAhead(e))
                    {
                        e.VelocityX = -dirNow * BossCrawlSpeed;
                        _bossWanderTimer = EnemyAi.CrawlDistance(_rng.NextDouble(), BossWanderMin, 2.2f);
                    }
                }
            }
            else
            {
                // Airborne: drift toward Snake.
                float d = dirToPlayer >= 0f ? 1f : -1f;
                e.VelocityX = EnemyAi.PopperGlideVx(e.VelocityY, d, BossDriftVx);
                if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt)) e.VelocityX = 0f;
            }
        }

        private void UpdatePopper(Enemy e, float dt)
        {
            if (e.State == EnemyState.Falling)
            {
                if (e.Launched) { PopperLaunched(e, dt); return; }
                PopperAirborne(e, dt);
                return;
            }
            if (e.PauseTimer > 0f) e.PauseTimer -= dt;
            e.VelocityY = MathF.Min(e.VelocityY + 1200f * dt, EnemyMaxFall);
            MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);
            float dir = e.VelocityX >= 0 ? 1f : -1f;
            if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt))
            { e.VelocityX = -dir * 60f; }          // wall: turn around
            else if (!GroundAhead(e))
            {
                if (EnemyAi.FallAtLedge(_rng.NextDouble()))
                {
                    // Walk off the ledge and fall, remembering where it started.
                    e.State = EnemyState.Falling;
                    e.FallFromY = e.Rect.Y;
                    e.Launched = true;
                }
                else
                    e.VelocityX = -dir * 60f;      // ...or turns around instead
            }
            if (e.State == EnemyState.Walking && e.PauseTimer <= 0f
                && MathF.Abs(_player.X + _player.W / 2f - (e.Rect.X + e.Rect.W / 2f)) < 240f)
            {
                // Player within 240px: pop straight up at 520–940.
                e.VelocityY = -EnemyAi.CrawlDistance(_rng.NextDouble(), 520f, PopperPopVyMax);
                e.VelocityX = 0f;      // straight up, no forward drift
                e.State = EnemyState.Falling;
            }
        }

        private void PopperAirborne(Enemy e, float dt)
        {
            // Glide up to 150px/s sideways toward the player through the arc.
            float toward = _player.X + _player.W / 2f >= e.Rect.X + e.Rect.W / 2f ? 1f : -1f;
            e.VelocityX = EnemyAi.PopperGlideVx(e.VelocityY, toward, PopperGlideVx);
            if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt)) { e.VelocityX = 0f; }
            // Rise under gravity 1200, fall under 600.
            float grav = e.VelocityY < 0f ? 1200f : 600f;
            e.VelocityY = MathF.Min(e.VelocityY + grav * dt, EnemyMaxFall);
            if (MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt))
            {
                // Landed: walk in a random direction, short pause before next pop.
                e.State = EnemyState.Walking;
                e.VelocityX = (_rng.NextDouble() < 0.5 ? -1f : 1f) * 60f;
                e.VelocityY = 0f;
                e.PauseTimer = 0.7f;
            }
        }

        private void PopperLaunched(Enemy e, float dt)
        {
            float dir = e.VelocityX >= 0 ? 1f : -1f;
            e.VelocityY = MathF.Min(e.VelocityY + 1200f * dt, EnemyMaxFall);
            bool landed = MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);
            if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt))
            {
                if (e.Rect.Y <= e.FallFromY + 1f)   // impacted wall before ledge
                { e.Launched = false; e.State = EnemyState.Walking;
                    e.VelocityX = -dir * 60f; e.VelocityY = 0f; }
                else
                    e.VelocityX = -e.VelocityX;
            }
            if (landed && e.Rect.Y > e.FallFromY + 1f)   // landed below ledge = fell off
            {
                e.Launched = false;
                e.State = EnemyState.Walking;
                e.VelocityX = (_rng.NextDouble() < 0.5 ? -1f : 1f) * 60f;
                e.VelocityY = 0f;
                e.PauseTimer = 0.7f;
            }
        }

        /// <summary>Blob: falls; touching Snake deals 1 damage with knockback and
        /// sprays little slimes, while landing splits it into two big slimes.</summary>
        private void UpdateBlob(Enemy e, float dt)
        {
            e.VelocityY = MathF.Min(e.VelocityY + 1200f * dt, EnemyMaxFall);
            bool landed = MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);

            bool hitPlayer = _player.Intersects(e.Rect);
            if (hitPlayer)
            {
                if (_invulnTimer <= 0f)
                {
                    _health -= 1;
                    _invulnTimer = 1f;
                    int side = _player.X + _player.W / 2f < e.Rect.X + e.Rect.W / 2f ? -1 : 1;
                    _velocity.X = side * 240f;
                    _velocity.Y = -320f;
                    _isJumping = false;      // hit cancels the jump mid-air
                    if (_health <= 0) { BeginDeath(); }
                }
                SprayLittle(e);
                return;
            }
            // Landed without hitting Snake: split.
            if (landed) { SplitGround(e); return; }
        }

        private BlobDripper RetireBlob(Enemy e)
        {
            _landedBlobs.Add(e);
            if (!_blobDrippers.TryGetValue(e, out var owner)) return null;
            _blobDrippers.Remove(e);
            return owner;
        }

        private void SplitGround(Enemy e)
        {
            var owner = RetireBlob(e);
            if (owner == null) return;
            float cx = e.Rect.X + e.Rect.W / 2f;
            float bottom = e.Rect.Bottom;
            var (left, right, sep) = EnemyAi.SplitDirs(_rng.NextDouble(), _rng.NextDouble());
            owner.ChildrenAlive += 1;   // the blob's own count becomes its two slimes
            SpawnBigSlime(cx, bottom, left, owner);
            SpawnBigSlime(cx + (sep ? 26f : 0f), bottom, right, owner);
        }

        private void SprayLittle(Enemy e)
        {
            var owner = RetireBlob(e);
            if (owner == null) return;
            float cx = e.Rect.X + e.Rect.W / 2f;
            float bottom = e.Rect.Bottom;
            owner.ChildrenAlive += 4;   // the blob's own count becomes its five slimes
            SpawnLittleSlimesAt(cx, bottom, owner, 5);
        }

        private void SpawnLittleSlimesAt(float cx, float cy, BlobDripper owner, int count)
        {
            for (int i = 0; i < count; i++)
            {
                int dir = EnemyAi.WanderStep(_rng.NextDouble());
                float offset = dir * (float)_rng.NextDouble() * 10f * 2f;
                SpawnLittleSlime(cx + offset, cy, dir, owner);
            }
        }

        private void SpawnBigSlime(float cx, float bottom, int dir, BlobDripper owner)
        {
            _bigSlimes.Add(new BigSlime
            {
                Rect = new RectF(cx - 13f, bottom - 26f, 26f, 26f),
                VX = dir * BigSlimeSpeed,
                DirTimer = 0.6f,
                Owner = owner,
            });
        }

        private void SpawnLittleSlime(float cx, float bottom, int dir, BlobDripper owner)
        {
            _littleSlimes.Add(new LittleSlime
            {
                Rect = new RectF(cx - 5f, bottom - 10f, 10f, 10f),
                VX = dir * 40f,
                DirTimer = 0.5f,
                Life = 10f,
                Owner = owner,
            });
        }
    }
}
