/*
 * Declares the native camera functions exported by mtu.dll as static P/Invoke methods, together
 * with the setting ranges and starting values used with them. Methods taking a CameraId address
 * one camera by that number, and MtuOpenSerialNo hands the number back through its ref argument.
 * Setters return a bool and getters do the same, writing the value into a ref parameter. Text
 * travels in StringBuilder buffers paired with an explicit size, since the native side receives
 * only a pointer.
 */
using System.Text;
using System.Runtime.InteropServices; //DllImportに必要

class Mtu
{
    /// <summary>
    /// LED levels run from 0 to 64, and the default equals the minimum.
    /// </summary>
    public const int led_max = 64;
    public const int led_min = 0;
    public const int led_default = 0;
    /// <summary>
    /// Analog gain bounds; the default of 150 in both default classes lies inside 0 to 240.
    /// </summary>
    public const int gain_max = 240;
    public const int gain_min = 0;
    /// <summary>
    /// Exposure is negative here, so the largest allowed value is 0 and the smallest is -13; the
    /// default of -6 sits between them.
    /// </summary>
    public const int exposure_max = 0;
    public const int exposure_min = -13;
    /// <summary>
    /// 65535 is the largest ushort, matching the ushort parameters of MtuSetDigitalGain, so every
    /// value in this range converts without loss.
    /// </summary>
    public const int digital_gain_max = 65535;
    public const int digital_gain_min = 0;
    /// <summary>
    /// Shutter values are passed as ushort; the range starts at 1, not 0, and tops out at 65530,
    /// just below the ushort limit.
    /// </summary>
    public const int shutter_min = 1;
    public const int shutter_max = 65530;
    public const int shutter_default = 1;

    /// <summary>
    /// MTU2_default and MTU_default hold the same numbers but are separate constants, so editing
    /// one leaves the other unchanged.
    /// </summary>
    public static class MTU2_default
    {
        public const int gain = 150;
        public const int exposure = -6;
        /// <summary>
        /// The four digital gains follow the argument order of MtuSetDigitalGain: greenR, red,
        /// blue, greenB.
        /// </summary>
        public const int digital_gain_greenR = 266;
        public const int digital_gain_red = 378;
        public const int digital_gain_blue = 494;
        public const int digital_gain_greenB = 270;
    }

    public static class MTU_default
    {
        public const int gain = 150;
        public const int exposure = -6;
        public const int digital_gain_greenR = 266;
        public const int digital_gain_red = 378;
        public const int digital_gain_blue = 494;
        public const int digital_gain_greenB = 270;
    }

