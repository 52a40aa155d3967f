/*
 * Turns an action into an IDisposable; Disposable.Create is the shorthand the collection helpers
 * use to package unsubscribing from an event.
 */
using System;

namespace Mvvm.Disposables
{
    /// <summary>
    /// 匿名型のDisposable
    /// </summary>
    public sealed class AnonymousDisposable : IDisposable
    {
        private readonly Action _dispose;

        /// <summary>
        /// 引数で渡された <see cref="_dispose"/> で破棄するDisposableを作成します。
        /// </summary>
        /// <param name="dispose">Dispose実行時に呼び出されるアクション。</param>
        public AnonymousDisposable(Action dispose)
        {
            _dispose = dispose;
        }

        /// <summary>
        /// オブジェクトの生成時に渡された処理を実行します。
        /// </summary>
        public void Dispose()
        {
            // With a null action Dispose does nothing; otherwise the action runs again on every
            // Dispose call.
            _dispose?.Invoke();
        }
    }

    static class Disposable
    {
        public static IDisposable Create(Action dispose) => new AnonymousDisposable(dispose);
    }
}
