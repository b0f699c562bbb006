/*
 * Converts string-grid pixel art into textures, groups textures into timed frame sequences, and
 * plays them. Animator holds one Animation with its elapsed time and frame index; Update advances
 * them and Current reads the frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Scroller;

/// Turns char-grid pixel art into a Texture2D. Each row is a string; '.' = transparent.
public static class PixelArt
{
    public static Texture2D Bake(GraphicsDevice gd, string[] rows, Dictionary<char, Color> palette)
    {
        int h = rows.Length;
        // Width comes from the first row, so an empty rows array throws here; any other row of a
        // different width is rejected below.
        int w = rows[0].Length;
        var pixels = new Color[w * h];
        for (int y = 0; y < h; y++)
        {
            if (rows[y].Length != w)
                throw new System.ArgumentException($"PixelArt row {y} is {rows[y].Length} wide, expected {w}: \"{rows[y]}\"");
            for (int x = 0; x < w; x++)
            {
                char c = rows[y][x];
                // Pixels are stored row by row, e.g. x=2, y=1 at width 4 lands at index 6;
                // characters missing from the palette become transparent.
                pixels[y * w + x] = palette.TryGetValue(c, out var col) ? col : Color.Transparent;
            }
        }
        var tex = new Texture2D(gd, w, h);
        tex.SetData(pixels);
        return tex;
    }
}

/// A sprite animation: frame textures + seconds per frame. Non-looping stops on last frame.
public class Animation
{
    public readonly Texture2D[] Frames;
    public readonly float FrameTime;
    public readonly bool Loop;

    public Animation(Texture2D[] frames, float frameTime, bool loop = true)
    {
        Frames = frames;
        FrameTime = frameTime;
        Loop = loop;
    }
}

/// Plays an Animation: call Update(dt), read Current.
public class Animator
{
    private Animation _anim;
    private float _elapsed;
    private int _frame;

    public void Play(Animation anim)
    {
        // Replaying the same Animation keeps its progress, so Play can be called every frame
        // without restarting.
        if (anim == _anim) return;
        _anim = anim;
        _elapsed = 0f;
        _frame = 0;
    }

    public void Update(float dt)
    {
        if (_anim == null || _anim.Frames.Length <= 1) return;
        _elapsed += dt;
        // A large dt can skip several frames: FrameTime 0.1 and dt 0.25 advances two frames and
        // keeps 0.05.
        while (_elapsed >= _anim.FrameTime)
        {
            _elapsed -= _anim.FrameTime;
            _frame++;
            if (_frame >= _anim.Frames.Length)
                _frame = _anim.Loop ? 0 : _anim.Frames.Length - 1;
        }
    }

    /// <summary>
    /// Null until Play has been called.
    /// </summary>
    public Texture2D Current => _anim?.Frames[_frame];
    public int Frame => _frame;
}
