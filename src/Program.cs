/*
 * Entry point: creates the game, runs its loop, and disposes it on exit.
 */
using System;
using Scroller;

class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        using var game = new Game1();
        game.Run();
    }
}
