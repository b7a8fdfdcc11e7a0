/*
 * Dialog that names and saves a profile built elsewhere, then keeps the application's default
 * sign, encrypt and decrypt numbers pointing where they did. The caller must pass the profile
 * through AttachProfileParameters before Save is pressed, because button1_Click uses it directly.
 * Saving trims and checks the name, writes the profile, and shifts the defaults that pointed just
 * past the last profile when the write raised the last index. It may then ask whether the profile
 * becomes the default for its operation.
 */
using System;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    public partial class ProfileSaveForm : Form
    {
        /// <summary>
        /// This field stays null until AttachProfileParameters is called. The form writes into the
        /// object the caller passed and does not copy it.
        /// </summary>
        ProfileConfiguration profileConfigToSave = null;

        public ProfileSaveForm()
        {
            InitializeComponent();
        }

        public void AttachProfileParameters(ProfileConfiguration profileConfigToSave)
        {
            this.profileConfigToSave = profileConfigToSave;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            textBox1.Text = textBox1.Text.Trim(); //убираем пробелы в начале и в конце имени профиля
            // A name made only of spaces is trimmed to empty and rejected here, and the form stays
            // open.
            if (textBox1.Text == "")
            {
                MessageBox.Show("Введите пожалуйста имя профиля!", "Ошибка сохранения профиля");
                return;
            }
            profileConfigToSave.strProfileName = textBox1.Text;
            // This value is taken before WriteProfile so the later comparison can tell whether the
            // write raised the last profile index.
            int intLastProfileIndex = profileConfigToSave.GetLastProfileIndex();

            // The three checks must run before WriteProfile. Each compares a default with the slot
            // just past the current last profile, offset by 1, 2 or 3, and adding a profile moves
            // that slot up. Example: a last index of 4 and a DefaultSignProfile of 6 (4 + 1 + 1)
            // set bIsSignProfileDefault.
            ApplicationConfiguration appSettings = new ApplicationConfiguration();
            //определяем, был ли новый профиль профилем по умолчанию для подписания, шифрования или расшифрования
            bool bIsSignProfileDefault = appSettings.DefaultSignProfile == (profileConfigToSave.GetLastProfileIndex() + 1 + 1);
            bool bIsEncryptProfileDefault = appSettings.DefaultEncryptProfile == (profileConfigToSave.GetLastProfileIndex() + 1 + 2);
            bool bIsDecryptProfileDefault = appSettings.DefaultDecryptProfile == (profileConfigToSave.GetLastProfileIndex() + 1 + 3);

            
            if (!profileConfigToSave.WriteProfile())
            {
                MessageBox.Show("Не удалось сохранить профиль!", "Ошибка сохранения профиля");
                // The form stays open for another try, as after a failed configuration save.
                return;
            }
            //если это новый профиль, корректируем настройки приложения (номера профилей для подписания, шифрования, расшифрования по-умолчанию)
            if (profileConfigToSave.GetLastProfileIndex() > intLastProfileIndex)
            {
                // Each default that matched moves up by one so it keeps pointing at the shifted
                // slot. In the example, 6 becomes 7 once the last index is 5.
                if (bIsSignProfileDefault)
                {
                    appSettings.DefaultSignProfile++;
                }
                if (bIsEncryptProfileDefault)
                {
                    appSettings.DefaultEncryptProfile++;
                }
                if (bIsDecryptProfileDefault)
                {
                    appSettings.DefaultDecryptProfile++;
                }
                //сохранение (изменение) файла конфигурации
                if (!appSettings.SaveCurrentConfiguration())
                {
                    // The profile file was written but the configuration was not. The form stays
                    // open after the created profile is removed, so profiles and configuration
                    // stay in step.
                    MessageBox.Show("Не удалось сохранить профиль (ошибка внесения изменений в файл конфигурации)!", "Ошибка сохранения профиля");
                    profileConfigToSave.DeleteProfile(profileConfigToSave.strProfileName, profileConfigToSave.iProfileType); //если не удаётся вносить изменения в файл конфигурации, удаляем созданный профиль
                    return;
                }
            }
            // The last index is read again after the write and any shift. In the example, a
            // DefaultSignProfile of 7 equals 5 + 1 + 1, so the question is asked. Profile types
            // other than the three below skip straight to Close.
            switch (profileConfigToSave.iProfileType)
            {
                case (int)ProfileWizardFormFlow.ProfileType.Signature: //профиль для подписания
                    if (appSettings.DefaultSignProfile == (profileConfigToSave.GetLastProfileIndex() + 1 + 1)) //если подписание будет проходить по профилю по умолчанию, то уточняем, точно ли этот профиль нужно установить как дефолтный для подписания
                    {
                        // Yes makes this profile the default and No keeps the current default;
                        // both close the form. Cancel returns and leaves the form open, although
                        // the profile is already saved.
                        DialogResult drSignProfileDefaultConfirm = MessageBox.Show("Установить данный профиль как профиль для подписания по-умолчанию?", "Сохранение профиля", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        if (drSignProfileDefaultConfirm != DialogResult.Cancel)
                        {
                            if (drSignProfileDefaultConfirm == DialogResult.Yes)
                            {
                                appSettings.DefaultSignProfile = profileConfigToSave.iProfileIndex;
                                // A failure here only shows a message: the form still closes, and
                                // the profile stays saved.
                                if (!appSettings.SaveCurrentConfiguration())
                                {
                                    MessageBox.Show("Не удалось установить данный профиль как профиль для подписания по-умолчанию!", "Ошибка сохранения профиля");
                                }
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    break;
                case (int)ProfileWizardFormFlow.ProfileType.Encryption: //профиль для шифрования
                    if (appSettings.DefaultEncryptProfile == (profileConfigToSave.GetLastProfileIndex() + 1 + 2)) //если шифрование будет проходить по профилю по умолчанию, то уточняем, точно ли этот профиль нужно установить как дефолтный для шифрования
                    {
                        // The Yes, No and Cancel answers are handled as for signing, here for the
                        // encryption default.
                        DialogResult drEncryptProfileDefaultConfirm = MessageBox.Show("Установить данный профиль как профиль для шифрования по-умолчанию?", "Сохранение профиля", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        if (drEncryptProfileDefaultConfirm != DialogResult.Cancel)
                        {
                            if (drEncryptProfileDefaultConfirm == DialogResult.Yes)
                            {
                                appSettings.DefaultEncryptProfile = profileConfigToSave.iProfileIndex;
                                if (!appSettings.SaveCurrentConfiguration())
                                {
                                    MessageBox.Show("Не удалось установить данный профиль как профиль для шифрования по-умолчанию!", "Ошибка сохранения профиля");
                                }
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    break;
                case (int)ProfileWizardFormFlow.ProfileType.Decryption: //профиль для расшифровывания
                    if (appSettings.DefaultDecryptProfile == (profileConfigToSave.GetLastProfileIndex() + 1 + 3)) //если расшифровывание будет проходить по профилю по умолчанию, то уточняем, точно ли этот профиль нужно установить как дефолтный для расшифровывания
                    {
                        // The answers are handled the same way for the decryption default, whose
                        // slot uses the offset 3.
                        DialogResult drDecryptProfileDefaultConfirm = MessageBox.Show("Установить данный профиль как профиль для расшифровывания по-умолчанию?", "Сохранение профиля", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        if (drDecryptProfileDefaultConfirm != DialogResult.Cancel)
                        {
                            if (drDecryptProfileDefaultConfirm == DialogResult.Yes)
                            {
                                appSettings.DefaultDecryptProfile = profileConfigToSave.iProfileIndex;
                                if (!appSettings.SaveCurrentConfiguration())
                                {
                                    MessageBox.Show("Не удалось установить данный профиль как профиль для расшифровывания по-умолчанию!", "Ошибка сохранения профиля");
                                }
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    break;
            }
            Close();
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // Only the Yes answer calls Close, and this handler changes no profile or setting.
            DialogResult drSaveProfileBreakConfirm = MessageBox.Show("Вы действительно хотите отменить сохранение данного профиля?", "Отмена сохранения профиля", MessageBoxButtons.YesNo);
            if (drSaveProfileBreakConfirm == DialogResult.Yes)
            {
                Close();
                return;
            }
        }
    }
}
