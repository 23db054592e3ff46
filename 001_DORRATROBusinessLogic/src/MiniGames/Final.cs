/*
 * Runs the final suitcase scene as a chain of puzzles. Progress is kept as string flags in
 * Player.Data, so the constructor can rebuild any stage from them. Touch routes each pointer event
 * in order: picking up items with empty hands, placing carried items, then whichever puzzle is
 * active. That puzzle is a sliding-block field with rotatable pipes before the cloud moves, and a
 * coin-swap grid after it. Solving the pipes lets the bulb move the cloud, which reveals the coin
 * grid and the bottom scissor half; solving the coins reveals the top half. Assembling both halves
 * opens the suitcase, and cutting the ropes runs a timed chain of SimpleAction steps that ends in
 * GameOver.
 */
namespace DORRATRO.BusinessLogic.MiniGames
{
	using System;
	using System.Collections.Generic;
	using ElmeTro.Utility;
	using ElmeTro.UI;

	/// <summary>
	/// Every scene object is a child window made in the constructor. Later steps only toggle
	/// Visible, move, rotate, fade or remove them. Controlling is cleared while most animations run
	/// and set again from their callbacks or a later action.
	/// </summary>
	public class Final : BaseMiniGame
	{
        /// <summary>
        /// m_sprayItem is the bulb lying in the case that can be taken. m_sprayBulb shows it once
        /// it is put at 408,946. m_sprayBulbPress, at the same spot, is both the pressed frame and
        /// the hit area for pressing.
        /// </summary>
        private WindowObject m_sprayItem;
        private WindowObject m_sprayBulb;
        private WindowObject m_sprayBulbPress;
        private WindowObject m_sprayCap;

        /// <summary>
        /// Scissor halves lying in the case, each shown only after its puzzle is won and until it
        /// is taken.
        /// </summary>
        private WindowObject m_scissorsItemTop;
        private WindowObject m_scissorsItemBottom;

        /// <summary>
        /// Assembly spot: the center part is always present while the case is closed, and each half
        /// shows once it is put. When all three are visible, the whole scissors can be taken.
        /// </summary>
        private WindowObject m_scissorsMakeTop;
        private WindowObject m_scissorsMakeBottom;
        private WindowObject m_scissorsMakeCenter;

        /// <summary>
        /// Copies used only for the rope-cutting animation; they start at 341,565 and are moved
        /// along the ropes.
        /// </summary>
        private WindowObject m_scissorsCutTop;
        private WindowObject m_scissorsCutBottom;
        private WindowObject m_scissorsCutCenter;

        private WindowObject m_leftEye;
        private WindowObject m_rightEye;

        /// <summary>
        /// Sits at x 875 until the bulb is pressed and at 1102 afterwards; the constructor picks
        /// the x from final_cloud_moved.
        /// </summary>
        private WindowObject m_cloud;

        /// <summary>
        /// m_gameCover hides the coin grid until the cloud moves. The caps and m_gameTop are
        /// overlays that fade away when the suitcase opens.
        /// </summary>
        private WindowObject m_gameCover;
        private WindowObject m_gameCoverCap;
        private WindowObject m_scissorCap;
        private WindowObject m_gameTop;

        /// <summary>
        /// The two locks slide apart when the suitcase opens; the bottom one is the same sprite
        /// turned by 180.
        /// </summary>
        private WindowObject m_gameLockTop;
        private WindowObject m_gameLockBottom;
        private WindowObject m_gameLockTopCap;
        private WindowObject m_gameLockBottomCap;

        private WindowObject m_ropeLeft;
        private WindowObject m_ropeRight;

        /// <summary>
        /// Five rotatable pipes. Each Tag holds the pipe's quarter-turn count from 0 to 3, and
        /// Rotation is Tag times 90.
        /// </summary>
        private TaggedObject[] m_pipes;
        /// <summary>
        /// Occupancy of the 4x4 sliding field. Every cell a block covers points at that block and
        /// empty cells are null, so a 2x2 block appears in four entries.
        /// </summary>
        private PipeGameObject[] m_pipeGame;
        /// <summary>
        /// Block being dragged, or null. m_pipeGameDragStart is the pointer spot in scene
        /// coordinates from which whole-cell steps are measured. m_pipeGameDragShift is block
        /// position minus pointer, used to keep the block under the finger.
        /// </summary>
        private PipeGameObject m_pipeGameDrag;
        private Vector2 m_pipeGameDragStart;
        private Vector2 m_pipeGameDragShift;

        /// <summary>
        /// Coin being held, or null. m_coins maps each grid cell to the coin now in it, and each
        /// coin's Tag is that cell.
        /// </summary>
        private TaggedObject m_coinGameDrag;
        private TaggedObject[] m_coins;
        /// <summary>
        /// Ring markers on the cells the held coin may swap with; they are removed and the list
        /// cleared on release.
        /// </summary>
        private List<WindowObject> m_coinsSelection = new List<WindowObject>();

        /// <summary>
        /// GameTime.Now value before which the block-move sound is not played again.
        /// </summary>
        private long m_nextSound = 0;

        /// <summary>
        /// Coin speeds divided into distance by MoveCoin: a snap-back over 161 units gets duration
        /// 53, and a swap gets 161.
        /// </summary>
        private static readonly int s_dropReturnSpeed = 3;
        private static readonly int s_swapSpeed = 1;

        /// <summary>
        /// Y positions of the five pipes, all at x 696. Index order matches m_pipeTypes and
        /// s_pipeRotations, not top to bottom.
        /// </summary>
        private static readonly float[] m_pipePositions = new float[]
        {
            516, 659, 946, 371, 802
        };

        private static readonly string[] m_pipeTypes = new string[]
        {
            "final_tube2",
            "final_tube2",
            "final_tube2",
            "final_tube1",
            "final_tube1",
        };

        /// <summary>
        /// Target quarter turns per pipe. Pipe 1 always keeps its target, and CheckPipeGame
        /// compares pipes 3 and 4 modulo 2, so either 0 or 2 passes for them.
        /// </summary>
        private static readonly int[] s_pipeRotations = new int[]
        {
            1, 0, 1, 0, 0
        };

        /// <summary>
        /// Sliding field geometry: 4 cells a side and 122 units per cell. Cell i sits at
        /// s_pipeGameStart + (i % 4, i / 4) * 122.
        /// </summary>
        private static readonly int s_pipeGameSize = 4;
        private static readonly int s_pipeGameStep = 122;
        private static readonly Vector2 s_pipeGameStart = new Vector2(124, 344);
        /// <summary>
        /// Indexed by block type, as is s_pipeGameFigures.
        /// </summary>
        private static readonly string[] s_pipeGameSprites = new string[]
        {
            "final_block1",
            "final_block2",
            "final_block3"
        };

