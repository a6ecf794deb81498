/*
 * Provides the settings window for the camera viewer, reading and writing the shared static fields
 * on MainWindow. Each tab's Loaded handler copies those fields into its controls, and each
 * control's change handler writes the new value back. When IsMtu_camera is above 0, the handler
 * also sends the value to the device through Mtu calls. Choosing another camera closes the current
 * device, rebuilds the size list and selects index 0, which makes Combo_Size_SelectionChanged
 * reopen the device; Flg_Cam_cng carries that request between the two handlers. Exposure settings
 * can be saved to and loaded from a fixed-order CSV. The firmware update polls its progress on the
 * UI thread, pumping the dispatcher between polls.
 */
using System;
using System.Windows;
using System.Text;
using System.Runtime.InteropServices;  //DllImport属性を使用
using System.Threading;
using System.Windows.Threading;
using System.Globalization;
using System.IO;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Win32;

namespace DalneBex
{
    /// <summary>
    /// Setting.xaml の相互作用ロジック
    /// </summary>
    public partial class Setting : System.Windows.Window
    {
        /// <summary>
        /// Set by Combo_Camera_SelectionChanged and cleared by Combo_Size_SelectionChanged, so a
        /// reopen happens after a camera change even when the size index stays the same.
        /// Btn_Default_Click also reads it to leave the size index alone while a camera change is
        /// in progress.
        /// </summary>
        bool Flg_Cam_cng = false;
        #region DLL import

        //MTU-SoftRewrite
        [DllImport("mtu.dll")]
        private static extern bool MtuSoftRewrite(int CameraId, string filename);
        /// <summary>
        /// Btn_Update_Click treats a return of 0 as finished, -1 as failure and any other value as
        /// still running; elapsed time and percentage come back through the two ref parameters.
        /// </summary>
        [DllImport("mtu.dll")]
        private static extern int MtuSoftRewriteState(int CameraId, ref int time,ref float percent);

        #endregion

        #region 初期設定

        /// <summary>
        /// Restores the last selected tab, camera index and size index from MainWindow. The combo
        /// items themselves are only added later, in Tab_Setting_Loaded.
        /// </summary>
        public Setting()
        {
            InitializeComponent();
            SettingTab.SelectedIndex = MainWindow.SettingTAB_Index ;
            Combo_Camera.SelectedIndex = MainWindow.camera_id;
            // A negative stored size is replaced by 0 in MainWindow itself, so the later switches
            // on Int_Size start from the first size slot.
            if (MainWindow.Int_Size < 0) MainWindow.Int_Size = 0;
            Combo_Size.SelectedIndex = MainWindow.Int_Size ;
        }
        #endregion

        #region 露光タブ

        /// <summary>
        /// Fits the LED slider's range to the camera type. Type 1 uses a fixed maximum of 48 and
        /// pulls a larger stored value down to 48, sending it to the device again. Type 2 takes its
        /// maximum from Mtu.led_max without clamping the stored value. Any other type leaves the
        /// maximum as it was.
        /// </summary>
        private void Led_Range()
        {
            if (MainWindow.IsMtu_camera == 1) //MTU
            {
                SL_LED.Maximum = 48;
                if (MainWindow.Int_LED > 48)
                {
                    // The chained assignment stores 48 in Int_LED and then sets the slider to it.
                    // If the slider value actually changes, SL_LED_ValueChanged also runs, before
                    // Led_set is called here.
                    SL_LED.Value = MainWindow.Int_LED = 48;
                    MainWindow.Led_set();
                }
            }
            if (MainWindow.IsMtu_camera == 2) //MTU2
                {
                    SL_LED.Maximum = Mtu.led_max;
                }
        }
        //Tab Loading
        private void Tab_Setting_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

            // The range is set before the value, because a WPF slider coerces Value into
            // Minimum..Maximum, and an old maximum could clip Int_LED.
            Led_Range();

            // With IsMtu_camera above 0, each slider assignment here also raises its ValueChanged
            // handler, which compares against the MainWindow field and only resends a value that
            // differs.
            SL_LED.Value = MainWindow.Int_LED;
            SL_Gain.Value = MainWindow.Int_Gain;
            SL_Shutter.Value = MainWindow.Int_Shutter;
            SL_GainR.Value = MainWindow.gain_R;
            SL_GainGr.Value = MainWindow.gain_GR;
            SL_GainGb.Value = MainWindow.gain_GB;
            SL_GainB.Value = MainWindow.gain_B;

            // The same item template and a height of 30 are used for both lists here and for the
            // size list rebuilt after a camera change.
            ControlTemplate CB2 = this.TryFindResource("ComboBoxItemControlTemplate1") as ControlTemplate; //リストアイテムのテンプレート

            // Items are added in Cam_list order. Combo_Camera_SelectionChanged looks up Cam_list
            // with the selected index, so the two orders have to match.
            foreach (string item in MainWindow.Cam_list)
            {
                ComboBoxItem newCBItem = new ComboBoxItem
                {
                    Template = CB2,                          //リストアイテムのテンプレート
                    Height = 30,      //高さの設定
                    Content = item,
                };

                Combo_Camera.Items.Add(newCBItem);
            }
            // The position of each size item is the index that Combo_Size_SelectionChanged uses
            // into MainWindow.mtu_fmt, so Cam_size and mtu_fmt have to stay in step.
            foreach (string item in MainWindow.Cam_size)
            {
                ComboBoxItem newCBItem = new ComboBoxItem
                {
                    Template = CB2,                          //リストアイテムのテンプレート
                    Height = 30,      //高さの設定
                    Content = item,
                };

                Combo_Size.Items.Add(newCBItem);
            }
        }

