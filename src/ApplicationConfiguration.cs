/*
 * Loads and saves the application settings as one XML document whose root has one child element
 * per field. The constructor reads the file if it exists, and a field keeps its initializer value
 * when its element is missing. SaveCurrentConfiguration rewrites the whole file from the current
 * fields. Each store list is a container element with one Store child per address; ReadList reads
 * them and WriteList writes them in list order. Instances share nothing but the file, so a change
 * is seen only by objects built after a save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace CARMAContextMenuHandler
{
    /// <summary>
    /// The application's settings, kept in one XML file in the user's application-data folder.
    /// A new object holds the saved settings; without the file the application is not
    /// configured and ProfileFolder is "".
    /// </summary>
    public class ApplicationConfiguration
    {
        /// <summary>
        /// Where a wizard puts its result file: the folder kept in the profile, or the folder of
        /// the source file.
        /// </summary>
        public enum ResultFolderModes
        {
            UseProfileFolder = 0,
            UseSrcFileFolder = 1
        }

        public string ProfileFolder = "";
        public string ServiceFilePath = "";
        public string PKIInitString = "";
        public string CryptoInitString = "";
        public List<string> UserStoreAddressList = new List<string>(0);
        public List<string> EncryptStoreAddressList = new List<string>(0);
        /// <summary>
        /// Index of the default profile; the last profile index + 2 (sign), + 3 (encrypt) or + 4
        /// (decrypt) means that there is none.
        /// </summary>
        public int DefaultSignProfile = 2;
        /// <summary>
        /// Like the sign default, 3 here and 4 below equal the "none" values for a last profile
        /// index of 0.
        /// </summary>
        public int DefaultEncryptProfile = 3;
        public int DefaultDecryptProfile = 4;
        public ResultFolderModes ResultFolderMode = ResultFolderModes.UseProfileFolder;
        public bool EnableRemoteMode = false;

        public static string ConfigurationFilePath
        {
            get
            {
                // The file lies under the ApplicationData folder, so each user account has its own
                // settings file.
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CARMAContextMenuHandler"), "settings.xml");
            }
        }

        public ApplicationConfiguration()
        {
            // Without the file every field keeps its initializer and the application counts as
            // unconfigured.
            if (!File.Exists(ConfigurationFilePath))
            {
                return;
            }
            // Only a missing file is handled; a file that XDocument.Load cannot parse throws out
            // of the constructor.
            XElement root = XDocument.Load(ConfigurationFilePath).Root;
            // The explicit string cast yields null for a missing element, so ?? keeps "".
            ProfileFolder = (string)root.Element("ProfileFolder") ?? "";
            ServiceFilePath = (string)root.Element("ServiceFilePath") ?? "";
            PKIInitString = (string)root.Element("PKIInitString") ?? "";
            CryptoInitString = (string)root.Element("CryptoInitString") ?? "";
            UserStoreAddressList = ReadList(root.Element("UserStoreAddressList"));
            EncryptStoreAddressList = ReadList(root.Element("EncryptStoreAddressList"));
            // The nullable casts give null for a missing element and fall back to the initializer
            // value; an element with non-numeric text throws FormatException.
            DefaultSignProfile = (int?)root.Element("DefaultSignProfile") ?? DefaultSignProfile;
            DefaultEncryptProfile = (int?)root.Element("DefaultEncryptProfile") ?? DefaultEncryptProfile;
            DefaultDecryptProfile = (int?)root.Element("DefaultDecryptProfile") ?? DefaultDecryptProfile;
            // The stored integer is cast as it stands; a missing element gives UseProfileFolder
            // (0).
            ResultFolderMode = (ResultFolderModes)((int?)root.Element("ResultFolderMode") ?? 0);
            EnableRemoteMode = (bool?)root.Element("EnableRemoteMode") ?? false;
        }

        /// <summary>
        /// A missing container or one without Store children gives an empty list; children with
        /// other names are ignored.
        /// </summary>
        private static List<string> ReadList(XElement list)
        {
            List<string> result = new List<string>(0);
            if (list != null)
            {
                foreach (XElement store in list.Elements("Store"))
                {
                    result.Add(store.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// An empty list writes an empty element, which ReadList reads back as an empty list.
        /// </summary>
        private static XElement WriteList(string name, List<string> list)
        {
            XElement result = new XElement(name);
            foreach (string store in list)
            {
                result.Add(new XElement("Store", store));
            }
            return result;
        }

        /// <summary>
        /// Writes the settings file; false when it cannot be written.
        /// </summary>
        public bool SaveCurrentConfiguration()
        {
            try
            {
                // Creates the settings folder on the first save; an existing folder is left as it
                // is.
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigurationFilePath));
                // Every field is written and the whole file is replaced. ResultFolderMode is
                // stored as its integer so that the constructor's int cast reads it back.
                new XDocument(new XElement("Settings",
                    new XElement("ProfileFolder", ProfileFolder),
                    new XElement("ServiceFilePath", ServiceFilePath),
                    new XElement("PKIInitString", PKIInitString),
                    new XElement("CryptoInitString", CryptoInitString),
                    WriteList("UserStoreAddressList", UserStoreAddressList),
                    WriteList("EncryptStoreAddressList", EncryptStoreAddressList),
                    new XElement("DefaultSignProfile", DefaultSignProfile),
                    new XElement("DefaultEncryptProfile", DefaultEncryptProfile),
                    new XElement("DefaultDecryptProfile", DefaultDecryptProfile),
                    new XElement("ResultFolderMode", (int)ResultFolderMode),
                    new XElement("EnableRemoteMode", EnableRemoteMode))).Save(ConfigurationFilePath);
            }
            catch (Exception)
            {
                // Any failure, such as folder or file access or I/O, is reported only as false,
                // and the caller shows the message.
                return false;
            }
            return true;
        }
    }
}
