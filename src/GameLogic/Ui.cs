/*
 * Builds and maintains the in-game heads-up display: health and energy bars, two weapon slots,
 * help, score and multiplier text, a timed message log, a centered splash message and a row of
 * power-up icons. Ui creates its sprites and texts up front. Callers then push state through
 * setters such as PlayerHealth, WeaponPrimary or ActiveWeaponSlot, and each setter recomputes only
 * the affected rectangles or colors. Ui, LogUiText and SplashUiText each attach a resize handler
 * to the engine window and register an Update callback with Resources.Update. PowerUpSpriteManager
 * attaches only a resize handler and is updated from Ui.Update. Dispose undoes those registrations
 * and releases child objects, and each Update returns early once disposed.
 */
using Game.Engine;
using Game.GameLogic.Objects;
using Game.Interface;
using Game.Math;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Point = System.Drawing.Point;
using Vector2 = Game.Math.Vector2;

namespace Game.GameLogic
{
    /// <summary>
    /// Owns all HUD pieces from construction until Dispose, which the finalizer also calls.
    /// </summary>
    public class Ui
    {
        /// <summary>
        /// Sprites and texts are keyed by enum in sorted dictionaries. The constructor fills them
        /// and later code indexes them directly, so a key that was never added throws
        /// KeyNotFoundException.
        /// </summary>
        protected SortedDictionary<UiTextId, UiText> UiTexts { get { return _UiTexts; } }
        protected SortedDictionary<UiSpriteId, Sprite> UiSprites { get { return _UiSprites; } }

        /// <summary>
        /// The child components are created by field initializers before the constructor body runs.
        /// Each one is set to null in Dispose, so callers must not use them after Ui is disposed.
        /// </summary>
        public SplashUiText Splash { get { return _Splash; } private set { _Splash = value; } }
        SplashUiText _Splash = new SplashUiText();

        public LogUiText Log { get { return _Log; } private set { _Log = value; } }
        LogUiText _Log = new LogUiText();

        public PowerUpSpriteManager PowerUpSprites { get { return _PowerUpSprites; } private set { _PowerUpSprites = value; } }
        PowerUpSpriteManager _PowerUpSprites = new PowerUpSpriteManager();

