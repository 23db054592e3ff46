/*
 * Builds the main room from the flags saved in the player's Data and turns progress recorded by
 * the mini-games into room changes. LoadScene registers the sprite atlases, subdivisions and
 * animations on the first load and then builds the scene. The constructor places fixed sprites
 * according to the flags and adds one invisible touch area per mini-game. Releasing on an area
 * with no item selected opens that mini-game. Update checks the flags on each call, applies each
 * new one once, and shows the opening and closing comics.
 */
using System;
using ElmeTro.Utility;
using ElmeTro.UI;
using DORRATRO.BusinessLogic.MiniGames;

namespace DORRATRO.BusinessLogic
{
  public partial class Scene : ElmeTro.UI.Window
  {
    /// <summary>
    /// The same player object is handed to every mini-game opened here, so flags they write in Data
    /// are what Update reacts to.
    /// </summary>
    private readonly PlayerBase m_player;

    public Scene(GameController controller, PlayerBase player,SpriteBase sprite)
      : base(controller, sprite, WindowFlags.Background)
    {
      m_player = player;

      // When the screen is shorter than the scaled background, the scene moves up by about a third
      // of the overflow. Example: screen 1000, height 1200 and Scale 1 give (int)(-200 * 0.66) =
      // -132, and integer division by 2 gives -66.
      if (controller.ScreenHeight < sprite.Size.Y * Scale)
      {
        Position = new Vector2(Position.X, (int)((controller.ScreenHeight - sprite.Size.Y * Scale) * 0.66f) / 2);
      }

      SpriteBase glowing = controller.CreateSprite("tv_light", new Vector2(530, 540));
      glowing.Blink(4000);
      AddChild(new WindowObject(this, glowing));

      // With painting_shown already saved, the lever and painting start where ShowPainting would
      // leave them, at y 490.
      Boolean shown = m_player.Data.ContainsKey("painting_shown");

      m_leverUp = new WindowObject(this, controller.CreateSprite("lever_1", new Vector2(1365, 630)));
      m_leverUp.Visible = shown;
      AddChild(m_leverUp);

      m_leverDown = new WindowObject(this, controller.CreateSprite("lever_2", new Vector2(1365, 591)));
      m_leverDown.Visible = !shown;
      AddChild(m_leverDown);

      m_painting = new WindowObject(this, controller.CreateSprite("main_painting", new Vector2(906, !shown ? 264 : 490)));
      AddChild(m_painting);
      AddChild(new WindowObject(this, controller.CreateSprite("painting_cover", new Vector2(906, 254))));

      // The cage sprites share one top-center anchor, so each replaces the other in place: the
      // closed cage until cage_open, the empty cage after it, and the magnet only between
      // cage_open and cage_win.
      m_cage = new WindowObject(this, controller.CreateSprite("cage", new Vector2(1024, 0)));
      m_cage.Sprite.PivotShift = new Vector2(0.5f, 0.0f);
      m_cage.Visible = !m_player.Data.ContainsKey("cage_open");
      AddChild(m_cage);

      m_cageEmpty = new WindowObject(this, controller.CreateSprite("cage_empty", new Vector2(1024, 0)));
      m_cageEmpty.Sprite.PivotShift = new Vector2(0.5f, 0.0f);
      m_cageEmpty.Visible = m_player.Data.ContainsKey("cage_open");
      AddChild(m_cageEmpty);

      m_cageMagnet = new WindowObject(this, controller.CreateSprite("cage_magnet_main", new Vector2(1024, 0)));
      m_cageMagnet.Sprite.PivotShift = new Vector2(0.5f, 0.0f);
      m_cageMagnet.Visible = m_player.Data.ContainsKey("cage_open") && !m_player.Data.ContainsKey("cage_win");
      AddChild(m_cageMagnet);

      Boolean medallionShown = m_player.Data.ContainsKey("medallion_shown");

      // The medallion waits above the top edge until medallion_shown, then sits where
      // ShowMedallion moves it.
      m_medallion = new WindowObject(this, controller.CreateSprite("main_medallion", !medallionShown ? new Vector2(33, -215) : new Vector2(33, 65)));
      AddChild(m_medallion);
      AddChild(new WindowObject(this, controller.CreateSprite("main_curtain_cap", new Vector2(32, 0))));

      // Each call takes a touch rectangle, as point and size, that opens the named mini-game.
      AddMiniGame<Chess>(new Vector2(32,972), new Vector2(200, 114));
      AddMiniGame<Board>(new Vector2(880, 1008), new Vector2(194, 238));
      AddMiniGame<Radio>(new Vector2(1370, 693), new Vector2(143, 102));
      AddMiniGame<Lever>(new Vector2(1296, 595), new Vector2(70, 80));
      AddMiniGame<ShoeBox>(new Vector2(646, 906), new Vector2(212, 158));
      AddMiniGame<Tv>(new Vector2(612, 654), new Vector2(135, 213));
      AddMiniGame<HanoiTower>(new Vector2(420, 858), new Vector2(128, 92));
      AddMiniGame<ShoeShelf>(new Vector2(126, 731), new Vector2(230, 210));
      AddMiniGame<Watchmaker>(new Vector2(375, 312), new Vector2(91, 242));
      AddMiniGame<Aquarium>(new Vector2(1166, 966), new Vector2(350, 300));
      AddMiniGame<Lamp>(new Vector2(1177, 573), new Vector2(85, 137));
      AddMiniGame<Clock>(new Vector2(492, 492), new Vector2(90, 90));
      AddMiniGame<Safe>(new Vector2(744, 548), new Vector2(66, 124));
      AddMiniGame<Fridge>(new Vector2(1795, 593), new Vector2(138, 303));
      // The cage area is kept so that OpenCage can enable it later.
      m_cageGame = AddMiniGame<Cage>(new Vector2(958, 240), new Vector2(147, 155));
      m_cageGame.Enabled = m_player.Data.ContainsKey("cage_open");
      AddMiniGame<Vase>(new Vector2(57, 553), new Vector2(93, 175));
      AddMiniGame<GlobeBox>(new Vector2(1573, 768), new Vector2(184, 122));
      AddMiniGame<Caret>(new Vector2(1642, 908), new Vector2(252, 192));
      AddMiniGame<Medal>(new Vector2(267, 557), new Vector2(60, 60));
      AddMiniGame<Scarecrow>(new Vector2(1527,400), new Vector2(85, 105));

      // Suitcase and Final share one rectangle; Final takes over once suitcase_open is saved, and
      // Update makes the same swap during play.
      if (!player.Data.ContainsKey("suitcase_open"))
      {
        m_suitcaseGame = AddMiniGame<Suitcase>(new Vector2(922, 807), new Vector2(205, 75));
      }
      else
      {
        m_suitcaseGame = AddMiniGame<Final>(new Vector2(922, 807), new Vector2(205, 75));
      }
    }

