/*
 * Runs the game on a desktop window. Each OnDraw sets the projection (randomly offset while a
 * shake lasts), lets the base controller draw, lays a fading splash over the result, then acts on
 * request keys in Player.Data and saves progress if it changed. Sprites come from text atlas files
 * read into static registries. Animations over generated flat-colour textures are stored per
 * template id, and CreateSprite builds a GameSprite from them. An atlas must be registered before
 * RegisterSpriteAnimation can find its sprite names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DORRATRO.BusinessLogic;
using DORRATRO.Code;
using ElmeTro.OpenGL;
using ElmeTro.UI;
using ElmeTro.Utility;
using GameWindow = OpenTK.GameWindow;
using TK = OpenTK.Graphics.OpenGL;

namespace DORRATRO
{
    /// <summary>
    /// The game's controller on a desktop window: screen size from the GL wrapper, sprites from the
    /// plain text data in Data/sprites drawn as blank placeholders, progress saved through
    /// SettingsWrapper whenever it changes.
    /// </summary>
    public class DesktopController : GameController
    {
        /// <summary>
        /// The items are saved under this key beside the progress keys.
        /// </summary>
        public const string ItemsKey = "items";

        /// <summary>
        /// The Data folder sits beside the assembly file, whatever the working directory is.
        /// </summary>
        private static readonly string s_dataPath = Path.Combine(Path.GetDirectoryName(typeof(DesktopController).Assembly.Location), "Data");

        /// <summary>
        /// The registry lives as long as the process, like the game's own flags that register each
        /// atlas only once.
        /// </summary>
        private static readonly Dictionary<string, SpriteData> s_sprites = new Dictionary<string, SpriteData>();
        /// <summary>
        /// Holds the names of atlases already read, so registering one again skips the file;
        /// ReleaseSpriteData removes the name.
        /// </summary>
        private static readonly HashSet<string> s_atlases = new HashSet<string>();
        /// <summary>
        /// Maps a template id to its animations by animation id; being static, it is shared by
        /// every controller in the process.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<int, Animation>> s_templates = new Dictionary<string, Dictionary<int, Animation>>();

        private readonly GameWindow m_window;
        private readonly SettingsWrapper m_settings;
        private readonly AppStore m_store = new AppStore();
        /// <summary>
        /// The player's Version at the last save; SaveProgress compares it to decide whether to
        /// save.
        /// </summary>
        private int m_savedVersion;
        /// <summary>
        /// Set by item events so that item changes trigger a save even when Version has not moved.
        /// </summary>
        private bool m_itemsChanged;

        private long m_splashEnd;
        private int m_splashTime;
        private long m_splashColor;
        private long m_shakeEnd;
        private Vector2 m_shake;

        public DesktopController(GameWindow window, PlayerBase player, SettingsWrapper settings) : base(player)
        {
            m_window = window;
            m_settings = settings;
            m_savedVersion = player.Version;
            player.ItemAdded += (item, x, y) => m_itemsChanged = true;
            player.ItemRemoved += item => m_itemsChanged = true;
        }

        public static string DataPath
        {
            get { return s_dataPath; }
        }

        public AppStore Store
        {
            get { return m_store; }
        }

        public override int ScreenWidth
        {
            get { return ElmeTro.OpenGL.GL.Instance.Width; }
        }

        public override int ScreenHeight
        {
            get { return ElmeTro.OpenGL.GL.Instance.Height; }
        }

        public override float ScreenScale
        {
            // The scale is relative to a width of 2048 units: a 1280-wide window gives 0.625.
            get { return ScreenWidth / 2048f; }
        }

        public override bool IsSmallScreen
        {
            get { return false; }
        }

        public override float ButtonScale
        {
            get { return ScreenScale; }
        }

        public override bool OnDraw(object canvas)
        {
            if (GameTime.Now < m_shakeEnd)
            {
                // GetRandomFloat returns min + r·(max − min) with r in [0, 1), so Shake(10, 4, …)
                // offsets x within [−10, 10) and y within [−4, 4), a new offset each frame.
                SetView(Utils.GetRandomFloat(-m_shake.X, m_shake.X), Utils.GetRandomFloat(-m_shake.Y, m_shake.Y));
            }
            else
            {
                // Once the shake ends, the view goes back to the unshifted projection.
                SetView(0, 0);
            }
            bool result = base.OnDraw(canvas);
            if (GameTime.Now < m_splashEnd)
            {
                // The top byte of the colour, scaled to 0–1, times the share of the time that is
                // left: 0x80 with 250 of 500 ms left gives 128/255 × 250 / 500 ≈ 0.25.
                float alpha = ((m_splashColor >> 24) & 0xff) / 255f * (m_splashEnd - GameTime.Now) / m_splashTime;
                DrawRectangle((m_splashColor >> 16) & 0xff, (m_splashColor >> 8) & 0xff, m_splashColor & 0xff, alpha);
            }
            // Requests and saving come after the base draw, so anything it changed in Player.Data
            // is handled or saved in this frame rather than the next.
            HandleRequests();
            SaveProgress();
            return result;
        }

        /// <summary>
        /// Acts on the keys the game sets for its host.
        /// </summary>
        private void HandleRequests()
        {
            if (Player.Data.ContainsKey("goto_facebook"))
            {
                // A stand-in for the social page: the desktop has no page to open.
                Player.Data.Remove("goto_facebook");
                // The key is removed before acting, so each request is handled once.
                Console.WriteLine("Social page stand-in: there is no page to open on the desktop.");
            }
            if (Player.Data.ContainsKey("exit"))
            {
                Player.Data.Remove("exit");
                m_window.Close();
            }
        }

        /// <summary>
        /// Saves every progress key (not volatile_ or system_ ones) and the items when they have
        /// changed since the last save.
        /// </summary>
        private void SaveProgress()
        {
            // A null Values leaves nowhere to save; otherwise saving happens only after a Version
            // change or an item event.
            if (m_settings.Values == null || (Player.Version == m_savedVersion && !m_itemsChanged))
            {
                return;
            }
            m_savedVersion = Player.Version;
            m_itemsChanged = false;
            // Values is cleared and rebuilt, so keys removed from Player.Data also disappear from
            // the saved set.
            m_settings.Values.Clear();
            foreach (KeyValuePair<string, object> pair in Player.Data)
            {
                // volatile_ and system_ keys are skipped; Program.Start sets these again at every
                // start.
                if (!pair.Key.StartsWith("volatile_") && !pair.Key.StartsWith("system_"))
                {
                    m_settings.Values[pair.Key] = pair.Value;
                }
            }
            m_settings.Values[ItemsKey] = Player.Items.ToArray();
            m_settings.Save();
        }

        public override void MakePurchase(string id, Action<bool> callback)
        {
            m_store.MakePurchase(id, callback);
        }

        public override void DrawBlackout(float alpha)
        {
            DrawRectangle(0, 0, 0, alpha);
        }

        /// <summary>
        /// Channels are in 0–255 and alpha is clamped to 1; alpha at or below 0 draws nothing.
        /// </summary>
        private void DrawRectangle(float red, float green, float blue, float alpha)
        {
            if (alpha <= 0)
            {
                return;
            }
            // Texturing is off for the flat fill and turned back on afterwards, so later textured
            // draws are unaffected; blending stays enabled.
            TK.GL.Disable(TK.EnableCap.Texture2D);
            TK.GL.Enable(TK.EnableCap.Blend);
            TK.GL.BlendFunc(TK.BlendingFactorSrc.SrcAlpha, TK.BlendingFactorDest.OneMinusSrcAlpha);
            TK.GL.Color4(red / 255f, green / 255f, blue / 255f, Math.Min(1f, alpha));
            TK.GL.Rect(0, 0, ScreenWidth, ScreenHeight);
            TK.GL.Enable(TK.EnableCap.Texture2D);
        }

        private void SetView(float x, float y)
        {
            TK.GL.MatrixMode(TK.MatrixMode.Projection);
            TK.GL.LoadIdentity();
            // Top is y and bottom is ScreenHeight + y, so y grows downward from the top-left, as
            // mouse coordinates do; x and y shift the whole visible area by that many units.
            TK.GL.Ortho(x, ScreenWidth + x, ScreenHeight + y, y, 0, 1);
            // Switching back to Modelview makes later transforms apply to the drawn objects, not
            // the projection.
            TK.GL.MatrixMode(TK.MatrixMode.Modelview);
        }

        /// <summary>
        /// Flashes the screen with a 0xAARRGGBB colour that fades out over time ms.
        /// </summary>
        public override void Splash(long color, int time)
        {
            m_splashColor = color;
            // At least 1 ms, so the alpha division never divides by zero; a time of 0 sets the end
            // to now, and nothing is drawn.
            m_splashTime = Math.Max(1, time);
            m_splashEnd = GameTime.Now + time;
        }

        /// <summary>
        /// Shakes the view by up to the given units for time ms.
        /// </summary>
        public override void Shake(float xvalue, float yvalue, int time)
        {
            m_shake = new Vector2(xvalue, yvalue);
            // A new shake replaces a running one, both its size and its end.
            m_shakeEnd = GameTime.Now + time;
        }

        /// <summary>
        /// Draws one frame at once.
        /// </summary>
        public override void UpdateUI()
        {
            // Draws with a null canvas, as DrawFrame does, so request handling and saving run here
            // too.
            OnDraw(null);
        }

        #region sprites

        /// <summary>
        /// A sprite declared in an atlas file: its frames stand side by side in one placeholder
        /// texture.
        /// </summary>
        private class SpriteData
        {
            public string Name;
            public string Atlas;
            public int Width;
            public int Height;
            public int Frames;
            private Texture m_texture;

            public Texture Texture
            {
                get
                {
                    if (m_texture == null)
                    {
                        // The texture is built on first use and kept: a strip Width × Frames wide.
                        m_texture = MakePlaceholder(Name, Width * Frames, Height, Frames);
                    }
                    return m_texture;
                }
            }

            public Rectangle[] FrameClips(int frames)
            {
                Rectangle[] clips = new Rectangle[frames];
                for (int i = 0; i < frames; i++)
                {
                    // The modulo wraps past the sprite's frame count: 5 frames of a 3-frame sprite
                    // 64 wide give x = 0, 64, 128, 0, 64.
                    clips[i] = new Rectangle((i % Frames) * Width, 0, Width, Height);
                }
                return clips;
            }
        }

        /// <summary>
        /// A blank image of width x height units, one flat light colour taken from the name, a
        /// little darker in each frame: one pixel per frame, stretched.
        /// </summary>
        private static Texture MakePlaceholder(string name, int width, int height, int frames)
        {
            int hash = 17;
            foreach (char c in name)
            {
                // A base-31 string hash; the wrap on overflow is allowed by unchecked.
                hash = unchecked(hash * 31 + c);
            }
            byte[] pixels = new byte[frames * 4];
            for (int i = 0; i < frames; i++)
            {
                float shade = 1f - 0.08f * (i % 4);
                // Each of the three low hash bytes gives one channel from 150 to 255, and frames
                // darken by 0, 8, 16 and 24 % in turn: byte 200 → 150 + 94 = 244, and frame 2
                // gives 244 × 0.84 → 204 after truncation.
                pixels[i * 4] = (byte)((150 + (hash & 0xff) % 106) * shade);
                pixels[i * 4 + 1] = (byte)((150 + ((hash >> 8) & 0xff) % 106) * shade);
                pixels[i * 4 + 2] = (byte)((150 + ((hash >> 16) & 0xff) % 106) * shade);
                pixels[i * 4 + 3] = 255;
            }
            return new Texture(width, height, true, pixels, frames, 1);
        }

        /// <summary>
        /// Reads Data/sprites/&lt;resourceId&gt;.txt: one sprite a line, "name width height [frames]".
        /// </summary>
        public override void RegisterSpriteAtlas(string resourceId, int flags = 0)
        {
            // HashSet.Add returns false for an atlas already read, which ends the call.
            if (!s_atlases.Add(resourceId))
            {
                return;
            }
            string file = Path.Combine(Path.Combine(s_dataPath, "sprites"), resourceId + ".txt");
            if (!File.Exists(file))
            {
                LogError("SPRITE ERROR: no sprite data for atlas " + resourceId);
                return;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                // Splits on spaces and tabs, ignoring runs of them; lines with fewer than three
                // fields or starting with # are skipped, and a non-number makes int.Parse throw
                // FormatException.
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3 || parts[0].StartsWith("#"))
                {
                    continue;
                }
                // A later line with the same name replaces the earlier one, even from another
                // atlas; "hero 64 32 4" declares four 64×32 frames, which makes a 256×32 texture.
                s_sprites[parts[0]] = new SpriteData
                {
                    Name = parts[0],
                    Atlas = resourceId,
                    Width = int.Parse(parts[1]),
                    Height = int.Parse(parts[2]),
                    Frames = parts.Length > 3 ? int.Parse(parts[3]) : 1
                };
            }
        }

        public override void RegisterSpriteTemplate(string id, float scale = 1, float collisionX = 0, float collisionY = 0, int detail = 0)
        {
            // Only creates an empty animation map; a template that already exists keeps its
            // animations.
            if (!s_templates.ContainsKey(id))
            {
                s_templates[id] = new Dictionary<int, Animation>();
            }
        }

        public override void RegisterSpriteAnimation(string id, int animationId, string resourceId, string binResourceId,
            int frames, float speed = 0, float pivotX = 0, float pivotY = 0)
        {
            // The sprite is looked up by binResourceId. An unknown name has already been logged by
            // FindSprite, and no template is created for it.
            SpriteData data = FindSprite(binResourceId);
            if (data == null)
            {
                return;
            }
            RegisterSpriteTemplate(id);
            // Replaces any animation already stored under the same id.
            s_templates[id][animationId] = MakeAnimation(animationId, data.Texture, data.FrameClips(frames), speed, data.Width, data.Height, pivotX, pivotY);
        }

        /// <summary>
        /// Cuts one frame of a sprite's animation into columns x rows equal cells, row by row, as
        /// the frames of a new animation that does not play.
        /// </summary>
        public override void RegisterSpriteSubdivision(string id, int sourceAnimationId, int sourceFrame, int animationId, int columns, int rows)
        {
            // For an id with no registered animations, Template builds a one-animation map from
            // the plain sprite instead.
            Dictionary<int, Animation> template = Template(id);
            if (template == null || !template.ContainsKey(sourceAnimationId))
            {
                LogError("SPRITE ERROR: cannot subdivide sprite " + id);
                return;
            }
            Animation source = template[sourceAnimationId];
            GLSprite frame = source.Frames[sourceFrame].Sprite;
            // Integer division drops leftovers: 100 units across 3 columns gives cells 33 wide.
            // Zero columns or rows throws DivideByZeroException.
            int cellWidth = source.Width / columns;
            int cellHeight = source.Height / rows;
            Rectangle[] cells = new Rectangle[columns * rows];
            for (int i = 0; i < cells.Length; i++)
            {
                // Cell i takes column i % columns and row i / columns, so with 3 columns, i = 4
                // lands in column 1, row 1.
                cells[i] = new Rectangle(frame.DrawFrame[0] + (i % columns) * cellWidth, frame.DrawFrame[1] + frame.DrawFrame[3] + (i / columns) * cellHeight, cellWidth, cellHeight);
            }
            // Storing the map turns a plain-sprite fallback into a registered template, which
            // Template returns from then on because it is no longer empty.
            s_templates[id] = template;
            template[animationId] = MakeAnimation(animationId, frame.Texture, cells, 0, cellWidth, cellHeight, 0, 0);
        }

        private static Animation MakeAnimation(int id, Texture texture, Rectangle[] clips, float speed, int width, int height, float pivotX, float pivotY)
        {
            Animation animation = new Animation(id, new SpriteAtlas(texture, clips), speed, width, height, pivotX, pivotY);
            AnimationFrame[] frames = new AnimationFrame[clips.Length];
            for (int i = 0; i < clips.Length; i++)
            {
                // One frame per clip, in the same order.
                frames[i] = new AnimationFrame(texture, 0, 0, clips[i]);
            }
            animation.Frames = frames;
            return animation;
        }

        private SpriteData FindSprite(string name)
        {
            SpriteData data;
            if (!s_sprites.TryGetValue(name, out data))
            {
                LogError("SPRITE ERROR: sprite " + name + " is not declared in a registered atlas");
            }
            return data;
        }

        /// <summary>
        /// The animations of a registered template, or of a plain sprite: one that does not play.
        /// </summary>
        private Dictionary<int, Animation> Template(string id)
        {
            Dictionary<int, Animation> template;
            // A template registered but still empty falls back to the plain sprite.
            if (s_templates.TryGetValue(id, out template) && template.Count > 0)
            {
                return template;
            }
            SpriteData data = FindSprite(id);
            if (data == null)
            {
                return null;
            }
            return new Dictionary<int, Animation> { { 0, MakeAnimation(0, data.Texture, data.FrameClips(data.Frames), 0, data.Width, data.Height, 0, 0) } };
        }

        public override SpriteBase CreateSprite(string id, Vector2 position)
        {
            // An unknown id gets a 1×1 placeholder, so a sprite is always returned; FindSprite has
            // already logged the miss.
            Dictionary<int, Animation> template = Template(id) ?? new Dictionary<int, Animation> { { 0, MakeAnimation(0, MakePlaceholder(id, 1, 1, 1), new[] { new Rectangle(0, 0, 1, 1) }, 0, 1, 1, 0, 0) } };
            // The starting animation is the one with the smallest id: keys 2 and 5 give 2.
            int idle = int.MaxValue;
            foreach (int key in template.Keys)
            {
                idle = Math.Min(idle, key);
            }
            // The sprite gets its own copy of the map, so changing that map leaves the template
            // alone, though the Animation objects themselves are shared.
            return new GameSprite(new Dictionary<int, Animation>(template), idle, position);
        }

        /// <summary>
        /// Sprite data is loaded by atlas name, as RegisterSpriteAtlas does.
        /// </summary>
        public override void LoadSpriteData(string id)
        {
            RegisterSpriteAtlas(id);
        }

        /// <summary>
        /// Forgets the sprites of an atlas; loading it again brings them back.
        /// </summary>
        public override void ReleaseSpriteData(string id)
        {
            // Forgetting the atlas name lets RegisterSpriteAtlas read the file again; animations
            // already built from these sprites stay in s_templates.
            s_atlases.Remove(id);
            // Names are collected first because removing from a Dictionary while enumerating it
            // throws.
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, SpriteData> pair in s_sprites)
            {
                if (pair.Value.Atlas == id)
                {
                    names.Add(pair.Key);
                }
            }
            foreach (string name in names)
            {
                s_sprites.Remove(name);
            }
        }

        #endregion
    }
}
