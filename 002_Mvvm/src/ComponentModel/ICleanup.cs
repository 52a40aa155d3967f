namespace Mvvm.ComponentModel
{
    /// <summary>
    /// Cleanup処理を行うインターフェース
    /// </summary>
    public interface ICleanup
    {
        /// <summary>
        /// Cleanup処理を実行します。
        /// </summary>
        void Cleanup();
    }
}
