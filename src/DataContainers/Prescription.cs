using System;
using System.Collections.Generic;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// A device prescription and its settings.
    /// </summary>
    public class DeviceRxData
    {
        /// <summary>
        /// Creates a DeviceRxData with no settings
        /// </summary>
        public DeviceRxData()
        {
            DeviceRxSettings = new List<IDictionary<string, DeviceRxSetting>>();
        }

        public int InteractionID { get; set; }
        public List<IDictionary<string, DeviceRxSetting>> DeviceRxSettings { get; set; }
    }

    /// <summary>
    /// One setting of a device prescription.
    /// </summary>
    public class DeviceRxSetting
    {
        public string ID { get; set; }
        public Type ValueType { get; set; }
        public object CurrentValue { get; set; }
    }
}
