using System;

namespace PF.Util
{
    /// <summary>
    /// スタックフレームから呼び出し元を取得するメソッドに付与する属性です。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    internal sealed class DynamicSecurityMethodAttribute : Attribute
    {
    }
}
