using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scroller;

public partial class Game1 : Game
{
    // ── Creepers: walk the outline of their host block ─────────────────
    void UpdateCreeper(Enemy e, float dt)
    {
        if (e.PauseTimer > 0f)
        {
            e.PauseTimer -= dt;
            return;
        }
        // Every 10-15s a creeper turns round on its block.
        e.DirTimer -= dt;
        if (e.DirTimer <= 0f)
        {
            e.Spin = -e.Spin;
            e.DirTimer = 10f + (float)_rng.NextDouble() * 5f;
        }

        var before = e.Surface;
        var beforePos = new Vector2(e.Rect.X + e.Rect.W / 2f, e.Rect.Y + e.Rect.H / 2f);
        float step = CreeperSpeed * dt;
        RectF host = e.Host;
        float w = e.Rect.W, h = e.Rect.H;
        bool cw = e.Spin >= 0;

        switch (e.Surface)
        {
            case Surface.Floor:
                e.Rect.Y = host.Y - h;
                e.VelocityX = cw ? 1f : -1f;
                e.Rect.X += cw ? step : -step;
                if (cw && e.Rect.Right >= host.Right)
                {
                    if (!CreeperTryTurn(e, Surface.LeftWall, host.Right, host.Y))
                    {
                        e.Rect.X = host.Right - w;
                        e.Spin = -e.Spin;
                    }
                }
                else if (!cw && e.Rect.X <= host.X && !CreeperTryTurn(e, Surface.RightWall, host.X - w, host.Y))
                {
                    e.Rect.X = host.X;
                    e.Spin = -e.Spin;
                }
                break;
            case Surface.LeftWall:
                e.Rect.X = host.Right;
                e.Rect.Y += cw ? step : -step;
                if (cw && e.Rect.Bottom >= host.Bottom)
                {
                    if (!CreeperTryTurn(e, Surface.Ceiling, host.Right - w, host.Bottom))
                    {
                        e.Rect.Y = host.Bottom - h;
                        e.Spin = -e.Spin;
                    }
                }
                else if (!cw && e.Rect.Y <= host.Y && !CreeperTryTurn(e, Surface.Floor, host.Right - w, host.Y - h))
                {
                    e.Rect.Y = host.Y;
                    e.Spin = -e.Spin;
                }
                break;
            case Surface.Ceiling:
                e.Rect.Y = host.Bottom;
                e.VelocityX = cw ? -1f : 1f;
                e.Rect.X += cw ? -step : step;
                if (cw && e.Rect.X <= host.X)
                {
                    if (!CreeperTryTurn(e, Surface.RightWall, host.X - w, host.Bottom - h))
                    {
                        e.Rect.X = host.X;
                        e.Spin = -e.Spin;
                    }
                }
                else if (!cw && e.Rect.Right >= host.Right && !CreeperTryTurn(e, Surface.LeftWall, host.Right, host.Bottom - h))
                {
                    e.Rect.X = host.Right - w;
                    e.Spin = -e.Spin;
                }
                break;
            case Surface.RightWall:
                e.Rect.X = host.X - w;
                e.Rect.Y += cw ? -step : step;
                if (cw && e.Rect.Y <= host.Y)
                {
                    if (!CreeperTryTurn(e, Surface.Floor, host.X, host.Y - h))
                    {
                        e.Rect.Y = host.Y;
                        e.Spin = -e.Spin;
                    }
                }
                else if (!cw && e.Rect.Bottom >= host.Bottom && !CreeperTryTurn(e, Surface.Ceiling, host.X, host.Bottom))
                {
                    e.Rect.Y = host.Bottom - h;
                    e.Spin = -e.Spin;
                }
                break;
        }

        // Rounded a corner: remember where from, for the eased turn, and hold still a moment.
        if (e.Surface != before)
        {
            e.TurnFromPos = beforePos;
            e.TurnFromAng = e.SpinAngle;
            e.SpinAngle += cw ? MathF.PI / 2f : -MathF.PI / 2f;
            e.PauseTimer = 0.35f;
        }
    }

