using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Scroller
{
    public partial class Game1 : Game
    {
        private void ApplySurfaceBiome(Biome b)
        {
            switch (b)
            {
                case Biome.Lush: _background = new Color(28, 46, 40); _groundColor = new Color(60, 96, 52); _platformColor = new Color(96, 140, 80); break;
                case Biome.Volcanic: _background = new Color(40, 22, 20); _groundColor = new Color(70, 40, 36); _platformColor = new Color(150, 80, 50); break;
                case Biome.Ocean: _background = new Color(24, 40, 60); _groundColor = new Color(56, 86, 120); _platformColor = new Color(90, 130, 170); break;
                case Biome.Alien: _background = new Color(34, 26, 48); _groundColor = new Color(84, 60, 110); _platformColor = new Color(140, 96, 180); break;
                default: _background = new Color(38, 36, 46); _groundColor = new Color(92, 86, 80); _platformColor = new Color(120, 112, 100); break;
            }
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            Fonts.Load();
            _pixel = new Texture2D(GraphicsDevice, 1, 1);
            _pixel.SetData(new[] { Color.White });

            _hero = new HeroSprite(GraphicsDevice);
            _creatures = new CreatureSprite(GraphicsDevice);
            _decor = new PlatformDecor(GraphicsDevice);
            _pilot = new Player();
            _cockpit = new CockpitScene(GraphicsDevice, _pixel, _pilot);
            _construction = new ConstructionScene(GraphicsDevice, _pixel, _pilot);
            // Local auction until the player signs in; replaced with the server
            // service once a live backend is applied at login.
            var auction = new LocalAuctionService(_pilot, 20260622, 20, System.IO.Path.Combine(AppContext.BaseDirectory, "auction.sav"), false);
            _merchant = new MerchantScene(GraphicsDevice, _pixel, _pilot, auction);
            _shmup = new ShmupScene(GraphicsDevice, _pixel, _pilot);
            _login = new LoginScene(GraphicsDevice, _pixel);
            _surfaceInv = new InventoryScreen(_pixel, _pilot) { AllowDestroy = true };
            _surfaceInv.ConsumeHandler = (g, inv) =>
            {
                if (ItemActions.IsPlanetPage(g))
                {
                    return new ItemActions.Result { Ok = false, Message = "USE ABOARD SHIP" };
                }
                var r = ItemActions.ConsumeOnFoot(g, inv, _health, MaxHealth, out int heal);
                if (r.Ok)
                {
                    _health = Math.Min(MaxHealth, _health + heal);
                }
                return r;
            };
            Window.TextInput += (_, e) =>
            {
                if (_scene == Scene.Merchant) { _merchant.OnTextInput(e.Character); }
                else if (_scene == Scene.Cockpit) { _cockpit.OnTextInput(e.Character); }
                else if (_scene == Scene.Login) { _login.OnTextInput(e.Character); }
            };
            _screen = new RenderTarget2D(GraphicsDevice, Width, Height);
            _lightMap = new RenderTarget2D(GraphicsDevice, Width, Height);
            _lightTex = BakeRadialLight(256, 0.0f);
            _lampTex = BakeRadialLight(256, 0.72f);
            _coneTex = BakeCone(1200, 660, 0.26f);

            _shipTex = PixelArt.Bake(GraphicsDevice, ShipArt, new Dictionary<char, Color>
            {
                ['.'] = Color.Transparent,
                ['K'] = new Color(21, 22, 26),
                ['S'] = new Color(59, 66, 80),
                ['R'] = new Color(229, 29, 47),
            });
            ItemIcons.Bake(GraphicsDevice);
        }

        private static string PlayerSavPath => System.IO.Path.Combine(AppContext.BaseDirectory, "player.sav");
        private static string ShipSavPath => System.IO.Path.Combine(AppContext.BaseDirectory, "ship.sav");

        // Bring the character in line with the now-established session. Online: server is the
        // source of truth (adopt its snapshot if it has one, else push ours up); spendable mercury
        // comes from the server-authoritative wallet; the market opens on the server.
        private void ApplyLoginCharacter()
        {
            if (!ServerLink.Online) { return; }
            if (_login.HasServerCharacter)
            {
                _pilot.LoadFromText(_login.ServerPlayerSav);
                try
                {
                    if (string.IsNullOrEmpty(_login.ServerShipSav))
                    {
                        if (System.IO.File.Exists(ShipSavPath)) { System.IO.File.Delete(ShipSavPath); }
                    }
                    else
                    {
                        System.IO.File.WriteAllText(ShipSavPath, _login.ServerShipSav);
                    }
                }
                catch { }
                _cockpit = new CockpitScene(GraphicsDevice, _pixel, _pilot);   // the flight resumes from the server's ship.sav
            }
            else
            {
                _pilot.Save();
                ServerLink.UploadCharacterBlocking(TryReadFile(PlayerSavPath), TryReadFile(ShipSavPath));
            }
            long wallet = ServerLink.FetchWallet();
            if (wallet >= 0) { _pilot.Mercury = wallet; ServerLink.SetSyncedWallet(wallet); }
            _merchant.SetAuction(new ServerAuctionService(_pilot, _accountName));
        }

        // Publish the current character to the server (no-op offline).
        private void UploadCharacter()
        {
            if (!ServerLink.Online) { return; }
            _pilot.Save();
            ServerLink.UploadCharacter(TryReadFile(PlayerSavPath), TryReadFile(ShipSavPath));
        }

        private static string? TryReadFile(string path)
        {
            try { return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : null; }
            catch { return null; }
        }
    }
}
