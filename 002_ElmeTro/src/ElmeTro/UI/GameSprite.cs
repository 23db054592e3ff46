/*
 * Draws one frame of the current animation with a screen transform, alpha and tint, working out
 * from game time which frame shows. Frame adds the time since m_animationStart to a base frame;
 * Pause freezes that time and Resume moves the start by the paused span. PlayAnimation runs a
 * one-shot animation until m_playEnd, and then Update goes back to the idle one. Draw multiplies
 * the fade alpha, the blink pulse and the tint's alpha byte.
 */
using System;
using System.Collections.Generic;
using ElmeTro.OpenGL;
using ElmeTro.Utility;

namespace ElmeTro.UI
{
    /// <summary>
    /// A sprite drawn through its animations. An animation with a speed above 0 plays and loops; at
    /// speed 0 the frame is the one Frame chose. Alpha goes to 0 with Fade and to 1 with FadeIn;
    /// Blink pulses it.
    /// </summary>
    public class GameSprite : SpriteBase
    {
        public static class GameTextureFlags
        {
            /// <summary>
            /// The atlas holds large textures whose sides need not be powers of two.
            /// </summary>
            public const int LargePlusNpot = 1;
        }

        /// <summary>
        /// Animations by id; m_playEnd is the game time at which Update drops a played animation
        /// for m_idleAnimation.
        /// </summary>
        private readonly IDictionary<int, Animation> m_animations;
        private Animation m_animation;
        private int m_idleAnimation;
        private long m_playEnd;

        private Vector2 m_position;
        private Vector2 m_pivotShift;
        private float m_scale = 1f;
        private float m_rotation;
        private object m_tag;
        private bool m_changed = true;

        /// <summary>
        /// The shown frame is m_frame plus the whole frame times since m_animationStart; while
        /// m_paused, m_pauseTime stands in for now.
        /// </summary>
        private int m_frame;
        private long m_animationStart;
        private bool m_paused;
        private long m_pauseTime;

        /// <summary>
        /// Alpha runs linearly from m_alphaFrom to m_alphaTo over m_alphaTime ms from m_alphaStart;
        /// a positive m_blinkTime pulses it on top.
        /// </summary>
        private int m_tint = unchecked((int)0xffffffff);
        private float m_alphaFrom = 1f;
        private float m_alphaTo = 1f;
        private long m_alphaStart;
        private int m_alphaTime;
        private int m_blinkTime;

        public GameSprite(IDictionary<int, Animation> animations, int idleAnimation, Vector2 position)
        {
            m_animations = animations;
            m_position = position;
            SetIdleAnimation(idleAnimation);
        }

        public override Vector2 Size
        {
            get { return new Vector2(m_animation.Width, m_animation.Height); }
        }

        public override Vector2 ActualSize
        {
            get { return Size * m_scale; }
        }

        public override bool IsChanged
        {
            // True while the sprite may look different from the last Update, which clears
            // m_changed: a changed transform or frame, a playing animation, a blink, or a fade
            // still inside its time.
            get { return m_changed || Playing || m_blinkTime > 0 || GameTime.Now - m_alphaStart < m_alphaTime; }
        }

        private bool Playing
        {
            get { return !m_paused && Animates; }
        }

        /// <summary>
        /// A speed of 0 gives a frame time that is not a positive int: such an animation stands
        /// on the frame Frame chose.
        /// </summary>
        private bool Animates
        {
            get { return m_animation.FrameCount > 1 && m_animation.FrameTime > 0 && m_animation.FrameTime < int.MaxValue; }
        }

        public override int Frame
        {
            get
            {
                int frame = m_frame;
                if (Animates)
                {
                    // Example: FrameTime 66, m_frame 0 and 200 ms since the start give frame 3;
                    // with 5 frames the modulo wraps back to 0 at 330 ms.
                    frame += (int)(((m_paused ? m_pauseTime : GameTime.Now) - m_animationStart) / m_animation.FrameTime);
                }
                return frame % m_animation.FrameCount;
            }
            set
            {
                m_changed |= value != m_frame;
                m_frame = value;
                // Restarting the clock makes the set frame show at once; under Pause the start is
                // the pause time, so the elapsed part stays 0 until Resume.
                m_animationStart = m_paused ? m_pauseTime : GameTime.Now;
            }
        }

        public override float Scale
        {
            get { return m_scale; }
            set
            {
                m_changed |= value != m_scale;
                m_scale = value;
            }
        }

        public override Vector2 Position
        {
            get { return m_position; }
            set
            {
                m_changed |= value.X != m_position.X || value.Y != m_position.Y;
                m_position = value;
            }
        }

        /// <summary>
        /// Set as a fraction of Size, read in units.
        /// </summary>
        public override Vector2 PivotShift
        {
            get { return m_pivotShift; }
            set
            {
                // Stored in units of the Size of the animation current when it is set; a later
                // animation of another size keeps the same units.
                m_pivotShift = value * Size;
                m_changed = true;
            }
        }

        public override float Rotation
        {
            get { return m_rotation; }
            set
            {
                m_changed |= value != m_rotation;
                m_rotation = value;
            }
        }

