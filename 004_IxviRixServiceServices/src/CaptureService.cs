/*
 * Wraps an ICamera so callers get live-view frames, captured result images as base64 strings, and
 * exposure, brightness and contrast readings and settings. Blocking camera calls are moved onto
 * the thread pool with Task.Run. The constructor reads three image files once and keeps their
 * bytes, and a live-view method returns these bytes whenever the camera yields null. Each capture
 * method first triggers a capture and fetches the image only if that trigger reports success. Init
 * and the setters pass the camera's boolean result back unchanged.
 */
using CameraLib;
using IxviRix.Service.Models.Dtos;
using Microsoft.Extensions.Logging;

namespace IxviRix.Service.Services
{
    /// <summary>
    /// 拍摄服务
    /// </summary>
    public class CaptureService
    {
        private readonly ILogger<CaptureService> _logger;
        private readonly ICamera _camera;
        /// <summary>
        /// Fallback for GetPreviewImageAsync, held for the service's lifetime so the file is read
        /// only once.
        /// </summary>
        private readonly byte[] _noConnectImageData; //鞋底预览图
        /// <summary>
        /// Fallback used by GetSolePreviewBySideCameraAsync when the side camera returns no frame.
        /// </summary>
        private readonly byte[] _noConnectImageData2; //鞋面预览图
        /// <summary>
        /// Fallback used by GetAnnexImageAsync when the vamp live view returns no frame.
        /// </summary>
        private readonly byte[] _transparentImageData; //透明图

        /// <inheritdoc />
        public CaptureService(ILogger<CaptureService> logger, ICamera camera)
        {
            _logger = logger;
            _camera = camera;

            // The files are checked and read in order, and the first missing one throws. The
            // service therefore cannot be constructed unless all three files sit in the
            // application base directory.
            var noConnectImagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "noConnectImage.jpg");
            if (!File.Exists(noConnectImagePath))
            {
                throw new Exception($"{nameof(CaptureService)} 获取鞋底预览图发生异常。 {nameof(noConnectImagePath)}:{noConnectImagePath} 文件不存在");
            }
            _noConnectImageData = File.ReadAllBytes(noConnectImagePath);
            var noConnectImage2Path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "noConnectImage2.jpg");
            if (!File.Exists(noConnectImage2Path))
            {
                throw new Exception($"{nameof(CaptureService)} 获取鞋面彩色预览图发生异常。 {nameof(noConnectImage2Path)}:{noConnectImage2Path} 文件不存在");
            }
            _noConnectImageData2 = File.ReadAllBytes(noConnectImage2Path);