        public Ui()
        {
            // Texture rects are given in pixels of the HUD atlas and divided by spritesTextureSize
            // (1024x1024) to get 0..1 coordinates; a width of 517 becomes about 0.505. Field
            // initializers run before this body, so spritesTextureSize is already set here. Screen
            // rectangles for the bars are filled later by UpdateHealth and UpdateEnergy.
            UiSprites.Add(UiSpriteId.HealthBorder, new Sprite
                {
                    Texture = Texture.Load("media\\ui_hud.png")
                ,
                    TextureRect = new System.Drawing.RectangleF(7 / spritesTextureSize.X, 7 / spritesTextureSize.Y, 517 / spritesTextureSize.X, 128 / spritesTextureSize.Y)
                });

            UiSprites.Add(UiSpriteId.HealthValue, new Sprite
            {
                Texture = Texture.Load("media\\ui_hud.png")
            ,
                TextureRect = new System.Drawing.RectangleF(123 / spritesTextureSize.X, 149 / spritesTextureSize.Y, 312 / spritesTextureSize.X, 47 / spritesTextureSize.Y)
            });
            UiSprites.Add(UiSpriteId.EnergyBorder, new Sprite
                {
                    Texture = Texture.Load("media\\ui_hud.png")
                ,
                    TextureRect = new System.Drawing.RectangleF(7 / spritesTextureSize.X, 211 / spritesTextureSize.Y, 517 / spritesTextureSize.X, 128 / spritesTextureSize.Y)
                });

            UiSprites.Add(UiSpriteId.EnergyValue, new Sprite
            {
                Texture = Texture.Load("media\\ui_hud.png")
            ,
                TextureRect = new System.Drawing.RectangleF(94 / spritesTextureSize.X, 350 / spritesTextureSize.Y, 312 / spritesTextureSize.X, 47 / spritesTextureSize.Y)
            });

            // Weapon slot frames sit at a fixed position on the left, scaled to 70% of the 223x131
            // atlas region (about 156x92 pixels). The secondary slot is the same size and 100
            // pixels lower.
            UiSprites.Add(UiSpriteId.WeaponPrimaryBorder, new Sprite
            {
                Texture = Texture.Load("media\\ui_hud.png")
            ,
                TextureRect = new System.Drawing.RectangleF(549 / spritesTextureSize.X, 6 / spritesTextureSize.Y, 223 / spritesTextureSize.X, 131 / spritesTextureSize.Y)
                ,
                Rectangle = new System.Drawing.RectangleF(-25, 300, (223.0f * 0.7f), (131 * 0.7f))
            });

            // Until a weapon is assigned, the icon samples a single texel at the atlas origin with
            // alpha 0.3. The WeaponPrimary setter replaces the texture rect, and
            // UpdateWeaponColors sets the alpha.
            UiSprites.Add(UiSpriteId.WeaponPrimary, new Sprite
            {
                Texture = Texture.Load("media\\ui_hud.png")
                ,
                TextureRect = new System.Drawing.RectangleF(0 / spritesTextureSize.X, 0 / spritesTextureSize.Y, 1 / spritesTextureSize.X, 1 / spritesTextureSize.Y)
                ,
                Rectangle = new System.Drawing.RectangleF(-25, 300, (223.0f * 0.7f), (131 * 0.7f))
                ,
                Color = new Vector4(1, 1, 1, 0.3f)
            });

            UiSprites.Add(UiSpriteId.WeaponSecondaryBorder, new Sprite
            {
                Texture = Texture.Load("media\\ui_hud.png")
            ,
                TextureRect = new System.Drawing.RectangleF(794 / spritesTextureSize.X, 6 / spritesTextureSize.Y, 223 / spritesTextureSize.X, 131 / spritesTextureSize.Y)
                ,
                Rectangle = new System.Drawing.RectangleF(-25, 400, (223.0f * 0.7f), (131 * 0.7f))
            });

            UiSprites.Add(UiSpriteId.WeaponSecondary, new Sprite
            {
                Texture = Texture.Load("media\\ui_hud.png")
                ,
                TextureRect = new System.Drawing.RectangleF(0 / spritesTextureSize.X, 0 / spritesTextureSize.Y, 1 / spritesTextureSize.X, 1 / spritesTextureSize.Y)
                ,
                Rectangle = new System.Drawing.RectangleF(-25, 400, (223.0f * 0.7f), (131 * 0.7f))
                ,
                Color = new Vector4(1, 1, 1, 0.3f)
            });

            // Only Help, Points and Multiplicator get UiText entries; the resize handler below
            // sets their rectangles.
            this.UiTexts.Add(UiTextId.Help, new UiText
            {
                Color = System.Drawing.Color.Yellow,
                Font = new UiText.FontHolder("Tempus Sans ITC", 30, true),
                IsHCentered = true
            });

            this.UiTexts.Add(UiTextId.Points, new UiText
            {
                Color = System.Drawing.Color.Yellow,
                Font = new UiText.FontHolder("Tempus Sans ITC", 22, true),
                IsRightAligned = true
            });

            this.UiTexts.Add(UiTextId.Multiplicator, new UiText
            {
                Color = System.Drawing.Color.Yellow,
                Font = new UiText.FontHolder("Tempus Sans ITC", 18, true),
                IsRightAligned = true
            });

            // The handler is stored in a field so that Dispose can unsubscribe the same delegate
            // instance. It re-lays out the bars and texts from the current client size.
            GameEngineWindow_ClientSizeChanged = (s, e) =>
                {
                    var clientSize = GameEngineWindow.Instance.ClientSize;

                    UpdateHealth();
                    UpdateEnergy();

                    // Help occupies the lower half with margins: for a 1920x1080 client it starts
                    // at y=590 and is 450 high. Points and Multiplicator get zero height, sitting
                    // 50 and 70 pixels above the bottom edge, right-aligned within a width of
                    // clientSize.Width - 40.
                    UiTexts[UiTextId.Help].Rectangle = new System.Drawing.Rectangle(20, clientSize.Height / 2 + 50, clientSize.Width - 40, clientSize.Height / 2 - 50 - 40);
                    UiTexts[UiTextId.Points].Rectangle = new System.Drawing.Rectangle(20, clientSize.Height - 50, clientSize.Width - 40, 0);
                    UiTexts[UiTextId.Multiplicator].Rectangle = new System.Drawing.Rectangle(20, clientSize.Height - 70, clientSize.Width - 40, 0);
                };

            // Called once directly so everything has a layout before the first resize event
            // arrives.
            GameEngineWindow_ClientSizeChanged(null, new EventArgs());
            GameEngineWindow.Instance.SizeChanged += GameEngineWindow_ClientSizeChanged;

            // Starting empty lets the first Update decide whether to fill in the help text, based
            // on GameEngineWindow.RenderHelp.
            this.UiTexts[UiTextId.Help].Text = string.Empty;

            // Registers the per-frame callback; Dispose removes it again.
            Resources.Update.Add(Update);
        }

