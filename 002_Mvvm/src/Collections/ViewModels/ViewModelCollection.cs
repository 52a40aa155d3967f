/*
 * Builds a read-only view-model collection that mirrors an observable model collection. Each
 * Create overload first converts the existing models through CreateCollection. It then subscribes
 * a handler to the model collection's CollectionChanged event, which repeats each add, remove,
 * move, replace or reset on the view-model list at the same indices. Every view model goes through
 * CreateViewModel, which calls Initialize when the result implements IInitializable. Changes are
 * applied through Invoke on the UI dispatcher, so DispatcherHelper.UIDispatcher must be set first,
 * and the returned disposable detaches the handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Mvvm.ComponentModel;
using Mvvm.Disposables;

namespace Mvvm.ComponentModel
{
    /// <summary>
    /// Holds only static helpers; the mutable view-model list leaves a Create call only inside a
    /// read-only wrapper, so the event handler is the only code that changes it.
    /// </summary>
    public sealed class ViewModelCollection
    {
        /// <summary>
        /// Returns the unsubscribe action through the out parameter; until it is disposed, the
        /// model collection's event keeps the handler, the view-model list and the converter
        /// reachable.
        /// </summary>
        public static ReadOnlyObservableCollection<TViewModel> Create<TModel, TViewModel>(IObservableCollection<TModel> modelCollection, Func<TModel, TViewModel> converter, out IDisposable disposable)
        {
            // The initial conversion runs synchronously on the calling thread and calls the
            // converter once per existing model, in order.
            var collection = CreateCollection(modelCollection, converter);

            // Uses the event's starting indices directly, which depends on view model i always
            // matching model i; for Add and Replace it converts only NewItems[0].
            NotifyCollectionChangedEventHandler handler = (_, e) =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // For example, an add at index 2 of a five-item model collection inserts
                        // the new view model at index 2, and the old entries 2 to 4 move to 3 to
                        // 5.
                        Invoke(() => collection.Insert(e.NewStartingIndex, CreateViewModel(((TModel)e.NewItems[0]), converter)));
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        Invoke(() => collection.RemoveAt(e.OldStartingIndex));
                        break;
                    case NotifyCollectionChangedAction.Move:
                        Invoke(() => collection.Move(e.OldStartingIndex, e.NewStartingIndex));
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        // Builds a view model from the new model and overwrites the slot at the
                        // same index, so the count stays the same.
                        Invoke(() => collection[e.NewStartingIndex] = CreateViewModel(((TModel)e.NewItems[0]), converter));
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // Empties the view-model list; the list is not refilled from the model
                        // collection here.
                        Invoke(collection.Clear);
                        break;
                }
            };
            // The view models stay in step with the models only while this subscription exists.
            modelCollection.CollectionChanged += handler;

            // Callers get the read-only wrapper, which still raises the inner list's change
            // notifications for bindings.
            var result = new ReadOnlyObservableCollection<TViewModel>(collection);
            // Disposing removes the exact handler instance captured above.
            disposable = Mvvm.Disposables.Disposable.Create(() => modelCollection.CollectionChanged -= handler);

            return result;
        }

        /// <summary>
        /// Works like the out-parameter overload, but adds the unsubscribe disposable to the given
        /// collection, such as a BaseViewModel's Disposables, so that Cleanup detaches it.
        /// </summary>
        public static ReadOnlyObservableCollection<TViewModel> Create<TModel, TViewModel>(IObservableCollection<TModel> modelCollection, Func<TModel, TViewModel> converter, ICollection<IDisposable> disposables)
        {
            var collection = CreateCollection(modelCollection, converter);

            NotifyCollectionChangedEventHandler handler = (_, e) =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        Invoke(() => collection.Insert(e.NewStartingIndex, CreateViewModel(((TModel)e.NewItems[0]), converter)));
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        Invoke(() => collection.RemoveAt(e.OldStartingIndex));
                        break;
                    case NotifyCollectionChangedAction.Move:
                        Invoke(() => collection.Move(e.OldStartingIndex, e.NewStartingIndex));
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        Invoke(() => collection[e.NewStartingIndex] = CreateViewModel(((TModel)e.NewItems[0]), converter));
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        Invoke(collection.Clear);
                        break;
                }
            };
            modelCollection.CollectionChanged += handler;

            var result = new ReadOnlyObservableCollection<TViewModel>(collection);
            disposables.Add(Mvvm.Disposables.Disposable.Create(() => modelCollection.CollectionChanged -= handler));

            return result;
        }

        /// <summary>
        /// This overload takes a plain ObservableCollection of models; apart from the source type,
        /// its steps match the overload above.
        /// </summary>
        public static ReadOnlyObservableCollection<TViewModel> Create<TModel, TViewModel>(ObservableCollection<TModel> modelCollection, Func<TModel, TViewModel> converter, ICollection<IDisposable> disposables)
        {
            var collection = CreateCollection(modelCollection, converter);

            NotifyCollectionChangedEventHandler handler = (_, e) =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        Invoke(() => collection.Insert(e.NewStartingIndex, CreateViewModel(((TModel)e.NewItems[0]), converter)));
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        Invoke(() => collection.RemoveAt(e.OldStartingIndex));
                        break;
                    case NotifyCollectionChangedAction.Move:
                        Invoke(() => collection.Move(e.OldStartingIndex, e.NewStartingIndex));
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        Invoke(() => collection[e.NewStartingIndex] = CreateViewModel(((TModel)e.NewItems[0]), converter));
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        Invoke(collection.Clear);
                        break;
                }
            };
            modelCollection.CollectionChanged += handler;

            var result = new ReadOnlyObservableCollection<TViewModel>(collection);
            disposables.Add(Mvvm.Disposables.Disposable.Create(() => modelCollection.CollectionChanged -= handler));

            return result;
        }

        /// <summary>
        /// Create a view model collection corresponding to a model collection.
        /// </summary>
        /// <param name="converter">model -> viewModel</param>
        static ObservableCollection<TViewModel> CreateCollection<TModel, TViewModel>(IObservableCollection<TModel> modelCollection, Func<TModel, TViewModel> converter)
        {
            // Converts the models in enumeration order so that view model i corresponds to model
            // i, which the index-based handler relies on.
            var collection = new ObservableCollection<TViewModel>();
            foreach (var model in modelCollection)
            {
                collection.Add(CreateViewModel(model, converter));
            }
            return collection;
        }

        /// <summary>
        /// Performs the same ordered conversion for an ObservableCollection source.
        /// </summary>
        static ObservableCollection<TViewModel> CreateCollection<TModel, TViewModel>(ObservableCollection<TModel> modelCollection, Func<TModel, TViewModel> converter)
        {
            var collection = new ObservableCollection<TViewModel>();
            foreach (var model in modelCollection)
            {
                collection.Add(CreateViewModel(model, converter));
            }
            return collection;
        }

        /// <summary>
        /// Runs the converter and then Initialize synchronously; InitializeAsync is not called
        /// here.
        /// </summary>
        static TViewModel CreateViewModel<TModel, TViewModel>(TModel model, Func<TModel, TViewModel> converter)
        {
            var vm = converter(model);
            var initializable = vm as IInitializable;
            if (initializable != null)
            {
                initializable.Initialize();
            }
            return vm;
        }

        /// <summary>
        /// Runs the action at once when already on the UI thread; otherwise it queues the action on
        /// the UI dispatcher and returns without waiting, so the change happens later, in
        /// dispatcher order.
        /// </summary>
        private static void Invoke(Action action)
        {
            // A NullReferenceException is thrown here if UIDispatcher has not been assigned.
            if (DispatcherHelper.UIDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                DispatcherHelper.UIDispatcher.InvokeAsync(action);
            }
        }
    }
}
