using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

public partial class Game1
{
    protected override void Update(GameTime gameTime)
    {
        var kb = Keyboard.GetState();
        var mouse = Mouse.GetState();

        _pilot.SyncBackpackCapacity();
        if (_quitPrompt)
        {
            UpdateQuitPrompt(kb);
            // Keep the cockpit coasting behind the prompt.
            if (_quitPrompt)
                _cockpit.CoastInBackground((float)gameTime.ElapsedGameTime.TotalSeconds);
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        if (_paused)
        {
            UpdatePauseMenu(kb);
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // Esc backs out of the current top-level screen — except while a
        // panel/menu sits on top, where Esc still backs out in place.
        if (JustPressed(kb, Keys.Escape) && !SceneOverlayOpen())
        {
            OpenTopLevelBackout();
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
        _clock += dt;
        if (_slimeDebuff > 0f) _slimeDebuff = MathF.Max(0f, _slimeDebuff - dt);
        if (_shakeTimer > 0f) _shakeTimer = MathF.Max(0f, _shakeTimer - dt);

        // Login precedes everything.
        if (_scene == Scene.Login)
        {
            if (_login.Update(dt, kb, _prevKeyboard, mouse, _prevMouse, 2))
            {
                _accountName = _login.AccountUsername;
                ApplyLoginCharacter();
                _scene = Scene.Cockpit;
            }
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // Sync loop: every 20 seconds with a live connection, reconcile the
        // wallet with the server and upload our own state.
        if (ServerLink.Online)
        {
            _syncTimer += dt;
            if (_syncTimer >= 20f)
            {
                _syncTimer = 0f;
                _pilot.Mercury = ServerLink.ReconcileWallet(_pilot.Mercury);
                UploadCharacter();
            }
        }

        if (_scene == Scene.Construction)
        {
            _construction.Update(dt, kb, _prevKeyboard, mouse, _prevMouse, 2);
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        if (_scene == Scene.Merchant)
        {
            if (_merchant.Update(dt, kb, _prevKeyboard, mouse, _prevMouse, 2))
                _scene = Scene.Cockpit;
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        if (_scene == Scene.Shmup)
        {
            if (_shmup.Update(dt, kb, _prevKeyboard))
                _scene = Scene.Cockpit;
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // Cockpit scene: play the sim.
        if (_scene == Scene.Cockpit)
        {
            _pilot.TickResources(dt);
            if (_pilot.Resources.Starved)
            {
                StarveDeath();
                _prevKeyboard = kb;
                _prevMouse = mouse;
                base.Update(gameTime);
                return;
            }
            if (_cockpit.Update(dt, kb, _prevKeyboard, mouse, _prevMouse, 2))
            {
                _cockpit.Silence();
                LandOnPlanet();
            }
            else if (_cockpit.ConsumeConstruct())
            {
                _construction.SetPlanet(_cockpit.LandedPlanet);
                _scene = Scene.Construction;
            }
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // Landing/boarding cinematics and room fades take over the update.
        if (_planetPhase != PlanetPhase.Active)
        {
            UpdatePlanetCinematic(dt, kb, _prevKeyboard);
            _prevKeyboard = kb;
            base.Update(gameTime);
            return;
        }
        if (_fadeDir != 0)
        {
            UpdateFade(dt);
            _prevKeyboard = kb;
            base.Update(gameTime);
            return;
        }

        // Play mode.

        // During a cutscene the hero ignores input.
        if (_cutsceneLock) kb = default;

        // I toggles the surface inventory; Backspace or Esc closes it.
        if (JustPressed(kb, Keys.I) && !_surfaceInv.Busy) _surfaceInv.Toggle();
        if (JustPressed(kb, Keys.Back) || JustPressed(kb, Keys.Escape))
        {
            if (!_surfaceInv.Busy) _surfaceInv.Close();
        }
        if (_surfaceInv.IsOpen)
        {
            _surfaceInv.Update(mouse, _prevMouse, 2, dt);
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        // F1: room boundary highlight. F5 reloads the rooms;
        // PageUp/PageDown warp through rooms.
        if (JustPressed(kb, Keys.F1)) _showRoomHud = !_showRoomHud;
        if (_map != null && JustPressed(kb, Keys.F5)) ReloadRooms();
        if (_map != null && JustPressed(kb, Keys.PageUp)) WarpRoom(1);
        if (_map != null && JustPressed(kb, Keys.PageDown)) WarpRoom(-1);

        // L boards the ship when the hero is near it.
        if (PlayerNearShip() && JustPressed(kb, Keys.L))
        {
            _planetPhase = PlanetPhase.Boarding;
            _phaseTimer = 0f;
            _prevKeyboard = kb;
            base.Update(gameTime);
            return;
        }

        bool onGround = IsOnGround();

        if (_invulnTimer > 0f) _invulnTimer -= dt;

        // Horizontal acceleration & drag.
        bool leftKey = kb.IsKeyDown(Keys.Left);
        bool rightKey = kb.IsKeyDown(Keys.Right);

        if (leftKey && !rightKey)
        {
            _velocity.X -= Acceleration * dt;
            _facing = -1;
        }
        else if (rightKey && !leftKey)
        {
            _velocity.X += Acceleration * dt;
            _facing = 1;
        }
        else
        {
            _velocity.X = ApplyDrag(_velocity.X, Drag * dt);
        }

        // Cling-slimes: 1/10th slower per slime, counting up to seven.
        // Beacon Armor ignores both the cling slowdown and the slime-pit debuff.
        float speed = _pilot.HasBoots ? 286f : 220f;
        bool ignoresSoak = _pilot.HasBeaconArmor;
        if (!ignoresSoak) speed *= EnemyAi.ClingSpeedFactor(_clingSlimes, 7, 0.9f);
        float cap = _slimeDebuff > 0f && !ignoresSoak ? speed * 0.5f : speed;
        _velocity.X = MathHelper.Clamp(_velocity.X, -cap, cap);

        // ---- Aim: the held move keys, snapped to 8 directions. Down only
        // aims while airborne; with no vertical key the aim follows the facing.
        bool upKey = kb.IsKeyDown(Keys.Up);
        bool downKey = kb.IsKeyDown(Keys.Down) && !onGround;
        int vertAim = upKey ? -1 : downKey ? 1 : 0;
        if (vertAim != 0 && leftKey ^ rightKey)
            _aim = new Vector2(_facing * 0.70710677f, vertAim * 0.70710677f);
        else if (vertAim != 0)
            _aim = new Vector2(0f, vertAim);
        else
            _aim = new Vector2(_facing, 0f);

        // Gravity.
        _velocity.Y += Gravity * dt;

        // Jump buffering & coyote time.
        _coyoteTimer = onGround ? CoyoteTime : MathF.Max(0f, _coyoteTimer - dt);
        _jumpBufferTimer = JustPressed(kb, Keys.Space) ? 0.12f : MathF.Max(0f, _jumpBufferTimer - dt);

        if (_jumpBufferTimer > 0f && _coyoteTimer > 0f)
        {
            // High-jump relic: apex height scales by HighJumpMul.
            _velocity.Y = -700f * (_crouching ? CrouchJumpScale : 1f)
                * (_pilot.HasHighJump ? MathF.Sqrt(HighJumpMul) : 1f);
            _isJumping = true;
            _jumpBufferTimer = 0f;
            _coyoteTimer = 0f;
        }

        // Variable jump height cut on early release.
        if (JustReleased(kb, Keys.Space) && _isJumping && _velocity.Y < 0f)
        {
            _velocity.Y *= 0.2f;
            _isJumping = false;
        }
        if (_velocity.Y >= 0f) _isJumping = false;

        // Crouch & forced-squat state (hero is 96 px tall).
        if (JustPressed(kb, Keys.Down) && onGround) _crouching = true;
        if (JustPressed(kb, Keys.Up)) _crouching = false;

        var standCheck = new RectF(_player.X, _player.Bottom - 96f, _player.W, 96f);
        var crouchCheck = new RectF(_player.X, _player.Bottom - 48f, _player.W, 48f);
        bool standBlocked = OverheadBlocked(standCheck);
        _forcedSquat = onGround && standBlocked && !OverheadBlocked(crouchCheck);

        // Resizing keeps the feet where they are.
        float targetH = _crouching || _forcedSquat ? 48f : 96f;
        if (targetH > _player.H && standBlocked)
        {
            _crouching = true;
            targetH = _player.H; // hold the current height until there's room
        }
        if (targetH != _player.H)
        {
            float foot = _player.Bottom;
            _player.H = targetH;
            _player.Y = foot - targetH;
        }

        // Doors and movers advance before the hero moves.
        UpdateDoors(dt);
        UpdateMovers(dt);

        MoveAndCollideX(_velocity.X * dt);
        MoveAndCollideY(_velocity.Y * dt);

        // Crushed by moving solids, or pinned under a low ceiling while on the
        // ground: one hit per crush, respecting invulnerability.
        var crushCheck = new RectF(_player.X, _player.Bottom - 48f, _player.W, 48f);
        bool crushing = Collision.IsCrushed(_player, BuildSurfaces(Solid.MoveY), RoomH, 1.5f)
            || (IsOnGround() && OverheadBlocked(crushCheck));
        if (crushing && !_beingCrushed && _invulnTimer <= 0f)
        {
            _health -= 1;
            _invulnTimer = 1f;
            if (_health <= 0) BeginDeath();
        }
        _beingCrushed = crushing;

        // Slime pits: full soak — cling slimes peel off one every 0.2s.
        bool soaking = false;
        foreach (var p in _pits)
            if (_player.Intersects(p)) { soaking = true; break; }
        if (soaking)
        {
            _slimeDebuff = 30f;
            if (_clingSlimes > 0)
            {
                _clingPeelTimer -= dt;
                if (_clingPeelTimer <= 0f)
                {
                    _clingSlimes--;
                    _clingPeelTimer = 0.2f;
                }
            }
        }
        else
        {
            _clingPeelTimer = 0f;
        }

        // Black floor: in a dark arena, reaching it is death.
        if (_darkArena && !_cutsceneLock && _planetPhase == PlanetPhase.Active
            && HeroOnBlackFloor())
            BeginDeath();

        // Lava pits: standing in one burns (fire armor immune).
        bool burning = false;
        if (!_pilot.HasFireArmor)
            foreach (var l in _lavaPits)
                if (_player.Intersects(l)) { burning = true; break; }
        if (burning)
        {
            _burnTick -= dt;
            if (_burnTick <= 0f)
            {
                _burnTick = 0.6f;
                if (_invulnTimer <= 0f)
                {
                    _health -= 1;
                    _invulnTimer = 1f;
                    if (_health <= 0) BeginDeath();
                }
            }
        }
        else
        {
            _burnTick = 0f;
        }

        // Boss arenas: once the hero's center is past the trigger, a column
        // seals the arena. It drops in over BossColumnDropTime and, once set
        // raising, retracts and clears.
        float hc = _player.X + _player.W / 2f;
        bool pastTrigger = _bossTriggerEast ? hc > _bossTriggerX : hc < _bossTriggerX;
        if ((_bossBody != null || _fireGatePending) && !_bossLocked && pastTrigger)
        {
            _bossLocked = true;
            _bossColumn = new RectF(_bossColumnX, 0f, 48f, RoomH);
        }
        if (_bossColumn.HasValue)
        {
            if (_bossColumnRaising)
            {
                _bossColumnDrop -= dt / BossColumnDropTime;
                if (_bossColumnDrop <= 0f)
                {
                    _bossColumn = null; // cleared
                    _bossColumnRaising = false;
                    _bossColumnDrop = 0f;
                }
            }
            else if (_bossColumnDrop < 1f)
                _bossColumnDrop = MathF.Min(1f, _bossColumnDrop + dt / BossColumnDropTime);
        }

        // Fire gate: the fire snake appears once the column is fully down.
        if (_fireGatePending && _bossColumnDrop >= 1f)
        {
            AddFireSnake(_fireSnakeX, _fireSnakeY);
            _fireGatePending = false;
        }

        // Doors and portals.
        CheckPortals(kb);

        // Rapid-fire cooldown.
        if (_fireTimer > 0f) _fireTimer -= dt;

        // Shooting: X press; the rapid-fire gun fires while X is held.
        var gun = _pilot.EquippedGun;
        bool emberGun = gun == Good.GunEmberCannon;   // one shot on field
        bool rapidGun = gun == Good.GunRapidFire;     // held, on a cooldown
        bool fire;
        if (emberGun) fire = JustPressed(kb, Keys.X) && !_bullets.Exists(b => b.Ember);
        else if (rapidGun) fire = kb.IsKeyDown(Keys.X) && _fireTimer <= 0f;
        else fire = JustPressed(kb, Keys.X);
        if (fire && _bullets.Count < 3)
        {
            var tip = BarrelTip();
            if (emberGun)
            {
                // Ember Cannon: a 12px coal at fireball speed, exactly one on field.
                _bullets.Add(new Bullet
                {
                    Rect = RectF.FromCenter(tip.X, tip.Y, 12f, 12f),
                    Velocity = _aim * FireballSpeed,
                    MaxRange = EmberBulletRange,
                    Damage = 2,
                    Ember = true,
                });
            }
            else
            {
                _bullets.Add(new Bullet
                {
                    Rect = RectF.FromCenter(tip.X, tip.Y, 7f, 7f),
                    Velocity = _aim * 600f,
                    MaxRange = (_aim.Y > 0.2f ? DownBulletRange : 200f) * RangeMul(),
                    Damage = ShotDamage(),
                });
                if (rapidGun) _fireTimer = 0.12f;
            }
        }

        UpdateSpawns();

        // ---- Hazards. ----
        UpdateWallPipes(dt);
        UpdateFireDroppers(dt);
        UpdateFireBoulders(dt);
        UpdateFireVents(dt);

        // ---- Enemy update (runs only in the active phase). ----
        foreach (var e in _enemies)
        {
            if (e.HitFlash > 0f) e.HitFlash -= dt;
            if (e.Route != null) { UpdateInTube(e, dt); continue; } // tube transit

            if (e.TubeCooldown > 0f) e.TubeCooldown -= dt;
            else if ((e.Kind == EnemyKind.Lurker || e.Kind == EnemyKind.Skitter) && TryEnterTube(e))
                continue;

            if (e.Kind == EnemyKind.Boss) { UpdateBoss(e, dt); continue; }
            if (e.Kind == EnemyKind.Skitter) { UpdateSkitter(e, dt); continue; }
            if (e.Kind == EnemyKind.Emberfang) { UpdateEmberfang(e, dt); continue; }
            if (e.Kind == EnemyKind.Popper) { UpdatePopper(e, dt); continue; }
            if (e.Kind == EnemyKind.Creeper) { UpdateCreeper(e, dt); continue; }
            if (e.Kind == EnemyKind.Blob) { UpdateBlob(e, dt); continue; }
            if (e.Kind == EnemyKind.Flicker) { UpdateFlicker(e, dt); continue; }
            if (e.Kind == EnemyKind.Scorcher) { UpdateScorcher(e, dt); continue; }
            if (e.Kind == EnemyKind.FireSnake) { UpdateFireSnake(e, dt); continue; }
            if (e.Kind == EnemyKind.FireSpider) { UpdateFireSpider(e, dt); continue; }
            switch (e.State)
            {
                case EnemyState.Paused:
                    e.PauseTimer -= dt;
                    if (e.PauseTimer <= 0f)
                    {
                        e.VelocityX = (_rng.NextDouble() < 0.5 ? -1f : 1f) * 60f;
                        e.State = EnemyState.Walking;
                    }
                    break;

                case EnemyState.Walking:
                    e.VelocityY = MathF.Min(e.VelocityY + 1200f * dt, EnemyMaxFall);
                    MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt);

                    float ewx = e.VelocityX >= 0f ? 1f : -1f;
                    // Hitting a wall clears a leftover tube hop.
                    if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt))
                    {
                        e.TubeJump = false;
                        e.VelocityX = -ewx * 60f;
                    }
                    else if (!GroundAhead(e))
                    {
                        if (e.BossAdd)
                        {
                            // Boss adds never step off a ledge.
                            e.VelocityX = -ewx * 60f;
                        }
                        else if (e.TubeJump || EnemyAi.FallAtLedge(_rng.NextDouble()))
                        {
                            e.TubeJump = false;
                            e.State = EnemyState.Falling;
                            e.FallFromY = e.Rect.Y;
                        }
                        else
                            e.VelocityX = -ewx * 60f;
                    }
                    break;

                case EnemyState.Falling:
                    float fwx = e.VelocityX >= 0f ? 1f : -1f;
                    if (MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt))
                        e.VelocityX = -fwx * 60f;

                    e.VelocityY = MathF.Min(e.VelocityY + 1200f * dt, EnemyMaxFall);
                    if (MoveCollideY(ref e.Rect, ref e.VelocityY, e.VelocityY * dt) && e.Rect.Y > e.FallFromY + 1f)
                    {
                        // Tube hoppers land and keep walking.
                        if (e.TubeJump)
                        {
                            e.VelocityX = (e.VelocityX >= 0f ? 1f : -1f) * 60f;
                            e.State = EnemyState.Walking;
                        }
                        else
                        {
                            e.State = EnemyState.Paused;
                            e.PauseTimer = 1f;
                        }
                    }
                    break;
            }
        }

        // Escaped birds leave play for good.
        if (_escapedBirds.Count > 0)
        {
            foreach (var e in _escapedBirds) _enemies.Remove(e);
            _escapedBirds.Clear();
        }

        // Slime rain: eight blobs across the boss's rain span, plus skitter
        // and lurker adds while under their caps.
        if (_slimeSpawnPending && _bossBody != null)
        {
            _slimeSpawnPending = false;
            if (_bigSlimes.Count < SlimeRainCap)
            {
                var (topX, botX) = BossRainSpan();
                for (int i = 0; i < 8; i++)
                    SpawnRainBlob(topX + (botX - topX) * (i + 0.5f) / 8f);
            }
            if (LiveBossAdds() < 8)
            {
                for (int i = 0; i < 2; i++)
                    SpawnBossAdd(_bossBody, EnemyKind.Skitter, PurpleAdd);
                for (int i = 0; i < 2; i++)
                    SpawnBossAdd(_bossBody, EnemyKind.Lurker, YellowAdd);
            }
        }

        // Landed blobs leave play.
        foreach (var w in _landedBlobs)
        {
            if (w.BossAdd) _boss?.OnAddKilled();
            _enemies.Remove(w);
            _blobDrippers.Remove(w);
        }
        _landedBlobs.Clear();

        // Drippers: one blob on a 5s timer.
        foreach (var dr in _drippers)
        {
            dr.Timer -= dt;
            if (EnemyAi.DripperReady(dr.Timer, dr.ChildrenAlive))
            {
                var e = new Enemy
                {
                    Kind = EnemyKind.Blob,
                    State = EnemyState.Falling,
                    Rect = new RectF(dr.X - 13f, dr.MouthY, 26f, 26f),
                    Health = 1,
                    FallFromY = dr.MouthY,
                };
                _blobDrippers[e] = dr;
                dr.ChildrenAlive = 1;
                dr.Timer = 5f;
                _enemies.Add(e);
            }
        }

        // Little slimes: contact makes them cling (cap 7); the rest wander until they expire.
        for (int li = _littleSlimes.Count - 1; li >= 0; li--)
        {
            var ls = _littleSlimes[li];
            if (_clingSlimes < 7 && _player.Intersects(ls.Rect))
            {
                // Sticky on contact: one more cling slime (the clinging debuff
                // is the slowdown itself — see the speed cap above).
                ls.Owner.ChildrenAlive--;
                _littleSlimes.RemoveAt(li);
                _clingSlimes++;
                continue;
            }
            ls.Life -= dt;
            if (ls.Life <= 0f) { ls.Owner.ChildrenAlive--; _littleSlimes.RemoveAt(li); continue; }
            ls.VY = MathF.Min(ls.VY + 1200f * dt, EnemyMaxFall);
            MoveCollideY(ref ls.Rect, ref ls.VY, ls.VY * dt);
            ls.DirTimer -= dt;
            if (ls.DirTimer <= 0f)
            {
                ls.VX = EnemyAi.WanderStep(_rng.NextDouble()) * 40f;
                ls.DirTimer = 0.5f;
            }
            float lsWx = ls.VX >= 0f ? 1f : -1f;
            if (MoveCollideX(ref ls.Rect, ref ls.VX, ls.VX * dt))
                ls.VX = -lsWx * 40f;
        }

        // Big slimes: fall, wander, burst into little slimes on contact.
        for (int i = _bigSlimes.Count - 1; i >= 0; i--)
        {
            var big = _bigSlimes[i];
            big.VY = MathF.Min(big.VY + 1200f * dt, EnemyMaxFall);
            MoveCollideY(ref big.Rect, ref big.VY, big.VY * dt);
            big.DirTimer -= dt;
            if (big.DirTimer <= 0f)
            {
                big.VX = EnemyAi.WanderStep(_rng.NextDouble()) * BigSlimeSpeed;
                big.DirTimer = 0.6f;
            }
            float bigWx = big.VX >= 0f ? 1f : -1f;
            if (MoveCollideX(ref big.Rect, ref big.VX, big.VX * dt))
                big.VX = -bigWx * BigSlimeSpeed;
            if (_player.Intersects(big.Rect))
            {
                if (_invulnTimer <= 0f)
                {
                    _health--;
                    _invulnTimer = 1f;
                    int dir = _player.X + _player.W / 2f < big.Rect.X + big.Rect.W / 2f ? -1 : 1;
                    _velocity.X = dir * 240f;
                    _velocity.Y = -320f;
                    _isJumping = false;
                    if (_health <= 0) BeginDeath();
                }
                SpawnLittleSlimesAt(big.Rect.X + big.Rect.W / 2f, big.Rect.Y + big.Rect.H / 2f, big.Owner, 5);
                big.Owner.ChildrenAlive += 4;
                _bigSlimes.RemoveAt(i);
            }
        }

        if (_boss != null && _boss.ConsumePendingWave())
        {
            ThrowWave(_bossBody, _bossKind == BossKind.Popper ? EnemyKind.Popper : EnemyKind.Blob);
            if (_boss.IsDead) RemoveBossBody();
        }

        // ---- Contact damage. ----
        if (_invulnTimer <= 0f)
        {
            foreach (var e in _enemies)
            {
                // Blobs and enemies in tubes don't hurt on contact.
                if (e.Kind == EnemyKind.Blob || e.Route != null) continue;
                if (e.Kind == EnemyKind.FireSpider && (_spiderStage != SpiderStage.DarkFight || _spiderThrow || _spiderMoving)) continue;
                if (e == _bossBody && (_boss?.IsImmune == true || _bossKind == BossKind.Slime)) continue;

                if (_player.Intersects(e.Rect)
                    || (e.Kind == EnemyKind.FireSpider && HeroTouchingSpiderLegs(e)))
                {
                    _health--;
                    _invulnTimer = 1f;
                    // Knock the hero away from the enemy.
                    int dir = _player.X + _player.W / 2f < e.Rect.X + e.Rect.W / 2f ? -1 : 1;
                    _velocity.X = dir * 240f;
                    _velocity.Y = -320f;
                    _isJumping = false;
                    if (_health <= 0) BeginDeath();
                    break;
                }
            }
        }

        // ---- Bullets: travel, range cap, walls, enemy hit. ----
        for (int i = _bullets.Count - 1; i >= 0; i--)
        {
            var bullet = _bullets[i];
            var step = bullet.Velocity * dt;
            bullet.Rect.X += step.X;
            bullet.Rect.Y += step.Y;
            bullet.Traveled += step.Length();

            if (bullet.Traveled >= bullet.MaxRange) { _bullets.RemoveAt(i); continue; }
            if (BulletBlocked(bullet.Rect)) { _bullets.RemoveAt(i); continue; }

            for (int j = _enemies.Count - 1; j >= 0; j--)
            {
                // Enemies in tubes and staring enemies let shots pass.
                if (_enemies[j].Route == null && !_enemies[j].Stare && bullet.Rect.Intersects(_enemies[j].Rect))
                {
                    if (_enemies[j].Kind == EnemyKind.Boss)
                    {
                        if (_bossKind == BossKind.Slime)
                        {
                            _bullets.RemoveAt(i);
                            _enemies[j].HitFlash = HitFlashTime;
                            if (--_slimeBossHp <= 0) RemoveBossBody();
                            break;
                        }
                        if (_boss?.IsImmune == true)
                            continue; // immune: the shot passes through
                        _bullets.RemoveAt(i);
                        _boss?.Hit();
                        _enemies[j].HitFlash = HitFlashTime;
                        break;
                    }
                    if (_enemies[j].Kind == EnemyKind.FireSnake)
                    {
                        if (_enemies[j].SnakeRise < 0.5f) continue; // only once at least half risen
                        _bullets.RemoveAt(i);
                        _enemies[j].Health--;
                        _enemies[j].HitFlash = HitFlashTime;
                        if (_enemies[j].Health <= 0) KillFireSnake(_enemies[j]);
                        break;
                    }
                    if (_enemies[j].Kind == EnemyKind.FireSpider)
                    {
                        if (_spiderStage != SpiderStage.DarkFight) continue;
                        _bullets.RemoveAt(i);
                        _enemies[j].Health--;
                        _enemies[j].HitFlash = HitFlashTime;
                        if (_enemies[j].Health <= 0) KillSpider();
                        break;
                    }
                    _enemies[j].Health -= _bullets[i].Damage;
                    _bullets.RemoveAt(i);
                    _enemies[j].HitFlash = HitFlashTime;
                    if (_enemies[j].Health <= 0) KillEnemy(j);
                    break;
                }
            }
            if (i >= _bullets.Count || _bullets[i] != bullet) continue;

            // Little slimes die to a hit.
            for (int j = _littleSlimes.Count - 1; j >= 0; j--)
            {
                if (bullet.Rect.Intersects(_littleSlimes[j].Rect))
                {
                    _littleSlimes[j].Owner.ChildrenAlive--;
                    _littleSlimes.RemoveAt(j);
                    _bullets.RemoveAt(i);
                    break;
                }
            }
            if (i >= _bullets.Count || _bullets[i] != bullet) continue;
            for (int j = _bigSlimes.Count - 1; j >= 0; j--)
            {
                if (bullet.Rect.Intersects(_bigSlimes[j].Rect))
                {
                    var big = _bigSlimes[j];
                    big.Owner.ChildrenAlive--;
                    // Big slimes may leave a drop on the ground.
                    var dropGood = DropTable.RollSlime(_rng.NextDouble());
                    if (dropGood is { } drop)
                        _groundItems.Add(new GroundItem
                        {
                            Good = drop,
                            X = big.Rect.X + big.Rect.W / 2f,
                            Y = big.Rect.Y + big.Rect.H / 2f,
                            Life = 10f,
                        });
                    _bigSlimes.RemoveAt(j);
                    _bullets.RemoveAt(i);
                    break;
                }
            }
        }

        // ---- Fireballs: travel, range cap, walls, hero hit. Fire armor
        // absorbs them; otherwise a hit hurts and knocks the hero back.
        for (int i = _fireballs.Count - 1; i >= 0; i--)
        {
            var fb = _fireballs[i];
            var step = fb.Velocity * dt;
            fb.Rect.X += step.X;
            fb.Rect.Y += step.Y;
            fb.Traveled += step.Length();
            if (fb.Traveled >= fb.MaxRange) { _fireballs.RemoveAt(i); continue; }
            if (BulletBlocked(fb.Rect)) { _fireballs.RemoveAt(i); continue; }
            if (_player.Intersects(fb.Rect))
            {
                if (_pilot.HasFireArmor)
                    _fireballs.RemoveAt(i); // the armor eats them
                else if (_invulnTimer <= 0f)
                {
                    _health--;
                    _invulnTimer = 1f;
                    int dir = _player.X + _player.W / 2f < fb.Rect.X + fb.Rect.W / 2f ? -1 : 1;
                    _velocity.X = dir * 240f;
                    _velocity.Y = -320f;
                    _isJumping = false;
                    _fireballs.RemoveAt(i);
                    if (_health <= 0) BeginDeath();
                }
            }
        }

        // ---- Pickups. ----
        for (int i = _groundItems.Count - 1; i >= 0; i--)
        {
            var dropped = _groundItems[i];
            dropped.Bob += dt * 3f;
            if (!dropped.Prize)
            {
                dropped.Life -= dt;
                if (dropped.Life <= 0f) { _groundItems.RemoveAt(i); continue; }
            }
            if (_player.Intersects(GroundItemRect(dropped)) && TryCollect(dropped))
            {
                _groundItems.RemoveAt(i);
                // Collecting the prize starts the spider's emergence.
                if (dropped.Prize && _spiderRoom && _spiderStage == SpiderStage.AwaitPickup)
                    BeginSpiderEmerge();
            }
        }
        if (_receivedTimer > 0f) _receivedTimer -= dt;

        // ---- Hero animation. ----
        HeroSprite.State st;
        if (_crouching || _forcedSquat) st = HeroSprite.State.Crouch;
        else if (!IsOnGround()) st = _velocity.Y < 0f ? HeroSprite.State.Jump : HeroSprite.State.Fall;
        else if (MathF.Abs(_velocity.X) > 10f) st = HeroSprite.State.Run;
        else st = HeroSprite.State.Idle;
        _hero.Set(st);
        _hero.SetAim(AimPoseFor(_aim));
        _hero.Update(dt);

        _prevKeyboard = kb;
        base.Update(gameTime);
    }

    // ---------- Esc backout: each top-level screen backs out one step. ----------
    // Whatever sits on top — a panel, a menu overlay — still gets Esc first,
    // inside the screen's own Update. Otherwise construction and the shmup
    // return to the cockpit, the merchant asks to leave, the planet pauses,
    // and any other screen raises the quit prompt.
    private bool SceneOverlayOpen() => _scene switch
    {
        Scene.Cockpit => _cockpit.AnyPanelOpen,
        Scene.Merchant => _merchant.AnyPanelOpen,
        Scene.Construction => _construction.BuildMenuOpen,
        Scene.Planet => _surfaceInv.IsOpen || _planetPhase != PlanetPhase.Active || _fadeDir != 0,
        _ => false,
    };

    private void OpenTopLevelBackout()
    {
        switch (_scene)
        {
            case Scene.Construction: _scene = Scene.Cockpit; break;
            case Scene.Merchant: _merchant.RequestLeave(); break;
            case Scene.Planet: _paused = true; break;
            case Scene.Shmup: _scene = Scene.Cockpit; break;
            default: _quitPrompt = true; break;
        }
    }
}