        /// <summary>
        /// The IsDisposed guard in Dispose makes this call a no-op if Dispose already ran.
        /// </summary>
        ~Ui()
        {
            Dispose();
        }

        EventHandler GameEngineWindow_ClientSizeChanged;

        /// <summary>
        /// Pixel size of the HUD atlas, used to normalize texture rects in the constructor and in
        /// the weapon setters.
        /// </summary>
        Vector2 spritesTextureSize = new Vector2(1024, 1024);

        /// <summary>
        /// Energy and health are fractions where 1 means a full bar, and assigning either
        /// immediately resizes its bar sprite. Values are not clamped, so anything above 1 draws
        /// wider than the frame.
        /// </summary>
        float _PlayerEnergy = 1; public float PlayerEnergy { get { return _PlayerEnergy; } set { _PlayerEnergy = value; UpdateEnergy(); } }
        float _PlayerHealth = 1; public float PlayerHealth { get { return _PlayerHealth; } set { _PlayerHealth = value; UpdateHealth(); } }

        /// <summary>
        /// The energy bar is anchored on the right: its right edge is always ClientSize.Width - 96
        /// and it grows leftwards. For a 1920-wide client at energy 0.5, the fill is 156 wide and
        /// starts at x=1668. The frame is placed 20 pixels past the right edge and 20 above the
        /// top.
        /// </summary>
        private void UpdateEnergy()
        {
            UiSprites[UiSpriteId.EnergyBorder].Rectangle = new System.Drawing.RectangleF(GameEngineWindow.Instance.ClientSize.Width - 517 + 20, -20, 517, 128);
            UiSprites[UiSpriteId.EnergyValue].Rectangle = new System.Drawing.RectangleF(GameEngineWindow.Instance.ClientSize.Width - 96 - (PlayerEnergy * 312), 21, PlayerEnergy * 312, 47);
        }
        /// <summary>
        /// The health bar is anchored on the left at x=96 and grows rightwards; health 0.25 gives a
        /// 78-pixel fill. Its frame is fixed at (-20,-20) regardless of client size.
        /// </summary>
        private void UpdateHealth()
        {
            UiSprites[UiSpriteId.HealthBorder].Rectangle = new System.Drawing.RectangleF(-20, -20, 517, 128);
            UiSprites[UiSpriteId.HealthValue].Rectangle = new System.Drawing.RectangleF(96, 21, PlayerHealth * 312, 47);
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Steps run in this order: detach the resize handler, dispose and null the three child
        /// components, dispose and clear all texts and sprites, then unregister Update. Any
        /// exception from removing the callback is swallowed, so IsDisposed is still set
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed) return;

            GameEngineWindow.Instance.SizeChanged -= GameEngineWindow_ClientSizeChanged;

            if (Splash != null)
            {
                Splash.Dispose();
                Splash = null;
            }

            if (Log != null)
            {
                Log.Dispose();
                Log = null;
            }

            if (PowerUpSprites != null)
            {
                PowerUpSprites.Dispose();
                PowerUpSprites = null;
            }
            
            UiTexts.ForEach(t =>
                {
                    t.Value.Dispose();
                });
            UiTexts.Clear();

            UiSprites.ForEach(t =>
                {
                    t.Value.Dispose();
                });
            UiSprites.Clear();

            try
            {
                Resources.Update.Remove(Update);
            }
            catch 
            {
            }

            IsDisposed = true;
        }