    /// <summary>Move a creeper round a corner onto <paramref name="next"/>, unless the new spot
    /// leaves the room or runs into a platform.</summary>
    bool CreeperTryTurn(Enemy e, Surface next, float nx, float ny)
    {
        var to = new RectF(nx, ny, e.Rect.W, e.Rect.H);
        if (to.X < 0f || to.Right > RoomW || to.Y < 0f || to.Bottom > RoomH) return false;
        foreach (var p in _platforms)
            if (to.Intersects(p)) return false;
        e.Rect.X = nx;
        e.Rect.Y = ny;
        e.Surface = next;
        return true;
    }

    // ── Skitters: crawl, drop, land on whatever they meet ───────────────
    void UpdateSkitter(Enemy e, float dt)
    {
        switch (e.State)
        {
            case EnemyState.Paused:
                e.PauseTimer -= dt;
                if (e.PauseTimer <= 0f)
                {
                    e.VelocityX = 0f;
                    e.VelocityY = 60f;
                    e.State = EnemyState.Falling;
                }
                break;
            case EnemyState.Walking:
                SkitterCrawl(e, dt);
                break;
            case EnemyState.Falling:
                SkitterAirborne(e, dt);
                break;
        }
        EaseCrawlerDraw(e, dt);
    }

    /// <summary>Ease the drawn position and angle toward the real ones; snap on the first frame
    /// or after a jump of more than 120px.</summary>
    void EaseCrawlerDraw(Enemy e, float dt)
    {
        var target = new Vector2(e.Rect.X + e.Rect.W / 2f, e.Rect.Y + e.Rect.H / 2f);
        if (!e.DrawReady || Vector2.DistanceSquared(target, e.DrawPos) > 120f * 120f)
        {
            e.DrawPos = target;
            e.DrawAngle = e.SpinAngle;
            e.DrawReady = true;
            return;
        }
        float t = MathF.Min(1f, 20f * dt);
        e.DrawPos = Vector2.Lerp(e.DrawPos, target, t);
        e.DrawAngle = MathHelper.Lerp(e.DrawAngle, e.SpinAngle, t);
    }

    void SkitterCrawl(Enemy e, float dt)
    {
        float step = 60f * dt;
        e.CrawlLeft -= step;
        if (e.Surface == Surface.Floor || e.Surface == Surface.Ceiling)
        {
            float dir = e.VelocityX >= 0f ? 1f : -1f;
            if (MoveCollideX(ref e.Rect, ref e.VelocityX, dir * step))
            {
                // Ran into a wall: climb it from the floor, let go of it from the ceiling.
                if (e.Surface == Surface.Floor)
                {
                    var from = e.Surface;
                    e.Surface = dir > 0f ? Surface.RightWall : Surface.LeftWall;
                    e.VelocityX = 0f;
                    e.CrawlLeft = NewWallCrawl();
                    SkitterCornerTurn(e, from);
                    return;
                }
                SkitterStartDrop(e);
                return;
            }
            if (e.Surface == Surface.Floor)
            {
                float floorY = SkitterFloorY(e.Rect.X + e.Rect.W / 2f, e.Rect.Bottom);
                if (!float.IsNaN(floorY)) e.Rect.Y = floorY - e.Rect.H;
            }
            // 3px ahead: nothing more to stand on (or hang from), or tired of crawling.
            float ahead = dir > 0f ? e.Rect.Right + 3f : e.Rect.X - 3f;
            bool edge = e.Surface == Surface.Floor
                ? float.IsNaN(SkitterFloorY(ahead, e.Rect.Bottom))
                : !SkitterSolid(ahead, e.Rect.Y - 3f);
            if (edge || e.CrawlLeft <= 0f)
            {
                if (e.Surface == Surface.Floor)
                {
                    SkitterJumpOff(e);
                    return;
                }
                SkitterStartDrop(e);
                return;
            }
        }
        else
        {
            // On a wall: always climbing.
            float velY = -1f;
            MoveCollideY(ref e.Rect, ref velY, -step);
            if (velY == 0f)
            {
                var from = e.Surface;
                e.VelocityX = (e.Surface == Surface.LeftWall ? 1f : -1f) * 60f;
                e.Surface = Surface.Ceiling;
                e.CrawlLeft = NewCrawl();
                SkitterCornerTurn(e, from);
                return;
            }
            float side = e.Surface == Surface.LeftWall ? e.Rect.X - 3f : e.Rect.Right + 3f;
            if (!SkitterSolid(side, e.Rect.Y + e.Rect.H / 2f))
            {
                if (!SkitterCornerOntoTop(e))
                {
                    SkitterJumpOff(e);
                    return;
                }
            }
            else if (e.CrawlLeft <= 0f)
            {
                SkitterJumpOff(e);
            }
        }
    }

