/*
 * Implements a two-state switch. Clicking flips the bindable IsOn property, and its change
 * callback recolors the knob ellipse and slides it by animating translateTransform's X to +10 or
 * -10 over Duration seconds. A separate IsEnabled listener repaints the track and knob for the
 * disabled look and restores them when the control is re-enabled.
 */
#region 네임스페이스
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
#endregion

namespace DalneBex
{
    public partial class ToggleSW : UserControl
    {
        public ToggleSW()
        {
            InitializeComponent();

            // These brushes match the enabled, off state; the IsOn callback does not run for the
            // default false value, so it cannot set them.
            borderTrack.Background = new SolidColorBrush(Color.FromArgb(255, 55, 59, 62));
            ellipseToggle.Fill = new SolidColorBrush(Color.FromArgb(255, 190, 200, 209));
        }

        #region 이벤트
        public delegate void ClickEventHandler(object sender, RoutedEventArgs e);
        public event ClickEventHandler OnButtonClick;
        #endregion

        #region 버튼 클릭 이벤트 리스너
        private void ButtonToggle_Click(object sender, RoutedEventArgs e)
        {
            // Setting IsOn runs IsOnChangeFunc synchronously, so handlers of the event below see
            // the new state with the animation already started.
            IsOn = !IsOn;
            OnButtonClick?.Invoke(this, e);
        }
        #endregion

        #region 프로퍼티
        public static readonly DependencyProperty IsOnProperty =
            DependencyProperty.Register("IsOn", typeof(bool), typeof(ToggleSW),
                                        new FrameworkPropertyMetadata(false,
                                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                        IsOnChangeFunc));

        [System.ComponentModel.Category("Switch")]
        [System.ComponentModel.Description("Switch status")]
        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        /// <summary>
        /// Runs only when the effective value actually changes, so assigning the same value again
        /// starts no animation.
        /// </summary>
        private static void IsOnChangeFunc(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            bool newflag = (bool)e.NewValue;

            ToggleSW myUI = (ToggleSW)target;

            if (newflag)
            {
                myUI.ellipseToggle.Fill = new SolidColorBrush(Color.FromArgb(255, 41, 204, 209));
                // Only the target is given, so the slide starts from the knob's current X, and a
                // second click mid-slide reverses from wherever the knob is. With the 0.05 default
                // it lasts 50 ms.
                var animation = new DoubleAnimation(10.0, System.TimeSpan.FromSeconds(myUI.Duration));
                myUI.translateTransform.BeginAnimation(TranslateTransform.XProperty, animation);
            }
            else
            {
                myUI.ellipseToggle.Fill = new SolidColorBrush(Color.FromArgb(255, 190, 200, 209));
                var animation = new DoubleAnimation(-10.0, System.TimeSpan.FromSeconds(myUI.Duration));
                myUI.translateTransform.BeginAnimation(TranslateTransform.XProperty, animation);
            }
        }

        /// <summary>
        /// Read when each toggle animation is created, so a change applies from the next switch on.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(double), typeof(ToggleSW), new PropertyMetadata(0.05));

        [System.ComponentModel.Category("Switch")]
        [System.ComponentModel.Description("Change Duration (sec)")]
        public double Duration
        {
            get { return (double)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }
        #endregion

        #region 스위치 활성화 상태 리스너
        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Disabling uses the off knob color whatever IsOn is and leaves the knob's position as
            // is.
            if ((bool)e.NewValue == false)
            {
                borderTrack.Background = new SolidColorBrush(Color.FromArgb(255, 135, 139, 142));
                ellipseToggle.Fill = new SolidColorBrush(Color.FromArgb(255, 190, 200, 209));
            }
            else
            {
                borderTrack.Background = new SolidColorBrush(Color.FromArgb(255, 55, 59, 62));
                // Re-enabling while off needs no knob change, because disabling already set the
                // off color.
                if (IsOn)
                {
                    ellipseToggle.Fill = new SolidColorBrush(Color.FromArgb(255, 41, 204, 209));
                }
            }
        }
        #endregion
    }
}
