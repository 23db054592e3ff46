/*
 * Wipes the player's saved state; the final comic of Scene calls it before removing the scene.
 */
using ElmeTro.Utility;
using ElmeTro.UI;

namespace DORRATRO.BusinessLogic
{
  public partial class Scene
  {
    void ClearPlayer()
    {
      m_player.Clear();
    }
  }
}
