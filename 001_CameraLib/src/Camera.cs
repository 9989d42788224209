/*
 * Wraps a native foot-capture library behind ICamera, forwarding most calls to CameraSdk and
 * copying returned char pointers into managed strings. The sole and vamp live views read frame
 * dimensions from a header, copy the trailing pixel bytes into a cached OpenCV Mat, shrink it to a
 * quarter per side and encode it as BMP. Setters write a value and then call EnableSettingParam to
 * apply it.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using OpenCvSharp;

namespace CameraLib;

public class Camera : ICamera
{
    /// <summary>
    /// Grayscale Mat reused across sole live-view calls and rebuilt only when the frame size
    /// changes, so it keeps its native memory between calls.
    /// </summary>
    private Mat? _soleLiveViewMat;
    /// <summary>
    /// Three-channel counterpart for vamp frames, with the same reuse rule.
    /// </summary>
    private Mat? _vampLiveViewMat;

    public bool Init() => CameraSdk.Init();

    public bool UnInit() => CameraSdk.UnInit();

    public bool Clear() => CameraSdk.Clear();

    public bool InverseBackground() => CameraSdk.InverseBackground();

    public bool CaptureResultImages() => CameraSdk.CaptureResultImages();

    public string GetSoleImageByBase64()
    {
        var base64Ptr = CameraSdk.GetSoleImageByBase64();

        // Copies the native ANSI text, up to its first null byte, into a managed string.
        return Marshal.PtrToStringAnsi(base64Ptr)!;
    }

    public string GetVampImageByBase64()
    {
        var base64Ptr = CameraSdk.GetVampImageByBase64();

        return Marshal.PtrToStringAnsi(base64Ptr)!;
    }

    public bool CaptureImageBySideCamera() => CameraSdk.CaptureImageBySideCamera();

    public string GetSideCameraImage()
    {
        var base64Ptr = CameraSdk.GetSideCameraImage();

        return Marshal.PtrToStringAnsi(base64Ptr)!;
    }

    public (int, string) GetSoleCaptureError()
    {
        var code = CameraSdk.GetSoleCaptureErrorCode();
        var msgPtr = CameraSdk.GetSoleCaptureErrorMessage();
        var msg = Marshal.PtrToStringAnsi(msgPtr)!;

        return (code, msg);
    }

    public (int, string) GetVampCaptureError()
    {
        var code = CameraSdk.GetVampCaptureErrorCode();
        var msgPtr = CameraSdk.GetVampCaptureErrorMessage();
        var msg = Marshal.PtrToStringAnsi(msgPtr)!;

        return (code, msg);
    }

    public int GetSoleCaptureScore() => CameraSdk.GetSoleCaptureScore();

    public int GetVampCaptureScore() => CameraSdk.GetVampCaptureScore();

    public float GetFootLength() => CameraSdk.GetFootLength();

    public float GetFrontFootWidth() => CameraSdk.GetFootFrontWidth();

    public float GetArchFootWidth() => CameraSdk.GetFootArchWidth();

    public float GetBackFootWidth() => CameraSdk.GetFootBackWidth();

    public unsafe byte[]? GetSoleLiveViewData()
    {
        // When the SDK reports failure, null is returned and the cached Mat is left as it was.
        if (!CameraSdk.GetSoleLiveViewData(out var address, out var size))
        {
            return null;
        }

        var ptr = new IntPtr(address);
        var dataSpan = new Span<byte>((void*)ptr, size);

        // Width and height are read as little-endian 32-bit integers from bytes 18–21 and 22–25 of
        // the frame header.
        var width = dataSpan[18] | (dataSpan[19] << 8) | (dataSpan[20] << 16) | (dataSpan[21] << 24);
        var height = dataSpan[22] | (dataSpan[23] << 8) | (dataSpan[24] << 16) | (dataSpan[25] << 24);

        // One byte per pixel, so a 1280x960 frame gives 1,228,800 pixel bytes.
        var matDataLen = width * height;

        // On the first call the cached Mat is null, so the lifted comparison is true and a Mat is
        // allocated.
        if (width != _soleLiveViewMat?.Width || height != _soleLiveViewMat?.Height)
        {
            _soleLiveViewMat?.Dispose();
            _soleLiveViewMat = new Mat(height, width, MatType.CV_8UC1);
        }

        var matSpan = new Span<byte>((void*)_soleLiveViewMat.DataStart, matDataLen);
        // Pixels are taken from the end of the buffer, which skips whatever header comes before
        // them, whatever its length.
        var sourceSpan = dataSpan.Slice(size - matDataLen, matDataLen);

        sourceSpan.CopyTo(matSpan);

        // Integer division shrinks each side to a quarter, for example 1280x960 to 320x240, and
        // zero scale factors make Resize use the given size.
        var resizeMat = _soleLiveViewMat
            .Resize(new Size(width / 4, height / 4), 0, 0);

        // The resized Mat is a new allocation and is disposed after encoding, while the cached Mat
        // is kept.
        using (resizeMat)
        {
            return resizeMat.ToBytes(".bmp");
        }
    }

    public unsafe byte[]? GetVampLiveViewData()
    {
        if (!CameraSdk.GetVampLiveViewData(out var address, out var size))
        {
            return null;
        }

        var ptr = new IntPtr(address);

        var dataSpan = new Span<byte>((void*)ptr, size);
        var width = dataSpan[18] | (dataSpan[19] << 8) | (dataSpan[20] << 16) | (dataSpan[21] << 24);
        var height = dataSpan[22] | (dataSpan[23] << 8) | (dataSpan[24] << 16) | (dataSpan[25] << 24);

        // Three bytes per pixel, so a 1280x960 frame needs 3,686,400 bytes.
        var matDataLen = width * height * 3;

        if (width != _vampLiveViewMat?.Width || height != _vampLiveViewMat?.Height)
        {
            _vampLiveViewMat?.Dispose();
            _vampLiveViewMat = new Mat(height, width, MatType.CV_8UC3);
        }

        var matSpan = new Span<byte>((void*)_vampLiveViewMat.DataStart, matDataLen);
        var sourceSpan = dataSpan.Slice(size - matDataLen, matDataLen);

        sourceSpan.CopyTo(matSpan);

        var resizeMat = _vampLiveViewMat
            .Resize(new Size(width / 4, height / 4), 0, 0);

        using (resizeMat)
        {
            // Flips the image upside down about the horizontal axis, in place, before encoding;
            // the sole view is not flipped.
            Cv2.Flip(resizeMat, resizeMat, FlipMode.X);
            return resizeMat.ToBytes(".bmp");
        }
    }

    public unsafe byte[]? GetSideCameraLiveViewData()
    {
        if (!CameraSdk.GetSideCameraLiveViewData(out var address, out var size))
        {
            return null;
        }

        var ptr = new IntPtr(address);
        var dataSpan = new Span<byte>((void*)ptr, size);
        // Side-camera frames are copied whole into a managed array, with no header parsing,
        // resizing or re-encoding.
        return dataSpan.ToArray();
    }

    public bool GetExposure(out int min, out int max, out int value)
    {
        min = 0;
        max = 0;
        // The SDK setter receives min, max and value seeded as 0, 0 and -1000, and whatever it
        // writes back through the refs is returned.
        value = -1000;

        // The SDK's return value is discarded, and this method reports true in every case.
        _ = CameraSdk.SetExposure(ref min, ref max, ref value);

        return true;
    }

    public bool GetBrightness(out int min, out int max, out int value)
    {
        min = 0;
        max = 0;
        value = -1000;

        _ = CameraSdk.SetBrightness(ref min, ref max, ref value);

        return true;
    }

    public bool GetContrast(out int min, out int max, out int value)
    {
        min = 0;
        max = 0;
        value = -1000;

        _ = CameraSdk.SetContrast(ref min, ref max, ref value);

        return true;
    }

    public bool SetExposure(int value)
    {
        // min and max are passed only because the native signature takes refs, and their returned
        // values are dropped.
        var min = 0;
        var max = 0;

        if (!CameraSdk.SetExposure(ref min, ref max, ref value))
        {
            return false;
        }

        // The new value is applied through EnableSettingParam only after the write succeeds, and
        // that call's result becomes the return value.
        return CameraSdk.EnableSettingParam();
    }

    public bool SetBrightness(int value)
    {
        var min = 0;
        var max = 0;

        if (!CameraSdk.SetBrightness(ref min, ref max, ref value))
        {
            return false;
        }

        return CameraSdk.EnableSettingParam();
    }

    public bool SetContrast(int value)
    {
        var min = 0;
        var max = 0;

        if (!CameraSdk.SetContrast(ref min, ref max, ref value))
        {
            return false;
        }

        return CameraSdk.EnableSettingParam();
    }

    public bool ResetParameter(out int brightness, out int contrast, out int exposure)
    {
        if (!CameraSdk.ResetParameter(out brightness, out contrast, out exposure))
        {
            return false;
        }

        return CameraSdk.EnableSettingParam();
    }
}
