/*
 * Event categories, with underlying values from 0 for FatalError to 4 for Debug.
 */
namespace LoggingLib
{
    public enum LogEventType
    {
        FatalError,
        Error,
        Warning,
        Information,
        Debug
    }
}
