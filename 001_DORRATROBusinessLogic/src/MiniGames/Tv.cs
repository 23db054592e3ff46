/*
 * Runs a television puzzle driven by Player.Data flags: tv_insulated from taping over the sparks,
 * tv_knob_used from fitting the knob, tv_knob_turned from turning it, tv_tape_used from inserting
 * the videotape, and finally tv_win. The knob can be fitted at any time, but turning it needs both
 * tape and knob, and the videotape needs the turned knob. The constructor sets each sprite's
 * visibility from these flags, so a reopened TV shows its saved state. Inserting the tape starts a
 * timed chain (UseTape, InsertTape, PlayTape, CompleteGame) with Controlling off until the last
 * step.
 */
using System.Collections.Generic;
using DORRATRO.BusinessLogic;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
    public class Tv : BaseMiniGame
    {
        private WindowObject m_knob;

        private WindowObject m_greenLight;

        private WindowObject m_noise;

        private WindowObject m_anim;

        private WindowObject m_animStill;

        private WindowObject m_shine;

        private WindowObject m_sparks;

        private WindowObject m_insulation;

        private WindowObject m_videoCover;

        private WindowObject m_videoCap;

        private WindowObject m_videoTape;

        public Tv(GameController controller, PlayerBase player, Vector2 startPosition)
            : base(controller,
                   controller.CreateSprite("back_tv", startPosition),
                 player)
        {
            m_sparks = new WindowObject(this, controller.CreateSprite("tv_spark", new Vector2(1106, 810)));
            // Sparks show until insulated; the tape and the green light show exactly when the
            // sparks do not.
            m_sparks.Visible = !Player.Data.ContainsKey("tv_insulated");
            AddChild(m_sparks);

            m_insulation = new WindowObject(this, controller.CreateSprite("tv_ins_tape", new Vector2(1130, 861)));
            m_insulation.Visible = !m_sparks.Visible;
            AddChild(m_insulation);

            m_greenLight = new WindowObject(this, controller.CreateSprite("tv_light_green", new Vector2(1035, 976)));
            m_greenLight.Visible = !m_sparks.Visible;
            AddChild(m_greenLight);

            m_knob = new WindowObject(this, controller.CreateSprite("tv_knob", new Vector2(982, 266)));
            m_knob.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            // The knob appears once fitted. The angle 86 matches TurnKnob's rotation, so a turned
            // knob reloads at its final angle.
            m_knob.Visible = Player.Data.ContainsKey("tv_knob_used");
            if (Player.Data.ContainsKey("tv_knob_turned"))
            {
                m_knob.Rotation = 86;
            }
            AddChild(m_knob);

            m_noise = new WindowObject(this, controller.CreateSprite("tv_noise", new Vector2(181, 160)));
            m_noise.Scale = 2f;
            // Static noise shows between turning the knob and inserting the tape; afterwards the
            // still frame takes its place.
            m_noise.Visible = Player.Data.ContainsKey("tv_knob_turned") && !Player.Data.ContainsKey("tv_tape_used");
            AddChild(m_noise);

            m_anim = new WindowObject(this, controller.CreateSprite("tv_anim", new Vector2(181, 160)));
            m_anim.Scale = 2f;
            // The moving animation is shown only briefly, by CompleteGame.
            m_anim.Visible = false;
            AddChild(m_anim);
            m_animStill = new WindowObject(this, controller.CreateSprite("tv_anim_still", new Vector2(181, 160)));
            m_animStill.Scale = 2f;
            m_animStill.Visible = Player.Data.ContainsKey("tv_tape_used");
            AddChild(m_animStill);

            m_shine = new WindowObject(this, controller.CreateSprite("tv_shine", new Vector2(100, 82)));
            m_shine.Scale = 4f;
            m_shine.Sprite.Blink(4000);
            AddChild(m_shine);

            // Tape and cap appear only during the insertion sequence.
            m_videoTape = new WindowObject(this, controller.CreateSprite("tv_tape", new Vector2(253, 1040)));
            m_videoTape.Rotation = -90;
            m_videoTape.Visible = false;
            AddChild(m_videoTape);

            m_videoCap = new WindowObject(this, controller.CreateSprite("tv_tape_cap", new Vector2(223, 873)));
            m_videoCap.Rotation = -90;
            m_videoCap.Visible = false;
            AddChild(m_videoCap);

            m_videoCover = new WindowObject(this, controller.CreateSprite("tv_tape_cover", new Vector2(600, 884)));
            m_videoCover.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            AddChild(m_videoCover);

            // While sparking, the spark sound starts after 500 ms, unless the TV was closed or
            // insulated meanwhile; otherwise the noise sound plays only when the noise screen is
            // visible.
            if (!Player.Data.ContainsKey("tv_insulated"))
            {
                ((GameController)Controller).AddAction(new SimpleAction(() =>
                {
                    if (Controlling && !Player.Data.ContainsKey("tv_insulated"))
                        GameSound.PlaySound("tv_sparks");
                }, 500));
            }
            else if (m_noise.Visible)
            {
                GameSound.PlaySound("tv_noise");
            }
        }

        /// <summary>
        /// Stops the sparks, playback and noise sounds so they do not outlive the window.
        /// </summary>
        public override void Remove()
        {
            GameSound.StopSound("tv_sparks");
            GameSound.StopSound("tv_play");
            GameSound.StopSound("tv_noise");
            base.Remove();
        }

        /// <summary>
        /// Each release does at most one thing, tried in order; tv_win ends all interaction.
        /// </summary>
        public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (base.Touch(x, y, press, unpress, pointer))
            {
                return true;
            }
            if (Player.Data.ContainsKey("tv_win"))
            {
                return false;
            }
            if (!Player.Data.ContainsKey("tv_insulated"))
            {
                if (unpress && m_sparks.Sprite.HitTest(x, y) && Player.CurrentItem == "item_insulating_tape")
                {
                    UseInsulation();
                    return true;
                }
            }
            // Tapping the visible sparks without the tape only replays their sound.
            if (unpress && m_sparks.Visible && m_sparks.Sprite.HitTest(x, y))
            {
                GameSound.PlaySound("tv_sparks");
                return true;
            }
            if (!Player.Data.ContainsKey("tv_knob_used"))
            {
                if (unpress && m_knob.Sprite.HitTest(x, y) && Player.CurrentItem == "item_knob_tv")
                {
                    UseKnob();
                    return true;
                }
            }
            // Turning needs insulation, a fitted knob that is not yet turned, and an empty hand.
            if (Player.Data.ContainsKey("tv_insulated") && Player.Data.ContainsKey("tv_knob_used")
                && !Player.Data.ContainsKey("tv_knob_turned"))
            {
                if (unpress && m_knob.Sprite.HitTest(x, y) && Player.CurrentItem == null)
                {
                    TurnKnob();
                    return true;
                }
            }
            if (Player.Data.ContainsKey("tv_knob_turned") && !Player.Data.ContainsKey("tv_tape_used"))
            {
                // No hit test here: once the knob is turned, releasing the videotape anywhere in
                // the window inserts it.
                if (unpress && Player.CurrentItem == "item_videotape")
                {
                    UseTape();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses up the tape, swaps the sparks for the taped wire and green light, and stops the
        /// sparks sound.
        /// </summary>
        private void UseInsulation()
        {
            Player.Data["tv_insulated"] = true;
            Player.RemoveItem("item_insulating_tape");
            m_sparks.Visible = false;
            m_insulation.Visible = true;
            m_greenLight.Visible = true;
            GameSound.PlaySound("tape");
            GameSound.StopSound("tv_sparks");
        }

        private void UseKnob()
        {
            Player.Data["tv_knob_used"] = true;
            m_knob.Visible = true;
            Player.RemoveItem("item_knob_tv");
            GameSound.PlaySound("set");
        }

        /// <summary>
        /// The flag and the noise sound start at once, but the noise image appears only when the
        /// 86-degree turn over AppearDuration ends.
        /// </summary>
        private void TurnKnob()
        {
            Player.Data["tv_knob_turned"] = true;
            m_knob.Rotate(86, AppearDuration, () => { m_noise.Visible = true; });
            GameSound.PlaySound("button");
            GameSound.PlaySound("tv_noise");
        }

        /// <summary>
        /// Turns Controlling off, shows the tape and cap outside the slot, hides the cover, and
        /// starts InsertTape 1000 later.
        /// </summary>
        private void UseTape()
        {
            Controlling = false;
            Player.Data["tv_tape_used"] = true;
            Player.RemoveItem("item_videotape");
            m_videoCap.Visible = true;
            m_videoTape.Visible = true;
            m_videoCover.Visible = false;
            ((GameController)Controller).AddAction(new SimpleAction(InsertTape, 1000));
        }

        private void InsertTape()
        {
            // Slides the tape from y 1040 to 942 over 500, then calls PlayTape.
            m_videoTape.Move(new Vector2(253, 942), 500, PlayTape);
            GameSound.PlaySound("videotape");
        }

        /// <summary>
        /// Swaps the noise sound for playback, fades the tape out while the cover fades back in,
        /// and completes 1300 later.
        /// </summary>
        private void PlayTape()
        {
            GameSound.StopSound("tv_noise");
            GameSound.PlaySound("tv_play");
            m_videoTape.Sprite.Fade(AppearDuration);
            m_videoCover.Sprite.FadeIn(AppearDuration);
            m_videoCover.Visible = true;
            ((GameController)Controller).AddAction(new SimpleAction(CompleteGame, 1300));
        }

        /// <summary>
        /// Restores Controlling and shows the animation for 1100 before leaving the still frame.
        /// The constructor also shows that frame on reload, since tv_tape_used is set.
        /// </summary>
        private void CompleteGame()
        {
            Controlling = true;
            m_videoCap.Visible = false;
            m_videoTape.Visible = false;
            m_noise.Visible = false;
            m_anim.Visible = true;
            ((GameController)Controller).AddAction(new SimpleAction(() => { m_anim.Visible = false; m_animStill.Visible = true; }, 1100));
            Player.Data["tv_win"] = true;
        }
    }
}
