/*
 * Edits the application settings on working copies and saves them as a new
 * ApplicationConfiguration. The constructor loads the saved file and copies the store lists, so
 * changes stay local until saving. It then fills the boxes and lists the profiles of the saved
 * folder with the saved defaults selected. Changing the folder text relists the profiles, and the
 * store button hands the shown values to StoreConfigurationForm and takes its lists back. Saving
 * reads the folder's last profile index to encode "none" and writes the file; only on success does
 * it replace CurrentConfiguration and close with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    /// <summary>
    /// The settings window. It shows the saved settings, and "Сохранить" writes what it shows;
    /// CurrentConfiguration then holds the saved settings, for the wizards that open this window.
    /// </summary>
    public class ContextMenuHandlerConfiguration : Form
    {
        /// <summary>
        /// Loaded from the file when the window is created and replaced only by a successful save,
        /// so after Cancel it still holds what was loaded.
        /// </summary>
        public ApplicationConfiguration CurrentConfiguration = new ApplicationConfiguration();

        /// <summary>
        /// Working lists that the store window replaces and saving hands to the new settings.
        /// </summary>
        private List<string> userStoreAddressList;
        private List<string> encryptStoreAddressList;
        /// <summary>
        /// The profiles behind each default-profile box; item i + 1 of the box is profile i, and
        /// item 0 is "не задан".
        /// </summary>
        private List<ProfileConfiguration.ProfileIndex> signProfileList = new List<ProfileConfiguration.ProfileIndex>(0);
        private List<ProfileConfiguration.ProfileIndex> encryptProfileList = new List<ProfileConfiguration.ProfileIndex>(0);
        private List<ProfileConfiguration.ProfileIndex> decryptProfileList = new List<ProfileConfiguration.ProfileIndex>(0);

        public ContextMenuHandlerConfiguration()
        {
            InitializeComponent();
            // As in the wizards, the loading window closes once this window is up.
            Load += (sender, e) => LoadFormHandler.StopThread();

            // Copies, so edits in the store window followed by Cancel here leave
            // CurrentConfiguration's lists untouched.
            userStoreAddressList = new List<string>(CurrentConfiguration.UserStoreAddressList);
            encryptStoreAddressList = new List<string>(CurrentConfiguration.EncryptStoreAddressList);
            serviceFilePathTextBox.Text = CurrentConfiguration.ServiceFilePath;
            pkiInitStringTextBox.Text = CurrentConfiguration.PKIInitString;
            cryptoInitStringTextBox.Text = CurrentConfiguration.CryptoInitString;
            useSrcFileFolderCheckBox.Checked = CurrentConfiguration.ResultFolderMode == ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder;
            remoteModeCheckBox.Checked = CurrentConfiguration.EnableRemoteMode;
            FillStoreLists();
            // For a non-empty folder this assignment already raises TextChanged and
            // FillProfileLists, so the call below lists the profiles a second time.
            profileFolderTextBox.Text = CurrentConfiguration.ProfileFolder;
            // An empty folder raises no TextChanged, so the profiles are listed here as well.
            FillProfileLists();
        }

        /// <summary>
        /// Rebuilds both list boxes from the working lists; runs after loading and after the store
        /// window closes.
        /// </summary>
        private void FillStoreLists()
        {
            userStoresListBox.Items.Clear();
            userStoresListBox.Items.AddRange(userStoreAddressList.ToArray());
            encryptStoresListBox.Items.Clear();
            encryptStoresListBox.Items.AddRange(encryptStoreAddressList.ToArray());
        }

        /// <summary>
        /// Lists the profiles of the folder in the text box. The saved defaults are selected only
        /// while the folder is the saved one, since indexes of another folder mean other profiles.
        /// </summary>
        private void FillProfileLists()
        {
            ProfileConfiguration profileConf = new ProfileConfiguration(profileFolderTextBox.Text);
            // Plain string comparison: the same folder spelled differently, for example with a
            // trailing backslash, counts as another folder, and "не задан" stays selected.
            bool bIsSavedFolder = profileFolderTextBox.Text == CurrentConfiguration.ProfileFolder;
            // For another folder -1 is passed in place of the saved index; the ProfileType values
            // are passed as int, as GetProfileListByType takes them.
            FillProfileList(profileConf, defaultSignProfileComboBox, ref signProfileList, (int)ProfileWizardFormFlow.ProfileType.Signature, bIsSavedFolder ? CurrentConfiguration.DefaultSignProfile : -1);
            FillProfileList(profileConf, defaultEncryptProfileComboBox, ref encryptProfileList, (int)ProfileWizardFormFlow.ProfileType.Encryption, bIsSavedFolder ? CurrentConfiguration.DefaultEncryptProfile : -1);
            FillProfileList(profileConf, defaultDecryptProfileComboBox, ref decryptProfileList, (int)ProfileWizardFormFlow.ProfileType.Decryption, bIsSavedFolder ? CurrentConfiguration.DefaultDecryptProfile : -1);
        }

        /// <summary>
        /// Replaces the list through ref so the field matches the box items, keeping box item i + 1
        /// aligned with profileList[i] for GetDefaultProfile.
        /// </summary>
        private void FillProfileList(ProfileConfiguration profileConf, ComboBox profileComboBox, ref List<ProfileConfiguration.ProfileIndex> profileList, int iProfileType, int iDefaultProfile)
        {
            try
            {
                profileList = profileConf.GetProfileListByType(iProfileType);
            }
            catch (Exception)
            {
                // A folder being typed, or one without a readable profile file, has no profiles.
                profileList = new List<ProfileConfiguration.ProfileIndex>(0);
            }
            profileComboBox.Items.Clear();
            profileComboBox.Items.Add("не задан");
            // "не задан" is selected first, and the loop moves the selection to a matching
            // profile; if several match, the last one wins.
            profileComboBox.SelectedIndex = 0;
            for (int i = 0; i < profileList.Count; i++)
            {
                profileComboBox.Items.Add(profileList[i].strProfileName);
                if (profileList[i].iProfileIndex == iDefaultProfile)
                {
                    // Worked example: profiles with indexes 5 and 8 and a saved default of 8
                    // select item 2.
                    profileComboBox.SelectedIndex = i + 1;
                }
            }
        }

        /// <summary>
        /// The index of the chosen profile, or the "none" value: the last index of the chosen
        /// folder + 2 (sign), + 3 (encrypt) or + 4 (decrypt).
        /// </summary>
        private static int GetDefaultProfile(ComboBox profileComboBox, List<ProfileConfiguration.ProfileIndex> profileList, int iLastProfileIndex, int iNoProfileOffset)
        {
            // Worked example: box index 2 returns profileList[1].iProfileIndex, and box index 0
            // with last index 7 and offset 3 returns 10.
            if (profileComboBox.SelectedIndex > 0)
            {
                return profileList[profileComboBox.SelectedIndex - 1].iProfileIndex;
            }
            return iLastProfileIndex + iNoProfileOffset;
        }

        /// <summary>
        /// Runs on every keystroke and rereads the folder each time; the try in FillProfileList
        /// absorbs half-typed paths.
        /// </summary>
        private void profileFolderTextBox_TextChanged(object sender, EventArgs e)
        {
            FillProfileLists();
        }

        private void browseProfileFolderButton_Click(object sender, EventArgs e)
        {
            string strSelectedFolder = "";
            // The picker starts at the folder typed now; on OK the new text raises TextChanged and
            // the profiles are relisted.
            ProfileFolderLoader profileFolderLoader = new ProfileFolderLoader(this);
            if (profileFolderLoader.SelectFileFolder("Выберите папку для хранения профилей:", profileFolderTextBox.Text, out strSelectedFolder))
            {
                profileFolderTextBox.Text = strSelectedFolder;
            }
        }

        private void browseServiceFileButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog serviceFileDialog = new OpenFileDialog();
            serviceFileDialog.Title = "Выберите исполняемый файл службы";
            serviceFileDialog.Filter = "Исполняемые файлы (*.exe)|*.exe|Все файлы (*.*)|*.*";
            // Pre-fills the dialog with the current path.
            serviceFileDialog.FileName = serviceFilePathTextBox.Text;
            if (serviceFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                serviceFilePathTextBox.Text = serviceFileDialog.FileName;
            }
        }

        /// <summary>
        /// Opens the store window on the settings shown here and takes the lists it leaves.
        /// </summary>
        private void storesButton_Click(object sender, EventArgs e)
        {
            StoreConfigurationForm configForm = new StoreConfigurationForm();
            // Passed by reference to InitializeForm; its value afterwards is not used here.
            bool isAtFirst = false;

            // Values shown in this window, not the saved ones, so the store window works with
            // unsaved edits too.
            configForm.localConfiguration.PKIInitString = pkiInitStringTextBox.Text;
            configForm.localConfiguration.EnableRemoteMode = remoteModeCheckBox.Checked;
            configForm.localConfiguration.UserStoreAddressList = new List<string>(userStoreAddressList);
            configForm.localConfiguration.EncryptStoreAddressList = new List<string>(encryptStoreAddressList);
            configForm.InitializeForm(ref isAtFirst);
            configForm.ShowDialog(this);
            // The lists are taken back however the store window was closed; the ShowDialog result
            // is not checked.
            userStoreAddressList = configForm.localConfiguration.UserStoreAddressList;
            encryptStoreAddressList = configForm.localConfiguration.EncryptStoreAddressList;
            FillStoreLists();
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            // The constructor first reloads the file, but every field is overwritten below.
            ApplicationConfiguration newConfiguration = new ApplicationConfiguration();
            int iLastProfileIndex = 0;
            try
            {
                // Read before anything is set, so a folder whose profiles cannot be read stops the
                // save with nothing written and the window left open.
                iLastProfileIndex = new ProfileConfiguration(profileFolderTextBox.Text).GetLastProfileIndex();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Не удалось прочитать профили в указанной папке! Сообщение об ошибке: " + exc.Message, "Ошибка сохранения настроек");
                return;
            }
            newConfiguration.ProfileFolder = profileFolderTextBox.Text;
            newConfiguration.ServiceFilePath = serviceFilePathTextBox.Text;
            newConfiguration.PKIInitString = pkiInitStringTextBox.Text;
            newConfiguration.CryptoInitString = cryptoInitStringTextBox.Text;
            // The working lists are handed over, not copied, so after a successful save
            // CurrentConfiguration and this window hold the same list objects.
            newConfiguration.UserStoreAddressList = userStoreAddressList;
            newConfiguration.EncryptStoreAddressList = encryptStoreAddressList;
            // Offsets 2, 3 and 4 keep the three "none" values distinct for the same last index.
            newConfiguration.DefaultSignProfile = GetDefaultProfile(defaultSignProfileComboBox, signProfileList, iLastProfileIndex, 2);
            newConfiguration.DefaultEncryptProfile = GetDefaultProfile(defaultEncryptProfileComboBox, encryptProfileList, iLastProfileIndex, 3);
            newConfiguration.DefaultDecryptProfile = GetDefaultProfile(defaultDecryptProfileComboBox, decryptProfileList, iLastProfileIndex, 4);
            newConfiguration.ResultFolderMode = useSrcFileFolderCheckBox.Checked ? ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder : ApplicationConfiguration.ResultFolderModes.UseProfileFolder;
            newConfiguration.EnableRemoteMode = remoteModeCheckBox.Checked;
            if (!newConfiguration.SaveCurrentConfiguration())
            {
                MessageBox.Show("Не удалось сохранить настройки приложения!", "Ошибка сохранения настроек");
                return;
            }
            // Set only after the file is written; a failed save keeps the old settings and leaves
            // the window open.
            CurrentConfiguration = newConfiguration;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Nothing is saved, and CurrentConfiguration keeps the settings loaded at creation.
            Close();
        }

        /// <summary>
        /// Lays out the controls and attaches the handlers for the folder text and for the browse,
        /// store, save and cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.profileFolderTextBox = new System.Windows.Forms.TextBox();
            this.browseProfileFolderButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.serviceFilePathTextBox = new System.Windows.Forms.TextBox();
            this.browseServiceFileButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.pkiInitStringTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cryptoInitStringTextBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.userStoresListBox = new System.Windows.Forms.ListBox();
            this.label6 = new System.Windows.Forms.Label();
            this.encryptStoresListBox = new System.Windows.Forms.ListBox();
            this.storesButton = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.defaultSignProfileComboBox = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.defaultEncryptProfileComboBox = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.defaultDecryptProfileComboBox = new System.Windows.Forms.ComboBox();
            this.useSrcFileFolderCheckBox = new System.Windows.Forms.CheckBox();
            this.remoteModeCheckBox = new System.Windows.Forms.CheckBox();
            this.saveButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 12);
            this.label1.Name = "label1";
            this.label1.Text = "Папка для хранения профилей:";
            //
            // profileFolderTextBox
            //
            this.profileFolderTextBox.Location = new System.Drawing.Point(15, 30);
            this.profileFolderTextBox.Name = "profileFolderTextBox";
            this.profileFolderTextBox.Size = new System.Drawing.Size(430, 20);
            this.profileFolderTextBox.TabIndex = 0;
            this.profileFolderTextBox.TextChanged += new System.EventHandler(this.profileFolderTextBox_TextChanged);
            //
            // browseProfileFolderButton
            //
            this.browseProfileFolderButton.Location = new System.Drawing.Point(455, 28);
            this.browseProfileFolderButton.Name = "browseProfileFolderButton";
            this.browseProfileFolderButton.Size = new System.Drawing.Size(90, 23);
            this.browseProfileFolderButton.TabIndex = 1;
            this.browseProfileFolderButton.Text = "Обзор...";
            this.browseProfileFolderButton.UseVisualStyleBackColor = true;
            this.browseProfileFolderButton.Click += new System.EventHandler(this.browseProfileFolderButton_Click);
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 60);
            this.label2.Name = "label2";
            this.label2.Text = "Исполняемый файл службы (необязательно):";
            //
            // serviceFilePathTextBox
            //
            this.serviceFilePathTextBox.Location = new System.Drawing.Point(15, 78);
            this.serviceFilePathTextBox.Name = "serviceFilePathTextBox";
            this.serviceFilePathTextBox.Size = new System.Drawing.Size(430, 20);
            this.serviceFilePathTextBox.TabIndex = 2;
            //
            // browseServiceFileButton
            //
            this.browseServiceFileButton.Location = new System.Drawing.Point(455, 76);
            this.browseServiceFileButton.Name = "browseServiceFileButton";
            this.browseServiceFileButton.Size = new System.Drawing.Size(90, 23);
            this.browseServiceFileButton.TabIndex = 3;
            this.browseServiceFileButton.Text = "Обзор...";
            this.browseServiceFileButton.UseVisualStyleBackColor = true;
            this.browseServiceFileButton.Click += new System.EventHandler(this.browseServiceFileButton_Click);
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 108);
            this.label3.Name = "label3";
            this.label3.Text = "Строка инициализации PKI:";
            //
            // pkiInitStringTextBox
            //
            this.pkiInitStringTextBox.Location = new System.Drawing.Point(15, 126);
            this.pkiInitStringTextBox.Name = "pkiInitStringTextBox";
            this.pkiInitStringTextBox.Size = new System.Drawing.Size(530, 20);
            this.pkiInitStringTextBox.TabIndex = 4;
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(15, 156);
            this.label4.Name = "label4";
            this.label4.Text = "Строка инициализации криптографического модуля:";
            //
            // cryptoInitStringTextBox
            //
            this.cryptoInitStringTextBox.Location = new System.Drawing.Point(15, 174);
            this.cryptoInitStringTextBox.Name = "cryptoInitStringTextBox";
            this.cryptoInitStringTextBox.Size = new System.Drawing.Size(530, 20);
            this.cryptoInitStringTextBox.TabIndex = 5;
            //
            // label5
            //
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(15, 204);
            this.label5.Name = "label5";
            this.label5.Text = "Хранилища сертификатов пользователя:";
            //
            // userStoresListBox
            //
            this.userStoresListBox.Location = new System.Drawing.Point(15, 222);
            this.userStoresListBox.Name = "userStoresListBox";
            this.userStoresListBox.Size = new System.Drawing.Size(260, 69);
            this.userStoresListBox.TabIndex = 6;
            //
            // label6
            //
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(285, 204);
            this.label6.Name = "label6";
            this.label6.Text = "Хранилища сертификатов получателей:";
            //
            // encryptStoresListBox
            //
            this.encryptStoresListBox.Location = new System.Drawing.Point(285, 222);
            this.encryptStoresListBox.Name = "encryptStoresListBox";
            this.encryptStoresListBox.Size = new System.Drawing.Size(260, 69);
            this.encryptStoresListBox.TabIndex = 7;
            //
            // storesButton
            //
            this.storesButton.Location = new System.Drawing.Point(15, 297);
            this.storesButton.Name = "storesButton";
            this.storesButton.Size = new System.Drawing.Size(180, 23);
            this.storesButton.TabIndex = 8;
            this.storesButton.Text = "Настроить хранилища...";
            this.storesButton.UseVisualStyleBackColor = true;
            this.storesButton.Click += new System.EventHandler(this.storesButton_Click);
            //
            // label7
            //
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(15, 335);
            this.label7.Name = "label7";
            this.label7.Text = "Профиль для подписания по умолчанию:";
            //
            // defaultSignProfileComboBox
            //
            this.defaultSignProfileComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.defaultSignProfileComboBox.Location = new System.Drawing.Point(285, 332);
            this.defaultSignProfileComboBox.Name = "defaultSignProfileComboBox";
            this.defaultSignProfileComboBox.Size = new System.Drawing.Size(260, 21);
            this.defaultSignProfileComboBox.TabIndex = 9;
            //
            // label8
            //
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(15, 362);
            this.label8.Name = "label8";
            this.label8.Text = "Профиль для шифрования по умолчанию:";
            //
            // defaultEncryptProfileComboBox
            //
            this.defaultEncryptProfileComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.defaultEncryptProfileComboBox.Location = new System.Drawing.Point(285, 359);
            this.defaultEncryptProfileComboBox.Name = "defaultEncryptProfileComboBox";
            this.defaultEncryptProfileComboBox.Size = new System.Drawing.Size(260, 21);
            this.defaultEncryptProfileComboBox.TabIndex = 10;
            //
            // label9
            //
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(15, 389);
            this.label9.Name = "label9";
            this.label9.Text = "Профиль для расшифровывания по умолчанию:";
            //
            // defaultDecryptProfileComboBox
            //
            this.defaultDecryptProfileComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.defaultDecryptProfileComboBox.Location = new System.Drawing.Point(285, 386);
            this.defaultDecryptProfileComboBox.Name = "defaultDecryptProfileComboBox";
            this.defaultDecryptProfileComboBox.Size = new System.Drawing.Size(260, 21);
            this.defaultDecryptProfileComboBox.TabIndex = 11;
            //
            // useSrcFileFolderCheckBox
            //
            this.useSrcFileFolderCheckBox.AutoSize = true;
            this.useSrcFileFolderCheckBox.Location = new System.Drawing.Point(15, 420);
            this.useSrcFileFolderCheckBox.Name = "useSrcFileFolderCheckBox";
            this.useSrcFileFolderCheckBox.TabIndex = 12;
            this.useSrcFileFolderCheckBox.Text = "Сохранять полученные файлы в папку исходного файла";
            this.useSrcFileFolderCheckBox.UseVisualStyleBackColor = true;
            //
            // remoteModeCheckBox
            //
            this.remoteModeCheckBox.AutoSize = true;
            this.remoteModeCheckBox.Location = new System.Drawing.Point(15, 443);
            this.remoteModeCheckBox.Name = "remoteModeCheckBox";
            this.remoteModeCheckBox.TabIndex = 13;
            this.remoteModeCheckBox.Text = "Удалённый режим работы";
            this.remoteModeCheckBox.UseVisualStyleBackColor = true;
            //
            // saveButton
            //
            this.saveButton.Location = new System.Drawing.Point(425, 475);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(120, 30);
            this.saveButton.TabIndex = 14;
            this.saveButton.Text = "Сохранить";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            //
            // cancelButton
            //
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(300, 475);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(120, 30);
            this.cancelButton.TabIndex = 15;
            this.cancelButton.Text = "Отмена";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            //
            // ContextMenuHandlerConfiguration
            //
            this.AcceptButton = this.saveButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(560, 517);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.profileFolderTextBox);
            this.Controls.Add(this.browseProfileFolderButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.serviceFilePathTextBox);
            this.Controls.Add(this.browseServiceFileButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.pkiInitStringTextBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cryptoInitStringTextBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.userStoresListBox);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.encryptStoresListBox);
            this.Controls.Add(this.storesButton);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.defaultSignProfileComboBox);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.defaultEncryptProfileComboBox);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.defaultDecryptProfileComboBox);
            this.Controls.Add(this.useSrcFileFolderCheckBox);
            this.Controls.Add(this.remoteModeCheckBox);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ContextMenuHandlerConfiguration";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Настройки приложения";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox profileFolderTextBox;
        private System.Windows.Forms.Button browseProfileFolderButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox serviceFilePathTextBox;
        private System.Windows.Forms.Button browseServiceFileButton;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox pkiInitStringTextBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox cryptoInitStringTextBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ListBox userStoresListBox;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ListBox encryptStoresListBox;
        private System.Windows.Forms.Button storesButton;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox defaultSignProfileComboBox;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox defaultEncryptProfileComboBox;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox defaultDecryptProfileComboBox;
        private System.Windows.Forms.CheckBox useSrcFileFolderCheckBox;
        private System.Windows.Forms.CheckBox remoteModeCheckBox;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Button cancelButton;
    }
}
