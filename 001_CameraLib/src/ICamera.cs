/*
 * Defines the camera contract that callers depend on and that CameraExtensions binds to Camera. It
 * groups lifecycle calls, capture and result retrieval, foot measurements, live-view frames, and
 * exposure, brightness and contrast control. The error methods return a numeric code paired with
 * its message text.
 */
namespace CameraLib;

public interface ICamera
{
    bool Init();

    bool UnInit();

    bool Clear();

    bool InverseBackground();

    bool CaptureResultImages();

    string GetSoleImageByBase64();

    string GetVampImageByBase64();

    bool CaptureImageBySideCamera();

    string GetSideCameraImage();

    (int, string) GetSoleCaptureError();

    (int, string) GetVampCaptureError();

    int GetSoleCaptureScore();

    int GetVampCaptureScore();

    float GetFootLength();

    float GetFrontFootWidth();

    float GetArchFootWidth();

    float GetBackFootWidth();

    byte[] GetSoleLiveViewData();

    byte[] GetVampLiveViewData();

    byte[] GetSideCameraLiveViewData();

    bool GetExposure(out int min, out int max, out int value);

    bool GetBrightness(out int min, out int max, out int value);

    bool GetContrast(out int min, out int max, out int value);

    bool SetExposure(int value);

    bool SetBrightness(int value);

    bool SetContrast(int value);

    bool ResetParameter(out int brightness, out int contrast, out int exposure);
}
