namespace Scroller;

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

// Parallax cave: three depth layers plus dark pockets and a drifting fog band.
public sealed class CaveBackground : IBackground
{
	public const float FarF = 0.10f, MidF = 0.35f, NearF = 0.60f, FogF = 0.2f;

	public Texture2D Gradient, Pocket, Fog;
	public readonly List<(Vector2 Pos, float Scale)> Pockets = new();
	public readonly List<(Texture2D Tex, Vector2 Pos)> Islands = new(), Columns = new();

	static readonly Color Shade = new Color(128, 128, 128, 255);

	public static CaveBackground Build(GraphicsDevice gd, int roomW, int roomH, Color ground, int seed)
	{
		var rng = new Random(seed);
		var bg = new CaveBackground
		{
			Gradient = BakeGradient(gd, roomH, ground),
			Pocket = BakePocket(gd, 128),
			Fog = BakeFog(gd, 512, 256),
		};

		// Dark pockets on the far layer: soft translucent blotches at random sizes.
		// A few are enough to break up the gradient, not clutter it.
		int n = Math.Max(3, roomW / 300);
		for (int k = 0; k < n; k++)
		{
			float cx = (float)rng.NextDouble() * roomW;
			float cy = roomH * (0.18f + (float)rng.NextDouble() * 0.82f);
			float k2 = 1.6f + (float)rng.NextDouble() * 3.2f;
			bg.Pockets.Add((new Vector2(cx - bg.Pocket.Width * k2 / 2, cy - bg.Pocket.Height * k2 / 2), k2));
		}

		// Islands drifting in the upper depths, one per slot across the room. They scroll
		// on the mid layer.
		int ni = Math.Max(2, roomW / 650);
		float slot = (float)roomW / ni;
		for (int k = 0; k < ni; k++)
		{
			int w = rng.Next(160, 340);
			float x = k * slot + (float)rng.NextDouble() * (slot - w);
			float y = roomH * (0.14f + (float)rng.NextDouble() * 0.42f);
			bg.Islands.Add((BakeIsland(gd, w, ground, rng.Next()),
				new Vector2(MathHelper.Clamp(x, 0, roomW - w), y)));
		}

		// Pillars reaching down toward the floor, one per slot. Near-layer scroll; they sit
		// behind the action.
		int nc = Math.Max(3, roomW / 450);
		float cslot = (float)roomW / nc;
		for (int k = 0; k < nc; k++)
		{
			int w = rng.Next(16, 38);
			float x = k * cslot + (float)rng.NextDouble() * (cslot - w);
			float top = roomH * (float)rng.NextDouble() * 0.3f;
			int height = (int)(roomH * (0.78f + (float)rng.NextDouble() * 0.22f) - top);
			bg.Columns.Add((BakeColumn(gd, w, height, ground, rng.Next()),
				new Vector2(MathHelper.Clamp(x, 0, roomW - w), top)));
		}

		return bg;
	}

	public void Draw(SpriteBatch sb, in BgView v)
	{
		// Farthest: the background gradient and the dark pockets over it.
		sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, v.Matrix(FarF));
		sb.Draw(Gradient, new Rectangle(0, 0, v.RoomW, v.RoomH), Shade);
		foreach (var (p, k) in Pockets)
			sb.Draw(Pocket, p, null, Shade, 0f, Vector2.Zero, k, SpriteEffects.None, 0f);
		sb.End();

