/*
 * Carries a success flag, the minimum, maximum and current values of exposure, brightness and
 * contrast, and a version string; the tests read these back as camel-cased JSON properties from
 * api/Capture/Parameter.
 */
namespace IxviRix.Service.Models.Dtos
{
    /// <summary>
    /// 设备参数
    /// </summary>
    public class DeviceParameterDto
    {
        public bool IsSuccess { get; set; }

        public int MinExposure { get; set; }

        public int MaxExposure { get; set; }

        public int CurrentExposure { get; set; }

        public int MinBrightness { get; set; }

        public int MaxBrightness { get; set; }

        public int CurrentBrightness { get; set; }

        public int MinContrast { get; set; }

        public int MaxContrast { get; set; }

        public int CurrentContrast { get; set; }

        public string Version { get; set; }
    }
}
