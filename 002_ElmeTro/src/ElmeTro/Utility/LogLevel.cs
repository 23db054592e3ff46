namespace ElmeTro.Utility
{
    /// <summary>
    /// Denotes how high-level the log should be.
    /// The lower the log level, the more will get logged.
    /// </summary>
    public enum LogLevel : byte
    {
        /// <summary>
        /// Values rise from NONE to CHATTER. MAX sits at 9, which leaves 8 unnamed.
        /// </summary>
        NONE = 0,           // No logging
        SYSTEM = 1,         // Logs special system information.
        ERROR = 2,          // Logs error messages.
        WARNING = 3,        // Logs warning messages.
        PRINT = 4,          // Logs print messages.
        TRACE = 5,          // Logs trace messages.
        ECHO = 6,           // Logs echo messages
        CHATTER = 7,        // Logs chatter messages
        MAX = 9
    }
}
