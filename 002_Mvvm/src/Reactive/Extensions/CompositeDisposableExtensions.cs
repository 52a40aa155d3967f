using System;
using System.Collections.Generic;
using Mvvm.ComponentModel;

namespace Mvvm.Reactive.Extensions
{
    /// <summary>
    /// <see cref="IDisposable"/> のコレクションと <see cref="ICleanup"/> 向けの拡張メソッド群です。
    /// </summary>
    public static class CompositeDisposableExtensions
    {
        /// <summary>
        /// <paramref name="self"/> に <paramref name="cleanupable"/> を追加します。
        /// </summary>
        /// <param name="self"><see cref="IDisposable"/> のコレクション。</param>
        /// <param name="cleanupable">The cleanupable.</param>
        public static void Add(this ICollection<IDisposable> self, ICleanup cleanupable)
        {
            // An object that is also IDisposable is added as it is, so its Dispose runs instead of
            // Cleanup. Otherwise Cleanup is wrapped so that it runs when the collection's items
            // are disposed.
            var disposable = cleanupable as IDisposable;
            if (disposable != null)
                self.Add(disposable);
            else
                self.Add(Mvvm.Disposables.Disposable.Create(cleanupable.Cleanup));
        }
    }
}
