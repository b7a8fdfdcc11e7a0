/*
 * Drives the settings window, the first-run configuration and the profile deletion window through
 * Ui, whose timer hands each newly shown form to the test's Handler and records its caption. Each
 * test either calls Stores.Configure or saves its own settings, then starts Program.Main or the
 * settings window directly. The same handler also answers nested dialogs, which a button click can
 * open while an outer handler is still waiting on that click. Afterwards a new
 * ApplicationConfiguration or ProfileConfiguration reads back what was saved. Menu rebuilds the
 * shell menu to check which entries the saved settings turn on.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CARMAContextMenuHandler.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Writes a profile of the given type into folder, failing the test if WriteProfile reports
        /// failure, and returns the index WriteProfile assigned; the expectations in
        /// DefaultsMeanTheChoiceInTheChosenFolder imply these indexes follow the writing order in
        /// each folder, starting at 1.
        /// </summary>
        private static int AddProfile(string folder, string name, int type)
        {
            ProfileConfiguration profile = new ProfileConfiguration(folder);
            profile.strProfileName = name;
            profile.iProfileType = type;
            Assert.True(profile.WriteProfile());
            return profile.iProfileIndex;
        }

        private static void Click(Form form, string button)
        {
            ((Button)Ui.Find(form, button)).PerformClick();
        }

        /// <summary>
        /// Whether the loading window is still open, behind the window that a test handles.
        /// </summary>
        private static bool Loading()
        {
            return Application.OpenForms.OfType<LoadingForm>().Any(form => form.Visible);
        }

        /// <summary>
        /// Fills a fresh Scripting dictionary through GetMenuStructure and returns its keys in the
        /// order the handler added them, so whole menus can be compared as arrays.
        /// </summary>
        private static object[] Menu()
        {
            object menu = new Scripting.DictionaryClass();
            new ContextMenuHandler().GetMenuStructure(ref menu);
            return ((Scripting.Dictionary)menu).Keys();
        }

        [Fact]
        public void FirstStart()
        {
            using (Ui ui = new Ui())
            {
                Stores.Configure(ui);
                // Removing the saved settings makes the menu and the /RunConfig run below start
                // from no configuration, while the copied stores stay on disk.
                File.Delete(ApplicationConfiguration.ConfigurationFilePath);
                // Without settings the menu holds only these three keys and no signing or
                // encryption entry.
                Assert.Equal(new object[] { "NumberOfItems", "КАРМА", "ActiveOnVerbsOnly" }, Menu());
                int step = 0;
                bool loading = true;
                // The add-store dialog opens inside the stores window's Click, so its handler runs
                // while the stores handler still waits; step is raised before Click runs, so the
                // dialog sees 1 for the user store and 2 for the encryption store.
                ui.Handler = form =>
                {
                    switch (form.Text)
                    {
                        case "Настройки приложения":
                            // Records whether the loading window is still visible once the
                            // settings window is up; the check after Main expects it gone.
                            loading = Loading();
                            Ui.Find(form, "profileFolderTextBox").Text = Path.Combine(ui.Folder, "profiles");
                            Ui.Find(form, "pkiInitStringTextBox").Text = "STORE_ROOT=\"" + Path.Combine(ui.Folder, "stores") + "\";";
                            Click(form, "storesButton");
                            Click(form, "saveButton");
                            return true;
                        case "Настройка хранилищ сертификатов":
                            // Returns false after the first two buttons, so a later tick hands the
                            // stores window back for the next button; after saveButton, step is 3
                            // and the window counts as handled.
                            Click(form, new[] { "addUserStoreButton", "addEncryptStoreButton", "saveButton" }[step++]);
                            return step == 3;
                        case "Добавление хранилища в коллекцию хранилищ":
                            TreeView stores = (TreeView)Ui.Find(form, "treeView1");
                            // "My" is chosen at first.
                            if (step == 2)
                            {
                                // The second dialog fills the encryption list, which should get
                                // AddressBook instead of the preselected My.
                                stores.SelectedNode = stores.Nodes.Cast<TreeNode>().First(n => n.Text == "AddressBook");
                            }
                            Click(form, "button1");
                            return true;
                    }
                    return false;
                };
                Program.Main(new[] { "/RunConfig" });
                Assert.False(loading);
                // A caption is recorded once per new form, so the two add-store dialogs give two
                // entries and no other window opened.
                Assert.Equal(new[] { "Настройки приложения", "Настройка хранилищ сертификатов", "Добавление хранилища в коллекцию хранилищ", "Добавление хранилища в коллекцию хранилищ" }, ui.Captions.ToArray());
                ApplicationConfiguration saved = new ApplicationConfiguration();
                Assert.Equal(new[] { "sscu:My" }, saved.UserStoreAddressList);
                Assert.Equal(new[] { "sscu:AddressBook" }, saved.EncryptStoreAddressList);
                // With stores configured, the menu gains entries for signing, encrypting, checking
                // and decrypting, plus Flag4 and Flag5, between NumberOfItems and the trailing
                // keys.
                Assert.Equal(new object[] { "NumberOfItems", "Подписать файл", "Подписать файл и отправить по e-mail", "Зашифровать файл", "Зашифровать файл и отправить по e-mail", "Flag5", "Проверить подпись", "Расшифровать файл", "Flag4", "КАРМА", "ActiveOnVerbsOnly" }, Menu());
            }
        }

        [Fact]
        public void WizardUsesTheChosenDefaults()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Stores.Configure(ui);
                ProfileConfiguration profile = new ProfileConfiguration(conf.ProfileFolder);
                profile.strProfileName = "bob";
                profile.iProfileType = 1;
                // An encryption profile with its own output folder, out, which the chosen setting
                // below should override.
                profile.encryptionParams.strUserCert = Stores.Bob;
                profile.encryptionParams.strRecepientCertificatesList.Add(Stores.Alice);
                profile.encryptionParams.strEncryptedContainerFolder = Path.Combine(ui.Folder, "out");
                profile.WriteProfile();
                File.WriteAllText(Path.Combine(ui.Folder, "a.txt"), "text");
                // Picks item 1 of the default encryption list, where the only encryption profile,
                // bob, is expected to sit, and turns on writing results beside the source file.
                ui.Handler = form =>
                {
                    ((ComboBox)Ui.Find(form, "defaultEncryptProfileComboBox")).SelectedIndex = 1;
                    ((CheckBox)Ui.Find(form, "useSrcFileFolderCheckBox")).Checked = true;
                    Click(form, "saveButton");
                    return true;
                };
                Program.Main(new[] { "/RunConfig" });
                string[] seen = null;
                // The wizard is only read and closed, so nothing is encrypted; seen keeps the
                // shown profile name and result folder.
                ui.Handler = form =>
                {
                    seen = new[] { Ui.Find(form, "profileListComboBox").Text, Ui.Find(form, "encFileFolder").Text };
                    form.Close();
                    return true;
                };
                Program.Main(new[] { "/MethodName:Encrypt", "/FileName:" + ui.Win("a.txt") });
                Assert.Equal(new[] { "Настройки приложения", "Мастер шифрования файлов" }, ui.Captions.ToArray());
                // The expected folder is the source file's folder in Windows form with a trailing
                // backslash, as Replace leaves it when it drops a.txt from the path; it is not the
                // profile's out folder.
                Assert.Equal(new[] { "bob", ui.Win("a.txt").Replace("a.txt", "") }, seen);
            }
        }

        private static string[] Names(string folder)
        {
            // Lists profiles of every type here; DeleteProfile expects sign and encryption
            // profiles alike in the result.
            return new ProfileConfiguration(folder).GetProfileListByType(-1).Select(p => p.strProfileName).ToArray();
        }

        [Fact]
        public void DeleteProfile()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Stores.Configure(ui);
                int sign = AddProfile(conf.ProfileFolder, "S1", 0);
                int encrypt = AddProfile(conf.ProfileFolder, "E1", 1);
                AddProfile(conf.ProfileFolder, "E2", 1);
                // Defaults point at S1 and E1, and the decrypt default at 3 + 4, which the
                // deletion below is expected to leave as it is.
                conf.DefaultSignProfile = sign;
                conf.DefaultEncryptProfile = encrypt;
                conf.DefaultDecryptProfile = 3 + 4;
                conf.SaveCurrentConfiguration();
                // No profile chosen, then No, then Yes to deleting E1 (the default); then close.
                string[] answers = { "", "No", "Yes" };
                // step counts the message boxes answered so far; it chooses both the node to
                // delete and the answer to give.
                int step = 0;
                string[] listed = null;
                bool loading = true;
                ui.Handler = form =>
                {
                    // The deletion window comes back on later ticks because its handler returns
                    // false; each visit after a message box picks a node and deletes again, until
                    // every answer is used.
                    if (form is ProfileDeleteForm)
                    {
                        loading = Loading();
                        if (step == answers.Length)
                        {
                            form.Close();
                            return true;
                        }
                        TreeView tree = (TreeView)Ui.Find(form, "profileTree");
                        // Captured on the first visit only: the profile names under each group
                        // node, which the test expects as S1 in the first group and E1, E2 in the
                        // second.
                        listed = listed ?? tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).Select(n => n.Text).ToArray();
                        // First a group node rather than a profile, which only brings up a message
                        // box answered with OK; then E1, the first profile of the second group, on
                        // both later visits.
                        tree.SelectedNode = step == 0 ? tree.Nodes[1] : tree.Nodes[1].Nodes[0];
                        Click(form, "deleteButton");
                        return false;
                    }
                    // The empty answer gets OK, then No and Yes; only the Yes removes E1.
                    Ui.Press(form, answers[step] == "Yes" ? DialogResult.Yes : answers[step] == "No" ? DialogResult.No : DialogResult.OK);
                    step++;
                    return true;
                };
                Program.Main(new[] { "/MethodName:DeleteProfile" });
                Assert.False(loading);
                Assert.Equal(new[] { "S1", "E1", "E2" }, listed);
                // One caption for the deletion window and three for its message boxes, which share
                // that caption.
                Assert.Equal(new[] { "Удаление профиля", "Удаление профиля", "Удаление профиля", "Удаление профиля" }, ui.Captions.ToArray());
                Assert.Equal(new[] { "S1", "E2" }, Names(conf.ProfileFolder));
                ApplicationConfiguration saved = new ApplicationConfiguration();
                Assert.Equal(sign, saved.DefaultSignProfile);
                // Deleting the default encryption profile changes that default to 3 + 3, while the
                // sign default S1 and the decrypt default stay.
                Assert.Equal(3 + 3, saved.DefaultEncryptProfile);
                Assert.Equal(3 + 4, saved.DefaultDecryptProfile);
            }
        }
            [Fact]
        public void DefaultsMeanTheChoiceInTheChosenFolder()
        {
            using (Ui ui = new Ui())
            {
                // Folder a holds S1, E1, S2 and D1, and folder b three sign profiles;
                // Stores.Configure is not called, so these settings alone are saved.
                string a = Path.Combine(ui.Folder, "a"), b = Path.Combine(ui.Folder, "b");
                AddProfile(a, "S1", 0);
                AddProfile(a, "E1", 1);
                AddProfile(a, "S2", 0);
                AddProfile(a, "D1", 2);
                AddProfile(b, "T1", 0);
                AddProfile(b, "T2", 0);
                AddProfile(b, "T3", 0);
                ApplicationConfiguration conf = new ApplicationConfiguration();
                conf.ProfileFolder = a;
                // Sign default 3 and decrypt default 4 name S2 and D1 in folder a; the encryption
                // default 4 + 3 shows as the unset entry in the window.
                conf.DefaultSignProfile = 3;
                conf.DefaultEncryptProfile = 4 + 3;
                conf.DefaultDecryptProfile = 4;
                conf.SaveCurrentConfiguration();
                string[] seen = new string[3];
                // Cancel keeps the saved settings, even with the folder changed in the window.
                ui.Handler = form =>
                {
                    Ui.Find(form, "profileFolderTextBox").Text = b;
                    Click(form, "cancelButton");
                    return true;
                };
                using (ContextMenuHandlerConfiguration window = new ContextMenuHandlerConfiguration())
                {
                    window.ShowDialog();
                    // Even the open window's current settings keep folder a after Cancel.
                    Assert.Equal(a, window.CurrentConfiguration.ProfileFolder);
                }
                Assert.Equal(a, new ApplicationConfiguration().ProfileFolder);
                ui.Handler = form =>
                {
                    ComboBox sign = (ComboBox)Ui.Find(form, "defaultSignProfileComboBox");
                    // Read before the folder changes, so it shows the defaults as they resolve in
                    // folder a.
                    seen[0] = sign.Text + "," + Ui.Find(form, "defaultEncryptProfileComboBox").Text + "," + Ui.Find(form, "defaultDecryptProfileComboBox").Text;
                    // Index 3 is T3 in folder b, which the user did not choose.
                    Ui.Find(form, "profileFolderTextBox").Text = b;
                    // After the switch, the sign list holds four items for b's three sign profiles
                    // and shows the unset entry rather than T3.
                    seen[1] = sign.Text + "," + sign.Items.Count;
                    // Item 2 is expected to be saved as profile index 2.
                    sign.SelectedIndex = 2;
                    ((CheckBox)Ui.Find(form, "useSrcFileFolderCheckBox")).Checked = true;
                    Click(form, "saveButton");
                    return true;
                };
                using (ContextMenuHandlerConfiguration window = new ContextMenuHandlerConfiguration())
                {
                    window.ShowDialog();
                    Assert.Equal(b, window.CurrentConfiguration.ProfileFolder);
                }
                Assert.Equal("S2,не задан,D1", seen[0]);
                Assert.Equal("не задан,4", seen[1]);
                ApplicationConfiguration saved = new ApplicationConfiguration();
                // Folder b has no encryption or decrypt profiles, and those defaults are expected
                // as 3 + 3 and 3 + 4 next to the picked sign default 2.
                Assert.Equal(new[] { 2, 3 + 3, 3 + 4 }, new[] { saved.DefaultSignProfile, saved.DefaultEncryptProfile, saved.DefaultDecryptProfile });
                Assert.Equal(ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder, saved.ResultFolderMode);
            }
        }
    }
}
