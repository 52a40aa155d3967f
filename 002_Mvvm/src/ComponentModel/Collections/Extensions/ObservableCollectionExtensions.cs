/*
 * Wraps an observable collection in a read-only view that still forwards its change notifications.
 */
using System.Collections.ObjectModel;

namespace Mvvm.ComponentModel.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static ReadOnlyObservableCollection<T> ToReadOnly<T>(this ObservableCollection<T> collection) => new ReadOnlyObservableCollection<T>(collection);
    }
}
