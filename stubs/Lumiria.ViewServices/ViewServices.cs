// スタブ: Lumiria.ViewServices(WPF のビューサービスライブラリ)の代替。
// カメラアプリが呼ぶメンバー(IViewServiceProvider.Get、IWindowService.ShowDialog、IWindowActionService.Close)と
// XAML で使う ViewServiceProvider / WindowService / WindowActionService のみを実装する。
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace Lumiria.ViewServices
{
    /// <summary>
    /// ビューサービス
    /// </summary>
    public interface IViewService
    {
    }

    /// <summary>
    /// ビューサービスの提供元
    /// </summary>
    public interface IViewServiceProvider
    {
        /// <summary>
        /// 型とキーに合うビューサービスを取得します。
        /// </summary>
        T Get<T>(string key = null) where T : IViewService;
    }

    /// <summary>
    /// ウィンドウを表示するサービス
    /// </summary>
    public interface IWindowService : IViewService
    {
        /// <summary>
        /// データコンテキストを設定したウィンドウをモーダルで表示します。
        /// </summary>
        bool? ShowDialog(object dataContext);
    }

    /// <summary>
    /// ウィンドウを操作するサービス
    /// </summary>
    public interface IWindowActionService : IViewService
    {
        /// <summary>
        /// ウィンドウを閉じます。
        /// </summary>
        void Close();
    }

    /// <summary>
    /// XAML のリソースに置くビューサービスの提供元
    /// </summary>
    [ContentProperty(nameof(Services))]
    public class ViewServiceProvider : IViewServiceProvider
    {
        /// <summary>
        /// 登録されたビューサービス
        /// </summary>
        public Collection<IViewService> Services { get; } = new Collection<IViewService>();

        public T Get<T>(string key = null) where T : IViewService
            => this.Services.OfType<T>().First(x => key == null || (x as WindowService)?.Key == key);

        /// <summary>
        /// アクティブなウィンドウ(サービスを呼んだ画面)
        /// </summary>
        internal static Window ActiveWindow => Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
    }

    /// <summary>
    /// 指定した型のウィンドウを表示するサービス
    /// </summary>
    public class WindowService : IWindowService
    {
        /// <summary>
        /// サービスのキー
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 表示するウィンドウの型
        /// </summary>
        public Type WindowType { get; set; }

        public bool? ShowDialog(object dataContext)
        {
            var window = (Window)Activator.CreateInstance(this.WindowType);
            window.DataContext = dataContext;
            window.Owner = ViewServiceProvider.ActiveWindow;
            return window.ShowDialog();
        }
    }

    /// <summary>
    /// 操作中のウィンドウを閉じるサービス
    /// </summary>
    public class WindowActionService : IWindowActionService
    {
        public void Close() => ViewServiceProvider.ActiveWindow.Close();
    }
}