		// Drifting islands, then pillars in front of them.
		sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, v.Matrix(MidF));
		foreach (var (tex, p) in Islands)
			sb.Draw(tex, p, Shade * 0.55f);
		sb.End();

		sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, v.Matrix(NearF));
		foreach (var (tex, p) in Columns)
			sb.Draw(tex, p, Shade * 0.7f);
		sb.End();

		// The fog band: drawn last, seamlessly tiled, drifting over time.
		sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, v.Matrix(FogF));
		float drift = v.Clock * 7f;
		int tile = Fog.Width;
		float left = v.CamLeft * FogF, y = v.CamTop * FogF + v.Height * 0.5f - Fog.Height / 2f;
		for (float x = MathF.Floor((left - drift) / tile) * tile + drift - tile;
			 x < left + v.Width + tile; x += tile)
			sb.Draw(Fog, new Vector2(x, y), Shade);
		sb.End();
	}

	// Vertical gradient baked once at the level's full height. ONE pixel wide, stretched
	// across the room by the batch: every column is identical.
	static Texture2D BakeGradient(GraphicsDevice gd, int h, Color ground)
	{
		var top = Scale(ground, 0.34f); var bottom = Scale(ground, 0.07f);
		var px = new Color[h];
		for (int y = 0; y < h; y++)
			px[y] = Color.Lerp(top, bottom, h > 1 ? (float)y / (h - 1) : 0f);
		var tex = new Texture2D(gd, 1, h);
		tex.SetData(px);
		return tex;
	}

	static Texture2D BakePocket(GraphicsDevice gd, int s)
	{
		var px = new Color[s * s];
		float c = (s - 1) / 2f;
		for (int y = 0; y < s; y++)
			for (int x = 0; x < s; x++)
			{
				float r = MathF.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c;
				float a = MathHelper.Clamp(1f - r, 0f, 1f);
				a = a * a * 0.85f;
				px[y * s + x] = Color.FromNonPremultiplied(7, 13, 9, (int)(a * 255));
			}
		var tex = new Texture2D(gd, s, s);
		tex.SetData(px);
		return tex;
	}

	// Band of cave-fog that tiles horizontally. Built 512 wide by the caller, and the
	// pattern repeats exactly once per tile so the tiling seams invisibly.
	static Texture2D BakeFog(GraphicsDevice gd, int w, int h)
	{
		var px = new Color[w * h];
		for (int y = 0; y < h; y++)
		{
			// Density peaks mid-band and falls off toward both edges.
			float band = MathF.Sin(MathF.PI * (h > 1 ? (float)y / (h - 1) : 0f));
			for (int x = 0; x < w; x++)
			{
				float t = (float)x / w * MathF.PI * 2f;    // exactly one period per tile: seamless
				float hump = 0.5f + 0.5f * (MathF.Sin(t) * 0.5f + MathF.Sin(2 * t + 1.3f) * 0.3f
							+ MathF.Sin(3 * t + 2.1f) * 0.2f);
				float a = band * hump * 0.1f;
				px[y * w + x] = Color.FromNonPremultiplied(44, 62, 50, (int)(a * 255));
			}
		}
		var tex = new Texture2D(gd, w, h);
		tex.SetData(px);
		return tex;
	}

	// A floating island: an irregular lens with a lighter rim on top.
	static Texture2D BakeIsland(GraphicsDevice gd, int w, Color ground, int seed)
	{
		int h = new Random(seed).Next(56, 110);
		float cy = h / 2f;
		var body = Scale(ground, 0.3f); var rim = Scale(ground, 0.52f);
		var px = new Color[w * h];
		for (int x = 0; x < w; x++)
		{
			float u = w > 1 ? (float)x / (w - 1) : 0f;
			float half = (h - 4) * (0.22f + 0.78f * MathF.Sin(MathF.PI * u));
			float sway = MathF.Sin(x * 0.16f + seed) * 2.5f;   // hand-drawn choppiness
			int top = (int)(cy - half / 2f + sway), bot = (int)(cy + half / 2f + sway);
			for (int y = Math.Max(0, top); y < Math.Min(h, bot); y++)
				px[y * w + x] = (y - top) < 3 ? rim : body;
		}
		var tex = new Texture2D(gd, w, h);
		tex.SetData(px);
		return tex;
	}

	// Pillar of vertical planks with a thin root running down each seam. Scrolls at the near
	// layer. Planks vary in brightness, roots get a dark line with a lit edge.
	static Texture2D BakeColumn(GraphicsDevice gd, int w, int h, Color ground, int seed)
	{
		var rng = new Random(seed);
		var bark = Scale(ground, 0.4f); var shade = Scale(ground, 0.18f); var lit = Scale(ground, 0.58f);
		var px = new Color[w * h];
		// Split the width into vertical stripes: 4-8px planks at slightly varying brightness.
		var edge = new bool[w];
		int i = 0;
		while (i < w)
		{
			int plank = rng.Next(4, 9);
			var tone = Scale(bark, 0.82f + (float)rng.NextDouble() * 0.36f);
			for (int k = 0; k < plank && i < w; k++, i++)
				for (int y = 0; y < h; y++)
					px[y * w + i] = tone;
			if (i < w) edge[i] = true;           // a seam lands between planks
		}
		// Along each seam a thin root worms downward with hand-drawn sway.
		for (int sx = 0; sx < w; sx++)
		{
			if (!edge[sx]) continue;
			int rx = sx;
			for (int y = 0; y < h; y++)
			{
				if (rng.Next(100) < 22) rx += rng.Next(2) == 0 ? -1 : 1;   // sway
				rx = Math.Clamp(rx, 1, w - 1);
				px[y * w + rx] = shade;
				px[y * w + rx - 1] = lit;        // highlight on the lit side
			}
		}
		var tex = new Texture2D(gd, w, h);
		tex.SetData(px);
		return tex;
	}

	static Color Scale(Color c, float f)
		=> new Color((int)MathHelper.Clamp(c.R * f, 0, 255),
					 (int)MathHelper.Clamp(c.G * f, 0, 255),
					 (int)MathHelper.Clamp(c.B * f, 0, 255));

	public void Dispose()
	{
		Gradient?.Dispose(); Pocket?.Dispose(); Fog?.Dispose();
		foreach (var i in Islands) i.Tex?.Dispose();
		foreach (var c in Columns) c.Tex?.Dispose();
	}

	void IBackground.Draw(SpriteBatch sb, in BgView v) => Draw(sb, in v);
}
