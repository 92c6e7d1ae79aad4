/*
 * Validates and stores phone-in and VIC compliance interactions, and wraps a media controller so
 * callers can list readers, prepare, read, erase and write patient devices. Downloaded therapy
 * data goes into DataStore, and downloaded interactions can be moved from one patient to another,
 * which recalculates both patients and adds a note to each. Each database path gets its own
 * DALTransaction from DIContext and runs in a fixed order: begin, write, HL7 flagging, commit. On
 * failure the transaction is rolled back. The HL7 step reads the company's HL7 settings and, where
 * they allow it, marks the new interaction and the patient's current device prescription as
 * pending. The user and company come from Thread.CurrentPrincipal on every call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;

using Encore.Exception;
using Encore.Logger;
using Encore.DI;
using Encore.BL.Infrastructure;
using Encore.BL.Validation.Interface;
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.DataContainers.People;
using Encore.DataContainers.Prescription;
using Encore.DataContainers.Security;
using Encore.MediaController.Common;
using Encore.MediaController;
using Encore.SqlServer.Contract;
using Encore.BL.DataParsing;
using Encore.BL.Encoder;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Obtedex.HL7.HL7Encore.DAL.Interface;


namespace Encore.BL.ComplianceInformation
{
    /// <summary>
    /// The only state kept between calls is the four collaborators set in the constructor. The
    /// media controller, transactions and HL7 data access are fetched fresh inside each method that
    /// uses them.
    /// </summary>
    public class ComplianceInfoManagement
    {

        # region Member Fields
        /// <summary>
        /// Therapy data access. It does the phone-in and VIC inserts and the reassignment of an
        /// interaction between patients.
        /// </summary>
        private IPatientTherapyDataDataAccess _iptdda;
        /// <summary>
        /// Patient data access. It is used only by WritePatientGuid, to get the patient's GUID.
        /// </summary>
        private IPatientDataAccess _ipda;
        /// <summary>
        /// Business-rule validator that InsertAndValidatePhoneInData runs before anything is
        /// written.
        /// </summary>
        private IPhoneInComplianceValidator _picv;
        /// <summary>
        /// Business-rule validator that InsertAndValidateComplianceVICData runs before anything is
        /// written.
        /// </summary>
        private IComplianceVICValidator _cvicv;
        # endregion


        # region Constructor
        /// <summary>
        /// Creates a new instance of ComplianceInfoManagement class
        /// </summary>
        public ComplianceInfoManagement()
        {
            // Each collaborator is resolved by key from DIContext. If a key yields an object of
            // another type, the explicit cast throws and the constructor fails.
            _picv = (IPhoneInComplianceValidator)DIContext.GetObject("PhoneInComplianceValidator");
            _cvicv = (IComplianceVICValidator)DIContext.GetObject("ComplianceVICValidator");
            _iptdda = (IPatientTherapyDataDataAccess)DIContext.GetObject("PatientTherapyDataDataAccess");
            _ipda = (IPatientDataAccess)DIContext.GetObject("PatientDataAccess");
        }
        # endregion

        # region Public Methods

        /// <summary>
        /// Validate & Inserts the Phone In Data in to the database
        /// </summary>
        /// <param name="picd">PhoneInComplianceInteractionData to be inserted</param>
        /// <returns>Returns the ValidationResults</returns>
        public ValidationResults InsertAndValidatePhoneInData(PhoneInComplianceInteractionData picd)
        {
            //First run the business rule validations
            ValidationResults results = _picv.Validate(picd);

            //Insert the data to the database only if it is valid 
            if (results.IsValid)
            {
                // When validation fails, the results go back to the caller and nothing reaches the
                // database. InsertPhoneInData is public and can also be called directly, and it
                // does no validation of its own.
                InsertPhoneInData(picd);
            }

            // The same ValidationResults are returned whether or not the insert ran. Callers tell
            // the two cases apart by IsValid.
            return results;
        }

        /// <summary>
        /// Inserts the Phone In Data in to the database
        /// </summary>
        /// <param name="picd">PhoneInComplianceInteractionData to be inserted</param>
        public void InsertPhoneInData(PhoneInComplianceInteractionData picd)
        {
            //Set the created by attribute
            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            // If the current identity is not an EncoreIdentity, the as-cast gives null.
            // CreatedByPersonID then keeps whatever value the caller put on picd.
            if (ei != null)
            {
                // Stamps the signed-in user as creator before the insert, so the insert writes
                // that user.
                picd.CreatedByPersonID = ei.UserId;
            }

            // A new transaction object is fetched for every call. The insert and the HL7 flagging
            // both run between BeginTransaction and CommitTransaction, so a failure in either
            // rolls back both.
            IDALTransaction tr = (IDALTransaction)DIContext.GetObject("DALTransaction");
            try
            {
                tr.BeginTransaction();

                // The HL7 step that follows reads picd.PatientID and picd.InteractionID. Whatever
                // interaction ID picd carries after this insert is the one that gets flagged.
                _iptdda.InsertPhoneInData(picd);

                // HL7 flagging runs before the commit. If the HL7 settings lookup or the marking
                // throws, the inserted interaction is rolled back too.
                ProcessPostComplianceDataHL7Items(picd.PatientID, picd.InteractionID);

                // The commit is reached only after both the insert and the HL7 step return
                // normally.
                tr.CommitTransaction();
            }
            catch
            {
                // Any exception rolls back the transaction. The bare throw then rethrows the
                // original exception with its stack, so callers see exactly what failed.
                tr.RollbackTransaction();
                throw;
            }
        }


        /// <summary>
        /// Validate & Inserts the ComplianceVIC Data in to the database
        /// </summary>
        /// <param name="complianceVICdata">ComplianceVICData to be inserted</param>
        /// <returns>Returns the ValidationResults</returns>
        public ValidationResults InsertAndValidateComplianceVICData(ComplianceVICInteractionData complianceVICdata)
        {
          
            //First run the business rule validations
            ValidationResults results = _cvicv.Validate(complianceVICdata);

            //Insert the data to the database only if it is valid 
            if (results.IsValid)
            {
               
                // Runs only when the VIC validator reports IsValid. Invalid data is reported back
                // without being stored.
                InsertComplianceVICData(complianceVICdata);
            }

            // The validator's results are returned unchanged in both cases.
            return results;
        }



        /// <summary>
        /// Inserts the ComplianceVIC Data in to the database
        /// </summary>
        /// <param name="complianceVICdata">>The compliance Interaction data</param>
        public void InsertComplianceVICData(ComplianceVICInteractionData complianceVICdata)
        {
            //Set the created by attribute
            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            // Same creator stamping as the phone-in path. With no EncoreIdentity, the caller's
            // CreatedByPersonID is kept.
            if (ei != null)
            {
                complianceVICdata.CreatedByPersonID = ei.UserId;
            }


            // Transaction handling and the HL7 step are in PerformInsertOfComplianceVICData.
            // Exceptions from it propagate to the caller after rollback.
            PerformInsertOfComplianceVICData(complianceVICdata);


        }

        /// <summary>
        /// Wrapper for MediaController method WhatMediaReadersArePresent 
        /// </summary>
        /// <param name="currentAvaliableMedia"></param>
        /// <returns></returns>
        public MediaControllerStatus WhatMediaReadersArePresent(out List<MediaDescriptor> currentAvaliableMedia)
        {
            // This is the status returned when the controller cannot be created.
            MediaControllerStatus result = MediaControllerStatus.MC_COMMUNICATION_ERROR;
            MediaController.MediaController mc;
            try
            {
                mc = MediaController.MediaController.Factory();
            }
            catch (EncoreNetException en)
            {
                // Logged with the declaring type of this method as the source.
                Log.LogError("Error initializing the MediaController. Please check that the Smart Card Windows service is running.", en, MethodBase.GetCurrentMethod().DeclaringType);
                currentAvaliableMedia = new List<MediaDescriptor>();
                return result;
            }

            // On success, both the status and the list of readers come straight from the
            // controller.
            result = mc.WhatMediaReadersArePresent(out currentAvaliableMedia);
            return result;
        }


        /// <summary>
        /// Wrapper for MediaController method IsMediaEmpty 
        /// </summary>
        /// <param name="mediaDescriptor"></param>
        /// <param name="isEmpty"></param>
        /// <returns>MediaControllerStatus</returns>
        public MediaControllerStatus IsMediaEmpty(MediaDescriptor mediaDescriptor, out bool isEmpty)
        {
            // isEmpty is set to false first, so it is always assigned. Unless the controller sets
            // it, the caller gets false along with the error status.
            MediaControllerStatus result = MediaControllerStatus.MC_COMMUNICATION_ERROR;
            isEmpty = false;
            // SC and UDF go on to the controller, and any other unsupported type returns
            // MC_COMMUNICATION_ERROR. DIRECT and MODEM throw from ValidateTransportType, which
            // sits outside the try, so those exceptions reach the caller.
            if (ValidateTransportType(mediaDescriptor))
            {
                try
                {
                    MediaController.MediaController mc = MediaController.MediaController.Factory();
                    // A new controller instance is created for this single call.
                    result = mc.IsMediaEmpty(mediaDescriptor.MediaID, out isEmpty);
                }
                catch (EncoreNetException) //swallow & return default result
                {
                    // EncoreNetException is swallowed without logging, and the caller only sees
                    // the error status.
                    result = MediaControllerStatus.MC_COMMUNICATION_ERROR;
                }
                catch (System.Exception e)
                {
                    // Any other exception, including a null descriptor, is logged and turned into
                    // the same error status.
                    result = MediaControllerStatus.MC_COMMUNICATION_ERROR;
                    Log.LogError("Unable to execute the InitializeMedia Method", e, MethodBase.GetCurrentMethod().DeclaringType);
                }
            }

            return result;
        }

        /// <summary>
        /// Wrapper for MediaController method InitializeMedia
        /// </summary>
        /// <param name="mediaDescriptor">MediaDescriptor</param>
        /// <param name="deviceMediaClass">DeviceMediaClass</param>
        /// <returns>MediaControllerStatus</returns>
        public MediaControllerStatus InitializeMedia(MediaDescriptor mediaDescriptor, DeviceMediaClass deviceMediaClass)
        {

            // There is no transport-type check here, so descriptors of any transport type are
            // passed straight to the controller.
            MediaControllerStatus result = MediaControllerStatus.MC_COMMUNICATION_ERROR;
            try
            {
                MediaController.MediaController mc = MediaController.MediaController.Factory();
                // mediaDescriptor is dereferenced inside the try. A null descriptor therefore ends
                // in the general catch and returns MC_COMMUNICATION_ERROR rather than throwing.
                result = mc.InitializeMedia(mediaDescriptor.MediaID, deviceMediaClass);
            }
            catch (EncoreNetException) //swallow & return default result
            {
                // EncoreNetException maps to the error status without a log entry.
                result = MediaControllerStatus.MC_COMMUNICATION_ERROR;
            }
            catch (System.Exception e)
            {
                // Any other exception is logged before the error status is returned.
                result = MediaControllerStatus.MC_COMMUNICATION_ERROR;
                Log.LogError("Unable to execute the InitializeMedia Method", e, MethodBase.GetCurrentMethod().DeclaringType);
            }
            return result;
        }

        /// <summary>
        /// Wrapper for MediaController method UninitializeMedia
        /// </summary>
        /// <param name="mediaDescriptor">MediaDescriptor</param>
        /// <param name="deviceMediaClass">DeviceMediaClass</param>
        /// <returns>MediaControllerStatus</returns>
        public MediaControllerStatus UninitializeMedia(MediaDescriptor mediaDescriptor, DeviceMediaClass deviceMediaClass)
        {

            // There is no transport-type check here, as in InitializeMedia.
            MediaControllerStatus result = MediaControllerStatus.MC_COMMUNICATION_ERROR;

            try
            {
                MediaController.MediaController mc = MediaController.MediaController.Factory();

                result = mc.UninitializeMedia(mediaDescriptor.MediaID, deviceMediaClass);
                // Success returns from inside the try. Both catch blocks fall through to the
                // shared return below with the error status.
                return result;
            }
            catch (EncoreNetException) //swallow & return default result
            {
                // EncoreNetException is swallowed without logging.
                result = MediaControllerStatus.MC_COMMUNICATION_ERROR;
            }
            catch (System.Exception e)
            {
                // Other exceptions are logged and turned into MC_COMMUNICATION_ERROR.
                result = MediaControllerStatus.MC_COMMUNICATION_ERROR;
                Log.LogError("Unable to execute the InitializeMedia Method", e, MethodBase.GetCurrentMethod().DeclaringType);
            }
            return result;
        }

        /// <summary>
        /// Wrapper for MediaController method ReadImageRaw with DataStore perform however following -
        ///     Implementation of Direct Connect is pending
        ///     if this is not called directly within a wrapping transaction, you will recieve and implicit transaction wrapper.
        /// </summary>
        /// <param name="mediaDescriptor"></param>
        /// <param name="patientId"></param>
        /// <param name="scus"></param>
        /// <param name="interactionId"></param>
        /// <returns></returns>
        public MediaControllerStatus DownloadTherapyData(MediaDescriptor mediaDescriptor, int patientId, out DeviceDataUploadStatus scus, out int interactionId)
        {
            // All three outputs are preset, so every exit has defined values: NoData, interaction
            // 0 and MC_COMMUNICATION_ERROR. Unsupported transport types return exactly these.
            scus = DeviceDataUploadStatus.NoData;
            interactionId = 0;
            MediaControllerStatus result = MediaControllerStatus.MC_COMMUNICATION_ERROR;


            // The check runs before any transaction is created. DIRECT or MODEM throw from here
            // straight to the caller, with nothing to roll back.
            if (ValidateTransportType(mediaDescriptor))
            {
                // Perform database update as a whole unit.
                // Only commit the changes to the database if all
                // of the required MediaController transactions succeed.

                IDALTransaction tr = (IDALTransaction)DIContext.GetObject("DALTransaction");
                // The outer try wraps the whole download. Any failure after BeginTransaction,
                // including the EncoreNetException rethrown below, is rolled back and logged, and
                // the outputs are reset. The method does not throw once the transaction has begun.
                try
                {
                    tr.BeginTransaction();

                    // The inner try only logs EncoreNetException before rethrowing it to the outer
                    // handler. That failure is therefore logged twice, once here and once as a
                    // download error.
                    try
                    {
                        MediaController.MediaController mc = MediaController.MediaController.Factory();
                        byte[] rawdata = null;



                        // ValidateTransportType has already let only SC and UDF through. The
                        // remaining cases leave the preset outputs unchanged, so that path commits
                        // an empty transaction and skips HL7 flagging.
                        switch ((MCTransportTypes)mediaDescriptor.TransportMedia)
                        {
                                //SmartCard
                            case MCTransportTypes.SC:
                                // Reads the whole card image as raw bytes for the given media ID.
                                result = mc.ReadImageRaw(mediaDescriptor.MediaID, out rawdata);
                                // DataStore stores the bytes for the patient and returns the
                                // upload status and the interaction ID through the out parameter.
                                scus = DataStore.InsertSmartCardData(rawdata, patientId, out interactionId);
                                break;
                                //UDF
                            case MCTransportTypes.UDF:
                                // The patient's GUID is needed to choose which application
                                // session's log to read from the device.
                                Encore.DataContainers.People.Patient p = PatientFacade.Factory().GetPatientDetail(patientId,
                                    Thread.CurrentPrincipal.Identity.Name);

                                // The GUID and the device serial number from the descriptor give
                                // the session ID that is passed to ReadLastDeviceLog.
                                uint appSessionId = DataStore.GetLatestPatientAppSessionIdBySerial(p.GUID, mediaDescriptor.DeviceSN);
                                LogContainer deviceLogData;
                                // Reads the device's last log of type MC_MSDDATA for that session.
                                result = mc.ReadLastDeviceLog(mediaDescriptor.MediaID, MediaControllerLogType.MC_MSDDATA, appSessionId, out deviceLogData);
                                // deviceLogData is dereferenced without a null check. If the
                                // controller leaves it null, the NullReferenceException is caught
                                // by the outer handler, which rolls back and returns the error
                                // status.
                                rawdata = deviceLogData.Data;
                                // The device serial number, model and firmware version from the
                                // descriptor are stored with the log bytes. The interaction ID
                                // comes back through the out parameter.
                                scus = DataStore.InsertUDFDeviceLog(TransportTypes.UDF, patientId, mediaDescriptor.DeviceSN, mediaDescriptor.DeviceModel,
                                    mediaDescriptor.DeviceFirmwareVersion, rawdata, true, out interactionId);
                                break;
                            case MCTransportTypes.UNSPECIFIED:
                                break;
                            case MCTransportTypes.DIRECT:
                                break;
                            case MCTransportTypes.MODEM:
                                break;
                            case MCTransportTypes.WIFI:
                                break;
                            case MCTransportTypes.OUTSIDE_SOURCE:
                                break;
                            case MCTransportTypes.ALL:
                                break;

                        }
                    }
                    catch (EncoreNetException en)
                    {
                        // Logs the controller failure, then rethrows so the outer catch rolls back
                        // the transaction.
                        Log.LogError("Error initializing the MediaController. Please check that the Smart Card Windows service is running.", en, MethodBase.GetCurrentMethod().DeclaringType);
                        throw;
                    }


                    // If successful & new interaction was created, Check Pending HL7 Items
                    if ((result == MediaControllerStatus.MC_OK && scus == DeviceDataUploadStatus.NewDataImported) ||
                    (result == MediaControllerStatus.MC_OK && scus == DeviceDataUploadStatus.OldData))
                    {
                        // Runs inside the same transaction as the insert, so an HL7 failure
                        // discards the downloaded data as well.
                        ProcessPostComplianceDataHL7Items(patientId, interactionId);
                    }

                    // The commit is also reached when the read did not return MC_OK. Whatever
                    // DataStore wrote is kept, and the controller status is returned to the
                    // caller.
                    tr.CommitTransaction();
                }
                catch (System.Exception e)
                {
                    // Rollback comes first, then the outputs are reset to their defaults. A caller
                    // never gets an interaction ID for data that was rolled back.
                    tr.RollbackTransaction();
                    result = MediaControllerStatus.MC_COMMUNICATION_ERROR;
                    scus = DeviceDataUploadStatus.NoData;
                    interactionId = 0;
                    Log.LogError("Error downloading therapy data", e, MethodBase.GetCurrentMethod().DeclaringType);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads optional device properties and stores them, without a transaction or a transport
        /// check. Non-UDF descriptors return MC_OK with uploadStatus true and do nothing. A non-OK
        /// controller status is returned as-is with uploadStatus still true. uploadStatus comes
        /// from DataStore only when property values were actually read.
        /// </summary>
        public MediaControllerStatus DownloadOptionalProperties(MediaDescriptor mediaDescriptor, int patientId, out bool uploadStatus)
        {
            MediaControllerStatus result = MediaControllerStatus.MC_OK;
            uploadStatus = true;
            //added following code to implement DeviceLog property per client's requirement

            try
            {
                //add if deviceLog
                if ((MCTransportTypes)mediaDescriptor.TransportMedia == MCTransportTypes.UDF)
                {



                    // Only UDF descriptors reach this point.
                    MediaController.MediaController mc = MediaController.MediaController.Factory();
                    List<MCDevicePropertyNames> deviceProperties = new List<MCDevicePropertyNames>();

                    // The empty list created above is replaced by the controller's out value. A
                    // null or empty result skips the read and the insert.
                    result = mc.GetLastDeviceOptionalPropertyNames(mediaDescriptor.MediaID, out deviceProperties);

                    if (result == MediaControllerStatus.MC_OK)
                    {
                        if (deviceProperties != null && deviceProperties.Count > 0)
                        {
                            //iterate thru deviceProperties and call readDeviceProperty

                            Dictionary<MCDevicePropertyNames, String> readDeviceProperties = new Dictionary<MCDevicePropertyNames, string>();

                            // Reads values for just the property names the device reported, then
                            // stores them only if the read returned MC_OK and at least one value.
                            result = mc.ReadLastDeviceProperties(mediaDescriptor.MediaID, deviceProperties, out readDeviceProperties);

                            if (result == MediaControllerStatus.MC_OK)
                            {
                                if (readDeviceProperties != null
                                   && readDeviceProperties.Count > 0)
                                {
                                    // call DataStore.InsertDeviceProperty
                                    uploadStatus = DataStore.InsertDeviceProperties(readDeviceProperties,
                                        patientId, mediaDescriptor.DeviceSN, mediaDescriptor.DeviceModel, mediaDescriptor.DeviceFirmwareVersion);

                                }
                            }
                        }


                    }

                }
            }
            catch (System.Exception e)
            {
                // Any exception, including DataStore failures, gives MC_COMMUNICATION_ERROR with
                // uploadStatus false.
                result = MediaControllerStatus.MC_COMMUNICATION_ERROR;
                uploadStatus = false;
                Log.LogError("An error occurerd while executing DownloadOptionalProperties", e, MethodBase.GetCurrentMethod().DeclaringType);
            }

            return result;
        }


        /// <summary>
        /// Wrapper for MediaController method Erase
        /// </summary>
        /// <param name="mediaDescriptor"></param>
        /// <returns>MediaControllerStatus</returns>
        public MediaControllerStatus Erase(MediaDescriptor mediaDescriptor)
        {
            // SC and UDF proceed, other types return MC_COMMUNICATION_ERROR, and DIRECT or MODEM
            // throw to the caller.
            if (ValidateTransportType(mediaDescriptor))
            {
                try
                {
                    MediaController.MediaController mc = MediaController.MediaController.Factory();
                    // The controller's status is returned directly. Only EncoreNetException is
                    // caught below, so other exceptions propagate.
                    return mc.EraseLastUsedDevice(mediaDescriptor.MediaID);
                }
                catch (EncoreNetException en)
                {
                    // After logging, control falls through to the error status below.
                    Log.LogError("Error initializing the MediaController. Please check that the Smart Card Windows service is running.", en, MethodBase.GetCurrentMethod().DeclaringType);
                }
            }
            return MediaControllerStatus.MC_COMMUNICATION_ERROR;
        }

        /// <summary>
        /// Write the Patient GUID to new device
        /// </summary>
        /// <param name="mediaDescriptor"></param>
        /// <param name="patientId"></param>
        /// <returns></returns>
        public MediaControllerStatus WritePatientGuid(MediaDescriptor mediaDescriptor, int patientId)
        {
            // The error status is the result for unsupported transports and for a controller
            // EncoreNetException.
            MediaControllerStatus result = MediaControllerStatus.MC_COMMUNICATION_ERROR;
            // Only SC and UDF descriptors get a settings write. DIRECT or MODEM throw before any
            // work.
            if (ValidateTransportType(mediaDescriptor))
            {
                IDictionary<string, DeviceRxSetting> deviceSettings = new Dictionary<string, DeviceRxSetting>();
                // The patient lookup and the settings encoding happen outside the try, so their
                // exceptions reach the caller unlogged.
                Patient p = _ipda.GetPatientDetail(patientId, Thread.CurrentPrincipal.Identity.Name);
                DeviceRxSetting guidSetting = new DeviceRxSetting();
                guidSetting.ValueType = typeof(Guid);
                // The same constant is used as the setting's ID and as its dictionary key, so the
                // two always match.
                guidSetting.ID = SETTINGS_ATTRIBUTE_PATIENT_ID;
                // The patient's GUID is the value written, typed as Guid through ValueType.
                guidSetting.CurrentValue = p.GUID;
                deviceSettings.Add(SETTINGS_ATTRIBUTE_PATIENT_ID, guidSetting);
               
                List<Setting> settings = new List<Setting>();
                DeviceRxData deviceRxData = new DeviceRxData();
                // A DeviceRxData holding just this one setting is encoded into a single STANDARD
                // Setting for the descriptor's transport type.
                deviceRxData.DeviceRxSettings.Add(deviceSettings);
                settings.Add(Encoder.Encoder.EncodeSettings(deviceRxData, "Unknown", MediaControllerSettingType.STANDARD, mediaDescriptor.TransportMedia));

                try
                {
                    MediaController.MediaController mc = MediaController.MediaController.Factory();
                    // Writes the one encoded setting to the media. The controller's status becomes
                    // the result.
                    result = mc.WriteSettings(mediaDescriptor.MediaID, settings, false);
                    
                }
                catch (EncoreNetException en)
                {
                    Log.LogError("Error initializing the MediaController. Please check that the Smart Card Windows service is running.", en, MethodBase.GetCurrentMethod().DeclaringType);
                    // A controller EncoreNetException is logged and reported as the error status.
                    // Other exceptions propagate.
                    result = MediaControllerStatus.MC_COMMUNICATION_ERROR;
                }
            }

            return result;
        }
        /// <summary>
        /// Reassigns a downloaded interaction from one patient to another,
        /// recalculates the therapy data of both patients and adds a note to each
        /// </summary>
        /// <param name="toPatientId"></param>
        /// <param name="fromPatientId"></param>
        /// <param name="interactionId"></param>
        /// <param name="UnlocalizedInteractionDate"></param>
        public void ReassignPatientDownloadCompliance(int toPatientId, int fromPatientId, int interactionId, DateTime UnlocalizedInteractionDate)
        {            

            // One transaction covers the move, both recalculations, both summary updates, both
            // notes and the HL7 step. Any failure undoes all of them.
            IDALTransaction tr = (IDALTransaction)DIContext.GetObject("DALTransaction");
            RecalculationErrorStatus recalcStatus;
            try
            {
                tr.BeginTransaction();
                // The interaction is moved first, so the recalculations below see each patient's
                // data after the move.
                _iptdda.ReassignPatientDownloadCompliance(toPatientId, fromPatientId, interactionId);
                // The receiving patient is recalculated first, then the sending patient. Any
                // status other than SUCCESS throws, which rolls everything back through the catch
                // below.
                PatientRecalculation.RecalculateTherapyDataByPatient(toPatientId, RecalculationTypes.COMPLIANCE,out  recalcStatus);
                if (RecalculationErrorStatus.SUCCESS != recalcStatus)
                {
                    throw new EncoreNetException("Failed while recalculating Therapy data for patient :" + toPatientId);
                }
                PatientRecalculation.RecalculateTherapyDataByPatient(fromPatientId, RecalculationTypes.COMPLIANCE, out  recalcStatus);
                if (RecalculationErrorStatus.SUCCESS != recalcStatus)
                {
                    throw new EncoreNetException("Failed while recalculating Therapy data for patient :" + fromPatientId);
                }
                // Summaries are refreshed for both patients after both recalculations have
                // succeeded.
                PatientTherapyDataFacade ptdf = PatientTherapyDataFacade.Factory();
                ptdf.UpdateAllPatientSummarizedData(toPatientId);
                ptdf.UpdateAllPatientSummarizedData(fromPatientId);

                //Save the ToPatientNote with InteractionDate and From Patient Name
                //Save the FromPatientNote with Interaction Date and To Patient Name
                PatientFacade pf = PatientFacade.Factory();
                OfficeFacade of = OfficeFacade.Factory();
                // If the principal is not an EncorePrincipal, eprincipal is null. The later
                // dereference then throws, and the catch wraps it as a failed reassignment.
                EncorePrincipal eprincipal = Thread.CurrentPrincipal as EncorePrincipal;
                // Each patient's offset comes from its own office. The same unlocalized date can
                // therefore fall on different calendar days in the two notes.
                double toPatientTimezoneOffset = of.GetTzOffsetByPatient(toPatientId).TimeZoneOffset;
                double fromPatientTimezoneOffset = of.GetTzOffsetByPatient(fromPatientId).TimeZoneOffset;
                DateTime interactionDateForToPatient = Utilities.Utility.ToLocalTime(UnlocalizedInteractionDate, toPatientTimezoneOffset);
                DateTime interactionDateForFromPatient = Utilities.Utility.ToLocalTime(UnlocalizedInteractionDate, fromPatientTimezoneOffset);
                string fromPatientNoteFormat = Properties.Resources.EncorePro2_InteractionReassignFromPatientNote;
                string toPatientNoteFormat = Properties.Resources.EncorePro2_InteractionReassignToPatientNote;
                // Each resource format string gets only the date part of that patient's localized
                // interaction time.
                string toPatientNoteText = string.Format(toPatientNoteFormat, interactionDateForToPatient.Date);
                string fromPatientNoteText = string.Format(fromPatientNoteFormat, interactionDateForFromPatient.Date);
                int personId = eprincipal.EncoreIdentity.UserId;
                // Both notes are COMPLIANCE notes created by the signed-in user, one attached to
                // each patient.
                Encore.DataContainers.Communications.ClinicianNote clinicianNote_to = new Encore.DataContainers.Communications.ClinicianNote(personId, NoteType.COMPLIANCE, toPatientNoteText, toPatientId);
                Encore.DataContainers.Communications.ClinicianNote clinicianNote_from = new Encore.DataContainers.Communications.ClinicianNote(personId, NoteType.COMPLIANCE, fromPatientNoteText, fromPatientId);
                // A note that fails validation throws, rolling back the reassignment and the
                // recalculations.
                ValidationResults vr = pf.AddNoteWithValidation(clinicianNote_to);
                if (!vr.IsValid)
                {
                    throw new EncoreNetException("Unable to add TO PATIENT NOTE during interaction reassignment");
                }
                vr = pf.AddNoteWithValidation(clinicianNote_from);
                if (!vr.IsValid)
                {
                    throw new EncoreNetException("Unable to add FROM PATIENT NOTE during interaction reassignment");
                }

                // The company ID is passed explicitly from the principal.
                // ProcessPostComplianceDataHL7Items reads it itself and falls back to 0.
                ProcessHL7TasksDownloadReassignment(toPatientId,interactionId, eprincipal.EncoreIdentity.CompanyId);
                // The commit runs only after every step above has succeeded.
                tr.CommitTransaction();
            }
            catch (System.Exception enx)
            {
                // Every failure is rolled back and rethrown as EncoreNetException naming both
                // patient IDs, with the original exception kept as the inner exception.
                tr.RollbackTransaction();
                throw new EncoreNetException("Unable to Reassign Interaction from patient : " + fromPatientId.ToString() + "to patient " + toPatientId.ToString(),enx);
            }
        }
        # endregion

        # region Private Methods

        /// <summary>
        /// Validate the transport type
        /// </summary>
        /// <param name="mediaDescriptor"></param>
        /// <returns>true if valid, else false</returns>
        private bool ValidateTransportType( MediaDescriptor mediaDescriptor)
        {
            // SC and UDF return true, and DIRECT and MODEM throw EncoreNetException. Every other
            // type returns false. Callers call this outside their try blocks, so the thrown cases
            // reach whoever called them.
            switch ((MCTransportTypes)mediaDescriptor.TransportMedia)
            {
                case MCTransportTypes.DIRECT:
                    throw new EncoreNetException("Support for a direct connect device not implemented yet.");
                case MCTransportTypes.UDF:
                    return true;
                case MCTransportTypes.MODEM:
                    throw new EncoreNetException("Support for a modem not implemented yet.");
                case MCTransportTypes.SC:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Impliments the inserting the complaince VIC Interaction Data
        /// </summary>
        /// <param name="complianceVICData"></param>
        private void PerformInsertOfComplianceVICData(ComplianceVICInteractionData complianceVICData)
        {
            // Same pattern as InsertPhoneInData: begin, insert, HL7 flagging, commit, with
            // rollback and rethrow on any exception.
            IDALTransaction tr = (IDALTransaction)DIContext.GetObject("DALTransaction");
            try
            {
                tr.BeginTransaction();
                // The HL7 step reads the interaction ID from complianceVICData after this insert.
                _iptdda.InsertComplianceVICData(complianceVICData);

                ProcessPostComplianceDataHL7Items(complianceVICData.PatientID, complianceVICData.InteractionID);

                tr.CommitTransaction();
            }
            catch
            {
                tr.RollbackTransaction();
                throw;
            }

        }

        /// <summary>
        /// Processes of the HL7 tasks associated with downloaded and compliance data.
        /// </summary>
        /// <param name="patientID"></param>
        /// <param name="interactionID"></param>
        private void ProcessPostComplianceDataHL7Items(int patientID, int interactionID)
        {
            // HL7 data access is resolved fresh on each call, not held as a field.
            IHL7DataAccess hl7DataAccess = (IHL7DataAccess)DIContext.GetObject("HL7DataAccess");

            EncoreIdentity ei = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            int companyId = 0;
            // Without an EncoreIdentity, companyId stays 0 and the settings for company 0 are
            // used.
            if (ei != null)
            {
                companyId = ei.CompanyId;
            }
            Obtedex.HL7.HL7Encore.DataContainers.HL7Settings hl7Settings = hl7DataAccess.GetHL7Settings(companyId);
            
            // With HL7 disabled for the company, nothing is looked up or marked.
            if (hl7Settings.HL7Enabled)
            {
                int activeOrder = hl7DataAccess.GetActiveOrder(patientID);
                // Any active order ID greater than zero counts as an existing order.
                bool activeOrderExists = activeOrder > 0;

                //poll for prescriptions default setting is off so if it is on we need to make sure we populte device rx interactions.
                if ((!hl7Settings.OnlyActiveOrders || activeOrderExists) && hl7Settings.PollForPrescriptions && string.Compare(hl7Settings.ResultsTrigger, "com", true) == 0)
                {
                    EnsureCurrentDeviceRxPendingForHL7(patientID);
                }

                // The same active-order gate applies, but this step depends only on
                // PollForComplianceData.
                if ((!hl7Settings.OnlyActiveOrders || activeOrderExists) && hl7Settings.PollForComplianceData)
                {
                    // Marks the interaction without first checking whether it is already pending,
                    // unlike the reassignment path.
                    hl7DataAccess.MarkInteractionAsPending(interactionID);
                }

             
            }
        }

        /// <summary>
        /// Processes of the HL7 tasks associated during the download reassignment process
        /// </summary>
        /// <param name="toPatientId"></param>
        /// <param name="interactionID"></param>
        /// <param name="companyID"></param>
        private void ProcessHL7TasksDownloadReassignment(int toPatientId, int interactionID, int companyID)
        {
            // Reassignment variant. It uses the receiving patient's active order and the company
            // ID passed in, rather than the thread identity.
            IHL7DataAccess hL7DataAccess = (IHL7DataAccess)DIContext.GetObject("HL7DataAccess");

            Obtedex.HL7.HL7Encore.DataContainers.HL7Settings hl7Settings = hL7DataAccess.GetHL7Settings(companyID);
            if (!hl7Settings.HL7Enabled)
                return; //if hl7 is not enabled for this company there is no point to continuing

            int activeOrder = hL7DataAccess.GetActiveOrder(toPatientId);
            bool activeOrderExists = activeOrder > 0;

            // Prescription flagging uses the same rule as the post-compliance path, applied to the
            // receiving patient.
            if ((!hl7Settings.OnlyActiveOrders || activeOrderExists) && hl7Settings.PollForPrescriptions && (string.Compare(hl7Settings.ResultsTrigger, "com", true) == 0))
            {
                EnsureCurrentDeviceRxPendingForHL7(toPatientId);
            }

            // The pending state is read once and decides both branches below.
            bool result = hL7DataAccess.IsInteractionPending(interactionID);

            // Example: OnlyActiveOrders on, no active order for the receiving patient, and the
            // interaction already pending. The gate fails and the else branch marks it as sent.
            if ((!hl7Settings.OnlyActiveOrders || activeOrderExists) && hl7Settings.PollForComplianceData)
            {
                // Only an interaction that is not already pending is marked, so it is not marked a
                // second time.
                if (!result)
                    hL7DataAccess.MarkInteractionAsPending(interactionID);
            }
            else
            {
                // When the gate fails for the receiving patient, a pending interaction is marked
                // as sent, which takes it out of the pending state.
                if (result)
                    hL7DataAccess.MarkInteractionAsSent(interactionID); 
            }
        }

        /// <summary>
        /// Ensures that the devicerx record gets flagged as pending when a download results in a polling trigger for prescriptions
        /// </summary>
        /// <param name="patientID"></param>
        private void EnsureCurrentDeviceRxPendingForHL7(int patientID)
        {
            //get an instance of the DeviceRxBO
            Encore.BL.Interface.Prescription.IDeviceRxBO deviceRxBO = (Encore.BL.Interface.Prescription.IDeviceRxBO)DIContext.GetObject("DeviceRxBO");

            // load the patients current DeviceRx information
            deviceRxBO.LoadByPatientID(patientID);
            // The DI object is also cast to BusinessLogicObject<DeviceRxData> to reach its loaded
            // Data. A different implementation makes this cast throw.
            BusinessLogicObject<DeviceRxData> deviceRxObject = (BusinessLogicObject<DeviceRxData>)deviceRxBO;

            //if a device rx already exists for the patient make sure that it is marked as pending.
            if (deviceRxObject.Data.InteractionID > 0)
            {
                // Reached only when the loaded prescription has an interaction ID above zero. A
                // patient without one gets no HL7 changes here.
                IHL7DataAccess hL7DataAccess = (IHL7DataAccess)DIContext.GetObject("HL7DataAccess");
                bool result = hL7DataAccess.IsInteractionPending(deviceRxObject.Data.InteractionID);
                // An already pending prescription interaction is left as it is. Otherwise the
                // patient's pending prescription interactions are deleted first, and then the
                // current one is marked pending.
                if (!result)
                {
                    //clear out any outstanding pending devicerx interactions
                    hL7DataAccess.DeletePendingPrescriptionInteractions(patientID);

                    //then mark the interaction as pending
                    hL7DataAccess.MarkInteractionAsPending(deviceRxObject.Data.InteractionID);
                }
            }

        }


        # endregion

        # region Member Constants
        /// <summary>
        /// Used as both the dictionary key and the setting ID when the patient GUID is written to a
        /// device.
        /// </summary>
        private const string SETTINGS_ATTRIBUTE_PATIENT_ID = "PatientID";

        # endregion
    }
}
