/*
 * Declares P/Invoke bindings to a native shared library, mapping each C# method to a native entry
 * point by name. The library loads on the first call to any of these methods, so a missing file
 * shows up then as DllNotFoundException, not at startup. Camera turns the raw pointers and outputs
 * returned here into managed values.
 */
using System;
using System.Runtime.InteropServices;

namespace CameraLib;

/// <summary>
/// Without MarshalAs, bool uses the default P/Invoke marshaling as a 4-byte integer, where any
/// nonzero value is true.
/// </summary>
internal static class CameraSdk
{
    // module
    public const string RelativePath = "libEverImg.so";

    // sole function
    [DllImport(RelativePath, EntryPoint = "EverFootInit")]
    public static extern bool Init();

    [DllImport(RelativePath, EntryPoint = "EverFootUninit")]
    public static extern bool UnInit();

    [DllImport(RelativePath, EntryPoint = "EverFootClear")]
    public static extern bool Clear();

    [DllImport(RelativePath, EntryPoint = "EverFootInverse")]
    public static extern bool InverseBackground();

    [DllImport(RelativePath, EntryPoint = "EverFootPickImage")]
    public static extern bool CaptureResultImages();

    /// <summary>
    /// Returning IntPtr instead of string stops the marshaler from trying to free the native text,
    /// and Camera copies it with Marshal.PtrToStringAnsi.
    /// </summary>
    [DllImport(RelativePath, EntryPoint = "EverFootGetFootImage")]
    public static extern IntPtr GetSoleImageByBase64();

    [DllImport(RelativePath, EntryPoint = "EverFootGetCapImage")]
    public static extern IntPtr GetVampImageByBase64();

    [DllImport(RelativePath, EntryPoint = "EverFootPickImageCamera")]
    public static extern bool CaptureImageBySideCamera();

    [DllImport(RelativePath, EntryPoint = "EverFootGetCameraImage")]
    public static extern IntPtr GetSideCameraImage();

    [DllImport(RelativePath, EntryPoint = "EverFootGetFootCode")]
    public static extern int GetSoleCaptureErrorCode();

    [DllImport(RelativePath, EntryPoint = "EverFootGetCapCode")]
    public static extern int GetVampCaptureErrorCode();

    [DllImport(RelativePath, EntryPoint = "EverFootGetFootCodeStr")]
    public static extern IntPtr GetSoleCaptureErrorMessage();

    [DllImport(RelativePath, EntryPoint = "EverFootGetCapCodeStr")]
    public static extern IntPtr GetVampCaptureErrorMessage();

    [DllImport(RelativePath, EntryPoint = "EverFootGetFootScore")]
    public static extern int GetSoleCaptureScore();

    [DllImport(RelativePath, EntryPoint = "EverFootGetCapScore")]
    public static extern int GetVampCaptureScore();

    [DllImport(RelativePath, EntryPoint = "EverFootGetFootLen")]
    public static extern float GetFootLength();

    [DllImport(RelativePath, EntryPoint = "EverFootGetFootFrontWidth")]
    public static extern float GetFootFrontWidth();

    [DllImport(RelativePath, EntryPoint = "EverFootGetFootArchWidth")]
    public static extern float GetFootArchWidth();

    [DllImport(RelativePath, EntryPoint = "EverFootGetFootBackWidth")]
    public static extern float GetFootBackWidth();

    /// <summary>
    /// address is the frame's native address as a 64-bit integer and size is its byte length, and
    /// Camera wraps them in a Span without copying.
    /// </summary>
    [DllImport(RelativePath, EntryPoint = "EverFootGetFrameFoot")]
    public static extern bool GetSoleLiveViewData(out long address, out int size);

    [DllImport(RelativePath, EntryPoint = "EverFootGetFrameCap")]
    public static extern bool GetVampLiveViewData(out long address, out int size);

    [DllImport(RelativePath, EntryPoint = "EverFootGetFrameCamera")]
    public static extern bool GetSideCameraLiveViewData(out long address, out int size);

    /// <summary>
    /// Applies parameters written by the setters, and Camera calls it after each successful set or
    /// reset.
    /// </summary>
    [DllImport(RelativePath, EntryPoint = "EverFootConfigCapture")]
    public static extern bool EnableSettingParam();

    /// <summary>
    /// All three arguments are passed by reference, so the native side can both read and overwrite
    /// them, and Camera seeds them and reads them back.
    /// </summary>
    [DllImport(RelativePath, EntryPoint = "EverFootSetExposure")]
    public static extern bool SetExposure(ref int nMin, ref int nMax, ref int nValue);

    [DllImport(RelativePath, EntryPoint = "EverFootSetBrightness")]
    public static extern bool SetBrightness(ref int nMin, ref int nMax, ref int nValue);

    [DllImport(RelativePath, EntryPoint = "EverFootSetContrast")]
    public static extern bool SetContrast(ref int nMin, ref int nMax, ref int nValue);

    /// <summary>
    /// Fills brightness, contrast and exposure through out pointers, and Camera then calls
    /// EnableSettingParam.
    /// </summary>
    [DllImport(RelativePath, EntryPoint = "EverFootConfigReset")]
    public static extern bool ResetParameter(out int brightness, out int contrast, out int exposure);
}
