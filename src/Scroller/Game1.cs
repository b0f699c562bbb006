using System;
using System.Collections.Generic;
using System.Linq;
using FontStashSharp;
using FontStashSharp.RichText;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller
{
    public partial class Game1 : Game
    {
        private void ActivateRoom(Room room, PortalDef entry)
        {
            _room = room;
            _darkRoom = room.Dark;
            _boss = null;
            _bossBody = null;
            _bossColumn = null;
            _bossLocked = false;
            _bossColumnDrop = 0f;
            _bossColumnRaising = false;
            _fireGateArmed = false;
            _fireGatePending = false;
            _spiderRoom = false;
            _spiderStage = SpiderStage.None;
            _spider = null;
            _spiderEmergeT = 0f;
            _cutsceneLock = false;
            _spiderShotTimer = 0f;
            _darkArena = false;
            _spiderThrow = false;
            _throwT = 0f;
            _spiderMoving = false;
            _spiderMoveT = 0f;
            _spiderDirTimer = 0f;
            _spiderGait = 0f;
            _spiderFeet = null;
            _spiderDeathBurst = 0f;
            _spiderBurstTick = 0f;
            _platforms.Clear();
            foreach (var p in room.Platforms) _platforms.Add(p);
            _platMovers.Clear();
            foreach (var mp in room.MovingPlatforms)
            {
                int idx = _platforms.Count;
                _platforms.Add(new RectF(mp.X, mp.Y, mp.W, mp.H));
                var mv = mp.Move;
                if (mv.Active)
                    _platMovers.Add(new PlatMover
                    {
                        Index = idx, X0 = mp.X, Y0 = mp.Y, Move = mp.Move,
                        MoveDir = mv.Dx >= 0f ? 1 : -1,
                        MoveT = (mv.Dy != 0f && mv.Dx == 0f) ? MathHelper.Clamp(mv.Phase, 0f, 1f) : 0f
                    });
            }
            _pits.Clear();
            foreach (var p in room.Pits) _pits.Add(p);
            _lavaPits.Clear();
            foreach (var p in room.LavaPits) _lavaPits.Add(p);
            BuildLands(room);
            _landMovers.Clear();
            foreach (var land in _lands)
                if (land.Move.Active) { land.MoveDir = land.Move.Dx >= 0f ? 1 : -1; _landMovers.Add(land); }
            _drippers.Clear();
            _blobDrippers.Clear();
            _landedBlobs.Clear();
            _littleSlimes.Clear();
            _bigSlimes.Clear();
            foreach (var (hx, hw) in room.Holes)
                _drippers.Add(new BlobDripper { X = hx, W = hw, MouthY = CeilingUndersideAt(hx), Timer = 5f, ChildrenAlive = 0 });
            _doorOpen.Clear();
            _doorWallsX.Clear();
            _doorFloorsY.Clear();
            _tubes = room.Tubes;
            _tubeSolids.Clear();
            foreach (var t in _tubes) foreach (var s in t.Solids) _tubeSolids.Add(s);
            BuildTubeHoles();

            _enemies.Clear();
            _groundItems.Clear();
            _spawns.Clear();
            foreach (var sp in room.Enemies)
            {
                if (sp.AfterBoss && !_bossDefeated) continue;
                if (sp.AfterPopperBoss && !_popperBossDefeated) continue;
                if (sp.Type == "bigskitter")
                {
                    if (!_bossRoomsCleared.Contains(room.Id))
                        AddBoss(room, sp.X, sp.Y, BossKind.Skitter);
                    continue;
                }
                if (sp.Type == "bigpopper")
                {
                    if (!_bossRoomsCleared.Contains(room.Id))
                        AddBoss(room, sp.X, sp.Y, BossKind.Popper);
                    continue;
                }
                if (sp.Type == "bigslime")
                {
                    if (!_bossRoomsCleared.Contains(room.Id))
                        AddBoss(room, sp.X, sp.Y, BossKind.Slime);
                    continue;
                }
                if (sp.Type == "bigfiresnake")
                {
                    if (!_bossRoomsCleared.Contains(room.Id))
                        ArmFireSnakeGate(room, sp.X, sp.Y);
                    continue;
                }
                if (sp.Type == "bigfirespider")
                {
                    if (!_bossRoomsCleared.Contains(room.Id))
                    {
                        ArmFireSnakeGate(room, sp.X, sp.Y);
                        _spiderRoom = true;
                        _spiderStage = SpiderStage.SnakeFight;
                    }
                    continue;
                }
                EnemyKind k;
                if (sp.Type == "skitter") k = EnemyKind.Skitter;
                else if (sp.Type == "popper") k = EnemyKind.Popper;
                else if (sp.Type == "creeper") k = EnemyKind.Creeper;
                else if (sp.Type == "flicker") k = EnemyKind.Flicker;
                else if (sp.Type == "starer") k = EnemyKind.Flicker;
                else if (sp.Type == "emberfang") k = EnemyKind.Emberfang;
                else k = EnemyKind.Lurker;
                bool stare = sp.Type == "starer";

                if (!string.IsNullOrEmpty(sp.Tube))
                {
                    var en = new Enemy
                    {
                        Rect = new RectF(sp.X, sp.Y, EnemyWidth, 24f),
                        Health = 3, State = EnemyState.Walking, Kind = k,
                        Surface = Surface.Floor, CrawlLeft = EnemyAi.CrawlDistance(_rng.NextDouble(), 48f, 160f)
                    };
                    _enemies.Add(en);
                    PlaceInTube(en, sp.Tube);
                }
                else
                    AddCrawler(sp.X, sp.Y, sp.Range, k, stare);
            }
            _bullets.Clear();
            _fireballs.Clear();
            BuildWallPipes(room);
            BuildFireDroppers(room);
            BuildFireVents(room);

            BuildBorders();

            if (_platforms.Count > 0)
                BakeSurfaceTextures(_planetSeed + room.Id * 7919);
            // Beacon-only decor on static ledges
            _platformDecor.Clear();
            if (_decor != null && string.Equals(_planetName, "BEACON", StringComparison.OrdinalIgnoreCase))
            {
                for (int pi = 0; pi < _platforms.Count; pi++)
                {
                    var pl = _platforms[pi];
                    if (IsGround(pl) || IsCeiling(pl) || IsColumn(pl)) continue;
                    if (IsMovingPlatform(pi)) continue; // stays clean on moving ledges
                    int h = (_planetSeed * 7919) + ((int)pl.X * 73856093) + ((int)pl.Y * 19349663);
                    _decor.Decorate(_platformDecor, pl, new Random(h));
                }
            }

            _bg?.Dispose();
            int bgSeed = _planetSeed + room.Id * 9173;
            _bg = (room.Background ?? "").ToLowerInvariant() switch
            {
                "cave" => CaveBackground.Build(GraphicsDevice, RoomW, RoomH, _groundColor, bgSeed),
                "ember" => EmberBackground.Build(GraphicsDevice, RoomW, RoomH, _groundColor, bgSeed),
                "none" or "flat" or "off" => null,
                _ => PipeBackground.Build(GraphicsDevice, RoomW, RoomH, _groundColor, bgSeed)
            };

            _shipPresent = room.Ship;
            if (room.Ship)
            {
                _shipLandedY = GroundTopAt(136f) - 48f;
                _ship = new RectF(BossDriftVx, _shipLandedY, 72f, 48f);
            }

            if (entry != null)
            {
                PlacePlayerAt(room, entry);
                _arrivalRoomId = room.Id;
                _arrivalPortalId = entry.Id;
            }
            else
            {
                _player = room.Ship
                    ? RectF.FromCenter(_ship.X + DebuffY, _shipLandedY - 48f, PlayerWidth, 96f)
                    : RectF.FromCenter(BoulderFloorMargin, GroundTopAt(BoulderFloorMargin) - 48f, PlayerWidth, 96f);
                _arrivalRoomId = 0;
                _arrivalPortalId = null;
                _crouching = false;
            }
            _spawnPlayer = _player;
            _velocity = Vector2.Zero;
            _isJumping = false;
            if (_crouching)
            {
                float feet = _player.Bottom;
                _player.H = 48f;
                _player.Y = feet - 48f;
            }
            if (entry != null && _crossedGrounded)
                SnapToGround();
            _invulnTimer = BossColumnDropTime;
            _beingCrushed = false;
        }

        private void PlacePlayerAt(Room room, PortalDef p)
        {
            float x, y;
            if (p.GroundDir)
            {
                // Enter at the chosen corner, standing on THIS room's floor.
                float px = _crossedDir >= 0 ? p.LandRightX : p.LandLeftX;
                float left = px - HealthTickH;
                float top = RoomH;
                bool found = false;
                foreach (var pl in _platforms)
                    if (left + PlayerWidth > pl.X && left < pl.Right && (!found || pl.Y > top))
                    { top = pl.Y; found = true; }
                foreach (var lm in _lands)
                    if (!lm.Ceiling && px >= lm.X && px <= lm.X + lm.W)
                    {
                        float surf = lm.SurfaceAt(px);
                        if (!found || surf > top) { top = surf; found = true; }
                    }
                _player = new RectF(left, top - 96f, PlayerWidth, 96f);
                return;
            }
            if (p.IsPlaced)
            {
                var r = p.Rect!.Value;
                x = r.X + r.W / 2f - HealthTickH;
                y = r.Bottom - 96f;
            }
            else
            switch (p.Edge)
            {
                case PortalEdge.Left:
                    x = 10f;
                    y = p.At + p.Size / 2f - 48f;
                    break;
                case PortalEdge.Right:
                    x = room.W - PlayerWidth - 10f;
                    y = p.At + p.Size / 2f - 48f;
                    break;
                case PortalEdge.Top:
                    x = p.At + p.Size / 2f - HealthTickH;
                    y = 10f;
                    break;
                case PortalEdge.Bottom:
                    x = p.At + p.Size / 2f - HealthTickH;
                    y = room.H - 96f - 10f;
                    break;
                default:
                    x = BoulderFloorMargin;
                    y = room.H - 96f - BigSlimeSpeed;
                    break;
            }
            _player = new RectF(x, y, PlayerWidth, 96f);
        }

        private static RectF PortalTrigger(Room room, PortalDef p)
        {
            if (p.IsPlaced) return p.Rect!.Value;
            const float t = 14f;
            return p.Edge switch
            {
                PortalEdge.Left => new RectF(0f, p.At, t, p.Size),
                PortalEdge.Right => new RectF(room.W - t, p.At, t, p.Size),
                PortalEdge.Top => new RectF(p.At, 0f, p.Size, t),
                PortalEdge.Bottom => new RectF(p.At, room.H - t, p.Size, t),
                _ => new RectF(-1f, -1f, 0f, 0f)
            };
        }

        private void CheckPortals(KeyboardState kb)
        {
            if (_room == null || _fadeDir != 0) return;
            bool upPressed = JustPressed(kb, Keys.Up);

            foreach (var p in _room.Portals)
            {
                bool touching = _player.Intersects(PortalTrigger(_room, p));

                // The door you arrive through is ignored until you leave it.
                if (_arrivalRoomId == _room.Id && _arrivalPortalId == p.Id)
                {
                    if (touching) continue;
                    _arrivalPortalId = null;
                }

                if (!touching) continue;
                // Top portals need a running jump.
                if (p.Edge == PortalEdge.Top && MathF.Abs(_velocity.X) < 120f) continue;
                if (p.Kind == PortalKind.Door && !upPressed) continue;
                if (p.Lock != null) continue; // locked portals don't open here

                BeginTransition(p.ToRoom, p.ToPortal);
                return;
            }
        }

        private void BeginTransition(int room, string portal)
        {
            _pendingRoom = room;
            _pendingPortal = portal;
            _crossedGrounded = IsOnGround();
            _crossedDir = _velocity.X >= 0f ? 1 : -1;
            _fadeDir = 1;
        }

        private void UpdateFade(float dt)
        {
            _fade += _fadeDir * dt / 0.15f;
            if (_fadeDir > 0 && _fade >= 1f)
            {
                _fade = 1f;
                if (_map != null && _map.Rooms.TryGetValue(_pendingRoom, out var room))
                    ActivateRoom(room, room.Portal(_pendingPortal));
                _fadeDir = -1;   // fade back in at the new room
            }
            else if (_fadeDir < 0 && _fade <= 0f)
            {
                _fade = 0f;
                _fadeDir = 0;
            }
        }

        /// <summary>Reload the planet map, then re-enter the current room keeping the player where they stand.</summary>
        private void ReloadRooms()
        {
            var fresh = PlanetMap.Load(_planetName);
            if (fresh == null) return;
            _map = fresh;
            int rid = _room?.Id ?? _map.Start;
            if (!_map.Rooms.ContainsKey(rid)) rid = _map.Start;
            RectF keep = _player;
            ActivateRoom(_map.Rooms[rid], null);
            _player = keep;
            _spawnPlayer = keep;
        }

        /// <summary>Dev jump between map rooms by id order.</summary>
        private void WarpRoom(int dir)
        {
            if (_map == null) return;
            var ids = _map.Rooms.Keys.OrderBy(k => k).ToList();
            int i = ids.IndexOf(_room?.Id ?? _map.Start);
            i = (i + dir + ids.Count) % ids.Count;
            ActivateRoom(_map.Rooms[ids[i]], null);
            _planetPhase = PlanetPhase.Active;
            _health = MaxHealth;
        }

        private void AddCrawler(float x, float y, float range,
            EnemyKind kind = EnemyKind.Lurker, bool stare = false) =>
            _spawns.Add(new EnemySpawn { X = x, Y = y, Range = range, Kind = kind, Armed = true, Stare = stare });

        private void AddBoss(Room room, float x, float y, BossKind kind)
        {
            _bossKind = kind;
            _bossAirborne = false;
            _bossWanderTimer = 0f;
            if (kind == BossKind.Slime)
            {
                _slimePhase = SlimePhase.Crawl;
                _slimeBossHp = SlimeBossHits;
                _slimeTimer = SlimeCrawlTime;
                _slimeSpawnPending = false;
                _broodDripper = new BlobDripper { X = room.W / 2f, W = 40f, MouthY = 0f, Timer = 9999f };
            }
            else _boss = new BossEncounter();
            // Body belongs to _enemies so weapons hurt it normally.
            _bossBody = new Enemy
            {
                Rect = new RectF(x, y, BossWidth, BossHeight),
                Kind = EnemyKind.Boss,
                State = EnemyState.Walking,
                Health = 1
            };
            _enemies.Add(_bossBody);
            PortalEdge portalEdge = PortalEdge.Left;
            foreach (var p in room.Portals)
                if (!p.IsPlaced && (p.Edge == PortalEdge.Left || p.Edge == PortalEdge.Right)) { portalEdge = p.Edge; break; }
            if (portalEdge == PortalEdge.Right)
            {
                _bossColumnX = room.W - 150f - 48f;
                _bossTriggerX = room.W - 300f;
                _bossTriggerEast = false;
            }
            else
            {
                _bossColumnX = 150f;
                _bossTriggerX = 300f;
                _bossTriggerEast = true;
            }
            if (kind == BossKind.Slime)
                _bossColumnX = portalEdge == PortalEdge.Right ? room.W - 48f - 10f : 10f;
        }
        private void ThrowWave(Enemy from, EnemyKind kind)
        {
            if (from == null) return;
            float cx = from.Rect.X + from.Rect.W / 2f;
            float cy = from.Rect.Y + from.Rect.H / 2f;
            for (int i = 0; i < 10; i++)
            {
                float ang = i / 10f * MathF.PI * 2f;
                _enemies.Add(new Enemy
                {
                    Rect = new RectF(cx - 14f, cy - 12f, EnemyWidth, 24f),
                    VelocityX = MathF.Cos(ang) * 240f,
                    VelocityY = MathF.Sin(ang) * SkitterWallJumpVy - 520f,
                    Health = 3, Kind = kind, State = EnemyState.Falling, BossAdd = true,
                    Launched = kind == EnemyKind.Popper
                });
            }
        }

        private void RemoveBossBody()
        {
            if (_bossBody == null) return;
            float cx = _bossBody.Rect.X + _bossBody.Rect.W / 2f;
            float cy = _bossBody.Rect.Bottom - 20f;
            _enemies.Remove(_bossBody);
            _bossBody = null;
            // The boss's prize, dropped just above where it stood.
            _groundItems.Add(new GroundItem { Good = RollBossPrize(), X = cx, Y = cy, Prize = true });

            if (Trade.PlanetCore(_planetName) is Good core &&
                !PlanetCoreInPlay() &&
                AllOtherBossRoomsCleared() &&
                _rng.NextDouble() < 0.01)
                _groundItems.Add(new GroundItem { Good = core, X = cx + 28f, Y = cy, Prize = true });

            if (_room != null) _bossRoomsCleared.Add(_room.Id);
            if (_bossKind == BossKind.Skitter) _bossDefeated = true;
            if (_bossKind == BossKind.Popper) _popperBossDefeated = true;
            if (_bossColumn != null)
            {
                _bossColumnRaising = true;
            }
        }

        private Good RollBossPrize()
        {
            var (rare, p) = Trade.PlanetRarePrize(_planetName);
            return BossPrize.RollDrop(Trade.PlanetPrizes(_planetName), Trade.PlanetCritterPages(_planetName),
                rare, p, _rng.NextDouble(), _rng.NextDouble(), _rng.NextDouble());
        }

        private void AddFireSnake(float x, float baseY)
        {
            _enemies.Add(new Enemy
            {
                Kind = EnemyKind.FireSnake,
                Rect = new RectF(x - 30f, baseY, 60f, 0f),
                Health = 24, SnakeBaseY = baseY,
                SnakePhase = FireSnakePhase.Submerged, SnakeTimer = BossPopIntervalMin, SnakeRise = 0f
            });
        }
        private void ArmFireSnakeGate(Room room, float x, float y)
        {
            _fireSnakeX = x;
            _fireSnakeY = y;
            _fireGateArmed = true;
            _fireGatePending = true;
            PortalEdge portalEdge = PortalEdge.Left;
            foreach (var p in room.Portals)
                if (!p.IsPlaced && (p.Edge == PortalEdge.Left || p.Edge == PortalEdge.Right)) { portalEdge = p.Edge; break; }
            if (portalEdge == PortalEdge.Right)
            {
                _bossColumnX = room.W - 48f - 10f;
                _bossTriggerX = room.W - 300f;
                _bossTriggerEast = false;
            }
            else
            {
                _bossColumnX = 10f;
                _bossTriggerX = 300f;
                _bossTriggerEast = true;
            }
        }
        private void KillFireSnake(Enemy e)
        {
            float cx = e.Rect.X + e.Rect.W/2f;
            float cy = e.SnakeBaseY - 20f;
            _enemies.Remove(e);
            _groundItems.Add(new GroundItem { Good = RollBossPrize(), X = cx, Y = cy, Prize = true });

            if (_spiderRoom && _spiderStage == SpiderStage.SnakeFight)
            {
                _spiderStage = SpiderStage.AwaitPickup;
                return;
            }

            if (Trade.PlanetCore(_planetName) is Good core &&
                !PlanetCoreInPlay() &&
                AllOtherBossRoomsCleared() &&
                _rng.NextDouble() < 0.01)
                _groundItems.Add(new GroundItem { Good = core, X = cx + 28f, Y = cy, Prize = true });

            if (_room != null) _bossRoomsCleared.Add(_room.Id);
            if (_bossColumn != null)
            {
                _bossColumnRaising = true;
            }
        }
        private void BeginSpiderEmerge()
        {
            _spiderStage = SpiderStage.Emerging;
            _cutsceneLock = true;
            _spiderEmergeT = 3f;
            float bx = _fireSnakeX;
            float by = _fireSnakeY;
            _spider = new Enemy
            {
                Kind = EnemyKind.FireSpider,
                Rect = new RectF(bx - TubeSpeed, by, 140f, 0f),
                Health = 24,
                SnakeBaseY = by, SnakeRise = 0f
            };
            _enemies.Add(_spider);
        }
        private void BeginDarkArena()
        {
            _spiderStage = SpiderStage.DarkFight;
            _darkArena = true;
            _spiderShotTimer = FireSpiderShotInterval;
            int n = _platforms.Count;
            for (int i = 0; i < n; i++)
            {
                var pl = _platforms[i];
                float phase = i / (float)n;
                float y0 = pl.Y - 75f;
                _platMovers.Add(new PlatMover
                {
                    Index = i, X0 = pl.X, Y0 = y0,
                    Move = new MoveSpec { Dx = 0f, Dy = 150f, Speed = 46f, Phase = phase },
                    MoveDir = 1, MoveT = phase
                });
                _platforms[i] = new RectF(pl.X, y0 + 150f * phase, pl.W, pl.H);
            }
        }
        private void KillSpider()
        {
            if (_spider != null)
            {
                var b = _spider.Rect;
                _spiderDeathArea = new RectF(b.X - BossCrawlSpeed, b.Y - 60f,
                    b.W + 180f, b.H + 130f);
                for (int i = 0; i < 6; i++)
                {
                    float px = _spiderDeathArea.X + (float)_rng.NextDouble() * _spiderDeathArea.W;
                    float py = _spiderDeathArea.Y + (float)_rng.NextDouble() * _spiderDeathArea.H;
                    _boulderPoofs.Add(new BoulderPoof { X = px, Y = py });
                }
                _spiderDeathBurst = 0.9f;
                _spiderBurstTick = 0f;
                _enemies.Remove(_spider);
            }
            _spider = null;
            _spiderStage = SpiderStage.Done;
            _darkArena = false;
            if (_room != null) _bossRoomsCleared.Add(_room.Id);
            if (_bossColumn != null)
            {
                _bossColumnRaising = true;
            }
        }
        private void UpdateFireSpider(Enemy e, float dt)
        {
            if (e.HitFlash > 0f) e.HitFlash -= dt;
            if (_spiderThrow)
            {
                UpdateSpiderThrow(dt);
                return;
            }
            float playerCx = _player.X + _player.W/2f;
            float spiderCx = e.Rect.X + e.Rect.W/2f;
            e.VelocityX = playerCx >= spiderCx ? 1f : -1f;

            if (_spiderStage == SpiderStage.Emerging)
            {
                _spiderEmergeT -= dt;
                e.SnakeRise = 1f - MathHelper.Clamp(_spiderEmergeT / 3f, 0f, 1f);
                float h = e.SnakeRise * 96f;
                e.Rect = new RectF(e.Rect.X, e.SnakeBaseY - h, 140f, h);
                if (_spiderEmergeT <= 0f)
                {
                    e.SnakeRise = 1f;
                    e.Rect = new RectF(e.Rect.X, e.SnakeBaseY - 96f, 140f, 96f);
                    // Rising onto him is the opener: he tags you on the way up.
                    SpiderHitHero();
                    BeginDarkArena();
                    if (_health > 0) BeginSpiderThrow();
                    else _cutsceneLock = false;
                }
                return;
            }
            if (_spiderStage == SpiderStage.DarkFight)
            {
                if (_spiderMoving)
                {
                    UpdateSpiderReposition(dt);
                    return;
                }
                WanderSpider(e, dt);
                UpdateSpiderLegs(e, dt);
                _spiderShotTimer -= dt;
                if (_spiderShotTimer <= 0f)
                {
                    _spiderShotTimer = FireSpiderShotInterval;
                    float fx = e.Rect.X + e.Rect.W/2f;
                    float fy = e.Rect.Y + e.Rect.H/2f;
                    // Omnidirectional: a few fireballs in random directions from the body centre.
                    for (int s = 0; s < 3; s++)
                    {
                        float ang = (float)(_rng.NextDouble() * Math.PI * 2.0);
                        ShootFireball(fx, fy, MathF.Cos(ang), MathF.Sin(ang), FireballRange);
                    }
                }
            }
        }
        private void SpiderHitHero()
        {
            if (_invulnTimer > 0f) return;
            _health--;
            _invulnTimer = 1f;
            _isJumping = false;
            if (_health <= 0) BeginDeath();
        }
        private void BeginSpiderThrow()
        {
            if (_platforms.Count <= 0) { _cutsceneLock = false; return; }
            _throwFrom = new Vector2(_player.X, _player.Y);
            _throwT = 0f;
            _spiderThrow = true;
            _velocity = Vector2.Zero;
        }
        private void UpdateSpiderThrow(float dt)
        {
            _throwT = MathF.Min(1f, _throwT + dt / 0.55f);
            float t = _throwT * _throwT * (3f - 2f * _throwT);
            int n = _platforms.Count;
            var pl = _platforms[n - 1];
            var dest = new Vector2(pl.X + pl.W / 2f - HealthTickH, pl.Y - 96f);
            var cur = Vector2.Lerp(_throwFrom, dest, t);
            _player = new RectF(cur.X, cur.Y, PlayerWidth, 96f);
            _velocity = Vector2.Zero;
            if (_throwT >= 1f)
            {
                _spiderThrow = false;
                _cutsceneLock = false;
                _invulnTimer = 0.6f;
                BeginSpiderReposition();
            }
        }
        private void BeginSpiderReposition()
        {
            if (_spider == null) return;
            _spiderMoveFrom = new Vector2(_spider.Rect.X, _spider.Rect.Y);
            _spiderMoveT = 0f;
            _spiderMoving = true;
        }
        private void UpdateSpiderReposition(float dt)
        {
            if (_spider == null) { _spiderMoving = false; return; }
            _spiderMoveT = MathF.Min(1f, _spiderMoveT + dt / 0.55f);
            float t = _spiderMoveT * _spiderMoveT * (3f - 2f * _spiderMoveT);
            var dest = new Vector2(40f, 200f);
            var cur = Vector2.Lerp(_spiderMoveFrom, dest, t);
            _spider.Rect = new RectF(cur.X, cur.Y, 140f, 96f);
            if (_spiderMoveT >= 1f)
            {
                _spiderMoving = false;
                PickSpiderTarget();
                SeedSpiderFeet(_spider);
            }
        }

        // Hub the legs radiate from — upper-center of the abdomen/thorax.
        private static Vector2 SpiderHub(RectF r)
            => new Vector2(r.X + r.W / 2f, r.Y + r.H * 0.42f);

        private bool HeroTouchingSpiderLegs(Enemy e)
        {
            if (_spiderFeet == null) return false;
            var hub = SpiderHub(e.Rect);
            var box = new RectF(_player.X - 8f, _player.Y - 8f, _player.W + HealthTickH, _player.H + HealthTickH);
            for (int i = 0; i < 7 && i < _spiderFeet.Length; i++)
            {
                float ang = LegAngle(i);
                var knee = hub + new Vector2(MathF.Cos(ang), MathF.Sin(ang)) * HealthTickH;
                var foot = _spiderFeet[i];
                // Sample each leg as knee→knee-high→foot.
                var kneeHigh = new Vector2((knee.X + foot.X) * 0.5f, (knee.Y + foot.Y) * 0.5f - 26f);
                if (SegmentHitsBox(knee, kneeHigh, box) || SegmentHitsBox(kneeHigh, foot, box)) return true;
            }
            return false;
        }

        // True when any of seven evenly spaced points on the segment lies inside the box.
        private static bool SegmentHitsBox(Vector2 a, Vector2 b, RectF box)
        {
            for (int s = 0; s <= 6; s++)
            {
                var p = Vector2.Lerp(a, b, s / 6f);
                if (p.X >= box.X && p.X <= box.Right && p.Y >= box.Y && p.Y <= box.Bottom) return true;
            }
            return false;
        }

        // Outward angle for leg i: alternating left/right, fanned out from near-horizontal.
        private static float LegAngle(int i)
        {
            bool right = (i % 2) != 0;
            int pair = i / 2;
            float up = MathHelper.Lerp(0.15f, 1.15f, pair / 3f);
            return right ? up : MathF.PI - up;
        }

        private void SpiderRoamBounds(out float minX, out float maxX, out float minY, out float maxY)
        {
            // Wander inside the current 800x480 viewport.
            minX = MathF.Max(CameraLeft() + 20f, 12f);
            maxX = MathF.Min(CameraLeft() + 800f - 140f - 20f, RoomW - 140f - 12f);
            minY = MathF.Max(CameraTop() + 20f, 12f);
            maxY = MathF.Min(CameraTop() + 480f - 96f - 20f, RoomH - 96f - 12f);
            if (maxX < minX) maxX = minX;
            if (maxY < minY) maxY = minY;
        }
        private void PickSpiderTarget()
        {
            SpiderRoamBounds(out float minX, out float maxX, out float minY, out float maxY);
            float tx = minX + (float)_rng.NextDouble() * (maxX - minX);
            float ty = minY + (float)_rng.NextDouble() * (maxY - minY);
            _spiderTarget = new Vector2(tx, ty);
            // 4s per target, then re-pick.
            _spiderDirTimer = 4f;
        }
        private void SeedSpiderFeet(Enemy e)
        {
            _spiderFeet = new Vector2[7];
            var hub = SpiderHub(e.Rect);
            float len = 133f;
            for (int i = 0; i < 7; i++)
            {
                float ang = LegAngle(i);
                _spiderFeet[i] = hub + new Vector2(MathF.Cos(ang), MathF.Sin(ang)) * len;
            }
        }
        private void WanderSpider(Enemy e, float dt)
        {
            _spiderDirTimer -= dt;
            var cur = new Vector2(e.Rect.X, e.Rect.Y);
            var toTarget = _spiderTarget - cur;
            float dist = toTarget.Length();
            if (dist < 6f || _spiderDirTimer <= 0f)
            {
                PickSpiderTarget();
                toTarget = _spiderTarget - cur;
                dist = toTarget.Length();
            }
            var dir = dist > 0.001f ? toTarget / dist : Vector2.Zero;
            e.VelocityX = dir.X;
            e.VelocityY = dir.Y;
            // Step toward the target, landing exactly on it, clamped to the room.
            float step = 120f * dt;
            var next = dist <= step ? _spiderTarget : cur + dir * step;
            next.X = MathHelper.Clamp(next.X, 12f, RoomW - 140f - 12f);
            next.Y = MathHelper.Clamp(next.Y, 12f, RoomH - 96f - 12f);
            e.Rect = new RectF(next.X, next.Y, 140f, 96f);
        }
    }
}
