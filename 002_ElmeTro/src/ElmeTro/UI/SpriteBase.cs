using ElmeTro.Utility;

namespace ElmeTro.UI
{
    /// <summary>
    /// A drawable sprite. Position, Scale and Rotation (in degrees) are absolute screen values,
    /// pushed in by the WindowObject that owns the sprite. PivotShift is set as a fraction of Size
    /// and read back in units.
    /// </summary>
    public abstract class SpriteBase
    {
        public abstract Vector2 Size { get; }
        public abstract Vector2 ActualSize { get; }
        public abstract bool IsChanged { get; }
        public abstract int Frame { get; set; }
        public abstract float Scale { get; set; }
        public abstract Vector2 Position { get; set; }
        public abstract Vector2 PivotShift { get; set; }
        public abstract float Rotation { get; set; }
        public abstract float Percent { get; set; }
        public abstract Vector2 CollisionPoint { get; }
        public abstract object Tag { get; set; }

        /// <summary>
        /// Whether the screen point lies on the sprite.
        /// </summary>
        public abstract bool HitTest(float px, float py);
        public abstract Vector2 GetPoint(float percentX, float percentY);
        public abstract void SetIdleAnimation(int id);
        public abstract int PlayAnimation(int id);
        public abstract void Draw(object canvas);
        /// <summary>
        /// Takes the alpha to 0 over time ms; returns that time.
        /// </summary>
        public abstract int Fade(int time);
        /// <summary>
        /// Takes the alpha to 1 over time ms; returns that time.
        /// </summary>
        public abstract int FadeIn(int time);
        /// <summary>
        /// Tints the sprite with 0xAARRGGBB, or 0xRRGGBB when the alpha byte is 0.
        /// </summary>
        public abstract void ColorTint(int color);
        public abstract void Blink(int time);
        public abstract void Release();
        public abstract void Update();
        public abstract void Pause();
        public abstract void Resume();
    }
}
