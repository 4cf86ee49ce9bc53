/*
 * Logging contract for the client: info, warning, error, and error with an exception.
 */
using System;

namespace Teldetia.Client.LogManger
{
    public interface ILogger
    {
        void LogInfoMessage(string message);
        void LogWarningMessage(string message);
        void LogError(string message);
        void LogException(string message, Exception ex);
    }
}