        /// <summary>
        /// Drives the power-up blinking each frame and keeps the help text in step with
        /// GameEngineWindow.RenderHelp.
        /// </summary>
        private void Update(double time, double timeElapsed)
        {
            if (IsDisposed) return;

            PowerUpSprites.Update(time, timeElapsed);
            
            // The text is rewritten only when its state disagrees with the flag: empty while help
            // should show, or non-empty while it should not. So the string is assigned once per
            // toggle rather than every frame.
            if (string.IsNullOrEmpty(UiTexts[UiTextId.Help].Text) == GameEngineWindow.RenderHelp)
            {
                UiTexts[UiTextId.Help].Text = GameEngineWindow.RenderHelp ? "For movement use WASD.\nShoot = MOUSECLICK (LEFT)\nCamera Rotation = MOUSEDRAG (RIGHT)\nZoom = MOUSESCROLLING (RIGHT HELD)" : string.Empty;
            }
        }

        public class LoadingScreen
        {

        }

        /// <summary>
        /// A message log. Show adds entries with a timeout, and Update drops expired ones and
        /// rebuilds the displayed text only when the set has changed.
        /// </summary>
        public class LogUiText
        {
            /// <summary>
            /// Shared by all LogUiText instances. Show takes ids from GetNextId, and they go back
            /// through UnuseId when an entry is removed.
            /// </summary>
            public static IdCache IdCache { get { return _IdCache; } }
            static IdCache _IdCache = new IdCache();

            UiText _UiText;
            IDictionary<ulong, LogText> _Texts;
            /// <summary>
            /// Dirty flag, set by Show and RemoveText and cleared after Update rebuilds the text.
            /// </summary>
            bool _Updated;
            bool _IsDisposed;

            public UiText UiText { get { return _UiText; } private set { _UiText = value; } }
            protected IDictionary<ulong, LogText> Texts { get { return _Texts; } private set { _Texts = value; } }
            public bool Updated { get { return _Updated; } private set { _Updated = value; } }
            public bool IsDisposed { get { return _IsDisposed; } private set { _IsDisposed = value; } }
            
            EventHandler GameEngineWindow_ClientSizeChanged;

            /// <summary>
            /// Detaches the resize handler, releases the UiText and drops all entries. An exception
            /// from unregistering Update is swallowed.
            /// </summary>
            public void Dispose()
            {
                if (IsDisposed) return;

                GameEngineWindow.Instance.SizeChanged -= GameEngineWindow_ClientSizeChanged;
                UiText.Dispose();
                UiText = null;

                Texts.Clear();
                Texts = null;

                try
                {
                    Resources.Update.Remove(Update);
                }
                catch
                {

                }

                IsDisposed = true;
            }

            private void Update(double time, double timeElapsed)
            {
                if (IsDisposed) return;

                // Expired entries are copied into an array first because RemoveText modifies the
                // dictionary, which would break enumeration of Values. An entry expires once
                // StartedAt + Timeout is strictly less than the current time.
                Texts.Values.Where(t => t.StartedAt + t.Timeout < time).ToArray().ForEach(t => RemoveText(t.Id));

                if(Updated)
                {
                    string s = string.Empty;
                    // Entries are joined oldest first, each preceded by a newline, so the result
                    // starts with a line break. With no entries left the text becomes empty.
                    foreach(var t in Texts.Values.OrderBy(t => t.StartedAt))
                    {
                        s += "\n" + t.Text;
                    }

                    UiText.Text = s;

                    Updated = false;
                }
            }

            /// <summary>
            /// Removes the entry, returns its id to the shared cache and marks the log for a
            /// rebuild on the next Update.
            /// </summary>
            private void RemoveText(ulong id)
            {
                Texts.Remove(id);
                IdCache.UnuseId(id);
                Updated = true;
            }

            /// <summary>
            /// Timestamps the entry with Time.GetCurrentTime(), and that timestamp is later
            /// compared against the time passed to Update. Adding an id already present in the
            /// dictionary would throw ArgumentException.
            /// </summary>
            public void Show(string text, double timeout)
            {
                var id = IdCache.GetNextId();

                Texts.Add(id, new LogText
                    {
                        Id = id,
                        StartedAt = Time.GetCurrentTime(),
                        Text = text,
                        Timeout = timeout
                    });

                Updated = true;
            }
            
