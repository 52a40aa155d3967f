/*
 * Window whose code only loads its XAML-defined content. Its ContentRendered handler takes no
 * action.
 */
using Lumiria.ViewServices.Dialogs.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TorneTec.View {
    /// <summary>
    /// ConfirmRecordDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ConfirmRecordDialog : Window {
        public ConfirmRecordDialog() {
            this.InitializeComponent();
        }

        private void Window_ContentRendered(object sender, EventArgs e) {
        }
    }
}
