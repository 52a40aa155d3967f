using System.Threading.Tasks;

namespace Mvvm.ComponentModel
{
    /// <summary>
    /// 初期化を行うインターフェース
    /// </summary>
    public interface IInitializable
    {
        /// <summary>
        /// 初期化処理を実行します。
        /// </summary>
        void Initialize();

        /// <summary>
        /// 初期化処理を非同期で実行します。
        /// </summary>
        Task InitializeAsync();
    }
}