            /// <summary>
            /// The default timeout grows with message length: 5 plus 0.3 per character, so a
            /// five-character message stays for 6.5.
            /// </summary>
            public void Show(string text)
            {
                Show(text, 5.0 + 0.3* text.Length);
            }

            /// <summary>
            /// Sets _Updated so the first Update writes the empty text, lays out once, then
            /// subscribes to resizes and registers Update.
            /// </summary>
            public LogUiText()
            {
                _UiText = new UiText
                  {
                      Color = System.Drawing.Color.White,
                      Font = new UiText.FontHolder { Name = "Courier New", Size = 15, Bold = false }
                  };

                _Texts = new Dictionary<ulong,LogText>();
                _Updated = true;

                GameEngineWindow_ClientSizeChanged = (s, e) =>
                {
                    // The log box starts at y=500 and its height is the client height minus 700: a
                    // 1080-high client gives a 380-high box, and a client of 700 or less gives
                    // zero or negative height.
                    UiText.Rectangle = new System.Drawing.Rectangle(20, 500, GameEngineWindow.Instance.ClientSize.Width - 40, GameEngineWindow.Instance.ClientSize.Height - 600 - 100);
                };

                GameEngineWindow_ClientSizeChanged(null, new EventArgs());
                GameEngineWindow.Instance.SizeChanged += GameEngineWindow_ClientSizeChanged;

                Resources.Update.Add(Update);
            }

            /// <summary>
            /// One log entry. StartedAt orders entries for display and, together with Timeout,
            /// decides when the entry expires.
            /// </summary>
            protected class LogText
            {
                public ulong Id { get; set; }
                public string Text { get; set; }
                public double Timeout { get; set; }
                public double StartedAt { get; set; }
            }
        }

        /// <summary>
        /// A single centered, full-window message that either stays until replaced or clears itself
        /// after a delay.
        /// </summary>
        public class SplashUiText
        {
            public UiText UiText { get { return _UiText; } private set { _UiText = value; } }
            UiText _UiText = new UiText
                  {
                      Color = System.Drawing.Color.LawnGreen,
                      IsVCentered = true,
                      IsHCentered = true,
                  };

            /// <summary>
            /// IsActive is true from Show until Update sees the delay elapse; only then is the text
            /// cleared.
            /// </summary>
            public bool IsActive { get { return _IsActive; } set { _IsActive = value; } }
            bool _IsActive;

            public double StartedAtTime { get { return _StartedAtTime; } set { _StartedAtTime = value; } }
            double _StartedAtTime;

            public double AliveForTime { get { return _AliveForTime; } set { _AliveForTime = value; } }
            double _AliveForTime;

            public bool IsDisposed { get { return _IsDisposed; } private set { _IsDisposed = value; } }
            bool _IsDisposed;


            EventHandler GameEngineWindow_ClientSizeChanged;

            public void Dispose()
            {
                if (IsDisposed) return;

                GameEngineWindow.Instance.SizeChanged -= GameEngineWindow_ClientSizeChanged;
                UiText.Dispose();
                UiText = null;

                try
                {
                    Resources.Update.Remove(Update);
                }
                catch
                {

                }

                IsDisposed = true;
            }

            private void Update(double time, double timeElapsed)
            {
                if (IsDisposed) return;

                // Expiry requires StartedAtTime + AliveForTime to be strictly below the current
                // time. On expiry the timing fields are reset to zero and the text is emptied.
                if (IsActive && StartedAtTime + AliveForTime < time)
                {
                    IsActive = false;
                    StartedAtTime = 0;
                    AliveForTime = 0;

                    UiText.Text = string.Empty;
                }
            }

            /// <summary>
            /// Without a delay the message uses double.MaxValue. Adding any ordinary start time
            /// still rounds to about MaxValue, so the message never expires and stays until another
            /// Show.
            /// </summary>
            public void Show(string text, System.Drawing.Color col)
            {
                Show(double.MaxValue, text, col);
            }
            /// <summary>
            /// A later Show replaces the text, color and timer of an earlier one; after Dispose it
            /// does nothing.
            /// </summary>
            public void Show(double delay, string text, System.Drawing.Color col)
            {
                if (IsDisposed) return;

                IsActive = true;
                StartedAtTime = Time.GetCurrentTime();
                AliveForTime = delay;

                UiText.Text = text;
                UiText.Color = col;
            }

