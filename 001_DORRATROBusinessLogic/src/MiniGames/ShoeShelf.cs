/*
 * Runs a balance puzzle over six shoes in six cells, paired into three rows, and keeps its
 * progress in the player's Data flags. Two shoes start hidden and must be placed from the
 * inventory through PutShoe. After that the player drags shoes between cells, and a drop on
 * another cell swaps the two shoes. For each row UpdateWeights combines a fixed per-row offset
 * with the shoe weights, tilts the shelves and rotates the row's circle sprites, then calls
 * CheckCompleted, which sets the open flag once every row sums to zero. With that flag set,
 * tapping the lamp gives its item and ends the game.
 */
using System;
using System.Collections.Generic;

using ElmeTro;
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames {
    public class ShoeShelf : BaseMiniGame {
        /// <summary>
        /// A shoe carries its fixed id and weight, its solved cell and its current cell; ID is also
        /// the index into s_weights and the sprite number minus one.
        /// </summary>
        private class ShoeObject : WindowObject {
            private readonly int m_targetIndex;
            private readonly int m_id;
            private readonly float m_weight;
            private int m_index;

            public ShoeObject(WindowObject parent, SpriteBase sprite, int id, int targetIndex, int index, float weight)
                : base(parent, sprite) {
                this.m_id = id;
                this.m_targetIndex = targetIndex;
                this.m_index = index;
                this.m_weight = weight;
            }

            public int ID {
                get { return this.m_id; }
            }

            public int TargetIndex {
                get { return this.m_targetIndex; }
            }

            public float Weight {
                get { return this.m_weight; }
            }

            public int Index {
                get { return this.m_index; }
                set { this.m_index = value; }
            }

            /// <summary>
            /// Snaps to the cell's anchor when speed is 0. Any other speed only switches to a fixed
            /// animation of 100, and the value itself is not used. Index must be set by the caller.
            /// </summary>
            public void MoveTo(int cell, int speed, Action callback) {
                Vector2 target = ShoeShelf.s_positions[cell];
                if (speed != 0)
                    this.Move(target, 100, callback);
                else
                    this.Position = target;
            }
        }

        /// <summary>
        /// Passed as a nonzero speed, so it only selects an animated move.
        /// </summary>
        private static readonly int s_dropReturnSpeed = 3;
        /// <summary>
        /// Size of each drop rectangle in s_shelves, in the game's local coordinates.
        /// </summary>
        private static readonly Vector2 s_shelfSize = new Vector2(550, 300);

        /// <summary>
        /// Top-left corners of the drop rectangles, one per cell; even entries are a row's left
        /// cell and odd entries its right cell.
        /// </summary>
        private static readonly Vector2[] s_shelves = new Vector2[] {
            new Vector2(85, 115), new Vector2(1315, 115),
            new Vector2(85, 415), new Vector2(1315, 415),
            new Vector2(85, 744.5f), new Vector2(1315, 744.5f),
        };

        /// <summary>
        /// Anchor point of each cell, in the same order as s_shelves.
        /// </summary>
        private static readonly Vector2[] s_positions = new Vector2[] {
            new Vector2(330, 300), new Vector2(1640, 300),
            new Vector2(320, 620), new Vector2(1660, 620),
            new Vector2(330, 920), new Vector2(1640, 920),
        };

        /// <summary>
        /// Weight per shoe id, so shoe 0 weighs 15 and shoe 5 weighs 90.
        /// </summary>
        private static float[] s_weights = new float[] {15, 30, 45, 60, 75, 90};

        /// <summary>
        /// Indexed by cell, not by id: m_shoes[c] is the shoe standing in cell c, and its Index
        /// must equal c. Dragging, PutShoe and OnHelp all keep this.
        /// </summary>
        private ShoeObject[] m_shoes;
        /// <summary>
        /// One group of circle sprites per row; every sprite in a group is rotated to that row's
        /// value.
        /// </summary>
        private WindowObject[][] m_circles;
        private WindowObject[] m_shelves;
        private WindowObject m_lamp;

        /// <summary>
        /// Shoe currently held by the pointer, or null; while set it counts as absent from its row.
        /// </summary>
        private ShoeObject m_drag;

        /// <summary>
        /// Per-row offset chosen so a row reads zero when it holds its target shoes, or any pair
        /// with the same right-minus-left weight difference.
        /// </summary>
        private float[] m_initialWeights;

        public ShoeShelf(GameController controller, PlayerBase player, Vector2 startPosition)
            : base(controller, controller.CreateSprite("shoe_shelf_back", startPosition), player, true, true, true) {
            this.m_lamp = new WindowObject(this, controller.CreateSprite("shoe_shelf_lamp", new Vector2(858, 276)));
            this.m_lamp.Visible = !this.Player.Data.ContainsKey("shoe_shelf_win");
            this.AddChild(this.m_lamp);

            this.m_circles = new WindowObject[3][];

            this.m_circles[0] = new WindowObject[] {
                new WindowObject(this, controller.CreateSprite("shoe_shelf_circle_green_1", new Vector2(976, 581))),
                new WindowObject(this, controller.CreateSprite("shoe_shelf_circle_green_2", new Vector2(976, 581))),
            };

            this.m_circles[1] = new WindowObject[] {
                new WindowObject(this, controller.CreateSprite("shoe_shelf_circle_blue_1", new Vector2(976, 581))),
                new WindowObject(this, controller.CreateSprite("shoe_shelf_circle_blue_2", new Vector2(976, 581))),
            };

            this.m_circles[2] = new WindowObject[] {
                new WindowObject(this, controller.CreateSprite("shoe_shelf_circle_violet", new Vector2(976, 581))),
            };

            for (int i = 0; i < this.m_circles.Length; i++) {
                for (int j = 0; j < this.m_circles[i].Length; j++) {
                    this.m_circles[i][j].Sprite.PivotShift = new Vector2(0.5f, 0.5f);
                    this.AddChild(this.m_circles[i][j]);
                }
            }

            this.m_shelves = new WindowObject[6];
            this.m_shelves[0] = new WindowObject(this, controller.CreateSprite("shoe_shelf_green_1", new Vector2(89, 224)));
            this.m_shelves[1] = new WindowObject(this, controller.CreateSprite("shoe_shelf_green_2", new Vector2(1330, 224)));
            this.m_shelves[2] = new WindowObject(this, controller.CreateSprite("shoe_shelf_blue_1", new Vector2(89, 554)));
            this.m_shelves[3] = new WindowObject(this, controller.CreateSprite("shoe_shelf_blue_2", new Vector2(1422, 554)));
            this.m_shelves[4] = new WindowObject(this, controller.CreateSprite("shoe_shelf_violet_1", new Vector2(89, 871)));
            this.m_shelves[5] = new WindowObject(this, controller.CreateSprite("shoe_shelf_violet_2", new Vector2(1279, 871)));
            for (int i = 0; i < this.m_shelves.Length; i++)
                this.AddChild(this.m_shelves[i]);

            this.AddChild(new WindowObject(this, controller.CreateSprite("shoe_shelf_cap_violet_1", new Vector2(79, 866))));
            this.AddChild(new WindowObject(this, controller.CreateSprite("shoe_shelf_cap_violet_2", new Vector2(1276, 863))));
            this.AddChild(new WindowObject(this, controller.CreateSprite("shoe_shelf_cap_blue_1", new Vector2(88, 541))));
            this.AddChild(new WindowObject(this, controller.CreateSprite("shoe_shelf_cap_blue_2", new Vector2(493, 541))));
            this.AddChild(new WindowObject(this, controller.CreateSprite("shoe_shelf_cap_blue_3", new Vector2(1420, 541))));
            this.AddChild(new WindowObject(this, controller.CreateSprite("shoe_shelf_cap_blue_4", new Vector2(1834, 541))));
            this.AddChild(new WindowObject(this, controller.CreateSprite("shoe_shelf_cap_green_1", new Vector2(88, 209))));
            this.AddChild(new WindowObject(this, controller.CreateSprite("shoe_shelf_cap_green_2", new Vector2(511, 209))));
            this.AddChild(new WindowObject(this, controller.CreateSprite("shoe_shelf_cap_green_3", new Vector2(1325, 209))));
            this.AddChild(new WindowObject(this, controller.CreateSprite("shoe_shelf_cap_green_4", new Vector2(1834, 209))));

            this.m_shoes = new ShoeObject[s_positions.Length];
            List<int> reverse = new List<int>();
            List<int> opened = new List<int>();
            for (int i = 0; i < this.m_shoes.Length; i++) {
                // Inserting each number 0 to 5 at a random slot of the growing list shuffles it,
                // and two independent shuffles give a start order and a target order. Once opened,
                // every insert goes to slot 0 and both lists become 5, 4, 3, 2, 1, 0.
                int targetSlot = this.Player.Data.ContainsKey("shoe_shelf_open") ? 0 : Utils.GetRandomInt(0, i + 1);
                int startSlot = this.Player.Data.ContainsKey("shoe_shelf_open") ? 0 : Utils.GetRandomInt(0, i + 1);
                opened.Insert(startSlot, i);
                reverse.Insert(targetSlot, i);
            }
            for (int i = 0; i < this.m_shoes.Length; i++) {
                // "opened" gives each shoe's starting cell and "reverse" gives the solved layout.
                // Once open, shoe i starts in cell 5 - i and its target is also 5 - i, so the two
                // agree.
                int index = opened[i];
                int targetIndex = reverse.IndexOf(i);
                // Shoe id i is placed in cell opened[i], and m_shoes is filled at that cell so the
                // array stays indexed by cell.
                this.m_shoes[index] = new ShoeObject(this, ((GameController)this.Controller).CreateSprite("shoe_" + (i + 1), s_positions[index]), i, targetIndex, index, s_weights[i]);
                this.m_shoes[index].Sprite.PivotShift = new Vector2(0.52f, 0.66f);

                this.AddChild(this.m_shoes[index]);

                // Shoes 2 and 4 stay hidden until their items are placed, but they still occupy a
                // cell and can be swapped by PutShoe.
                if (i == 2)
                    this.m_shoes[index].Visible = this.Player.Data.ContainsKey("shoe_shelf_03_put");
                if (i == 4)
                    this.m_shoes[index].Visible = this.Player.Data.ContainsKey("shoe_shelf_05_put");
            }

            this.m_initialWeights = new float[this.m_circles.Length];
            for (int i = 0; i < this.m_circles.Length; i++)
                this.m_initialWeights[i] = s_weights[reverse[i * 2]] - s_weights[reverse[i * 2 + 1]];

            // No animation here, so the circles already show their starting tilt when the game
            // opens.
            this.UpdateWeights(false);
        }

        /// <summary>
        /// The skip purchase is offered once both shoes are placed and the lamp has not been taken,
        /// which includes the stage after the shelf has opened.
        /// </summary>
        protected override bool IsHelpVisible(out string purchaseId) {
            purchaseId = "skip_shoe_shelf";

            if (this.Player.Data.ContainsKey("shoe_shelf_win"))
                return false;

            if (!this.Player.Data.ContainsKey("shoe_shelf_03_put") || !this.Player.Data.ContainsKey("shoe_shelf_05_put"))
                return false;

            return true;
        }

        /// <summary>
        /// Snaps every shoe to its target cell and rebuilds m_shoes by cell, since after the moves
        /// the old slots no longer match Index. The follow-up UpdateWeights finds every row at
        /// zero, and CheckCompleted sets the open flag.
        /// </summary>
        protected override void OnHelp() {
            ShoeObject[] tmp = new ShoeObject[this.m_shoes.Length];
            for (int i = 0; i < this.m_shoes.Length; i++) {
                this.m_shoes[i].MoveTo(this.m_shoes[i].TargetIndex, 0, null);
                this.m_shoes[i].Index = this.m_shoes[i].TargetIndex;

                tmp[this.m_shoes[i].TargetIndex] = this.m_shoes[i];
            }

            this.m_shoes = tmp;
            this.UpdateWeights(false);
        }

        /// <summary>
        /// Stages are checked in order: finished, placing the two missing shoes, the lamp tap after
        /// opening, then dragging.
        /// </summary>
        public override bool Touch(float x, float y, bool press, bool unpress, int pointer) {
            if (base.Touch(x, y, press, unpress, pointer))
                return true;

            if (this.Player.Data.ContainsKey("shoe_shelf_win"))
                return false;

            if (!this.Player.Data.ContainsKey("shoe_shelf_03_put") || !this.Player.Data.ContainsKey("shoe_shelf_05_put")) {
                // item_shoe_01 fills shoe 4 and item_shoe_02 fills shoe 2, each only once.
                if (unpress && this.Player.CurrentItem == "item_shoe_01" && !this.Player.Data.ContainsKey("shoe_shelf_05_put")) {
                    this.PutShoe(x, y, 4, "shoe_shelf_05_put", "item_shoe_01");
                    return true;
                }

                if (unpress && this.Player.CurrentItem == "item_shoe_02" && !this.Player.Data.ContainsKey("shoe_shelf_03_put")) {
                    this.PutShoe(x, y, 2, "shoe_shelf_03_put", "item_shoe_02");
                    return true;
                }

                return false;
            }

            // Once both shoes are placed, holding any item blocks further input.
            if (this.Player.CurrentItem != null)
                return false;

            if (this.Player.Data.ContainsKey("shoe_shelf_open")) {
                if (unpress && this.m_lamp.Sprite.HitTest(x, y)) {
                    this.CompleteGame(x, y);
                    return true;
                }

                return false;
            }

            // Converts the pointer into the game's local coordinates, which GetCell and the
            // dragged shoe's Position use.
            float localX = (x - this.Position.X) / this.Scale;
            float localY = (y - this.Position.Y) / this.Scale;

            bool hitTest = false;
            int cell = -1;
            if (this.m_drag != null) {
                cell = this.GetCell(localX, localY);
                hitTest = (cell != -1);
            }

            // On release the held shoe either swaps with the shoe in the cell below it or goes
            // back to its own cell. Both animations call UpdateWeights when they end, after m_drag
            // has been cleared, so the final balance counts every shoe.
            if (unpress && this.m_drag != null) {
                if (hitTest && cell != this.m_drag.Index) {
                    this.m_shoes[cell].MoveTo(this.m_drag.Index, s_dropReturnSpeed, () => {
                        this.UpdateWeights(true);
                    });

                    this.m_drag.MoveTo(cell, s_dropReturnSpeed, () => {
                        this.UpdateWeights(true);
                    });

                    GameSound.PlaySound("set");

                    // The order matters: the dragged shoe's old cell is read from m_drag.Index,
                    // which is overwritten last. Example: dragging from cell 1 onto cell 4 gives
                    // the cell-4 shoe Index 1 and slot 1, then puts the dragged shoe in slot 4
                    // with Index 4.
                    this.m_shoes[cell].Index = this.m_drag.Index;
                    this.m_shoes[this.m_drag.Index] = this.m_shoes[cell];
                    this.m_shoes[cell] = this.m_drag;
                    this.m_drag.Index = cell;
                } else {
                    this.m_drag.MoveTo(this.m_drag.Index, s_dropReturnSpeed, () => {
                        this.UpdateWeights(true);
                    });
                }

                this.m_drag = null;
                return true;
            }

            if (this.m_drag != null) {
                // While held, the shoe follows the pointer without any cell check.
                this.m_drag.Position = new Vector2(localX, localY);
                return true;
            }

            // A press picks the first shoe under the pointer, and UpdateWeights then treats it as
            // lifted so its row tilts at once. The press is consumed even when no shoe is hit.
            if (press) {
                foreach (ShoeObject shoe in this.m_shoes) {
                    if (shoe.Sprite.HitTest(x, y)) {
                        this.m_drag = shoe;
                        this.AddChild(this.m_drag);
                        this.UpdateWeights(true);
                        break;
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reveals the hidden shoe with the given id in whichever hidden cell was tapped. If the
        /// tapped hidden shoe is the other one, the two first swap slots, Index and position, so
        /// the revealed shoe ends up in the tapped cell. The flag is set and the item removed only
        /// when a hidden shoe is under the touch.
        /// </summary>
        private void PutShoe(float x, float y, int id, string dataKey, string item) {
            for (int i = 0; i < this.m_shoes.Length; i++) {
                ShoeObject shoe = this.m_shoes[i];
                if (!shoe.Visible && shoe.Sprite.HitTest(x, y)) {
                    if (shoe.ID != id) {
                        for (int j = 0; j < this.m_shoes.Length; j++) {
                            if (i != j && this.m_shoes[j].ID == id) {
                                ShoeObject tmp = this.m_shoes[j];
                                this.m_shoes[j] = shoe;

                                shoe.Index = j;
                                shoe.MoveTo(j, 0, null);

                                this.m_shoes[i] = tmp;

                                tmp.Index = i;
                                tmp.MoveTo(i, 0, null);

                                shoe = tmp;
                                break;
                            }
                        }
                    }
                    this.Player.Data[dataKey] = true;
                    shoe.Visible = true;
                    this.UpdateWeights(true);
                    this.Player.RemoveItem(item);
                    break;
                }
            }

            GameSound.PlaySound("set");
        }

        /// <summary>
        /// Returns the first cell whose rectangle contains the point, bounds included, or -1. Shelf
        /// 0 spans y 115 to 415 and shelf 2 starts at 415, so the point x = 300, y = 415 returns 0.
        /// </summary>
        private int GetCell(float x, float y) {
            for (int i = 0; i < s_shelves.Length; i++) {
                if (x >= s_shelves[i].X && y >= s_shelves[i].Y) {
                    if (x <= s_shelves[i].X + s_shelfSize.X) {
                        if (y <= s_shelves[i].Y + s_shelfSize.Y) {
                            return i;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Recomputes each row's tilt. Hidden shoes and the shoe being dragged count as zero. Shelf
        /// animation and its sound happen only when some row's value differs from its circle's
        /// current rotation; the completion check runs every time, since the last drop can leave a
        /// row at the value it showed while its shoe was lifted.
        /// </summary>
        private void UpdateWeights(bool animate) {
            bool changed = false;
            for (int i = 0; i < this.m_circles.Length; i++) {
                ShoeObject left = null;
                ShoeObject right = null;

                if (this.m_shoes[i * 2] != this.m_drag && this.m_shoes[i * 2].Visible)
                    left = this.m_shoes[i * 2];
                if (this.m_shoes[i * 2 + 1] != this.m_drag && this.m_shoes[i * 2 + 1].Visible)
                    right = this.m_shoes[i * 2 + 1];

                // Example: with offset -45, a 60 shoe on the left and a 15 shoe on the right give
                // -45 - 60 + 15 = -90, which is used directly as the circles' rotation.
                float w = this.m_initialWeights[i] - (left != null ? left.Weight : 0) + (right != null ? right.Weight : 0);

                if (w != this.m_circles[i][0].Rotation) {
                    changed = true;
                    this.AnimateShelves(i, right, left);
                }

                for (int j = 0; j < this.m_circles[i].Length; j++) {
                    if (animate)
                        this.m_circles[i][j].Rotate(w, 100, null);
                    else
                        this.m_circles[i][j].Rotation = w;
                }
            }

            this.CheckCompleted();

            if (changed && animate)
                GameSound.PlaySound("rotate_shoes");
        }

        /// <summary>
        /// Tilts a row's two shelves around their average height by up to 5 pixels, in proportion
        /// to right minus left weight over 90, and moves the visible shoes with them. Both shelves
        /// shift by the same amount in opposite directions, so their average, which is the pivot
        /// for the next call, stays the same. Example: right 90 and left 15 give 5 * 75 / 90 ≈
        /// 4.17. These moves always animate, whatever UpdateWeights was given.
        /// </summary>
        private void AnimateShelves(int row, ShoeObject right, ShoeObject left) {
            float middleY = (this.m_shelves[row * 2].Position.Y + this.m_shelves[row * 2 + 1].Position.Y) / 2;

            float diff = 5 * ((right != null ? right.Weight : 0) - (left != null ? left.Weight : 0)) / 90;
            this.m_shelves[row * 2].Move(new Vector2(this.m_shelves[row * 2].Position.X, middleY - diff), 100, null);
            this.m_shelves[row * 2 + 1].Move(new Vector2(this.m_shelves[row * 2 + 1].Position.X, middleY + diff), 100, null);

            if (right != null)
                right.Move(s_positions[row * 2 + 1] + new Vector2(0, diff), 100, null);

            if (left != null)
                left.Move(s_positions[row * 2] + new Vector2(0, -diff), 100, null);
        }

        /// <summary>
        /// Runs only once both shoes are placed and nothing is held. It applies the same row sum as
        /// UpdateWeights with every shoe counted, and any nonzero row stops it.
        /// </summary>
        private void CheckCompleted() {
            if (!this.Player.Data.ContainsKey("shoe_shelf_03_put") || !this.Player.Data.ContainsKey("shoe_shelf_05_put"))
                return;

            if (this.m_drag != null)
                return;
            
            for (int i = 0; i < this.m_circles.Length; i++) {
                float w = this.m_initialWeights[i];

                if (this.m_shoes[i * 2] != this.m_drag)
                    w -= this.m_shoes[i * 2].Weight;
                if (this.m_shoes[i * 2 + 1] != this.m_drag)
                    w += this.m_shoes[i * 2 + 1].Weight;

                if (w != 0)
                    return;
            }

            this.OpenGame();
        }

        /// <summary>
        /// Only persists the flag; Touch then switches to the lamp-tap stage.
        /// </summary>
        private void OpenGame() {
            this.Player.Data["shoe_shelf_open"] = true;
        }

        /// <summary>
        /// Sets the win flag so later touches and the help offer stop, hides the lamp and gives its
        /// item at the touch point.
        /// </summary>
        private void CompleteGame(float x, float y) {
            this.Player.Data["shoe_shelf_win"] = true;
            this.m_lamp.Visible = false;

            this.Player.AddItem("item_lamp", x, y);
        }
    }
}
