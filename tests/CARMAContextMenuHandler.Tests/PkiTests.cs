/*
 * Exercises the certificate-store features end to end. Each test takes settings from
 * Stores.Configure or from a fresh ApplicationConfiguration, changes them and saves them with
 * SaveCurrentConfiguration. It then drives one of these: the encryption or decryption wizard, the
 * store configuration dialog, the store-adding dialog through PKITreeHandler, or Program.Main with
 * /StartService. Modal dialogs are answered by delegates assigned to ui.Handler, which press
 * buttons and pick tree nodes by control name. Outcomes are checked through tree contents, through
 * settings reread by a new ApplicationConfiguration and through the captions asserted on
 * ui.Captions.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EOSPKILib;
using Xunit;

namespace CARMAContextMenuHandler.Tests
{
    /// <summary>
    /// Certificate stores: the wizards' certificate trees, the store dialogs, /StartService.
    /// </summary>
    public class PkiTests
    {
        /// <summary>
        /// Writes a type 1 profile into the configured profile folder with the given user
        /// certificate and recipient list. The assertion stops the test at once if WriteProfile
        /// reports failure, so later steps never run against a profile that was not written.
        /// </summary>
        private static void Profile(ApplicationConfiguration conf, string name, string userCert, params string[] recipients)
        {
            ProfileConfiguration profile = new ProfileConfiguration(conf.ProfileFolder);
            profile.strProfileName = name;
            profile.iProfileType = 1;
            profile.encryptionParams.strUserCert = userCert;
            profile.encryptionParams.strRecepientCertificatesList.AddRange(recipients);
            Assert.True(profile.WriteProfile());
        }

        /// <summary>
        /// Answers a message box: Yes to a confirmation (no caption), OK to the others.
        /// </summary>
        private static bool Answer(Form form)
        {
            Ui.Press(form, form.Text == "" ? DialogResult.Yes : DialogResult.OK);
            return true;
        }

        private static void Click(Form form, string name)
        {
            ((Button)Ui.Find(form, name)).PerformClick();
        }

        /// <summary>
        /// Only top-level nodes are searched, by exact text; First throws when nothing matches, so
        /// a wrong name fails the test instead of leaving the previous selection in place.
        /// </summary>
        private static void Select(Form form, string tree, string text)
        {
            TreeView view = (TreeView)Ui.Find(form, tree);
            view.SelectedNode = view.Nodes.Cast<TreeNode>().First(n => n.Text == text);
        }

        /// <summary>
        /// Flattens one level of nodes into their display texts in collection order, so array
        /// equality checks order as well as content.
        /// </summary>
        private static string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        [Fact]
        public void EncryptionWizardFillsCertificateTreesFromStores()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Stores.Configure(ui);
                // bob refers to a certificate the stores hold, while nobody refers to a name no
                // store holds, which is used further down to provoke the user-certificate error.
                Profile(conf, "bob", Stores.Bob);
                Profile(conf, "nobody", "Nobody #FF");
                ui.Handler = Answer;
                using (EncryptionForm wizard = new EncryptionForm(ui.Win("a.txt"), "", false))
                {
                    // InitializeMaster loads the named profile and must return true, after which
                    // both certificate trees are filled.
                    Assert.True(wizard.InitializeMaster("bob", false, 1));
                    TreeView user = (TreeView)Ui.Find(wizard, "userCertificatesTree");
                    TreeView recipients = (TreeView)Ui.Find(wizard, "recepientCertificatesTree");
                    // The user tree has a single root named by its store address, and that root's
                    // children are the certificates in listing order.
                    Assert.Equal(new[] { "sscu:My" }, Texts(user.Nodes));
                    TreeNodeCollection mine = user.Nodes[0].Nodes;
                    Assert.Equal(new[] { Stores.Alice, Stores.Bob, Stores.Old }, Texts(mine));
                    // The certificate named in bob's profile is preselected in the user tree.
                    Assert.Equal(Stores.Bob, user.SelectedNode.Text);
                    // Old is expected in DarkRed and Alice not, and Alice's node font is expected
                    // bold; these styles are fixed per node.
                    Assert.Equal(Color.DarkRed, mine[2].BackColor);
                    Assert.NotEqual(Color.DarkRed, mine[0].BackColor);
                    Assert.True(mine[0].NodeFont.Bold);
                    Assert.Equal(new[] { "sscu:AddressBook" }, Texts(recipients.Nodes));
                    Assert.Equal(new[] { Stores.Alice, Stores.Bob, Stores.Carol }, Texts(recipients.Nodes[0].Nodes));
                    // Alice is not bold in the recipients tree; the null-conditional with the
                    // false fallback treats an unset NodeFont as not bold.
                    Assert.False(recipients.Nodes[0].Nodes[0].NodeFont?.Bold ?? false);

                    // The recipients' store was listed last and is the current one: Old is
                    // missing there, Alice is shown.
                    int seen = ui.Captions.Count;
                    // Runs the first context-menu item on Old, then on Alice. Skip(seen) keeps
                    // only the captions raised by these two clicks: an empty caption for Old, then
                    // one naming Alice's certificate.
                    user.SelectedNode = mine[2];
                    user.ContextMenu.MenuItems[0].PerformClick();
                    user.SelectedNode = mine[0];
                    user.ContextMenu.MenuItems[0].PerformClick();
                    Assert.Equal(new[] { "", "Certificate " + Stores.Alice }, ui.Captions.Skip(seen));
                }
                // The first wizard must raise no user-certificate error, so the Contains check
                // after the next wizard shows that profile nobody alone causes it.
                Assert.DoesNotContain("Ошибка идентификатора сертификата пользователя", ui.Captions);
                using (EncryptionForm wizard = new EncryptionForm(ui.Win("a.txt"), "", false))
                {
                    // Although nobody's certificate is in no store, InitializeMaster still returns
                    // true; the failure shows only as the error caption.
                    Assert.True(wizard.InitializeMaster("nobody", false, 1));
                }
                Assert.Contains("Ошибка идентификатора сертификата пользователя", ui.Captions);

                // Prefixing a second STORE_ROOT= to the saved init string makes InitializeMaster
                // return false, with the component-initialisation error caption expected.
                conf.PKIInitString = "STORE_ROOT=" + conf.PKIInitString;
                conf.SaveCurrentConfiguration();
                using (EncryptionForm wizard = new EncryptionForm(ui.Win("a.txt"), "", false))
                {
                    Assert.False(wizard.InitializeMaster("bob", false, 1));
                }
                Assert.Contains("Ошибка инициализации компонент", ui.Captions);
            }
        }

        [Fact]
        public void DecryptionWizardSetsTheUserStoresCurrent()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Stores.Configure(ui);
                // With the recipients' store appended, both stores must become current, in list
                // order.
                conf.UserStoreAddressList.Add("sscu:AddressBook");
                conf.SaveCurrentConfiguration();
                ui.Handler = Answer;
                using (DecryptionForm wizard = new DecryptionForm(ui.Win("a.txt.enc"), "", false))
                {
                    wizard.InitializeMaster("", false, 1, false);
                }
                // Current holds full store paths, and comparing only their file names checks the
                // order My then AddressBook.
                Assert.Equal(new[] { "My", "AddressBook" }, CertificateStores.Current.Select(Path.GetFileName));

                // One missing store refuses the whole list.
                conf.UserStoreAddressList.Insert(0, "sscu:Gone");
                conf.SaveCurrentConfiguration();
                // Current is cleared first, so the Assert.Empty further down shows that the
                // failing list set nothing, rather than that it kept the previous stores.
                CertificateStores.Current.Clear();
                using (DecryptionForm wizard = new DecryptionForm(ui.Win("a.txt.enc"), "", false))
                {
                    wizard.InitializeMaster("", false, 1, false);
                }
                Assert.Contains("Ошибка получения списка сертификатов", ui.Captions);
                Assert.Empty(CertificateStores.Current);

                // An address without a location is the current user's store of that name.
                conf.UserStoreAddressList = new System.Collections.Generic.List<string> { "My" };
                conf.SaveCurrentConfiguration();
                using (DecryptionForm wizard = new DecryptionForm(ui.Win("a.txt.enc"), "", false))
                {
                    wizard.InitializeMaster("", false, 1, false);
                }
                // The bare name My resolves to the My directory under the test folder's
                // stores/sscu path.
                Assert.Equal(new[] { Path.Combine(ui.Folder, "stores", "sscu", "My") }, CertificateStores.Current);
            }
        }

        [Fact]
        public void StoreConfigurationAddsRemovesAndSavesStores()
        {
            using (Ui ui = new Ui())
            {
                Stores.Configure(ui);
                // Each handler call for the configuration dialog performs one action, in this
                // order: two adds to the encryption list, removing sscu:My from the user list, a
                // Save, an add to the user list, and a final Save.
                int step = 0;
                ui.Handler = form =>
                {
                    switch (form.Text)
                    {
                        case "Настройка хранилищ сертификатов":
                            // now keeps the value from before the increment, so the switch and the
                            // return both see this call's index.
                            int now = step++;
                            switch (now)
                            {
                                case 0: case 1: Click(form, "addEncryptStoreButton"); break;
                                case 2: Select(form, "userStoresTree", "sscu:My"); Click(form, "removeUserStoreButton"); break;
                                case 4: Click(form, "addUserStoreButton"); break;
                                default: Click(form, "saveButton"); break;
                            }
                            // Only the sixth call, with now equal to 5, returns true.
                            return now == 5;
                        case "Добавление хранилища в коллекцию хранилищ":
                            // By this point step has already been incremented by the call that
                            // opened the dialog. Step 5 therefore means the add requested at now
                            // 4, and only that add picks AddressBook; the adds at step 1 and 2
                            // keep the dialog's default selection.
                            if (step == 5)
                            {
                                Select(form, "treeView1", "AddressBook");
                            }
                            Click(form, "button1");
                            return true;
                    }
                    return Answer(form);
                };
                using (StoreConfigurationForm configForm = new StoreConfigurationForm())
                {
                    bool isAtFirst = false;
                    configForm.InitializeForm(ref isAtFirst);
                    Assert.Equal(DialogResult.OK, configForm.ShowDialog());
                }
                // Six calls show that the handler reached every action up to the final Save.
                Assert.Equal(6, step);
                Assert.Equal(1, ui.Captions.Count(c => c == "Ошибка добавления хранилища в коллекцию хранилищ"));
                Assert.Equal(1, ui.Captions.Count(c => c == "Ошибка в коллекции хранилищ"));
                // A new ApplicationConfiguration rereads what Save wrote: the user list lost
                // sscu:My and gained AddressBook, and the encryption list holds both stores.
                ApplicationConfiguration saved = new ApplicationConfiguration();
                Assert.Equal(new[] { "sscu:AddressBook" }, saved.UserStoreAddressList);
                Assert.Equal(new[] { "sscu:AddressBook", "sscu:My" }, saved.EncryptStoreAddressList);
            }
        }

        [Fact]
        public void EncryptionWizardOpensStoreConfigurationWhenStoresCannotBeSet()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Stores.Configure(ui);
                // A user store that does not exist is expected to make setting the working store
                // fail; the error caption and the configuration dialog's caption are checked after
                // the wizard closes.
                conf.UserStoreAddressList.Add("sscu:Gone");
                conf.ResultFolderMode = ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder;
                conf.SaveCurrentConfiguration();
                Profile(conf, "alice", Stores.Alice, Stores.Bob);
                // a.txt is written as real content next to the wizard's input path.
                File.WriteAllText(Path.Combine(ui.Folder, "a.txt"), "text");
                ui.Handler = form =>
                {
                    switch (form.Text)
                    {
                        // The wizard's handler presses button17 and then closes the wizard, so
                        // that ShowDialog returns.
                        case "Мастер шифрования файлов":
                            Click(form, "button17");
                            form.Close();
                            return true;
                        // The configuration dialog removes the missing store and saves, which
                        // leaves only sscu:My.
                        case "Настройка хранилищ сертификатов":
                            Select(form, "userStoresTree", "sscu:Gone");
                            Click(form, "removeUserStoreButton");
                            Click(form, "saveButton");
                            return true;
                    }
                    return Answer(form);
                };
                using (EncryptionForm wizard = new EncryptionForm(ui.Win("a.txt"), "", false))
                {
                    Assert.True(wizard.InitializeMaster("alice", false, 1));
                    wizard.ShowDialog();
                }
                Assert.Contains("Ошибка установки рабочего хранилища", ui.Captions);
                Assert.Contains("Настройка хранилищ сертификатов", ui.Captions);
                // The settings reread after the wizard show the saved user list without sscu:Gone.
                Assert.Equal(new[] { "sscu:My" }, new ApplicationConfiguration().UserStoreAddressList);
            }
        }

        [Fact]
        public void AddStoreFindsStoresAtAnAddressAndRefusesLocalOnesInRemoteMode()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Stores.Configure(ui);
                // Builds stores/sslm/host/Shared holding a copy of Carol's certificate, so that
                // the second location with host typed lists one store containing one certificate.
                string shared = Path.Combine(ui.Folder, "stores", "sslm", "host", "Shared");
                Directory.CreateDirectory(shared);
                File.Copy(Path.Combine(ui.Folder, "stores", "sscu", "AddressBook", "Carol.cer"), Path.Combine(shared, "Carol.cer"));
                ui.Handler = form =>
                {
                    if (form.Text == "Добавление хранилища в коллекцию хранилищ")
                    {
                        ((ComboBox)Ui.Find(form, "storeLocationComboBox")).SelectedIndex = 1;
                        // After host is typed, button3 lists that host's stores; Shared is picked
                        // and button1 confirms the choice.
                        Ui.Find(form, "textBox1").Text = "host";
                        Click(form, "button3");
                        Select(form, "treeView1", "Shared");
                        Click(form, "button1");
                        return true;
                    }
                    return Answer(form);
                };
                PKITreeHandler handler = new PKITreeHandler(new PKIClass());
                TreeView tree = new TreeView();
                bool selected = false;
                // The chosen store is added as a root node named location:host\store, and its
                // children are the store's certificates.
                handler.AddStoreToCollection(ref selected, ref tree, conf.PKIInitString, null);
                Assert.Equal(new[] { "sslm:host\\Shared" }, Texts(tree.Nodes));
                Assert.Equal(new[] { Stores.Carol }, Texts(tree.Nodes[0].Nodes));

                // In remote mode the handler confirms without changing the location and then
                // cancels; a location-choice error caption is expected, and the tree keeps its
                // single node.
                conf.EnableRemoteMode = true;
                conf.SaveCurrentConfiguration();
                ui.Handler = form =>
                {
                    if (form.Text == "Добавление хранилища в коллекцию хранилищ")
                    {
                        Click(form, "button1");
                        Ui.Press(form, DialogResult.Cancel);
                        return true;
                    }
                    return Answer(form);
                };
                handler.AddStoreToCollection(ref selected, ref tree, conf.PKIInitString, null);
                Assert.Contains("Ошибка выбора расположения хранилища сертификатов", ui.Captions);
                Assert.Single(tree.Nodes);
                // The tree belongs to no form, so it is disposed here.
                tree.Dispose();
            }
        }

        [Fact]
        public void StartServiceRunsTheServiceUntilPkiAnswers()
        {
            using (Ui ui = new Ui())
            {
                string root = Path.Combine(ui.Folder, "stores");
                string service = Path.Combine(ui.Folder, "service.sh");
                // The script sleeps one second and then creates the store root, so the root's
                // existence marks that the service ran.
                File.WriteAllText(service, "#!/bin/sh\nsleep 1\nmkdir '" + root + "'\n");
                // chmod makes the script executable, and WaitForExit makes sure this is done
                // before Main runs it.
                Process.Start("chmod", "+x " + service).WaitForExit();
                ApplicationConfiguration conf = new ApplicationConfiguration();
                // PKI is pointed at a store root that does not exist yet.
                conf.PKIInitString = "STORE_ROOT=\"" + root + "\";";
                conf.SaveCurrentConfiguration();

                Stopwatch watch = Stopwatch.StartNew();
                // With no service path set, /StartService must return in under a second and create
                // nothing.
                Program.Main(new[] { "/StartService" });
                Assert.True(watch.ElapsedMilliseconds < 1000);
                Assert.False(Directory.Exists(root));

                conf.ServiceFilePath = service;
                conf.SaveCurrentConfiguration();
                watch.Restart();
                // With the script set, Main returns once the root exists, which is after the
                // script's one-second sleep; the range allows 900 ms to 9 s.
                Program.Main(new[] { "/StartService" });
                Assert.True(Directory.Exists(root));
                Assert.InRange(watch.ElapsedMilliseconds, 900, 9000);
                Assert.Empty(ui.Captions);
            }
        }
    }
}
