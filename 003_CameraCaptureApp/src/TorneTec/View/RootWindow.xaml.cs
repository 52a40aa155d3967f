/*
 * Host window that, once loaded, opens MainWindow as a modal child centred on screen and closes
 * itself when MainWindow closes. Started with /DEBUG, it becomes a 1×1, half-transparent,
 * non-topmost normal window.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace TorneTec.View {
    /// <summary>
    /// RootWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class RootWindow : Window {
        public RootWindow() {
            InitializeComponent();

            var cmdArgs = Environment.GetCommandLineArgs();
            // Element 0 is the program path, so index 1 holds the first user argument.
            if (cmdArgs.Length > 1 && cmdArgs[1] == "/DEBUG")
            {
                this.Opacity = 0.5;
                this.WindowState = WindowState.Normal;
                this.Topmost = false;
                this.Width = 1;
                this.Height = 1;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var mainwnd = new MainWindow();
            mainwnd.Owner = this;
            mainwnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            mainwnd.Closed += MainWindow_Closed;

            // ShowDialog blocks here until MainWindow closes, and MainWindow_Closed then closes
            // this window as well.
            mainwnd.ShowDialog();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            Close();
        }
    }
}
