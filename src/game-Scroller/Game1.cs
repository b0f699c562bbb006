using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller;

public partial class Game1 : Game
{
    // ------------------------------------------------------------------
    // Quit / pause overlays.
    // ------------------------------------------------------------------

    private void UpdateQuitPrompt(KeyboardState kb)
    {
        if (_cockpit.LogoutHasTrajectory)
        {
            if (JustPressed(kb, Keys.C)) { _cockpit.LogoutKeepGoing(); _pilot.Save(); Exit(); }
            else if (JustPressed(kb, Keys.S)) { _cockpit.LogoutStopHere(); _pilot.Save(); Exit(); }
            else if (JustPressed(kb, Keys.N) || JustPressed(kb, Keys.Back) || JustPressed(kb, Keys.Escape))
                _quitPrompt = false;
            return;
        }
        if (JustPressed(kb, Keys.Escape) || JustPressed(kb, Keys.Y) || JustPressed(kb, Keys.Enter))
        {
            // Checkpoint the world before exiting.
            _cockpit.LogoutSaveInPlace();
            _pilot.Save();
            Exit();
        }
        else if (JustPressed(kb, Keys.N) || JustPressed(kb, Keys.Back)) _quitPrompt = false;
    }

    private void UpdatePauseMenu(KeyboardState kb)
    {
        if (JustPressed(kb, Keys.Q)) { _pilot.Save(); Exit(); return; }
        if (JustPressed(kb, Keys.Escape) || JustPressed(kb, Keys.Enter)) _paused = false;
    }

    private void DrawModalCard(string title, string hint)
    {
        _spriteBatch.Begin(samplerState: SamplerState.PointClamp);
        new RectF(0, 0, Width, Height).Draw(_spriteBatch, _pixel, Color.Black * 0.72f);
        int cardW = 460, cardH = 150, cdx = (Width - cardW) / 2, cy = (Height - cardH) / 2;
        new RectF(cdx, cy, cardW, cardH).Draw(_spriteBatch, _pixel, new Color(16, 20, 28));
        Color frame = new(96, 116, 148);
        new RectF(cdx, cy, cardW, 2).Draw(_spriteBatch, _pixel, frame);
        new RectF(cdx, cy + cardH - 2, cardW, 2).Draw(_spriteBatch, _pixel, frame);
        new RectF(cdx, cy, 2, cardH).Draw(_spriteBatch, _pixel, frame);
        new RectF(cdx + cardW - 2, cy, 2, cardH).Draw(_spriteBatch, _pixel, frame);
        int titleW = Fonts.Width(title, 4);
        Fonts.Draw(_spriteBatch, title, (Width - titleW) / 2, cy + 38, 4, new Color(232, 238, 246));
        int hintW = Fonts.Width(hint, 2);
        Fonts.Draw(_spriteBatch, hint, (Width - hintW) / 2, cy + 98, 2, new Color(150, 166, 188));
        _spriteBatch.End();
    }

    private void DrawLogoutCard()
    {
        string question = "LOG OUT?";
        string optionA = _cockpit.VoyageInProgress ? "C   KEEP FLYING  (ARRIVE WHILE AWAY)" : "C   KEEP DRIFTING  (COAST WHILE AWAY)";
        string optionB = _cockpit.VoyageInProgress ? "S   STOP HERE  (HOLD COURSE)" : "S   STOP HERE  (HOLD POSITION)";
        string[] all = { optionA, optionB, "N   CANCEL" };
        _spriteBatch.Begin(samplerState: SamplerState.PointClamp);
        new RectF(0, 0, Width, Height).Draw(_spriteBatch, _pixel, Color.Black * 0.72f);
        int maxW = 0;
        foreach (string o in all) maxW = Math.Max(maxW, Fonts.Width(o, 2));
        int cardW = Math.Max(520, maxW + ShipH), cardH = 190;
        int cdx = (Width - cardW) / 2, cy = (Height - cardH) / 2;
        new RectF(cdx, cy, cardW, cardH).Draw(_spriteBatch, _pixel, new Color(16, 20, 28));
        Color frame = new(96, 116, 148);
        new RectF(cdx, cy, cardW, 2).Draw(_spriteBatch, _pixel, frame);
        new RectF(cdx, cy + cardH - 2, cardW, 2).Draw(_spriteBatch, _pixel, frame);
        new RectF(cdx, cy, 2, cardH).Draw(_spriteBatch, _pixel, frame);
        new RectF(cdx + cardW - 2, cy, 2, cardH).Draw(_spriteBatch, _pixel, frame);
        int titleW = Fonts.Width(question, 4);
        Fonts.Draw(_spriteBatch, question, (Width - titleW) / 2, cy + 30, 4, new Color(232, 238, 246));
        int optStartY = cy + 84;
        foreach (string o in all)
        {
            Fonts.Draw(_spriteBatch, o, (Width - Fonts.Width(o, 2)) / 2, optStartY, 2, new Color(180, 196, 218));
            optStartY += 30;
        }
        _spriteBatch.End();
    }

    protected override void Draw(GameTime gameTime)
    {
        GraphicsDevice.SetRenderTarget(_screen);
        DrawScene();
        if (_quitPrompt && _cockpit.LogoutHasTrajectory) DrawLogoutCard();
        else if (_quitPrompt) DrawModalCard("QUIT GAME?", "ESC / Y  QUIT      N  CANCEL");
        else if (_paused) DrawModalCard("PAUSED", "ESC  RESUME      Q  QUIT");

        GraphicsDevice.SetRenderTarget(null);
        GraphicsDevice.Clear(Color.Black);
        _spriteBatch.Begin(samplerState: SamplerState.PointClamp);
        _spriteBatch.Draw(_screen, new Rectangle(0, 0, Width * 2, Height * 2), Color.White);
        _spriteBatch.End();
        if (_scene == Scene.Construction) _construction.Draw(_spriteBatch, 2);
        if (_scene == Scene.Shmup) _shmup.DrawShipHiRes(_spriteBatch, 2);
        base.Draw(gameTime);
    }
}
