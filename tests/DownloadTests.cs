/*
 * Drives Cim's therapy-data and property downloads through reader folders made by Reader, and
 * checks what lands in the Interaction and DeviceProperty tables. A card's image is stored once
 * and reported as OldData on later reads. A device log is stored once per app session, and
 * properties are overwritten rather than added. Downloads for patient 404 must return a failing
 * status, write to Console.Error and store nothing.
 */
using System;
using System.IO;
using Encore.DataContainers;
using Encore.MediaController.Common;
using Xunit;

namespace Encore.BL.ComplianceInformation.Tests
{
    public class DownloadTests : TestDatabase
    {
        /// <summary>
        /// These are the out targets for DownloadTherapyData; xUnit builds a new instance for each
        /// test, so their values never carry between tests.
        /// </summary>
        private DeviceDataUploadStatus _status;
        private int _interactionId;

        [Fact]
        public void DownloadTherapyData_StoresEachCardImageOnce()
        {
            EnableHL7(false, false, true, "com");
            MediaDescriptor card = Reader("r1", "SC");
            Cim.DownloadTherapyData(card, PatientA, out _status, out _interactionId);
            // No image.bin exists yet, so there is nothing to import.
            Assert.Equal(DeviceDataUploadStatus.NoData, _status);

            File.WriteAllBytes(MediaFile("r1", "image.bin"), new byte[] { 5, 6, 7 });
            Assert.Equal(MediaControllerStatus.MC_OK, Cim.DownloadTherapyData(card, PatientA, out _status, out _interactionId));
            Assert.Equal(DeviceDataUploadStatus.NewDataImported, _status);
            Assert.True(IsPending(_interactionId));
            int first = _interactionId;

            Cim.DownloadTherapyData(card, PatientA, out _status, out _interactionId);
            Assert.Equal(DeviceDataUploadStatus.OldData, _status);
            // Reading the same bytes again gives back the first interaction's ID instead of
            // storing another.
            Assert.Equal(first, _interactionId);
            Assert.Equal(1, Count("FROM Interaction"));
        }

        [Fact]
        public void DownloadTherapyData_StoresADeviceLogOncePerAppSession()
        {
            MediaDescriptor device = Reader("r1", "UDF");
            // The first four bytes, read little-endian, make app session 9; the trailing 42 is log
            // content.
            File.WriteAllBytes(MediaFile("r1", "MC_MSDDATA.log"), new byte[] { 9, 0, 0, 0, 42 });
            Assert.Equal(MediaControllerStatus.MC_OK, Cim.DownloadTherapyData(device, PatientA, out _status, out _interactionId));
            Assert.Equal(DeviceDataUploadStatus.NewDataImported, _status);
            Assert.Equal(1, Count("FROM Interaction WHERE InteractionID = @p0 AND InteractionType = @p5 AND DeviceSN = @p1 AND DeviceModel = @p2 " +
                "AND DeviceFirmwareVersion = @p3 AND AppSessionID = @p4", _interactionId, "SN-r1", "M1", "2.1", 9, "UDF"));

            Cim.DownloadTherapyData(device, PatientA, out _status, out _interactionId);
            // The stub returns log bytes only when their session is above the one asked for, so
            // NoData here shows that the second call asks with session 9 or more.
            Assert.Equal(DeviceDataUploadStatus.NoData, _status);
            Assert.Equal(1, Count("FROM Interaction"));
        }

        [Fact]
        public void DownloadOptionalProperties_StoresTheLatestPropertiesOfADevice()
        {
            MediaDescriptor device = Reader("r1", "UDF");
            bool uploaded;
            foreach (string hours in new[] { "120", "121" })
            {
                File.WriteAllText(MediaFile("r1", "properties.txt"), "USAGE_HOURS=" + hours + "\nBLOWER_HOURS=300\n");
                Assert.Equal(MediaControllerStatus.MC_OK, Cim.DownloadOptionalProperties(device, PatientA, out uploaded));
                Assert.True(uploaded);
            }
            Assert.Equal("121", Sql("SELECT Value FROM DeviceProperty WHERE PatientID = @p0 AND DeviceSN = @p1 AND Name = @p2", PatientA, "SN-r1", "USAGE_HOURS"));
            // Two rows, USAGE_HOURS and BLOWER_HOURS, show that the second download replaced
            // values instead of adding rows.
            Assert.Equal(2, Count("FROM DeviceProperty"));

            // Reader r2 has no properties.txt, yet the call still gives MC_OK and uploaded true.
            Assert.Equal(MediaControllerStatus.MC_OK, Cim.DownloadOptionalProperties(Reader("r2", "SC"), PatientA, out uploaded));
            Assert.True(uploaded);
        }

        [Fact]
        public void Downloads_ForAPatientThatDoesNotExistStoreNothing()
        {
            MediaDescriptor device = Reader("r1", "UDF");
            // Exactly four bytes: a session header with no content after it.
            File.WriteAllBytes(MediaFile("r1", "MC_MSDDATA.log"), new byte[] { 9, 0, 0, 0 });
            File.WriteAllText(MediaFile("r1", "properties.txt"), "USAGE_HOURS=1\n");
            MediaDescriptor card = Reader("r2", "SC");
            File.WriteAllBytes(MediaFile("r2", "image.bin"), new byte[] { 5 });
            StringWriter log = new StringWriter();
            TextWriter standardError = Console.Error;
            Console.SetError(log);
            try
            {
                Assert.NotEqual(MediaControllerStatus.MC_OK, Cim.DownloadTherapyData(device, 404, out _status, out _interactionId));
                Assert.NotEqual(MediaControllerStatus.MC_OK, Cim.DownloadTherapyData(card, 404, out _status, out _interactionId));
            }
            finally
            {
                // Restored in finally so that later tests write to the real stream even when an
                // assertion above throws.
                Console.SetError(standardError);
            }
            Assert.Contains("Error downloading therapy data", log.ToString());
            Assert.Equal(0, Count("FROM Interaction"));

            bool uploaded;
            Cim.DownloadOptionalProperties(device, 404, out uploaded);
            Assert.False(uploaded);
            Assert.Equal(0, Count("FROM DeviceProperty"));
        }
    }
}
