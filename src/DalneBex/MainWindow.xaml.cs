using Accord.Math;
using Accord.Video;
using Accord.Video.FFMPEG;
using NumSharp;
using OpenCvSharp.Extensions;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using Path = System.Windows.Shapes.Path;

namespace DalneBex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Index into mtu_fmt for the capture format. Open_camera falls back to 0 when that slot
        /// has width 0, and for MTU cameras the values 0, 1 and 2 also select which Alpha/Beta pair
        /// drives the radial gain.
        /// </summary>
        static public int Int_Size = 0;
        /// <summary>
        /// LED level. Led_set clamps it to Mtu.led_min..Mtu.led_max before sending it, and it is
        /// replaced with Mtu.led_default whenever the detected camera model differs from the saved
        /// one.
        /// </summary>
        static public int Int_LED = 5;
        static public int Int_Gain = 170;
        /// <summary>
        /// Per-channel digital gains, sent by Open_camera to MtuSetDigitalGain in GR, R, B, GB
        /// order. Read_setting replaces any value above 4095 with the default of the saved model.
        /// </summary>
        static public UInt16 gain_GR = 410;
        static public UInt16 gain_GB = 410;
        static public UInt16 gain_R = 298;
        static public UInt16 gain_B = 186;
        static public bool Flg_Defect;
        static public bool Flg_Shading;
        static public double SettingTop;
        static public double SettingLeft;
        /// <summary>
        /// Still format used by Btn_pic_Click: 1 is PNG, 2 is JPEG with Int_JpegComp as its quality
        /// level, 3 is a dump of raw_buf, and 0 or any other value is BMP.
        /// </summary>
        static public int Int_ShotFormat = 0;
        static public int Int_JpegComp;
        static public bool Flg_ShutterSound;
        static public bool Flg_VideoSound;
        /// <summary>
        /// When true and an MTU camera is open, Btn_pic_Click runs OpenCV colour non-local-means
        /// denoising on the still before encoding it, with Int_NLMh as both strength arguments.
        /// </summary>
        static public bool Flg_NLMFilter;
        static public int Int_NLMh;
        static public int Int_NLMhColor;
        /// <summary>
        /// Turns on the software radial gain in Proc, which multiplies every pixel by shade_1280
        /// before the optional gamma step.
        /// </summary>
        static public bool Flg_New_Shading;
        /// <summary>
        /// Slope and offset of the radial gain, gain = Alpha * radius + Beta. For MTU cameras
        /// Open_camera copies them from Alpha1/Beta1, Alpha2/Beta2 or Alpha3/Beta3 according to
        /// Int_Size.
        /// </summary>
        static public double Alpha;
        static public double Beta;
        /// <summary>
        /// Exponent for Gamma_Para. Proc rebuilds g_Tbl only when Flg_Gamma is set and Gamma
        /// differs from old_gamma.
        /// </summary>
        static public double Gamma;
        static public double Alpha1;
        static public double Alpha2;
        static public double Alpha3;
        static public double Beta1;
        static public double Beta2;
        static public double Beta3;
        static public bool Flg_Gamma = false;
        /// <summary>
        /// Image offset converted into source-pixel units by calc_stdofs. Pic_Viewer_SizeChanged
        /// converts it back, so the image keeps its relative position when the displayed image size
        /// changes.
        /// </summary>
        private double std_ofsx;
        private double std_ofsy;
        static public bool Flg_Shotname_Auto;
        static public string Str_ShotName;
        static public string Str_ShotFolder = @"C:\work";
        /// <summary>
        /// 0 records MP4 and any other value records AVI. Int_VideoQuality picks the bit rate in
        /// Btn_Rec_Click, and quality 0 with AVI uses the raw codec.
        /// </summary>
        static public int Int_VideoFormat = 0;
        static public int Int_VideoQuality;
        static public bool Flg_Videoname_Auto;
        static public string Str_VideoName;
        static public string Str_VideoFolder;
        /// <summary>
        /// Display flags. Flg_Always makes the window topmost, and Flg_Header/Flg_Footer show the
        /// bars. Flg_info down to Flg_String choose which parts of the once-per-second info line
        /// built in Draw_pic appear, and Str_Info is appended when Flg_String is set.
        /// </summary>
        static public bool Flg_Always = true;
        static public bool Flg_Titlebar = true;
        static public bool Flg_Header = true;
        static public bool Flg_Footer = true;
        static public bool Flg_info = true;
        static public bool Flg_SN = true;
        static public bool Flg_FrameRate = true;
        static public bool Flg_Mag = true;
        static public bool Flg_Date = true;
        static public bool Flg_Time = true;
        static public bool Flg_String = true;
        static public string Str_Info = "Test";
        /// <summary>
        /// Rotation in degrees applied in Draw_pic. The rotate buttons keep it in 0/90/180/270, and
        /// 90 or 270 swaps the roles of p_width and p_height in the scale and video-size
        /// calculations.
        /// </summary>
        private int p_angle = 0;
        /// <summary>
        /// Scale factors of 1 or -1 passed to ScaleTransform in Draw_pic. They refer to the image's
        /// own axes, and the flip buttons map screen directions onto them according to p_angle.
        /// </summary>
        private int p_xflip = 1;
        private int p_yflip = 1;
        static public string Ser_No;
        /// <summary>
        /// -1 after Open_camera finds no MTU entry, 1 for MTU, 2 for MTU2. Any value above 0 sends
        /// Proc down the Bayer path and enables the serial number in the info line.
        /// </summary>
        static public int IsMtu_camera = 0;
        /// <summary>
        /// Two bytes per pixel for 1280x720, which is 1,843,200 bytes. Proc's non-MTU path replaces
        /// it with a larger array when MtuGetBufferSize reports more than it holds.
        /// </summary>
        private byte[] raw_buf = new byte[1280 * 720 * 2];
        /// <summary>
        /// Output pixels, 4 bytes each in B, G, R, unused order, as Draw_pic reads them with
        /// PixelFormats.Bgr32 and a stride of p_width*4. A 1280x720 frame uses 3,686,400 of its
        /// 5,529,600 bytes.
        /// </summary>
        private byte[] rgb_buf = new byte[1280 * 720 * 3 * 2];
        /// <summary>
        /// Per-pixel doubles that hold channels 2 (r_dbl), 0 (g_dbl) and 1 (b_dbl) of rgb_buf after
        /// the radial gain. They let values above 255 be clamped before being stored back as bytes.
        /// </summary>
        double[] r_dbl = new double[1280 * 720];
        double[] g_dbl = new double[1280 * 720];
        double[] b_dbl = new double[1280 * 720];
        /// <summary>
        /// 256-entry gamma lookup table filled by Gamma_Para and indexed by 8-bit channel values in
        /// Proc.
        /// </summary>
        byte[] g_Tbl = new byte[256];
        /// <summary>
        /// Per-pixel gain factors from Shade_Para, stored row-major with a stride of the width
        /// passed to it.
        /// </summary>
        double[] shade_1280 = new double[1280 * 720];

        static public int SettingTAB_Index = 0;
        /// <summary>
        /// Arms area-zoom mode. While it is set, a left-button drag draws a selection instead of
        /// panning, and Area_Zoom clears it.
        /// </summary>
        static private bool Is_Zoom = false;

        /// <summary>
        /// ntime and nts bound a roughly one-second window, and nfps counts frames drawn in it for
        /// the fps display.
        /// </summary>
        Stopwatch ntime;
        TimeSpan nts;
        int nfps;
        /// <summary>
        /// Full 2-D gain grid from Shade_Para, kept after being flattened into shade_1280.
        /// </summary>
        private NDArray gain;

        /// <summary>
        /// When false, Proc sleeps 200 ms per loop and reads no frames. Open_camera clears it if
        /// MtuOpen fails.
        /// </summary>
        static public bool IsCapture = true;
        /// <summary>
        /// Frame size of the opened format. It stays 1280x720 until Open_camera assigns the
        /// selected mtu_fmt entry.
        /// </summary>
        static public int p_width = 1280;
        static public int p_height = 720;
        private Point MouseCurrentPoint = new Point(0, 0);
        /// <summary>
        /// Anchor of the current drag. Panning moves it to the current point after each move, so
        /// each step applies only the new delta. The bottom-right grip stores it in screen
        /// coordinates instead.
        /// </summary>
        private Point MouseDonwStartPoint = new Point(0, 0);
        private bool isMouseLeftButtonDown = false;
        /// <summary>
        /// The two selection shapes currently in Pic_Viewer, kept so the next mouse move and
        /// Area_Zoom can remove them.
        /// </summary>
        private Path OldPath = new Path();
        private Path OldPath2 = new Path();
        /// <summary>
        /// Selection rectangle in Pic_Viewer coordinates, normalised in MyGrid_MouseMove so width
        /// and height are never negative.
        /// </summary>
        private double A_sx, A_sy, A_xw, A_yw;

        /// <summary>
        /// 0.1 serves both as the zoom step and as the base minimum scale. The minimum is
        /// multiplied by p_width/1280, or by p_width/720 in the wheel and button zoom when rotated
        /// 90 or 270.
        /// </summary>
        private const double Min_Scale = 0.1;
        /// <summary>
        /// Read only in MyGrid_MouseMove. While true, the copy buttons are not shown when the
        /// pointer enters the top strip.
        /// </summary>
        private bool h_flg;
        /// <summary>
        /// Capacity of mtu_fmt. Get_CameraSize stops parsing once this many formats have been
        /// accepted.
        /// </summary>
        private const int mtu_format_max = 20;
        static public MTU_FORMAT[] mtu_fmt;
        /// <summary>
        /// Number of accepted formats in mtu_fmt, which is also the number of entries placed in
        /// Cam_size.
        /// </summary>
        static public int mtu_fmt_max;
        public int mtu_fmt_video_mode;
        /// <summary>
        /// Recording start time. MyTimerMethod subtracts it from the current time to timestamp each
        /// written frame.
        /// </summary>
        private DateTime? _firstFrameTime;
        private static int Now_fps;
        /// <summary>
        /// Frame rate given to Video.Open. It matches the 40 ms timer interval, since 1000/40 = 25.
        /// </summary>
        private const int rec_fps = 25;
        /// <summary>
        /// Single writer shared by Btn_Rec_Click, which opens and closes it, and MyTimerMethod,
        /// which writes frames and closes it on error.
        /// </summary>
        static VideoFileWriter Video = new VideoFileWriter();
        DispatcherTimer _timer;
        /// <summary>
        /// Set while a still is being taken so repeated clicks are dropped. A callback at
        /// ApplicationIdle priority clears it.
        /// </summary>
        volatile bool isProcessing = false;

        /// <summary>
        /// MTU defaults, applied by Open_camera when the detected model differs from the saved
        /// Str_Camname. Read_setting also uses the four gain defaults to replace out-of-range saved
        /// gains.
        /// </summary>
        public const int Def_Gain = 150;
        public const int Def_Shutter = 12;
        public const UInt16 Def_gainR = 378;
        public const UInt16 Def_gainGR = 266;
        public const UInt16 Def_gainGB = 270;
        public const UInt16 Def_gainB = 494;
        public const bool Def_Shading = false;
        public const bool Def_Defect = false;
        /// <summary>
        /// MTU2 counterparts of the Def_ values, used in the same two places. They differ from them
        /// only in Def2_Defect being true.
        /// </summary>
        public const int Def2_Gain = 150;
        public const int Def2_Shutter = 12;
        public const UInt16 Def2_gainR = 378;
        public const UInt16 Def2_gainGR = 266;
        public const UInt16 Def2_gainGB = 270;
        public const UInt16 Def2_gainB = 494;
        public const bool Def2_Shading = false;
        public const bool Def2_Defect = true;
        public const double Def_Alpha = 0.0;
        public const double Def_Beta = 1.0;
        public const bool Def_GammaSw = false;
        public const double Def_Gamma = 1.0;
        public const int Def_NLMH = 1;

        /// <summary>
        /// Key commands. The Executed handlers below forward them as Click events to Btn_Plus,
        /// Btn_Minus, Btn_Home, Btn_pic and Btn_Rec.
        /// </summary>
        static public RoutedCommand PageUpCommand = new RoutedCommand();     //PageUp
        static public RoutedCommand PageDownCommand = new RoutedCommand();
        static public RoutedCommand HomeCommand = new RoutedCommand();       //HomeKey
        static public RoutedCommand F11Command = new RoutedCommand();        //F11
        static public RoutedCommand F12Command = new RoutedCommand();        //F12

        /// <summary>
        /// Index into Cam_list of the opened camera, passed as the device number to every Mtu call.
        /// </summary>
        static public int camera_id = 0;
        /// <summary>
        /// Cam_list holds the device names split from MtuGetDevice's comma-separated text. Cam_size
        /// holds "WxH" strings for each accepted format.
        /// </summary>
        static public string[] Cam_list;
        static public string[] Cam_size;
        static public int Int_CameraSel;
        static public string Str_Camname;
        static public int Int_Shutter;
        /// <summary>
        /// Set by the rotate buttons and cleared by Draw_pic once it has re-centred the view.
        /// Further rotate clicks are ignored while it is set. Flg_R records whether the rotation
        /// was clockwise.
        /// </summary>
        private bool Flg_rot;
        private bool Flg_R;

        /// <summary>
        /// GDI's DeleteObject, used by ToImageSource to release the HBITMAP created by
        /// Bitmap.GetHbitmap.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// True while the bottom-right resize grip is being dragged. Leaving the grip clears it.
        /// </summary>
        private bool isMouseLeftButtonDownBR;
        /// <summary>
        /// Alpha, Beta and Gamma last used to build shade_1280 and g_Tbl. Proc rebuilds a table
        /// whenever the live value differs. They start at 0, so the first frame rebuilds whenever
        /// the live values are non-zero.
        /// </summary>
        static private double old_beta;
        static private double old_alpha;
        static private double old_gamma;
        /// <summary>
        /// Lets the first Pic_Viewer_SizeChanged apply the matrix saved by Write_setting, once per
        /// process.
        /// </summary>
        private static bool Flg_ViewInit = true;

        /// <summary>
        /// The order of steps matters. mtu_fmt is allocated before Open_camera fills it, and
        /// Read_setting runs first because camera selection and the model-default logic compare
        /// against the saved Str_Camname. Proc is started only after p_width, p_height and
        /// camera_id are set. Assigning ntime after the task starts is still early enough: Proc
        /// reaches Draw_pic only through Dispatcher.Invoke, which cannot run until this constructor
        /// returns the UI thread.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            RecoverWindowBounds();

            mtu_fmt = new MTU_FORMAT[mtu_format_max];

            Read_setting();
            // For MTU cameras Open_camera reassigns Alpha and Beta afterwards. Proc rebuilds this
            // table when it sees them differ from old_alpha and old_beta.
            Shade_Para(1280, 720);
            Open_camera();                            //カメラオープン

            Task t = new Task(Proc);
            t.Start();

            ntime = Stopwatch.StartNew();
            nts = ntime.Elapsed;
            M_shutter.Volume = 0;  //ロード時の音消し
            M_shutter.Play();
            // Title_onoff collapses RowMenu whatever flag it is given.
            Title_onoff(false);

            // The timer is only created here. Btn_Rec_Click starts it when recording begins.
            SetupTimer();
        }

        /// <summary>
        /// Builds g_Tbl[i] = 255 * (i/255)^(1/Gamma), clamped to 0..255 and truncated to a byte.
        /// For example, Gamma 2.0 maps i = 64 to 255 * sqrt(0.251) ≈ 127.8, stored as 127.
        /// </summary>
        private void Gamma_Para()    //Gamma値による補正テーブル計算
        {
            double d;
            int i;
            for (i = 0; i < 256; i++)
            {
                d = (Math.Pow(i / 255.0, 1.0 / Gamma) * 255.0);
                if (d > 255.0) {d = 255.0;}
                if (d < 0.0) {d = 0.0;}
                g_Tbl[i] = (byte)d;
            }
        }

        /// <summary>
        /// Fills shade_1280 with a gain that grows linearly with distance from the image centre.
        /// For a 1280x720 frame with Alpha 0.2 and Beta 1.0, a corner lies at radius sqrt(1 +
        /// 0.5625²) ≈ 1.147, giving a gain of about 1.229, while pixels near the centre get about
        /// 1.0.
        /// </summary>
        private void Shade_Para(int w, int h)        //Shadingに利用するゲイン係数計算
        {
            double x0 = w;
            // Both axes are divided by the width, so x spans -1..1 and y spans ±h/w (±0.5625 for
            // 720/1280). One unit is therefore the same pixel distance in both directions, and the
            // gain is circular.
            NDArray a = np.linspace(-w / x0, w / x0, w);
            NDArray b = np.linspace(-h / x0, h / x0, h);
            var m = np.meshgrid(a, b);
            NDArray x = m[0];               //x座標の値が入った2次元配列
            NDArray y = m[1];               //y座標の値が入った2次元配列
            NDArray length = np.sqrt(x * x + y * y);    //距離情報が入った2次元配列
            gain = Alpha * length + Beta;   //ゲインの実数倍率の2次元配列

            // Copies the grid row by row with stride w, matching how Proc indexes shade_1280 with
            // the same p_width.
            for (int i = 0; i < h; i++)  //縦軸計算
            {
                for (int j = 0; j < w; j++)  //横軸計算
                {
                    shade_1280[i * w + j] = (double)gain[i, j];
                }
            }
            return;
        }

        /// <summary>
        /// Applies each saved value only if it fits. The left and top edges must be non-negative
        /// with the far edge inside the virtual screen, and the size must not exceed the work area;
        /// otherwise the XAML default stays.
        /// </summary>
        private void RecoverWindowBounds()
        {
            var settings = DalneBex.Properties.Settings.Default;
            if (settings.WindowLeft >= 0 &&
                settings.WindowLeft + settings.WindowWidth < SystemParameters.VirtualScreenWidth) 
                this.Left = settings.WindowLeft;
            if (settings.WindowTop >= 0 &&
                settings.WindowTop + settings.WindowHeight < SystemParameters.VirtualScreenHeight) 
                this.Top = settings.WindowTop;
            if (settings.WindowWidth > 0 &&
                settings.WindowWidth <= SystemParameters.WorkArea.Width)
                this.Width = settings.WindowWidth;
            if (settings.WindowHeight > 0 &&
                settings.WindowHeight <= SystemParameters.WorkArea.Height)
                this.Height = settings.WindowHeight;

            if (settings.WindowMaximized)
            {
                // The window is maximized on Loaded, after the normal bounds above have been
                // applied, and the maximize tooltip is switched to its Restore text.
                Loaded += (o, e) => this.WindowState = WindowState.Maximized;
                Tip_Max.Content = Tip_Max_Copy.Content = "Restore";
                Tip_Max.Width = Tip_Max_Copy.Width = 62;
            }
        }

        /// <summary>
        /// Each tick writes the currently displayed frame with a timestamp taken from the wall
        /// clock, so frame timing follows real elapsed time even when ticks arrive late. On any
        /// write failure it closes the writer and stops the timer. It then raises Btn_Rec's click,
        /// which, with the button still red, runs the stop branch and resets the button and
        /// rotation controls.
        /// </summary>
        private void MyTimerMethod(object sender, EventArgs e)
        {
            TimeSpan ts = DateTime.Now - _firstFrameTime.Value;

            try
            {
                // The bitmap is a fresh GDI+ copy of pic_image.Source, so it already includes the
                // flip and rotation. It is disposed right after it is written.
                using var bitmap = BitmapSourceToBitmap((BitmapSource)pic_image.Source);
                Video.WriteVideoFrame(bitmap, ts);
            }
            catch (Exception)
            {
                L_RecTime.Visibility = L_RecTime_Copy.Visibility = Visibility.Hidden;
                Video.Close();
                _timer.Stop();
                Btn_Rec.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                MessageBox.Show("Video Write Error");
            }

            L_RecTime.Content = L_RecTime_Copy.Content = ts.ToString(@"hh\:mm\:ss");
        }

        private void SetupTimer()
        {
            // Send is the highest dispatcher priority, and 40 ms gives 25 ticks per second to
            // match rec_fps.
            this._timer = new DispatcherTimer(DispatcherPriority.Send);
            this._timer.Interval = new TimeSpan(0, 0, 0, 0, 40);
            this._timer.Tick += new EventHandler(this.MyTimerMethod);
        }

        public void ExecutedHome(object sender, ExecutedRoutedEventArgs e)
        {
            Btn_Home.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        public void ExecutedPageup(object sender, ExecutedRoutedEventArgs e)
        {
            Btn_Plus.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        public void ExecutedPageDown(object sender, ExecutedRoutedEventArgs e)
        {
            Btn_Minus.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        public void ExecutedF11(object sender, ExecutedRoutedEventArgs e)
        {
            Btn_pic.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        public void ExecutedF12(object sender, ExecutedRoutedEventArgs e)
        {
            Btn_Rec.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        /// <summary>
        /// The key commands are always enabled, so the shortcuts work whatever has focus.
        /// </summary>
        public void CanExecuteCustomCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Applies touch pan and pinch. The pinch factor is limited so the matrix scale never falls
        /// below min_scale. For example, with p_width 640 the minimum is 0.05, so a 0.5 pinch at a
        /// current scale of 0.06 becomes 0.05/0.06 ≈ 0.833.
        /// </summary>
        private void Grid_ManipulationDelta(object sender, ManipulationDeltaEventArgs e) //ピンチパンチ用
        {
            double min_scale = Min_Scale * Convert.ToDouble(p_width) / 1280;

            var delta = e.DeltaManipulation;
            System.Windows.Media.Matrix matrix = ((System.Windows.Media.MatrixTransform)pic_image.RenderTransform).Matrix;
            matrix.Translate(delta.Translation.X, delta.Translation.Y);
            var scale = delta.Scale.X;
            var centerX = e.ManipulationOrigin.X;
            var centerY = e.ManipulationOrigin.Y;
            if (Math.Abs(pic_image.RenderTransform.Value.M11) * scale < min_scale)
            {
                scale = min_scale / Math.Abs(pic_image.RenderTransform.Value.M11);
            }
            matrix.ScaleAt(scale, scale, centerX, centerY); //ここで拡大処理(3Dコントロールに指の数合わせて拡大縮小を行わせる)
            calc_stdofs(matrix.OffsetX, matrix.OffsetY);
            pic_image.RenderTransform = new System.Windows.Media.MatrixTransform(matrix);
        }

        private void MyGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stores the press point in Pic_Viewer coordinates for both panning and area
            // selection.
            MouseDonwStartPoint = e.GetPosition(Pic_Viewer);
            isMouseLeftButtonDown = true;
        }

        /// <summary>
        /// Releasing the button ends a pan, or, in area-zoom mode, applies the drawn selection.
        /// </summary>
        private void MyGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isMouseLeftButtonDown = false;
            if (Is_Zoom)
            {
                Area_Zoom();
            }
        }

        /// <summary>
        /// Leaving the grid stops the drag but does not run Area_Zoom. The selection shapes stay
        /// until the next button release in zoom mode.
        /// </summary>
        private void MyGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            isMouseLeftButtonDown = false;
        }

        /// <summary>
        /// Zooms so the selected rectangle fills the viewer along its limiting axis and is centred
        /// along the other axis. For example, with an identity matrix, a 1280x720 viewer and a
        /// 320x90 selection at (320,180): 90/320 &lt; 720/1280, so the scale becomes 4, OffsetX
        /// becomes -1280 and OffsetY becomes -225*4 + 360 = -540. The selection's left edge then
        /// lands at x 0 and its centre line at y 360.
        /// </summary>
        private void Area_Zoom()
        {
            Pic_Viewer.Cursor = Cursors.Arrow;
            Is_Zoom = false;
            Pic_Viewer.Children.Remove(OldPath);
            Pic_Viewer.Children.Remove(OldPath2);
            // A click without a drag leaves both sizes at 0, so the view is left unchanged.
            if (A_xw == 0 && A_yw == 0) return;    //範囲を描かずにクリックしただけなら拡大しない
            double newscal;
            double ofsx, ofsy;
            var matrix = ((System.Windows.Media.MatrixTransform)pic_image.RenderTransform).Matrix;
            if (A_yw / A_xw < Pic_Viewer.ActualHeight / Pic_Viewer.ActualWidth)
            {
                newscal = Pic_Viewer.ActualWidth / A_xw;
                matrix.OffsetX = -(A_sx - matrix.OffsetX) * newscal;
                ofsx = A_sy + A_yw / 2.0;
                matrix.OffsetY = -(ofsx - matrix.OffsetY) * newscal;
                matrix.OffsetY += Pic_Viewer.ActualHeight / 2.0;
            }
            else
            {
                newscal = Pic_Viewer.ActualHeight / A_yw;
                matrix.OffsetY = -(A_sy - matrix.OffsetY) * newscal;
                ofsy = A_sx + A_xw / 2.0;
                matrix.OffsetX = -(ofsy - matrix.OffsetX) * newscal;
                matrix.OffsetX += Pic_Viewer.ActualWidth / 2.0;
            }
            // Multiplying by the current M11 compounds the zoom with the existing magnification
            // instead of replacing it.
            newscal *= matrix.M11;
            matrix.M11 = matrix.M22 = newscal;
            calc_stdofs(matrix.OffsetX, matrix.OffsetY);
            pic_image.RenderTransform = new System.Windows.Media.MatrixTransform(matrix);
        }

        private void MyGrid_MouseMove(object sender, MouseEventArgs e)
        {
            MouseCurrentPoint = e.GetPosition(Pic_Viewer);

            // When the header row is collapsed, the top 60 px of the viewer act as a hover strip
            // for the copy buttons.
            if (Header.ActualHeight == 0)
            {
                if (MouseCurrentPoint.Y < 60)
                {
                    // ヘッダーが非表示時はマウス移動でオーバレイ表示
                    if (h_flg == false)
                    {
                        Btn_Close_Copy.Visibility =
                        Btn_Min_Copy.Visibility =
                        Btn_Max_Copy.Visibility =
                        Btn_pic_Copy.Visibility =
                        Btn_Rec_Copy.Visibility =
                        Btn_Setting_Copy.Visibility = Visibility.Visible;
                    }
                    // Pressing inside the strip must not pan the image, so the drag flag is
                    // dropped there.
                    isMouseLeftButtonDown = false;
                }
                else
                {
                    Btn_Close_Copy.Visibility =
                    Btn_Min_Copy.Visibility =
                    Btn_Max_Copy.Visibility =
                    Btn_pic_Copy.Visibility =
                    Btn_Rec_Copy.Visibility =
                    Btn_Setting_Copy.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                Btn_Close_Copy.Visibility =
                Btn_Min_Copy.Visibility =
                Btn_Max_Copy.Visibility =
                Btn_pic_Copy.Visibility =
                Btn_Rec_Copy.Visibility =
                Btn_Setting_Copy.Visibility = Visibility.Hidden;
            }
            // フッターが非表示ならオーバーレイ表示
            if (Footer.ActualHeight == 0)
            {
                // With the footer collapsed, the bottom 60 px show the G_Fover overlay and
                // likewise cancel any pan.
                if (Pic_Viewer.ActualHeight - MouseCurrentPoint.Y < 60)
                {
                    G_Fover.Visibility = Visibility.Visible;
                    isMouseLeftButtonDown = false;
                }
                else
                { G_Fover.Visibility = Visibility.Hidden; }
            }
            else
            {
                G_Fover.Visibility = Visibility.Hidden;
            }

            if (isMouseLeftButtonDown)
            {
                if (Is_Zoom)
                {
                    // The button can be released where no up event reaches this grid. Seeing it
                    // released during a move finishes the selection here.
                    if (e.LeftButton != MouseButtonState.Pressed)
                    {
                        isMouseLeftButtonDown = false;
                        Area_Zoom();
                        return;
                    }
                    A_sx = MouseDonwStartPoint.X;
                    A_sy = MouseDonwStartPoint.Y;
                    A_xw = MouseCurrentPoint.X - MouseDonwStartPoint.X;
                    A_yw = MouseCurrentPoint.Y - MouseDonwStartPoint.Y;
                    // Dragging up or left gives negative sizes. This moves the origin and flips
                    // the sign so the rectangle is always described from its top-left corner.
                    if (A_xw < 0) { A_sx += A_xw; A_xw = -A_xw; }
                    if (A_yw < 0) { A_sy += A_yw; A_yw = -A_yw; }
                    Path p = new Path();
                    p.Stroke = new SolidColorBrush(Color.FromArgb(127, 0, 0, 0));
                    // The 2000-px stroke is centred on a rectangle grown by 1000 on every side, so
                    // its inner edge lies exactly on the selection. Everything outside the
                    // selection is dimmed at alpha 127 while the inside stays clear.
                    p.StrokeThickness = 2000;
                    RectangleGeometry rg = new RectangleGeometry();
                    rg.Rect = new Rect((A_sx - 1000), (A_sy - 1000), (A_xw + 2000), (A_yw + 2000));
                    p.Data = rg;

                    // Each old shape is removed before its replacement is added, so only one dim
                    // layer and one outline exist at a time.
                    Pic_Viewer.Children.Remove(OldPath2);
                    Pic_Viewer.Children.Add(p);
                    OldPath2 = p;

                    // A 2-px white outline drawn on the selection itself, above the dimming layer.
                    Path p1 = new Path();
                    p1.Stroke = Brushes.White;
                    p1.StrokeThickness = 2;
                    RectangleGeometry rg1 = new RectangleGeometry();
                    rg1.Rect = new Rect(A_sx, A_sy, A_xw, A_yw);
                    p1.Data = rg1;

                    Pic_Viewer.Children.Remove(OldPath);
                    Pic_Viewer.Children.Add(p1);
                    OldPath = p1;
                }
                else
                {
                    // Panning translates by the movement since the last event, then re-bases the
                    // anchor.
                    var matrix = ((System.Windows.Media.MatrixTransform)pic_image.RenderTransform).Matrix;

                    double deltaX = MouseCurrentPoint.X - MouseDonwStartPoint.X;
                    double deltaY = MouseCurrentPoint.Y - MouseDonwStartPoint.Y;
                    matrix.Translate(deltaX, deltaY);
                    // Each transform change records the new offset in source-pixel units before
                    // the transform is applied.
                    calc_stdofs(matrix.OffsetX, matrix.OffsetY);
                    pic_image.RenderTransform = new System.Windows.Media.MatrixTransform(matrix);

                    MouseDonwStartPoint = MouseCurrentPoint;
                }
            }
        }

        /// <summary>
        /// With the header hidden, pressing in the top strip drags the whole window. The empty
        /// catch absorbs the exception DragMove throws when the left button is no longer down.
        /// </summary>
        private void Pic_Viewer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Header.ActualHeight == 0)
            {
                if (MouseCurrentPoint.Y < 60)
                {
                    try
                    {
                        if (isMouseLeftButtonDown)
                            DragMove();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Wheel zoom steps the displayed magnification by 0.1 and anchors it at the pointer. For
        /// example, at 100 % a wheel-up gives a factor of 1.1/1.0, and at 20 % a wheel-down gives
        /// 0.1/0.2 = 0.5, halving the size.
        /// </summary>
        private void MyGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double min_scale;
            double newscale, scale_ofs;

            var matrix = ((System.Windows.Media.MatrixTransform)pic_image.RenderTransform).Matrix;
            MouseCurrentPoint = e.GetPosition(pic_image);


            // At 0 or 180 degrees the displayed width corresponds to p_width; at 90 or 270 it
            // corresponds to p_height. The magnification is therefore the display-to-source width
            // ratio times M11.
            if ((p_angle == 0) || (p_angle == 180))
            {
                min_scale = Min_Scale * Convert.ToDouble(p_width) / 1280;
                newscale = pic_image.ActualWidth / p_width;
            }
            else
            {
                min_scale = Min_Scale * Convert.ToDouble(p_width) / 720;
                newscale = pic_image.ActualWidth / p_height;
            }
            newscale *= matrix.M11;


            if (e.Delta > 0)
            {
                scale_ofs = Min_Scale;
            }
            else
            {
                scale_ofs = -Min_Scale;
            }
            // Converts the target magnification into a relative factor for ScaleAt.
            newscale = (newscale + scale_ofs) / newscale;

            // The factor is limited so the resulting M11 is not below min_scale.
            if (Math.Abs(pic_image.RenderTransform.Value.M11) * newscale < min_scale)
            {
                newscale = min_scale / Math.Abs(pic_image.RenderTransform.Value.M11);
            }
            // The pointer position is in pic_image's local units, so it is mapped through the
            // current offset and scale into the parent's coordinates before being used as the zoom
            // centre.
            matrix.ScaleAt(newscale, newscale, matrix.OffsetX + MouseCurrentPoint.X * matrix.M11, matrix.OffsetY + MouseCurrentPoint.Y * matrix.M11);
            calc_stdofs(matrix.OffsetX, matrix.OffsetY);
            pic_image.RenderTransform = new System.Windows.Media.MatrixTransform(matrix);
        }

        private void Btn_hclose_QueryCursor(object sender, QueryCursorEventArgs e)
        {
            e.Cursor = Cursors.Arrow;
            e.Handled = true;
        }

        /// <summary>
        /// The arrow cursor is forced only when the window is not maximized. When maximized, cursor
        /// choice is left to other handlers.
        /// </summary>
        private void Header_QueryCursor(object sender, QueryCursorEventArgs e)
        {
            if (this.WindowState != WindowState.Maximized)
            {
                e.Cursor = Cursors.Arrow;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The empty catch absorbs the exception DragMove throws when the left button is not
        /// pressed.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch { }
        }

        /// <summary>
        /// Plays Shutter.wav at full volume when shutter sound is enabled. Stop first makes a
        /// repeat shot restart the sound from the beginning.
        /// </summary>
        private void normal_shutter()
        {
            if (Flg_ShutterSound)
            {
                M_shutter.Source = new Uri("./Shutter.wav", UriKind.Relative);
                M_shutter.Stop();
                M_shutter.Volume = 1;
                M_shutter.Play();
            }
        }

        /// <summary>
        /// Saves the displayed frame as a still, or dumps raw_buf for format 3. The isProcessing
        /// guard drops further clicks until the dispatcher is idle again.
        /// </summary>
        private void Btn_pic_Click(object sender, RoutedEventArgs e)
        {
            if (isProcessing)
            {
                e.Handled = true;
                return;
            }

            isProcessing = true;

            // This reset is queued at ApplicationIdle priority, so it runs only after this handler
            // and all pending higher-priority work have finished.
            this.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                isProcessing = false;
            }), DispatcherPriority.ApplicationIdle);

            // With auto naming the path becomes folder\name_yyyyMMdd_HHmmss, and the extension is
            // added per format below.
            string filepath = Str_ShotFolder + @"\" + Str_ShotName;
            if (Flg_Shotname_Auto)
            {
                filepath = filepath + "_" + DateTime.Now.ToString("yyyyMMdd") + "_" + DateTime.Now.ToString("HHmmss");
            }

            if (Int_ShotFormat == 3)
            {
                try
                {
                    using (FileStream fs = new FileStream(filepath + ".raw", FileMode.Create))
                    {
                        using (BinaryWriter w = new BinaryWriter(fs))
                        {
                            // Writes all of raw_buf, which is 1,843,200 bytes on the MTU path
                            // regardless of the selected frame size.
                            w.Write(raw_buf);
                        }
                    }
                    normal_shutter();
                }
                catch
                {
                    MessageBox.Show("Write Error !!\n" + filepath + ".raw");
                }
            }
            else
            {
                BitmapEncoder encoder;
                switch (Int_ShotFormat)
                {
                    case 1:
                        encoder = new PngBitmapEncoder();
                        filepath += ".png";
                        break;
                    case 2:
                        encoder = new JpegBitmapEncoder();
                        ((JpegBitmapEncoder)encoder).QualityLevel = Int_JpegComp;
                        filepath += ".jpg";
                        break;
                    case 0:
                    default:
                        encoder = new BmpBitmapEncoder();
                        filepath += ".bmp";
                        break;

                }
                try
                {
                    using (FileStream fs = new FileStream(filepath, FileMode.Create))
                    {
                        if (Flg_NLMFilter && IsMtu_camera > 0) //Mtuでホワイトバランスが反映されたゲインが利用できない為app側でフィルター処理をかける
                        {
                            Btn_pic.IsEnabled = false;
                            // DoEvents lets the disabled button and cursor change render before
                            // the denoising call blocks the UI thread.
                            DoEvents();

                            if (Flg_ShutterSound)
                            {
                                M_shutter.Source = new Uri("./shutter_loop6.wav", UriKind.Relative);
                                M_shutter.Stop();
                                M_shutter.Volume = 1;
                                M_shutter.Play();
                            }

                            this.Cursor = Cursors.Wait;
                            using var img = BitmapSourceToBitmap((BitmapSource)pic_image.Source);
                            using var col_nlmd = img.ToMat();

                            // matDst is the same Mat as the input, so the denoised result replaces
                            // it in place. The last two arguments are the template and search
                            // window sizes.
                            var matDst = col_nlmd;
                            OpenCvSharp.Cv2.FastNlMeansDenoisingColored(col_nlmd, matDst, Int_NLMh, Int_NLMh, 5, 13);

                            using var img_nlmd = matDst.ToBitmap();
                            // The result goes back through a GDI HBITMAP into a WPF BitmapSource
                            // before being added as the encoder's frame.
                            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)ToImageSource(img_nlmd)));
                            this.Cursor = Cursors.Arrow;
                            DoEvents();
                            Btn_pic.IsEnabled = true;
                        }
                        else
                        {
                            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)pic_image.Source));
                        }

                        // normal_shutter switches the media source back to Shutter.wav, replacing
                        // the loop sound started for the denoising path.
                        normal_shutter();
                        encoder.Save(fs);
                    }
                }
                catch
                {
                    // The cursor and button are reset here as well, because the failure may happen
                    // inside the denoising branch after they were changed.
                    this.Cursor = Cursors.Arrow;
                    Btn_pic.IsEnabled = true;
                    MessageBox.Show("Write Error !!\n" + filepath);
                }
            }
        }

        /// <summary>
        /// The button's red foreground is the recording state. Red means stop, any other colour
        /// means start.
        /// </summary>
        private void Btn_Rec_Click(object sender, RoutedEventArgs e)
        {
            if (Btn_Rec.Foreground == Brushes.Red)
            {
                L_RecTime.Visibility = L_RecTime_Copy.Visibility = Visibility.Hidden;
                _timer.Stop();
                Video.Close();
                Btn_Rec.Foreground = Btn_Rec_Copy.Foreground = Brushes.Blue;
                Btn_rotL.IsEnabled = Btn_rotL_Copy.IsEnabled =
                Btn_rotR.IsEnabled = Btn_rotR_Copy.IsEnabled = true;
                Tip_Record.Content = Tip_Record_Copy.Content = "Record";
                if (Flg_VideoSound)
                {
                    M_shutter.Source = new Uri("./Stop.wav", UriKind.Relative);
                    M_shutter.Stop();
                    M_shutter.Volume = 1;
                    M_shutter.Play();
                }
            }
            else
            {
                // The button turns red before the file is opened, so the click raised from the
                // catch below finds it red and runs the stop branch to undo the UI changes.
                Btn_Rec.Foreground = Btn_Rec_Copy.Foreground = Brushes.Red;
                Btn_rotL.IsEnabled = Btn_rotL_Copy.IsEnabled =
                Btn_rotR.IsEnabled = Btn_rotR_Copy.IsEnabled = false;
                string filepath = Str_VideoFolder + @"\" + Str_VideoName;
                if (Flg_Videoname_Auto)
                {
                    filepath = filepath + "_" + DateTime.Now.ToString("yyyyMMdd") + "_" + DateTime.Now.ToString("HHmmss");
                }
 
                // Quality 0 uses 6,000,000 bit/s, quality 1 uses 3,000,000, and any other value
                // uses 700,000.
                int bit_rate;
                switch (Int_VideoQuality)
                {
                    case 0:
                        bit_rate = 6000000;
                        break;
                    case 1:
                        bit_rate = 3000000;
                        break;
                    default:
                        bit_rate = 700000;
                        break;
                }
                try
                {
                    if (Int_VideoFormat == 0)//mp4
                    {
                        filepath += ".mp4";
                        // Rotations of 90 or 270 swap width and height, because the recorded
                        // frames are the rotated display image.
                        if ((p_angle == 0) || (p_angle == 180))
                        {
                            Video.Open(filepath, p_width, p_height, rec_fps, VideoCodec.Default, bit_rate);
                        }
                        else
                        {
                            Video.Open(filepath, p_height, p_width, rec_fps, VideoCodec.Default, bit_rate);
                        }

                    }
                    else//avi
                    {
                        filepath += ".avi";
                        // Quality 0 AVI uses the raw codec without a bit rate. Other AVI qualities
                        // use the default codec with the bit rate chosen above.
                        if (Int_VideoQuality == 0)
                        {
                            if ((p_angle == 0) || (p_angle == 180))
                            {
                                Video.Open(filepath, p_width, p_height, rec_fps, VideoCodec.Raw);
                            }
                            else
                            {
                                Video.Open(filepath, p_height, p_width, rec_fps, VideoCodec.Raw);
                            }

                        }
                        else
                        {
                            if ((p_angle == 0) || (p_angle == 180))
                            {
                                Video.Open(filepath, p_width, p_height, rec_fps, VideoCodec.Default, bit_rate);
                            }
                            else
                            {
                                Video.Open(filepath, p_height, p_width, rec_fps, VideoCodec.Default, bit_rate);
                            }
                        }
                    }
                }
                catch
                {
                    Btn_Rec.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));   //録画ボタンを戻す
                    MessageBox.Show("Write Error !!\n" + filepath);
                    return;
                }
                // Elapsed time and frame timestamps are measured from here. The copy label is
                // shown only when the header, and with it the main label, is hidden.
                _firstFrameTime = DateTime.Now;
                L_RecTime.Content = "";
                L_RecTime.Visibility = Visibility.Visible;
                if (Header.ActualHeight == 0) { L_RecTime_Copy.Visibility = Visibility.Visible; }
                Tip_Record.Content = Tip_Record_Copy.Content = "Stop";
                if (Flg_VideoSound)
                {
                    M_shutter.Source = new Uri("./Start.wav", UriKind.Relative);
                    M_shutter.Stop();
                    M_shutter.Volume = 1;
                    M_shutter.Play();
                }
                _timer.Start();
            }
        }

        private void Display_set()
        {
            this.Viewer.Topmost = Flg_Always;
            Header_onoff(Flg_Header);
            Footer_onoff(Flg_Footer);
        }

        /// <summary>
        /// Opens the modal settings dialog at the saved position if it fits on the virtual screen,
        /// then reapplies topmost and header/footer state once it closes.
        /// </summary>
        private void Btn_Setting_Click(object sender, RoutedEventArgs e)
        {
            var settingForm = new Setting();
            if (SettingLeft >= 0 &&
                SettingLeft + settingForm.Width < SystemParameters.VirtualScreenWidth)
                settingForm.Left = SettingLeft;
            if (SettingTop >= 0 &&
                SettingTop + settingForm.Height < SystemParameters.VirtualScreenHeight)
                settingForm.Top = SettingTop;
            settingForm.ShowDialog();
            Display_set();
        }

        private void Btn_hclose_Click(object sender, RoutedEventArgs e)
        {
            Header_onoff(false);
        }

        private void Btn_Plus_Click(object sender, RoutedEventArgs e)
        {
            Zoom_InOut(Min_Scale);
        }

        private void Btn_Minus_Click(object sender, RoutedEventArgs e)
        {
            Zoom_InOut(-Min_Scale);
        }

        /// <summary>
        /// Resets the view to unrotated, unflipped and 1:1, then sizes the window so the image area
        /// is p_width by p_height plus borders and the current header and footer heights.
        /// </summary>
        private void Home_job()
        {
            this.WindowState = WindowState.Normal;
            var matrix = ((System.Windows.Media.MatrixTransform)pic_image.RenderTransform).Matrix;
            matrix.M11 = matrix.M22 = 1;
            matrix.M12 = matrix.M21 = 0;
            matrix.OffsetX = matrix.OffsetY = 0;
            calc_stdofs(matrix.OffsetX, matrix.OffsetY);
            pic_image.RenderTransform = new System.Windows.Media.MatrixTransform(matrix);
            Viewer.Width = p_width + Viewer.BorderThickness.Left + Viewer.BorderThickness.Right;
            Viewer.Height = p_height + Header.ActualHeight + Footer.ActualHeight + Viewer.BorderThickness.Top + Viewer.BorderThickness.Bottom;
            p_angle = 0;
            p_xflip = p_yflip = 1;
            // Clearing the checks fires the Unchecked handlers, which with p_angle already 0 set
            // p_xflip and p_yflip to 1.
            Btn_FlipH.IsChecked = Btn_FlipV.IsChecked = false;

        }

        private void Btn_Home_Click(object sender, RoutedEventArgs e)
        {
            Home_job();

        }
        /// <summary>
        /// Rotates 90 degrees counter-clockwise through 270, 180, 90, 0. Draw_pic applies the angle
        /// on the next frame and uses Flg_rot and Flg_R to keep the same image point at the viewer
        /// centre.
        /// </summary>
        private void Btn_rotCCW_Click(object sender, RoutedEventArgs e)
        {
            if (Flg_rot) { return; }
            switch (p_angle)
            {
                case 0:
                    p_angle = 270;
                    break;
                case 90:
                    p_angle = 0;
                    break;
                case 180:
                    p_angle = 90;
                    break;
                case 270:
                    p_angle = 180;
                    break;
            }
            Flg_rot = true;
            Flg_R = false;
            flip_swap();

        }

        /// <summary>
        /// Clockwise counterpart of Btn_rotCCW_Click, cycling 0, 90, 180, 270.
        /// </summary>
        private void Btn_rotCW_Click(object sender, RoutedEventArgs e)
        {
            if (Flg_rot) { return; }
            switch (p_angle)
            {
                case 0:
                    p_angle = 90;
                    break;
                case 90:
                    p_angle = 180;
                    break;
                case 180:
                    p_angle = 270;
                    break;
                case 270:
                    p_angle = 0;
                    break;
            }
            Flg_rot = true;
            Flg_R = true;
            flip_swap();
        }

        /// <summary>
        /// After a quarter turn the screen's horizontal direction lies along the other image axis,
        /// so the two button states are swapped. Their handlers then run with the new p_angle. For
        /// example, with only horizontal flip checked at 0 degrees (p_xflip -1), turning to 90
        /// unchecks horizontal, which sets p_yflip to 1, and checks vertical, which keeps p_xflip
        /// at -1. The image flip is unchanged and the buttons now match the screen.
        /// </summary>
        private void flip_swap()
        {
            var h_sw = Btn_FlipH.IsChecked;
            Btn_FlipH.IsChecked = Btn_FlipV.IsChecked;
            Btn_FlipV.IsChecked = h_sw;
        }

        private void Btn_fclose_Click(object sender, RoutedEventArgs e)
        {
            Footer_onoff(false);
        }

        /// <summary>
        /// The flag is ignored; the menu row is always collapsed to zero height.
        /// </summary>
        private void Title_onoff(bool flg)
        {
            this.RowMenu.Height = new GridLength(0);
        }

        private void CheckHeader_Checked(object sender, RoutedEventArgs e)
        {
            Header_onoff(true);
        }

        private void CheckHeader_Unchecked(object sender, RoutedEventArgs e)
        {
            Header_onoff(false);
        }

        private void CheckFooter_Checked(object sender, RoutedEventArgs e)
        {
            Footer_onoff(true);
        }

        private void CheckFooter_Unchecked(object sender, RoutedEventArgs e)
        {
            Footer_onoff(false);
        }

        private void Btn_aprClose(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The horizontal flip button flips the image's x axis at 0/180 degrees and its y axis at
        /// 90/270, so it always mirrors left-right on screen. The vertical handlers below mirror
        /// this mapping.
        /// </summary>
        private void Btn_FlipH_Checked(object sender, RoutedEventArgs e)
        {
            if ((p_angle == 0) || (p_angle == 180))
            {
                p_xflip = -1;
            }
            else
            {
                p_yflip = -1;
            }
        }

        private void Btn_FlipH_Unchecked(object sender, RoutedEventArgs e)
        {
            if ((p_angle == 0) || (p_angle == 180))
            {
                p_xflip = 1;
            }
            else
            {
                p_yflip = 1;
            }
        }

        private void Btn_FlipV_Checked(object sender, RoutedEventArgs e)
        {
            if ((p_angle == 0) || (p_angle == 180))
            {
                p_yflip = -1;
            }
            else
            {
                p_xflip = -1;
            }
        }

        private void Btn_FlipV_Unchecked(object sender, RoutedEventArgs e)
        {
            if ((p_angle == 0) || (p_angle == 180))
            {
                p_yflip = 1;
            }
            else
            {
                p_xflip = 1;
            }
        }

        private void Btn_ZoomArea_Click(object sender, RoutedEventArgs e)
        {
            Is_Zoom = true;
            // Zeroes the previous selection so a click without a drag counts as no selection in
            // Area_Zoom.
            A_xw = A_yw = 0;    //前回の範囲を使わない
            Pic_Viewer.Cursor = Cursors.Cross;
        }

        /// <summary>
        /// Scales the image to fit inside the viewer and centres it along the spare axis. For
        /// example, in a 1000x1000 viewer a 1280x720 image fits by width: scale 1000/1280 =
        /// 0.78125, and OffsetY = 500 - 720*0.78125/2 = 218.75.
        /// </summary>
        private void Btn_FitWindow_Click(object sender, RoutedEventArgs e)
        {
            var matrix = ((System.Windows.Media.MatrixTransform)pic_image.RenderTransform).Matrix;
            if ((Pic_Viewer.ActualHeight / Pic_Viewer.ActualWidth) > (pic_image.ActualHeight / pic_image.ActualWidth))
            {
                matrix.M11 = matrix.M22 = Pic_Viewer.ActualWidth / pic_image.ActualWidth;
                matrix.OffsetX = 0;
                matrix.OffsetY = Pic_Viewer.ActualHeight / 2 - (pic_image.ActualHeight * matrix.M11) / 2;
            }
            else
            {
                matrix.M11 = matrix.M22 = Pic_Viewer.ActualHeight / pic_image.ActualHeight;
                matrix.OffsetY = 0;
                matrix.OffsetX = Pic_Viewer.ActualWidth / 2 - (pic_image.ActualWidth * matrix.M11) / 2;
            }
            calc_stdofs(matrix.OffsetX, matrix.OffsetY);
            pic_image.RenderTransform = new System.Windows.Media.MatrixTransform(matrix);
        }

        /// <summary>
        /// Resizes the window to the image's current on-screen size and resets the matrix scale to
        /// 1. For example, with M11 2, a displayed width of 640 and a 1280x720 frame, the
        /// magnification is 1.0, w = 1280 and h = 720, and M11 becomes 2/(1280/640) = 1.
        /// </summary>
        private void Btn_FitImage_Click(object sender, RoutedEventArgs e)
        {
            var matrix = ((System.Windows.Media.MatrixTransform)pic_image.RenderTransform).Matrix;
            double w, h;
            double scale;

            switch (p_angle)
            {
                case 0:
                case 180:
                    scale = matrix.M11 * pic_image.ActualWidth / p_width;
                    w = Math.Abs((p_width) * scale);
                    h = Math.Abs((p_height) * scale);
                    break;
                default:
                    scale = matrix.M11 * pic_image.ActualWidth / p_height;
                    w = Math.Abs((p_height) * scale);
                    h = Math.Abs((p_width) * scale);
                    break;
            }
            scale = matrix.M11 / (w / pic_image.ActualWidth);
            matrix.M11 = matrix.M22 = scale;
            Viewer.Width = w + Viewer.BorderThickness.Right + Viewer.BorderThickness.Left;
            Viewer.Height = h + Header.ActualHeight + Footer.ActualHeight + Viewer.BorderThickness.Top + Viewer.BorderThickness.Bottom;
            matrix.OffsetX = matrix.OffsetY = 0;
            calc_stdofs(matrix.OffsetX, matrix.OffsetY);
            pic_image.RenderTransform = new System.Windows.Media.MatrixTransform(matrix);

        }

        /// <summary>
        /// Settings are saved when the window closes.
        /// </summary>
        private void Viewer_Closed(object sender, EventArgs e)
        {
            Write_setting();
        }

        /// <summary>
        /// Fills Cam_list from MtuGetDevice's comma-separated device names. A negative return means
        /// no device, which is reported to the user.
        /// </summary>
        private bool Get_CameraInfo()
        {
            String limit;
            StringBuilder sb = new StringBuilder(256);

            if (Mtu.MtuGetDevice(sb, sb.Capacity) < 0)
            {
                MessageBox.Show("Not Found Camera Device.");
                return (false);
            }
            else
            {
                limit = sb.ToString();
                Cam_list = limit.Split(',');
                return (true);
            }
        }
        /// <summary>
        /// Parses MtuGetFormat's comma-separated text into mtu_fmt and builds Cam_size. Returns
        /// false without touching mtu_fmt when the call fails.
        /// </summary>
        static public bool Get_CameraSize()
        {
            int i;
            string limit;
            int form, flg;
            StringBuilder sb = new StringBuilder(512);

            if (Mtu.MtuGetFormat(camera_id, sb, sb.Capacity) == false)
            {
                return (false);
            }

            // Clears every slot so entries left from an earlier camera cannot survive.
            for (i = 0; i < mtu_format_max; i++)
            {
                mtu_fmt[i].width = 0;
                mtu_fmt[i].height = 0;
                mtu_fmt[i].fps = 0;
                mtu_fmt[i].subtype = null;
            }

            limit = sb.ToString();
            String[] parseStr = limit.Split(',');               //カンマ区切りで分割
            form = 0;
            flg = 0;
            // Tokens come in groups of five: an ignored first field, then width, height, fps and
            // subtype. flg tracks the position within the group, and fps is parsed with the
            // invariant culture so a value such as 29.97 reads the same under any locale.
            foreach (String s in parseStr)
            {
                if (flg == 0)
                {
                    flg++;
                }
                else if (flg == 1)
                {
                    mtu_fmt[form].width = Convert.ToInt32(s);
                    flg++;
                }
                else if (flg == 2)
                {
                    mtu_fmt[form].height = Convert.ToInt32(s);
                    flg++;
                }
                else if (flg == 3)
                {
                    mtu_fmt[form].fps = Convert.ToDouble(s, CultureInfo.InvariantCulture);
                    flg++;
                }
                else if (flg == 4)
                {
                    // A format is kept only if it has at most 1280*720 pixels, since the fixed
                    // buffers are sized for that, and its subtype is YUY2 or RGB32. A rejected
                    // group is overwritten in the same slot by the next one. For example,
                    // "a,1920,1080,30,YUY2,b,1280,720,30,YUY2" rejects 1920x1080 (2,073,600
                    // pixels) and stores 1280x720 in slot 0.
                    if ((mtu_fmt[form].width * mtu_fmt[form].height) <= (1280 * 720))
                    {
                        mtu_fmt[form].subtype = s.ToCharArray();
                        string subtype_str = new String(mtu_fmt[form].subtype);
                        if (subtype_str.Equals("YUY2") || subtype_str.Equals("RGB32"))
                        {
                            mtu_fmt_max = form + 1;
                            form = form + 1;
                        }
                    }
                    flg = 0;
                    // Stops once every slot of mtu_fmt has been accepted.
                    if (form >= mtu_format_max) { break; }
                }
            }

            // Builds Cam_size as "WxH" strings for the accepted formats, starting with slot 0.
            limit = mtu_fmt[0].width.ToString() + "x" + mtu_fmt[0].height.ToString();
            for (i = 1; i < mtu_fmt_max; i++)
            {
                limit = limit + "," + mtu_fmt[i].width.ToString() + "x" + mtu_fmt[i].height.ToString();
            }
            Cam_size = limit.Split(',');

            return (true);
        }

        /// <summary>
        /// Chooses a device, opens it in the saved format and, for MTU/MTU2 devices, loads model
        /// defaults if the model changed and pushes all camera settings. On failure it closes the
        /// window or disables capture.
        /// </summary>
        private void Open_camera()
        {
            int i;
            StringBuilder sb;

            if (!Get_CameraInfo())//カメラ情報取得。リストにカメラ名が登録されて戻ってくる。
            {
                Close();            //カメラがなかったら終了
                return;
            }
            IsMtu_camera = -1;
            // First pass: prefers an MTU or MTU2 entry whose name equals the saved Str_Camname.
            for (i = 0; i < Cam_list.Length; i++)//Mtuデバイスを探す
            {
                camera_id = i;
                if (Cam_list[i] == "MTU")
                {
                    if(Cam_list[i] == Str_Camname)
                    {
                        IsMtu_camera = 1;
                        break;
                    }
                }
                if (Cam_list[i] == "MTU2")
                {
                    if(Cam_list[i] == Str_Camname)
                    {

                        IsMtu_camera = 2;
                        break;
                    }
                }
            }

            if(IsMtu_camera == -1)
            {
                // Second pass: takes the first MTU or MTU2 entry. If neither pass matches,
                // IsMtu_camera stays -1 and camera_id is left at the last list index. For example,
                // with ["USB Cam","MTU2"] and a saved name of "MTU", the first pass fails and this
                // pass selects index 1 as MTU2.
                for (i = 0; i < Cam_list.Length; i++)//Mtuが見つからなければ、デバイスの一覧からMtuを探す
                {
                    camera_id = i;
                    if (Cam_list[i] == "MTU")
                    {
                        IsMtu_camera = 1;
                        break;
                    }
                    if (Cam_list[i] == "MTU2")
                    {
                        IsMtu_camera = 2;
                        break;
                    }
                }
            }

            Get_CameraSize();   //カメラ番号からカメラの解像度一覧取得.

            // An out-of-range saved size index lands on a cleared slot with width 0, so the first
            // format is used instead.
            if (mtu_fmt[Int_Size].width == 0)
            {
                Int_Size = 0;
            }
            sb = new StringBuilder(256);
            sb.Append(mtu_fmt[Int_Size].subtype);

            p_width = mtu_fmt[Int_Size].width;
            p_height = mtu_fmt[Int_Size].height;
            if (Mtu.MtuOpen(camera_id, mtu_fmt[Int_Size].width, mtu_fmt[Int_Size].height, mtu_fmt[Int_Size].fps, sb) == -1)
            {
                //カメラ一覧からindex番号で選んだカメラをstreamで開く
                MessageBox.Show("Camera Open Error");
                // Proc keeps running but only sleeps while IsCapture is false.
                IsCapture = false;  //開けなかったカメラからは取り込まない
                return;
            }

            if (IsMtu_camera > 0)
            {
                bool flg;
                UInt32 serial_no = 0;

                flg = Mtu.MtuGetSerialNo(camera_id, ref serial_no);
                // Only sizes 0 to 2 have their own shading pair. Other sizes keep the current
                // Alpha and Beta.
                switch (Int_Size)
                {
                    case 0:
                        Alpha = Alpha1;
                        Beta = Beta1;
                        break;
                    case 1:
                        Alpha = Alpha2;
                        Beta = Beta2;
                        break;
                    case 2:
                        Alpha = Alpha3;
                        Beta = Beta3;
                        break;
                }
                if (flg)
                {
                    Ser_No = serial_no.ToString("x");
                }
                else
                {
                    Ser_No = " Error";
                }

                // When the detected model differs from the saved name, every camera setting is
                // reset to that model's defaults and the name is updated, so the saved values are
                // not applied to the other model.
                switch(IsMtu_camera)
                {
                    case 1:
                        {
                            if (Str_Camname != "MTU")
                            {
                                Int_LED = Mtu.led_default;
                                Int_Gain = Def_Gain;
                                Int_Shutter = Def_Shutter;
                                gain_R = Def_gainR;
                                gain_GR = Def_gainGR;
                                gain_GB = Def_gainGB;
                                gain_B = Def_gainB;
                                Flg_Shading = Def_Shading;
                                Flg_Defect = Def_Defect;
                                Str_Camname = "MTU";
                            }
                            break;
                        }
                    case 2:
                        {
                            if (Str_Camname != "MTU2")
                            {
                                Int_LED = Mtu.led_default;
                                Int_Gain = Def2_Gain;
                                Int_Shutter = Def2_Shutter;
                                gain_R = Def2_gainR;
                                gain_GR = Def2_gainGR;
                                gain_GB = Def2_gainGB;
                                gain_B = Def2_gainB;
                                Flg_Shading = Def2_Shading;
                                Flg_Defect = Def2_Defect;
                                Str_Camname = "MTU2";
                            }
                            break;
                        }
                }

                // Settings are pushed in this fixed order: exposure, LED, gain, shutter, digital
                // gains, defect correction, shading.
                Mtu.MtuSetExposure(camera_id, -6);
                Led_set();
                Mtu.MtuSetGain(camera_id, Int_Gain);
                Shutter_set();
                Mtu.MtuSetDigitalGain(camera_id, gain_GR, gain_R, gain_B, gain_GB);
                Defect_set();
                Shading_set();
            }

        }

        /// <summary>
        /// Capture loop that runs for the lifetime of the process on a thread-pool task. It hands
        /// each finished frame to Draw_pic with Dispatcher.Invoke, which waits for the UI thread to
        /// finish Draw_pic before the next frame overwrites rgb_buf.
        /// </summary>
        private void Proc()
        {
            Action action1 = Draw_pic;

            while (true)
            {
                if (!IsCapture)//キャプチャを停止した場合
                {
                    Thread.Sleep(200);//待機
                    continue;
                }
                if (IsMtu_camera > 0)
                {
                    if (Mtu.MtuReceiveImage(camera_id, raw_buf) == true)
                    {
                        // A new UInt16 array is made for each frame, and the byte buffer is copied
                        // into it so each pixel is read as one 16-bit sample.
                        UInt16[] raw_dbuf = new UInt16[1280 * 720];
                        Buffer.BlockCopy(raw_buf, 0, raw_dbuf, 0, 1280 * 720 * 2);
 
                        RawToRGB(p_width, p_height, raw_dbuf, ref rgb_buf);
                        if (Flg_New_Shading)
                        {
                            // The gain table is rebuilt only when Alpha or Beta has changed, using
                            // the current frame size.
                            if ((old_beta != Beta)||(old_alpha != Alpha))
                            {
                                Shade_Para(p_width, p_height);
                                old_beta = Beta;
                                old_alpha = Alpha;

                            }
                            // Channels 0, 1 and 2 of each 4-byte pixel are scaled into the double
                            // arrays; the fourth byte is not touched.
                            for (int i = 0; i < p_height * p_width; i++)
                            {
                                g_dbl[i] = rgb_buf[i * 4] * shade_1280[i];
                                b_dbl[i] = rgb_buf[i * 4 + 1] * shade_1280[i];
                                r_dbl[i] = rgb_buf[i * 4 + 2] * shade_1280[i];
                            }
                            if (Flg_Gamma)
                            {
                                if(old_gamma != Gamma)
                                {
                                    Gamma_Para();
                                    old_gamma = Gamma;

                                }
                                // Values at or above 255 are sent to g_Tbl[255] so the table index
                                // stays in range. For example, 200 with a gain of 1.3 gives 260
                                // and uses entry 255, while 100 with a gain of 1.2 gives 120 and
                                // uses g_Tbl[120].
                                for (int i = 0; i < p_height * p_width; i++)
                                {
                                    if (g_dbl[i] < 255) {
                                         rgb_buf[i * 4] = g_Tbl[(int)g_dbl[i]];
                                    }
                                    else { rgb_buf[i * 4]= g_Tbl[255]; }
                                    if (b_dbl[i] < 255) {
                                        rgb_buf[i * 4 + 1] = g_Tbl[(int)b_dbl[i]]; }
                                    else { rgb_buf[i * 4 + 1] = g_Tbl[255]; }
                                    if (r_dbl[i] < 255) {
                                        rgb_buf[i * 4 + 2] = g_Tbl[(int)r_dbl[i]]; }
                                    else { rgb_buf[i * 4 + 2] = g_Tbl[255]; }
                                }
                            }
                            else
                            {
                                for (int i = 0; i < p_height * p_width; i++)
                                {
                                    // Without gamma, the same clamp applies and smaller values are
                                    // truncated to bytes.
                                    if (g_dbl[i] < 255) { rgb_buf[i * 4] = (byte)g_dbl[i]; }
                                    else { rgb_buf[i * 4] = 255; }
                                    if (b_dbl[i] < 255) { rgb_buf[i * 4 + 1] = (byte)b_dbl[i]; }
                                    else { rgb_buf[i * 4 + 1] = 255; }
                                    if (r_dbl[i] < 255) { rgb_buf[i * 4 + 2] = (byte)r_dbl[i]; }
                                    else { rgb_buf[i * 4 + 2] = 255; }
                                } 
                            }
                        }
                        else
                        {          
                            if (Flg_Gamma)
                            {
                                if (old_gamma != Gamma)
                                {
                                    Gamma_Para();
                                    old_gamma = Gamma;
                                }
                                // Without radial gain, the bytes index the table directly, since
                                // they are already 0..255.
                                for (int i = 0; i < p_height * p_width; i++)
                                {
                                    rgb_buf[i * 4] = g_Tbl[rgb_buf[i * 4]];
                                    rgb_buf[i * 4 + 1] = g_Tbl[rgb_buf[i * 4 + 1]];
                                    rgb_buf[i * 4 + 2] = g_Tbl[rgb_buf[i * 4 + 2]];
                                }
                            }
 
                        }
                        // RawToRGB does not write the outer rows or columns, so they are blacked
                        // out here. Each cleared 8-byte span covers the last pixel of row i-1 and
                        // the first pixel of row i.
                        Array.Clear(rgb_buf, 0, p_width * 4);//１行黒く塗りつぶし
                        Array.Clear(rgb_buf, (p_width * (p_height - 1) * 4), p_width * 4);//最終行黒く塗りつぶし
                        for (int i = 1; i < p_height; i++)
                        {
                            Array.Clear(rgb_buf, (i * p_width * 4) - 4, 8);//行端を黒く塗りつぶし
                        }

                        this.Dispatcher.Invoke(action1);
                    }
                }
                else
                {
                    // Non-MTU cameras deliver YUY2 or RGB32 frames, converted or copied into
                    // rgb_buf according to the subtype of the selected format.
                    int buf_size = Mtu.MtuGetBufferSize(camera_id);
                    if (raw_buf.Length < buf_size) raw_buf = new byte[buf_size];   //RGB32は1画素4バイト
                    string subtype_str = new String(mtu_fmt[Int_Size].subtype);
                    Mtu.MtuReceiveImage(camera_id, raw_buf);
                    if (subtype_str.Equals("YUY2"))
                    {
                        Yuy2To8RGB(p_width, p_height, raw_buf, ref rgb_buf);
                    }
                    else if (subtype_str.Equals("RGB32"))
                    {
                        Buffer.BlockCopy(raw_buf, 0, rgb_buf, 0, buf_size);
                    }
                    else
                    {
                        // A frame in any other subtype is skipped, and the loop reads again at
                        // once.
                        continue;
                    }
                    this.Dispatcher.Invoke(action1);
                }
            }
        }
        /// <summary>
        /// Draws a 2x2 red square at the centre of the viewer. Each click adds another shape.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)   //画面中央に＋を表示する。
        {
            double W1 = Pic_Viewer.ActualWidth / 2;
            double H1 = Pic_Viewer.ActualHeight / 2;
            Path p1 = new Path();
            p1.Stroke = Brushes.Red;
            p1.StrokeThickness = 1;
            RectangleGeometry rg1 = new RectangleGeometry();
            rg1.Rect = new Rect((W1 - 1), (H1 - 1), 2, 2);
            p1.Data = rg1;
            Pic_Viewer.Children.Add(p1);

            DoEvents();
        }

        /// <summary>
        /// Builds the displayed bitmap from rgb_buf, applies the flip and then the rotation, and
        /// updates the once-per-second info line. After a rotation it rescales and re-offsets the
        /// view so the image point that was at the viewer centre stays there at the same
        /// magnification.
        /// </summary>
        private void Draw_pic()
        {
            double ofsx = 0;
            double ofsy = 0;
            double scale = 0;
            if (Flg_rot)
            {
                var matrix = ((System.Windows.Media.MatrixTransform)pic_image.RenderTransform).Matrix;
                // Converts the viewer centre into the image's local coordinates and then into
                // source pixels. p_angle already holds the new angle while ActualWidth still
                // reflects the old orientation, which is why the 0/180 case divides by p_height.
                ofsx = (Pic_Viewer.ActualWidth / 2);
                ofsy = (Pic_Viewer.ActualHeight / 2);
                ofsx -= matrix.OffsetX;
                ofsy -= matrix.OffsetY;
                ofsx /= matrix.M11;
                ofsy /= matrix.M11;
                switch (p_angle)
                {
                    case 0:
                    case 180:
                        scale = pic_image.ActualWidth / p_height;
                        break;
                    default:
                        scale = pic_image.ActualWidth / p_width;
                        break;
                }
                ofsx /= scale;
                ofsy /= scale;
                // This now holds the absolute display magnification, carried over to the rotated
                // view.
                scale *= matrix.M11;

            }
            var bitMap = new TransformedBitmap();
            bitMap.BeginInit();
           
            // Bgr32 reads each 4-byte group in rgb_buf as blue, green, red and an unused byte,
            // with a stride of p_width*4.
            bitMap.Source = BitmapSource.Create(p_width, p_height, 96, 96, System.Windows.Media.PixelFormats.Bgr32, null, rgb_buf, p_width * 4);
            var tranGroup = new TransformGroup();

            // The flip is applied before the rotation, so the flips act on the unrotated image
            // axes.
            tranGroup.Children.Add(new ScaleTransform(p_xflip, p_yflip, 0, 0));
            tranGroup.Children.Add(new RotateTransform(p_angle));
            bitMap.Transform = tranGroup;
            bitMap.EndInit();
            pic_image.Source = bitMap;

            if (Flg_rot)
            {
                // DoEvents lets layout run so ActualWidth reflects the new orientation before
                // base_scale is computed.
                DoEvents();
                var matrix = ((System.Windows.Media.MatrixTransform)pic_image.RenderTransform).Matrix;
                double base_scale;                

                switch (p_angle)
                {
                    case 0:
                    case 180:
                        base_scale = pic_image.ActualWidth / p_width;
                        // A quarter turn mirrors one coordinate about its extent, which one
                        // depending on direction, and the two coordinates swap roles when placed
                        // below, so OffsetX uses ofsy and OffsetY uses ofsx.
                        if (Flg_R)
                        {
                            ofsy = p_width - ofsy;
                        }
                        else
                        {
                            ofsx = p_height - ofsx;
                        }
                        break;
                    default:
                        base_scale = pic_image.ActualWidth / p_height;
                        if (Flg_R)
                        {
                            ofsy = p_height - ofsy;
                        }
                        else
                        {
                            ofsx = p_width - ofsx;
                        }
                        break;
                }
                // Dividing by the new base scale keeps the displayed magnification the same as
                // before the turn.
                matrix.M11 = matrix.M22 = scale / base_scale;
                matrix.OffsetX = (Pic_Viewer.ActualWidth / 2) - ofsy * matrix.M11 * base_scale;
                matrix.OffsetY = (Pic_Viewer.ActualHeight / 2) - ofsx * matrix.M11 * base_scale;
                calc_stdofs(matrix.OffsetX, matrix.OffsetY);
                pic_image.RenderTransform = new System.Windows.Media.MatrixTransform(matrix);
                Flg_rot = false;
            }

            nfps++;
            // Once at least 1000 ms have passed, nfps holds the frames drawn in that window and
            // the info text is rebuilt.
            if ((ntime.Elapsed.TotalMilliseconds - nts.TotalMilliseconds) >= 1000)
            {
                if (Flg_info)
                {
                    L_Info.Visibility = Visibility.Visible;
                    string array = "";
                    if (Flg_SN)
                    {
                        if (IsMtu_camera > 0)
                        {
                            array = array + Cam_list[camera_id] + "#" + Ser_No + "  ";
                        }
                        else
                        {
                            array = array + Cam_list[camera_id] + "  ";
                        }
                    }
                    if (Flg_FrameRate)
                    {
                        array = array + nfps.ToString() + " fps  ";
                    }
                    if (Flg_Mag)
                    {
                        double num;
                        switch (p_angle)
                        {
                            case 0:
                            case 180:
                                num = pic_image.ActualWidth / p_width;
                                break;
                            default:
                                num = pic_image.ActualWidth / p_height;
                                break;
                        }
                        var matrix = ((System.Windows.Media.MatrixTransform)pic_image.RenderTransform).Matrix;
                        num *= matrix.M11;
                        // Shown as a whole percentage; for example, a magnification of 1.5 appears
                        // as 150 %.
                        array = array + num.ToString("P0") + "  ";
                    }
                    if (Flg_Date)
                    {
                        array = array + DateTime.Now.ToShortDateString() + "  ";
                    }
                    if (Flg_Time)
                    {
                        array = array + DateTime.Now.ToLongTimeString() + " ";
                    }
                    if (Flg_String)
                    {
                        array += Str_Info;
                    }
                    L_Info.Content = array;
                }
                else
                {
                    L_Info.Visibility = Visibility.Collapsed;
                }
                nts = ntime.Elapsed;
                Now_fps = nfps;
                nfps = 0;
            }
        }

        /// <summary>
        /// Converts a GDI+ bitmap to a WPF ImageSource through a temporary HBITMAP, which is
        /// deleted in the finally block whether or not the conversion throws.
        /// </summary>
        public static System.Windows.Media.ImageSource ToImageSource(System.Drawing.Bitmap bmp)
        {
            IntPtr ip = bmp.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    ip,
                    IntPtr.Zero,
                    System.Windows.Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(ip);
            }
        }

        /// <summary>
        /// Copies a BitmapSource's pixels into unmanaged memory and builds a GDI+ bitmap on that
        /// buffer as 32bpp RGB. It then copies that bitmap into one that owns its own pixels, so
        /// the buffer can be freed before returning. The caller must dispose the result.
        /// </summary>
        public static System.Drawing.Bitmap BitmapSourceToBitmap(BitmapSource bitmapSource)
        {
            //幅・高さ
            int width = bitmapSource.PixelWidth;
            int height = bitmapSource.PixelHeight;

            //画素形式
            System.Drawing.Imaging.PixelFormat pixelformat = System.Drawing.Imaging.PixelFormat.Format32bppRgb;

            //-----------------------------------------------
            //BitmapSourceからBitmapにコピー
            //-----------------------------------------------

            //BitmapSourceのストライド
            int bs_stlide = width * ((bitmapSource.Format.BitsPerPixel + 7) / 8);

            //確保するサイズ
            int allocSize = height * bs_stlide;

            //メモリ確保
            IntPtr pBuffer = IntPtr.Zero;

            Bitmap bitmap = null;
            try
            {
                //メモリ確保
                pBuffer = Marshal.AllocCoTaskMem(allocSize);

                //BitmapSourceからメモリにコピー
                bitmapSource.CopyPixels(new System.Windows.Int32Rect(0, 0, width, height), pBuffer, allocSize, bs_stlide);

                //Bitmapの作成
                using (var tmp = new Bitmap(width, height, bs_stlide, pixelformat, pBuffer))
                {
                    // The temporary bitmap only points at pBuffer, which is freed in the finally
                    // block, so this independent copy is the one returned.
                    bitmap = new Bitmap(tmp);
                }

            }
            finally
            {
                //メモリを解放
                if (pBuffer != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(pBuffer);
            }

            //呼び出し元でDisposeしてもらう
            return bitmap;
        }

        /// <summary>
        /// Fills dst with grey 4-byte pixels, each taking one raw sample, the one at the output
        /// pixel's own row and column, shifted right by 2. Like RawToRGB, it skips the outer rows
        /// and columns.
        /// </summary>
        public unsafe void RawToGray(int width, int height, UInt16[] raw, ref byte[] dst)
        {
            fixed (byte* p = &dst[0])//dstの配列の先頭をポインタ変数p に割り当て
            fixed (UInt16* praw = &raw[0])
            {
                UInt16* pR;
                UInt16* pGr;
                UInt16* pB;
                UInt16* pGb;

                byte* p2;

                int m, n;
                p2 = p + (width * 4);

                for (m = 1; m < (height - 1); m++)
                {
                    pR = praw + (m - 1) * width;
                    pGr = pR + 1;       //R画素の右
                    pB = pR + width;    //R画素の下
                    pGb = pB + 1;       //R画素の右下
                    p2 += 4;//行端スキップ
                    for (n = 1; n < (width - 1); n++)
                    {
                        *p2 =
                            p2[1] =
                            p2[2] = (byte)(*pGb >> 2);
                        p2[3] = 0;
                        p2 += 4;
                        pR++;
                        pGr++;
                        pB++;
                        pGb++;
                    }
                    p2 += 4;//行端スキップ
                }


            }
        }

        /// <summary>
        /// Shows or hides the header row only if its state actually changes. It moves the window
        /// top by 60 and changes the height by 60 so the image area stays where it is on screen.
        /// </summary>
        private void Header_onoff(bool flg)
        {
            if (flg)
            {
                if (RowHeader.Height == new GridLength(0))
                {
                    RowHeader.Height = new GridLength(1, GridUnitType.Star);
                    Viewer.Top -= 60;
                    Viewer.Height += 60;
                    Btn_Close_Copy.Visibility =
                    Btn_Min_Copy.Visibility =
                    Btn_Max_Copy.Visibility =
                    Btn_pic_Copy.Visibility =
                    Btn_Rec_Copy.Visibility =
                    Btn_Setting_Copy.Visibility = Visibility.Hidden;

                }
            }
            else
            {
                if (RowHeader.Height != new GridLength(0))
                {
                    RowHeader.Height = new GridLength(0);
                    Viewer.Top += 60;
                    Viewer.Height -= 60;
                }
            }

        }

        /// <summary>
        /// Footer counterpart of Header_onoff. The footer sits below the image, so only the height
        /// changes.
        /// </summary>
        private void Footer_onoff(bool flg)
        {
            if (flg)
            {
                if (RowFooter.Height == new GridLength(0))
                {
                    RowFooter.Height = new GridLength(1, GridUnitType.Star);
                    Viewer.Height += 60;
                }
            }
            else
            {
                if (RowFooter.Height != new GridLength(0))
                {
                    RowFooter.Height = new GridLength(0);
                    Viewer.Height -= 60;
                }
            }

        }

        /// <summary>
        /// Button zoom steps the displayed magnification by scale_ofs but changes only the scale,
        /// keeping the offsets, so it zooms about the image's top-left. For example, at 100 % with
        /// M11 1, +0.1 gives M11 1.1. The result is clamped to min_scale.
        /// </summary>
        private void Zoom_InOut(double scale_ofs)
        {
            double min_scale;
            double newscale;

            var matrix = ((System.Windows.Media.MatrixTransform)pic_image.RenderTransform).Matrix;
            if ((p_angle == 0) || (p_angle == 180))
            {
                min_scale = Min_Scale * Convert.ToDouble(p_width) / 1280;
                newscale = pic_image.ActualWidth / p_width;
            }
            else
            {
                min_scale = Min_Scale * Convert.ToDouble(p_width) / 720;
                newscale = pic_image.ActualWidth / p_height;
            }
            newscale *= matrix.M11;

            newscale = matrix.M11 * (newscale + scale_ofs) / newscale;
            if (newscale < min_scale)
            {
                newscale = min_scale;
            }

            matrix.M11 = newscale;
            matrix.M22 = matrix.M11;
            calc_stdofs(matrix.OffsetX, matrix.OffsetY);
            pic_image.RenderTransform = new System.Windows.Media.MatrixTransform(matrix);
        }

        /// <summary>
        /// Demosaics the raw frame into dst. Output pixel (m, n) is built from the 2x2 raw block at
        /// rows m-1..m and columns n-1..n. The parity of m and n decides which corner feeds blue
        /// and which feeds red, and green is the average of the other two, diagonal, corners.
        /// </summary>
        public unsafe void RawToRGB(int width, int height, UInt16[] raw, ref byte[] dst)
        {
            fixed (byte* p = &dst[0])//dstの配列の先頭をポインタ変数p に割り当て
            fixed (UInt16* praw = &raw[0])
            {
                UInt16* pR;
                UInt16* pGr;
                UInt16* pB;
                UInt16* pGb;

                byte* p2;

                int m, n;
                p2 = p + (width * 4);

                for (m = 1; m < (height - 1); m++)
                {
                    pR = praw + (m - 1) * width;
                    pGr = pR + 1;       //R画素の右
                    pB = pR + width;    //R画素の下
                    pGb = pB + 1;       //R画素の右下
                    p2 += 4;//行端スキップ
                    for (n = 1; n < (width - 1); n++)
                    {
                        // The four parity cases cover every pixel. Each places the diagonal pair
                        // in green and assigns the other two corners to blue and red so the
                        // colours stay aligned as the block slides.
                        if (((m & 1) == 0) && ((n & 1) == 1))
                        {
                            //R
                            *p2 = (byte)(*pGr >> 2);
                            // Shifting right by 3 averages the two green samples and scales them
                            // by the same factor of 4 used for the other channels. The byte cast
                            // keeps only the low 8 bits of the result.
                            p2[1] = (byte)((*pR + *pGb) >> 3);
                            p2[2] = (byte)(*pB >> 2);
                        }
                        else if (((m & 1) == 0) && ((n & 1) == 0))
                        {
                            //Gr
                            *p2 = (byte)(*pR >> 2);
                            p2[1] = (byte)((*pB + *pGr) >> 3);
                            p2[2] = (byte)(*pGb >> 2);
                        }
                        else if (((m & 1) == 1) && ((n & 1) == 1))
                        {
                            //B
                            *p2 = (byte)(*pGb >> 2);
                            p2[1] = (byte)((*pB + *pGr) >> 3);
                            p2[2] = (byte)(*pR >> 2);
                        }
                        else if (((m & 1) == 1) && ((n & 1) == 0))
                        {
                            //Gb
                            *p2 = (byte)(*pB >> 2);
                            p2[1] = (byte)((*pR + *pGb) >> 3);
                            p2[2] = (byte)(*pGr >> 2);
                        }
                        // The fourth byte is zeroed; Bgr32 ignores it.
                        p2[3] = 0;
                        p2 += 4;
                        pR++;
                        pGr++;
                        pB++;
                        pGb++;
                    }
                    p2 += 4;//行端スキップ
                }


            }
        }

        /// <summary>
        /// Converts packed YUY2 into 4-byte BGR pixels. Each 4 source bytes (Y0, U, Y1, V) give two
        /// adjacent pixels that share U and V, so the width is processed in steps of 2.
        /// </summary>
        public void Yuy2To8RGB(int width, int height, byte[] src, ref byte[] dst)
        {
            int i, j, index;
            int y0, y1;
            int u, v;
            int src_index = 0;
            //BGRA配列で出力する
            for (i = 0; i < height; i++)
            {
                for (j = 0; j < width; j += 2)
                {
                    y0 = src[src_index + 0] - 16;
                    u = src[src_index + 1] - 128;
                    v = src[src_index + 3] - 128;
                    y1 = src[src_index + 2] - 16;

                    index = i * width * 4 + j * 4;
                    // Integer coefficients scaled by 256, with +128 for rounding before the shift
                    // by 8, and each result clamped to 0..255. For example, Y = 235 with U = V =
                    // 128 gives (298*219 + 128) >> 8 = 255 on every channel, and Y = 16 gives 0.
                    dst[index + 0] = Convert.ToByte(Bclip((298 * y0 + 516 * u + 128) >> 8));                         //Blue
                    dst[index + 1] = Convert.ToByte(Bclip((298 * y0 - 100 * u - 208 * v + 128) >> 8));              //Green
                    dst[index + 2] = Convert.ToByte(Bclip((298 * y0 + 409 * v + 128) >> 8));                          //Red

                    dst[index + 4] = Convert.ToByte(Bclip((298 * y1 + 516 * u + 128) >> 8));
                    dst[index + 5] = Convert.ToByte(Bclip((298 * y1 - 100 * u - 208 * v + 128) >> 8));
                    dst[index + 6] = Convert.ToByte(Bclip((298 * y1 + 409 * v + 128) >> 8));

                    src_index = src_index + 4;
                }
            }
        }

        private void Btn_Min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles maximized state and updates the tooltip text and width to match.
        /// </summary>
        private void Btn_Mmax_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
                Tip_Max.Content = Tip_Max_Copy.Content = "Maximize";
                Tip_Max.Width = Tip_Max_Copy.Width = 70;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
                Tip_Max.Content = Tip_Max_Copy.Content = "Restore";
                Tip_Max.Width = Tip_Max_Copy.Width = 62;
            }
        }

        private void G_MenuBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Clamps a converted colour value to 0..255 so Convert.ToByte cannot throw.
        /// </summary>
        private int Bclip(int x)
        {
            if (x < 0)
            {
                x = 0;
            }
            else if (x > 255)
            {
                x = 255;
            }
            return x;
        }

        /// <summary>
        /// Sends 1 or 0 to the camera's pixel-defect setting according to Flg_Defect.
        /// </summary>
        public static bool Defect_set()
        {
            if (Flg_Defect)
            {
                Mtu.MtuSetPixelDefectOnOff(camera_id, 1);
            }
            else
            {
                Mtu.MtuSetPixelDefectOnOff(camera_id, 0);
            }
            return true;
        }

        /// <summary>
        /// Sends 0 to the camera's shading setting whatever Flg_Shading holds. Software shading in
        /// Proc is controlled by Flg_New_Shading.
        /// </summary>
        public static bool Shading_set()
        {
            Mtu.MtuSetShadingCorrectionOnOff(camera_id, 0);
            return true;
        }

        /// <summary>
        /// Clamps Int_LED into the camera's LED range, storing the clamped value back, then sends
        /// it.
        /// </summary>
        public static bool Led_set()
        {
            if(Int_LED < Mtu.led_min) { Int_LED = Mtu.led_min; }
            if(Int_LED > Mtu.led_max) { Int_LED = Mtu.led_max; }
            Mtu.MtuSetLed(camera_id, Int_LED);
            return true;
        }

        /// <summary>
        /// Maps shutter index 1 to 20 to the device value sent with MtuSetShutter. Any other index
        /// sends the same value as index 11.
        /// </summary>
        public static bool Shutter_set()
        {
            UInt16 shut_val;
            switch (Int_Shutter)
            {
                case 20:
                    shut_val = 45000;
                    break;
                case 19:
                    shut_val = 22500;
                    break;
                case 18:
                    shut_val = 11250;
                    break;
                case 17:
                    shut_val = 8437;
                    break;
                case 16:
                    shut_val = 5625;
                    break;
                case 15:
                    shut_val = 4218;
                    break;
                case 14:
                    shut_val = 2812;
                    break;
                case 13:
                    shut_val = 2109;
                    break;
                case 12:
                    shut_val = 1406;
                    break;
                case 11:
                    shut_val = 1054;
                    break;
                case 10:
                    shut_val = 879;
                    break;
                case 9:
                    shut_val = 703;
                    break;
                case 8:
                    shut_val = 527;
                    break;
                case 7:
                    shut_val = 351;
                    break;
                case 6:
                    shut_val = 176;
                    break;
                case 5:
                    shut_val = 88;
                    break;
                case 4:
                    shut_val = 44;
                    break;
                case 3:
                    shut_val = 22;
                    break;
                case 2:
                    shut_val = 11;
                    break;
                case 1:
                    shut_val = 5;
                    break;
                default:
                    shut_val = 1054;
                    break;
            }
            Mtu.MtuSetShutter(camera_id, shut_val);
            return true;
        }

        private void Btn_BR_QueryCursor(object sender, QueryCursorEventArgs e)
        {
            e.Cursor = System.Windows.Input.Cursors.ScrollSW;
        }

        /// <summary>
        /// Resizes the window height by the vertical drag distance. Both points are in screen terms
        /// (window-relative plus Left/Top), so the delta stays correct while the window itself
        /// changes.
        /// </summary>
        private void Btn_BR_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isMouseLeftButtonDownBR)
            {
                return;
            }
            MouseCurrentPoint = e.GetPosition(this);
            MouseCurrentPoint.X += this.Left;
            MouseCurrentPoint.Y += this.Top;
            double deltaY = MouseCurrentPoint.Y - MouseDonwStartPoint.Y;

            Viewer.Height += deltaY;

            MouseDonwStartPoint = MouseCurrentPoint;
        }

        private void Btn_BR_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isMouseLeftButtonDownBR = true;
            MouseDonwStartPoint = e.GetPosition(Pic_Viewer);
        }

        /// <summary>
        /// Preview runs before the grip's own handlers and stores the anchor in screen terms, which
        /// is what Btn_BR_MouseMove expects.
        /// </summary>
        private void Btn_BR_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isMouseLeftButtonDownBR = true;
            MouseDonwStartPoint = e.GetPosition(this);
            MouseDonwStartPoint.X += this.Left;
            MouseDonwStartPoint.Y += this.Top;


        }

        private void Btn_BR_MouseLeave(object sender, MouseEventArgs e)
        {
            isMouseLeftButtonDownBR = false;
        }

        /// <summary>
        /// While recording, hovering over the record button shows the elapsed-time label, the main
        /// one if the header is visible and the copy otherwise.
        /// </summary>
        private void Btn_Rec_MouseMove(object sender, MouseEventArgs e)
        {
            if (_timer.IsEnabled)
            {
                if (Header.ActualHeight != 0)
                {
                    L_RecTime.Visibility = Visibility.Visible;
                }
                else
                {
                    L_RecTime_Copy.Visibility = Visibility.Visible;
                }
            }
        }

        private void Btn_Rec_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_timer.IsEnabled)
            {
                if (Header.ActualHeight != 0)
                {
                    L_RecTime.Visibility = Visibility.Hidden;
                }
                else
                {
                    L_RecTime_Copy.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Keeps the window within the work area. An oversized dimension is clamped and the window
        /// is moved to the top-left corner.
        /// </summary>
        private void Viewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Viewer.ActualWidth > SystemParameters.WorkArea.Width)
            {
                Viewer.Width = SystemParameters.WorkArea.Width;
                Viewer.Top = 0;
                Viewer.Left = 0;
            }
            if (Viewer.ActualHeight > SystemParameters.WorkArea.Height)
            {
                Viewer.Height = SystemParameters.WorkArea.Height;
                Viewer.Top = 0;
                Viewer.Left = 0;
            }

        }


        /// <summary>
        /// Captures the on-screen pixels of the Pic_Viewer area, overlays included, by copying from
        /// the screen.
        /// </summary>
        BitmapSource CaptureStart()
        {
            var p = Pic_Viewer.PointToScreen(new Point(0, 0));
            var rect =  new Rect(p.X, p.Y, Pic_Viewer.ActualWidth, Pic_Viewer.ActualHeight);
            return CaptureScreen(rect);
        }

        BitmapSource CaptureScreen(Rect rect)
        {
            using (Bitmap bitmap = new Bitmap((int)rect.Width, (int)rect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                //スクリーンの画像をコピーする
                g.CopyFromScreen((int)rect.X, (int)rect.Y, 0, 0, bitmap.Size);
                return (BitmapSource)ToImageSource(bitmap);

            };
        }

        /// <summary>
        /// Runs queued dispatcher work in a nested frame until a Background-priority callback ends
        /// it, so everything queued at higher priority, such as layout, rendering and input, is
        /// processed first.
        /// </summary>
        private void DoEvents()                 //何もしないでイベントだけを通過させるためのメソッド
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrames);
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, exitFrameCallback, frame);
            Dispatcher.PushFrame(frame);
        }

        private object ExitFrames(object obj)
        {
            ((DispatcherFrame)obj).Continue = false;

            return null;
        }

        /// <summary>
        /// Loads every persisted setting into the static and instance fields. It then restores flip
        /// button states, substitutes default folders when they are empty and applies the display
        /// flags.
        /// </summary>
        private void Read_setting()
        {
            Str_Camname = DalneBex.Properties.Settings.Default.Str_Camname;
            Int_Size = DalneBex.Properties.Settings.Default.Int_Size;
            Int_LED = DalneBex.Properties.Settings.Default.Int_LED;
            Int_Gain = DalneBex.Properties.Settings.Default.Int_Gain;
            Int_Shutter = DalneBex.Properties.Settings.Default.Int_Shutter;
            gain_GR = DalneBex.Properties.Settings.Default.gain_GR;
            gain_GB = DalneBex.Properties.Settings.Default.gain_GB;
            gain_R = DalneBex.Properties.Settings.Default.gain_R;
            gain_B = DalneBex.Properties.Settings.Default.gain_B;
            Flg_Defect = DalneBex.Properties.Settings.Default.Flg_Defect;
            Flg_Shading = DalneBex.Properties.Settings.Default.Flg_Shading;

            // Saved gains above 4095 are replaced with the defaults of the saved model.
            if(Str_Camname == "MTU")//MTUの設定値サニタイズ
            {
                if(gain_GR > 4095) { gain_GR = Def_gainGR; }
                if (gain_GB > 4095) { gain_GB = Def_gainGB; }
                if (gain_R > 4095) { gain_R = Def_gainR; }
                if (gain_B > 4095) { gain_B = Def_gainB; }
            }
            if (Str_Camname == "MTU2")//MTU2の設定値サニタイズ
            {
                if (gain_GR > 4095) { gain_GR = Def2_gainGR; }
                if (gain_GB > 4095) { gain_GB = Def2_gainGB; }
                if (gain_R > 4095) { gain_R = Def2_gainR; }
                if (gain_B > 4095) { gain_B = Def2_gainB; }
            }

            Int_ShotFormat = DalneBex.Properties.Settings.Default.Int_ShotFormat;
            Int_JpegComp = DalneBex.Properties.Settings.Default.Int_JpegComp;
            Flg_ShutterSound = DalneBex.Properties.Settings.Default.Flg_ShutterSound;
            Flg_NLMFilter = DalneBex.Properties.Settings.Default.Flg_NMLFilter;
            Int_NLMh = DalneBex.Properties.Settings.Default.Int_NLMh;
            Flg_VideoSound = DalneBex.Properties.Settings.Default.Flg_VideoSound;
            Flg_Shotname_Auto = DalneBex.Properties.Settings.Default.Flg_Shotname_Auto;
            Str_ShotName = DalneBex.Properties.Settings.Default.Str_ShotName;
            Str_ShotFolder = DalneBex.Properties.Settings.Default.Str_ShotFolder;

            Int_VideoFormat = DalneBex.Properties.Settings.Default.Int_VideoFormat;
            Int_VideoQuality = DalneBex.Properties.Settings.Default.Int_VideoQuality;
            Flg_Videoname_Auto = DalneBex.Properties.Settings.Default.Flg_Videoname_Auto;
            Str_VideoName = DalneBex.Properties.Settings.Default.Str_VideoName;
            Str_VideoFolder = DalneBex.Properties.Settings.Default.Str__VideoFolder;

            Flg_New_Shading = DalneBex.Properties.Settings.Default.Flg_NewShade;
            Alpha1 = DalneBex.Properties.Settings.Default.Alpha1;
            Beta1 = DalneBex.Properties.Settings.Default.Beta1;
            Alpha2 = DalneBex.Properties.Settings.Default.Alpha2;
            Beta2 = DalneBex.Properties.Settings.Default.Beta2;
            Alpha3 = DalneBex.Properties.Settings.Default.Alpha3;
            Beta3 = DalneBex.Properties.Settings.Default.Beta3;
            Gamma = DalneBex.Properties.Settings.Default.Gamma;
            Flg_Gamma = DalneBex.Properties.Settings.Default.Flg_Gamma;

            Flg_Always = DalneBex.Properties.Settings.Default.Flg_Always;
            Flg_Titlebar = DalneBex.Properties.Settings.Default.Flg_Titlebar;
            Flg_Header = DalneBex.Properties.Settings.Default.Flg_Header;
            Flg_Footer = DalneBex.Properties.Settings.Default.Flg_Footer;
            Flg_info = DalneBex.Properties.Settings.Default.Flg_Info;
            Flg_SN = DalneBex.Properties.Settings.Default.Flg_SN;
            Flg_FrameRate = DalneBex.Properties.Settings.Default.Flg_FrameRate;
            Flg_Mag = DalneBex.Properties.Settings.Default.Flg_Mag;
            Flg_Date = DalneBex.Properties.Settings.Default.Flg_Date;
            Flg_Time = DalneBex.Properties.Settings.Default.Flg_Time;
            Flg_String = DalneBex.Properties.Settings.Default.Flg_String;
            Str_Info = DalneBex.Properties.Settings.Default.Str_Info;

            p_angle = DalneBex.Properties.Settings.Default.p_angle;
            p_xflip = DalneBex.Properties.Settings.Default.p_xflip;
            p_yflip = DalneBex.Properties.Settings.Default.p_yflip;

            // Restores the flip buttons from the saved image-axis flips using the same angle
            // mapping as the flip handlers. The handlers that fire then reassign the same values.
            if (p_xflip == -1)
            {
                if ((p_angle == 0) || (p_angle == 180))
                {
                    Btn_FlipH.IsChecked = true;
                }
                else
                {
                    Btn_FlipV.IsChecked = true;
                }

            }
 
            if (p_yflip == -1)
            {
                if ((p_angle == 0) || (p_angle == 180))
                {
                    Btn_FlipV.IsChecked = true;
                }
                else
                {
                    Btn_FlipH.IsChecked = true;
                }

            }


            // Empty folder settings fall back to the user's Pictures and Videos folders.
            if (Str_ShotFolder == "")
            {
                Str_ShotFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }

            if (Str_VideoFolder == "")
            {
                Str_VideoFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            }
            // Display_set hides bars that were saved as hidden, shrinking the window by 60 for
            // each. Write_setting adds that amount back before saving, so the saved bounds always
            // include both bars.
            Display_set();

            SettingLeft = DalneBex.Properties.Settings.Default.SettingLeft;
            SettingTop = DalneBex.Properties.Settings.Default.SettingTop;
        }

        /// <summary>
        /// Saves all settings, the normal window bounds and the current view transform. The window
        /// is first restored to Normal so Left, Top, Width and Height describe the normal bounds;
        /// the maximized state is stored separately.
        /// </summary>
        private void Write_setting()        //終了時に各値を記憶する。
        {
            DalneBex.Properties.Settings.Default.Str_Camname = Str_Camname;
            DalneBex.Properties.Settings.Default.Int_Size = Int_Size;
            DalneBex.Properties.Settings.Default.Int_LED = Int_LED;
            DalneBex.Properties.Settings.Default.Int_Gain = Int_Gain;
            DalneBex.Properties.Settings.Default.Int_Shutter = Int_Shutter;
            DalneBex.Properties.Settings.Default.gain_GR = gain_GR;
            DalneBex.Properties.Settings.Default.gain_GB = gain_GB;
            DalneBex.Properties.Settings.Default.gain_R = gain_R;
            DalneBex.Properties.Settings.Default.gain_B = gain_B;
            DalneBex.Properties.Settings.Default.Flg_Defect = Flg_Defect;
            DalneBex.Properties.Settings.Default.Flg_Shading = Flg_Shading;

            DalneBex.Properties.Settings.Default.Int_ShotFormat = Int_ShotFormat;
            DalneBex.Properties.Settings.Default.Int_JpegComp = Int_JpegComp;
            DalneBex.Properties.Settings.Default.Flg_ShutterSound = Flg_ShutterSound;
            DalneBex.Properties.Settings.Default.Flg_VideoSound = Flg_VideoSound;
            DalneBex.Properties.Settings.Default.Flg_NMLFilter = Flg_NLMFilter;
            DalneBex.Properties.Settings.Default.Int_NLMh = Int_NLMh;

            DalneBex.Properties.Settings.Default.Flg_NewShade = Flg_New_Shading;
            DalneBex.Properties.Settings.Default.Alpha1 = Alpha1;
            DalneBex.Properties.Settings.Default.Beta1 = Beta1;
            DalneBex.Properties.Settings.Default.Alpha2 = Alpha2;
            DalneBex.Properties.Settings.Default.Beta2 = Beta2;
            DalneBex.Properties.Settings.Default.Alpha3 = Alpha3;
            DalneBex.Properties.Settings.Default.Beta3 = Beta3;
            DalneBex.Properties.Settings.Default.Gamma = Gamma;
            DalneBex.Properties.Settings.Default.Flg_Gamma = Flg_Gamma;

            DalneBex.Properties.Settings.Default.Flg_Shotname_Auto = Flg_Shotname_Auto;
            DalneBex.Properties.Settings.Default.Str_ShotName = Str_ShotName;
            DalneBex.Properties.Settings.Default.Str_ShotFolder = Str_ShotFolder;

            DalneBex.Properties.Settings.Default.Int_VideoFormat = Int_VideoFormat;
            DalneBex.Properties.Settings.Default.Int_VideoQuality = Int_VideoQuality;
            DalneBex.Properties.Settings.Default.Flg_Videoname_Auto = Flg_Videoname_Auto;
            DalneBex.Properties.Settings.Default.Str_VideoName = Str_VideoName;
            DalneBex.Properties.Settings.Default.Str__VideoFolder = Str_VideoFolder;

            DalneBex.Properties.Settings.Default.Flg_Always = Flg_Always;
            DalneBex.Properties.Settings.Default.Flg_Titlebar = Flg_Titlebar;
            DalneBex.Properties.Settings.Default.Flg_Header = Flg_Header;
            DalneBex.Properties.Settings.Default.Flg_Footer = Flg_Footer;
            DalneBex.Properties.Settings.Default.Flg_Info = Flg_info;
            DalneBex.Properties.Settings.Default.Flg_SN = Flg_SN;
            DalneBex.Properties.Settings.Default.Flg_FrameRate = Flg_FrameRate;
            DalneBex.Properties.Settings.Default.Flg_Mag = Flg_Mag;
            DalneBex.Properties.Settings.Default.Flg_Date = Flg_Date;
            DalneBex.Properties.Settings.Default.Flg_Time = Flg_Time;
            DalneBex.Properties.Settings.Default.Flg_String = Flg_String;
            DalneBex.Properties.Settings.Default.Str_Info = Str_Info;

            DalneBex.Properties.Settings.Default.WindowMaximized = this.WindowState == WindowState.Maximized;
            this.WindowState = WindowState.Normal;
            // Each hidden bar's 60 px is added back so the saved size matches a window with both
            // bars shown, which Read_setting then shrinks again.
            if (Flg_Header == false)
            {
                this.Height += 60;
                Top -= 60;
            }

            if (Flg_Footer == false)
            {
                this.Height += 60;
            }
            DalneBex.Properties.Settings.Default.WindowLeft = Left;
            DalneBex.Properties.Settings.Default.WindowTop = Top;
            DalneBex.Properties.Settings.Default.WindowWidth = this.Width;
            DalneBex.Properties.Settings.Default.WindowHeight = this.Height;
 
            DalneBex.Properties.Settings.Default.SettingLeft = SettingLeft;
            DalneBex.Properties.Settings.Default.SettingTop = SettingTop;

            DalneBex.Properties.Settings.Default.p_angle = p_angle;
            DalneBex.Properties.Settings.Default.p_xflip = p_xflip;
            DalneBex.Properties.Settings.Default.p_yflip = p_yflip;
            // The current MatrixTransform is saved so the first Pic_Viewer_SizeChanged of the next
            // run can restore the same pan and zoom.
            DalneBex.Properties.Settings.Default.matrix = (MatrixTransform)pic_image.RenderTransform;
            DalneBex.Properties.Settings.Default.Save();

        }

        /// <summary>
        /// On the first size change, applies the saved matrix if there is one. After that, it
        /// recomputes the offset from the source-pixel offset so the image keeps its relative
        /// position while the displayed size changes.
        /// </summary>
        private void Pic_Viewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var matrix = ((System.Windows.Media.MatrixTransform)pic_image.RenderTransform).Matrix;
            
            if(Flg_ViewInit && (DalneBex.Properties.Settings.Default.matrix != null))
            {
                matrix = DalneBex.Properties.Settings.Default.matrix.Matrix;
                Flg_ViewInit = false;
            }
            else
            {
                matrix.OffsetX = std_ofsx * pic_image.ActualWidth / p_width;
                matrix.OffsetY = std_ofsy * pic_image.ActualHeight / p_height; 
            }
            pic_image.RenderTransform = new System.Windows.Media.MatrixTransform(matrix);
        }

        /// <summary>
        /// Converts a display offset into source-pixel units. For example, OffsetX 100 with a
        /// displayed width of 640 for a 1280-wide frame becomes 200, and it maps back to OffsetX
        /// 200 if the displayed width grows to 1280.
        /// </summary>
        private void calc_stdofs(double OfsX, double OfsY)
        {
            std_ofsx = OfsX * p_width / pic_image.ActualWidth;
            std_ofsy = OfsY * p_height / pic_image.ActualHeight;
        }

    }


    /// <summary>
    /// One capture format reported by the camera, as parsed by Get_CameraSize. A width of 0 marks
    /// an empty slot, and subtype holds the format name such as YUY2 or RGB32.
    /// </summary>
    public struct MTU_FORMAT     //カメラの解像度情報
    {
        public int width;
        public int height;
        public double fps;
        public char[] subtype;
    }

}
