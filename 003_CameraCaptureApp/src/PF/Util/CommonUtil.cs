using System;
using System.Reflection;

namespace PF.Util
{
    /// <summary>
    /// 004 と共用のロガー(PF.Util.Logger)が呼ぶ共通処理。カメラアプリでは GetCallerMethod のみを持つ。
    /// (004 の CommonUtil は更新処理を含むため取り込まない)
    /// </summary>
    public static class CommonUtil
    {
        /**
         * 指定した階層数の呼び出し元のクラス名とメソッド名を返却するメソッドです。
        * @param prevCount 指定した階層数
         * @return 取得したクラス名とメソッド名
         */
        [DynamicSecurityMethod]
        public static String GetCallerMethod(int prevCount)
        {
            System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(prevCount);
            MethodBase method = frame.GetMethod();

            return System.String.Format("{0}.{1}", method.DeclaringType.FullName, method.Name);
        }
    }
}
