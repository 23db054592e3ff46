/*
 * Saves cage_open and swaps the closed cage for the empty one, the magnet and the enabled cage
 * game.
 */
using ElmeTro.Utility;
using ElmeTro.UI;

namespace DORRATRO.BusinessLogic
{
  public partial class Scene
  {
    void OpenCage()
    {
      m_player.Data["cage_open"] = true;
      m_cage.Visible = false;
      m_cageEmpty.Visible = true;
      m_cageMagnet.Visible = true;
      m_cageGame.Enabled = true;
    }
  }
}
