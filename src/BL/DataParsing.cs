using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DI;
using Encore.MediaController.Common;

namespace Encore.BL.DataParsing
{
    /// <summary>
    /// Stores the data that media gave.
    /// </summary>
    public static class DataStore
    {
        # region Public Methods
        /// <summary>
        /// Stores a smart card image as a new interaction, unless the patient already has that image
        /// </summary>
        public static DeviceDataUploadStatus InsertSmartCardData(byte[] data, int patientId, out int interactionId)
        {
            interactionId = 0;
            if (data == null || data.Length == 0)
            {
                return DeviceDataUploadStatus.NoData;
            }
            IPatientTherapyDataDataAccess iptdda = TherapyDataAccess();
            interactionId = iptdda.GetSmartCardInteractionID(patientId, data);
            if (interactionId > 0)
            {
                return DeviceDataUploadStatus.OldData;
            }
            interactionId = iptdda.InsertDeviceData(TransportTypes.SC, patientId, data, null, null, null, 0);
            return DeviceDataUploadStatus.NewDataImported;
        }

        /// <summary>
        /// Stores a device log, whose first four bytes are its app session id (little-endian), as a
        /// new interaction; with checkForOldData, not when the patient and device have that session already
        /// </summary>
        public static DeviceDataUploadStatus InsertUDFDeviceLog(TransportTypes transport, int patientId, string deviceSN, string deviceModel,
            string firmwareVersion, byte[] data, bool checkForOldData, out int interactionId)
        {
            interactionId = 0;
            if (data == null || data.Length < 4)
            {
                return DeviceDataUploadStatus.NoData;
            }
            uint appSessionId = BinaryPrimitives.ReadUInt32LittleEndian(data);
            IPatientTherapyDataDataAccess iptdda = TherapyDataAccess();
            if (checkForOldData)
            {
                interactionId = iptdda.GetDeviceLogInteractionID(patientId, deviceSN, appSessionId);
                if (interactionId > 0)
                {
                    return DeviceDataUploadStatus.OldData;
                }
            }
            interactionId = iptdda.InsertDeviceData(transport, patientId, data, deviceSN, deviceModel, firmwareVersion, appSessionId);
            return DeviceDataUploadStatus.NewDataImported;
        }

        /// <summary>
        /// The highest app session stored for the patient and device, 0 when none
        /// </summary>
        public static uint GetLatestPatientAppSessionIdBySerial(Guid patientGuid, string deviceSN)
        {
            return TherapyDataAccess().GetLatestAppSessionID(patientGuid, deviceSN);
        }

        /// <summary>
        /// Stores the properties of the patient's device; false when the patient does not exist
        /// </summary>
        public static bool InsertDeviceProperties(IDictionary<MCDevicePropertyNames, string> properties, int patientId, string deviceSN,
            string deviceModel, string firmwareVersion)
        {
            IPatientDataAccess ipda = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");
            if (!ipda.PatientExists(patientId))
            {
                return false;
            }
            IPatientTherapyDataDataAccess iptdda = TherapyDataAccess();
            foreach (KeyValuePair<MCDevicePropertyNames, string> property in properties)
            {
                iptdda.SaveDeviceProperty(patientId, deviceSN, deviceModel, firmwareVersion, property.Key.ToString(), property.Value);
            }
            return true;
        }
        # endregion

        # region Private Methods
        private static IPatientTherapyDataDataAccess TherapyDataAccess()
        {
            return (IPatientTherapyDataDataAccess)DIContext.GetObject("PatientTherapyDataDataAccess");
        }
        # endregion
    }
}
