/*
 * Brings the game UI back over 300 and starts the alternating music.
 */
using ElmeTro.Utility;
using ElmeTro.UI;

namespace DORRATRO.BusinessLogic
{
  public partial class Scene
  {
    void ResumeGame()
    {
      ((GameController)Controller).ShowUI(300);
      NextMusic("music_game");
    }
  }
}
