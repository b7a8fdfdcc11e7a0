/*
 * Keeps the output folder of a signature, encryption or decryption profile in step with the wizard
 * page that shows it. LoadResultFilesFolder reads the folder through the type switch in
 * AcquireFolderFromProfileByType. For a profile read from the database, it checks that the folder
 * exists and offers to create it. If creation is refused or fails, it falls back to
 * SelectFileFolder, then stores the outcome with SetFolderToProfileByType and writes the profile.
 * Both dialogs are shown modal over the owner window given to the constructor, and SelectFileName
 * separately splits a chosen save path into folder and file name.
 */
using System;
using System.Windows.Forms;
using System.IO;


namespace CARMAContextMenuHandler
{
    class ProfileFolderLoader
    {
        /// <summary>
        /// Window over which each folder and save dialog here is shown; it is set once by the
        /// constructor.
        /// </summary>
        private IWin32Window owner;

        public ProfileFolderLoader(IWin32Window owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Returns the folder field matching the profile type: signed files, encrypted containers
        /// or decrypted files. Any other type, including -1 for an unset profile, gives null.
        /// </summary>
        private string AcquireFolderFromProfileByType(ProfileConfiguration currentProfile)
        {
            switch (currentProfile.iProfileType)
            {
                case (int)ProfileWizardFormFlow.ProfileType.Signature:
                    return currentProfile.signatureParams.strSignatureFolder;
                case (int)ProfileWizardFormFlow.ProfileType.Encryption:
                    return currentProfile.encryptionParams.strEncryptedContainerFolder;
                case (int)ProfileWizardFormFlow.ProfileType.Decryption:
                    return currentProfile.decryptionParams.strDecryptedFilesFolder;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes the same fields that AcquireFolderFromProfileByType reads, so the two switches
        /// must cover the same types; for any other type the value is dropped without error.
        /// </summary>
        private void SetFolderToProfileByType(ref ProfileConfiguration currentProfile, string strNewValue)
        {
            switch (currentProfile.iProfileType)
            {
                case (int)ProfileWizardFormFlow.ProfileType.Signature:
                    currentProfile.signatureParams.strSignatureFolder = strNewValue;
                    break;
                case (int)ProfileWizardFormFlow.ProfileType.Encryption:
                    currentProfile.encryptionParams.strEncryptedContainerFolder = strNewValue;
                    break;
                case (int)ProfileWizardFormFlow.ProfileType.Decryption:
                    currentProfile.decryptionParams.strDecryptedFilesFolder = strNewValue;
                    break;
            }
        }

        /// <summary>
        /// Корректирует параметры папки для сохранения файлов на соответствующей
        /// форме (подписанных/зашифрованных/расшифрованных) в соответствующих формах для прохода
        /// мастера, чтобы пользователь мог видеть выбранные параметры
        /// и автоматически создает заданную папку при ее отсутствии
        /// </summary>
        /// <param name="currentProfile"></param>
        /// <param name="folderTextBox"></param>
        /// <param name="strTypeOfData"></param>
        public void LoadResultFilesFolder(ref ProfileConfiguration currentProfile, ref TextBox folderTextBox, string strTypeOfData)
        {
            // Загружаем данные из профиля
            string strInputFolder = AcquireFolderFromProfileByType(currentProfile);

            // Обрабатываем папку вывода - если она задана в профиле
            if (strInputFolder != "")
            {
                // Если профиль был прочитан из базы
                if (currentProfile.strProfileName != "" && currentProfile.iProfileType != -1)
                {
                    // Becomes true when the folder has to be picked by hand: the user declined
                    // creation, the path holds a character from Path.GetInvalidPathChars, or
                    // CreateDirectory threw.
                    bool bNeedToSelectFolder = false;
                    if (!Directory.Exists(strInputFolder))
                    {
                        // Папка, которая указана в профиле не найдена - попробуем ее создать
                        DialogResult result = MessageBox.Show("Папка для сохранения " + strTypeOfData + ", указанная в профиле не найдена.\r\nХотите ли вы, чтобы мастер попробовал создать данную папку?.", "Ошибка параметров профиля", MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                        {
                            bool bFolderIsInvalid = false;
                            char[] disallowedChars = Path.GetInvalidPathChars();
                            // A single disallowed character is enough to skip the creation attempt
                            // and go to manual selection.
                            foreach (char ch in disallowedChars)
                            {
                                if (strInputFolder.IndexOf(ch) != -1)
                                {
                                    bFolderIsInvalid = true;
                                    break;
                                }
                            }
                            if (bFolderIsInvalid)
                            {
                                MessageBox.Show("Путь к папке для сохранения " + strTypeOfData + " содержит недопустимые символы! Пожалуйста, выберите папку для сохранения " + strTypeOfData + " вручную", "Ошибка параметров профиля");
                                bNeedToSelectFolder = true;
                            }
                            else
                            {
                                // On success the textbox shows the created folder and the profile
                                // is not rewritten, since its stored path is unchanged.
                                try
                                {
                                    // Пробуем создать папку
                                    Directory.CreateDirectory(strInputFolder);
                                    // выводим папку в текстовое поле
                                    folderTextBox.Text = strInputFolder;
                                }
                                catch
                                {
                                    MessageBox.Show("Не удалось создать папку в автоматическом режиме! Пожалуйста, выберите папку для сохранения " + strTypeOfData + " вручную", "Ошибка параметров профиля");
                                    bNeedToSelectFolder = true;
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("Пожалуйста, выберите папку для сохранения " + strTypeOfData + " вручную.", "Ошибка параметров профиля");
                            bNeedToSelectFolder = true;
                        }

                        if (bNeedToSelectFolder)
                        {
                            string strSelectedPath = "";
                            // The folder dialog starts from whatever the textbox already holds,
                            // because nothing on this path has set it yet.
                            if (!SelectFileFolder("Выберите папку для сохранения полученных " + strTypeOfData + ":", folderTextBox.Text, out strSelectedPath))
                            {
                                MessageBox.Show("Не выбрана новая папка для сохранения файлов " + strTypeOfData + ". Параметр будет сброшен", "Ошибка параметров профиля");
                                // A cancelled dialog resets the folder, and this empty value is
                                // then saved into the profile below.
                                folderTextBox.Text = "";
                            }
                            else
                            {
                                folderTextBox.Text = strSelectedPath;
                            }
                            // The profile is written back only after manual selection, whether a
                            // new folder was chosen or the value was reset. A failed write is only
                            // reported, and the textbox keeps the new value.
                            SetFolderToProfileByType(ref currentProfile, folderTextBox.Text);
                            if (!(currentProfile.WriteProfile()))
                            {
                                MessageBox.Show("Не удалось скорректировать параметры профиля", "Ошибка параметров профиля");
                            }
                        }
                    }
                    else
                    {
                        folderTextBox.Text = strInputFolder;
                    }
                }
                else
                {
                    // Мы заходим на страницу без выбора профиля и без определения типа профиля.
                    // В этом случае папка выводится без проверки
                    if (strInputFolder != null)
                    {
                        // Without a named, typed profile, the folder is shown without checking or
                        // creating it. Null from an unmatched type becomes an empty textbox
                        // instead.
                        folderTextBox.Text = strInputFolder;
                    }
                    else
                    {
                        folderTextBox.Text = "";
                    }
                }
            }
        }

        /// <summary>
        /// Открывает диалоговое окно для выбора папки для сохранения файлов
        /// </summary>
        /// <param name="strDialogDescription"></param>
        /// <param name="strPreviousFileFolder"></param>
        /// <param name="strFileFolder"></param>
        public bool SelectFileFolder(string strDialogDescription, string strPreviousFileFolder, out string strFileFolder)
        {
            // The out value stays empty unless the dialog is confirmed with OK, so callers must
            // check the return value before using it.
            strFileFolder = "";

            FolderBrowserDialog fileLocationDialog = new FolderBrowserDialog();

            fileLocationDialog.Description = strDialogDescription;
            fileLocationDialog.ShowNewFolderButton = true;
            // An empty previous folder leaves the dialog at its own default start location.
            if (strPreviousFileFolder != "")
            {
                fileLocationDialog.SelectedPath = strPreviousFileFolder;
            }

            // Отображаем диалог и считываем выбранный путь
            if (fileLocationDialog.ShowDialog(owner) == DialogResult.OK)
            {
                strFileFolder = fileLocationDialog.SelectedPath;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Открывает диалоговое окно для сохранения файла
        /// </summary>
        /// <param name="strDialogTitle"></param>
        /// <param name="strPreviousFileFolder"></param>
        /// <param name="strFileFolder"></param>
        /// <param name="strFileName"></param>
        public bool SelectFileName(string strDialogTitle, string strPreviousFileFolder, out string strFileFolder, out string strFileName)
        {
            strFileFolder = "";
            strFileName = "";
            // Отображаем диалоговое окно
            SaveFileDialog sf = new SaveFileDialog();
            sf.Title = strDialogTitle;
            // As in SelectFileFolder, an empty previous folder leaves the dialog's default initial
            // directory.
            if(strPreviousFileFolder != "")
            {
                sf.InitialDirectory = strPreviousFileFolder;
            }
            if (sf.ShowDialog(owner) == DialogResult.OK)
            {
                // Разделяем выбранный путь на путь к папке и имя файла
                strFileName = Path.GetFileName(sf.FileName);
                // For a chosen file C:\out\a.sig this gives folder C:\out and name a.sig.
                // Cancelling returns false with both outputs left empty.
                strFileFolder = Path.GetDirectoryName(sf.FileName);
                return true;
            }
            return false;
        }
    }
}
