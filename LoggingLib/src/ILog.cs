/*
 * Minimal contract for a sink that accepts one or more log events per call.
 */
namespace LoggingLib
{
    public interface ILog
    {
        void LogEvents(params ILogEvent[] logEvent);
    }
}
