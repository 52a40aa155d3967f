/*
 * A user control that gives each instance its own radio button group name. Whenever the control's
 * visibility or its content area's size changes, it passes the content area's current height to
 * its view model so the tag buttons can be sized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TorneTec.ViewModel;
using TorneTec.Model.DataBase;

namespace TorneTec.View.Components {
    /// <summary>
    /// SelectFreeTagPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectFreeTagPanel : UserControl {

        /// <summary>
        /// RadioButtonのグループ名制御用
        /// </summary>
        public static readonly DependencyProperty RadioButtonGroupNameProperty =
            DependencyProperty.Register(
                            "RadioButtonGroupName",
                            typeof(string),
                            typeof(SelectFreeTagPanel),
                            new FrameworkPropertyMetadata(string.Empty));

        public SelectFreeTagPanel() {
            InitializeComponent();
            // This overwrites the empty registered default with a GUID unique to the instance.
            this.RadioButtonGroupName = System.Guid.NewGuid().ToString();
        }


        /// <summary>
        /// RadioButtonのグループ名設定値
        /// </summary>
        public string RadioButtonGroupName {
            get { return (string)GetValue(RadioButtonGroupNameProperty); }
            set { SetValue(RadioButtonGroupNameProperty, value); }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // The DataContext must be a SelectFreeTagViewModel, or the cast throws. The call also
            // runs when the control becomes hidden.
            var viewModel = (SelectFreeTagViewModel)this.DataContext;
            viewModel.SetupTagButtonSize(this.ContentRoot.ActualHeight);
        }

        private void ContentRoot_SizeChanged(object sender, SizeChangedEventArgs e) {
            var viewModel = (SelectFreeTagViewModel)this.DataContext;
            viewModel.SetupTagButtonSize(this.ContentRoot.ActualHeight);
        }

    }
}
