using System.Collections.Generic;

namespace PF.Model
{
    /// <summary>
    /// 非同期処理の結果です。
    /// </summary>
    public class AsyncTaskResult
    {
        /// <summary>
        /// 処理結果です。
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// 結果データです。
        /// </summary>
        public Dictionary<string, object> Data { get; set; } = new Dictionary<string, object>();
    }
}
