/*
 * Provides an invisible, touch-only window object. Its DummySprite keeps position, size, scale,
 * rotation and pivot so that hit testing and point lookups work, but it draws nothing and has no
 * animation. Touch forwards each touch to the OnTouch event while the object is enabled. The
 * sprite's IsChanged flag starts set, and geometry setters set it again only for changes larger
 * than the epsilons.
 */
using ElmeTro.UI;
using ElmeTro.Utility;
using System;

namespace DORRATRO.BusinessLogic
{
    public class DummyObject : WindowObject
    {
        private bool m_enabled;

        /// <summary>
        /// The base receives a DummySprite built from the same position and size, and the object
        /// starts enabled.
        /// </summary>
        public DummyObject(WindowObject parent, Vector2 position, Vector2 size) : base(
                parent,
                new DummySprite(position, size))
        {
            m_enabled = true;
        }

        public event TouchDelegate OnTouch;


        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                m_enabled = value;
            }
        }

        public override void Draw(object canvas)
        {
        }

        /// <summary>
        /// While enabled, every touch goes to OnTouch and counts as handled, so
        /// GameController.OnTouch stops before the windows beneath. When disabled, it returns false
        /// and the touch passes on.
        /// </summary>
        public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (m_enabled)
            {
                OnTouch(x, y, press, unpress, pointer);
                return true;
            }
            return false;
        }

        public class DummySprite : SpriteBase
        {
            private Vector2 m_position;
            private Vector2 m_size;
            /// <summary>
            /// Stored in pixels, not as a fraction, because the PivotShift setter multiplies by
            /// Size before storing.
            /// </summary>
            private Vector2 m_pivotShift;

            /// <summary>
            /// These are the minimum changes that mark the sprite changed: pixels for position and
            /// pivot, plus rotation and scale deltas. Smaller changes still update the value but
            /// leave m_changed as it was.
            /// </summary>
            private static float PositionEpsilon = 1f;
            private static float AngleEpsilon = 0.005f;
            private static float ScaleEpsilon = 0.01f;

            private bool m_changed;

            private float m_rotation;
            private float m_scale;

            private object m_tag;

            public DummySprite(Vector2 position, Vector2 size)
            {
                m_position = position;
                m_size = size;
                m_scale = 1f;
                m_rotation = 0f;
                m_pivotShift = new Vector2(0f, 0f);
                // Starts marked changed, so the first IsChanged read reports true.
                m_changed = true;
            }

            public override Vector2 Size
            {
                get
                {
                    return m_size;
                }
            }

            public override Vector2 ActualSize
            {
                get
                {
                    // Unscaled size times Scale, so 100x40 at scale 2 gives 200x80.
                    return m_size*m_scale;
                }
            }

            public override bool IsChanged
            {
                get
                {
                    return m_changed;
                }
            }

            /// <summary>
            /// With no animation, Frame and Percent read as zero and ignore writes.
            /// </summary>
            public override int Frame
            {
                get
                {
                    return 0;
                }
                set
                {
                    
                }
            }

            public override float Scale
            {
                get
                {
                    return m_scale;
                }
                set
                {
                    // The epsilon test runs only while m_changed is false, and this setter only
                    // ever sets the flag, never clears it.
                    if (!m_changed && (Math.Abs(m_scale - value) >= ScaleEpsilon))
                    {
                        m_changed = true;
                    }
                    m_scale = value;
                }
            }

            public override Vector2 Position
            {
                get
                {
                    return m_position;
                }
                set
                {
                    if (!m_changed && (value.DistanceAvr(m_position) > PositionEpsilon))
                    {
                        m_changed = true;
                    }
                    m_position.X = value.X;
                    m_position.Y = value.Y;
                }
            }

            public override Vector2 PivotShift
            {
                get
                {
                    return m_pivotShift;
                }
                set
                {
                    // The incoming value is a fraction of Size: (0.5, 0.5) on a 100x40 sprite
                    // stores (50, 20).
                    value *= Size;
                    if (!m_changed && (value.DistanceAvr(m_pivotShift) > ScaleEpsilon))
                    {
                        m_changed = true;
                    }
                    m_pivotShift.X = value.X;
                    m_pivotShift.Y = value.Y;
                }
            }

            public override float Rotation
            {
                get
                {
                    return m_rotation;
                }
                set
                {
                    if (!m_changed && (Math.Abs(m_rotation - value) >= AngleEpsilon))
                    {
                        m_changed = true;
                    }
                    m_rotation = value;
                }
            }

            public override float Percent
            {
                get
                {
                    return 0f;
                }
                set
                {
                    
                }
            }

            public override Vector2 CollisionPoint
            {
                get
                {
                    return GetPoint(0f, 0f);
                }
            }

            public override object Tag
            {
                get
                {
                    return m_tag;
                }
                set
                {
                    m_tag = value;
                }
            }

            /// <summary>
            /// An axis-aligned box whose top-left is Position minus the scaled pivot; rotation is
            /// ignored. Position (200,100), pivot (50,20) and scale 2 give x=100, y=60 and a 200x80
            /// box.
            /// </summary>
            public override bool HitTest(float px, float py)
            {
                float x = m_position.X - m_pivotShift.X * m_scale;
                float y = m_position.Y - m_pivotShift.Y * m_scale;
                RectangleF rect = new RectangleF(x, y, ActualSize.X, ActualSize.Y);
                return rect.Contains(px, py);
            }

            /// <summary>
            /// Maps fractions of the sprite to screen points. (0,0) is the top-left of the HitTest
            /// box, which CollisionPoint uses. With a centered pivot, (0.5,0.5) returns Position
            /// itself.
            /// </summary>
            public override Vector2 GetPoint(float percentX, float percentY)
            {
                float x = m_position.X - (m_pivotShift.X - m_size.X*percentX)*m_scale;
                float y = m_position.Y - (m_pivotShift.Y - m_size.Y*percentY)*m_scale;
                return new Vector2(x, y);
            }

            /// <summary>
            /// The animation, drawing, fading and lifecycle overrides below do nothing, and Fade
            /// and FadeIn report zero.
            /// </summary>
            public override void SetIdleAnimation(int id)
            {
            }

            public override int PlayAnimation(int id)
            {
                return 0;
            }

            public override void Draw(object canvas)
            {
            }

            public override int Fade(int time)
            {
                return 0;
            }

            public override int FadeIn(int time)
            {
                return 0;
            }

            public override void ColorTint(int color)
            {
            }

            public override void Blink(int time)
            {
            }

            public override void Release()
            {
            }
            public override void Update()
            {
            }

            public override void Pause()
            {
            }
            public override void Resume()
            {
            }
        }
    }
}
