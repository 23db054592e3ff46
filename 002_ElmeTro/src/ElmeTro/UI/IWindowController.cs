/*
 * Defines combinable window option flags and an interface that reports screen size, scale, padding
 * and the window collection.
 */
using System;


namespace ElmeTro.UI
{
    /// <summary>
    /// Each named value is a distinct power of two, so options combine with bitwise OR and None
    /// (zero) means no option set.
    /// </summary>
    [Flags]
    public enum WindowFlags
    {
        None = 0,
        FullScreen = 1,
        ShowCloseButton = 2,
        ShowHelpButton = 4,
        MiscButton = 8,
        Controlling = 16,
        Background = 32,
        Border = 64,
        Unclosable = 128,
        NoLockBackground = 256,


    }
    public interface IWindowController
    {
        int ScreenWidth { get; }
        int ScreenHeight { get; }

        float ScreenScale { get; }
        float ButtonScale { get; }

        bool IsSmallScreen { get; }

        int TopPadding { get; set; }
        int BottomPadding { get; set; }

        WindowObjectArray Windows { get; }
    }
}