    /// <summary>
    /// s_registered is static, so the registrations happen on the first load only; each call still
    /// builds a fresh Scene.
    /// </summary>
    public static Scene LoadScene(GameController controller, string file, PlayerBase player)
    {
      if (!s_registered)
        {
          s_registered = true;
          controller.RegisterSpriteAtlas("scene");
          controller.RegisterSpriteAtlas("chess_main");
          controller.RegisterSpriteAtlas("vase_main");
          controller.RegisterSpriteAtlas("board_floor");
          controller.RegisterSpriteAtlas("medallion_main");
          controller.RegisterSpriteAtlas("lever_main");
          controller.RegisterSpriteAtlas("caret_main");
          controller.RegisterSpriteAtlas("tv_main");
          controller.RegisterSpriteAtlas("hanoi_main");
          controller.RegisterSpriteAtlas("watchmaker_main");
          controller.RegisterSpriteAtlas("watchmaker_add");
          controller.RegisterSpriteAtlas("shoe_box_main");
          controller.RegisterSpriteAtlas("shoe_box_open");
          controller.RegisterSpriteAtlas("shoe_shelf_main");
          controller.RegisterSpriteAtlas("shoe_shelf_add");
          controller.RegisterSpriteAtlas("radio_main");
          controller.RegisterSpriteAtlas("painting_main");
          controller.RegisterSpriteAtlas("aquarium_main");
          controller.RegisterSpriteAtlas("suitcase_main");
          controller.RegisterSpriteAtlas("lamp_main");
          controller.RegisterSpriteAtlas("clock_main");
          controller.RegisterSpriteAtlas("cage_main");
          controller.RegisterSpriteAtlas("safe_main");
          controller.RegisterSpriteAtlas("fridge_main");
          controller.RegisterSpriteAtlas("fridge_add");
          controller.RegisterSpriteAtlas("final_main");
          controller.RegisterSpriteAtlas("final_add");
          controller.RegisterSpriteAtlas("comix_final_en");
          controller.RegisterSpriteAtlas("comix_half");

          controller.RegisterSpriteSubdivision("painting_picture", 0, 0, 0, 7, 6);
          controller.RegisterSpriteSubdivision("fish_1", 0, 0, 1, 20, 1);
          controller.RegisterSpriteSubdivision("fish_2", 0, 0, 1, 20, 1);
          controller.RegisterSpriteSubdivision("fish_3", 0, 0, 1, 20, 1);
          controller.RegisterSpriteSubdivision("fish_4", 0, 0, 1, 20, 1);
          controller.RegisterSpriteSubdivision("fish_5", 0, 0, 1, 20, 1);
          controller.RegisterSpriteSubdivision("fish_6", 0, 0, 1, 20, 1);
          controller.RegisterSpriteSubdivision("fish_7", 0, 0, 1, 20, 1);
          controller.RegisterSpriteSubdivision("fish_8", 0, 0, 1, 20, 1);
          controller.RegisterSpriteSubdivision("fish_9", 0, 0, 1, 20, 1);
          controller.RegisterSpriteSubdivision("fish_10", 0, 0, 1, 20, 1);

          controller.RegisterSpriteTemplate("tv_spark");
          controller.RegisterSpriteAnimation("tv_spark", 0, "tv_main", "tv_spark", 16, 16);
          controller.RegisterSpriteTemplate("final_coins");
          controller.RegisterSpriteAnimation("final_coins", 0, "final_main", "final_coins", 12, 0, 0.5f, 0.5f);
          controller.RegisterSpriteTemplate("tv_noise");
          controller.RegisterSpriteAnimation("tv_noise", 0, "tv_main", "tv_noise", 4, 14);
          controller.RegisterSpriteTemplate("tv_anim");
          controller.RegisterSpriteAnimation("tv_anim", 0, "tv_main", "tv_anim", 16, 14);
          controller.RegisterSpriteTemplate("tv_anim_still");
          controller.RegisterSpriteAnimation("tv_anim_still", 0, "tv_main", "tv_anim_still", 3, 10);
          controller.RegisterSpriteTemplate("watchmaker_cut");
          controller.RegisterSpriteAnimation("watchmaker_cut", 0, "watchmaker_main", "watchmaker_cut", 6, 16);
          controller.RegisterSpriteTemplate("aquarium_bubbles");
          controller.RegisterSpriteAnimation("aquarium_bubbles", 0, "aquarium_main", "aquarium_bubbles", 10, 10, 0.5f, 0.95f);
          controller.RegisterSpriteTemplate("suitcase_key");
          controller.RegisterSpriteAnimation("suitcase_key", 0, "painting_main", "suitcase_key", 4, 12);
          controller.RegisterSpriteTemplate("safe_numbers");
          controller.RegisterSpriteAnimation("safe_numbers", 0, "safe_main", "safe_numbers", 10);
          controller.RegisterSpriteTemplate("fridge_anim");
          controller.RegisterSpriteAnimation("fridge_anim", 0, "fridge_add", "fridge_anim", 5, 15, 0.5f, 0.5f);
          controller.RegisterSpriteTemplate("fridge_flame");
          controller.RegisterSpriteAnimation("fridge_flame", 0, "fridge_add", "fridge_flame", 10, 18);
        }

        return new Scene(controller, player, controller.CreateSprite("background", new Vector2(0, 0)));
    }