            /// <summary>
            /// UiText comes from the field initializer, so the handler can set its rectangle and
            /// font right away.
            /// </summary>
            public SplashUiText()
            {


                GameEngineWindow_ClientSizeChanged = (s, e) =>
                {
                    UiText.Rectangle = new System.Drawing.Rectangle(Point.Empty, GameEngineWindow.Instance.ClientSize);
                    // Font size scales with client width against a 1920 reference: 150 at 1920
                    // wide, 100 at 1280, truncated to int.
                    UiText.Font = new UiText.FontHolder("Tempus Sans ITC", (int)(150.0 * GameEngineWindow.Instance.ClientSize.Width/1920.0), true);
                };

                GameEngineWindow_ClientSizeChanged(null, new EventArgs());
                GameEngineWindow.Instance.SizeChanged += GameEngineWindow_ClientSizeChanged;

                Resources.Update.Add(Update);
            }
        }

        /// <summary>
        /// Shows one icon per attached power-up in a row along the bottom-left, newest first, and
        /// blinks icons that are close to their DecayTime.
        /// </summary>
        public class PowerUpSpriteManager
        {
            protected SortedDictionary<ulong, PowerUpSpriteHolder> UiSprites { get { return _UiSprites; } }
            SortedDictionary<ulong, PowerUpSpriteHolder> _UiSprites = new SortedDictionary<ulong, PowerUpSpriteHolder>();

            /// <summary>
            /// Subscribed to the window's ClientSizeChanged event. There is no initial call because
            /// Add and Remove recompute positions themselves.
            /// </summary>
            public EventHandler GameEngineWindow_ClientSizeChanged { get; set; }

            public PowerUpSpriteManager()
            {
                GameEngineWindow_ClientSizeChanged = (s, e) =>
                {
                    RecalcRects();

                };

                GameEngineWindow.Instance.ClientSizeChanged += GameEngineWindow_ClientSizeChanged;
            }

            ~PowerUpSpriteManager()
            {
                Dispose();
            }

            /// <summary>
            /// Every existing icon shifts one slot right so the new one takes index 0. The icon
            /// uses the power-up style's texture rect with each component divided by 8, on
            /// PowerUp.StaticTexture. The dictionary is keyed by p.Id, so adding the same power-up
            /// twice throws ArgumentException.
            /// </summary>
            public void Add(IAttachedPowerUp p)
            {
                UiSprites.ForEach(a => a.Value.Index += 1);

                UiSprites.Add(p.Id, new PowerUpSpriteHolder
                {
                    Index = 0,
                    PowerUp = p,
                    DecayTime = p.DecayTime,
                    Sprite = new Sprite
                    {
                        TextureRect = new System.Drawing.RectangleF(p.Kind.Style.TextureRect.X / 8, p.Kind.Style.TextureRect.Y / 8, p.Kind.Style.TextureRect.Width / 8, p.Kind.Style.TextureRect.Height / 8),
                        Texture = PowerUp.StaticTexture
                    }
                });

                RecalcRects();
            }
            /// <summary>
            /// Indexing throws KeyNotFoundException for an unknown id. Icons to the right of the
            /// removed one move one slot left, keeping indices 0..n-1 without gaps; removing index
            /// 1 of {0,1,2} turns 2 into 1. The sprite is disposed only after the layout is
            /// recomputed.
            /// </summary>
            public void Remove(ulong id)
            {
                var rem = UiSprites[id];

                UiSprites.Remove(id);

                UiSprites.Where(s => s.Value.Index > rem.Index).ForEach(a => { a.Value.Index -= 1; });

                RecalcRects();

                rem.Sprite.Dispose();
                rem.Sprite = null;
                rem = null;
            }

            /// <summary>
            /// Index i maps to x = 20 + 70*i (a 64-pixel icon plus a 6-pixel gap) and y 84 pixels
            /// above the bottom, so index 2 sits at x=160.
            /// </summary>
            private void RecalcRects()
            {
                UiSprites.ForEach(a => a.Value.Sprite.Rectangle = new System.Drawing.RectangleF(20 + (70 * a.Value.Index), GameEngineWindow.Instance.ClientSize.Height - 20 - 64, 64, 64));
            }