    /// <summary>Climbed past the top of its wall: find the wall's top edge beside the body and
    /// step onto it as a floor.</summary>
    bool SkitterCornerOntoTop(Enemy e)
    {
        bool right = e.Surface == Surface.RightWall;
        float edgeX = right ? e.Rect.Right : e.Rect.X;
        float probeX = right ? edgeX + 3f : edgeX - 3f;
        for (float y = e.Rect.Y - 2f; y <= e.Rect.Bottom; y += 2f)
        {
            if (SkitterSolid(probeX, y))
            {
                var from = e.Surface;
                e.Rect.Y = y - e.Rect.H;
                e.Rect.X = right ? edgeX : edgeX - e.Rect.W;
                e.Surface = Surface.Floor;
                e.VelocityX = (right ? 1f : -1f) * 60f;
                e.CrawlLeft = NewCrawl();
                SkitterCornerTurn(e, from);
                return true;
            }
        }
        return false;
    }

    // ── Light ──────────────────────────────────────────────────────────
    void RenderLightMap()
    {
        // World-space point lights, drawn additively into the light map.
        GraphicsDevice.SetRenderTarget(_lightMap);
        GraphicsDevice.Clear(Color.Black);
        _spriteBatch.Begin(sortMode: SpriteSortMode.Deferred, blendState: BlendState.Additive,
            samplerState: SamplerState.PointClamp, transformMatrix: Matrix.CreateTranslation(-CameraLeft(), -CameraTop(), 0));
        foreach (var e in _enemies)
        {
            if (e.Route is not null) continue;
            float r = FireLightRadius(e.Kind);
            if (r <= 0f) continue;
            float flick = 0.9f + 0.1f * MathF.Sin(_clock * 8f + e.Rect.X * 0.05f);
            // Light sits low on the body, where the fire is.
            DrawLight(new Vector2(e.Rect.X + e.Rect.W / 2f, e.Rect.Y + e.Rect.H * 0.7f), r * flick, FireLightColor);
        }
        foreach (var f in _fireballs)
            DrawLight(new Vector2(f.Rect.X + f.Rect.W / 2f, f.Rect.Y + f.Rect.H / 2f), 55f, FireLightColor);
        // Lava: a row of flickering lights along the pit's surface, one at each end.
        foreach (var pit in _lavaPits)
        {
            float flick = 0.9f + 0.1f * MathF.Sin(_clock * 6f + pit.X * 0.03f);
            for (float x = pit.X; x < pit.Right; x += TubeSpeed)
                DrawLight(new Vector2(x, pit.Y), 60f * 2f * flick, LavaLightColor);
            DrawLight(new Vector2(pit.Right, pit.Y), 60f * 2f * flick, LavaLightColor);
        }
        // Hero's own light: the lamp, the flashlight with a dimmer glow, or the bare glow.
        var center = new Vector2(_player.X + _player.W / 2f, _player.Y + _player.H / 2f);
        if (_pilot.HasLamp)
            DrawLight(_lampTex, center, LampRadius, LampColor);
        else if (_pilot.HasFlashlight)
        {
            var dir = _aim.LengthSquared() > 0.0001f ? _aim : new Vector2(_facing, 0);
            dir.Normalize();
            DrawCone(BarrelTip(), dir, FlashColor);
            DrawLight(center, HeroSelfRadius * 0.85f, HeroSelfColor);
        }
        else
            DrawLight(center, HeroSelfRadius, HeroSelfColor);
        _spriteBatch.End();
        GraphicsDevice.SetRenderTarget(_screen);
    }