        /// <summary>
        /// Block size per type, First as width and Second as height in cells.
        /// </summary>
        private static readonly Pair<int, int>[] s_pipeGameFigures = new Pair<int, int>[]
        {
            new Pair<int, int>(2, 2), //1
            new Pair<int, int>(2, 1), //2
            new Pair<int, int>(1, 1), //3
        };

        /// <summary>
        /// Window with one spare int: a pipe's quarter turns or a coin's current cell.
        /// </summary>
        private class TaggedObject : WindowObject
        {
            private int m_tag;

            public TaggedObject( WindowObject parent, SpriteBase sprite )
                : base( parent, sprite )
            {
            }

            public int Tag
            {
                get { return m_tag; }
                set { m_tag = value; }
            }
        }

        /// <summary>
        /// Start layout, read row by row. -1 is empty; any other value is the type of a block whose
        /// top-left cell is there. The 2x2 block starts at cell 6, covering 6, 7, 10 and 11, and
        /// the layout leaves only cells 3 and 4 free.
        /// </summary>
        private static readonly int[] s_pipeGameField = new int[]
        {
            1, -1, 2, -1,
            -1, 2, 0, -1,
            2, 2, -1, -1,
            2, 1, -1, 2
        };

        /// <summary>
        /// A sliding block. Type picks its size and sprite, SourceIndex is the cell it was built
        /// at, and Index is its current top-left cell, which MoveFigure keeps in step with
        /// m_pipeGame.
        /// </summary>
        private class PipeGameObject : WindowObject
        {
            private readonly int m_type;
            private readonly int m_sourceIndex;
            private int m_index;

            public PipeGameObject( WindowObject parent, SpriteBase sprite, int type, int sourceIndex )
                : base( parent, sprite )
            {
                m_sourceIndex = sourceIndex;
                m_type = type;
            }

            public int Type
            {
                get { return m_type; }
            }

            public int SourceIndex
            {
                get { return m_sourceIndex; }
            }

            public int Index
            {
                get { return m_index; }
                set { m_index = value; }
            }
        }

        /// <summary>
        /// Coin grid: 3 cells a side, 161 units apart, starting at s_coinGameStart. s_coinsField
        /// holds the solved frame per cell, and swaps flip low frame bits away from these values.
        /// </summary>
        private static readonly int s_coinGameSize = 3;
        private static readonly int s_coinGameStep = 161;
        private static readonly Vector2 s_coinGameStart = new Vector2( 873, 424 );
        private static readonly int[] s_coinsField = new int[]
        {
            00, 00, 00,
            04, 04, 04,
            08, 08, 08,
        };