    [DllImport("mtu.dll", EntryPoint = "MtuOpen")]
    public static extern int MtuOpen(int CameraId, int width, int height , double fps, System.Text.StringBuilder type);
    [DllImport("mtu.dll", EntryPoint = "MtuOpenSerialNo")]
    public static extern int MtuOpenSerialNo(System.Text.StringBuilder SerialNo, ref int CameraId, int width, int height, double fps);
    [DllImport("mtu.dll", EntryPoint = "MtuClose")]
    public static extern void MtuClose(int CameraId);
    [DllImport("mtu.dll", EntryPoint = "MtuGetBufferSize")]
    public static extern int MtuGetBufferSize(int CameraId);
    [DllImport("mtu.dll", EntryPoint = "MtuGetDevice")]
    public static extern int MtuGetDevice(System.Text.StringBuilder devicename, int size);
    [DllImport("mtu.dll", EntryPoint = "MtuGetDeviceWithSerialNo")]
    public static extern int MtuGetDeviceWithSerialNo(System.Text.StringBuilder devicename, int size);
    [DllImport("mtu.dll", EntryPoint = "MtuGetFormat")]
    public static extern bool MtuGetFormat(int CameraId, System.Text.StringBuilder format, int size);
    [DllImport("mtu.dll", EntryPoint = "MtuReceiveImage")]
    public static extern bool MtuReceiveImage(int CameraId, byte[] data);
    [DllImport("mtu.dll", EntryPoint = "MtuSetLed")]
    public static extern bool MtuSetLed(int CameraId, int level);
    [DllImport("mtu.dll", EntryPoint = "MtuGetLed")]
    public static extern bool MtuGetLed(int CameraId, ref int level);
    [DllImport("mtu.dll", EntryPoint = "MtuSetGain")]
    public static extern bool MtuSetGain(int CameraId, int level);
    [DllImport("mtu.dll", EntryPoint = "MtuGetGain")]
    public static extern bool MtuGetGain(int CameraId, ref int level);
    [DllImport("mtu.dll", EntryPoint = "MtuSetExposure")]
    public static extern bool MtuSetExposure(int CameraId, int level);
    [DllImport("mtu.dll", EntryPoint = "MtuGetExposure")]
    public static extern bool MtuGetExposure(int CameraId, ref int level);
    [DllImport("mtu.dll", EntryPoint = "MtuSetCameraNo")]
    public static extern bool MtuSetCameraNo(int CameraId, int no);
    [DllImport("mtu.dll", EntryPoint = "MtuGetCameraNo")]
    public static extern bool MtuGetCameraNo(int CameraId, ref int no);
    [DllImport("mtu.dll", EntryPoint = "MtuSetColorBar")]
    public static extern bool MtuSetColorBar(int CameraId, int onoff);
    [DllImport("mtu.dll", EntryPoint = "MtuGetColorBar")]
    public static extern bool MtuGetColorBar(int CameraId, ref int onoff);
    [DllImport("mtu.dll", EntryPoint = "MtuCameraRecognition")]
    public static extern bool MtuCameraRecognition(int CameraId, ref byte Camera);
    [DllImport("mtu.dll", EntryPoint = "MtuUSBMode")]
    public static extern bool MtuUSBMode(int CameraId, ref byte usb);
    [DllImport("mtu.dll", EntryPoint = "MtuGPIODirection")]
    public static extern bool MtuGPIODirection(int CameraId, byte Dir);
    [DllImport("mtu.dll", EntryPoint = "MtuGPIOOutput")]
    public static extern bool MtuGPIOOutput(int CameraId, byte Output);
    [DllImport("mtu.dll", EntryPoint = "MtuGPIOInput")]
    public static extern bool MtuGPIOInput(int CameraId, ref byte Input);
    [DllImport("mtu.dll", EntryPoint = "MtuTemperature")]
    public static extern bool MtuTemperature(int CameraId, int CameraNo, ref int Temp);
    [DllImport("mtu.dll", EntryPoint = "MtuSetDigitalGain")]
    public static extern bool MtuSetDigitalGain(int CameraId, ushort greenR, ushort red, ushort blue, ushort greenB);
    [DllImport("mtu.dll", EntryPoint = "MtuGetDigitalGain")]
    public static extern bool MtuGetDigitalGain(int CameraId, ref ushort greenR, ref ushort red, ref ushort blue, ref ushort greenB);
    [DllImport("mtu.dll", EntryPoint = "MtuSetShutter")]
    public static extern bool MtuSetShutter(int CameraId, ushort data);
    [DllImport("mtu.dll", EntryPoint = "MtuGetShutter")]
    public static extern bool MtuGetShutter(int CameraId, ref ushort data);
    [DllImport("mtu.dll", EntryPoint = "MtuGetSerialNo")]
    public static extern bool MtuGetSerialNo(int CameraId, ref uint SerialNo);
    [DllImport("mtu.dll", EntryPoint = "MtuVersion")]
    public static extern bool MtuVersion(int CameraId, System.Text.StringBuilder version, int size);
    [DllImport("mtu.dll", EntryPoint = "MtuDLLVersion")]
    public static extern bool MtuDLLVersion(System.Text.StringBuilder version, int size);
    [DllImport("mtu.dll", EntryPoint = "MtuSetPixelDefectOnOff")]
    public static extern bool MtuSetPixelDefectOnOff(int CameraId, int onoff);
    [DllImport("mtu.dll", EntryPoint = "MtuGetPixelDefectOnOff")]
    public static extern bool MtuGetPixelDefectOnOff(int CameraId, ref int onoff);
    [DllImport("mtu.dll", EntryPoint = "MtuSetShadingCorrectionOnOff")]
    public static extern bool MtuSetShadingCorrectionOnOff(int CameraId, int onoff);
    [DllImport("mtu.dll", EntryPoint = "MtuGetShadingCorrectionOnOff")]
    public static extern bool MtuGetShadingCorrectionOnOff(int CameraId, ref int onoff);
    [DllImport("mtu.dll", EntryPoint = "MtuSetPixelDefect")]
    public static extern bool MtuSetPixelDefect(int CameraId, int CameraNo, int ImageSize, ref ushort Point);
}
