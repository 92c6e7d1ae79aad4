using Encore.MediaController.Common;

namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>
    /// A log read from a device.
    /// </summary>
    public class LogContainer
    {
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// A block of settings to write to media.
    /// </summary>
    public class Setting
    {
        public MediaControllerSettingType SettingType { get; set; }
        public string Data { get; set; }
    }
}
