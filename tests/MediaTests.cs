/*
 * Checks Cim's reader and media calls against the folder-backed MediaController, with reader
 * folders made by Reader and files placed through MediaFile. The tests cover listing readers,
 * empty checks, initialize and uninitialize, erase and writing a patient's GUID. They also pin
 * down which failures come back as a status and which as an EncoreNetException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Encore.Exception;
using Encore.MediaController.Common;
using Xunit;

namespace Encore.BL.ComplianceInformation.Tests
{
    public class MediaTests : TestDatabase
    {
        [Fact]
        public void WhatMediaReadersArePresent_ListsEachReaderOrReportsTheServiceDown()
        {
            Reader("r1", "SC");
            Reader("r2", "UDF");
            List<MediaDescriptor> media;
            Assert.Equal(MediaControllerStatus.MC_OK, Cim.WhatMediaReadersArePresent(out media));
            // Readers come back in ordinal order of their folder names.
            Assert.Equal(new[] { "r1", "r2" }, media.ConvertAll(m => m.MediaID));
            Assert.Equal((int)MCTransportTypes.UDF, media[1].TransportMedia);
            Assert.Equal(new[] { "SN-r2", "M1", "2.1" }, new[] { media[1].DeviceSN, media[1].DeviceModel, media[1].DeviceFirmwareVersion });

            // With ENCORE_MEDIA unset, MediaController.Factory throws; Cim is expected to turn
            // that into MC_COMMUNICATION_ERROR and an empty list.
            Environment.SetEnvironmentVariable("ENCORE_MEDIA", null);
            Assert.Equal(MediaControllerStatus.MC_COMMUNICATION_ERROR, Cim.WhatMediaReadersArePresent(out media));
            Assert.Empty(media);
        }

        [Fact]
        public void IsMediaEmpty_TellsWhetherTheCardHasAnImage()
        {
            MediaDescriptor card = Reader("r1", "SC");
            bool isEmpty;
            Assert.Equal(MediaControllerStatus.MC_OK, Cim.IsMediaEmpty(card, out isEmpty));
            Assert.True(isEmpty);
            File.WriteAllBytes(MediaFile("r1", "image.bin"), new byte[] { 1, 2, 3 });
            Cim.IsMediaEmpty(card, out isEmpty);
            Assert.False(isEmpty);

            // A reader with DIRECT transport makes IsMediaEmpty throw instead of returning a
            // status.
            Assert.Throws<EncoreNetException>(() => Cim.IsMediaEmpty(Reader("r2", "DIRECT"), out isEmpty));
        }

        [Fact]
        public void UninitializeMedia_ReleasesOnlyMediaInitializedForThatClass()
        {
            MediaDescriptor card = Reader("r1", "SC");
            Assert.Equal(MediaControllerStatus.MC_OK, Cim.InitializeMedia(card, DeviceMediaClass.SMART_CARD));
            // initialized.txt holds the class the media was initialized with, so a mismatched
            // class fails and the file stays.
            Assert.NotEqual(MediaControllerStatus.MC_OK, Cim.UninitializeMedia(card, DeviceMediaClass.DEVICE));
            Assert.Equal(MediaControllerStatus.MC_OK, Cim.UninitializeMedia(card, DeviceMediaClass.SMART_CARD));
            // The earlier success deleted initialized.txt, so a second release finds nothing
            // initialized.
            Assert.NotEqual(MediaControllerStatus.MC_OK, Cim.UninitializeMedia(card, DeviceMediaClass.SMART_CARD));
        }

        [Fact]
        public void Erase_EmptiesTheMedia()
        {
            MediaDescriptor card = Reader("r1", "SC");
            File.WriteAllBytes(MediaFile("r1", "image.bin"), new byte[] { 1 });
            Assert.Equal(MediaControllerStatus.MC_OK, Cim.Erase(card));
            bool isEmpty;
            Cim.IsMediaEmpty(card, out isEmpty);
            Assert.True(isEmpty);
        }

        [Fact]
        public void WritePatientGuid_WritesTheGuidOfAnExistingPatient()
        {
            MediaDescriptor device = Reader("r1", "UDF");
            Assert.Equal(MediaControllerStatus.MC_OK, Cim.WritePatientGuid(device, PatientA));
            // The whole file must equal one Key=Value line, so exactly this text was written and
            // nothing else.
            Assert.Equal("PatientID=" + GuidA + "\n", File.ReadAllText(MediaFile("r1", "settings.txt")));

            Assert.Throws<EncoreNetException>(() => Cim.WritePatientGuid(device, 404));
        }
    }
}