    public PlayerBase Player
    {
      get
      {
        return m_player;
      }
    }

    /// <summary>
    /// Adds an invisible rectangle. On release with no item selected, it builds T by reflection
    /// from the controller, the player and the touch point. Each T therefore needs a public
    /// constructor taking those three, or Activator.CreateInstance throws when the area is tapped.
    /// The area is returned so callers can disable or remove it.
    /// </summary>
    private DummyObject AddMiniGame<T>(Vector2 point, Vector2 size) where T : BaseMiniGame
    {
      DummyObject window = new DummyObject(this, point, size);
      window.OnTouch += delegate(float x, float y, bool press, bool unpress, int pointer)
      {
        if (unpress && m_player.CurrentItem == null)
        {
          Controller.Windows.Add((BaseMiniGame)Activator.CreateInstance(typeof(T), Controller, m_player, new Vector2(x, y)));
        }
      };

      AddChild(window);
      return window;
    }

    /// <summary>
    /// Plays the track other than the one named: music_game leads to music_ambient, and any other
    /// name leads to music_game. This method is passed as the callback, so ResumeGame's call starts
    /// the ambient track first.
    /// </summary>
    public void NextMusic(string last)
    {
      GameSound.PlayMusic(last == "music_game" ? "music_ambient" : "music_game", NextMusic);
    }

