/*
 * Exposes HTTP endpoints for a capture device, with nearly every action handing straight to the
 * injected CaptureService. Image actions return the service's data as JPEG file responses, result
 * actions return strings, and parameter actions read, reset or set a single device value. The
 * three setters read a bare integer from the request body, call the service, then log the
 * requested value and pass back the service's boolean.
 */
using System.Threading.Tasks;
using IxviRix.Service.Models.Dtos;
using IxviRix.Service.Services;
using Framework.Core.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Embed.WebApi.Controllers
{
    public class CaptureController : BaseController
    {
        private readonly ILogger<CaptureController> _logger;
        private readonly CaptureService _captureService;

        public CaptureController(ILogger<CaptureController> logger, CaptureService captureService)
        {
            _logger = logger;
            _captureService = captureService;
        }

        [HttpPost("Init")]
        public bool Init()
        {
            return _captureService.Init();
        }

        [HttpGet("Preview")]
        public async Task<IActionResult> GetPreviewImage()
        {
            var image = await _captureService.GetPreviewImageAsync();
            // The content type is fixed as JPEG whatever the service returned; the annex and
            // side-camera previews follow the same pattern.
            return File(image, "image/JPEG");
        }

        [HttpGet("Annex")]
        public async Task<IActionResult> GetAnnexImage()
        {
            var image = await _captureService.GetAnnexImageAsync();
            return File(image, "image/JPEG");
        }

        [HttpGet("SolePreviewBySideCamera")]
        public async Task<IActionResult> GetSolePreviewBySideCamera()
        {
            var image = await _captureService.GetSolePreviewBySideCameraAsync();
            return File(image, "image/JPEG");
        }

        [HttpGet("CaptureResults")]
        public async Task<string[]> GetCaptureResults()
        {
            return await _captureService.GetResultImagesAsync();
        }

        [HttpGet("SoleResultBySideCamera")]
        public async Task<string> GetSoleResultBySideCamera()
        {
            return await _captureService.GetSoleResultBySideCameraAsync();
        }


        [HttpGet("Parameter")]
        public async Task<DeviceParameterDto> GetParameter()
        {
            return await _captureService.GetDeviceParameterAsync();
        }

        [HttpPatch("Exposure")]
        public bool SetExposure([FromBody] int exposure)
        {
            // The body must be a bare JSON number such as 50, not an object; logging follows the
            // call, so a value the service rejects (result false) is still logged.
            var result = _captureService.SetExposure(exposure);
            _logger.LogInformation($"{nameof(SetExposure)} {nameof(exposure)}:{exposure}");
            return result;
        }

        [HttpPatch("Brightness")]
        public bool SetBrightness([FromBody] int brightness)
        {
            var result = _captureService.SetBrightness(brightness);
            _logger.LogInformation($"{nameof(SetBrightness)} {nameof(brightness)}:{brightness}");
            return result;
        }

        [HttpPatch("Contrast")]
        public bool SetContrast([FromBody] int contrast)
        {
            var result = _captureService.SetContrast(contrast);
            _logger.LogInformation($"{nameof(SetContrast)} {nameof(contrast)}:{contrast}");
            return result;
        }

        [HttpPost("Clear")]
        public bool Clear()
        {
            return _captureService.ClearDevice();
        }
        
        [HttpPost("Exit")]
        public bool Exit()
        {
            return true;
        }

        [HttpPost("ResetParameter")]
        public async Task<DeviceParameterDto> ResetParameter()
        {
            // Returns the DTO the service produces after resetting, the same shape as the
            // Parameter GET, so a client can refresh its values without a second request.
            return await _captureService.ResetParameterAsync();
        }
    }
}