            public bool IsDisposed { get { return _IsDisposed; } private set { _IsDisposed = value; } }
            bool _IsDisposed;

            /// <summary>
            /// Removes every icon through Remove, iterating over a copied key array because Remove
            /// changes the dictionary; the final Clear then finds it empty. Exceptions from
            /// unsubscribing are swallowed.
            /// </summary>
            public void Dispose()
            {
                if (IsDisposed) return;

                try
                {
                    GameEngineWindow.Instance.ClientSizeChanged -= GameEngineWindow_ClientSizeChanged;
                }
                catch
                {

                }

                UiSprites.Keys.ToArray().ForEach(a => Remove(a));

                UiSprites.Clear();
                
                IsDisposed = true;
            }

            /// <summary>
            /// Called from Ui.Update rather than registered on its own. Icons within 3 of their
            /// DecayTime get alpha |sin(4 * remaining)| with RGB kept: 0.5 remaining gives about
            /// 0.91, and 0.785 remaining gives nearly 0. Icons past DecayTime also match, since the
            /// remaining time is negative.
            /// </summary>
            public void Update(double time, double timeElapsed)
            {
                if(IsDisposed) return;

                UiSprites.Where(a => a.Value.DecayTime - time <= 3).ForEach(a => a.Value.Sprite.Color = (a.Value.Sprite.Color.ToVector3()).ToVector4((float)System.Math.Abs(System.Math.Sin((a.Value.DecayTime - time) * 4))));
            }

            /// <summary>
            /// DecayTime is copied from the power-up when it is added and compared against frame
            /// time in Update; Index is the icon's slot in the row.
            /// </summary>
            protected class PowerUpSpriteHolder
            {
                public Sprite Sprite { get; set; }
                public IAttachedPowerUp PowerUp { get; set; }

                public double DecayTime { get; set; }

                public int Index { get; set; }
            }
        }

        /// <summary>
        /// Keys for UiSprites; all eight get entries in the constructor.
        /// </summary>
        protected enum UiSpriteId
        {
            HealthValue, HealthBorder,
            EnergyValue, EnergyBorder,

            WeaponPrimary, WeaponPrimaryBorder,
            WeaponSecondary, WeaponSecondaryBorder
        }

        /// <summary>
        /// Keys for UiTexts. Only Help, Multiplicator and Points are added in the constructor, so
        /// the others have no entry to index.
        /// </summary>
        protected enum UiTextId
        {
            Help,
            Multiplicator,
            Points,
            Weapon,
            Health,
            Energy
        }

        SortedDictionary<UiTextId, UiText> _UiTexts = new SortedDictionary<UiTextId, UiText>();
        SortedDictionary<UiSpriteId, Sprite> _UiSprites = new SortedDictionary<UiSpriteId, Sprite>();

        /// <summary>
        /// Write-only pass-throughs to the right-aligned bottom texts.
        /// </summary>
        public string TextMultiplicator { set { this.UiTexts[UiTextId.Multiplicator].Text = value; } }
        public string TextPoints { set { this.UiTexts[UiTextId.Points].Text = value; } }

        /// <summary>
        /// Assigning the public field directly skips the texture and color refresh that the
        /// property performs.
        /// </summary>
        public Weapon _WeaponPrimary;
        public Weapon WeaponPrimary 
        { 
            get { return _WeaponPrimary; }
            // A non-null weapon's pixel TextureRect is normalized by the 1024 atlas size. A null
            // weapon keeps the previous icon rect, and only the colors change. The ContainsKey
            // check skips everything but the field write when the sprite is absent, such as after
            // Dispose cleared the dictionary.
            set
            {
                _WeaponPrimary = value;

                if (this.UiSprites != null && this.UiSprites.ContainsKey(UiSpriteId.WeaponPrimary))
                {
                    if(value != null)
                        this.UiSprites[UiSpriteId.WeaponPrimary].TextureRect = new System.Drawing.RectangleF(value.TextureRect.X / this.spritesTextureSize.X, value.TextureRect.Y / this.spritesTextureSize.Y, value.TextureRect.Width / this.spritesTextureSize.X, value.TextureRect.Height / this.spritesTextureSize.Y);

                    UpdateWeaponColors();
                }
            }
        }
        public Weapon _WeaponSecondary;
        public Weapon WeaponSecondary 
        { 
            get { return _WeaponSecondary; }
            set
            {
                _WeaponSecondary = value;

                if (this.UiSprites != null && this.UiSprites.ContainsKey(UiSpriteId.WeaponSecondary))
                {
                    if(value != null)
                        this.UiSprites[UiSpriteId.WeaponSecondary].TextureRect = new System.Drawing.RectangleF(value.TextureRect.X / this.spritesTextureSize.X, value.TextureRect.Y / this.spritesTextureSize.Y, value.TextureRect.Width / this.spritesTextureSize.X, value.TextureRect.Height / this.spritesTextureSize.Y);

                    UpdateWeaponColors();
                }
            }
        }

