using System.Collections.Generic;
using System.Text;
using Encore.DataContainers.Prescription;
using Encore.MediaController.Common;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Encore.BL.Encoder
{
    /// <summary>
    /// Encodes device prescriptions into settings for media.
    /// </summary>
    public static class Encoder
    {
        /// <summary>
        /// A setting of the type whose data is one ID=value line for each setting of the prescription
        /// </summary>
        public static Setting EncodeSettings(DeviceRxData deviceRxData, string deviceModel, MediaControllerSettingType settingType, int transportMedia)
        {
            StringBuilder data = new StringBuilder();
            foreach (IDictionary<string, DeviceRxSetting> deviceSettings in deviceRxData.DeviceRxSettings)
            {
                foreach (DeviceRxSetting deviceSetting in deviceSettings.Values)
                {
                    data.Append(deviceSetting.ID).Append('=').Append(deviceSetting.CurrentValue).Append('\n');
                }
            }
            Setting setting = new Setting();
            setting.SettingType = settingType;
            setting.Data = data.ToString();
            return setting;
        }
    }
}
