using System;
using System.Linq;
using System.Text;
using log4net;

namespace PF.Util
{
    /// <summary>
    /// ロガーの実装クラスです。
    /// </summary>
    public sealed class Logger : ILogger
    {
        /// <summary>
        /// プロパティ、各タグで実装されるIloggerです。
        /// </summary>
        private readonly ILog logger;
        /// <summary>
        /// Wraps a log4net logger and prefixes each message with the calling type and method.
        /// </summary>
        public Logger(ILog logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// 開始ログを出力するメソッドです。
        /// </summary>
        /// <param name="message">メソッドのパラメータ</param>
        public void Start(params object[] message)
        {
            FormatMessageFromParameter("[START]", message);
        }

        /// <summary>
        /// 終了ログを出力するメソッドです。
        /// </summary>
        /// <param name="message">メソッドのパラメータ</param>
        public void End(params object[] message)
        {
            FormatMessageFromParameter("[END]", message);
        }

        /// <summary>
        /// Debugログを出力するメソッドです。
        /// </summary>
        /// <param name="message">ログ出力対象の文字列</param>
        public void Debug(object message)
        {
            logger.Debug(FormatMessage(message));
        }

        /// <summary>
        /// Infoログを出力するメソッドです。
        /// </summary>
        /// <param name="message">ログ出力対象の文字列</param>
        public void Info(object message)
        {
            logger.Info(FormatMessage(message));
        }

        /// <summary>
        /// Warnログを出力するメソッドです。
        /// </summary>
        /// <param name="message">ログ出力対象の文字列</param>
        public void Warn(object message)
        {
            logger.Warn(FormatMessage(message));
        }

        /// <summary>
        /// Errorログを出力するメソッドです。
        /// </summary>
        /// <param name="message">ログ出力対象の文字列</param>
        public void Error(object message)
        {
            logger.Error(FormatMessage(message));
        }

        /// <summary>
        /// Errorログを出力するメソッドです。
        /// </summary>
        /// <param name="ex">ログ出力対象の例外</param>
        public void Error(Exception ex)
        {
            logger.Error(FormatMessage(ex));
        }

        /// <summary>
        /// Errorログを出力するメソッドです。
        /// </summary>
        /// <param name="message">ログ出力対象の文字列</param>
        /// <param name="ex">ログ出力対象の例外</param>
        public void Error(object message, Exception ex)
        {
            logger.Error(FormatMessage(message), ex);
        }

        /// <summary>
        /// Fatalログを出力するメソッドです。
        /// </summary>
        /// <param name="message">ログ出力対象の文字列</param>
        public void Fatal(object message)
        {
            logger.Fatal(FormatMessage(message));
        }

        /// <summary>
        /// Fatalログを出力するメソッドです。
        /// </summary>
        /// <param name="ex">ログ出力対象の例外</param>
        public void Fatal(Exception ex)
        {
            logger.Fatal(FormatMessage(ex));
        }

        /// <summary>
        /// Fatalログを出力するメソッドです。
        /// </summary>
        /// <param name="message">ログ出力対象の文字列</param>
        /// <param name="ex">ログ出力対象の例外</param>
        public void Fatal(object message, Exception ex)
        {
            logger.Fatal(FormatMessage(message), ex);
        }

        /// <summary>
        /// ログ文字列を成形します。
        /// </summary>
        /// <param name="message">ログ出力文字列</param>
        /// <param name="prevCount">Startより階層数</param>
        /// <returns>成型された文字列</returns>
        private String FormatMessage(Object message, int prevCount = 3)
        {
            // The default depth 3 skips GetCallerMethod, this method and the public log method,
            // and lands on the code that called the logger. Adding another wrapper layer shifts it
            // by one.
            return String.Format("{0} - {1}", CommonUtil.GetCallerMethod(prevCount), message.ToString());
        }

        /// <summary>
        /// Start、End時のログ文字列を成形します。
        /// </summary>
        /// <param name="prefix">Start or End</param>
        /// <param name="message">パラメータの可変長引数</param>
        private void FormatMessageFromParameter(String prefix, params Object[] message)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(prefix);

            if (message != null && message.Length != 0)
            {
                int loopCount = 1;
                foreach (var item in message)
                {
                    // Example: Start("a", 5) logs "[START] Para1:a Para2:5".
                    sb.AppendFormat(" Para{0}:{1}", loopCount++, item.ToString());
                }
            }
            // Depth 4 because Start or End adds one more frame than the single-message methods.
            // These lines always go out at Info level.
            logger.Info(FormatMessage(sb.ToString(), 4));
        }
    }
}
