using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Scroller;

/// <summary>Runs the game in the test process, frame by frame, and reads and sets its fields.</summary>
sealed class GameDriver : IDisposable
{
    private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    public readonly Game1 Game = new();

    public GameDriver() => Game.RunOneFrame();   // Initialize and LoadContent, then one frame

    public T Get<T>(string field) => (T)typeof(Game1).GetField(field, Any).GetValue(Game);

    public void Set(string field, object value)
    {
        var f = typeof(Game1).GetField(field, Any);
        f.SetValue(Game, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, value.ToString()) : value);
    }

    public object Call(string method, params object[] args) => typeof(Game1).GetMethod(method, Any).Invoke(Game, args);

    public void Frames(int n) { for (int i = 0; i < n; i++) Game.RunOneFrame(); }

    /// <summary>Holds these keys down, as the window reports them to Keyboard.GetState, until the next call.</summary>
    public void Hold(params Keys[] keys)
    {
        var down = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        down.Clear();
        down.AddRange(keys);
    }

    /// <summary>One Update of a 60th of a second, without drawing or waiting for the frame's time.</summary>
    public void Step() => Call("Update", new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)));

    public void Dispose() => Game.Dispose();
}
