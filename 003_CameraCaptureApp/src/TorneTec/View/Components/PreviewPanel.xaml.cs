/*
 * A video preview control, hidden by default, built from a media element (PreviewElement), a
 * position slider and play, pause, seek-to-start and close buttons. Playback starts when the
 * control becomes visible, and it loops when the media ends. While playing, a 5 ms dispatcher
 * timer copies the media position into the slider. A change to the slider seeks the media back,
 * and _isTimerUpdating keeps those two paths from feeding each other. Pressing the slider pauses
 * playback and records whether it was playing, so that release can resume it. Closing stops the
 * media and clears IsPreviewing, then runs ClosedCommand if it allows execution.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace TorneTec.View.Components {
    /// <summary>
    /// PreviewPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class PreviewPanel : UserControl {

        #region Dependency Properties

        /// <summary>
        /// The CLR setter below throws, so code in this class changes the value only through
        /// SetIsPreviewing. Bindings and direct SetValue calls write the dependency property itself
        /// and do not pass through that setter.
        /// </summary>
        private static readonly DependencyProperty IsPreviewingProperty =
            DependencyProperty.Register(
                            "IsPreviewing",
                            typeof(bool),
                            typeof(PreviewPanel),
                            new PropertyMetadata(false));
        public bool IsPreviewing {
            get {
                return (bool)this.GetValue(IsPreviewingProperty);
            }
            set { throw new Exception("An attempt ot modify Read-Only property"); }
        }


        /// <summary>
        /// The change callback pushes each new Uri, null included, straight into
        /// PreviewElement.Source. A value of any other type throws InvalidOperationException, and
        /// the getter applies the same rule.
        /// </summary>
        private static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(
                            "Source",
                            typeof(Uri),
                            typeof(PreviewPanel),
                            new PropertyMetadata(
                                    null,
                                    (d, e) => {
                                        Debug.Assert(d as PreviewPanel != null);
                                        (d as PreviewPanel).PreviewElement.Source =
                                            e.NewValue is Uri uv ? uv
                                          : e.NewValue is null   ? (Uri)null
                                          : throw new InvalidOperationException();
                                    }));
        public Uri Source {
            get {
                return this.GetValue(SourceProperty) is Uri uv ? uv
                     : this.GetValue(SourceProperty) is null   ? (Uri)null
                     : throw new InvalidOperationException();
            }
            set {
                this.SetValue(SourceProperty, value);
            }
        }


        private static readonly DependencyProperty IsPlayingProperty =
            DependencyProperty.Register(
                            "IsPlaying",
                            typeof(bool),
                            typeof(PreviewPanel),
                            new PropertyMetadata(false));
        /// <summary>
        /// True after Play and false after Pause or Close. MediaSlider_MouseDown samples it to
        /// decide whether playback resumes when the slider is released.
        /// </summary>
        private bool IsPlaying {
            get {
                return (bool)this.GetValue(IsPlayingProperty);
            }
            set {
                this.SetValue(IsPlayingProperty, value);
            }
        }


        private static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register(
                            "Position",
                            typeof(TimeSpan),
                            typeof(PreviewPanel),
                            new PropertyMetadata(TimeSpan.FromMilliseconds(0.0)));
        private TimeSpan Position {
            get {
                return (TimeSpan)this.GetValue(PositionProperty);
            }
            // When Position is bound, SetCurrentValue updates the value and leaves the binding in
            // place, whereas SetValue can replace a binding. In both cases the media element is
            // then moved to the new position.
            set {
                if (BindingOperations.IsDataBound(this, PositionProperty))
                    this.SetCurrentValue(PositionProperty, value);
                else
                    this.SetValue(PositionProperty, value);

                this.PreviewElement.Position = value;
            }
        }


        private static readonly DependencyProperty ClosedCommandProperty =
            DependencyProperty.Register(
                            "ClosedCommand",
                            typeof(ICommand),
                            typeof(PreviewPanel),
                            new PropertyMetadata(null));
        public ICommand ClosedCommand {
            get {
                return this.GetValue(ClosedCommandProperty) is ICommand iv ? iv
                     : this.GetValue(ClosedCommandProperty) is null        ? (ICommand)null
                     : throw new InvalidOperationException();
            }
            set {
                this.SetValue(ClosedCommandProperty, value);
            }
        }


        private static readonly DependencyProperty ClosedCommandParameterProperty =
           DependencyProperty.Register(
                            "ClosedCommandParameter",
                            typeof(object),
                            typeof(PreviewPanel),
                            new PropertyMetadata(null));
        public object ClosedCommandParameter {
            get {
                return this.GetValue(ClosedCommandParameterProperty) is object iv ? iv
                     : this.GetValue(ClosedCommandParameterProperty) is null      ? (object)null
                     : throw new InvalidOperationException();
            }
            set {
                this.SetValue(ClosedCommandParameterProperty, value);
            }
        }

        #endregion


        /// <summary>
        /// While this is true, Timer_Tick leaves the slider alone so that it does not pull the
        /// thumb away from the user. Mouse down or drag start sets it, and mouse up or drag
        /// completion clears it.
        /// </summary>
        private bool IsSliderDragging { get; set; }
        private readonly DispatcherTimer _timer;


        public PreviewPanel() {
            InitializeComponent();

            this.SizeChanged += this.Self_SizeChanged;

            // 監視間隔0.005秒でタイマーを作成する
            this._timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(5) };
            this._timer.Tick += Timer_Tick;

            // デフォルト値は非表示
            this.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// Starts the position timer, starts playback and marks the panel as playing. This runs
        /// when the control becomes visible, from the play button, after slider release if it was
        /// playing, and from MainWindow.
        /// </summary>
        public void Play() {
            _timer.Start();
            PreviewElement.Play();
            this.IsPlaying = true;
        }


        /// <summary>
        /// Visibilityが変化して表示になった時、再生開始する
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            // Only the change to visible is acted on. Becoming hidden neither pauses nor stops
            // playback here.
            if (e.Property.Name == "IsVisible") {
                if (this.IsVisible) {
                    // 表示
                    this.Play();
                }
            }
            base.OnPropertyChanged(e);
        }


        /// <summary>
        /// 一時停止
        /// </summary>
        private void Pause() {
            _timer.Stop();
            PreviewElement.Pause();
            this.IsPlaying = false;
        }


        /// <summary>
        /// クローズボタンを押した時に呼び出され、プレビューを閉じる
        /// </summary>
        private void Close() {
            // Stop, unlike Pause, resets the media element. IsPreviewing is cleared last, so
            // anything bound to it sees the preview end after playback has already stopped.
            _timer.Stop();
            PreviewElement.Stop();
            this.IsPlaying = false;
            this.SetIsPreviewing(false);
        }
        private void SetIsPreviewing(bool value) {
            if (BindingOperations.IsDataBound(this, IsPreviewingProperty))
                this.SetCurrentValue(IsPreviewingProperty, value);
            else
                this.SetValue(IsPreviewingProperty, value);
        }



        private void Self_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (this.ActualHeight > 0 && this.ActualWidth > 0) {
                // Height that a 16:9 area would take at the current width, with half the leftover
                // height used as margin. Example at 1600×1000: controlHeight 900 and margin 50, so
                // the control panel sits 58 px above the bottom. At 1600×800 the margin becomes
                // -50, giving a bottom margin of -42.
                var controlHeight = this.ActualWidth * 9.0 / 16.0;
                var margin = (this.ActualHeight - controlHeight) / 2.0;
                this.ControlPanel.Margin = new Thickness(8, 0, 8, margin + 8);
            }
        }

        /// <summary>
        /// Set only around the timer's own write to the slider, so MediaSlider_ValueChanged can
        /// tell that write from a user move and skip seeking. Without it, every tick would seek the
        /// media to the position it already has.
        /// </summary>
        private bool _isTimerUpdating;
        private void Timer_Tick(object sender, EventArgs e) {
            if (this.IsSliderDragging)
                return;

            // 再生位置をスライダーに表示する(この更新ではシークしない)
            this._isTimerUpdating = true;
            // The value is in seconds, matching the Maximum set in MediaElement_MediaOpened.
            this.MediaSlider.Value = this.PreviewElement.Position.TotalSeconds;
            this._isTimerUpdating = false;

            // Position is refreshed from the media only when it is bound, and SetCurrentValue
            // keeps that binding. When unbound, it keeps the value last set by the slider or the
            // seek button.
            if (BindingOperations.IsDataBound(this, PositionProperty))
                this.SetCurrentValue(PositionProperty, this.PreviewElement.Position);
        }

        /// <summary>
        /// The slider range is in seconds. For a 95 s clip: Maximum 95, SmallChange 1, LargeChange
        /// min(10, 9.5) = 9.5, and MaxTime shows 01:35. If the duration is unknown, the slider gets
        /// a range of 0 to 1 and MaxTime shows 00:00.
        /// </summary>
        private void MediaElement_MediaOpened(object sender, RoutedEventArgs e) {
            var ts = this.PreviewElement.NaturalDuration;
            if (ts.HasTimeSpan) {
                var duration = ts.TimeSpan;
                this.MediaSlider.Maximum = duration.TotalSeconds;
                this.MediaSlider.SmallChange = 1;
                this.MediaSlider.LargeChange = Math.Min(10, duration.TotalSeconds / 10);
                MaxTime.Text = duration.ToString(@"mm\:ss");
            }
            else {
                this.MediaSlider.Maximum = 1;
                MaxTime.Text = "00:00";
            }
        }

        /// <summary>
        /// Loops the preview. It rewinds to 0 when the duration is known, otherwise to 1 ms, and
        /// then plays again.
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e) {
            if (this.PreviewElement.NaturalDuration.HasTimeSpan) {
                this.PreviewElement.Position = TimeSpan.FromSeconds(0);
            }
            else {
                this.PreviewElement.Position = TimeSpan.FromMilliseconds(1);
            }
            this.PreviewElement.Play();
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e) {
            this.Play();
        }

        private void PauseButton_Click(object sender, RoutedEventArgs e) {
            this.Pause();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            this.Close();
            // Close runs first, so the command executes after playback has stopped and
            // IsPreviewing is false. A null command, or CanExecute returning false, skips it.
            if (this.ClosedCommand?.CanExecute(this.ClosedCommandParameter) ?? false)
                this.ClosedCommand.Execute(this.ClosedCommandParameter);
        }

        private void SeekTopButton_Click(object sender, RoutedEventArgs e) {
            // Setting Position seeks the media. Setting the slider to 0 afterwards raises
            // ValueChanged, which seeks to 0 once more.
            this.Position = TimeSpan.FromMilliseconds(0);
            this.MediaSlider.Value = 0;
        }

        private void MediaSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Every slider change not made by Timer_Tick seeks the media.
            if (!this._isTimerUpdating)
                this.Position = TimeSpan.FromSeconds(e.NewValue);
        }

        private void MediaSlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e) {
            this.IsSliderDragging = true;
        }

        private void MediaSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            if (this._wasPlaying)
                this.Play();
            this.IsSliderDragging = false;
        }

        private bool _wasPlaying;
        /// <summary>
        /// Records the playing state before pausing so that MouseUp or DragCompleted can restore
        /// it. Pausing also stops the timer, so the thumb no longer moves under the pointer.
        /// </summary>
        private void MediaSlider_MouseDown(object sender, MouseButtonEventArgs e) {
            this._wasPlaying = this.IsPlaying;
            this.IsSliderDragging = true;
            this.Pause();
        }

        private void MediaSlider_MouseUp(object sender, MouseButtonEventArgs e) {
            this.IsSliderDragging = false;
            if (this._wasPlaying)
                this.Play();
        }
    }
}