    /// <summary>
    /// Children, including the mini-game areas, get the touch first. After that the painting and
    /// the medallion open their windows, but only once shown, on release and with no item selected;
    /// every other touch returns false.
    /// </summary>
    public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
    {
      if (base.Touch(x, y, press, unpress, pointer))
        return true;

      if (m_player.Data.ContainsKey("painting_shown"))
      {
        if (unpress && m_player.CurrentItem == null && m_painting.Sprite.HitTest(x, y))
        {
          Controller.Windows.Add(new Painting((GameController)Controller, m_player, new Vector2(x, y)));
          return true;
        }
      }

      if (m_player.Data.ContainsKey("medallion_shown"))
      {
        if (m_medallion.Sprite.HitTest(x, y))
        {
          if (unpress && m_player.CurrentItem == null)
          {
            Controller.Windows.Add(new Medallion((GameController)Controller, m_player, new Vector2(x, y)));
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Starts, once each, what the saved progress asks for. The flags live in Data, so a reloaded
    /// scene picks up any step that was not shown yet.
    /// </summary>
    public override bool Update()
    {
      if (!m_entered)
      {
        m_entered = true;
        // A game already begun goes straight on: UI in, music on.
        if (m_player.Data.ContainsKey("initial"))
          ResumeGame();
      }

      // For a new save, initial is set before the comic opens so later calls skip this block;
      // ResumeGame then runs as the comic's close handler instead of at entry.
      if (!m_player.Data.ContainsKey("initial"))
      {
        m_player.Data["initial"] = true;
        ShowComics("comix", ResumeGame, "comix_text_1", "comix_text_2", "comix_text_3");
      }

      // Most blocks below test a win flag together with a flag they set themselves, so each change
      // happens once and is restored by the constructor on reload.
      if (m_player.Data.ContainsKey("lever_win") && !m_player.Data.ContainsKey("painting_shown"))
      {
        m_player.Data["painting_shown"] = true;
        // The constructor shows lever_1 (m_leverUp) once the painting is shown.
        m_leverUp.Visible = true;
        m_leverDown.Visible = false;
        ShowPainting();
      }

      if (m_player.Data.ContainsKey("scarecrow_win") && !m_player.Data.ContainsKey("medallion_shown"))
      {
        m_player.Data["medallion_shown"] = true;
        ShowMedallion();
      }

      if (m_player.Data.ContainsKey("tv_win") && !m_player.Data.ContainsKey("cage_open"))
      {
        OpenCage();
      }

      // cage_win has no companion flag, so this assignment repeats on every call.
      if (m_player.Data.ContainsKey("cage_win"))
        m_cageMagnet.Visible = false;

      // The Suitcase area is removed before the Final area is added in the same rectangle.
      if (m_player.Data.ContainsKey("suitcase_win") && !m_player.Data.ContainsKey("suitcase_open"))
      {
        m_player.Data["suitcase_open"] = true;
        m_suitcaseGame.Remove();
        m_suitcaseGame = AddMiniGame<Final>(new Vector2(922, 807), new Vector2(205, 75));
      }

      // "game_over" stays until ClearPlayer, so m_gameOver keeps the final comic to one.
      if (m_player.Data.ContainsKey("game_over") && !m_gameOver)
      {
        m_gameOver = true;
        ShowComics("comix_final", () =>
        {
          ClearPlayer();
          // With no window left the controller brings the main menu back.
          Remove();
        }, "comix_final_text_1", "comix_final_text_2");
      }

      return base.Update();
    }

    /// <summary>
    /// Hides the UI and shows a comic over the scene; onClose runs once it has gone.
    /// </summary>
    void ShowComics(string prefix, Action onClose, params string[] textSprites)
    {
      GameController controller = (GameController)Controller;
      controller.HideUI(300);
      // Caption sprites named in textSprites are placed at s_comicTextPosition.
      BaseComics comics = new BaseComics(controller, m_player, prefix, s_comicTextPosition, textSprites);
      comics.OnClose += onClose;
      controller.Windows.Add(comics);
    }

    void ShowPainting()
    {
      m_painting.Move(new Vector2(906, 490), 1000);
      GameSound.PlaySound("chain_elephant");
    }

    void ShowMedallion()
    {
      m_medallion.Move(new Vector2(33, 65), 1000);
      GameSound.PlaySound("chaine_medallion");
    }

    static bool s_registered;
    /// <summary>
    /// Comic captions sit in a band along the bottom of the 2048 wide comic page.
    /// </summary>
    static readonly Vector2 s_comicTextPosition = new Vector2(441, 1286);
    /// <summary>
    /// Makes the resume check in Update run on the first call only.
    /// </summary>
    bool m_entered;
    bool m_gameOver;
    WindowObject m_cage;
    WindowObject m_cageEmpty;
    WindowObject m_cageMagnet;
    WindowObject m_painting;
    WindowObject m_leverUp;
    WindowObject m_leverDown;
    WindowObject m_medallion;
    /// <summary>
    /// Holds the Suitcase area, then the Final area once suitcase_open is set.
    /// </summary>
    DummyObject m_suitcaseGame;
    DummyObject m_cageGame;
  }

}
