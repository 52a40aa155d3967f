/*
 * Declares the logger contract: level-named methods that take a message, an exception or both,
 * plus variadic Start and End calls that bracket a run.
 */
using System;

namespace PF.Util
{
    /// <summary>
    /// ロガーのインターフェースです。
    /// </summary>
    public interface ILogger
    {
        void Start(params object[] message);
        void End(params object[] message);
        void Debug(object message);
        void Info(object message);
        void Warn(object message);
        void Error(object message);
        void Error(Exception ex);
        void Error(object message, Exception ex);
        void Fatal(object message);
        void Fatal(Exception ex);
        void Fatal(object message, Exception ex);
    }
}
