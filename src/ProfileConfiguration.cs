/*
 * Keeps every profile in one XML file and reloads that file on each public read or write, so
 * nothing is cached between calls. The instance fields hold the single profile last read or about
 * to be written: Read fills them, WriteProfile stores them keyed by name and type, and Save
 * rewrites the whole file sorted by index. A missing folder or file behaves as an empty set with
 * LastIndex 0. Read and list methods let exceptions from loading escape, while WriteProfile and
 * DeleteProfile turn them into false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CARMAContextMenuHandler
{
    /// <summary>
    /// One operation profile, and the store of all profiles: the file profiles.xml in the profile
    /// folder. Indexes stay stable: a new profile gets the last index + 1, and the last index is 0
    /// while there is none. iProfileType is -1 for no profile, 0 signature, 1 encryption, 2
    /// decryption.
    /// </summary>
    public class ProfileConfiguration
    {
        /// <summary>
        /// A list entry from GetProfileListByType, holding only the identity of a profile and none
        /// of its parameters.
        /// </summary>
        public class ProfileIndex
        {
            public string strProfileName = "";
            public int iProfileIndex = 0;
            public int iProfileType = -1;
        }

        /// <summary>
        /// Every profile carries all three parameter sets whatever its type, and all of them are
        /// written and read back in full.
        /// </summary>
        public class SignatureParameters
        {
            public string strUserCert = "";
            public bool bAttachedSignature = false;
            public bool bUseBase64 = false;
            public string strSignatureFolder = "";
            public string strSignatureFileMask = ".sig";
        }

        public class EncryptionParameters
        {
            public string strUserCert = "";
            /// <summary>
            /// Read replaces this list with a new one built from the Recipient elements.
            /// </summary>
            public List<string> strRecepientCertificatesList = new List<string>(0);
            public bool bUseBase64 = false;
            public string strEncryptedContainerFolder = "";
            public string strEncryptedContainerFileMask = ".enc";
        }

        public class DecryptionParameters
        {
            public string strUserCert = "";
            public string strEncryptedContainerFileMask = ".enc";
            public string strDecryptedFilesFolder = "";
        }

        public string strProfileName = "";
        /// <summary>
        /// Together with strProfileName this is the key that ReadProfile, WriteProfile and
        /// DeleteProfile match on.
        /// </summary>
        public int iProfileType = -1;
        /// <summary>
        /// Assigned by WriteProfile, not by the caller.
        /// </summary>
        public int iProfileIndex = 0;
        public SignatureParameters signatureParams = new SignatureParameters();
        public EncryptionParameters encryptionParams = new EncryptionParameters();
        public DecryptionParameters decryptionParams = new DecryptionParameters();

        /// <summary>
        /// An empty folder gives empty loads, and WriteProfile then returns false.
        /// </summary>
        private string strProfileFolder;

        public ProfileConfiguration(string strProfileFolder)
        {
            this.strProfileFolder = strProfileFolder;
        }

        private string ProfileFilePath
        {
            get { return Path.Combine(strProfileFolder, "profiles.xml"); }
        }

        private XElement LoadProfiles()
        {
            // The in-memory empty root is only written out when Save is called.
            if (strProfileFolder == "" || !File.Exists(ProfileFilePath))
            {
                return new XElement("Profiles", new XAttribute("LastIndex", 0));
            }
            return XDocument.Load(ProfileFilePath).Root;
        }

        public int GetLastProfileIndex()
        {
            // The explicit int cast throws when the attribute is absent.
            return (int)LoadProfiles().Attribute("LastIndex");
        }

        /// <summary>
        /// The profiles of one type in index order; -1 lists every profile.
        /// </summary>
        public List<ProfileIndex> GetProfileListByType(int iType)
        {
            List<ProfileIndex> result = new List<ProfileIndex>(0);
            foreach (XElement profile in LoadProfiles().Elements("Profile"))
            {
                // With -1 every element passes, whatever its Type.
                if (iType == -1 || (int)profile.Attribute("Type") == iType)
                {
                    ProfileIndex index = new ProfileIndex();
                    index.strProfileName = (string)profile.Attribute("Name");
                    index.iProfileIndex = (int)profile.Attribute("Index");
                    index.iProfileType = (int)profile.Attribute("Type");
                    result.Add(index);
                }
            }
            return result;
        }

        public bool ReadProfile(string strName, int iType)
        {
            // Returns false and leaves the fields untouched when nothing matches.
            return Read(LoadProfiles().Elements("Profile").FirstOrDefault(p => (string)p.Attribute("Name") == strName && (int)p.Attribute("Type") == iType));
        }

        public bool ReadProfileByIndex(int iIndex)
        {
            // Matches on the index alone, so the profile's type is not checked.
            return Read(LoadProfiles().Elements("Profile").FirstOrDefault(p => (int)p.Attribute("Index") == iIndex));
        }

        private bool Read(XElement profile)
        {
            if (profile == null)
            {
                return false;
            }
            // New parameter objects are created here, so objects a caller took from the earlier
            // profile keep their old values.
            ClearProfile();
            // A string cast of an absent attribute gives null, replacing the default that
            // ClearProfile set.
            strProfileName = (string)profile.Attribute("Name");
            iProfileType = (int)profile.Attribute("Type");
            iProfileIndex = (int)profile.Attribute("Index");
            XElement sign = profile.Element("Signature");
            signatureParams.strUserCert = (string)sign.Attribute("UserCert");
            // Booleans are stored as the "true" or "false" that XAttribute writes for a bool.
            signatureParams.bAttachedSignature = (bool)sign.Attribute("Attached");
            signatureParams.bUseBase64 = (bool)sign.Attribute("Base64");
            signatureParams.strSignatureFolder = (string)sign.Attribute("Folder");
            signatureParams.strSignatureFileMask = (string)sign.Attribute("FileMask");
            XElement encrypt = profile.Element("Encryption");
            encryptionParams.strUserCert = (string)encrypt.Attribute("UserCert");
            encryptionParams.bUseBase64 = (bool)encrypt.Attribute("Base64");
            encryptionParams.strEncryptedContainerFolder = (string)encrypt.Attribute("Folder");
            encryptionParams.strEncryptedContainerFileMask = (string)encrypt.Attribute("FileMask");
            // Recipients come back in document order, which is the order WriteProfile wrote them.
            encryptionParams.strRecepientCertificatesList = encrypt.Elements("Recipient").Select(r => r.Value).ToList();
            XElement decrypt = profile.Element("Decryption");
            decryptionParams.strUserCert = (string)decrypt.Attribute("UserCert");
            decryptionParams.strEncryptedContainerFileMask = (string)decrypt.Attribute("FileMask");
            decryptionParams.strDecryptedFilesFolder = (string)decrypt.Attribute("Folder");
            return true;
        }

        /// <summary>
        /// Writes this profile over the one of the same name and type, or adds it under the last
        /// index + 1. False when the profile folder cannot be written.
        /// </summary>
        public bool WriteProfile()
        {
            if (strProfileFolder == "")
            {
                return false;
            }
            try
            {
                XElement profiles = LoadProfiles();
                // Overwriting keeps the old index. For example, a profile at index 3 stays at 3,
                // while a new name or type gets LastIndex + 1.
                XElement old = profiles.Elements("Profile").FirstOrDefault(p => (string)p.Attribute("Name") == strProfileName && (int)p.Attribute("Type") == iProfileType);
                if (old != null)
                {
                    iProfileIndex = (int)old.Attribute("Index");
                    // The replacement is appended at the end, and Save sorts by index, which
                    // restores its place.
                    old.Remove();
                }
                else
                {
                    // With LastIndex 5 the new profile gets 6 and LastIndex becomes 6.
                    // DeleteProfile never lowers LastIndex, so freed indexes are not reused.
                    iProfileIndex = (int)profiles.Attribute("LastIndex") + 1;
                    profiles.SetAttributeValue("LastIndex", iProfileIndex);
                }
                profiles.Add(new XElement("Profile",
                    new XAttribute("Index", iProfileIndex),
                    new XAttribute("Name", strProfileName),
                    new XAttribute("Type", iProfileType),
                    new XElement("Signature",
                        new XAttribute("UserCert", signatureParams.strUserCert),
                        new XAttribute("Attached", signatureParams.bAttachedSignature),
                        new XAttribute("Base64", signatureParams.bUseBase64),
                        new XAttribute("Folder", signatureParams.strSignatureFolder),
                        new XAttribute("FileMask", signatureParams.strSignatureFileMask)),
                    new XElement("Encryption",
                        new XAttribute("UserCert", encryptionParams.strUserCert),
                        new XAttribute("Base64", encryptionParams.bUseBase64),
                        new XAttribute("Folder", encryptionParams.strEncryptedContainerFolder),
                        new XAttribute("FileMask", encryptionParams.strEncryptedContainerFileMask),
                        encryptionParams.strRecepientCertificatesList.Select(r => new XElement("Recipient", r))),
                    new XElement("Decryption",
                        new XAttribute("UserCert", decryptionParams.strUserCert),
                        new XAttribute("FileMask", decryptionParams.strEncryptedContainerFileMask),
                        new XAttribute("Folder", decryptionParams.strDecryptedFilesFolder))));
                // Any failure while saving is caught below and reported only as false.
                Save(profiles);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the profile of this name and type; the other indexes and the last index stay.
        /// </summary>
        public bool DeleteProfile(string strName, int iType)
        {
            try
            {
                XElement profiles = LoadProfiles();
                XElement profile = profiles.Elements("Profile").FirstOrDefault(p => (string)p.Attribute("Name") == strName && (int)p.Attribute("Type") == iType);
                if (profile == null)
                {
                    return false;
                }
                // LastIndex is left as it is, so the other profiles keep their indexes.
                profile.Remove();
                Save(profiles);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void Save(XElement profiles)
        {
            // Creates the folder on the first write and does nothing if it already exists.
            Directory.CreateDirectory(strProfileFolder);
            // The file is rebuilt from the root's attributes (LastIndex) and its Profile elements
            // sorted by index. Any other child elements are dropped, and the file is overwritten.
            new XDocument(new XElement("Profiles", profiles.Attributes(), profiles.Elements("Profile").OrderBy(p => (int)p.Attribute("Index")))).Save(ProfileFilePath);
        }

        /// <summary>
        /// Resets this object to a new, unsaved profile with the default settings.
        /// </summary>
        public void ClearProfile()
        {
            // A cleared profile has type -1 and index 0, which matches no stored profile until
            // WriteProfile assigns a real index.
            strProfileName = "";
            iProfileType = -1;
            iProfileIndex = 0;
            signatureParams = new SignatureParameters();
            encryptionParams = new EncryptionParameters();
            decryptionParams = new DecryptionParameters();
        }
    }
}
