namespace Scroller;

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>A room's backdrop: draws itself behind the world with its own batches (none is open when
/// it is called), and frees its baked textures when the room changes.</summary>
public interface IBackground : IDisposable
{
	void Draw(SpriteBatch sb, in BgView v);
}

/// <summary>Where the camera stands and the room it looks into, for one backdrop draw.</summary>
public readonly struct BgView
{
	public readonly float CamLeft, CamTop, Clock;
	public readonly int Width, Height, RoomW, RoomH;

	public BgView(float camLeft, float camTop, int width, int height, int roomW, int roomH, float clock)
	{
		CamLeft = camLeft; CamTop = camTop; Width = width; Height = height; RoomW = roomW; RoomH = roomH; Clock = clock;
	}

	/// <summary>The camera transform for a layer that scrolls at <paramref name="parallax"/> of the world's pace.</summary>
	public Matrix Matrix(float parallax) => Microsoft.Xna.Framework.Matrix.CreateTranslation(-CamLeft * parallax, -CamTop * parallax, 0f);
}

// Machine hall: a dark gradient, a web of pipe runs and risers on the mid layer, and thick
// jointed standpipes in front.
public sealed class PipeBackground : IBackground
{
	public const float FarF = 0.10f, MidF = 0.35f, NearF = 0.60f;

	Texture2D _gradient, _pipeH, _pipeV, _joint;
	readonly List<(Texture2D Tex, Rectangle Dst, float Shade)> _mid = new(), _near = new();

	public static PipeBackground Build(GraphicsDevice gd, int roomW, int roomH, Color ground, int seed)
	{
		var rng = new Random(seed);
		var metal = Color.Lerp(Scale(ground, 0.55f), new Color(90, 96, 110), 0.5f);
		var bg = new PipeBackground
		{
			_gradient = Gradient(gd, roomH, Scale(ground, 0.30f), Scale(ground, 0.06f)),
			_pipeH = Shaded(gd, 1, 12, metal, vertical: false),
			_pipeV = Shaded(gd, 12, 1, metal, vertical: true),
			_joint = Shaded(gd, 1, 18, Scale(metal, 1.2f), vertical: false),
		};
		// Horizontal runs at random heights, each with a riser dropping from one end.
		int runs = Math.Max(3, roomW / 400);
		for (int k = 0; k < runs; k++)
		{
			int w = rng.Next(roomW / 4, roomW / 2 + 1), x = rng.Next(0, Math.Max(1, roomW - w));
			int y = (int)(roomH * (0.12f + rng.NextDouble() * 0.6f)), t = rng.Next(8, 15);
			bg._mid.Add((bg._pipeH, new Rectangle(x, y, w, t), 0.5f));
			int rx = rng.Next(2) == 0 ? x : x + w - t;
			bg._mid.Add((bg._pipeV, new Rectangle(rx, y, t, roomH - y), 0.45f));
			for (int jx = x + 60; jx < x + w - 20; jx += rng.Next(90, 200))
				bg._mid.Add((bg._joint, new Rectangle(jx, y - 3, 8, t + 6), 0.55f));
		}
		// A few thick standpipes in front, jointed at intervals.
		int posts = Math.Max(2, roomW / 500);
		float slot = (float)roomW / posts;
		for (int k = 0; k < posts; k++)
		{
			int w = rng.Next(20, 34), x = (int)(k * slot + rng.NextDouble() * (slot - w));
			bg._near.Add((bg._pipeV, new Rectangle(x, 0, w, roomH), 0.62f));
			for (int jy = rng.Next(40, 120); jy < roomH; jy += rng.Next(140, 260))
				bg._near.Add((bg._joint, new Rectangle(x - 4, jy, w + 8, 12), 0.7f));
		}
		return bg;
	}

	public void Draw(SpriteBatch sb, in BgView v)
	{
		sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, v.Matrix(FarF));
		sb.Draw(_gradient, new Rectangle(0, 0, v.RoomW, v.RoomH), Color.White);
		sb.End();
		DrawLayer(sb, _mid, v.Matrix(MidF));
		DrawLayer(sb, _near, v.Matrix(NearF));
	}

	static void DrawLayer(SpriteBatch sb, List<(Texture2D Tex, Rectangle Dst, float Shade)> layer, Matrix m)
	{
		sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, m);
		foreach (var (tex, dst, shade) in layer)
			sb.Draw(tex, dst, new Color(shade, shade, shade));
		sb.End();
	}

	// A pipe's cross-section, lit from the top (or the left for a riser), stretched along its run.
	static Texture2D Shaded(GraphicsDevice gd, int w, int h, Color c, bool vertical)
	{
		int n = vertical ? w : h;
		var px = new Color[w * h];
		for (int i = 0; i < n; i++)
		{
			float t = n > 1 ? (float)i / (n - 1) : 0f;
			float light = 1.35f - 0.9f * MathF.Abs(t - 0.3f) / 0.7f;
			var col = i == 0 || i == n - 1 ? Scale(c, 0.45f) : Scale(c, light);
			if (vertical) for (int y = 0; y < h; y++) px[y * w + i] = col;
			else for (int x = 0; x < w; x++) px[i * w + x] = col;
		}
		var tex = new Texture2D(gd, w, h);
		tex.SetData(px);
		return tex;
	}

	internal static Texture2D Gradient(GraphicsDevice gd, int h, Color top, Color bottom)
	{
		var px = new Color[Math.Max(1, h)];
		for (int y = 0; y < px.Length; y++)
			px[y] = Color.Lerp(top, bottom, px.Length > 1 ? (float)y / (px.Length - 1) : 0f);
		var tex = new Texture2D(gd, 1, px.Length);
		tex.SetData(px);
		return tex;
	}

	internal static Color Scale(Color c, float f)
		=> new Color((int)MathHelper.Clamp(c.R * f, 0, 255), (int)MathHelper.Clamp(c.G * f, 0, 255), (int)MathHelper.Clamp(c.B * f, 0, 255));

	public void Dispose()
	{
		_gradient?.Dispose(); _pipeH?.Dispose(); _pipeV?.Dispose(); _joint?.Dispose();
	}
}

