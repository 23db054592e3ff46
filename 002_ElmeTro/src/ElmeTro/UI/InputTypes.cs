namespace ElmeTro.UI
{
    /// <summary>
    /// Keys the game reacts to: BackM closes the top window, ZoomM switches the item panel.
    /// </summary>
    public enum InputKeys
    {
        BackM = 1,
        ZoomM = 2
    }

    public delegate void TouchDelegate(float x, float y, bool press, bool unpress, int pointer);

    public static class AnimationFlags
    {
        /// <summary>
        /// The id of the animation a subdivision makes: its slices, chosen by Frame and never
        /// played.
        /// </summary>
        public const int NoLoop = 1;
    }
}
