using System;
using System.IO;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    /// <summary>
    /// Sign-and-encrypt and decrypt-and-verify, joined from the wizards. Each wizard takes the
    /// default profile of its operation and then runs silently; without a default profile it is
    /// shown. The signature before encryption and the signature after decryption are kept in a
    /// temporary folder of their own, which is removed at the end.
    /// </summary>
    class MixedOperations
    {
        /// <summary>
        /// Makes an attached signature of strFileName and encrypts that signature. The container
        /// is strFileName2 or, when that is empty, the source name with the signature and container
        /// masks ("a.txt.sig.enc") in the encryption profile's folder, or beside the source when
        /// the settings ask for it or the profile has no folder. Returns the container's name, or
        /// "" when either wizard did not finish.
        /// </summary>
        public static string SignAndEncryptFile(string strFileName, string strFileName2, bool bThrowExceptions)
        {
            ApplicationConfiguration conf = new ApplicationConfiguration();
            ProfileConfiguration signProfile = new ProfileConfiguration(conf.ProfileFolder);
            ProfileConfiguration encryptProfile = new ProfileConfiguration(conf.ProfileFolder);
            if (!ReadDefaultProfile(signProfile, conf.DefaultSignProfile, 2, "подписания")
                || !ReadDefaultProfile(encryptProfile, conf.DefaultEncryptProfile, 3, "шифрования"))
            {
                return "";
            }
            string strSignatureName = strFileName.Substring(strFileName.LastIndexOf("\\") + 1) + signProfile.signatureParams.strSignatureFileMask;
            string strContainerFileName = strFileName2;
            if (strContainerFileName == "")
            {
                string strFolder = encryptProfile.encryptionParams.strEncryptedContainerFolder;
                if (conf.ResultFolderMode == ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder || strFolder == "")
                {
                    strFolder = strFileName.Substring(0, strFileName.LastIndexOf("\\") + 1);
                }
                strContainerFileName = strFolder.TrimEnd('\\') + "\\" + strSignatureName + encryptProfile.encryptionParams.strEncryptedContainerFileMask;
            }

            string strTempFolder = CreateTempFolder();
            try
            {
                // Both wizards get their result names, so they never make names of their own.
                string strSignatureFileName = strTempFolder + "\\" + strSignatureName;
                SignForm signForm = new SignForm(strFileName, strSignatureFileName, true, bThrowExceptions);
                bool bSilentMode = signProfile.strProfileName != "";
                if (!signForm.InitializeMaster(signProfile.strProfileName, 0, bSilentMode, true, false, Convert.ToInt32(conf.ResultFolderMode)))
                {
                    return "";
                }
                if (!bSilentMode)
                {
                    Application.Run(signForm);
                }
                // The wizards hand back the names they wrote; in the fresh temporary folder a file
                // there is this run's.
                if (!File.Exists(signForm.strResultFileName))
                {
                    return "";
                }

                EncryptionForm encryptForm = new EncryptionForm(signForm.strResultFileName, strContainerFileName, bThrowExceptions);
                bSilentMode = encryptProfile.strProfileName != "";
                if (!encryptForm.InitializeMaster(encryptProfile.strProfileName, bSilentMode, Convert.ToInt32(conf.ResultFolderMode)))
                {
                    return "";
                }
                if (!bSilentMode)
                {
                    Application.Run(encryptForm);
                }
                return File.Exists(encryptForm.strResultFileName) ? encryptForm.strResultFileName : "";
            }
            finally
            {
                Directory.Delete(strTempFolder, true);
            }
        }

        /// <summary>
        /// Decrypts the container into the temporary folder, under its name without the
        /// decryption profile's mask, and verifies the result as an attached signature.
        /// bIgnoreExtensions skips the wizard's question about the container's extension.
        /// </summary>
        public static void DecryptAndVerifyFile(string strFileName, bool bThrowExceptions, bool bIgnoreExtensions)
        {
            ApplicationConfiguration conf = new ApplicationConfiguration();
            ProfileConfiguration decryptProfile = new ProfileConfiguration(conf.ProfileFolder);
            if (!ReadDefaultProfile(decryptProfile, conf.DefaultDecryptProfile, 4, "расшифровывания"))
            {
                return;
            }
            // "a.txt.sig.enc" with ".enc" gives "a.txt.sig".
            string strSignatureName = strFileName.Substring(strFileName.LastIndexOf("\\") + 1);
            string strMask = decryptProfile.decryptionParams.strEncryptedContainerFileMask;
            if (strSignatureName.EndsWith(strMask))
            {
                strSignatureName = strSignatureName.Substring(0, strSignatureName.Length - strMask.Length);
            }

            string strTempFolder = CreateTempFolder();
            try
            {
                string strSignatureFileName = strTempFolder + "\\" + strSignatureName;
                DecryptionForm decryptForm = new DecryptionForm(strFileName, strSignatureFileName, bThrowExceptions);
                bool bSilentMode = decryptProfile.strProfileName != "";
                if (!decryptForm.InitializeMaster(decryptProfile.strProfileName, bSilentMode, Convert.ToInt32(conf.ResultFolderMode), bIgnoreExtensions))
                {
                    return;
                }
                if (!bSilentMode)
                {
                    Application.Run(decryptForm);
                }
                if (!File.Exists(decryptForm.strResultFileName))
                {
                    return;
                }
                // The file is a signature by construction, so its extension is not asked about.
                new VerifyClass().Verify(conf.CryptoInitString, conf.PKIInitString, "", decryptForm.strResultFileName, ref conf.UserStoreAddressList, bThrowExceptions, true);
            }
            finally
            {
                Directory.Delete(strTempFolder, true);
            }
        }

        /// <summary>
        /// Reads the default profile whose index is iDefaultProfile; the last profile index +
        /// iNoDefault means there is none, and the profile stays empty (name ""). False, after a
        /// message, when the profile cannot be read.
        /// </summary>
        private static bool ReadDefaultProfile(ProfileConfiguration profile, int iDefaultProfile, int iNoDefault, string strOperation)
        {
            if (iDefaultProfile == profile.GetLastProfileIndex() + iNoDefault || profile.ReadProfileByIndex(iDefaultProfile))
            {
                return true;
            }
            MessageBox.Show("Не удалось прочитать профиль для " + strOperation + " по-умолчанию с индексом " + iDefaultProfile.ToString() + ". Работа приложения будет прервана", "Ошибка чтения профиля");
            return false;
        }

        /// <summary>
        /// A new, empty folder in the temporary folder, its path written Windows-style, as the
        /// wizards split names at backslashes.
        /// </summary>
        private static string CreateTempFolder()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()).Replace('/', '\\');
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }
    }
}
