/*
 * Runs a radio puzzle whose progress lives in the player's Data flags. The lamp item must first be
 * placed (radio_lamp_put). Then four sliding lines are tuned onto fixed target cells, which opens
 * the lid (radio_open), and tapping the revealed tape hands out a video tape item (radio_win). The
 * constructor rebuilds the scene from those flags on every visit, so a reopened radio shows the
 * solved layout rather than a new shuffle. Touch gates input by the same flags in stage order: a
 * pressed button picks which pair of lines the knobs drive, and RotateKnob shifts them one cell.
 * CheckCompleted, also reached through OnHelp, turns Controlling off and schedules OpenGame, which
 * in turn schedules GameOpened to turn it back on.
 */
using System;
using System.Collections.Generic;

using ElmeTro;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames {
    public class Radio : BaseMiniGame {
        /// <summary>
        /// Divisor of the distance in RadioObject.MoveTo, so at 1 a move's duration equals the
        /// pixels travelled: one 125-pixel cell step lasts 125.
        /// </summary>
        private static readonly int s_moveSpeed = 1;
        private static float s_startPosition = 476;
        private static float s_positionStep = 125;
        /// <summary>
        /// Horizontal stops shared by every line, filled by the static constructor as 476 + 125 *
        /// i, so cell 0 is at 476 and cell 8 at 1476.
        /// </summary>
        private static float[] s_positions = new float[9];

        static Radio() {
            for (int i = 0; i < s_positions.Length; i++)
                s_positions[i] = s_startPosition + s_positionStep * i;
        }

        /// <summary>
        /// A sliding line that remembers its solved cell and its current cell; Index is kept apart
        /// from the sprite position so the puzzle logic can read it while a move is still
        /// animating.
        /// </summary>
        private class RadioObject : WindowObject {
            private readonly int m_targetIndex;
            private int m_index;

            public RadioObject(WindowObject parent, SpriteBase sprite, int targetIndex, int index)
                : base(parent, sprite) {
                this.m_targetIndex = targetIndex;
                this.m_index = index;
            }

            public int TargetIndex {
                get { return this.m_targetIndex; }
            }

            public int Index {
                get { return this.m_index; }
                set { this.m_index = value; }
            }

            /// <summary>
            /// Moves horizontally to a cell, keeping the current Y. A nonzero speed animates over
            /// distance / speed truncated to int, e.g. 250 pixels at speed 1 gives 250; speed 0
            /// snaps at once, as used when laying out the scene. Callers set Index themselves.
            /// </summary>
            public void MoveTo(int cell, int speed, Action callback) {
                Vector2 target = new Vector2(s_positions[cell], this.Position.Y);
                if (speed != 0)
                    this.Move(target, (int) (target.Distance(this.Position) / speed), callback);
                else
                    this.Position = target;
            }
        }

        private WindowObject m_radioLid;
        private WindowObject m_videoTape;
        private WindowObject m_radioLamp;
        private WindowObject m_lightGreen;

        private WindowObject m_knobRight, m_knobLeft;
        private WindowObject[] m_buttons;
        private WindowObject[] m_tracks;
        /// <summary>
        /// Line i belongs to track i; RotateKnob moves a line only while its track is visible.
        /// </summary>
        private RadioObject[] m_lines;

        /// <summary>
        /// Angle shared by both knobs, changed by 30 per turn and never wrapped.
        /// </summary>
        private float m_knobRotation;

        /// <summary>
        /// Stays -1 until a button is pressed, and the knobs do nothing until then.
        /// </summary>
        private int m_currentButton = -1;
        private int[] m_targetPositions = new int[] {2, 7, 4, 1};

        public Radio(GameController controller, PlayerBase player, Vector2 startPosition)
            : base(controller, controller.CreateSprite("radio_back", startPosition), player, true, true, true) {
            this.m_radioLid = new WindowObject(this, controller.CreateSprite("radio_lid_open", new Vector2(66, 5)));
            this.AddChild(this.m_radioLid);

            this.m_radioLamp = new WindowObject(this, controller.CreateSprite("radio_lamp", new Vector2(1179, 220)));
            // Lamp and green light are shown only once the lamp item has been placed.
            this.m_radioLamp.Visible = this.Player.Data.ContainsKey("radio_lamp_put");
            this.AddChild(this.m_radioLamp);

            this.m_videoTape = new WindowObject(this, controller.CreateSprite("radio_tape", new Vector2(402, 99)));
            this.AddChild(this.m_videoTape);

            this.m_lightGreen = new WindowObject(this, controller.CreateSprite("radio_light_green", new Vector2(1714, 941)));
            this.m_lightGreen.Visible = this.Player.Data.ContainsKey("radio_lamp_put");
            this.AddChild(this.m_lightGreen);

            this.m_knobLeft = new WindowObject(this, controller.CreateSprite("radio_knob_right", new Vector2(304, 766)));
            this.m_knobLeft.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            this.AddChild(this.m_knobLeft);

            this.m_knobRight = new WindowObject(this, controller.CreateSprite("radio_knob_right", new Vector2(1651, 766)));
            this.m_knobRight.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            this.AddChild(this.m_knobRight);

            this.m_buttons = new WindowObject[3];
            this.m_buttons[0] = new WindowObject(this, controller.CreateSprite("radio_button_1", new Vector2(755, 920)));
            this.m_buttons[1] = new WindowObject(this, controller.CreateSprite("radio_button_1", new Vector2(903, 920)));
            this.m_buttons[2] = new WindowObject(this, controller.CreateSprite("radio_button_1", new Vector2(1050, 920)));
            for (int i = 0; i < this.m_buttons.Length; i++)
                this.AddChild(this.m_buttons[i]);

            this.m_tracks = new WindowObject[4];
            this.m_tracks[0] = new WindowObject(this, controller.CreateSprite("radio_track", new Vector2(437, 628)));
            this.m_tracks[1] = new WindowObject(this, controller.CreateSprite("radio_track", new Vector2(437, 705)));
            this.m_tracks[2] = new WindowObject(this, controller.CreateSprite("radio_track", new Vector2(437, 778)));
            this.m_tracks[3] = new WindowObject(this, controller.CreateSprite("radio_track", new Vector2(437, 851)));
            for (int i = 0; i < this.m_tracks.Length; i++) {
                // Tracks stay hidden until a button reveals a pair, except after the radio has
                // opened, when all are shown.
                this.m_tracks[i].Visible = this.Player.Data.ContainsKey("radio_open");
                this.AddChild(this.m_tracks[i]);
            }

            this.m_lines = new RadioObject[4];
            this.m_lines[0] = new RadioObject(this, controller.CreateSprite("radio_line", new Vector2(0, 642)), this.m_targetPositions[0], 0);
            this.m_lines[1] = new RadioObject(this, controller.CreateSprite("radio_line", new Vector2(0, 718)), this.m_targetPositions[1], 0);
            this.m_lines[2] = new RadioObject(this, controller.CreateSprite("radio_line", new Vector2(0, 791)), this.m_targetPositions[2], 0);
            this.m_lines[3] = new RadioObject(this, controller.CreateSprite("radio_line", new Vector2(0, 865)), this.m_targetPositions[3], 0);
            for (int i = 0; i < this.m_lines.Length; i++) {
                // Once opened, lines are placed straight on their targets so the solved state
                // survives leaving and coming back; otherwise each starts on a random cell. Index
                // is set to the same value so it matches the snapped position.
                int index = this.Player.Data.ContainsKey("radio_open") ? this.m_targetPositions[i] : Utils.GetRandomInt(0, s_positions.Length);
                this.m_lines[i].MoveTo(index, 0, null);
                this.m_lines[i].Index = index;
                this.AddChild(this.m_lines[i]);
            }

            // Lid and tape appear only once the puzzle is solved, and the tape stays hidden after
            // it has been taken.
            if (!this.Player.Data.ContainsKey("radio_open")) {
                this.m_radioLid.Visible = false;
                this.m_videoTape.Visible = false;
            }

            if (this.Player.Data.ContainsKey("radio_win"))
                this.m_videoTape.Visible = false;

            // The background loop starts only once the lamp is in; Remove stops it.
            if (this.Player.Data.ContainsKey("radio_lamp_put"))
                GameSound.PlaySound("radio_back");
        }

        public override void Remove() {
            GameSound.StopSound("radio_back");

            base.Remove();
        }

        /// <summary>
        /// The skip purchase is offered only in the tuning stage: lamp placed, radio not yet open.
        /// </summary>
        protected override bool IsHelpVisible(out string purchaseId) {
            purchaseId = "skip_radio";

            if (this.Player.Data.ContainsKey("radio_open"))
                return false;

            if (!this.Player.Data.ContainsKey("radio_lamp_put"))
                return false;

            return true;
        }

        /// <summary>
        /// Slides every line to its target and sets Index at once, so CheckCompleted sees a solved
        /// board immediately and starts opening while the lines are still moving.
        /// </summary>
        protected override void OnHelp() {
            for (int i = 0; i < this.m_lines.Length; i++) {
                this.m_lines[i].MoveTo(this.m_lines[i].TargetIndex, s_moveSpeed, null);
                this.m_lines[i].Index = this.m_lines[i].TargetIndex;
            }

            this.CheckCompleted();
        }

        /// <summary>
        /// Checks run in stage order and each stage returns before later ones can react; actions
        /// fire only on release (unpress).
        /// </summary>
        public override bool Touch(float x, float y, bool press, bool unpress, int pointer) {
            if (base.Touch(x, y, press, unpress, pointer))
                return true;

            if (this.Player.Data.ContainsKey("radio_win"))
                return false;

            if (this.Player.Data.ContainsKey("radio_open")) {
                // After opening, only a tap on the tape with nothing held does anything.
                if (unpress && this.m_videoTape.Sprite.HitTest(x, y) && this.Player.CurrentItem == null) {
                    this.CompleteGame(x, y);
                    return true;
                }

                return false;
            }

            if (!this.Player.Data.ContainsKey("radio_lamp_put")) {
                // Before the lamp is placed, the only accepted action is dropping the radiolamp
                // item on the lamp spot.
                if (unpress && this.m_radioLamp.Sprite.HitTest(x, y) && this.Player.CurrentItem == "item_radiolamp") {
                    this.UseLamp();
                    return true;
                }

                return false;
            }

            // Holding any item blocks the tuning controls.
            if (this.Player.CurrentItem != null)
                return false;

            // Knobs respond only after a button has chosen a pair of lines, and each turn is
            // followed by a completion check.
            if (this.m_currentButton != -1) {
                if (unpress && this.m_knobLeft.Sprite.HitTest(x, y)) {
                    this.RotateKnob(false);
                    this.CheckCompleted();
                    return true;
                }
                if (unpress && this.m_knobRight.Sprite.HitTest(x, y)) {
                    this.RotateKnob(true);
                    this.CheckCompleted();
                    return true;
                }
            }

            // A pressed button is hidden by SwitchButtons, so only the other buttons can be chosen
            // next.
            for (int i = 0; i < this.m_buttons.Length; i++) {
                if (unpress && this.m_buttons[i].Visible && this.m_buttons[i].Sprite.HitTest(x, y)) {
                    this.SwitchButtons(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns both knobs together by 30 degrees and moves each line whose track is visible one
        /// cell left or right. A line already on cell 0 or 8 stays put instead of wrapping. The
        /// sound depends on the active button and the direction.
        /// </summary>
        private void RotateKnob(bool right) {
            this.m_knobRotation += (!right ? -30 : 30);
            this.m_knobLeft.Rotate(this.m_knobRotation, AppearDuration, null);
            this.m_knobRight.Rotate(this.m_knobRotation, AppearDuration, null);

            if (this.m_currentButton != -1) {
                for (int i = 0; i < this.m_lines.Length; i++) {
                    if (this.m_tracks[i].Visible) {
                        // Example: a line on cell 8 turned right computes 9, fails the range check
                        // and keeps Index 8 with no move.
                        int newIndex = this.m_lines[i].Index + (!right ? -1 : 1);
                        if (newIndex >= 0 && newIndex < s_positions.Length) {
                            this.m_lines[i].MoveTo(newIndex, s_moveSpeed, null);
                            this.m_lines[i].Index = newIndex;
                        }
                    }
                }
            }

            switch (this.m_currentButton) {
                case 0:
                    GameSound.PlaySound(!right ? "radio_01" : "radio_04");
                    break;
                case 1:
                    GameSound.PlaySound(!right ? "radio_02" : "radio_05");
                    break;
                case 2:
                    GameSound.PlaySound(!right ? "radio_03" : "radio_06");
                    break;
            }
        }

        /// <summary>
        /// Returns unless every line's Index equals its TargetIndex. On success it shows all
        /// buttons and tracks, turns off Controlling and schedules OpenGame after a delay of 1100.
        /// Index is updated before the animations finish, so this can fire while lines are still
        /// sliding.
        /// </summary>
        private void CheckCompleted() {
            for (int i = 0; i < this.m_lines.Length; i++) {
                if (this.m_lines[i].Index != this.m_lines[i].TargetIndex)
                    return;
            }

            for (int i = 0; i < this.m_buttons.Length; i++)
                this.m_buttons[i].Visible = true;

            for (int i = 0; i < this.m_tracks.Length; i++)
                this.m_tracks[i].Visible = true;

            this.Controlling = false;
            ((GameController)this.Controller).AddAction(new SimpleAction(this.OpenGame, 1100));
        }

        /// <summary>
        /// Persists the open flag, fades in the lid and tape, then schedules GameOpened after 500
        /// to hand control back.
        /// </summary>
        private void OpenGame() {
            this.Player.Data["radio_open"] = true;

            this.m_radioLid.Visible = true;
            this.m_videoTape.Visible = true;

            this.m_radioLid.Sprite.FadeIn(AppearDuration);
            this.m_videoTape.Sprite.FadeIn(AppearDuration);
            GameSound.PlaySound("open_box_01");

            ((GameController)this.Controller).AddAction(new SimpleAction(this.GameOpened, 500));
        }

        private void GameOpened() {
            this.Controlling = true;
        }

        private void SwitchButtons(int index) {
            for (int i = 0; i < this.m_buttons.Length; i++)
                this.m_buttons[i].Visible = (i != index);

            for (int i = 0; i < this.m_tracks.Length; i++)
                this.m_tracks[i].Visible = (i == index || i == (index + 1));

            this.m_currentButton = index;
            GameSound.PlaySound("button");
        }

        /// <summary>
        /// Stores the placed flag, consumes the held lamp item, shows the lamp and light, and
        /// starts the same background loop that the constructor starts on later visits.
        /// </summary>
        private void UseLamp() {
            this.Player.Data["radio_lamp_put"] = true;
            this.m_radioLamp.Visible = true;
            this.Player.RemoveItem("item_radiolamp");
            this.m_lightGreen.Visible = true;

            GameSound.PlaySound("set");
            GameSound.PlaySound("radio_back");
        }

        /// <summary>
        /// Sets the win flag before removing the tape so later touches are ignored, then gives the
        /// video tape item at the touch point.
        /// </summary>
        private void CompleteGame(float x, float y) {
            this.Player.Data["radio_win"] = true;

            this.m_videoTape.Visible = false;
            this.m_videoTape.Remove();

            this.Player.AddItem("item_videotape", x, y);
        }
    }
}
