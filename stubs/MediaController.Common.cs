// Stand-in for Encore.MediaController.Common, the types of the smart card service's client: a few
// members each, those that this project and the MediaController stand-in use.
namespace Encore.MediaController.Common
{
    public enum MediaControllerStatus
    {
        MC_OK,
        MC_COMMUNICATION_ERROR,
        MC_MEDIA_NOT_PRESENT,
        MC_FILE_NOT_FOUND,
        MC_NOT_INITIALIZED
    }

    public enum MCTransportTypes
    {
        UNSPECIFIED,
        SC,
        UDF,
        DIRECT,
        MODEM,
        WIFI,
        OUTSIDE_SOURCE,
        ALL
    }

    public enum MediaControllerLogType
    {
        MC_MSDDATA
    }

    public enum MediaControllerSettingType
    {
        STANDARD
    }

    public enum DeviceMediaClass
    {
        SMART_CARD,
        DEVICE
    }

    public enum MCDevicePropertyNames
    {
        USAGE_HOURS,
        BLOWER_HOURS,
        HUMIDIFIER_TYPE
    }

    /// <summary>
    /// A reader and the media in it.
    /// </summary>
    public class MediaDescriptor
    {
        public string MediaID { get; set; }
        public int TransportMedia { get; set; }
        public string DeviceSN { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceFirmwareVersion { get; set; }
    }
}