    void DrawLight(Vector2 c, float radius, Color color) => DrawLight(_lightTex, c, radius, color);
    void DrawLight(Texture2D tex, Vector2 c, float radius, Color color)
        => _spriteBatch.Draw(tex, new Rectangle((int)(c.X - radius), (int)(c.Y - radius),
            (int)(radius * 2), (int)(radius * 2)), color);

    /// <summary>The cone texture points right; rotate it to <paramref name="dir"/> about its
    /// left-middle point.</summary>
    void DrawCone(Vector2 origin, Vector2 dir, Color color)
        => _spriteBatch.Draw(_coneTex, origin, null, color, MathF.Atan2(dir.Y, dir.X),
            new Vector2(0f, _coneTex.Height / 2f), 1f, SpriteEffects.None, 0f);

    static float FireLightRadius(EnemyKind k) => k switch
    {
        EnemyKind.Flicker => 130f,
        EnemyKind.Scorcher => 135f,
        EnemyKind.Emberfang => 155f,
        EnemyKind.FireSnake => 200f,
        EnemyKind.FireSpider => 240f,
        _ => 0f,
    };

    /// <summary>Bake a white radial gradient: full out to coreFrac*r, then a smoothstep
    /// falloff to zero at the edge.</summary>
    Texture2D BakeRadialLight(int d, float coreFrac)
    {
        var c = new Microsoft.Xna.Framework.Color[d * d];
        float half = d / 2f;
        for (int y = 0; y < d; y++)
            for (int x = 0; x < d; x++)
            {
                float dx = x - half + 0.5f, dy = y - half + 0.5f;
                float t = MathF.Sqrt(dx * dx + dy * dy) / half;
                float a = t <= coreFrac ? 1f
                    : MathHelper.Clamp((1f - t) / (1f - coreFrac + 1e-4f), 0f, 1f) is var f
                      ? f * f * (3f - 2f * f) : 0f;
                byte v = (byte)(255f * a);
                c[y * d + x] = new Microsoft.Xna.Framework.Color(v, v, v, v);
            }
        var tex = new Texture2D(GraphicsDevice, d, d);
        tex.SetData(c);
        return tex;
    }

