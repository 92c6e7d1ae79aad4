// Stand-in for the MediaController, the client of the smart card service and its readers: a device
// that cannot be had here. It works over the folder named by ENCORE_MEDIA, where each subfolder is
// one reader with its media, named by its MediaID: media.txt (TransportMedia, DeviceSN, DeviceModel,
// DeviceFirmwareVersion), image.bin (a card's image), MC_MSDDATA.log (a device's last log, its first
// four bytes its app session id), properties.txt (a device's properties), and the settings.txt and
// initialized.txt that it writes.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using Encore.Exception;
using Encore.MediaController.Common;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Encore.MediaController
{
    /// <summary>
    /// Reads and writes the media in the readers.
    /// </summary>
    public class MediaController
    {
        private readonly string _root;

        private MediaController(string root)
        {
            _root = root;
        }

        # region Public Methods
        /// <summary>
        /// Connects to the service; throws EncoreNetException when it is not running
        /// </summary>
        public static MediaController Factory()
        {
            string root = Environment.GetEnvironmentVariable("ENCORE_MEDIA");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                throw new EncoreNetException("The smart card service is not running");
            }
            return new MediaController(root);
        }

        public MediaControllerStatus WhatMediaReadersArePresent(out List<MediaDescriptor> currentAvaliableMedia)
        {
            currentAvaliableMedia = new List<MediaDescriptor>();
            string[] folders = Directory.GetDirectories(_root);
            Array.Sort(folders, StringComparer.Ordinal);
            foreach (string folder in folders)
            {
                Dictionary<string, string> values = ReadValues(Path.Combine(folder, "media.txt"));
                MediaDescriptor descriptor = new MediaDescriptor();
                descriptor.MediaID = Path.GetFileName(folder);
                descriptor.TransportMedia = (int)Enum.Parse<MCTransportTypes>(values.GetValueOrDefault("TransportMedia", "UNSPECIFIED"));
                descriptor.DeviceSN = values.GetValueOrDefault("DeviceSN");
                descriptor.DeviceModel = values.GetValueOrDefault("DeviceModel");
                descriptor.DeviceFirmwareVersion = values.GetValueOrDefault("DeviceFirmwareVersion");
                currentAvaliableMedia.Add(descriptor);
            }
            return MediaControllerStatus.MC_OK;
        }

        public MediaControllerStatus IsMediaEmpty(string mediaId, out bool isEmpty)
        {
            string image = MediaFile(mediaId, IMAGE_FILE);
            isEmpty = image == null || new FileInfo(image).Length == 0;
            return Folder(mediaId) == null ? MediaControllerStatus.MC_MEDIA_NOT_PRESENT : MediaControllerStatus.MC_OK;
        }

        public MediaControllerStatus InitializeMedia(string mediaId, DeviceMediaClass deviceMediaClass)
        {
            string folder = Folder(mediaId);
            if (folder == null)
            {
                return MediaControllerStatus.MC_MEDIA_NOT_PRESENT;
            }
            File.WriteAllText(Path.Combine(folder, INITIALIZED_FILE), deviceMediaClass.ToString());
            return MediaControllerStatus.MC_OK;
        }

        public MediaControllerStatus UninitializeMedia(string mediaId, DeviceMediaClass deviceMediaClass)
        {
            string file = MediaFile(mediaId, INITIALIZED_FILE);
            if (file == null || File.ReadAllText(file) != deviceMediaClass.ToString())
            {
                return MediaControllerStatus.MC_NOT_INITIALIZED;
            }
            File.Delete(file);
            return MediaControllerStatus.MC_OK;
        }

        public MediaControllerStatus ReadImageRaw(string mediaId, out byte[] rawdata)
        {
            string file = MediaFile(mediaId, IMAGE_FILE);
            rawdata = file == null ? null : File.ReadAllBytes(file);
            return file == null ? MediaControllerStatus.MC_FILE_NOT_FOUND : MediaControllerStatus.MC_OK;
        }

        /// <summary>
        /// The device's last log when its app session is above appSessionId, else a log with no bytes
        /// </summary>
        public MediaControllerStatus ReadLastDeviceLog(string mediaId, MediaControllerLogType logType, uint appSessionId, out LogContainer deviceLogData)
        {
            deviceLogData = new LogContainer();
            deviceLogData.Data = new byte[0];
            string file = MediaFile(mediaId, logType + ".log");
            if (file == null)
            {
                return MediaControllerStatus.MC_FILE_NOT_FOUND;
            }
            byte[] log = File.ReadAllBytes(file);
            if (log.Length >= 4 && BinaryPrimitives.ReadUInt32LittleEndian(log) > appSessionId)
            {
                deviceLogData.Data = log;
            }
            return MediaControllerStatus.MC_OK;
        }

        public MediaControllerStatus GetLastDeviceOptionalPropertyNames(string mediaId, out List<MCDevicePropertyNames> deviceProperties)
        {
            deviceProperties = new List<MCDevicePropertyNames>();
            string file = MediaFile(mediaId, PROPERTIES_FILE);
            if (file == null)
            {
                return MediaControllerStatus.MC_FILE_NOT_FOUND;
            }
            foreach (string name in ReadValues(file).Keys)
            {
                deviceProperties.Add(Enum.Parse<MCDevicePropertyNames>(name));
            }
            return MediaControllerStatus.MC_OK;
        }

        public MediaControllerStatus ReadLastDeviceProperties(string mediaId, List<MCDevicePropertyNames> deviceProperties,
            out Dictionary<MCDevicePropertyNames, string> readDeviceProperties)
        {
            readDeviceProperties = new Dictionary<MCDevicePropertyNames, string>();
            string file = MediaFile(mediaId, PROPERTIES_FILE);
            if (file == null)
            {
                return MediaControllerStatus.MC_FILE_NOT_FOUND;
            }
            Dictionary<string, string> values = ReadValues(file);
            foreach (MCDevicePropertyNames name in deviceProperties)
            {
                string value;
                if (values.TryGetValue(name.ToString(), out value))
                {
                    readDeviceProperties[name] = value;
                }
            }
            return MediaControllerStatus.MC_OK;
        }

        /// <summary>
        /// Removes the card image and the device log
        /// </summary>
        public MediaControllerStatus EraseLastUsedDevice(string mediaId)
        {
            string folder = Folder(mediaId);
            if (folder == null)
            {
                return MediaControllerStatus.MC_MEDIA_NOT_PRESENT;
            }
            File.Delete(Path.Combine(folder, IMAGE_FILE));
            File.Delete(Path.Combine(folder, MediaControllerLogType.MC_MSDDATA + ".log"));
            return MediaControllerStatus.MC_OK;
        }

        /// <summary>
        /// Writes the data of each setting into settings.txt, after what it holds when append is set
        /// </summary>
        public MediaControllerStatus WriteSettings(string mediaId, List<Setting> settings, bool append)
        {
            string folder = Folder(mediaId);
            if (folder == null)
            {
                return MediaControllerStatus.MC_MEDIA_NOT_PRESENT;
            }
            string file = Path.Combine(folder, "settings.txt");
            if (!append)
            {
                File.WriteAllText(file, "");
            }
            foreach (Setting setting in settings)
            {
                File.AppendAllText(file, setting.Data);
            }
            return MediaControllerStatus.MC_OK;
        }
        # endregion

        # region Private Methods
        private string Folder(string mediaId)
        {
            string folder = Path.Combine(_root, mediaId ?? "");
            return !string.IsNullOrEmpty(mediaId) && Directory.Exists(folder) ? folder : null;
        }

        private string MediaFile(string mediaId, string name)
        {
            string folder = Folder(mediaId);
            return folder != null && File.Exists(Path.Combine(folder, name)) ? Path.Combine(folder, name) : null;
        }

        /// <summary>
        /// The Key=Value lines of a file, none when it is missing
        /// </summary>
        private static Dictionary<string, string> ReadValues(string file)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int split = line.IndexOf('=');
                    if (split > 0)
                    {
                        values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                    }
                }
            }
            return values;
        }
        # endregion

        # region Member Constants
        private const string IMAGE_FILE = "image.bin";
        private const string PROPERTIES_FILE = "properties.txt";
        private const string INITIALIZED_FILE = "initialized.txt";
        # endregion
    }
}
