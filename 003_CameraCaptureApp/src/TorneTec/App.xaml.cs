/*
 * Catches every exception that reaches the app domain unhandled and reports it to the user as a
 * camera start-up failure in a message box. The process then ends with exit code 1, so nothing
 * runs after the first such exception.
 */
using System;
using System.Windows;

namespace TorneTec {
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application {
        public App() {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {

            // カメラ使用不可。
            var message = "お使いの端末のカメラを起動することができませんでした。端末側でデジ体のカメラ使用許可設定をしても起動できない場合は，下記URLのお問い合わせフォームより，【端末メーカー名】，【端末型番】，【お使いのOS】をお知らせください。" + Environment.NewLine + "https://www.support-desk.example/inquiry/";
            MessageBox.Show(message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
            Environment.Exit(1);
        }

    }
}