    /// <summary>Bake a cone gradient: white pointing right, by halfAngle (radians) from the
    /// source, brightest near the source and along the axis, cut off at the cone's edge.</summary>
    Texture2D BakeCone(int w, int h, float halfAngle)
    {
        var c = new Color[w * h];
        float midY = h / 2f;
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                float dx = x, dy = y - midY;
                float dist = MathF.Sqrt(dx * dx + dy * dy);
                float ang = MathF.Atan2(MathF.Abs(dy), dx);
                float a = 0f;
                if (dist < w && ang < halfAngle)
                {
                    float near = MathHelper.Clamp((1f - dist / w) * 3f, 0f, 1f);
                    float axial = MathHelper.Clamp(1f - ang / halfAngle, 0f, 1f);
                    a = near * (0.5f + 0.5f * axial * axial);
                }
                byte v = (byte)(255f * MathHelper.Clamp(a, 0f, 1f));
                c[y * w + x] = new Color(v, v, v, v);
            }
        var tex = new Texture2D(GraphicsDevice, w, h);
        tex.SetData(c);
        return tex;
    }

    bool SkitterCeilingAbove(Enemy e)
    {
        // A 3px strip right over its head: is there anything solid to hang from?
        var above = new RectF(e.Rect.X, e.Rect.Y - 3, e.Rect.W, 3);
        foreach (var p in SolidRects(Solid.Point))
            if (above.Intersects(p)) return true;
        return false;
    }

    static float SurfaceAngle(Surface s) => s switch { Surface.Ceiling => MathF.PI, Surface.LeftWall => MathF.PI / 2f, Surface.RightWall => -MathF.PI / 2f, _ => 0f };

    /// <summary>Add the heading change between the surface a corner was rounded from and the
    /// one the body is on now.</summary>
    void SkitterCornerTurn(Enemy e, Surface from)
        => e.SpinAngle += MathHelper.WrapAngle(SurfaceAngle(e.Surface) - SurfaceAngle(from));

    /// <summary>
    /// A Skitter in the air: fall under gravity, collide, and attach to whatever floor, wall
    /// or ceiling it meets.
    /// </summary>
    void SkitterAirborne(Enemy e, float dt)
    {
        // Horizontal first, then vertical.
        float preVelX = e.VelocityX;
        bool side = MoveCollideX(ref e.Rect, ref e.VelocityX, e.VelocityX * dt);
        e.VelocityY = MathF.Min(e.VelocityY + 1200f * dt, EnemyMaxFall);
        float dy = e.VelocityY * dt;
        float preVelY = e.VelocityY;
        bool headFlat = MoveCollideY(ref e.Rect, ref e.VelocityY, dy);
        // Rising and stopped without landing: it hit something overhead.
        bool head = !headFlat && preVelY < 0f && e.VelocityY == 0f;
        // The top of the room counts as a ceiling too.
        if (e.Rect.Y < 0f)
        {
            e.Rect = new RectF(e.Rect.X, 0f, e.Rect.W, e.Rect.H);
            if (e.VelocityY < 0f) e.VelocityY = 0f;
            head = true;
        }
        var attached = EnemyAi.SkitterAttach(side && preVelX < 0, side && preVelX > 0,
            headFlat, head, preVelX, preVelY);
        // Only an Emberfang hangs from a ceiling with nothing solid right above its head.
        if (attached.HasValue && attached == Surface.Ceiling && e.Kind != EnemyKind.Emberfang
            && !SkitterCeilingAbove(e))
            attached = null;
        if (attached is Surface s)
        {
            e.Surface = s;
            e.SpinAngle = SurfaceAngle(s);
            e.VelocityY = 0f;
            if (e.Kind == EnemyKind.Emberfang)
            {
                e.VelocityX = 0f;
                e.PauseTimer = 0.6f;
                e.State = EnemyState.Paused;
            }
            else
            {
                e.VelocityX = s is Surface.Floor or Surface.Ceiling
                    ? (_rng.NextDouble() < 0.5 ? -1f : 1f) * 60f : 0f;
                e.CrawlLeft = NewCrawl(s);
                e.State = EnemyState.Walking;
            }
        }
    }

    void UpdateEmberfang(Enemy e, float dt)
    {
        switch (e.State)
        {
            case EnemyState.Falling:
                SkitterAirborne(e, dt);
                break;
            case EnemyState.Paused:
                // Hangs still where it landed, then leaps.
                e.PauseTimer -= dt;
                if (e.PauseTimer <= 0f) EmberfangLeap(e);
                break;
        }
        EaseCrawlerDraw(e, dt);
    }

    /// <summary>
    /// The Emberfang leaps off the surface it clings to — along a wall toward the hero's
    /// height, down off a ceiling, up off a floor — drifting sideways toward the hero.
    /// Landing on a surface ends the leap.
    /// </summary>
    void EmberfangLeap(Enemy e)
    {
        float ex = e.Rect.X + e.Rect.W / 2f, ey = e.Rect.Y + e.Rect.H / 2f;
        float sx = _player.X + _player.W / 2f, sy = _player.Y + _player.H / 2f;
        const float away = 200f;
        float vy = 420f + (float)_rng.NextDouble() * 340f;
        switch (e.Surface)
        {
            case Surface.LeftWall: e.VelocityX = away; e.VelocityY = (sy >= ey ? 1f : -1f) * vy; break;
            case Surface.RightWall: e.VelocityX = -away; e.VelocityY = (sy >= ey ? 1f : -1f) * vy; break;
            case Surface.Ceiling: e.VelocityX = (sx >= ex ? 1f : -1f) * away; e.VelocityY = vy; break;
            default: e.VelocityX = (sx >= ex ? 1f : -1f) * away; e.VelocityY = -vy; break;
        }
        e.SpinAngle = 0f;
        // Each leap is its own fall, measured from here.
        e.FallFromY = e.Rect.Y;
        e.State = EnemyState.Falling;
    }

    // ── Room-derived geometry ───────────────────────────────────────────
    void BuildBorders()
    {
        _borders.Clear(); _chimneyWalls.Clear(); _sideWalls.Clear(); _wallLedges.Clear();
        if (_room is null) return;

        // Ceiling: gaps cut to each top opening's exact width, with a wall either side of
        // each gap reaching up out of the room.
        if (_room.Portals.Any(p => p.Edge == PortalEdge.Top))
        {
            var cursor = 0f;
            foreach (var p in _room.Portals.Where(p => p.Edge == PortalEdge.Top).OrderBy(p => p.At))
            {
                if (p.At > cursor) _borders.Add(new RectF(cursor, 0, p.At - cursor, 8));
                cursor = p.At + p.Size;
                if (p.At > 0) _chimneyWalls.Add(new RectF(p.At - 8f, -400f, 8, 408));
                if (p.At + p.Size < RoomW) _chimneyWalls.Add(new RectF(p.At + p.Size, -400f, 8, 408));
            }
            if (cursor < RoomW) _borders.Add(new RectF(cursor, 0, RoomW - cursor, 8));
        }

        // Sides: wall pieces between the openings on each edge.
        AddWallBorder(PortalEdge.Left);
        AddWallBorder(PortalEdge.Right);

        // Small-cave ledges: thin horizontal shelves jutting out from a side wall.
        foreach (var l in _room.WallLedges)
            _wallLedges.Add(new RectF(l.Left ? 0 : RoomW - l.Depth, l.Y, l.Depth, l.Thick));

        // Re-bake the facing rock texture wide enough for this room's deepest wall piece.
        float maxWall = 60f;
        foreach (var s in _sideWalls) maxWall = MathF.Max(maxWall, s.W);
        foreach (var l in _wallLedges) maxWall = MathF.Max(maxWall, l.W);
        _wallTex?.Dispose();
        _wallTex = BakeTerrainTexture(_groundColor, (int)maxWall, RoomH, _planetSeed + _room.Id * 5501 + 409);
    }

    /// <summary>
    /// Cut the side wall of <paramref name="edge"/> into pieces between its openings (with
    /// 20px clear below each). Pieces are 46-85px tall and 26-59px deep, seeded per room;
    /// pieces within <see cref="DownBulletRange"/> of an opening stay at the minimum depth.
    /// </summary>
    void AddWallBorder(PortalEdge edge)
    {
        bool left = edge == PortalEdge.Left;
        var mouths = _room.Portals.Where(p => p.Edge == edge)
            .Select(p => (p.At, p.At + p.Size)).ToList();
        var reaching = new List<(float Top, float Bottom)>();
        float cursor = 0f;
        foreach (var p in _room.Portals.Where(p => p.Edge == edge).OrderBy(p => p.At))
        {
            if (p.At > cursor) reaching.Add((cursor, p.At));
            cursor = p.At + p.Size + 20f;
        }
        if (cursor < RoomH) reaching.Add((cursor, RoomH));

        foreach (var (a, b) in reaching)
        {
            var rng = new Random(_planetSeed + _room.Id * 5501 + (int)a * 131 + (left ? 7 : 13));
            for (float y = a; y < b - 1f;)
            {
                float h = MathF.Min(b - y, 46f + rng.Next(0, 40));
                float w = 26f + rng.Next(0, 34);
                foreach (var (top, bottom) in mouths)
                    if (y + h > top - DownBulletRange && y < bottom + DownBulletRange) { w = 26f; break; }
                float x = left ? 0 : RoomW - w;
                _sideWalls.Add(new RectF(x, y, w, h));
                y += h;
            }
        }
    }

    /// <summary>
    /// Collision set for one axis of movement: platforms, tube, borders, walls, ledges, the ship
    /// when solid, the boss's column once it has dropped, and the room's door pieces — the
    /// walls left out of move-Y, the floors left out of move-X — plus the floating land masses.
    /// </summary>
    List<Collision.Surface> BuildSurfaces(Solid use)
    {
        _surfaces.Clear();
        foreach (var p in _platforms) _surfaces.Add(Collision.Surface.Barrier(p));
        foreach (var r in _tubeSolids) _surfaces.Add(Collision.Surface.Barrier(r));
        foreach (var r in _borders) _surfaces.Add(Collision.Surface.Barrier(r));
        foreach (var r in _chimneyWalls) _surfaces.Add(Collision.Surface.Barrier(r));
        foreach (var r in _sideWalls) _surfaces.Add(Collision.Surface.Barrier(r));
        foreach (var r in _wallLedges) _surfaces.Add(Collision.Surface.Barrier(r));
        if (ShipSolid()) _surfaces.Add(Collision.Surface.Barrier(_ship));
        if (_bossColumn is RectF bc && _bossColumnDrop >= 1f) _surfaces.Add(Collision.Surface.Barrier(bc));
        if (use != Solid.MoveY) foreach (var w in _doorWallsX) _surfaces.Add(Collision.Surface.Barrier(w));
        if (use != Solid.MoveX)
            foreach (var f in _doorFloorsY) _surfaces.Add(Collision.Surface.Barrier(f));
        foreach (var l in _lands) _surfaces.Add(Collision.Surface.Land(l, 0f));
        return _surfaces;
    }

    /// <summary>Move one body along X against the move-X set, kept inside the room's width.</summary>
    bool MoveCollideX(ref RectF r, ref float velX, float dx)
    {
        var hit = Collision.ResolveX(ref r, ref velX, dx, BuildSurfaces(Solid.MoveX), 20f);
        if (r.X < 0f) { r.X = 0f; velX = 0f; hit = true; }
        if (r.Right > RoomW) { r.X = RoomW - r.W; velX = 0f; hit = true; }
        return hit;
    }

    /// <summary>Move one body along Y against the move-Y set, within the room's height.</summary>
    bool MoveCollideY(ref RectF r, ref float velY, float dy)
    {
        return Collision.ResolveY(ref r, ref velY, dy, BuildSurfaces(Solid.MoveY), RoomH, 20f);
    }

    void MoveAndCollideX(float dx)
    {
        float fromX = _player.X;
        MoveCollideX(ref _player, ref _velocity.X, dx);
        // A horizontal step that leaves the hero somewhere he doesn't fit is undone.
        if (dx != 0f && !HeroFitsAt(_player))
        {
            _player.X = fromX;
            _velocity.X = 0f;
        }
    }

    void MoveAndCollideY(float dy)
    {
        MoveCollideY(ref _player, ref _velocity.Y, dy);
    }
}