            var transparentImagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "transparentImage.png");
            if (!File.Exists(transparentImagePath))
            {
                throw new Exception($"{nameof(CaptureService)} 获取鞋面预览图发生异常。 {nameof(transparentImagePath)}:{transparentImagePath} 文件不存在");
            }
            _transparentImageData = File.ReadAllBytes(transparentImagePath);
        }

        /// <summary>
        /// 初始化相机服务
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            // Returns the camera's result as is. Nothing in this class records whether
            // initialisation succeeded, and the other methods do not check it.
            return _camera.Init();
        }

        /// <summary>
        /// 鞋底图预览
        /// </summary>
        /// <returns></returns>
        public async Task<byte[]> GetPreviewImageAsync()
        {
            // The ?? replaces a null frame with the cached bytes, so the caller gets an image to
            // display instead of null while the camera is not delivering frames.
            return await Task.Run(() => { return _camera.GetSoleLiveViewData() ?? _noConnectImageData; });
        }

        /// <summary>
        /// 鞋面图预览
        /// </summary>
        /// <returns></returns>
        public async Task<byte[]> GetAnnexImageAsync()
        {
            return await Task.Run(() => { return _camera.GetVampLiveViewData() ?? _transparentImageData; });
        }

        /// <summary>
        /// 获取鞋底鞋面结果图
        /// </summary>
        /// <returns></returns>
        public async Task<string[]> GetResultImagesAsync()
        {
            // The capture must succeed before either image is fetched. If it fails, the task
            // result is null rather than an array. An empty image does not stop the method: the
            // array still holds two entries, sole at index 0 and vamp at index 1, and the empty
            // one is left as the camera returned it.
            return await Task.Run(() =>
            {
                var res = _camera.CaptureResultImages();
                if (!res)
                {
                    _logger.LogError($"{nameof(GetResultImagesAsync)} 结果图拍摄失败。 {nameof(res)}:{res}");
                    return null;
                }
                var soleImage = _camera.GetSoleImageByBase64();
                if (string.IsNullOrWhiteSpace(soleImage))
                {
                    _logger.LogError("GetResultImagesAsync 鞋底图获取失败。返回为空");
                }
                var annexImage = _camera.GetVampImageByBase64();
                if (string.IsNullOrWhiteSpace(annexImage))
                {
                    Console.WriteLine("GetResultImagesAsync 鞋面图获取失败。返回为空");
                }
                // Callers must check each entry, since either can be null or blank while the other
                // is valid.
                return new string[2] { soleImage, annexImage };
            });
        }

        /// <summary>
        /// 获取侧边相机鞋底的emoji彩图预览数据
        /// </summary>
        /// <returns></returns>
        public async Task<byte[]> GetSolePreviewBySideCameraAsync()
        {
            // Same pattern as the other previews, but it reads the side camera and falls back to
            // the second no-connect image.
            return await Task.Run(() => { return _camera.GetSideCameraLiveViewData() ?? _noConnectImageData2; });
        }

        /// <summary>
        /// 通过侧边相机获取鞋底的emoji彩图
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetSoleResultBySideCameraAsync()
        {
            // Trigger first, then fetch. A failed trigger gives null, while a successful trigger
            // followed by an empty fetch passes the blank string through after logging it.
            return await Task.Run(() =>
            {
                var res = _camera.CaptureImageBySideCamera();
                if (!res)
                {
                    _logger.LogError($"{nameof(GetSoleResultBySideCameraAsync)} 侧边相机拍摄的鞋底结果图拍摄失败。 {nameof(res)}:{res}");
                    return null;
                }
                var base64 = _camera.GetSideCameraImage();
                if (string.IsNullOrWhiteSpace(base64))
                {
                    _logger.LogError("GetSoleResultBySideCameraAsync 侧边相机拍摄的鞋底图获取失败。返回为空");
                }
                return base64;
            });
        }

        /// <summary>
        /// 获取曝光、亮度、对比度
        /// </summary>
        /// <returns></returns>
        public async Task<DeviceParameterDto> GetDeviceParameterAsync()
        {
            return await Task.Run(() =>
            {
                // All three reads run even when an earlier one fails, and their out values are
                // copied into the DTO regardless. IsSuccess is true only when all three reads
                // succeed. For example, if exposure and contrast succeed but brightness fails,
                // IsSuccess is false but the exposure and contrast fields still carry usable
                // values.
                var res = _camera.GetExposure(out int minExposure, out int maxExposure, out int curExposure);
                if (!res)
                {
                    _logger.LogError($"{nameof(GetDeviceParameterAsync)} 获取曝光失败");
                }
                var res2 = _camera.GetBrightness(out int minBrightness, out int maxBrightness, out int curBrightness);
                if (!res2)
                {
                    _logger.LogError($"{nameof(GetDeviceParameterAsync)} 获取亮度失败");
                }
                var res3 = _camera.GetContrast(out int minContrast, out int maxContrast, out int curContrast);
                if (!res3)
                {
                    _logger.LogError($"{nameof(GetDeviceParameterAsync)} 获取对比度失败");
                }
                // The service's own assembly version is bundled with the device readings so one
                // call returns both.
                var version = GetAssemblyVersion();
                return new DeviceParameterDto()
                {
                    IsSuccess = res && res2 && res3,
                    MaxExposure = maxExposure,
                    MinExposure = minExposure,
                    CurrentExposure = curExposure,
                    MaxBrightness = maxBrightness,
                    MinBrightness = minBrightness,
                    CurrentBrightness = curBrightness,
                    MaxContrast = maxContrast,
                    MinContrast = minContrast,
                    CurrentContrast = curContrast,
                    Version = version
                };
            });
        }

        /// <summary>
        /// 获取版本号
        /// </summary>
        /// <returns></returns>
        private string GetAssemblyVersion()
        {
            // Null when the assembly name carries no version.
            return GetType().Assembly.GetName().Version?.ToString();
        }

        /// <summary>
        /// 设置曝光
        /// </summary>
        /// <param name="exposure"></param>
        /// <returns></returns>
        public bool SetExposure(int exposure)
        {
            // The value goes to the camera without a range check. Any limits are applied by the
            // camera, and its min and max can be read through GetDeviceParameterAsync.
            var res = _camera.SetExposure(exposure);
            if (!res)
            {
                Console.WriteLine($"{nameof(SetExposure)} 设置曝光失败。 {nameof(exposure)}:{exposure}");
            }
            return res;
        }

        /// <summary>
        /// 设置亮度
        /// </summary>
        /// <param name="brightness"></param>
        /// <returns></returns>
        public bool SetBrightness(int brightness)
        {
            var res = _camera.SetBrightness(brightness);
            if (!res)
            {
                Console.WriteLine($"{nameof(SetBrightness)} 设置亮度失败。 {nameof(brightness)}:{brightness}");
            }
            return res;
        }

        /// <summary>
        /// 设置对比度
        /// </summary>
        /// <param name="contrast"></param>
        /// <returns></returns>
        public bool SetContrast(int contrast)
        {
            var res = _camera.SetContrast(contrast);
            if (!res)
            {
                Console.WriteLine($"{nameof(SetContrast)} 设置对比度失败。 {nameof(contrast)}:{contrast}");
            }
            return res;
        }

        /// <summary>
        /// 清空设备显示
        /// </summary>
        public bool ClearDevice()
        {
            // Reports the camera's result. A failure is only written to the console and not
            // thrown.
            var res = _camera.Clear();
            if (!res)
            {
                Console.WriteLine($"ClearDevice 清空设备显示失败。");
            }
            return res;
        }

        /// <summary>
        /// 重置参数
        /// </summary>
        /// <returns></returns>
        public async Task<DeviceParameterDto> ResetParameterAsync()
        {
            return await Task.Run(() =>
            {
                // Only the three current values and IsSuccess are filled. The min and max fields
                // keep their defaults, so a caller that needs ranges after a reset must call
                // GetDeviceParameterAsync.
                var res = _camera.ResetParameter(out int brightness, out int contrast, out int exposure);
                if (!res)
                {
                    Console.WriteLine("ResetParameterAsync 重置设备参数失败。");
                }
                return new DeviceParameterDto
                {
                    IsSuccess = res,
                    CurrentBrightness = brightness,
                    CurrentContrast = contrast,
                    CurrentExposure = exposure,
                };
            });
        }
    }
}