// Volcanic deep: a smouldering gradient, jagged crags with glowing seams, and embers rising
// through the room on the clock.
public sealed class EmberBackground : IBackground
{
	public const float FarF = 0.10f, MidF = 0.35f, EmberF = 0.5f;

	Texture2D _gradient, _spark;
	readonly List<(Texture2D Tex, Vector2 Pos)> _crags = new();
	readonly List<(float X, float Phase, float Speed, float Sway)> _embers = new();

	public static EmberBackground Build(GraphicsDevice gd, int roomW, int roomH, Color ground, int seed)
	{
		var rng = new Random(seed);
		var heat = new Color(120, 34, 14);
		var bg = new EmberBackground
		{
			_gradient = PipeBackground.Gradient(gd, roomH, PipeBackground.Scale(ground, 0.22f), Color.Lerp(PipeBackground.Scale(ground, 0.3f), heat, 0.55f)),
			_spark = new Texture2D(gd, 1, 1),
		};
		bg._spark.SetData(new[] { Color.White });
		int n = Math.Max(3, roomW / 380);
		float slot = (float)roomW / n;
		for (int k = 0; k < n; k++)
		{
			int w = rng.Next(120, 260), h = (int)(roomH * (0.3f + rng.NextDouble() * 0.4f));
			float x = k * slot + (float)rng.NextDouble() * Math.Max(1f, slot - w);
			bg._crags.Add((BakeCrag(gd, w, h, ground, rng.Next()), new Vector2(x, roomH - h)));
		}
		for (int k = 0; k < roomW / 40; k++)
			bg._embers.Add(((float)rng.NextDouble() * roomW, (float)rng.NextDouble() * roomH,
				25f + (float)rng.NextDouble() * 45f, 6f + (float)rng.NextDouble() * 14f));
		return bg;
	}

	public void Draw(SpriteBatch sb, in BgView v)
	{
		sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, v.Matrix(FarF));
		sb.Draw(_gradient, new Rectangle(0, 0, v.RoomW, v.RoomH), Color.White);
		sb.End();

		sb.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, v.Matrix(MidF));
		foreach (var (tex, p) in _crags) sb.Draw(tex, p, Color.White * 0.8f);
		sb.End();

		// Embers climb, sway and wrap round to the floor again.
		sb.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, null, null, null, v.Matrix(EmberF));
		foreach (var (x, phase, speed, sway) in _embers)
		{
			float span = v.RoomH + 20f;
			float y = v.RoomH - ((phase + v.Clock * speed) % span);
			float ex = x + MathF.Sin(v.Clock * 1.3f + phase) * sway;
			float glow = 0.5f + 0.5f * MathF.Sin(v.Clock * 6f + x);
			sb.Draw(_spark, new Rectangle((int)ex, (int)y, 2, 2), new Color(255, 140, 50) * (0.4f + 0.5f * glow));
		}
		sb.End();
	}

	// A jagged crag: a ragged top edge, dark rock, and a glowing seam wandering down its middle.
	static Texture2D BakeCrag(GraphicsDevice gd, int w, int h, Color ground, int seed)
	{
		var rng = new Random(seed);
		var rock = PipeBackground.Scale(ground, 0.35f);
		var rim = PipeBackground.Scale(ground, 0.55f);
		var px = new Color[w * h];
		float peak = rng.Next(w / 4, 3 * w / 4);
		for (int x = 0; x < w; x++)
		{
			float u = MathF.Abs(x - peak) / MathF.Max(peak, w - peak);
			int top = (int)(h * (0.1f + 0.8f * u) + rng.Next(-4, 5));
			for (int y = Math.Max(0, top); y < h; y++)
				px[y * w + x] = y - top < 2 ? rim : rock;
		}
		int sx = (int)peak;
		for (int y = (int)(h * 0.2f); y < h; y++)
		{
			if (rng.Next(100) < 30) sx += rng.Next(2) == 0 ? -1 : 1;
			sx = Math.Clamp(sx, 1, w - 2);
			if (px[y * w + sx].A == 0) continue;
			px[y * w + sx] = new Color(255, 120, 40);
			px[y * w + sx + 1] = new Color(170, 60, 20);
		}
		var tex = new Texture2D(gd, w, h);
		tex.SetData(px);
		return tex;
	}

	public void Dispose()
	{
		_gradient?.Dispose(); _spark?.Dispose();
		foreach (var c in _crags) c.Tex?.Dispose();
	}
}