        public override float Percent
        {
            get { return Frame / (float)m_animation.FrameCount; }
            set { Frame = (int)(value * m_animation.FrameCount); }
        }

        public override Vector2 CollisionPoint
        {
            get { return GetPoint(0f, 0f); }
        }

        public override object Tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        private Vector2 Pivot
        {
            get { return new Vector2(m_animation.PivotX + m_pivotShift.X, m_animation.PivotY + m_pivotShift.Y); }
        }

        /// <summary>
        /// Tests the box as it is drawn: the point is turned back about Position by Rotation in
        /// degrees, as GLSprite.Draw turns the quad, then tested against the unturned box.
        /// </summary>
        public override bool HitTest(float px, float py)
        {
            Vector2 point = m_position + (new Vector2(px, py) - m_position).Rotated(-m_rotation);
            Vector2 topLeft = GetPoint(0f, 0f);
            return new RectangleF(topLeft.X, topLeft.Y, ActualSize.X, ActualSize.Y).Contains(point.X, point.Y);
        }

        public override Vector2 GetPoint(float percentX, float percentY)
        {
            // Example: Size 100x50, an animation pivot of 0, a PivotShift of 0.5 (50,25 units),
            // scale 2 and Position 400,300 give GetPoint(0,0) = 300,250, the scaled top-left
            // corner.
            return m_position - (Pivot - Size * new Vector2(percentX, percentY)) * m_scale;
        }

        public override void SetIdleAnimation(int id)
        {
            // An id not in the dictionary leaves the idle and the current animation as they were.
            if (m_animations.ContainsKey(id))
            {
                m_idleAnimation = id;
                StartAnimation(id);
            }
        }

        /// <summary>
        /// Plays the animation once, then goes back to the idle one. Returns its length in ms.
        /// </summary>
        public override int PlayAnimation(int id)
        {
            if (!m_animations.ContainsKey(id))
            {
                return 0;
            }
            StartAnimation(id);
            m_playEnd = GameTime.Now + m_animation.Time;
            return m_animation.Time;
        }

        private void StartAnimation(int id)
        {
            m_animation = m_animations[id];
            m_frame = 0;
            m_animationStart = GameTime.Now;
            m_changed = true;
        }

        public override void Draw(object canvas)
        {
            float alpha = Alpha;
            if (m_blinkTime > 0)
            {
                // The factor is 1 at the start of each period and 0 halfway; with Blink(1000), 500
                // ms into a period the alpha is 0 and nothing is drawn.
                alpha *= 0.5f + 0.5f * (float)Math.Cos(2 * Math.PI * (GameTime.Now % m_blinkTime) / m_blinkTime);
            }
            // The tint's own alpha byte scales the result: a tint alpha of 255 and an alpha of 0.5
            // give 127.
            int tintAlpha = (m_tint >> 24) & 0xff;
            int a = (int)(tintAlpha * alpha);
            if (a <= 0)
            {
                return;
            }
            int color = (a << 24) | (m_tint & 0xffffff);
            m_animation.DrawFrame(Frame, m_position.X, m_position.Y, m_pivotShift.X, m_pivotShift.Y, color, false, m_rotation, m_scale);
        }

        private float Alpha
        {
            get
            {
                // A time of 0 or less reaches the target at once; otherwise t stops at 1. Example:
                // Fade(500) from 1 gives 0.5 after 250 ms.
                float t = m_alphaTime <= 0 ? 1f : Math.Min(1f, (GameTime.Now - m_alphaStart) / (float)m_alphaTime);
                return m_alphaFrom + (m_alphaTo - m_alphaFrom) * t;
            }
        }

        private int FadeTo(float alpha, int time)
        {
            // Starting from the alpha shown now lets a fade turn back midway without a jump.
            m_alphaFrom = Alpha;
            m_alphaTo = alpha;
            m_alphaStart = GameTime.Now;
            m_alphaTime = time;
            return time;
        }

        public override int Fade(int time)
        {
            return FadeTo(0f, time);
        }

        public override int FadeIn(int time)
        {
            return FadeTo(1f, time);
        }

        public override void ColorTint(int color)
        {
            m_tint = (color & unchecked((int)0xff000000)) == 0 ? color | unchecked((int)0xff000000) : color;
        }

        public override void Blink(int time)
        {
            m_blinkTime = time;
        }

        public override void Release()
        {
            m_animations.Clear();
        }

        public override void Update()
        {
            m_changed = false;
            // This runs after m_changed is cleared, and StartAnimation sets it again, so the
            // return to idle counts as a change.
            if (m_animation.ID != m_idleAnimation && GameTime.Now >= m_playEnd)
            {
                StartAnimation(m_idleAnimation);
            }
        }

        public override void Pause()
        {
            if (!m_paused)
            {
                // A second Pause keeps the first pause time, so the frame stays where it first
                // stopped.
                m_pauseTime = GameTime.Now;
                m_paused = true;
            }
        }

        public override void Resume()
        {
            if (m_paused)
            {
                // Example: started at 800, paused at 1000, resumed at 1500: the start moves to
                // 1300, so 200 ms have elapsed, as at the pause.
                m_animationStart += GameTime.Now - m_pauseTime;
                m_paused = false;
            }
        }
    }
}
