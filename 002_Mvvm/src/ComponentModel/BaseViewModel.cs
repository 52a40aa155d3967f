/*
 * Base view model that gathers disposables for Cleanup, offers empty Initialize and
 * InitializeAsync hooks for subclasses, and sends every property-change notification through the
 * UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Mvvm.ComponentModel
{
    /// <summary>
    /// ViewModelの基底クラス
    /// </summary>
    [Serializable]
    public abstract class BaseViewModel : NotificationObject, IInitializable, ICleanup
    {
        /// <summary>
        /// Marked NonSerialized because the subscriptions held here exist only at run time and are
        /// not part of the serialized state.
        /// </summary>
        [NonSerialized]
        readonly Collection<IDisposable> _disposables = new Collection<IDisposable>();

        /// <summary>
        /// RxSubscriptionを追加
        /// ICleanupでcleanupされます。
        /// </summary>
        protected ICollection<IDisposable> Disposables => this._disposables;

        /// <summary>
        /// データバインディングができたタイミングでViewModelを初期化するにはこのメソッドを実装してください
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// データバインディングができたタイミングでViewModelを非同期で初期化するにはこのメソッドを実装してください
        /// </summary>
        public virtual Task InitializeAsync()
        {
            // Returns an already-completed task, so a subclass needs to override this only when it
            // has asynchronous work.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Cleanup処理を実行します。
        /// 基底クラスの処理を呼び出さないと登録したSubscriptionが削除されません。
        /// </summary>
        public virtual void Cleanup()
        {
            // Null entries are skipped, and the clear that follows means a second Cleanup does not
            // dispose the same entries again.
            foreach (var disposable in this._disposables)
                disposable?.Dispose();
            this._disposables.Clear();
        }

        /// <summary>
        /// UIスレッドからデータバインディングしているプロパティを変更した時に発生します。
        /// UIスレッドから実行された時に処理が重複することを避けるためオーバーライドしています。
        /// </summary>
        /// <param name="propertyName">変更したプロパティ名をセットしてください</param>
        protected override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Always queued, even on the UI thread, so listeners see the change only after the
            // current dispatcher work finishes.
            DispatcherHelper.UIDispatcher.InvokeAsync(() => base.RaisePropertyChanged(propertyName));
        }
    }
}
