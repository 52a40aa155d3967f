/*
 * A user control that gives each instance its own radio button group name. WPF joins radio buttons
 * with an equal group name into one group, so a shared name would let a choice in one panel clear
 * the choice in another.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TorneTec.DataBase;
using TorneTec.Model.DataBase;
using TorneTec.Model.Extension;

namespace TorneTec.View.Components {
    /// <summary>
    /// PeriodTagSelectionPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class PeriodTagSelectionPanel : UserControl {

        /// <summary>
        /// RadioButtonのグループ名制御用
        /// </summary>
        public static readonly DependencyProperty RadioButtonGroupNameProperty =
            DependencyProperty.Register(
                            "RadioButtonGroupName",
                            typeof(string),
                            typeof(PeriodTagSelectionPanel),
                            new FrameworkPropertyMetadata("RadioButtonGroupName"));

        public PeriodTagSelectionPanel() {
            InitializeComponent();
            // A new GUID per instance replaces the registered default string. That default would
            // be the same for every panel.
            this.RadioButtonGroupName = System.Guid.NewGuid().ToString();
        }


        /// <summary>
        /// RadioButtonのグループ名設定値
        /// </summary>
        public string RadioButtonGroupName {
            get { return (string)GetValue(RadioButtonGroupNameProperty); }
            set { SetValue(RadioButtonGroupNameProperty, value); }
        }

    }
}
