/*
 * Main turns command-line switches into one operation and exits; the rest of the class supports
 * that dispatch or writes and removes the COM registration. Arguments are scanned in two passes.
 * The first pass looks for a whole-word mode switch (start the helper process, register,
 * unregister, open settings, or mail files) and returns after the first match. The second pass
 * collects file names, a method id and flags, then runs one operation. Method ids are offsets from
 * the last profile index kept by ProfileConfiguration, so the same number can select different
 * operations as profiles are added. The e-mail variants of sign and encrypt start a second copy of
 * the executable in EmailFiles mode; that copy is located through the registry entries that
 * RegisterObject writes.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace CARMAContextMenuHandler
{
    static class Program
    {
        /// <summary>
        /// Set once Main has run the visual-style setup, so a later call of Main in the same
        /// process skips it. Application.SetCompatibleTextRenderingDefault throws once any window
        /// has been created, so repeating the pair after a form has run would fail.
        /// </summary>
        public static bool bHasBeenInitialized = false;

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr intPtr);

        [DllImport("user32.dll")]
        public static extern IntPtr SetActiveWindow(IntPtr intPtr);

        public static string GetStartPath()
        {
            string strResult = "";
            try
            {
                RegistryKey clsidKey = Registry.ClassesRoot.CreateSubKey("CARMAContextMenuHandler.ContextMenuHandler\\CLSID", RegistryKeyPermissionCheck.ReadSubTree);
                // Convert.ToString turns a missing default value into an empty string rather than
                // null.
                string currClsid = Convert.ToString(clsidKey.GetValue(""));
                clsidKey.Close();
                string strPathKeyPath = "CLSID\\" + currClsid + "\\InprocServer32";
                RegistryKey pathKey = Registry.ClassesRoot.CreateSubKey(strPathKeyPath, RegistryKeyPermissionCheck.ReadSubTree);
                string strRegKeyValue = Convert.ToString(pathKey.GetValue("CodeBase"));
                pathKey.Close();
                string strRegKeyRemove = "file:\\\\\\";
                // A missing CodeBase value has become an empty string, so Substring(8) throws
                // ArgumentOutOfRangeException; the catch below turns that into a message box and
                // an empty result.
                strResult = strRegKeyValue.Substring(strRegKeyRemove.Length);
            }
            catch (Exception exc)
            {
                MessageBox.Show("Не удалось получить путь к исполняемому файлу! Сообщение об ошибке: " + exc.Message + ".", "Ошибка получения пути к исполняемому файлу");
            }
            return strResult;
        }
        /// <summary>
        /// Numbering starts at 1, so Sign is 1, each later member is one more, and Settings is 9.
        /// GetOperationDefaultCommand adds these values to the last profile index.
        /// </summary>
        public enum OperationType
        {
            Sign = 1,
            Encrypt,
            Decrypt,
            Verify,
            SignAndEncrypt,
            DecryptAndVerify,
            AddSign,
            CoSign,
            Settings
        }
        /// <summary>
        /// Computes a command number as the last profile index plus the enum value: a last index of
        /// 4 and Encrypt (2) give 6. When ApplicationConfiguration has an empty ProfileFolder, the
        /// result is the bare Settings value 9 with no profile offset.
        /// </summary>
        public static uint GetOperationDefaultCommand(OperationType operationType)
        {
            bool bUseCreateFirstProfileMenu = false;
            ApplicationConfiguration conf = new ApplicationConfiguration();
            if (conf.ProfileFolder == "")
            {
                bUseCreateFirstProfileMenu = true;
            };
            ProfileConfiguration profileConf = new ProfileConfiguration(conf.ProfileFolder);
            uint lngResult = Convert.ToUInt32(profileConf.GetLastProfileIndex());
            if (bUseCreateFirstProfileMenu)
            {
                return Convert.ToUInt32(OperationType.Settings);
            }
            return lngResult + Convert.ToUInt32(operationType);
        }
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static public void Main(string[] args)
        {
            // Each branch below ends in return. Any exception not handled nearer is shown by the
            // catch at the end, which also calls LoadFormHandler.StopThread.
            try
            {
                // With no arguments nothing runs and no window appears.
                if (args.Length == 0)
                {
                    return;
                };
                if (!bHasBeenInitialized)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    bHasBeenInitialized = true;
                };
                string strFileName = "";
                string strFileName2 = "";
                string startServiceString = "StartService";
                string registerObjectString = "RegServer";
                string unregisterObjectString = "UnregServer";
                string runConfigString = "RunConfig";
                string emailString = "EmailFiles";


                // First pass: only mode switches are checked. Each is compared as a whole
                // argument, case-insensitively, after stripping leading punctuation, so
                // "/RegServer" and "--regserver" both match. The first matching argument decides
                // the mode and Main returns after it. Arguments that match none are left for the
                // second pass.
                foreach (string arg in args)
                {
                    // TrimStart removes only leading characters; trailing ones stay, so
                    // "RegServer:" does not match the switch.
                    char[] charsToTrim = { '-', '\"', '\'', ',', ';', ':', '*', '/', ' ', '\\' };
                    string processedArg = arg.TrimStart(charsToTrim);
                    if (processedArg.ToLower().CompareTo(startServiceString.ToLower()) == 0)
                    {
                        StartService(new ApplicationConfiguration());
                        return;
                    }
                    else if (processedArg.ToLower().CompareTo(registerObjectString.ToLower()) == 0)
                    {
                        RegisterObject();
                        return;
                    }
                    else if (processedArg.ToLower().CompareTo(unregisterObjectString.ToLower()) == 0)
                    {
                        UnregisterObject(false);
                        return;
                    }
                    else if (processedArg.ToLower().CompareTo(runConfigString.ToLower()) == 0)
                    {
                        // RunConfig starts the helper, starts the LoadFormHandler thread while the
                        // configuration window runs, and stops that thread once the window closes.
                        StartService(new ApplicationConfiguration());
                        LoadFormHandler.StartThread();
                        Application.Run(new ContextMenuHandlerConfiguration());
                        LoadFormHandler.StopThread();
                        return;
                    }
                    else if (processedArg.ToLower().CompareTo(emailString.ToLower()) == 0)
                    {
                        // EmailFiles is the mode that Main itself launches in a second process
                        // after a mailing operation, with arguments built as /EmailFiles
                        // FileName:"..." and optionally FileName2:"...".
                        LoadFormHandler.StopThread();
                        // The whole argument list is scanned again for file names, so they may
                        // come before or after the EmailFiles switch.
                        foreach (string arg2 in args)
                        {
                            char[] charsToTrim2 = { '-', '\"', '\'', ',', ';', ':', '*', '/', ' ', '\\' };
                            string processedArg2 = arg2.TrimStart(charsToTrim2);
                            // IndexOf finds the tag anywhere in the argument, but Substring always
                            // cuts the first nine characters, so the tag has to start the argument
                            // after trimming: "/FileName:C:\a.txt" yields "C:\a.txt". "filename2:"
                            // does not contain "filename:", so the two tags never match each
                            // other.
                            if (processedArg2.ToLower().IndexOf("FileName:".ToLower()) != -1)
                            {
                                strFileName = processedArg2.Substring("FileName:".Length);
                            };
                            if (processedArg2.ToLower().IndexOf("FileName2:".ToLower()) != -1)
                            {
                                strFileName2 = processedArg2.Substring("FileName2:".Length);
                            }
                        };
                        MAPIHandler emailHandler = new MAPIHandler();
                        // Caption and body come from one string. With files a.txt and b.sig the
                        // caption is "Отправка: a.txt; b.sig". The body replaces ": " and "; "
                        // with line breaks, putting each file name on its own line.
                        string strCaption = "Отправка: ";
                        if (!String.IsNullOrEmpty(strFileName))
                        {
                            // Attachments use the full paths, while the caption uses only file
                            // names.
                            emailHandler.AddAttachment(strFileName);
                            strCaption = strCaption + System.IO.Path.GetFileName(strFileName);
                        };
                        if (!String.IsNullOrEmpty(strFileName2))
                        {
                            emailHandler.AddAttachment(strFileName2);
                            strCaption = strCaption + "; " + System.IO.Path.GetFileName(strFileName2);
                        };
                        emailHandler.SendMailPopup(strCaption, strCaption.Replace(": ", ":\r\n").Replace("; ", "\r\n"));


                        return;
                    };
                };
                // Second pass: every argument is read to choose and configure one operation.
                ApplicationConfiguration conf = new ApplicationConfiguration();
                ProfileConfiguration profileConf = new ProfileConfiguration(conf.ProfileFolder);
                // Ids are relative to the profile list. lngFirstMethodId is one past the last
                // profile index, and an operation's id is lngFirstMethodId plus its
                // ContextMenuHandler.Command value. With a last index of 4, the id at offset 0,
                // the signing path, is 5.
                int lngFirstMethodId = profileConf.GetLastProfileIndex() + 1;
                // Holds an absolute id and keeps -1 when neither MethodId nor MethodName is given.
                int intOptCode = -1;
                bool forceAttached = false;
                bool forceBase64 = false;
                bool hideBlockAttachedCheckbox = false;
                bool throwExceptions = false;
                bool ignoreExtensions = false;

                string methodIdDelimiter = "MethodId:";
                string methodNameDelimiter = "MethodName:";
                string forceAttachedDelimiter = "ForceAttached";
                string force64Delimiter = "ForceBase64";
                string hideBlockAttachedDelimiter = "BlockAttachedCheckbox";
                string throwExceptionsDelimiter = "ThrowExceptions";
                string ignoreExtensionDelimiter = "IgnoreExtension";

                // Every argument is checked against every tag, so one argument can set several
                // options. A later MethodId or MethodName overwrites an earlier one. Flag tags
                // match anywhere inside an argument, case-insensitively.
                foreach (string arg in args)
                {
                    char[] charsToTrim = { '-', '\"', '\'', ',', ';', ':', '*', '/', ' ', '\\' };
                    string processedArg = arg.TrimStart(charsToTrim);
                    if (processedArg.ToLower().IndexOf("FileName:".ToLower()) != -1)
                    {
                        strFileName = processedArg.Substring("FileName:".Length);
                    };
                    if (processedArg.ToLower().IndexOf("FileName2:".ToLower()) != -1)
                    {
                        strFileName2 = processedArg.Substring("FileName2:".Length);
                    };
                    if (processedArg.ToLower().IndexOf(methodIdDelimiter.ToLower()) != -1)
                    {
                        // MethodId is taken as an absolute id, not an offset. With a last profile
                        // index of 4, "MethodId:5" selects the same branch as offset 0. A
                        // non-numeric value shows a message and ends Main.
                        if (!Int32.TryParse(processedArg.Substring(methodIdDelimiter.Length), out intOptCode))
                        {
                            MessageBox.Show("Передан неверный идентификатор метода (" + processedArg.Substring(methodIdDelimiter.Length) + "). Работа приложения будет завершена", "Неверный индикатор метода");
                            return;
                        };
                    };
                    if (processedArg.ToLower().IndexOf(forceAttachedDelimiter.ToLower()) != -1)
                    {
                        forceAttached = true;
                    };
                    if (processedArg.ToLower().IndexOf(force64Delimiter.ToLower()) != -1)
                    {
                        forceBase64 = true;
                    };
                    if (processedArg.ToLower().IndexOf(hideBlockAttachedDelimiter.ToLower()) != -1)
                    {
                        hideBlockAttachedCheckbox = true;
                    };
                    if (processedArg.ToLower().IndexOf(throwExceptionsDelimiter.ToLower()) != -1)
                    {
                        throwExceptions = true;
                    };
                    if (processedArg.ToLower().IndexOf(ignoreExtensionDelimiter.ToLower()) != -1)
                    {
                        ignoreExtensions = true;
                    };
                    // MethodName names a ContextMenuHandler.Command, case-insensitively, and is
                    // turned into an absolute id by adding lngFirstMethodId. An unknown name makes
                    // Enum.Parse throw ArgumentException, which reaches the final catch.
                    if (processedArg.ToLower().IndexOf(methodNameDelimiter.ToLower()) != -1)
                    {
                        ContextMenuHandler.Command opCode = (ContextMenuHandler.Command)Enum.Parse(typeof(ContextMenuHandler.Command), processedArg.Substring(methodNameDelimiter.Length), true);
                        intOptCode = lngFirstMethodId + (int)opCode;
                    };
                };
                // The helper is started before the profile check, so it also runs when only the
                // settings window is let through.
                StartService(conf);
                // Without a profile folder only the Settings id may continue. Any other id ends
                // Main with no message.
                if ((conf.ProfileFolder == "") && (intOptCode != lngFirstMethodId + (int)ContextMenuHandler.Command.Settings))
                {
                    return;
                };
                LoadFormHandler.StartThread();
                profileConf.GetProfileListByType(-1);
                // All three forms are built with the file names before the operation is known;
                // only the form the chosen branch needs is run.
                SignForm signForm = new SignForm(strFileName, strFileName2, hideBlockAttachedCheckbox, throwExceptions);
                EncryptionForm encryptForm = new EncryptionForm(strFileName, strFileName2, throwExceptions);
                DecryptionForm decryptForm = new DecryptionForm(strFileName, strFileName2, throwExceptions);
                // The three e-mail commands are remapped onto their plain operations. This flag
                // records that the result file should be mailed afterwards.
                bool bCreateFilesAndAttachSigToEmail = false;
                // SignEmail becomes the plain signing id, which is lngFirstMethodId itself.
                if (intOptCode == lngFirstMethodId + (int)ContextMenuHandler.Command.SignEmail)
                {
                    intOptCode = lngFirstMethodId;
                    bCreateFilesAndAttachSigToEmail = true;
                };
                if (intOptCode == lngFirstMethodId + (int)ContextMenuHandler.Command.EncryptEmail)
                {
                    intOptCode = lngFirstMethodId + (int)ContextMenuHandler.Command.Encrypt;
                    bCreateFilesAndAttachSigToEmail = true;
                };
                if (intOptCode == lngFirstMethodId + (int)ContextMenuHandler.Command.SignEncryptEmail)
                {
                    intOptCode = lngFirstMethodId + (int)ContextMenuHandler.Command.SignAndEncrypt;
                    bCreateFilesAndAttachSigToEmail = true;
                };
                if (intOptCode == lngFirstMethodId)
                {
                    string strProfileName = "";
                    // A default profile index equal to the last profile index plus 2 is treated as
                    // no profile: nothing is read, and InitializeMaster gets an empty name. With a
                    // last index of 4, DefaultSignProfile 6 skips the read. Any other value must
                    // name a readable profile, or Main stops with a message.
                    if (conf.DefaultSignProfile != (profileConf.GetLastProfileIndex() + 1 + 1))
                    {
                        if (!profileConf.ReadProfileByIndex(conf.DefaultSignProfile))
                        {
                            MessageBox.Show("Не удалось прочитать профиль для подписания по-умолчанию с индексом " + conf.DefaultSignProfile.ToString() + ". Работа приложения будет прервана", "Ошибка чтения профиля");
                            LoadFormHandler.StopThread();
                            return;
                        };
                        strProfileName = profileConf.strProfileName;
                    };
                    // The second argument selects the signing mode: 0 here, 1 for AddSign and 2
                    // for CoSign. Only this call passes the forceAttached and forceBase64 flags. A
                    // false return means the form is never shown and nothing is mailed.
                    if (signForm.InitializeMaster(strProfileName, 0, false, forceAttached, forceBase64, Convert.ToInt32(conf.ResultFolderMode)))
                    {
                        Application.Run(signForm);
                        LoadFormHandler.StopThread();
                    }
                    else
                    {
                        LoadFormHandler.StopThread();
                        return;
                    };
                    // Mailing happens only when the form reports a result file. When
                    // AttachedSignatureWasMade is false, both the source file and the result go as
                    // FileName and FileName2; otherwise only the result goes. The new process is
                    // this executable, found by GetStartPath.
                    if (bCreateFilesAndAttachSigToEmail && (signForm.strResultFileName != ""))
                    {
                        string strStartStringAdd = "/" + emailString;
                        if (!signForm.AttachedSignatureWasMade)
                        {
                            strStartStringAdd = strStartStringAdd + " FileName:\"" + strFileName + "\" FileName2:\"" + signForm.strResultFileName + "\"";
                        }
                        else
                        {
                            strStartStringAdd = strStartStringAdd + " FileName:\"" + signForm.strResultFileName + "\"";
                        };
                        try
                        {
                            // Win32Exception covers Process.Start failing to launch the file;
                            // other exceptions reach the final catch.
                            StartMailingProcessWithRequiredCredentials(GetStartPath(), strStartStringAdd);
                        }
                        catch (Win32Exception ex2)
                        {
                            MessageBox.Show("Не удалось отправить файлы по e-mail. Сообщение об ошибке:\r\n" + ex2.Message, "Ошибка отправки по электронной почте", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        };

                    };
                    LoadFormHandler.StopThread();
                    return;
                };
                if (intOptCode == lngFirstMethodId + (int)ContextMenuHandler.Command.Encrypt)
                {
                    string strProfileName = "";
                    // Same rule as for signing, but here the no-profile value is the last profile
                    // index plus 3.
                    if (conf.DefaultEncryptProfile != (profileConf.GetLastProfileIndex() + 1 + 2))
                    {
                        if (!profileConf.ReadProfileByIndex(conf.DefaultEncryptProfile))
                        {
                            MessageBox.Show("Не удалось прочитать профиль для шифрования по-умолчанию с индексом " + conf.DefaultEncryptProfile.ToString() + ". Работа приложения будет прервана", "Ошибка чтения профиля");
                            LoadFormHandler.StopThread();
                            return;
                        };
                        strProfileName = profileConf.strProfileName;
                    };
                    // The encryption form takes no mode or force options. A false return ends Main
                    // before anything is mailed.
                    if (encryptForm.InitializeMaster(strProfileName, false, Convert.ToInt32(conf.ResultFolderMode)))
                    {
                        Application.Run(encryptForm);
                        LoadFormHandler.StopThread();
                    }
                    else
                    {
                        LoadFormHandler.StopThread();
                        return;
                    };
                    // Only the encrypted result file is mailed, as FileName.
                    if (bCreateFilesAndAttachSigToEmail && !String.IsNullOrEmpty(encryptForm.strResultFileName))
                    {
                        string strStartStringAdd = "/" + emailString;
                        strStartStringAdd = strStartStringAdd + " FileName:\"" + encryptForm.strResultFileName + "\"";

                        try
                        {
                            StartMailingProcessWithRequiredCredentials(GetStartPath(), strStartStringAdd);
                        }
                        catch (Win32Exception ex2)
                        {
                            MessageBox.Show("Не удалось отправить файлы по e-mail. Сообщение об ошибке:\r\n" + ex2.Message, "Ошибка отправки по электронной почте", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                        }
                    };
                    LoadFormHandler.StopThread();
                    return;
                };
                if (intOptCode == lngFirstMethodId + (int)ContextMenuHandler.Command.Decrypt)
                {
                    string strProfileName = "";
                    // Same rule again; for decryption the no-profile value is the last profile
                    // index plus 4.
                    if (conf.DefaultDecryptProfile != (profileConf.GetLastProfileIndex() + 1 + 3))
                    {
                        if (!profileConf.ReadProfileByIndex(conf.DefaultDecryptProfile))
                        {
                            MessageBox.Show("Не удалось прочитать профиль для расшифровывания по-умолчанию с индексом " + conf.DefaultDecryptProfile.ToString() + ". Работа приложения будет прервана", "Ошибка чтения профиля");
                            LoadFormHandler.StopThread();
                            return;
                        };
                        strProfileName = profileConf.strProfileName;
                    };
                    // ignoreExtensions reaches only the decrypt, verify and decrypt-and-verify
                    // paths.
                    if (decryptForm.InitializeMaster(strProfileName, false, Convert.ToInt32(conf.ResultFolderMode), ignoreExtensions))
                    {
                        Application.Run(decryptForm);
                    };
                    LoadFormHandler.StopThread();
                    return;
                };
                // Verify runs without a form and without reading a default profile. The file names
                // go in as FileName2 then FileName, the reverse order of the other calls.
                // conf.UserStoreAddressList is passed by reference, so Verify can replace that
                // list.
                if (intOptCode == lngFirstMethodId + (int)ContextMenuHandler.Command.Verify)
                {
                    VerifyClass objVerify = new VerifyClass();
                    objVerify.Verify(conf.CryptoInitString, conf.PKIInitString, strFileName2, strFileName, ref conf.UserStoreAddressList, false, ignoreExtensions);
                    LoadFormHandler.StopThread();
                    return;
                };
                if (intOptCode == lngFirstMethodId + (int)ContextMenuHandler.Command.SignAndEncrypt)
                {
                    // SignAndEncryptFile returns the result path, and IsNullOrEmpty below decides
                    // whether there is anything to mail. Unlike the other mailing branches, the
                    // file here is produced without a form in Main.
                    string currentResultFileName = MixedOperations.SignAndEncryptFile(strFileName, strFileName2, throwExceptions);
                    if ((bCreateFilesAndAttachSigToEmail) && (!String.IsNullOrEmpty(currentResultFileName)))
                    {
                        string strStartStringAdd = "/" + emailString;
                        strStartStringAdd = strStartStringAdd + " FileName:\"" + currentResultFileName + "\"";
                        try
                        {
                            StartMailingProcessWithRequiredCredentials(GetStartPath(), strStartStringAdd);
                        }
                        catch (Win32Exception ex2)
                        {
                            MessageBox.Show("Не удалось отправить файлы по e-mail. Сообщение об ошибке:\r\n" + ex2.Message, "Ошибка отправки по электронной почте", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    };
                    LoadFormHandler.StopThread();
                    return;
                };
                if (intOptCode == lngFirstMethodId + (int)ContextMenuHandler.Command.DecryptAndVerify)
                {
                    MixedOperations.DecryptAndVerifyFile(strFileName, throwExceptions, ignoreExtensions);
                    LoadFormHandler.StopThread();
                    return;
                };
                // AddSign reads the same default sign profile as signing, but runs the form in
                // mode 1 with both force flags off.
                if (intOptCode == lngFirstMethodId + (int)ContextMenuHandler.Command.AddSign)
                {
                    string strProfileName = "";
                    if (conf.DefaultSignProfile != (profileConf.GetLastProfileIndex() + 1 + 1))
                    {
                        if (!profileConf.ReadProfileByIndex(conf.DefaultSignProfile))
                        {
                            MessageBox.Show("Не удалось прочитать профиль для подписания по-умолчанию с индексом " + conf.DefaultSignProfile.ToString() + ". Работа приложения будет прервана", "Ошибка чтения профиля");
                            LoadFormHandler.StopThread();
                            return;
                        };
                        strProfileName = profileConf.strProfileName;
                    };
                    if (signForm.InitializeMaster(strProfileName, 1, false, false, false, Convert.ToInt32(conf.ResultFolderMode)))
                    {
                        Application.Run(signForm);
                    };
                    LoadFormHandler.StopThread();
                    return;
                };
                // CoSign is the same as AddSign except for mode 2.
                if (intOptCode == lngFirstMethodId + (int)ContextMenuHandler.Command.CoSign)
                {
                    string strProfileName = "";
                    if (conf.DefaultSignProfile != (profileConf.GetLastProfileIndex() + 1 + 1))
                    {
                        if (!profileConf.ReadProfileByIndex(conf.DefaultSignProfile))
                        {
                            MessageBox.Show("Не удалось прочитать профиль для подписания по-умолчанию с индексом " + conf.DefaultSignProfile.ToString() + ". Работа приложения будет прервана", "Ошибка чтения профиля");
                            LoadFormHandler.StopThread();
                            return;
                        };
                        strProfileName = profileConf.strProfileName;
                    };
                    if (signForm.InitializeMaster(strProfileName, 2, false, false, false, Convert.ToInt32(conf.ResultFolderMode)))
                    {
                        Application.Run(signForm);
                    };
                    LoadFormHandler.StopThread();
                    return;
                };
                // Also reached when there is no profile folder, because the check after
                // StartService lets this id through.
                if (intOptCode == lngFirstMethodId + (int)ContextMenuHandler.Command.Settings)
                {
                    Application.Run(new ContextMenuHandlerConfiguration());
                    LoadFormHandler.StopThread();
                    return;
                };
                // The profile tree is loaded from the configured folder before the form is shown.
                if (intOptCode == lngFirstMethodId + (int)ContextMenuHandler.Command.DeleteProfile)
                {
                    ProfileDeleteForm profileDeleteForm = new ProfileDeleteForm(conf.ProfileFolder);
                    profileDeleteForm.FillProfileTree();
                    Application.Run(profileDeleteForm);
                    LoadFormHandler.StopThread();
                    return;
                };
                // Any leftover id ends here with a warning, including a MethodId that names no
                // operation and the initial -1.
                MessageBox.Show("Указанный идентификатор метода " + intOptCode.ToString() + " не соответствует какой-либо операции.", "Неверный идентификатор метода", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                LoadFormHandler.StopThread();
                return;
            }
            catch (System.Exception ex)
            {
                // Exceptions not handled inside a branch, such as a failed Enum.Parse, end here.
                // StopThread is called whether or not the thread was started.
                MessageBox.Show(ex.Message, "Ошибка");
                LoadFormHandler.StopThread();
                return;
            };

        }

        /// <summary>
        /// Starts a second process with one argument string. No credentials are set on the
        /// ProcessStartInfo, so it runs as the current user. Process.Start throws Win32Exception
        /// when the file cannot be started, and the callers catch that.
        /// </summary>
        private static void StartMailingProcessWithRequiredCredentials(string strStartPath, string strArgsString)
        {
            ProcessStartInfo info = new ProcessStartInfo(strStartPath);
            info.Arguments = strArgsString;
            Process.Start(info);
        }

        /// <summary>
        /// Does nothing when ServiceFilePath is empty. Otherwise it starts that file and retries
        /// PKIClass.Init with the configured PKI string every 200 ms until it succeeds or time runs
        /// out. The caller carries on either way, since success and timeout look the same to it.
        /// </summary>
        private static void StartService(ApplicationConfiguration currentConfiguration)
        {
            if (currentConfiguration.ServiceFilePath != "")
            {
                Process serviceProcess = new Process();
                try
                {
                    serviceProcess.StartInfo.FileName = currentConfiguration.ServiceFilePath;
                    serviceProcess.Start();
                    // Milliseconds come from DateTime ticks divided by
                    // TimeSpan.TicksPerMillisecond (10,000).
                    long startTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    int iteration = 200;
                    // Two limits apply. The counter allows at most 50 attempts (10000 / 200), and
                    // the clock check below breaks once more than 10000 ms have passed. Each
                    // failed attempt sleeps 200 ms, so whichever limit comes first ends the wait.
                    for (int i = 0; i < 10000; i = i + iteration)
                    {
                        // A new object is created for every attempt. Only a COMException from Init
                        // counts as not ready yet; any other exception leaves the loop and reaches
                        // the outer catch.
                        EOSPKILib.PKIClass helperPKIObject = new EOSPKILib.PKIClass();
                        try
                        {
                            helperPKIObject.Init(currentConfiguration.PKIInitString + "CLIENT_ID=\"pki_pinger\";");
                            break;
                        }
                        catch (System.Runtime.InteropServices.COMException)
                        {
                            if ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - startTime > 10000)
                            {
                                break;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(iteration);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // A failure to start the file shows the error and stops the loading thread. It
                    // does not end Main, which goes on with the chosen operation.
                    MessageBox.Show("Сообщение об ошибке:\r\n" + ex.Message, "Ошибка запуска исполняемого файла EosCryptoSvc.exe");
                    LoadFormHandler.StopThread();
                }
                // Dispose releases only this Process object's resources; the started process keeps
                // running.
                serviceProcess.Dispose();
            }
        }

        /// <summary>
        /// The order is the EOSExtension entry first, then the ContextMenuHandler registration in
        /// both registry views, then the ProfileMetadata registration in both. An exception from any
        /// step skips the steps after it.
        /// </summary>
        private static void UnregisterObject(bool throwOnError)
        {
            try
            {
                using (RegistryKey key = Registry.ClassesRoot)
                {
                    // Removes the marker key that RegisterObject creates under EOSExtension.
                    using (RegistryKey eoskey = CreateSubKey(key, "EOSExtension"))
                    {
                        eoskey.DeleteSubKey("CARMAContextMenuHandler.ContextMenuHandler");
                    }
                    // These class ids and ProgIds are the ones RegisterObject writes, with braces
                    // added as SetCOMInformation formats them, so both InnerRegisterObject calls
                    // are undone.
                    string clsid = "{42C079D1-AFEB-47a7-817D-F79BAF64FDB9}";
                    RemoveCOMInformation(key, clsid, "CARMAContextMenuHandler.ContextMenuHandler");

                    // OpenSubKey returns null when Wow6432Node is absent, and the removals in that
                    // view are then skipped.
                    RegistryKey wow6432NodeKey = key.OpenSubKey("Wow6432Node", true);
                    if (wow6432NodeKey != null)
                    {
                        RemoveCOMInformation(wow6432NodeKey, clsid, "CARMAContextMenuHandler.ContextMenuHandler");
                    }

                    clsid = "{C16D3D53-BA37-4e2d-9DA2-55A9DEC71749}";
                    RemoveCOMInformation(key, clsid, "CARMAContextMenuHandler.ProfileMetadata");
                    if (wow6432NodeKey != null)
                    {
                        RemoveCOMInformation(wow6432NodeKey, clsid, "CARMAContextMenuHandler.ProfileMetadata");
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Произошла ошибка при удалении приложения. Сообщение об ошибке:\r\n" + ex.Message, "Ошибка при удалении приложения", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

        }

        /// <summary>
        /// Registers the executable's two COM classes, ContextMenuHandler then ProfileMetadata, in
        /// the normal view and under Wow6432Node, then adds the EOSExtension marker key. Any
        /// exception skips the remaining steps and is shown in a message box, so a failure can
        /// leave a partial registration.
        /// </summary>
        private static void RegisterObject()
        {
            try
            {
                // The assembly name is read from the file next to the running executable, so the
                // registered version and token come from that file.
                System.Reflection.AssemblyName name = System.Reflection.AssemblyName.GetAssemblyName(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "CARMAContextMenuHandler.exe"));
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // The public key token is written as lowercase hex, two digits per byte: bytes
                // 0x0F and 0xA0 give "0fa0". An empty token becomes the word null, as in
                // PublicKeyToken=null in an assembly name.
                byte[] pktoken = name.GetPublicKeyToken();
                for (int i = 0; i < pktoken.Length; i++)
                {
                    sb.AppendFormat("{0:x2}", pktoken[i]);
                }
                string publicKeyToken = sb.ToString();
                if (String.IsNullOrEmpty(publicKeyToken))
                {
                    publicKeyToken = "null";
                };
                // Both classes share the assembly details and the implemented-category id; only
                // the class id and ProgId differ.
                InnerRegisterObject("CARMAContextMenuHandler", "42C079D1-AFEB-47a7-817D-F79BAF64FDB9", "62C8FE65-4EBB-45e7-B440-6E39B2CDBF29", "CARMAContextMenuHandler.ContextMenuHandler", publicKeyToken, name.Version.ToString(), "v4.0.30319", "CARMAContextMenuHandler.exe");
                InnerRegisterObject("CARMAContextMenuHandler", "C16D3D53-BA37-4e2d-9DA2-55A9DEC71749", "62C8FE65-4EBB-45e7-B440-6E39B2CDBF29", "CARMAContextMenuHandler.ProfileMetadata", publicKeyToken, name.Version.ToString(), "v4.0.30319", "CARMAContextMenuHandler.exe");

                // This step runs only when both registrations finished without an exception.
                using (RegistryKey key = Registry.ClassesRoot)
                {
                    using (RegistryKey eoskey = CreateSubKey(key, "EOSExtension"))
                    {
                        eoskey.CreateSubKey("CARMAContextMenuHandler.ContextMenuHandler");
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Произошла ошибка при регистрации приложения. Сообщение об ошибке:\r\n" + ex.Message, "Ошибка при регистрации приложения", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Removes a ProgId key from classesKey and the class id key from its CLSID subkey.
        /// DeleteSubKeyTree throws ArgumentException for a missing key and
        /// UnauthorizedAccessException for a denied one. Both are ignored, so removing something
        /// already gone is quiet, and the second delete still runs after the first fails.
        /// </summary>
        private static void RemoveCOMInformation(RegistryKey classesKey, string clsid, string ProgId)
        {
            using (RegistryKey subKey = classesKey.OpenSubKey("CLSID", true))
            {
                try
                {
                    classesKey.DeleteSubKeyTree(ProgId);
                }
                catch (ArgumentException)
                {
                    //do nothing, as subkey won't exist
                }
                catch (UnauthorizedAccessException)
                {
                    //not much you can do
                }
                try
                {
                    subKey.DeleteSubKeyTree(clsid);
                }
                catch (ArgumentException)
                {
                    //do nothing, as subkey won't exist
                }
                catch (UnauthorizedAccessException)
                {
                    //not much you can do
                }
            }

        }

        /// <summary>
        /// Returns the named subkey opened for writing, creating it when absent. Either way the
        /// caller gets a writable key and disposes it.
        /// </summary>
        private static RegistryKey CreateSubKey(RegistryKey parent, string name)
        {
            RegistryKey key = parent.OpenSubKey(name, true);
            if (key == null)
            {
                return parent.CreateSubKey(name);
            }
            return key;
        }

        /// <summary>
        /// Writes the ProgId key, whose default value is the ProgId and whose CLSID subkey holds
        /// the braced class id, and the matching CLSID entry. This happens first in
        /// HKEY_CLASSES_ROOT and then, when Wow6432Node exists, again beneath it.
        /// </summary>
        private static void InnerRegisterObject(string assemblyName, string CLSID, string ImpCateg, string ProgId, string publicKeyToken, string version, string runTimeVersion, string fileName)
        {
            using (RegistryKey key = Registry.ClassesRoot)
            {
                using (RegistryKey progKey = CreateSubKey(key, ProgId))
                {
                    progKey.SetValue(string.Empty, ProgId);

                    using (RegistryKey clsKey = CreateSubKey(progKey, "CLSID"))
                    {
                        // "{{{0}}}" puts the id inside braces: "ABC" becomes "{ABC}".
                        clsKey.SetValue(string.Empty, string.Format("{{{0}}}", CLSID));
                    }
                }
                // GetStartPath follows exactly these keys: ProgId\CLSID gives the class id, then
                // CLSID\{id}\InprocServer32 gives CodeBase.
                SetCOMInformation(assemblyName, CLSID, ImpCateg, ProgId, publicKeyToken, version, runTimeVersion, fileName, key);

                using (RegistryKey wow6432NodeKey = key.OpenSubKey("Wow6432Node", true))
                {
                    if (wow6432NodeKey != null)
                    {
                        using (RegistryKey progKey = wow6432NodeKey.CreateSubKey(ProgId))
                        {
                            progKey.SetValue(string.Empty, ProgId);

                            using (RegistryKey clsKey = CreateSubKey(progKey, "CLSID"))
                            {
                                clsKey.SetValue(string.Empty, string.Format("{{{0}}}", CLSID));
                            }
                        }
                        SetCOMInformation(assemblyName, CLSID, ImpCateg, ProgId, publicKeyToken, version, runTimeVersion, fileName, wow6432NodeKey);
                    }
                }
            }
        }

        /// <summary>
        /// Fills CLSID\{id} under classesKey: a default value holding the ProgId, an InprocServer32
        /// subkey with a per-version copy, a ProgId subkey and an Implemented Categories entry.
        /// SetValue overwrites existing values, so registering again refreshes the path and
        /// version.
        /// </summary>
        private static void SetCOMInformation(string assemblyName, string CLSID, string ImpCateg, string ProgId, string publicKeyToken, string version, string runTimeVersion, string fileName, RegistryKey classesKey)
        {
            using (RegistryKey clsidKey = CreateSubKey(classesKey, "CLSID"))
            {
                using (RegistryKey guidKey = CreateSubKey(clsidKey, string.Format("{{{0}}}", CLSID)))
                {
                    guidKey.SetValue(string.Empty, ProgId);

                    // Using the file name to get the full path of executing assembly.
                    string startUpPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
                    // Getting the value of AssemblyCodeBase value for InProcServer32 registry.
                    String assemblyPath = System.IO.Path.Combine(startUpPath, fileName);

                    // mscoree.dll as the server, with Class, Assembly and RuntimeVersion values,
                    // is the layout COM uses to reach a .NET class. CodeBase tells the runtime
                    // where the file lies.
                    using (RegistryKey inProcServerKey = CreateSubKey(guidKey, "InprocServer32"))
                    {
                        inProcServerKey.SetValue(string.Empty, "mscoree.dll");
                        inProcServerKey.SetValue("ThreadingModel", "Both");
                        inProcServerKey.SetValue("Class", ProgId);
                        inProcServerKey.SetValue("CodeBase", "file:///" + assemblyPath);
                        inProcServerKey.SetValue("Assembly", string.Format("{0}, Version={1}, Culture=neutral, PublicKeyToken={2}", assemblyName, version, publicKeyToken));
                        inProcServerKey.SetValue("RuntimeVersion", runTimeVersion);
                        // The subkey is named after the assembly version and repeats the values,
                        // so each registered version keeps its own entry under InprocServer32.
                        using (RegistryKey inProcServerKeyVersion = CreateSubKey(inProcServerKey, version))
                        {
                            inProcServerKeyVersion.SetValue("Class", ProgId);
                            inProcServerKeyVersion.SetValue("CodeBase", "file:///" + assemblyPath);
                            inProcServerKeyVersion.SetValue("Assembly", string.Format("{0}, Version={1}, Culture=neutral, PublicKeyToken={2}", assemblyName, version, publicKeyToken));
                            inProcServerKeyVersion.SetValue("RuntimeVersion", runTimeVersion);
                        }
                    }

                    using (RegistryKey progIdKey = CreateSubKey(guidKey, "ProgId"))
                    {
                        progIdKey.SetValue(string.Empty, ProgId);
                    }

                    // The category is recorded only by a subkey named after its braced id; that
                    // key holds no values.
                    using (RegistryKey categoriesKey = CreateSubKey(guidKey, "Implemented Categories"))
                    {
                        using (RegistryKey implCateg = CreateSubKey(categoriesKey, string.Format("{{{0}}}", ImpCateg)))
                        {
                            // The key only has to exist. Close is followed by the using block's
                            // dispose, which has no further effect.
                            implCateg.Close();
                        }
                    }
                }
            }
        }
    }
}