        /// <summary>
        /// Builds every sprite in drawing order and sets each one from Player.Data flags, so
        /// reopening the scene resumes where the player left off. With final_open set, only the
        /// eyes, ropes and cutting scissors are made, and every other object field stays null.
        /// </summary>
        public Final( GameController controller, PlayerBase player, Vector2 startPosition )
            : base( controller, controller.CreateSprite( "suitcase_inside_back", startPosition ), player )
        {
            m_leftEye = new WindowObject( this, controller.CreateSprite( "eye_1", new Vector2( 1367, 522 ) ) );
            m_leftEye.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
            AddChild( m_leftEye );

            m_rightEye = new WindowObject( this, controller.CreateSprite( "eye_2", new Vector2( 1370, 614 ) ) );
            m_rightEye.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
            AddChild( m_rightEye );

            m_scissorsCutBottom = new WindowObject( this, controller.CreateSprite( "scissor_bottom", new Vector2( 341, 565 ) ) );
            m_scissorsCutBottom.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
            m_scissorsCutBottom.Visible = false;
            AddChild( m_scissorsCutBottom );

            // The ropes show once the lid is off, as HideTop leaves them.
            m_ropeLeft = new WindowObject( this, controller.CreateSprite( "rope_1", new Vector2( 542, 475 ) ) );
            m_ropeLeft.Visible = player.Data.ContainsKey( "final_open" );
            AddChild( m_ropeLeft );

            m_ropeRight = new WindowObject( this, controller.CreateSprite( "rope_2", new Vector2( 750, 409 ) ) );
            m_ropeRight.Visible = player.Data.ContainsKey( "final_open" );
            AddChild( m_ropeRight );

            m_scissorsCutTop = new WindowObject( this, controller.CreateSprite( "scissor_top", new Vector2( 341, 565 ) ) );
            m_scissorsCutTop.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
            m_scissorsCutTop.Visible = false;
            AddChild( m_scissorsCutTop );

            m_scissorsCutCenter = new WindowObject( this, controller.CreateSprite( "scissor_center", new Vector2( 341, 565 ) ) );
            m_scissorsCutCenter.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
            m_scissorsCutCenter.Visible = true;
            AddChild( m_scissorsCutCenter );

            // The lid, locks, puzzles and their items exist only while the case is closed.
            if ( !player.Data.ContainsKey( "final_open" ) )
            {
                var suitCover = new WindowObject( this, controller.CreateSprite( "eyes_cap", new Vector2( 1287, 443 ) ) );
                AddChild( suitCover );

                m_gameTop = new WindowObject( this, controller.CreateSprite( "suitcase_top", new Vector2( 70, 31 ) ) );
                AddChild( m_gameTop );

                m_gameLockBottom = new WindowObject( this, controller.CreateSprite( "final_lock_1", new Vector2( 1706, 1034 ) ) );
                m_gameLockBottom.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
                m_gameLockBottom.Rotation = -180;
                AddChild( m_gameLockBottom );

                m_gameLockTop = new WindowObject( this, controller.CreateSprite( "final_lock_1", new Vector2( 1706, 78 ) ) );
                m_gameLockTop.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
                AddChild( m_gameLockTop );

                m_gameLockBottomCap = new WindowObject( this, controller.CreateSprite( "final_cap_0", new Vector2( 1609, 934 ) ) );
                AddChild( m_gameLockBottomCap );

                m_gameLockTopCap = new WindowObject( this, controller.CreateSprite( "final_cap_1", new Vector2( 1609, 10 ) ) );
                AddChild( m_gameLockTopCap );

                m_scissorsItemTop = new WindowObject( this, controller.CreateSprite( "scissor_top", new Vector2( 1028, 840 ) ) );
                m_scissorsItemTop.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
                m_scissorsItemTop.Rotation = 5;
                // The top half shows once the coins are solved and stays until taken; the bottom
                // half below follows the same rule with the cloud flag.
                m_scissorsItemTop.Visible = ( !player.Data.ContainsKey( "final_scissors_top_taken" ) && player.Data.ContainsKey( "final_coin_game_win" ) );
                AddChild( m_scissorsItemTop );

                m_scissorCap = new WindowObject( this, controller.CreateSprite( "final_cap_3", new Vector2( 772, 739 ) ) );
                AddChild( m_scissorCap );

                m_scissorsItemBottom = new WindowObject( this, controller.CreateSprite( "scissor_bottom", new Vector2( 1101, 208 ) ) );
                m_scissorsItemBottom.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
                m_scissorsItemBottom.Rotation = -10;
                m_scissorsItemBottom.Visible = ( !player.Data.ContainsKey( "final_scissors_bottom_taken" ) && player.Data.ContainsKey( "final_cloud_moved" ) );
                AddChild( m_scissorsItemBottom );

                m_scissorsMakeCenter = new WindowObject( this, controller.CreateSprite( "scissor_part", new Vector2( 1725, 591 ) ) );
                m_scissorsMakeCenter.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
                m_scissorsMakeCenter.Visible = true;
                AddChild( m_scissorsMakeCenter );

                m_scissorsMakeBottom = new WindowObject( this, controller.CreateSprite( "scissor_bottom", new Vector2( 1725, 591 ) ) );
                m_scissorsMakeBottom.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
                m_scissorsMakeBottom.Rotation = -90;
                m_scissorsMakeBottom.Visible = player.Data.ContainsKey( "final_scissors_put_bottom" );
                AddChild( m_scissorsMakeBottom );

                m_scissorsMakeTop = new WindowObject( this, controller.CreateSprite( "scissor_top", new Vector2( 1725, 591 ) ) );
                m_scissorsMakeTop.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
                m_scissorsMakeTop.Rotation = -90;
                m_scissorsMakeTop.Visible = player.Data.ContainsKey( "final_scissors_put_top" );
                AddChild( m_scissorsMakeTop );

                m_sprayItem = new WindowObject( this, controller.CreateSprite( "spray_bulb", new Vector2( 1670, 943 ) ) );
                m_sprayItem.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
                m_sprayItem.Rotation = -28;
                m_sprayItem.Visible = !player.Data.ContainsKey( "final_spray_taken" );
                AddChild( m_sprayItem );

                // Coins are first laid out solved: each is placed at its cell with that cell's
                // target frame, then shuffled below unless already won.
                m_coins = new TaggedObject[s_coinsField.Length];
                for ( int i = 0; i < m_coins.Length; i++ )
                {
                    var coin = new TaggedObject( this, 
                        controller.CreateSprite( "final_coins",
                        s_coinGameStart + new Vector2( i % s_coinGameSize, i / s_coinGameSize ) * s_coinGameStep ) );
                    int frame = s_coinsField[i];
                    coin.Tag = i;
                    coin.Sprite.Frame = frame;
                    m_coins[i] = coin;
                    AddChild( coin );
                }

                // Shuffles with exactly 100 accepted random swaps, each of which the player can
                // undo. Neighbours come from index arithmetic alone, so CanSwapCoins has to reject
                // cells off the grid or across a row edge. For example, cell 2 plus one gives 3,
                // which is (0,1) and not next to (2,0).
                if ( !player.Data.ContainsKey( "final_coin_game_win" ) )
                {
                    int[] shiftsX = new[] { 0, -1, 0, +1 };
                    int[] shiftsY = new[] { +1, 0, -1, 0 };
                    int successCount = 0;
                    while ( successCount < 100 )
                    {
                        int curIndex = Utils.GetRandomInt( 0, s_coinsField.Length );
                        int randomShift = Utils.GetRandomInt( 0, 4 );
                        if ( CanSwapCoins( curIndex, curIndex + ( shiftsX[randomShift] + shiftsY[randomShift] * s_coinGameSize ) ) )
                        {
                            SwapCoins( curIndex, curIndex + ( shiftsX[randomShift] + shiftsY[randomShift] * s_coinGameSize ), false );
                            successCount++;
                        }
                    }
                }

                m_gameCover = new WindowObject( this, controller.CreateSprite( "final_game2_cover", new Vector2( 776, 330 ) ) );
                m_gameCover.Visible = !player.Data.ContainsKey( "final_cloud_moved" );
                AddChild( m_gameCover );

                m_gameCoverCap = new WindowObject( this, controller.CreateSprite( "final_cap_2", new Vector2( 233, 316 ) ) );
                AddChild( m_gameCoverCap );

                m_cloud = new WindowObject( this, controller.CreateSprite( "cloud", new Vector2( player.Data.ContainsKey( "final_cloud_moved" ) ? 1102 : 875, 48 ) ) );
                AddChild( m_cloud );

                // While the pipes are unsolved, pipe 1 gets its target and pipe 0 gets target plus
                // one, so pipe 0 never starts correct. The others get a random quarter turn. Once
                // solved, every pipe takes its target.
                m_pipes = new TaggedObject[m_pipePositions.Length];
                for ( int i = 0; i < m_pipes.Length; i++ )
                {
                    m_pipes[i] = new TaggedObject( this, controller.CreateSprite( m_pipeTypes[i], new Vector2( 696, m_pipePositions[i] ) ) );
                    m_pipes[i].Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
                    AddChild( m_pipes[i] );

                    int rotation = !player.Data.ContainsKey( "final_pipe_game_win" ) && i != 1 ?
                        ( i == 0 ? s_pipeRotations[0] + 1 : Utils.GetRandomInt( 0, 4 ) ) : s_pipeRotations[i];
                    m_pipes[i].Rotation = rotation * 90;
                    m_pipes[i].Tag = rotation;
                }

                m_sprayBulb = new WindowObject( this, controller.CreateSprite( "spray_bulb", new Vector2( 408, 946 ) ) );
                m_sprayBulb.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
                m_sprayBulb.Visible = player.Data.ContainsKey( "final_spray_bulb_put" );
                AddChild( m_sprayBulb );

                m_sprayBulbPress = new WindowObject( this, controller.CreateSprite( "spray_bulb_press", new Vector2( 408, 946 ) ) );
                m_sprayBulbPress.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
                m_sprayBulbPress.Visible = false;
                AddChild( m_sprayBulbPress );

                m_sprayCap = new WindowObject( this, controller.CreateSprite( "final_spray_cap", new Vector2( 513, 932 ) ) );
                AddChild( m_sprayCap );


                // Fills m_pipeGame from the start layout. Each block is placed at its top-left
                // cell and written into every cell it covers; for example, type 1 at cell 13 is 2
                // by 1 and fills 13 and 14.
                m_pipeGame = new PipeGameObject[s_pipeGameField.Length];
                for ( int i = 0; i < s_pipeGameField.Length;i++ )
                {
                    if ( s_pipeGameField[i] == -1 )
                        continue;
                    int source = s_pipeGameField[i];
                    var block = new PipeGameObject( this,
                        controller.CreateSprite( s_pipeGameSprites[source],
                        s_pipeGameStart + new Vector2( i % s_pipeGameSize, i / s_pipeGameSize ) * s_pipeGameStep ),
                        source, i );
                    block.Index = i;
                    Pair<int, int> size = s_pipeGameFigures[source];
                    for ( int sy = 0; sy < size.Second; sy++ )
                    {
                        for ( int sx = 0; sx < size.First; sx++ )
                        {
                            int j = ( i % s_pipeGameSize + sx ) + ( ( i / s_pipeGameSize + sy ) * s_pipeGameSize );
                            m_pipeGame[j] = block;
                        }
                    }
                    AddChild( block );
                }

                // Scrambles by random legal one-cell moves until cell 1 is covered by the 2x2
                // block, meaning the block sits at top-left cell 0 or 1. Picks that land on an
                // empty cell are skipped.
                if ( !player.Data.ContainsKey( "final_pipe_game_win" ) )
                {
                    int[] shiftsX = new[] { 0, -1, 0, +1 };
                    int[] shiftsY = new[] { +1, 0, -1, 0 };
                    while ( m_pipeGame[1] == null || m_pipeGame[1].Type != 0 )
                    {
                        int curIndex = Utils.GetRandomInt( 0, s_pipeGameField.Length );
                        if ( m_pipeGame[curIndex] == null )
                            continue;

                        int randomShift = Utils.GetRandomInt( 0, 4 );
                        if ( CanMove( m_pipeGame[curIndex], shiftsX[randomShift], shiftsY[randomShift] ) )
                        {
                            // The target is the top-left index plus dx plus dy rows; CanMove has
                            // already checked the whole footprint there.
                            MoveFigure( m_pipeGame[curIndex], m_pipeGame[curIndex].Index + ( shiftsX[randomShift] + shiftsY[randomShift] * s_pipeGameSize ), false );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests a one-cell step along a single axis. Diagonal or longer shifts fail, the moved
        /// footprint must stay inside the 4x4 grid, and every covered cell must be empty or the
        /// block itself. Example: in the start layout, the 2 by 1 block at 13 moving up needs cells
        /// 9 and 10, but 9 holds a 1x1 block, so the step fails.
        /// </summary>
        private bool CanMove( PipeGameObject figure, int shiftX, int shiftY )
        {
            if ( shiftX != 0 && shiftY != 0 )
                return false;
            if ( Math.Abs( shiftX ) > 1 || Math.Abs( shiftY ) > 1 )
                return false;

            int x = figure.Index % s_pipeGameSize;
            if ( x + shiftX < 0 )
                return false;
            int y = figure.Index / s_pipeGameSize;
            if ( y + shiftY < 0 )
                return false;

            Pair<int, int> curSize = s_pipeGameFigures[figure.Type];
            if ( x + shiftX + curSize.First > s_pipeGameSize )
                return false;
            if ( y + shiftY + curSize.Second > s_pipeGameSize )
                return false;

            // Cells the block already covers count as free, which lets a block slide into part of
            // its own footprint.
            for ( int sy = 0; sy < curSize.Second; sy ++ )
            {
                for ( int sx = 0; sx < curSize.First; sx++ )
                {
                    int index = x + shiftX + sx + ( ( y + shiftY + sy ) * s_pipeGameSize );
                    if ( m_pipeGame[index] != null && m_pipeGame[index] != figure )
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears the old footprint before writing the new one, because the two overlap for a
        /// one-cell step; the other order would null cells the block still covers. Callers choose
        /// the target: CanMove checks it for steps, while GetPipeCell only clamps it into the grid.
        /// </summary>
        private void MoveFigure( PipeGameObject figure, int toIndex, bool animate )
        {
            Pair<int, int> curSize = s_pipeGameFigures[figure.Type];
            for ( int sy = 0; sy < curSize.Second; sy++ )
            {
                for ( int sx = 0; sx < curSize.First; sx++ )
                {
                    int index = figure.Index + ( sx + ( sy * s_pipeGameSize ) );
                    m_pipeGame[index] = null;
                }
            }
            for ( int sy = 0; sy < curSize.Second; sy++ )
            {
                for ( int sx = 0; sx < curSize.First; sx++ )
                {
                    int index = toIndex + ( sx + ( sy * s_pipeGameSize ) );
                    m_pipeGame[index] = figure;
                }
            }

            figure.Index = toIndex;
            // With animate the block glides over 500; otherwise it jumps straight to the cell.
            Vector2 position = s_pipeGameStart + new Vector2( toIndex % s_pipeGameSize, toIndex / s_pipeGameSize ) * s_pipeGameStep;
            if ( animate )
                figure.Move( position, 500, null );
            else
                figure.Position = position;
        }

        /// <summary>
        /// Snaps a block's current position to the nearest top-left cell and clamps it so the whole
        /// block stays on the grid. Example: a 2x2 at (124+130, 344+50) gives (1.07, 0.41), which
        /// rounds to (1, 0), cell 1. A 1x1 block with x index 4 is clamped to 3.
        /// </summary>
        private int GetPipeCell( PipeGameObject figure )
        {
            Vector2 pos = ( figure.Position - s_pipeGameStart ) / s_pipeGameStep;
            var curSize = s_pipeGameFigures[figure.Type];
            int x = (int)Math.Round( pos.X );
            int y = (int)Math.Round( pos.Y );
            if ( x < 0 )
                x = 0;
            else if ( x + curSize.First >= s_pipeGameSize )
                x = s_pipeGameSize - curSize.First;

            if ( y < 0 )
                y = 0;
            else if ( y + curSize.Second >= s_pipeGameSize )
                y = s_pipeGameSize - curSize.Second;
            return x + y * s_pipeGameSize;
        }

        /// <summary>
        /// Handles each pointer event after the base class declines it; press, release and plain
        /// moves all arrive here with x and y in screen space. Returns true once a step has used
        /// the event, so later branches are skipped.
        /// </summary>
        public override bool Touch( float x, float y, bool press, bool unpress, int pointer )
        {
            if ( base.Touch( x, y, press, unpress, pointer ) )
                return true;

            // With empty hands, a release picks up whichever item was hit. Checks run in order, so
            // the first hit wins. A scene rebuilt after "final_open" has none of these items.
            if ( Player.CurrentItem == null && m_sprayItem != null )
            {
                if ( unpress )
                {
                    if ( m_sprayItem.Visible && m_sprayItem.Sprite.HitTest( x, y ) )
                    {
                        TakeSpray( x, y );
                        return true;
                    }

                    if ( m_scissorsMakeCenter.Visible && m_scissorsMakeBottom.Visible && m_scissorsMakeTop.Visible )
                    {
                        if ( m_scissorsMakeBottom.Sprite.HitTest( x, y ) || m_scissorsMakeTop.Sprite.HitTest( x, y ) )
                        {
                            TakeScissors( x, y );
                            return true;
                        }
                    }

                    if ( m_scissorsItemTop.Visible && m_scissorsItemTop.Sprite.HitTest( x, y ) )
                    {
                        TakeScissorsTop( x, y );
                        return true;
                    }

                    if ( m_scissorsItemBottom.Visible && m_scissorsItemBottom.Sprite.HitTest( x, y ) )
                    {
                        TakeScissorsBottom( x, y );
                        return true;
                    }
                }
            }

            // Carrying a half: releasing on the center part puts it there and records the flag the
            // constructor reads back.
            if ( Player.CurrentItem == "item_scissor_top" )
            {
                if ( unpress && m_scissorsMakeCenter.Sprite.HitTest( x, y ) )
                {
                    m_scissorsMakeTop.Visible = true;
                    Player.Data["final_scissors_put_top"] = true;
                    Player.RemoveItem( "item_scissor_top" );

                    GameSound.PlaySound( "set" );
                    return true;
                }
            }

            if ( Player.CurrentItem == "item_scissor_bottom" )
            {
                if ( unpress && m_scissorsMakeCenter.Sprite.HitTest( x, y ) )
                {
                    m_scissorsMakeBottom.Visible = true;
                    Player.Data["final_scissors_put_bottom"] = true;
                    Player.RemoveItem( "item_scissor_bottom" );

                    GameSound.PlaySound( "set" );
                    return true;
                }
            }

            // The drop target is the placed bulb's own spot at 408,946.
            if ( Player.CurrentItem == "item_spray_bulb" )
            {
                if ( unpress && m_sprayBulb.Sprite.HitTest( x, y ) )
                {
                    m_sprayBulb.Visible = true;
                    Player.Data["final_spray_bulb_put"] = true;
                    Player.RemoveItem( "item_spray_bulb" );

                    GameSound.PlaySound( "set" );

                    return true;
                }
            }

            // With the suitcase open, any release while holding the whole scissors starts the cut,
            // wherever it lands.
            if ( Player.CurrentItem == "item_scissor" )
            {
                if ( unpress && Player.Data.ContainsKey( "final_open" ) )
                {
                    CutRopes();
                    return true;
                }
            }

            // Before the cloud moves, the pipe stage is active; afterwards, the coin grid is.
            if ( !Player.Data.ContainsKey( "final_cloud_moved" ) )
            {
                if ( !Player.Data.ContainsKey( "final_pipe_game_win" ) )
                {
                    if ( unpress )
                    {
                        // Releasing a dragged block snaps it to the nearest cell, which may solve
                        // the field. m_nextSound limits the move sound to once per 500 ms.
                        if ( m_pipeGameDrag != null )
                        {
                            int cell = GetPipeCell( m_pipeGameDrag );
                            MoveFigure( m_pipeGameDrag, cell, false );
                            m_pipeGameDrag = null;
                            CheckPipeGame();
                            if ( m_nextSound < GameTime.Now )
                            {
                                GameSound.PlaySound( "puzzle_move_02" );
                                m_nextSound = GameTime.Now + 500;
                            }
                            return true;
                        }

                        // A release that does not end a drag rotates the first pipe hit; pipe 1 is
                        // skipped and never turns.
                        for ( int i = 0; i < m_pipes.Length; i++ )
                        {
                            if ( m_pipes[i].Sprite.HitTest( x, y ) && i != 1 )
                            {
                                RotatePipe( i );
                                return true;
                            }
                        }

                        // Before the pipes are solved the bulb only plays a sound; PressBulb is
                        // reached only from the solved branch below.
                        if ( m_sprayBulb.Visible && m_sprayBulbPress.Sprite.HitTest( x, y ) )
                        {
                            GameSound.PlaySound( "blow" );
                            return true;
                        }
                    }

                    // Pointer in scene coordinates, with the scene's offset removed and its scale
                    // divided out, to match block positions.
                    float curX = ( x - Position.X ) / Scale;
                    float curY = ( y - Position.Y ) / Scale;

                    // With no block held, any touch that hits a block begins a drag.
                    if ( m_pipeGameDrag == null )
                    {
                        for ( int i = 0; i < m_pipeGame.Length; i++ )
                        {
                            if ( m_pipeGame[i] != null && m_pipeGame[i].Sprite.HitTest( x, y ) )
                            {
                                m_pipeGameDrag = m_pipeGame[i];
                                m_pipeGameDragStart = new Vector2( curX, curY );
                                m_pipeGameDragShift = m_pipeGame[i].Position - new Vector2( curX, curY );
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // Only the larger axis of travel since m_pipeGameDragStart counts, so a
                        // block moves along one axis at a time.
                        float shiftX = 0;
                        float shiftY = 0;
                        Vector2 diff = new Vector2( curX, curY ) - m_pipeGameDragStart;
                        if ( Math.Abs( diff.X ) > Math.Abs( diff.Y ) )
                            shiftX = diff.X;
                        else
                            shiftY = diff.Y;
                        if ( CanMove( m_pipeGameDrag, Math.Sign( shiftX ), Math.Sign( shiftY ) ) )
                        {
                            bool sound = false;
                            if ( shiftX != 0 )
                            {
                                // Each full cell of travel beyond 122 units commits a one-cell
                                // move and advances the start by one cell. Example: dragging 300
                                // right moves one cell with 178 left, then another with 56 left;
                                // that remainder only offsets the sprite.
                                while ( Math.Abs( shiftX ) > s_pipeGameStep && CanMove( m_pipeGameDrag, Math.Sign( shiftX ), 0 ) )
                                {
                                    MoveFigure( m_pipeGameDrag, m_pipeGameDrag.Index + Math.Sign( shiftX ), false );
                                    shiftX -= ( s_pipeGameStep * Math.Sign( shiftX ) );
                                    m_pipeGameDragStart.X += ( s_pipeGameStep * Math.Sign( shiftX ) );
                                    sound = true;
                                    // A move can solve the field mid-drag, and the drag then ends
                                    // at once.
                                    if ( CheckPipeGame() )
                                    {
                                        m_pipeGameDrag = null;
                                        return true;
                                    }
                                }
                            }
                            else if ( shiftY != 0 )
                            {
                                while ( Math.Abs( shiftY ) > s_pipeGameStep && CanMove( m_pipeGameDrag, 0, Math.Sign( shiftY ) ) )
                                {
                                    MoveFigure( m_pipeGameDrag, m_pipeGameDrag.Index + ( Math.Sign( shiftY ) * s_pipeGameSize ), false );
                                    shiftY -= ( s_pipeGameStep * Math.Sign( shiftY ) );
                                    m_pipeGameDragStart.Y += ( s_pipeGameStep * Math.Sign( shiftY ) );
                                    sound = true;
                                    if ( CheckPipeGame() )
                                    {
                                        m_pipeGameDrag = null;
                                        return true;
                                    }
                                }
                            }

                            if ( sound && m_nextSound < GameTime.Now )
                            {
                                GameSound.PlaySound( "puzzle_move_02" );
                                m_nextSound = GameTime.Now + 500;
                            }

                            // Leftover travel is shown by letting the sprite follow the pointer on
                            // that axis, but only if a further step that way is possible. The
                            // release then snaps the block via GetPipeCell.
                            if ( CanMove( m_pipeGameDrag, Math.Sign( shiftX ), Math.Sign( shiftY ) ) )
                            {
                                m_pipeGameDrag.Position = new Vector2(
                                    shiftX != 0 ? curX + m_pipeGameDragShift.X : m_pipeGameDrag.Position.X,
                                    shiftY != 0 ? curY + m_pipeGameDragShift.Y : m_pipeGameDrag.Position.Y );
                            }
                        }
                        return true;
                    }
                }
                else
                {
                    // Pipes solved: releasing on the bulb starts the cloud move.
                    if ( unpress && m_sprayBulb.Visible && m_sprayBulbPress.Sprite.HitTest( x, y ) )
                    {
                        PressBulb();
                        return true;
                    }
                }
            }
            else
            {
                // Coin stage, active until the grid is solved.
                if ( !Player.Data.ContainsKey( "final_coin_game_win" ) )
                {
                    float curX = ( x - Position.X ) / Scale;
                    float curY = ( y - Position.Y ) / Scale;

                    // A release over a neighbour swaps the coins. Anywhere else, including off the
                    // grid or over its own cell, the coin glides back to its cell at speed 3.
                    int cell = GetCoinCell( curX, curY );
                    if ( unpress && m_coinGameDrag != null )
                    {
                        if ( cell != -1 && cell != m_coinGameDrag.Tag && CanSwapCoins( m_coinGameDrag.Tag, cell ) )
                        {
                            SwapCoins( m_coinGameDrag.Tag, cell, true );
                            GameSound.PlaySound( "rotate_puzzles" );
                            CheckCoinGame();
                        }
                        else
                        {
                            MoveCoin( m_coinGameDrag, m_coinGameDrag.Tag, s_dropReturnSpeed );
                        }
                        m_coinGameDrag = null;
                        foreach ( var marker in m_coinsSelection )
                            marker.Remove();

                        m_coinsSelection.Clear();
                        return true;
                    }
                    else if ( m_coinGameDrag == null )
                    {
                        // Touching a coin picks it up and rings each cell it could swap with: two
                        // from a corner, three from an edge, four from the center.
                        if ( cell != -1 )
                        {
                            m_coinGameDrag = m_coins[cell];
                            for ( int i = 0; i < m_coins.Length; i++ )
                            {
                                if ( i == cell )
                                    continue;

                                if ( CanSwapCoins( cell, i ) )
                                {
                                    var marker = new WindowObject( this, ( (GameController)Controller ).CreateSprite( "ring_yes", m_coins[i].Position ) );
                                    marker.Sprite.PivotShift = new Vector2( 0.5f, 0.5f );
                                    AddChild( marker );
                                    m_coinsSelection.Add( marker );
                                }
                            }
                            AddChild( m_coinGameDrag );
                            return true;
                        }
                    }
                    else
                    {
                        // While held, the coin follows the pointer in scene coordinates.
                        m_coinGameDrag.Position = new Vector2( curX, curY );
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Maps a scene point to a grid cell, or -1 when off the grid. Adding half a cell before
        /// truncating makes each cell span half a step on either side of its sprite's position. The
        /// negative test must come first, since truncation would turn -0.12 into 0. Example: x =
        /// 873 + 1.4 * 161 gives 1.9, column 1.
        /// </summary>
        private int GetCoinCell( float x, float y )
        {
            Vector2 position = ( new Vector2( x, y ) - s_coinGameStart ) / s_coinGameStep + new Vector2( 0.5f, 0.5f );
            if ( position.X < 0 || position.Y < 0 )
                return -1;
            int curX = (int)position.X;
            int curY = (int)position.Y;
            if ( curX >= s_coinGameSize || curY >= s_coinGameSize )
                return -1;
            return curX + ( curY * s_coinGameSize );
        }

        /// <summary>
        /// Two cells swap only if both are in range and their Manhattan distance is exactly 1; the
        /// same cell gives 0 and fails.
        /// </summary>
        private bool CanSwapCoins( int fromCell, int toCell )
        {
            if ( fromCell < 0 || fromCell >= s_coinsField.Length )
                return false;
            if ( toCell < 0 || toCell >= s_coinsField.Length )
                return false;
            int fromX = fromCell % s_coinGameSize;
            int fromY = fromCell / s_coinGameSize;
            int toX = toCell % s_coinGameSize;
            int toY = toCell / s_coinGameSize;
            return Math.Abs( fromX - toX ) + Math.Abs( fromY - toY ) == 1;
        }

        /// <summary>
        /// A horizontal swap flips bit 0 of both coins' frames and a vertical one flips bit 1, so
        /// each coin's frame tracks the parity of its moves on each axis. Example: from solved,
        /// swapping cells 0 and 1 turns both frames from 0 into 1, and CheckCoinGame fails until
        /// they flip back.
        /// </summary>
        private void SwapCoins( int fromCell, int toCell, bool animate )
        {
            var fromCoin = m_coins[fromCell];
            int fromX = fromCell % s_coinGameSize;
            int fromY = fromCell / s_coinGameSize;

            var toCoin = m_coins[toCell];
            int toX = toCell % s_coinGameSize;
            int toY = toCell / s_coinGameSize;

            if ( fromX != toX )
            {
                fromCoin.Sprite.Frame ^= 1;
                toCoin.Sprite.Frame ^= 1;
            }

            if ( fromY != toY )
            {
                fromCoin.Sprite.Frame ^= 2;
                toCoin.Sprite.Frame ^= 2;
            }

            MoveCoin( fromCoin, toCell, animate ? s_swapSpeed : 0 );
            MoveCoin( toCoin, fromCell, animate ? s_swapSpeed : 0 );

            // m_coins is updated after the moves so that each slot holds the coin whose Tag names
            // it.
            m_coins[fromCell] = toCoin;
            m_coins[toCell] = fromCoin;
        }

        /// <summary>
        /// Speed 0 places the coin at once; otherwise the duration is distance divided by speed, so
        /// a return at speed 3 over 161 units gets 53. Tag is set to the new cell either way.
        /// </summary>
        private void MoveCoin( TaggedObject coin, int cell, float speed )
        {
            var pos = s_coinGameStart + new Vector2( cell % s_coinGameSize, cell / s_coinGameSize ) * s_coinGameStep;
            if ( speed == 0 )
                coin.Position = pos;
            else
                coin.Move( pos, (int)( pos.Distance( coin.Position ) / speed ), null );
            coin.Tag = cell;
            AddChild( coin );
        }

        /// <summary>
        /// Solved only when every cell's coin shows its target frame. The top scissor half then
        /// slides in, and input resumes when it lands.
        /// </summary>
        private void CheckCoinGame()
        {
            for ( int i = 0; i < m_coins.Length; i++ )
            {
                if ( m_coins[i].Sprite.Frame != s_coinsField[i] )
                    return;
            }
            Player.Data["final_coin_game_win"] = true;
            Controlling = false;
            GameSound.PlaySound( "scissor_part01" );
            m_scissorsItemTop.Visible = true;
            m_scissorsItemTop.Move( new Vector2( 1028, 933 ), AppearDuration, () =>
            {
                Controlling = true;
            } );
        }

        /// <summary>
        /// Advances a pipe one quarter turn, wrapping 3 to 0, animates it to the new angle, then
        /// checks for a win.
        /// </summary>
        private void RotatePipe( int index )
        {
            Controlling = false;
            int rotation = ( m_pipes[index].Tag + 1 ) % 4;
            m_pipes[index].Rotate( rotation * 90, AppearDuration, null );
            m_pipes[index].Tag = rotation;
            GameSound.PlaySound( "safe_number" );
            CheckPipeGame();
        }

        /// <summary>
        /// Returns true and sets the win flag when the 2x2 block is back at its start cell 6 and
        /// every pipe has its target turn. Controlling is set to true on every call, before any
        /// test.
        /// </summary>
        private bool CheckPipeGame()
        {
            Controlling = true;
            if ( m_pipeGame[6] == null || m_pipeGame[6].Type != 0 || m_pipeGame[6].Index != 6 )
                return false;

            for ( int i = 0; i < m_pipes.Length; i++ )
            {
                // Pipes 3 and 4 compare modulo 2, so a half turn away from the target also passes.
                var pipeTag = m_pipes[i].Tag;
                if ( i >= 3 )
                    pipeTag %= 2;
                if ( pipeTag != s_pipeRotations[i] )
                    return false;
            }
            Player.Data["final_pipe_game_win"] = true;
            return true;
        }

        /// <summary>
        /// Each taken item records its flag, so the constructor keeps it hidden next time, and is
        /// handed to the player at the touch point.
        /// </summary>
        private void TakeSpray( float x, float y )
        {
            Player.Data["final_spray_taken"] = true;
            m_sprayItem.Visible = false;
            m_sprayItem.Remove();
            Player.AddItem( "item_spray_bulb", x, y );
        }

        /// <summary>
        /// Taking the assembled scissors removes all three assembly parts and starts opening the
        /// suitcase.
        /// </summary>
        private void TakeScissors( float x, float y )
        {
            Player.Data["final_scissors_taken"] = true;

            m_scissorsMakeBottom.Visible = false;
            m_scissorsMakeBottom.Remove();
            m_scissorsMakeTop.Visible = false;
            m_scissorsMakeTop.Remove();
            m_scissorsMakeCenter.Visible = false;
            m_scissorsMakeCenter.Remove();
            Player.AddItem( "item_scissor", x, y );

            OpenSuitcase();
        }

        /// <summary>
        /// Sets final_open, slides the locks apart over 1000, and queues HideTop for 1500 later.
        /// </summary>
        private void OpenSuitcase()
        {
            Player.Data["final_open"] = true;
            Controlling = false;

            GameSound.PlaySound( "unlock_01" );

            m_gameLockTop.Move( new Vector2( 1706, 109 ), 1000, null );

            m_gameLockBottom.Move( new Vector2( 1706, 1000 ), 1000, null );

            ( (GameController)Controller ).AddAction( new SimpleAction( HideTop, 1500 ) );
        }

        /// <summary>
        /// Shows the ropes and fades out the lid, caps, locks, pipes, blocks and coins over 1000,
        /// then queues FinishHide 1100 later. A block is faded only at the entry matching its
        /// Index, so a multi-cell block is handled once.
        /// </summary>
        private void HideTop()
        {
            m_ropeLeft.Visible = true;
            m_ropeRight.Visible = true;

            m_gameTop.Sprite.Fade( 1000 );
            m_cloud.Sprite.Fade( 1000 );
            m_sprayBulb.Sprite.Fade( 1000 );
            m_sprayCap.Sprite.Fade( 1000 );
            m_gameCoverCap.Sprite.Fade( 1000 );
            m_gameLockTop.Sprite.Fade( 1000 );
            m_gameLockTopCap.Sprite.Fade( 1000 );
            m_gameLockBottomCap.Sprite.Fade( 1000 );
            m_gameLockBottom.Sprite.Fade( 1000 );
            m_scissorCap.Sprite.Fade( 1000 );

            for ( int i = 0; i < m_pipes.Length; i++ )
                m_pipes[i].Sprite.Fade( 1000 );

            for ( int i = 0; i < m_pipeGame.Length; i++ )
                if ( m_pipeGame[i] != null && m_pipeGame[i].Index == i )
                    m_pipeGame[i].Sprite.Fade( 1000 );

            for ( int i = 0; i < m_coins.Length; i++ )
                m_coins[i].Sprite.Fade( 1000 );

            ( (GameController)Controller ).AddAction( new SimpleAction( FinishHide, 1100 ) );
        }

        /// <summary>
        /// Hides everything HideTop faded, using the same once-per-block rule, and gives input
        /// back.
        /// </summary>
        private void FinishHide()
        {
            m_gameTop.Visible = false;
            m_cloud.Visible = false;
            m_sprayBulb.Visible = false;
            m_sprayCap.Visible = false;
            m_gameCoverCap.Visible = false;
            m_gameLockTop.Visible = false;
            m_gameLockTopCap.Visible = false;
            m_gameLockBottomCap.Visible = false;
            m_gameLockBottom.Visible = false;
            m_scissorCap.Visible = false;

            for ( int i = 0; i < m_pipes.Length; i++ )
                m_pipes[i].Visible = false;

            for ( int i = 0; i < m_pipeGame.Length; i++ )
                if ( m_pipeGame[i] != null && m_pipeGame[i].Index == i )
                    m_pipeGame[i].Visible = false;

            for ( int i = 0; i < m_coins.Length; i++ )
                m_coins[i].Visible = false;

            Controlling = true;
        }

        /// <summary>
        /// Shows the pressed bulb fading in and queues MoveCloud 400 later, with input held off
        /// until the cloud arrives.
        /// </summary>
        private void PressBulb()
        {
            Controlling = false;
            GameSound.PlaySound( "trumpet_01" );
            m_sprayBulbPress.Visible = true;
            m_sprayBulbPress.Sprite.FadeIn( 500 );
            ( (GameController)Controller ).AddAction( new SimpleAction( MoveCloud, 400 ) );
        }

        /// <summary>
        /// Records the cloud flag, moves the cloud right, and slides the coin cover left, hiding it
        /// at the end. The bottom scissor half shows at once, and input returns when the cloud
        /// arrives.
        /// </summary>
        private void MoveCloud()
        {
            Player.Data["final_cloud_moved"] = true;
            m_cloud.Move( new Vector2( 1102, 48 ), 1000, () =>
            {
                Controlling = true;
            } );
            m_gameCover.Move( new Vector2( 255, 330 ), 1000, () =>
            {
                m_gameCover.Visible = false;
            } );
            m_scissorsItemBottom.Visible = true;
            m_sprayBulbPress.Sprite.Fade( 400 );
            GameSound.PlaySound( "chain_lock" );
        }

        private void TakeScissorsTop( float x, float y )
        {
            Player.Data["final_scissors_top_taken"] = true;
            m_scissorsItemTop.Visible = false;
            m_scissorsItemTop.Remove();
            Player.AddItem( "item_scissor_top", x, y );
        }

        private void TakeScissorsBottom( float x, float y )
        {
            Player.Data["final_scissors_bottom_taken"] = true;
            m_scissorsItemBottom.Visible = false;
            m_scissorsItemBottom.Remove();
            Player.AddItem( "item_scissor_bottom", x, y );
        }

        /// <summary>
        /// Starts the ending chain: CutFirstRope runs after 750, its move ends in DoCutFirstRope,
        /// which queues CutSecondRope. That move ends in DoCutSecondRope, which queues HideScissors
        /// and GameOver.
        /// </summary>
        private void CutRopes()
        {
            Controlling = false;
            Player.RemoveItem( "item_scissor" );

            m_scissorsCutTop.Visible = true;
            m_scissorsCutBottom.Visible = true;
            m_scissorsCutCenter.Visible = true;

            ( (GameController)Controller ).AddAction( new SimpleAction( CutFirstRope, 750 ) );
        }

        /// <summary>
        /// The blades open to ±20 while all three parts travel to the left rope at 508,568; the
        /// center part's move triggers the cut.
        /// </summary>
        private void CutFirstRope()
        {
            m_scissorsCutTop.Rotate( -20, 800, null );
            m_scissorsCutBottom.Rotate( 20, 800, null );
            m_scissorsCutTop.Move( new Vector2( 508, 568 ), 800, null );
            m_scissorsCutBottom.Move( new Vector2( 508, 568 ), 800, null );
            m_scissorsCutCenter.Move( new Vector2( 508, 568 ), 800, DoCutFirstRope );
        }


        private void DoCutFirstRope()
        {
            GameSound.PlaySound( "scissors" );
            m_scissorsCutTop.Rotate( 0, 100, null );
            // The left rope fades once the bottom blade has closed.
            m_scissorsCutBottom.Rotate( 0, 100, () => { m_ropeLeft.Sprite.Fade( 100 ); } );
            ( (GameController)Controller ).AddAction( new SimpleAction( CutSecondRope, 750 ) );
        }

        /// <summary>
        /// Same open-and-travel step toward the right rope at 768,568, this time over 1000.
        /// </summary>
        private void CutSecondRope()
        {
            m_scissorsCutTop.Rotate( -25, 1000, null );
            m_scissorsCutBottom.Rotate( 25, 1000, null );
            m_scissorsCutTop.Move( new Vector2( 768, 568 ), 1000, null );
            m_scissorsCutBottom.Move( new Vector2( 768, 568 ), 1000, null );
            m_scissorsCutCenter.Move( new Vector2( 768, 568 ), 1000, DoCutSecondRope );
        }

        private void DoCutSecondRope()
        {
            GameSound.PlaySound( "scissors" );
            m_scissorsCutTop.Rotate( 0, 100, null );
            // The right rope fades once the bottom blade has closed; the two follow-up actions are
            // queued here with delays 500 and 2000.
            m_scissorsCutBottom.Rotate( 0, 100, () => { m_ropeRight.Sprite.Fade( 100 ); } );

            ( (GameController)Controller ).AddAction( new SimpleAction( HideScissors, 500 ) );

            ( (GameController)Controller ).AddAction( new SimpleAction( GameOver, 2000 ) );
        }

        private void HideScissors()
        {
            m_scissorsCutBottom.Sprite.Fade( AppearDuration );
            m_scissorsCutTop.Sprite.Fade( AppearDuration );
            m_scissorsCutCenter.Sprite.Fade( AppearDuration );
        }

        /// <summary>
        /// Sets game_over, restores input and removes the scene.
        /// </summary>
        private void GameOver()
        {
            Player.Data["game_over"] = true;
            Controlling = true;
            Remove();
        }
	}
}
