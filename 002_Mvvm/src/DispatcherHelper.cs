/*
 * Holds the UI dispatcher that view models and collections marshal their changes onto.
 */
using System.Dynamic;
using System.Windows.Threading;

namespace Mvvm
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// UIのDispatcher取得/設定
        /// </summary>
        public static Dispatcher UIDispatcher { get; set; }


    }
}
