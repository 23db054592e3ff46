using System;
using System.Collections.Generic;
using ElmeTro.Utility;

namespace ElmeTro.UI
{
    /// <summary>
    /// A node of the screen tree. Position, Scale and Rotation are local to the parent; Update
    /// turns them into the sprite's screen transform. Move, Rotate and ScaleTo run linearly over
    /// game time and call their callback once at the end.
    /// </summary>
    public class WindowObject
    {
        private WindowObject m_parent;
        private readonly SpriteBase m_sprite;
        private readonly List<WindowObject> m_children = new List<WindowObject>();

        private Vector2 m_position;
        private float m_scale;
        private bool m_scaleSet;
        private float m_rotation;
        private bool m_visible;

        private Tween m_move;
        private Vector2 m_moved;
        private Tween m_rotate;
        private Tween m_scaleTo;

        public WindowObject(WindowObject parent, SpriteBase sprite)
        {
            m_parent = parent;
            m_sprite = sprite;
            m_position = sprite.Position;
            m_scale = 1f;
            m_visible = true;
        }

        public WindowObject Parent
        {
            get { return m_parent; }
        }

        public SpriteBase Sprite
        {
            get { return m_sprite; }
        }

        public List<WindowObject> Children
        {
            get { return m_children; }
        }

        public Vector2 Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        public float Scale
        {
            get { return m_scale; }
            set
            {
                m_scale = value;
                m_scaleSet = true;
            }
        }

        /// <summary>
        /// A scale the object starts at without its code having set one; AddChild puts it back to
        /// 1, relative to the new parent.
        /// </summary>
        protected void StartScale(float scale)
        {
            m_scale = scale;
        }

        public float Rotation
        {
            get { return m_rotation; }
            set { m_rotation = value; }
        }

        public bool Visible
        {
            get { return m_visible; }
            set { m_visible = value; }
        }

        /// <summary>
        /// The screen point of Position: the parent's screen position plus the local position,
        /// scaled and turned by the parent's screen scale and rotation.
        /// </summary>
        public Vector2 ActualPosition
        {
            get
            {
                if (m_parent == null)
                {
                    return m_position;
                }
                return m_parent.ActualPosition + (m_position * m_parent.ActualScale).Rotated(m_parent.ActualRotation);
            }
        }

        public float ActualScale
        {
            get { return m_parent == null ? m_scale : m_parent.ActualScale * m_scale; }
        }

        public float ActualRotation
        {
            get { return m_parent == null ? m_rotation : m_parent.ActualRotation + m_rotation; }
        }

        /// <summary>
        /// Adds a child on top of the others; a child already there moves to the top. A child
        /// whose code set no scale is at 1 relative to this object.
        /// </summary>
        public virtual void AddChild(WindowObject child)
        {
            m_children.Remove(child);
            m_children.Add(child);
            child.m_parent = this;
            if (!child.m_scaleSet)
            {
                child.m_scale = 1f;
            }
        }

        /// <summary>
        /// Takes this object out of its parent.
        /// </summary>
        public virtual void Remove()
        {
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
        }

        public void Move(Vector2 target, int time, Action done = null)
        {
            m_moved = m_position;
            Start(ref m_move, new Tween(new[] { m_position.X, m_position.Y }, new[] { target.X, target.Y }, time, done, v =>
            {
                // A position set while the move runs shifts the rest of the move with it, as a
                // magnet steered sideways while it drops.
                Vector2 value = new Vector2(v[0], v[1]);
                m_position = value + (m_position - m_moved);
                m_moved = value;
            }));
        }

        public void Rotate(float angle, int time, Action done = null)
        {
            Start(ref m_rotate, new Tween(new[] { m_rotation }, new[] { angle }, time, done, v => m_rotation = v[0]));
        }

        public void ScaleTo(float scale, int time, Action done = null)
        {
            Start(ref m_scaleTo, new Tween(new[] { m_scale }, new[] { scale }, time, done, v => Scale = v[0]));
        }

        /// <summary>
        /// Runs the tween in its slot; a zero time acts at once.
        /// </summary>
        private static void Start(ref Tween slot, Tween tween)
        {
            slot = tween;
            if (tween.Finished)
            {
                tween.Apply();
                End(ref slot, tween);
            }
        }

        /// <summary>
        /// Empties the slot and calls back once the tween's time is over, unless another tween has
        /// taken its slot meanwhile.
        /// </summary>
        private static void End(ref Tween slot, Tween tween)
        {
            if (tween != null && tween.Finished && slot == tween)
            {
                slot = null;
                tween.Complete();
            }
        }

        /// <summary>
        /// Advances the running tweens, pushes the screen transform into the sprite, visible or
        /// not, and updates the sprite and the children. Returns true: the update has run.
        /// </summary>
        public virtual bool Update()
        {
            Tween move = m_move, rotate = m_rotate, scale = m_scaleTo;
            foreach (Tween tween in new[] { move, rotate, scale })
            {
                if (tween != null)
                {
                    tween.Apply();
                }
            }

            m_sprite.Position = ActualPosition;
            m_sprite.Scale = ActualScale;
            m_sprite.Rotation = ActualRotation;
            m_sprite.Update();

            foreach (WindowObject child in m_children.ToArray())
            {
                child.Update();
            }

            // Callbacks run last, so one that starts a new tween or removes this object sees a
            // finished state.
            End(ref m_move, move);
            End(ref m_rotate, rotate);
            End(ref m_scaleTo, scale);
            return true;
        }

        /// <summary>
        /// Draws the sprite when visible, then the children, each by its own Visible: a hidden
        /// fish still shows its slices, and the aquarium hides only its own back.
        /// </summary>
        public virtual void Draw(object canvas)
        {
            if (m_visible)
            {
                m_sprite.Draw(canvas);
            }
            foreach (WindowObject child in m_children.ToArray())
            {
                child.Draw(canvas);
            }
        }

        /// <summary>
        /// Offers the touch to the children from the top down: the first that is visible, hit and
        /// takes it ends the search.
        /// </summary>
        public virtual bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            WindowObject[] children = m_children.ToArray();
            for (int i = children.Length - 1; i >= 0; i--)
            {
                WindowObject child = children[i];
                if (child.Visible && child.Sprite.HitTest(x, y) && child.Touch(x, y, press, unpress, pointer))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A linear change of some values over game time.
        /// </summary>
        private class Tween
        {
            private readonly float[] m_from;
            private readonly float[] m_to;
            private readonly long m_start;
            private readonly int m_time;
            private readonly Action m_done;
            private readonly Action<float[]> m_apply;

            public Tween(float[] from, float[] to, int time, Action done, Action<float[]> apply)
            {
                m_apply = apply;
                m_from = from;
                m_to = to;
                m_start = GameTime.Now;
                m_time = time;
                m_done = done;
            }

            public bool Finished
            {
                get { return GameTime.Now - m_start >= m_time; }
            }

            /// <summary>
            /// Sets the values reached by now.
            /// </summary>
            public void Apply()
            {
                m_apply(Value);
            }

            private float[] Value
            {
                get
                {
                    if (Finished)
                    {
                        return m_to;
                    }
                    float t = (GameTime.Now - m_start) / (float)m_time;
                    float[] result = new float[m_from.Length];
                    for (int i = 0; i < result.Length; i++)
                    {
                        result[i] = m_from[i] + (m_to[i] - m_from[i]) * t;
                    }
                    return result;
                }
            }

            public void Complete()
            {
                if (m_done != null)
                {
                    m_done();
                }
            }
        }
    }
}
