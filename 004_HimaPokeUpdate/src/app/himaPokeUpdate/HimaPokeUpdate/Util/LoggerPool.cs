/*
 * Builds a log4net-backed Logger named after the declaring type of the method one stack frame up
 * from GetLogger; each call returns a new Logger wrapper.
 */
using System.Diagnostics;
using log4net;

namespace PF.Util
{
    /// <summary>
    /// 各タグで使用する共通処理のクラスです。
    /// </summary>
    public static class LoggerPool
    {
        /// <summary>
        /// 各タグの呼出し元クラスを元にLoggerを取得するメソッドです。
        /// </summary>
        /// <returns>Logger</returns>
        [DynamicSecurityMethod]
        public static ILogger GetLogger()
        {
            //Stackframeで一つ上の階層の呼出し元取得
            StackFrame sf = new StackFrame(1);
            return new Logger(LogManager.GetLogger(sf.GetMethod().DeclaringType));
        }
    }
}
