/*
 * Wraps a WebBrowser so that page script functions and global variables can be reached from any
 * thread. Every call goes through InvokeScript, which moves onto the control's UI thread when
 * needed. The variable helpers hand a JavaScript expression to the page's eval.
 */
using System.Windows.Forms;
using Newtonsoft.Json;

namespace PF.Util
{
    /// <summary>
    /// WebBrowserの画面(JavaScript)を呼び出す処理です。
    /// </summary>
    public class JavaScriptHelper
    {
        private WebBrowser wbb;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="webBrowser">呼び出し先のWebBrowser</param>
        public JavaScriptHelper(WebBrowser webBrowser)
        {
            this.wbb = webBrowser;
        }

        /// <summary>
        /// JavaScriptの関数を呼び出す(UIスレッドで実行)
        /// </summary>
        /// <param name="functionName">関数名</param>
        /// <param name="args">引数</param>
        /// <returns>戻り値</returns>
        public object InvokeScript(string functionName, params object[] args)
        {
            // Document may only be used on the thread that created the control, so calls from
            // other threads are sent there with a synchronous Invoke and its result is returned.
            if (wbb.InvokeRequired)
            {
                return wbb.Invoke(new System.Func<object>(() => wbb.Document.InvokeScript(functionName, args)));
            }
            return wbb.Document.InvokeScript(functionName, args);
        }

        /// <summary>
        /// JavaScriptの変数の値を取得する
        /// </summary>
        /// <param name="name">変数名</param>
        /// <returns>値</returns>
        public object GetVariable(string name)
        {
            return InvokeScript("eval", name);
        }

        /// <summary>
        /// JavaScriptの変数に値を設定する
        /// </summary>
        /// <param name="name">変数名</param>
        /// <param name="value">値</param>
        public void SetVariable(string name, string value)
        {
            // JsonConvert.ToString quotes and escapes the value, so name x with value a"b builds x
            // = "a\"b"; and the variable always receives a string.
            InvokeScript("eval", name + " = " + JsonConvert.ToString(value) + ";");
        }
    }
}
