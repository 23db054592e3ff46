/*
 * Runs a close-up puzzle of a board covered by a nailed cap. Dropping item_naildrawer on it once
 * vase_win is set plays a chain of animations that pulls the nail and reveals the open board with
 * a knob; tapping the knob then gives item_knob_tv. Progress is stored in Player.Data as
 * board_open and board_win, and the constructor rebuilds the matching layers from those flags. The
 * animation steps are chained by Move callbacks and 500 controller actions, with Controlling off
 * until the board is shown.
 */
using ElmeTro.UI;
using ElmeTro.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
    public class Board : BaseMiniGame
    {
        private WindowObject m_nail;
        private WindowObject m_nailCap;
        private WindowObject m_nailDrawerFar;
        private WindowObject m_nailDrawerNear;

        private WindowObject m_boardOpenPart1;
        private WindowObject m_boardOpenPart2;

        private WindowObject m_knob;

        public Board(GameController controller, PlayerBase player, Vector2 startPosition) : 
            base(
                controller,
                controller.CreateSprite(
                    "board_back",
                    startPosition),
                player)
        {
            // On an already opened board, only the open-board layers are built; the nail, cap and
            // drawer fields stay null.
            if (Player.Data.ContainsKey("board_open"))
            {
                m_boardOpenPart1 = new WindowObject(
                    this,
                    controller.CreateSprite(
                        "board_open_p1",
                        new Vector2(48f, 200f)));
                AddChild(m_boardOpenPart1);

                m_boardOpenPart2 = new WindowObject(
                this,
                controller.CreateSprite(
                    "board_open_p2",
                    new Vector2(150f, 414f)));
                AddChild(m_boardOpenPart2);
            }
            else
            {
                // On a closed board, every layer the animation touches is created, with the drawer
                // and open-board parts hidden until OpenBoard reveals them.
                m_nailDrawerFar = new WindowObject(
                    this,
                    controller.CreateSprite(
                        "board_naildrawer_far",
                        new Vector2(1022f, 606f)));
                m_nailDrawerFar.Sprite.PivotShift = new Vector2(0.87f, 0.973f);
                m_nailDrawerFar.Visible = false;
                AddChild(m_nailDrawerFar);

                m_nail = new WindowObject(
                    this,
                    controller.CreateSprite(
                        "board_nail",
                        new Vector2(904f, 554f)));
                m_nail.Sprite.PivotShift = new Vector2(2.45556f, 1.06f);
                AddChild(m_nail);

                m_nailCap = new WindowObject(
                    this,
                    controller.CreateSprite(
                        "board_cover",
                        new Vector2(706f, 520f)));
                AddChild(m_nailCap);

                m_nailDrawerNear = new WindowObject(
                    this,
                    controller.CreateSprite(
                        "board_naildrawer_near",
                        new Vector2(1022f, 606f)));
                m_nailDrawerNear.Sprite.PivotShift = new Vector2(0.5f, 1f);
                m_nailDrawerNear.Visible = false;
                AddChild(m_nailDrawerNear);



                m_boardOpenPart1 = new WindowObject(
                    this,
                    controller.CreateSprite(
                        "board_open_p1",
                        new Vector2(48f, 200f)));
                m_boardOpenPart1.Visible = false;
                AddChild(m_boardOpenPart1);

                m_boardOpenPart2 = new WindowObject(
                    this,
                    controller.CreateSprite(
                        "board_open_p2",
                        new Vector2(150f, 414f)));
                m_boardOpenPart2.Visible = false;
                AddChild(m_boardOpenPart2);
            }
            // The knob exists only until it has been taken, and is visible only once the board is
            // open.
            if (!Player.Data.ContainsKey("board_win"))
            {
                m_knob = new WindowObject(
                    this,
                    controller.CreateSprite(
                        "board_knob",
                        new Vector2(566f, 464f)));
                m_knob.Visible = Player.Data.ContainsKey("board_open");
                AddChild(m_knob);
            }
        }

        public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (base.Touch(x, y, press, unpress, pointer))
            {
                return true;
            }
            // Input by stage: nothing after the win; on an open board only a bare tap on the knob
            // counts; on a closed board only a drop of item_naildrawer after vase_win counts.
            if (Player.Data.ContainsKey("board_win"))
            {
                return false;
            }
            if (Player.Data.ContainsKey("board_open"))
            {
                // A held item means a drop from the inventory, which the knob ignores.
                if (Player.CurrentItem != null)
                {
                    return false;
                }
                if (unpress && m_knob.Sprite.HitTest(x, y))
                {
                    CompleteGame(x, y);
                    return true;
                }
                return false;
            }
            if (unpress && Sprite.HitTest(x, y))
            {
                if (Player.Data.ContainsKey("vase_win") && Player.CurrentItem == "item_naildrawer")
                {
                    OpenBoard();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// board_win is set before the item is added, and the item starts at the touch point so the
        /// inventory animates it in from the knob.
        /// </summary>
        private void CompleteGame(float x, float y)
        {
            Player.Data["board_win"] = true;
            m_knob.Visible = false;
            m_knob.Remove();

            Player.AddItem("item_knob_tv", x, y);
        }

        /// <summary>
        /// board_open is written at the start of the animation, so a rebuilt close-up shows the
        /// opened state even if this one is left mid-animation.
        /// </summary>
        private void OpenBoard()
        {
            Controlling = false;
            Player.Data["board_open"] = true;
           
            Player.RemoveItem("item_naildrawer");
            m_nailDrawerNear.Visible = true;
            m_nailDrawerFar.Visible = true;

            // Both drawer halves slide to the nail over 250, but only the near half carries the
            // callback that continues the chain.
            m_nailDrawerFar.Move(
               new Vector2(910f, 554f),
               250,
               null);

            m_nailDrawerNear.Move(
                new Vector2(910f, 554f),
                250,
                DrawNail);
        }

        private void DrawNail()
        {
            ((GameController)Controller).AddAction(new SimpleAction(DoDrawNail, 500));
        }

        /// <summary>
        /// The drawer and nail turn 45 degrees and slide right together, pulling the nail out; the
        /// near half again triggers the next step.
        /// </summary>
        private void DoDrawNail()
        {
            GameSound.PlaySound("naildrawer");

            m_nail.Rotate(45.0f, 250, null);
            m_nailDrawerNear.Rotate(45.0f, 350, null);
            m_nailDrawerFar.Rotate(45.0f, 350, null);

            m_nail.Move(
                new Vector2(1010f,544f),
                350,
                null);

            m_nailDrawerFar.Move(
                    new Vector2(1010f, 544f),
                    350,
                    null);

            m_nailDrawerNear.Move(
                new Vector2(1010f,544f),
                350,
                ShowBoard);
        }

        private void ShowBoard()
        {
            ((GameController)Controller).AddAction(new SimpleAction(DoShowBoard, 500));
        }

        /// <summary>
        /// Hides the cap, fades in the open parts and knob, and fades out the nail and drawer,
        /// which HideMisc hides once the 1000 fade ends. Controlling is restored here, so the knob
        /// can be tapped before the fade-out finishes.
        /// </summary>
        private void DoShowBoard()
        {
            m_nailCap.Visible = false;
            m_boardOpenPart1.Sprite.FadeIn(500);
            m_boardOpenPart1.Visible = true;
            m_boardOpenPart2.Sprite.FadeIn(500);
            m_boardOpenPart2.Visible = true;

            m_knob.Visible = true;
            m_knob.Sprite.FadeIn(500);
           
            m_nail.Sprite.Fade(1000);
            m_nailDrawerFar.Sprite.Fade(1000);
            m_nailDrawerNear.Sprite.Fade(1000);
            ((GameController)Controller).AddAction(new SimpleAction(HideMisc, 1000));

            Controlling = true;
        }

        private void HideMisc()
        {
            m_nail.Visible = false;
            m_nailDrawerFar.Visible = false;
            m_nailDrawerNear.Visible = false;
        }
    }
}
