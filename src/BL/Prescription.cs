using Encore.BL.Infrastructure;
using Encore.BL.Interface.Prescription;
using Encore.DAL.Interface;
using Encore.DataContainers.Prescription;
using Encore.DI;

namespace Encore.BL.Prescription
{
    /// <summary>
    /// The business object of a patient's device prescription.
    /// </summary>
    public class DeviceRxBO : BusinessLogicObject<DeviceRxData>, IDeviceRxBO
    {
        /// <summary>
        /// Data becomes the patient's latest DeviceRx; its InteractionID is 0 when there is none
        /// </summary>
        public void LoadByPatientID(int patientId)
        {
            IPatientTherapyDataDataAccess iptdda = (IPatientTherapyDataDataAccess)DIContext.GetObject("PatientTherapyDataDataAccess");
            Data = new DeviceRxData();
            Data.InteractionID = iptdda.GetLatestDeviceRxInteractionID(patientId);
        }
    }
}
