/*
 * Base for objects that notify bindings of property changes. A property setter passes its backing
 * field to Set, which stores the value and raises PropertyChanged only when the value differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Mvvm.ComponentModel
{
    /// <summary>
    /// プロパティ変更通知を行うオブジェクトの基底クラス
    /// </summary>
    [Serializable]
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        /// <summary>
        /// プロパティ値が変更された時に発生します。
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ変更通知を発行します。
        /// </summary>
        /// <param name="propertyName">変更したプロパティ名</param>
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 値が変わった時だけフィールドへ設定し、プロパティ変更通知を発行します。
        /// </summary>
        /// <param name="storage">設定先のフィールド</param>
        /// <param name="value">設定する値</param>
        /// <param name="propertyName">プロパティ名</param>
        /// <returns>値を変更した場合true</returns>
        protected bool Set<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // EqualityComparer<T>.Default decides equality, so setting an equal value leaves the
            // field untouched and raises no event.
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            // The field is written before the event is raised, so handlers that read the property
            // see the new value.
            storage = value;
            this.RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
