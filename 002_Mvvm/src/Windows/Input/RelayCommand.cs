/*
 * Wraps delegates as ICommand objects for bindings. The plain command ignores the command
 * parameter, while RelayCommand<T> casts it to T and passes it to both delegates. A command with
 * no canExecute delegate is always executable. CanExecuteChanged fires only when
 * RaiseCanExecuteChanged is called, so code that changes the state canExecute reads must call it
 * before bound controls query again.
 */
using System;
using System.Windows.Input;

namespace Mvvm.Windows.Input
{
    /// <summary>
    /// デリゲートを実行するコマンド
    /// </summary>
    public sealed class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            this._execute = execute;
            this._canExecute = canExecute;
        }

        /// <summary>
        /// 実行可否が変わった時に発生します。
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => this._canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => this._execute();

        /// <summary>
        /// 実行可否の再評価を通知します。
        /// </summary>
        public void RaiseCanExecuteChanged() => this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// パラメータ付きのデリゲートを実行するコマンド
    /// </summary>
    public sealed class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this._execute = execute;
            this._canExecute = canExecute;
        }

        /// <summary>
        /// 実行可否が変わった時に発生します。
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The cast (T)parameter throws InvalidCastException for a parameter of another type, and
        /// NullReferenceException when the parameter is null and T is a non-nullable value type.
        /// </summary>
        public bool CanExecute(object parameter) => this._canExecute?.Invoke((T)parameter) ?? true;

        public void Execute(object parameter) => this._execute((T)parameter);

        /// <summary>
        /// 実行可否の再評価を通知します。
        /// </summary>
        public void RaiseCanExecuteChanged() => this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