        //Camera選択
        private void Combo_Camera_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // IsInitialized skips events raised while the XAML is still loading. Comparing with
            // camera_id means re-selecting the open camera changes nothing, although EnableControl
            // below still runs.
            if (Combo_Camera.IsInitialized && (MainWindow.camera_id != Combo_Camera.SelectedIndex))
            {
                // Tells the size handler to reopen even if the new size index equals Int_Size.
                Flg_Cam_cng = true;
                MainWindow.Int_CameraSel = Combo_Camera.SelectedIndex;
                MainWindow.IsCapture = false;
                // The old device is closed while camera_id still holds its index, before that
                // index is overwritten on the next line.
                Mtu.MtuClose(MainWindow.camera_id);
                MainWindow.camera_id = Combo_Camera.SelectedIndex;
                // -1 marks the new selection as an unknown type. It stays -1 unless the list entry
                // is exactly "MTU" or "MTU2".
                MainWindow.IsMtu_camera = -1;

                string camtype = null;
                // SelectedIndex is -1 when nothing is selected. camtype then stays null and
                // neither type branch runs.
                if (Combo_Camera.SelectedIndex >= 0) camtype = MainWindow.Cam_list[Combo_Camera.SelectedIndex];
                if (camtype == "MTU")
                {
                    MainWindow.IsMtu_camera =1;
                    if (MainWindow.Str_Camname != "MTU")
                    {
                        // Raising ClickEvent runs Btn_Default_Click synchronously, so every
                        // setting is reset to its defaults. This happens only when the type
                        // differs from Str_Camname, the type last seen. Because Flg_Cam_cng is
                        // already true, the default handler does not touch the size index.
                        Btn_Default.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                        MainWindow.Str_Camname = "MTU";
                    }
                }
                if (camtype == "MTU2")
                {
                    MainWindow.IsMtu_camera = 2;
                    if (MainWindow.Str_Camname != "MTU2")
                    {
                        Btn_Default.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                        MainWindow.Str_Camname = "MTU2";
                    }
                }

                // Cam_size is read by the loop below only after this call.
                MainWindow.Get_CameraSize();

                // The LED range is refitted only for MTU types; -1 leaves the slider maximum as it
                // was.
                if (MainWindow.IsMtu_camera > 0) Led_Range();

                // Clearing the items drops the selection to -1, which Combo_Size_SelectionChanged
                // ignores through its early return.
                Combo_Size.Items.Clear();     ///< リストを空にする
                ControlTemplate CB2 = this.TryFindResource("ComboBoxItemControlTemplate1") as ControlTemplate; //リストアイテムのテンプレート
                foreach (string item in MainWindow.Cam_size)
                {
                    ComboBoxItem newCBItem = new ComboBoxItem
                    {
                        Template = CB2,                          //リストアイテムのテンプレート
                        Height = 30,      //高さの設定
                        Content = item,
                    };

                    Combo_Size.Items.Add(newCBItem);
                }
                // Selecting the first size raises Combo_Size_SelectionChanged. Because Flg_Cam_cng
                // is set, that handler opens the new camera at this size even if Int_Size was
                // already 0.
                Combo_Size.SelectedIndex = 0;
            }
            // Runs on every selection change, so the controls match IsMtu_camera even when the
            // camera is unchanged.
            EnableControl();
        }

        /// <summary>
        /// One flag drives every exposure, processing, load/save, update and device-info control:
        /// all are enabled when IsMtu_camera is above 0 and disabled for -1 or 0.
        /// </summary>
        private void EnableControl()
        {
            bool flg;
            if (MainWindow.IsMtu_camera > 0) flg = true; else flg = false;
            L_led.IsEnabled = Text_LED.IsEnabled = Btn_LED_Minus.IsEnabled = Btn_LED_Plus.IsEnabled= SL_LED.IsEnabled = flg;
            L_gain.IsEnabled = Text_GAIN.IsEnabled = Btn_Gain_Minus.IsEnabled = Btn_Gain_Plus.IsEnabled=SL_Gain.IsEnabled = flg;
            L_shutter.IsEnabled = Text_Shutter.IsEnabled = Btn_Shutter_Minus.IsEnabled = Btn_Shutter_Plus.IsEnabled = SL_Shutter.IsEnabled = flg;
            L_dgR.IsEnabled = Text_GainR.IsEnabled = Btn_GainR_Minus.IsEnabled = Btn_GainR_Plus.IsEnabled = SL_GainR.IsEnabled = flg;
            L_dgGr.IsEnabled = Text_GainGr.IsEnabled = Btn_GainGr_Minus.IsEnabled = Btn_GainGr_Plus.IsEnabled = SL_GainGr.IsEnabled = flg;
            L_dgGb.IsEnabled = Text_GainGb.IsEnabled = Btn_GainGb_Minus.IsEnabled = Btn_GainGb_Plus.IsEnabled = SL_GainGb.IsEnabled = flg;
            L_dgB.IsEnabled = Text_GainB.IsEnabled = Btn_GainB_Minus.IsEnabled = Btn_GainB_Plus.IsEnabled = SL_GainB.IsEnabled = flg;

            L_def.IsEnabled = Tgl_Defect.IsEnabled = flg;
            Btn_Default.IsEnabled = Btn_Load.IsEnabled = Btn_Save.IsEnabled = flg;
            L_NewShade.IsEnabled = Tgl_New_Shading.IsEnabled = flg;
            L_GammaSw.IsEnabled = Tgl_Gamma.IsEnabled=flg;
            L_NLM.IsEnabled = Tgl_NLM_Filter.IsEnabled = flg;
            L_Alpha.IsEnabled = Text_Alpha.IsEnabled = Btn_Alpha_Minus.IsEnabled=Btn_Alpha_Plus.IsEnabled=SL_Alpha.IsEnabled=flg;
            L_Beta.IsEnabled = Text_Beta.IsEnabled = Btn_Beta_Minus.IsEnabled = Btn_Beta_Plus.IsEnabled = SL_Beta.IsEnabled = flg;
            L_Gamma.IsEnabled = Text_Gamma.IsEnabled = Btn_Gamma_Minus.IsEnabled = Btn_Gamma_Plus.IsEnabled = SL_Gamma.IsEnabled = flg;
            L_sigma.IsEnabled = Text_NLMh.IsEnabled = Btn_NLMh_Minus.IsEnabled = Btn_NLMh_Plus.IsEnabled = SL_NLMh.IsEnabled = flg;

            Btn_Default2.IsEnabled = Btn_Load2.IsEnabled = Btn_Save2.IsEnabled = flg;
            Btn_Update.IsEnabled = Btn_UpdateFile.IsEnabled = Text_UpdateFile.IsEnabled = flg;
            L_Serial.IsEnabled = L_USBMODE.IsEnabled = L_Temp.IsEnabled = L_MtuVer.IsEnabled = flg;
        }

        //Size選択
        private void Combo_Size_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Index -1 comes from the Items.Clear call during a camera change, when there is
            // nothing to open yet.
            if (Combo_Size.SelectedIndex < 0) return;
            if (Combo_Size.IsInitialized)
            {
                // Reopens only for a real size change, or once after a camera change; the flag is
                // cleared first so the next event needs a real change.
                if (MainWindow.Int_Size != Combo_Size.SelectedIndex || Flg_Cam_cng)
                {
                    Flg_Cam_cng = false;
                    MainWindow.Int_Size = Combo_Size.SelectedIndex;

                    //Reopen
                    MainWindow.IsCapture = false;
                    // Capture is stopped and the device closed before it is reopened with the new
                    // format.
                    Mtu.MtuClose(MainWindow.camera_id);
                    // Width, height, subtype and fps all come from the same mtu_fmt entry. For
                    // example, index 1 reads mtu_fmt[1] for all four values.
                    MainWindow.p_width = MainWindow.mtu_fmt[Combo_Size.SelectedIndex].width;
                    MainWindow.p_height = MainWindow.mtu_fmt[Combo_Size.SelectedIndex].height;
                    // The subtype is passed to MtuOpen in a StringBuilder with capacity 256.
                    StringBuilder st = new StringBuilder(256);
                    st.Append(MainWindow.mtu_fmt[Combo_Size.SelectedIndex].subtype);
                    // A negative result counts as failure. Capture then stays off and no settings
                    // are sent.
                    if (Mtu.MtuOpen(MainWindow.camera_id, MainWindow.p_width, MainWindow.p_height, MainWindow.mtu_fmt[Combo_Size.SelectedIndex].fps, st) < 0)
                    {
                        System.Windows.MessageBox.Show("Camera Open Error");
                        return;     //開けなかったカメラは設定せず、キャプチャも止めたまま
                    }

                    //Set Defect Correction & Gain correction & shutter exposure
                    if (MainWindow.IsMtu_camera > 0)
                    {
                        // Contrast and brightness are kept per size in slots 1–3. For example,
                        // Int_Size 1 loads Alpha2 and Beta2. An index above 2 keeps the current
                        // Alpha and Beta.
                        switch (MainWindow.Int_Size)
                        {
                            case 0:
                                MainWindow.Alpha = MainWindow.Alpha1;
                                MainWindow.Beta = MainWindow.Beta1;
                                break;
                            case 1:
                                MainWindow.Alpha = MainWindow.Alpha2;
                                MainWindow.Beta = MainWindow.Beta2;
                                break;
                            case 2:
                                MainWindow.Alpha = MainWindow.Alpha3;
                                MainWindow.Beta = MainWindow.Beta3;
                                break;
                        }
                        // Only the text boxes are updated here; the sliders keep their values
                        // until Tab_Setting2_Loaded runs again.
                        Text_Alpha.Text = MainWindow.Alpha.ToString();
                        Text_Beta.Text = MainWindow.Beta.ToString();
                        //シャッタースピードマイナス
                        Mtu.MtuSetExposure(MainWindow.camera_id, -6);
                        // Resends the stored LED, gain, shutter, digital-gain and defect settings
                        // to the newly opened device, because the open itself does not carry them
                        // over.
                        MainWindow.Led_set();
                        Mtu.MtuSetGain(MainWindow.camera_id, MainWindow.Int_Gain);
                        MainWindow.Shutter_set();
                        // The digital-gain arguments always go in the order GR, R, B, GB, the same
                        // order every gain handler uses.
                        Mtu.MtuSetDigitalGain(MainWindow.camera_id, MainWindow.gain_GR, MainWindow.gain_R, MainWindow.gain_B, MainWindow.gain_GB);
                        MainWindow.Defect_set();
                        uint nn=0 ;
                        // The serial number is shown in lowercase hex, for example 255 becomes
                        // "ff". It is also kept in Ser_No so the help tab can show it without
                        // asking the device again.
                        if(Mtu.MtuGetSerialNo(MainWindow.camera_id,ref nn))
                            L_Serial.Text=MainWindow.Ser_No= nn.ToString("x");
                        else
                            L_Serial.Text = MainWindow.Ser_No = " Error";
                    }
                    else
                    {
                        // For a non-MTU device the device-info labels are blanked instead of
                        // queried.
                        L_MtuVer.Text = L_Serial.Text = L_Temp.Text = L_USBMODE.Text = "";
                    }
                    // Capture resumes only on this path, after a successful open; an early return
                    // leaves it off.
                    MainWindow.IsCapture = true;
                }
            }
        }

        //LED ----------------------------------

        //LED slider move
        private void SL_LED_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Unlike the other sliders, this one does not compare with the stored value, so every
            // change is sent to the device.
            if (SL_LED.IsInitialized)
            {
                // The cast truncates, so a slider value of 12.7 is stored as 12.
                MainWindow.Int_LED = (int)SL_LED.Value;
                if (MainWindow.IsMtu_camera > 0)
                {
                    MainWindow.Led_set();
                }
            }
        }

        //LED Minus button
        private void Btn_LED_Minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The slider coerces Value into its range, so repeated clicks stop at Minimum or
            // Maximum, and the change handler then sends the value.
            SL_LED.Value -=1;
        }

        //LED Plus button
        private void Btn_LED_Plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Goes through SL_LED_ValueChanged like a drag, so the device sees the new LED level
            // at once.
            SL_LED.Value +=1;
        }

        //Gain ----------------------------------

        //Gain slider move
        private void SL_Gain_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (SL_Gain.IsInitialized)
            {
                // Compared after truncation, so moving from 12.2 to 12.8 sends nothing, because
                // both become 12.
                if (MainWindow.Int_Gain != (int)SL_Gain.Value)
                {
                    MainWindow.Int_Gain = (int)SL_Gain.Value;
                    if (MainWindow.IsMtu_camera > 0)
                    {
                        // Only the analog gain is sent; the digital gains are set separately.
                        Mtu.MtuSetGain(MainWindow.camera_id, MainWindow.Int_Gain);
                    }
                }
            }
        }

        //Gain Minus button
        private void Btn_Gain_Minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A click changes the gain by one unit through the slider, so it obeys the slider's
            // range.
            SL_Gain.Value -= 1;
        }

        //Gain Plus button
        private void Btn_Gain_Plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SL_Gain.Value += 1;
        }

        //shutter -------------------------------

        //Shutter slider move
        private void SL_Shutter_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (SL_Shutter.IsInitialized)
            {
                // The comparison after truncation avoids resending the same shutter value for
                // fractional slider moves.
                if (MainWindow.Int_Shutter != (int)SL_Shutter.Value)
                {

                    MainWindow.Int_Shutter = (int)SL_Shutter.Value;
                    if (MainWindow.IsMtu_camera > 0)
                    {
                        // Shutter_set reads Int_Shutter, so the field has to be assigned first, as
                        // on the line above.
                        MainWindow.Shutter_set();
                    }
                }
            }
        }

        //Shutter Minus button
        private void Btn_Shutter_Minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SL_Shutter.Value -= 1;
        }

        //Shutter Plus button
        private void Btn_Shutter_Plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SL_Shutter.Value += 1;
        }

        //Digital gainR ------------------------------

        //Digital gainR slider move
        private void SL_GainR_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (SL_GainR.IsInitialized)
            {
                // Values are cast to ushort. All four colour handlers send the whole set of four,
                // so each send includes the other three stored gains unchanged.
                if (MainWindow.gain_R != (ushort)SL_GainR.Value)
                {
                    MainWindow.gain_R = (ushort)SL_GainR.Value;
                    if (MainWindow.IsMtu_camera > 0)
                    {
                        // Changing R resends GR, B and GB as well, in the fixed GR, R, B, GB
                        // order.
                        Mtu.MtuSetDigitalGain(MainWindow.camera_id, MainWindow.gain_GR, MainWindow.gain_R, MainWindow.gain_B, MainWindow.gain_GB);
                    }
                }
            }
        }

        //Digital gainR Minus button
        private void Btn_GainR_Minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A one-unit step through the slider, handled by SL_GainR_ValueChanged.
            SL_GainR.Value-=1;
        }

        //Digital gainR Plus button
        private void Btn_GainR_Plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SL_GainR.Value+=1;
        }

        //Digital gainGr ------------------------------

        //Digital gainGr slider move
        private void SL_GainGr_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (SL_GainGr.IsInitialized)
            {
                // Green in red rows; stored in gain_GR and sent first in the argument list.
                if (MainWindow.gain_GR != (ushort)SL_GainGr.Value)
                {
                    MainWindow.gain_GR = (ushort)SL_GainGr.Value;
                    if (MainWindow.IsMtu_camera > 0)
                    {
                        Mtu.MtuSetDigitalGain(MainWindow.camera_id, MainWindow.gain_GR, MainWindow.gain_R, MainWindow.gain_B, MainWindow.gain_GB);
                    }
                }
            }
        }

        //Digital gainGr Minus button
        private void Btn_GainGr_Minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A one-unit step through the slider, handled by SL_GainGr_ValueChanged.
            SL_GainGr.Value-=1;
        }

        //Digital gainGr Plus button
        private void Btn_GainGr_Plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SL_GainGr.Value+=1;
        }

       //Digital gainGb ------------------------------

        //Digital gainGb slider move
        private void SL_GainGb_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (SL_GainGb.IsInitialized)
            {

                // Green in blue rows; stored in gain_GB and sent last in the argument list.
                if (MainWindow.gain_GB != (ushort)SL_GainGb.Value)
                {
                    MainWindow.gain_GB = (ushort)SL_GainGb.Value;
                    if (MainWindow.IsMtu_camera > 0)
                    {
                        Mtu.MtuSetDigitalGain(MainWindow.camera_id, MainWindow.gain_GR, MainWindow.gain_R, MainWindow.gain_B, MainWindow.gain_GB);
                    }
                }
            }
        }

        //Digital gainGb Minus button
        private void Btn_GainGb_Minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A one-unit step through the slider, handled by SL_GainGb_ValueChanged.
            SL_GainGb.Value-=1;
        }

        //Digital gainGb Plus button
        private void Btn_GainGb_Plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SL_GainGb.Value+=1;
        }

        //Digital gainB ------------------------------

        //Digital gainB D slider move
        private void SL_GainB_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (SL_GainB.IsInitialized)
            {
                // Blue channel; stored in gain_B and sent third in the argument list.
                if (MainWindow.gain_B != (ushort)SL_GainB.Value)
                {
                    MainWindow.gain_B = (ushort)SL_GainB.Value;
                    if (MainWindow.IsMtu_camera > 0)
                    {
                        Mtu.MtuSetDigitalGain(MainWindow.camera_id, MainWindow.gain_GR, MainWindow.gain_R, MainWindow.gain_B, MainWindow.gain_GB);
                    }
                }
            }
        }

        //Digital gainB Minus button
        private void Btn_GainB_Minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A one-unit step through the slider, handled by SL_GainB_ValueChanged.
            SL_GainB.Value-=1;
        }

        //Digital gainB Plus button
        private void Btn_GainB_Plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SL_GainB.Value+=1;
        }
        
        //Default button
        private void Btn_Default_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //設定値の代入
            if (!Flg_Cam_cng) MainWindow.Int_Size = Combo_Size.SelectedIndex = 0;   //カメラ切替中はサイズ一覧の作り直し後に開き直す
            // Setting slider values raises their change handlers, which store the values and send
            // them to the device when one is open.
            SL_LED.Value = MainWindow.Int_LED = Mtu.led_default;
            // The shutter is set from Def_Shutter here and then set again inside whichever type
            // branch follows.
            SL_Shutter.Value = MainWindow.Int_Shutter = MainWindow.Def_Shutter;
            // Type 2 gets the Def2_ set with defect correction on. Every other type, including -1,
            // gets the Def_ set with defect correction off. Shading correction is off in both
            // cases.
            if (MainWindow.IsMtu_camera == 2)
            {
                // Only the slider is set here; Int_Gain is updated by SL_Gain_ValueChanged.
                SL_Gain.Value = MainWindow.Def2_Gain;
                SL_Shutter.Value = MainWindow.Def2_Shutter;
                SL_GainR.Value = MainWindow.Def2_gainR;
                SL_GainGr.Value = MainWindow.Def2_gainGR;
                SL_GainGb.Value = MainWindow.Def2_gainGB;
                SL_GainB.Value = MainWindow.Def2_gainB;
                Tgl_Defect.IsOn = true;
                Tgl_New_Shading.IsOn = false;
            }
            else
            {
                SL_Gain.Value = MainWindow.Def_Gain;
                SL_Shutter.Value = MainWindow.Def_Shutter;
                SL_GainR.Value = MainWindow.Def_gainR;
                SL_GainGr.Value = MainWindow.Def_gainGR;
                SL_GainGb.Value = MainWindow.Def_gainGB;
                SL_GainB.Value = MainWindow.Def_gainB;
                Tgl_Defect.IsOn = false;
                Tgl_New_Shading.IsOn = false;
            }
            // Each toggle and its MainWindow flag are set together in one chained assignment.
            Tgl_Gamma.IsOn = MainWindow.Flg_Gamma = false;
            // Through SL_Alpha_ValueChanged, this also overwrites the contrast slot of the current
            // size.
            SL_Alpha.Value = MainWindow.Def_Alpha;
            SL_Beta.Value = MainWindow.Def_Beta;
            SL_Gamma.Value = MainWindow.Def_Gamma;
            Tgl_NLM_Filter.IsOn = MainWindow.Flg_NLMFilter = false;
            SL_NLMh.Value = MainWindow.Def_NLMH;

            //ボタン動作設定
            MainWindow.Flg_Defect = Tgl_Defect.IsOn;
            // Defect_set runs after Flg_Defect has been copied from the toggle, so it works on the
            // new setting.
            MainWindow.Defect_set();
            MainWindow.Flg_New_Shading = Tgl_New_Shading.IsOn;
            // Called after Flg_New_Shading is updated, as in Btn_Load_Click.
            MainWindow.Shutter_set();
        }

        //Load button
        private void Btn_Load_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            // Cancelling the dialog leaves every setting unchanged.
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Setting File Load";
            dlg.Filter = "CSV Files(*.csv)|*.csv|All Files(*.*)|*.*";
            Nullable<bool> _Res = dlg.ShowDialog();
            if (_Res == true)
            {
                string path = dlg.FileName;
                //Read
                try
                {
                    // Read with the same Shift-JIS encoding that Btn_Save_Click writes.
                    using (StreamReader reader = new StreamReader(path, Encoding.GetEncoding("shift_jis")))
                    {
                        string[] readarray;

                        // The file must have 16 lines in the fixed order written by
                        // Btn_Save_Click. Only the text before the first comma is parsed; the
                        // label after it is ignored.
                        readarray = reader.ReadLine().Split(',');
                        // "656x408" gives index 1 and "328x204" gives index 2. Anything else,
                        // including "1280x720" and "???", gives index 0. In the chain,
                        // SelectedIndex is assigned before Int_Size, so the size handler still
                        // sees the old Int_Size and reopens the device if it differs.
                        if (readarray[0] == "656x408")       MainWindow.Int_Size = Combo_Size.SelectedIndex = 1;
                        else if (readarray[0] == "328x204")  MainWindow.Int_Size = Combo_Size.SelectedIndex = 2;
                        else                                 MainWindow.Int_Size = Combo_Size.SelectedIndex = 0;
                        readarray = reader.ReadLine().Split(',');
                        // Each slider assignment goes through its change handler, which sends the
                        // value to the device. Out-of-range numbers are coerced to the slider
                        // limits.
                        SL_LED.Value = int.Parse(readarray[0]);
                        readarray = reader.ReadLine().Split(',');
                        SL_Gain.Value = int.Parse(readarray[0]);
                        readarray = reader.ReadLine().Split(',');
                        SL_Shutter.Value = int.Parse(readarray[0]);
                        readarray = reader.ReadLine().Split(',');
                        SL_GainR.Value = ushort.Parse(readarray[0]);
                        readarray = reader.ReadLine().Split(',');
                        SL_GainGr.Value = ushort.Parse(readarray[0]);
                        readarray = reader.ReadLine().Split(',');
                        SL_GainGb.Value = ushort.Parse(readarray[0]);
                        readarray = reader.ReadLine().Split(',');
                        SL_GainB.Value = ushort.Parse(readarray[0]);
                        readarray = reader.ReadLine().Split(',');
                        // bool.Parse accepts the "True"/"False" text that bool.ToString writes in
                        // Btn_Save_Click.
                        Tgl_Defect.IsOn = MainWindow.Flg_Defect = bool.Parse(readarray[0]);
                        readarray = reader.ReadLine().Split(',');
                        Tgl_New_Shading.IsOn = MainWindow.Flg_New_Shading = bool.Parse(readarray[0]);
                        readarray = reader.ReadLine().Split(',');
                        // Invariant culture matches the formatting used when the file was written.
                        SL_Alpha.Value = double.Parse(readarray[0], CultureInfo.InvariantCulture);
                        readarray = reader.ReadLine().Split(',');
                        SL_Beta.Value = double.Parse(readarray[0], CultureInfo.InvariantCulture);
                        readarray = reader.ReadLine().Split(',');
                        Tgl_Gamma.IsOn = MainWindow.Flg_Gamma = bool.Parse(readarray[0]);
                        readarray = reader.ReadLine().Split(',');
                        SL_Gamma.Value = double.Parse(readarray[0], CultureInfo.InvariantCulture);
                        readarray = reader.ReadLine().Split(',');
                        Tgl_NLM_Filter.IsOn = MainWindow.Flg_NLMFilter = bool.Parse(readarray[0]);
                        readarray = reader.ReadLine().Split(',');
                        // This line has to hold an integer for int.Parse.
                        SL_NLMh.Value = int.Parse(readarray[0]);
                    }
                }
                catch
                {
                    // Any exception shows the message, such as a missing line (ReadLine returns
                    // null) or bad number text. Values from lines already read stay applied.
                    System.Windows.MessageBox.Show("Read Error !!\n" + path);
                }
                // Runs whether or not the read succeeded, so the device reflects whatever was
                // applied.
                MainWindow.Defect_set();
                MainWindow.Shutter_set();
            }
        }

        //Save button
        private void Btn_Save_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string wt;
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Setting File Save";
            dlg.Filter = "CSV Files(*.csv)|*.csv|All Files(*.*)|*.*";
            Nullable<bool> _Res = dlg.ShowDialog();
            if (_Res == true)
            {
                string path = dlg.FileName;
                //Save
                try
                {
                    using (StreamWriter writer = new StreamWriter(path, false, Encoding.GetEncoding("shift_jis")))
                    {
                        // The reverse of the mapping in Btn_Load_Click. Any other index, including
                        // -1, is written as "???", which loading turns into size 0.
                        switch (Combo_Size.SelectedIndex)
                        {
                            case 0:
                                wt = "1280x720";
                                break;
                            case 1:
                                wt = "656x408";
                                break;
                            case 2:
                                wt = "328x204";
                                break;
                            default:
                                wt = "???";
                                break;
                        }
                        // Each line is value, comma, label; loading reads only the value.
                        wt = wt + ",Size";
                        writer.WriteLine(wt);

                        // Slider values are truncated to integers before they are written.
                        int param = (int)SL_LED.Value;
                        wt = param + ",LED";
                        writer.WriteLine(wt);

                        param = (int)SL_Gain.Value;
                        wt = param + ",Gain";
                        writer.WriteLine(wt);

                        param = (int)SL_Shutter.Value;
                        wt = param + ",Shutter";
                        writer.WriteLine(wt);

                        param = (int)SL_GainR.Value;
                        wt = param + ",Digital Gain R";
                        writer.WriteLine(wt);

                        param = (int)SL_GainGr.Value;
                        wt = param + ",Digital Gain Gr";
                        writer.WriteLine(wt);

                        param = (int)SL_GainGb.Value;
                        wt = param + ",Digital Gain Gb";
                        writer.WriteLine(wt);

                        param = (int)SL_GainB.Value;
                        wt = param + ",Digital Gain B";
                        writer.WriteLine(wt);

                        // Written as "True" or "False" through bool.ToString.
                        bool par2 = Tgl_Defect.IsOn;
                        wt = par2 + ",Pixcel Defect Correction";
                        writer.WriteLine(wt);

                        par2 = Tgl_New_Shading.IsOn;
                        wt = par2 + ",Shading Correction";
                        writer.WriteLine(wt);

                        // Written with invariant culture so that double.Parse with invariant
                        // culture in Btn_Load_Click reads it back.
                        wt = SL_Alpha.Value.ToString(CultureInfo.InvariantCulture) + ",Contrast";
                        writer.WriteLine(wt);

                        wt = SL_Beta.Value.ToString(CultureInfo.InvariantCulture) + ",Brightness";
                        writer.WriteLine(wt);

                        par2 = Tgl_Gamma.IsOn;
                        wt = par2 + ",Gamma Correction";
                        writer.WriteLine(wt);

                        wt = SL_Gamma.Value.ToString(CultureInfo.InvariantCulture) + ",Gamma";
                        writer.WriteLine(wt);

                        par2 = Tgl_NLM_Filter.IsOn;
                        wt = par2 + ",Noise Filter";
                        writer.WriteLine(wt);

                        // The sigma value is written with default double formatting.
                        wt = SL_NLMh.Value + ",Sigma";
                        writer.WriteLine(wt);
                    }
                }
                catch
                {
                    // Any exception while writing shows this message with the target path.
                    System.Windows.MessageBox.Show("Write Error !!\n" + path);
                }
            }
        }
        
        //Tab Loading
        private void Tab_Setting2_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Fills the image-processing controls from MainWindow. Setting the sliders raises
            // their handlers, which write the same values straight back.
            Tgl_Defect.IsOn = MainWindow.Flg_Defect;
            Tgl_New_Shading.IsOn = MainWindow.Flg_New_Shading;
            SL_Alpha.Value = MainWindow.Alpha;
            SL_Beta.Value = MainWindow.Beta;
            Tgl_Gamma.IsOn = MainWindow.Flg_Gamma;
            SL_Gamma.Value = MainWindow.Gamma;
            Tgl_NLM_Filter.IsOn = MainWindow.Flg_NLMFilter;
            SL_NLMh.Value = MainWindow.Int_NLMh;
        }

        //Pixel_Defect Toggle switch
        private void Tgl_Defect_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_Defect = Tgl_Defect.IsOn;
            // Defect_set runs right after the flag changes, unlike shading, gamma and noise, whose
            // flags are only stored.
            MainWindow.Defect_set();
        }

        //New_Sading Toggle switch
        private void Tgl_New_Shading_OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Only the flag is stored here; nothing is sent to the device from this handler.
            MainWindow.Flg_New_Shading = Tgl_New_Shading.IsOn;
        }

        //Alpha slider
        private void SL_Alpha_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (SL_Alpha.IsInitialized)
            {
                // Writes both the current Alpha and the slot for the current size, so the value
                // comes back when that size is reopened. For example, with Int_Size 2 and the
                // slider at 1.5, both Alpha3 and Alpha become 1.5. An Int_Size above 2 updates
                // neither.
                switch (MainWindow.Int_Size)
                {
                    case 0:
                        MainWindow.Alpha1 = MainWindow.Alpha = SL_Alpha.Value;
                        break;
                    case 1:
                        MainWindow.Alpha2 = MainWindow.Alpha = SL_Alpha.Value;
                        break;
                    case 2:
                        MainWindow.Alpha3 = MainWindow.Alpha = SL_Alpha.Value;
                        break;
                }
            }
        }

        //Alpha Minus button
        private void Btn_Alpha_Minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Steps the contrast slider by 0.1, going through SL_Alpha_ValueChanged.
            SL_Alpha.Value -= 0.1;
        }

        //Alpha Plus button
        private void Btn_Alpha_Plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SL_Alpha.Value +=0.1;
        }

        //Beta slider
        private void SL_Beta_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (SL_Beta.IsInitialized)
            {
                // Same per-size scheme as contrast: for example, Int_Size 0 writes Beta1 and Beta.
                switch (MainWindow.Int_Size)
                {
                    case 0:
                        MainWindow.Beta1 = MainWindow.Beta = SL_Beta.Value;
                        break;
                    case 1:
                        MainWindow.Beta2 = MainWindow.Beta = SL_Beta.Value;
                        break;
                    case 2:
                        MainWindow.Beta3 = MainWindow.Beta = SL_Beta.Value;
                        break;
                }
            }
        }

        //Beta Minus button
        private void Btn_Beta_Minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Steps the brightness slider by 0.1, going through SL_Beta_ValueChanged.
            SL_Beta.Value -= 0.1;
        }

        //Beta Plus button
        private void Btn_Beta_Plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SL_Beta.Value += 0.1;
        }

        //Gamma Toggle switch
        private void Tgl_Gamma_OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Only the flag is stored here; the gamma value itself comes from SL_Gamma.
            MainWindow.Flg_Gamma = Tgl_Gamma.IsOn;
        }

        //Gamma slider
        private void SL_Gamma_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (SL_Gamma.IsInitialized)
            {
                // Gamma has one shared value rather than a slot per size.
                MainWindow.Gamma = SL_Gamma.Value;
            }
        }
        //Gamma Minus button
        private void Btn_Gamma_Minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Steps gamma by 0.1 within the slider range.
            SL_Gamma.Value -= 0.1;
        }

        //Gamma Plus button
        private void Btn_Gamma_Plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SL_Gamma.Value += 0.1;
        }

        //Noise Reduction
        private void Tgl_NLM_Filter_OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Only the flag is stored; the strength comes from Int_NLMh.
            MainWindow.Flg_NLMFilter = Tgl_NLM_Filter.IsOn;
        }

        //Noise slider
        private void SL_NLMh_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (SL_NLMh.IsInitialized)
            {
                // The cast truncates the slider value to an integer.
                MainWindow.Int_NLMh = (int)SL_NLMh.Value;
            }
        }

        //Noise Minus button
        private void Text_NLMh_Minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Steps the filter strength by one through the slider.
            SL_NLMh.Value -= 1;
        }

        //Noise Plus button
        private void Text_NLMh_Plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SL_NLMh.Value += 1;
        }
        #endregion

        #region オプションタブ

        //Tab Loading
        private void Tab_Option_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Fills the still-capture controls from MainWindow. Their change handlers write the
            // same values straight back.
            Cmb_ShotFormat.SelectedIndex = MainWindow.Int_ShotFormat;
            SL_Jpeg_Comp.Value = MainWindow.Int_JpegComp;
            Tgl_ShutterSound.IsOn = MainWindow.Flg_ShutterSound;
            Tgl_ShotName.IsOn = MainWindow.Flg_Shotname_Auto;
            Text_ShotFileName.Text = MainWindow.Str_ShotName;
            Text_ShotFolder.Text = MainWindow.Str_ShotFolder;
        }

        //Shot format
        private void Cmb_ShotFormat_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Cmb_ShotFormat.IsInitialized)
            {
                // The selected index is stored as-is, so its meaning depends on the order of the
                // combo items.
                MainWindow.Int_ShotFormat = Cmb_ShotFormat.SelectedIndex;
            }
        }

        //Jpeg Comp slider
        private void SL_Jpeg_Comp_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (SL_Jpeg_Comp.IsInitialized)
            {
                // The cast truncates; for example, 85.6 is stored as 85.
                MainWindow.Int_JpegComp = (int)SL_Jpeg_Comp.Value;
            }
        }

        //Jpeg Comp Plus button
        private void Text_Jpeg_Comp_Plus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Steps the compression value through the slider, which keeps it within range.
            SL_Jpeg_Comp.Value += 1;
        }

        //Jpeg Comp Minus button
        private void Text_Jpeg_Comp_Minus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SL_Jpeg_Comp.Value -= 1;
        }

        //Shutter sound Toggle switch
        private void Tgl_ShutterSound_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_ShutterSound =Tgl_ShutterSound.IsOn;
        }

        //Autoname Toggle switch
        private void Tgl_ShotName_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_Shotname_Auto = Tgl_ShotName.IsOn;
        }

        //ShotName text change
        private void Text_ShotFileName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Stored on every keystroke, so MainWindow always holds the current text.
            if (Text_ShotFileName.IsInitialized) MainWindow.Str_ShotName = Text_ShotFileName.Text;
        }

        //ShotFolder text change
        private void Text_ShotFolder_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (Text_ShotFolder.IsInitialized) MainWindow.Str_ShotFolder = Text_ShotFolder.Text;
        }

        //ShorFolder button
        private void Btn_ShotFolder_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Uses the Windows Forms folder dialog, because WPF has no folder picker of its own.
            var open = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Shot Save Folder"
            };
            // The dialog starts at the current folder if it exists, and otherwise at the user's
            // Pictures folder.
            if (Directory.Exists(Text_ShotFolder.Text))
                open.SelectedPath = Text_ShotFolder.Text;
            else
                open.SelectedPath = Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            // Cancelling leaves the folder unchanged. On OK, setting the text raises
            // Text_ShotFolder_TextChanged, which stores the path.
            if (open.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            Text_ShotFolder.Text = open.SelectedPath;
        }
        #endregion
        #region ビデオ保存タブ

        //Tab Loading
        private void Tab_Video_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Fills the video controls from MainWindow. Their change handlers write the same
            // values straight back.
            Combo_VideoFormat.SelectedIndex = MainWindow.Int_VideoFormat;
            Combo_VideoQuality.SelectedIndex = MainWindow.Int_VideoQuality;
            Tgl_VideoSound.IsOn = MainWindow.Flg_VideoSound;
            Tgl_VideoName.IsOn = MainWindow.Flg_Videoname_Auto;
            Text_VideoFileName.Text = MainWindow.Str_VideoName;
            Text_VideoFolder.Text = MainWindow.Str_VideoFolder;
        }

        //Video format
        private void Combo_VideoFormat_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Combo_VideoFormat.IsInitialized)
            {
                // The index is stored as-is, so the order of the format items matters.
                MainWindow.Int_VideoFormat =Combo_VideoFormat.SelectedIndex;
            }
        }

        //Video quality
        private void Combo_VideoQuality_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (Combo_VideoQuality.IsInitialized)
            {
                // The index is stored as-is, so the order of the quality items matters.
                MainWindow.Int_VideoQuality = Combo_VideoQuality.SelectedIndex;
            }
        }

        //Video Toggle switch
        private void Tgl_VideoSound_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_VideoSound  = Tgl_VideoSound.IsOn;
        }

        //Video name
        private void Tgl_VideoName_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_Videoname_Auto=Tgl_VideoName.IsOn;
        }

        //ShotName text change
        private void Text_VideoFileName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Stored on every keystroke.
            if (Text_VideoFileName.IsInitialized) MainWindow.Str_VideoName=Text_VideoFileName.Text;
        }

        //ShotFolder text change
        private void Text_VideoFolder_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Also receives paths set by Btn_VideoFolder_Click.
            if (Text_VideoFolder.IsInitialized) MainWindow.Str_VideoFolder = Text_VideoFolder.Text;
        }

        //VideoFolder button
        private void Btn_VideoFolder_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var open = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Video Save Folder"
            };
            // The dialog starts at the current folder if it exists, and otherwise at the user's
            // Videos folder.
            if (Directory.Exists(Text_VideoFolder.Text))
                open.SelectedPath = Text_VideoFolder.Text;
            else
                open.SelectedPath = Environment.GetFolderPath(System.Environment.SpecialFolder.MyVideos);
            // On OK, setting the text raises Text_VideoFolder_TextChanged, which stores the path.
            if (open.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            Text_VideoFolder.Text = open.SelectedPath;
        }
        #endregion
        #region 表示設定タブ

        //Tab Loading
        private void Tab_Display_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Fills the display toggles and the info text from MainWindow. Each toggle handler
            // below only stores its flag.
            Tgl_Always.IsOn = MainWindow.Flg_Always;
            Tgl_Titlebar.IsOn = MainWindow.Flg_Titlebar;
            Tgl_Header.IsOn = MainWindow.Flg_Header;
            Tgl_Footer.IsOn = MainWindow.Flg_Footer;
            Tgl_Info.IsOn = MainWindow.Flg_info;
            Tgl_SN.IsOn = MainWindow.Flg_SN;
            Tgl_FrameRate.IsOn = MainWindow.Flg_FrameRate;
            Tgl_Mag.IsOn = MainWindow.Flg_Mag;
            Tgl_Date.IsOn = MainWindow.Flg_Date;
            Tgl_Time.IsOn=MainWindow.Flg_Time;
            Tgl_String.IsOn = MainWindow.Flg_String;
            Text_String.Text = MainWindow.Str_Info;
        }
        //Alwasy shot on top Toggle switch
        private void Tgl_Always_OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Only the flag is stored; nothing in this window applies it to any window.
            MainWindow.Flg_Always = Tgl_Always.IsOn;
        }
        //Titlebar Toggle switch
        private void Tgl_Titlebar_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_Titlebar= Tgl_Titlebar.IsOn;
        }

        //Header Toggle switch
        private void Tgl_Header_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_Header= Tgl_Header.IsOn;
        }

        //Footer Toggle switch
        private void Tgl_Footer_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_Footer = Tgl_Footer.IsOn;
        }

        //Informationi Toggle switch
        private void Tgl_Info_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_info= Tgl_Info.IsOn;
        }

        //Serial number Toggle switch
        private void Tgl_SN_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_SN = Tgl_SN.IsOn;
        }

        //FrameRate Toggle switch
        private void Tgl_FrameRate_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_FrameRate = Tgl_FrameRate.IsOn;
        }

        //Magnification Toggle switch
        private void Tgl_Mag_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_Mag = Tgl_Mag.IsOn;
        }

        //Date Toggle switch
        private void Tgl_Date_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_Date = Tgl_Date.IsOn;
        }

        //Time Toggle switch
        private void Tgl_Time_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_Time = Tgl_Time.IsOn;
        }

        //String Toggle switch
        private void Tgl_String_OnButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Flg_String = Tgl_String.IsOn;
        }
        //Info text change
        private void Text_String_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Stored on every keystroke.
            if (Text_String.IsInitialized) MainWindow.Str_Info = Text_String.Text;
        }
        #endregion

        #region ヘルプタブ

        //Tab Loading
        private void Tab_Help_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The DLL version is read even when no MTU camera is selected.
            string Sptr;
            // The capacity of 64 matches the length argument passed with the buffer, and the
            // buffer is used again for MtuVersion below.
            StringBuilder st = new StringBuilder(64); 
            if(Mtu.MtuDLLVersion(st, 64))
                Sptr=st.ToString() ;
            else 
                Sptr="Error";
            L_MtuDLL.Text = Sptr;


            if (MainWindow.IsMtu_camera > 0)
            {
                byte mode = 0;

                // Shows the serial number captured at the last successful open, without asking the
                // device again.
                L_Serial.Text = MainWindow.Ser_No;

                if (Mtu.MtuUSBMode(MainWindow.camera_id, ref mode))
                {
                    // Codes 1–3 map to the three USB speed names; any other value shows "????".
                    switch (mode)
                    {
                        case 1:
                            Sptr = "FULL SPEED(USB2.0)";
                            break;
                        case 2:
                            Sptr = "HIGH SPEED(USB2.0)";
                            break;
                        case 3:
                            Sptr = "SUPER SPEED(USB3.0)";
                            break;
                        default:
                            Sptr = "????";
                            break;
                    }
                }
                else
                    Sptr = "Error";
                L_USBMODE.Text = Sptr;


                int value = 0;
                // A successful read is shown with a degree-Celsius suffix; a failure shows "Temp
                // Error".
                if (Mtu.MtuTemperature(MainWindow.camera_id,1,ref value))
                    Sptr = value.ToString() + "℃"; 
                else 
                    Sptr = "Temp Error";
                L_Temp.Text = Sptr;

                // Reuses the StringBuilder from the DLL version query above.
                if(Mtu.MtuVersion(MainWindow.camera_id, st, 64))
                    Sptr=st.ToString() ;
                else 
                    Sptr="Error";
                L_MtuVer.Text = Sptr;
            }
            else
            {
                // Device-info labels are blanked when no MTU camera is selected.
                L_MtuVer.Text = L_Serial.Text = L_Temp.Text = L_USBMODE.Text = "";
            }
        }

        //Update File button
        private void Btn_UpdateFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Update File";
            dlg.Filter = "Img Files(*.img)|*.img|All Files(*.*)|*.*";
            // The dialog starts in the user's documents folder.
            dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            Nullable<bool> _Res = dlg.ShowDialog();
            if (_Res == true)
            {
                // The path is only shown here; Btn_Update_Click reads it from the text box.
                Text_UpdateFile.Text= dlg.FileName;
            }
        }
        //Update button
        private void Btn_Update_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Does nothing unless an MTU-type camera is selected.
            if (MainWindow.IsMtu_camera > 0)
            {
                // An empty path or a missing file stops the update before anything is disabled.
                if ((Text_UpdateFile.Text == "") || (!File.Exists(Text_UpdateFile.Text)))
                {
                    System.Windows.MessageBox.Show("UpdateFile not found !!");
                    return;
                }
                // Capture is stopped and the file controls are disabled for the whole rewrite.
                // Every exit path below turns them back on.
                MainWindow.IsCapture = false;
                Btn_Update.IsEnabled = Btn_UpdateFile.IsEnabled = Text_UpdateFile.IsEnabled = false;
                // If the rewrite does not start, the earlier state is restored and the method
                // returns without a message.
                if (!MtuSoftRewrite(MainWindow.camera_id, Text_UpdateFile.Text))
                {
                    MainWindow.IsCapture = true;
                    Btn_Update.IsEnabled = Btn_UpdateFile.IsEnabled = Text_UpdateFile.IsEnabled = true;
                    return;
                }

                System.Int32 comp = 0;
                float percent=0;
                int ret;

                // Polls on the UI thread. DoEvents at the end of each pass lets the progress bar
                // and label repaint between polls.
                while (true)
                {
                    lock (this)
                    {
                        // The whole window is disabled while polling, so no other settings can
                        // change mid-update. It is re-enabled only on completion or error.
                        this.IsEnabled = false;

                        try
                        {
                            ret = MtuSoftRewriteState(MainWindow.camera_id, ref comp, ref percent);
                        }
                        catch (Exception)
                        {
                            // An exception from the native call is treated like a returned -1 and
                            // ends the loop as an error.
                            ret = -1;
                        }
                    }

                    // 0 means finished and -1 means failed. Any other value updates the progress
                    // and polls again.
                    if (ret == 0)
                    {
                        this.IsEnabled = true;
                        progressBar_parcent.Value= 100;
                        label_time.Content = "100% Complete / " + comp.ToString("d") + " sec";
                        break;
                    }
                    else if (ret == -1)
                    {
                        this.IsEnabled = true;
                        label_time.Content = "software update error";
                        break;
                    }
                    else
                    {
                        // Convert.ToInt32 rounds to the nearest integer, with halves going to the
                        // even neighbour: 42.5 shows as 42 and 43.5 as 44.
                        progressBar_parcent.Value = Convert.ToInt32(percent);
                        label_time.Content = progressBar_parcent.Value.ToString() + "% Complete / " + comp.ToString("d") + " sec";
                    }
                    DoEvents();
                }
                // ret can only be 0 or -1 here, because those are the only values that leave the
                // loop.
                if (ret == 0)
                {
                    System.Windows.MessageBox.Show("software update complete", "complete", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    // On failure the message repeats the error text from the label, "software
                    // update error".
                    System.Windows.MessageBox.Show((string)label_time.Content, "error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // Capture and the file controls are turned back on after either outcome.
                MainWindow.IsCapture = true;
                Btn_Update.IsEnabled = Btn_UpdateFile.IsEnabled = Text_UpdateFile.IsEnabled = true;
            }
        }

        /// <summary>
        /// Pumps pending dispatcher work once. A nested frame is pushed, and a Background-priority
        /// callback ends it, so higher-priority work such as input and rendering runs first.
        /// </summary>
        private void DoEvents()
        {
            DispatcherFrame nestedFrame = new DispatcherFrame();

            DispatcherOperationCallback callback = new DispatcherOperationCallback(ExitFrames);
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, callback, nestedFrame);

            System.Windows.Threading.Dispatcher.PushFrame(nestedFrame);
        }
        /// <summary>
        /// Setting Continue to false makes PushFrame return once this callback has run.
        /// </summary>
        private object ExitFrames(object obj)
        {
            ((DispatcherFrame)obj).Continue = false;
            return null;
        }
        #endregion

        #region  ウィンドウ終了時の処理
        //閉じるボタン
        private void Btn_aprClose(object sender, System.Windows.RoutedEventArgs e)
        {

            // The tab index and window position are saved only when this close button is used.
            MainWindow.SettingTAB_Index = SettingTab.SelectedIndex;

            // Top and Left are kept on MainWindow so the window's position is stored for later.
            MainWindow.SettingTop = this.Top;
            MainWindow.SettingLeft = this.Left;

            this.Close();
        }

        private void G_Titlebar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, which holds in this
            // MouseLeftButtonDown handler.
            this.DragMove();
        }
        #endregion
    }
}