        Player.WeaponSlot _ActiveWeaponSlot;
        /// <summary>
        /// Changing the active slot only re-tints the two weapon slots.
        /// </summary>
        public Player.WeaponSlot ActiveWeaponSlot
        {
            get { return _ActiveWeaponSlot; }
            set 
            {
                _ActiveWeaponSlot = value;
                UpdateWeaponColors();
            }
        }
        
        /// <summary>
        /// Alpha per slot: an empty slot gets frame 0.5 and icon 0.3; a filled active slot gets
        /// frame 1 and icon 0.7; a filled inactive slot falls back to 0.5 and 0.3. An empty slot
        /// therefore looks the same whether or not it is active.
        /// </summary>
        private void UpdateWeaponColors()
        {
            if (WeaponPrimary == null) //default weapon
            {
                if (this.UiSprites != null && this.UiSprites.ContainsKey(UiSpriteId.WeaponPrimaryBorder))
                    this.UiSprites[UiSpriteId.WeaponPrimaryBorder].Color = new Vector4(1, 1, 1, 0.5f);

                if (this.UiSprites != null && this.UiSprites.ContainsKey(UiSpriteId.WeaponPrimary))
                    this.UiSprites[UiSpriteId.WeaponPrimary].Color = new Vector4(1, 1, 1, 0.3f); //if weapon is empty show a mark with reduced alpha
            }
            else
            {
                if (this.UiSprites != null && this.UiSprites.ContainsKey(UiSpriteId.WeaponPrimaryBorder))
                    this.UiSprites[UiSpriteId.WeaponPrimaryBorder].Color = new Vector4(1, 1, 1, ActiveWeaponSlot == Player.WeaponSlot.Primary ? 1 : 0.5f);

                if (this.UiSprites != null && this.UiSprites.ContainsKey(UiSpriteId.WeaponPrimary))
                    this.UiSprites[UiSpriteId.WeaponPrimary].Color = new Vector4(1, 1, 1, ActiveWeaponSlot == Player.WeaponSlot.Primary ? 0.7f : 0.3f); //if weapon is empty show a mark with reduced alpha
            }

            if (WeaponSecondary == null)
            {
                if (this.UiSprites != null && this.UiSprites.ContainsKey(UiSpriteId.WeaponSecondaryBorder))
                    this.UiSprites[UiSpriteId.WeaponSecondaryBorder].Color = new Vector4(1, 1, 1, 0.5f);

                if (this.UiSprites != null && this.UiSprites.ContainsKey(UiSpriteId.WeaponSecondary))
                    this.UiSprites[UiSpriteId.WeaponSecondary].Color = new Vector4(1, 1, 1, 0.3f); //if weapon is empty show a mark with reduced alpha
            }
            else
            {
                if (this.UiSprites != null && this.UiSprites.ContainsKey(UiSpriteId.WeaponSecondaryBorder))
                    this.UiSprites[UiSpriteId.WeaponSecondaryBorder].Color = new Vector4(1, 1, 1, ActiveWeaponSlot == Player.WeaponSlot.Secondary ? 1 : 0.5f);

                if (this.UiSprites != null && this.UiSprites.ContainsKey(UiSpriteId.WeaponSecondary))
                    this.UiSprites[UiSpriteId.WeaponSecondary].Color = new Vector4(1, 1, 1, ActiveWeaponSlot == Player.WeaponSlot.Secondary ? 0.7f : 0.3f); //if weapon is empty show a mark with reduced alpha
            }
        }
    }
}
