/*
 * Declares what the game needs from its user interface: screen refresh, sprites built from
 * registered templates, animations and atlases, loading and releasing sprite data, game-over and
 * event callbacks, logging, and splash and shake effects.
 */
using ElmeTro.Utility;

namespace ElmeTro.UI
{
    public interface IGameUI
    {
        bool IsFinishedAnimating { get; }

        void UpdateUI();

        SpriteBase CreateSprite(string id, Vector2 position);
        void RegisterSpriteTemplate(string id, float scale, float collisionX, float collisionY, int detail);
        void RegisterSpriteAnimation(string id, int animationId, string resourceId, string binResourceId, int frames, float speed, float pivotX, float pivotY);
        void RegisterSpriteAtlas(string resourceId, int detail);

        void LoadSpriteData(string id);
        void ReleaseSpriteData(string id);


        void OnGameOver(bool win);
        int OnEvent(string eventId);

        void LogMessage(string message);
        void LogError(string error);

        void Splash(long color, int time);

        void Shake(float xvalue, float yvalue, int time);
    }
}
