using System.Collections.Generic;
using System.Collections.Specialized;

namespace Mvvm.ComponentModel
{
    /// <summary>
    /// 変更通知を行うモデルのコレクション
    /// </summary>
    public interface IObservableCollection<T> : IEnumerable<T>, INotifyCollectionChanged
    {
    }
}
