/*
 * Drives the encryption and decryption wizards end to end through Program.Main and
 * ContextMenuHandler, then checks the files they leave on disk. Each test builds its folder with
 * Setup and saves profiles with SaveDefault or Encrypted when a default is needed. Before each run
 * it calls Drive, which assigns to ui.Handler a callback that deals with every form it is handed.
 * Each assignment replaces the previous callback, so a test that runs the program several times
 * calls Drive again before each run that needs other answers. Containers are opened with
 * BouncyCastle's CmsEnvelopedData, and profiles are read back with ProfileConfiguration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Org.BouncyCastle.Cms;
using Xunit;

namespace CARMAContextMenuHandler.Tests
{
    public class CryptoTests
    {
        /// <summary>
        /// Written to doc.txt by Setup; every decrypted file is compared with it, and the container
        /// checks assert that it does not appear in clear.
        /// </summary>
        const string Text = "Текст для шифрования";

        /// <summary>
        /// Stores, settings and doc.txt in the test's folder; out\ for the results.
        /// </summary>
        static ApplicationConfiguration Setup(Ui ui)
        {
            // The returned configuration is what the tests later change and save; out is created
            // because profiles and wizard pages are pointed at it, while gone in one test stays
            // absent on purpose.
            ApplicationConfiguration conf = Stores.Configure(ui);
            File.WriteAllText(ui.Win("doc.txt"), Text);
            Directory.CreateDirectory(ui.Win("out"));
            return conf;
        }

        /// <summary>
        /// Hands a shown wizard to `wizard` (then closes it if still open), names a profile in
        /// ProfileSaveForm and answers every message box with `answer`.
        /// </summary>
        static void Drive(Ui ui, Action<Form> wizard, DialogResult answer = DialogResult.Yes, string profile = "p")
        {
            ui.Handler = form =>
            {
                if (form is EncryptionForm || form is DecryptionForm)
                {
                    // The finally closes the wizard even when the callback throws, for example on
                    // a failing Assert inside it, and skips a form the callback already finished
                    // and disposed.
                    try { wizard(form); } finally { if (!form.IsDisposed) form.Close(); }
                }
                else if (form is ProfileSaveForm)
                {
                    // The profile name is typed before button1 is clicked;
                    // EncryptWithNewProfileAndSaveItAsDefault passes "enc" and later reads the
                    // profile back under that name.
                    Ui.Find(form, "textBox1").Text = profile;
                    Click(form, "button1");
                }
                else
                {
                    // Every other form gets the same answer, so a test that needs No for one
                    // question and Yes for another has to run them separately.
                    Ui.Press(form, answer);
                }
                return true;
            };
        }

        static void Click(Form form, params string[] buttons)
        {
            // Buttons are clicked in the order given, so one call can stand for several successive
            // wizard steps; a control that is not a Button makes the cast throw.
            foreach (string button in buttons)
            {
                ((Button)Ui.Find(form, button)).PerformClick();
            }
        }

        static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            // Flattens the tree depth first, each node before its children: roots R1 and R2, with
            // R1 holding C, give R1, C, R2. Pick relies on this to find a certificate at any
            // depth.
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        static void Pick(Form form, string tree, string certId)
        {
            TreeView view = (TreeView)Ui.Find(form, tree);
            // First throws if no node's text equals certId, so a certificate missing from the tree
            // fails the test here.
            view.SelectedNode = All(view.Nodes).First(n => n.Text == certId);
        }

        /// <summary>
        /// The encryption wizard with a new profile: Alice's certificate, DER, Bob and Carol as
        /// recipients, first the folder \sys, which no one may write to, then the result folder
        /// out\.
        /// </summary>
        static void NewEncryption(Form f, Ui ui)
        {
            Pick(f, "userCertificatesTree", Stores.Alice);
            Click(f, "button7", "button15");
            Pick(f, "recepientCertificatesTree", Stores.Bob);
            Click(f, "button8");
            Pick(f, "recepientCertificatesTree", Stores.Carol);
            Click(f, "button8", "button12");
            // The refused \sys comes first; EncryptWithNewProfileAndSaveItAsDefault expects
            // exactly one box with the container-saving caption, which this attempt accounts for
            // before out is accepted.
            Ui.Find(f, "encFileFolder").Text = "\\sys";
            Click(f, "button17");
            Ui.Find(f, "encFileFolder").Text = ui.Win("out");
            Click(f, "button17");
        }

        static void Decrypt(Form f, string certId, string name = null)
        {
            // A null certId leaves the certificate page alone for runs whose profile already chose
            // one, and a null name keeps the name the wizard proposes; both paths end with
            // button17.
            if (certId != null)
            {
                Pick(f, "certificatesTree", certId);
                Click(f, "button4");
            }
            if (name != null)
            {
                // The name replaces only the file name; the folder comes from decFileFolder or the
                // profile.
                Ui.Find(f, "decFileName").Text = name;
            }
            Click(f, "button17");
        }

        /// <summary>
        /// Saves a profile "p" of this type (1 encryption, 2 decryption) as the default one.
        /// </summary>
        static void SaveDefault(ApplicationConfiguration conf, int type, Action<ProfileConfiguration> fill)
        {
            ProfileConfiguration profile = new ProfileConfiguration(conf.ProfileFolder);
            profile.strProfileName = "p";
            profile.iProfileType = type;
            fill(profile);
            profile.WriteProfile();
            // "No default" is the last profile index + 2 (sign) or + 4 (decrypt); the tests save
            // the encryption profile first.
            conf.DefaultSignProfile = profile.GetLastProfileIndex() + 2;
            conf.DefaultDecryptProfile = profile.GetLastProfileIndex() + 4;
            // For type 2 this overwrites the decrypt value just set; the encrypt default is not
            // touched here, so after Encrypted it keeps pointing at the encryption profile.
            if (type == 1)
            {
                conf.DefaultEncryptProfile = profile.iProfileIndex;
            }
            else
            {
                conf.DefaultDecryptProfile = profile.iProfileIndex;
            }
            // Saved before any run, because Program.Main and ContextMenuHandler are started after
            // this and the tests expect them to use the new defaults.
            conf.SaveCurrentConfiguration();
        }

        /// <summary>
        /// Encrypts doc.txt with the default profile (Alice for Bob and Carol, Base64 or DER) into
        /// this file.
        /// </summary>
        static void Encrypted(Ui ui, ApplicationConfiguration conf, string file, bool base64 = true)
        {
            // base64 false gives a DER container, which DecryptChecksTheExtensionUnlessIgnored
            // saves as doc.bin.
            SaveDefault(conf, 1, p =>
            {
                p.encryptionParams.strUserCert = Stores.Alice;
                p.encryptionParams.strRecepientCertificatesList = new List<string> { Stores.Bob, Stores.Carol };
                p.encryptionParams.bUseBase64 = base64;
                p.encryptionParams.strEncryptedContainerFolder = ui.Win("out");
            });
            // The callback only clicks button17 on the wizard; Drive closes it afterwards, and any
            // other box gets the default Yes.
            Drive(ui, f => Click(f, "button17"));
            // file is the result path handed to Encrypt; given.p7m is asserted in the test folder,
            // not in the profile's out folder.
            new ContextMenuHandler().Encrypt(ui.Win("doc.txt"), file);
        }

        [Fact]
        public void EncryptWithNewProfileAndSaveItAsDefault()
        {
            using (Ui ui = new Ui())
            {
                Setup(ui);
                // Yes answers every box, the one for \sys included, and "enc" names the profile if
                // ProfileSaveForm appears.
                Drive(ui, f => NewEncryption(f, ui), DialogResult.Yes, "enc");
                Program.Main(new[] { "/MethodName:Encrypt", "/FileName:" + ui.Win("doc.txt") });
                Assert.Equal(1, ui.Captions.Count(c => c == "Сохранение файла зашифрованного контейнера"));
                // A DER encoding starts with 0x30, the SEQUENCE tag of the CMS ContentInfo, which
                // confirms DER rather than Base64 output.
                byte[] container = File.ReadAllBytes(ui.Win("out\\doc.txt.enc"));
                Assert.Equal(0x30, container[0]);
                // Reading the DER bytes as text is enough to show that the plaintext was not
                // copied into the container.
                Assert.DoesNotContain(Text, File.ReadAllText(ui.Win("out\\doc.txt.enc")));
                ProfileConfiguration profile = new ProfileConfiguration(Path.Combine(ui.Folder, "profiles"));
                Assert.True(profile.ReadProfile("enc", 1));
                Assert.Equal(new[] { Stores.Bob, Stores.Carol }, profile.encryptionParams.strRecepientCertificatesList);
                Assert.Equal(Stores.Alice, profile.encryptionParams.strUserCert);
                // The expected default is compared as a new ApplicationConfiguration instance sees
                // it, not as the test's own object holds it.
                Assert.Equal(profile.iProfileIndex, new ApplicationConfiguration().DefaultEncryptProfile);
            }
        }

        [Fact]
        public void EncryptWithDefaultProfileIntoItsFolderBesideTheSourceOrAtFileName2()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Setup(ui);
                // given.p7m is written at the explicit path; the two Main runs then use the
                // default profile, first into its folder out, then, after the mode switch, beside
                // doc.txt.
                Encrypted(ui, conf, ui.Win("given.p7m"));
                Program.Main(new[] { "/MethodName:Encrypt", "/FileName:" + ui.Win("doc.txt") });
                conf.ResultFolderMode = ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder;
                conf.SaveCurrentConfiguration();
                Program.Main(new[] { "/MethodName:Encrypt", "/FileName:" + ui.Win("doc.txt") });
                foreach (string file in new[] { "given.p7m", "out\\doc.txt.enc", "doc.txt.enc" })
                {
                    // Base64 of a DER SEQUENCE whose length takes two bytes (0x30 0x82) begins
                    // with MII, so each of the three files is a Base64 container.
                    Assert.StartsWith("MII", File.ReadAllText(ui.Win(file)));
                }
                // With a default profile, none of the three runs may show the profile-saving box.
                Assert.DoesNotContain("Сохранение профиля", ui.Captions);
            }
        }

        /// <summary>
        /// The serial numbers of a DER container's recipients.
        /// </summary>
        static string[] Recipients(string file)
        {
            // Serials are written as upper-case hex and sorted, so the result does not depend on
            // recipient order; for example, serials 0xB2 and 0xA1 give A1, B2.
            return new CmsEnvelopedData(File.ReadAllBytes(file)).GetRecipientInfos().GetRecipients().Select(r => r.RecipientID.SerialNumber.ToString(16).ToUpper()).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void RecipientsAreTheShownOnesAfterAProfileSwitchOrTheProfileQuestion()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Setup(ui);
                SaveDefault(conf, 1, p =>
                {
                    p.encryptionParams.strUserCert = Stores.Alice;
                    p.encryptionParams.strRecepientCertificatesList = new List<string> { Stores.Bob };
                    p.encryptionParams.strEncryptedContainerFolder = ui.Win("out");
                });
                int profileIndex = conf.DefaultEncryptProfile;
                // Last index + 3 is the encrypt "no default" value, between the +2 for sign and
                // the +4 for decrypt used in SaveDefault, so this run starts from a new profile.
                conf.DefaultEncryptProfile = new ProfileConfiguration(conf.ProfileFolder).GetLastProfileIndex() + 3;
                conf.SaveCurrentConfiguration();
                // A new profile with Carol chosen, then the saved profile, which shows Bob alone.
                string[] shown = null;
                Drive(ui, f =>
                {
                    Pick(f, "userCertificatesTree", Stores.Alice);
                    Click(f, "button7", "button15");
                    Pick(f, "recepientCertificatesTree", Stores.Carol);
                    Click(f, "button8");
                    ((ComboBox)Ui.Find(f, "profileListComboBox2")).SelectedIndex = 1;
                    shown = ((TreeView)Ui.Find(f, "selectedRecepientsCertificatesTree")).Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
                    Click(f, "button17");
                });
                Program.Main(new[] { "/MethodName:Encrypt", "/FileName:" + ui.Win("doc.txt") });
                Assert.Equal(new[] { Stores.Bob }, shown);
                // Two recipients though the profile lists only Bob: A1 is Alice's serial, as the
                // Alice #A1 rows in MixedTests show, so the sender's certificate is also a
                // recipient and Carol is not.
                Assert.Equal(new[] { "A1", "B2" }, Recipients(ui.Win("out\\doc.txt.enc")));

                // The default profile; Carol added and the question answered No, then Cancel.
                conf.DefaultEncryptProfile = profileIndex;
                conf.SaveCurrentConfiguration();
                foreach (DialogResult answer in new[] { DialogResult.No, DialogResult.Cancel })
                {
                    // Deleted before each pass so that File.Exists below reflects only this pass.
                    File.Delete(ui.Win("out\\doc.txt.enc"));
                    int page = -1;
                    Drive(ui, f =>
                    {
                        Click(f, "button16");
                        Pick(f, "recepientCertificatesTree", Stores.Carol);
                        Click(f, "button8", "button12");
                        // Read after these clicks and the answer Drive gave; the assert below
                        // expects the confirm page for No and the selection page for Cancel.
                        page = Ui.Shown(f, "EncryptionMaster");
                        shown = ((TreeView)Ui.Find(f, "selectedRecepientsCertificatesTree")).Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
                        if (answer == DialogResult.No)
                        {
                            Click(f, "button17");
                        }
                    }, answer);
                    Program.Main(new[] { "/MethodName:Encrypt", "/FileName:" + ui.Win("doc.txt") });
                    Assert.Contains("Изменение идентификатора сертификата пользователя", ui.Captions);
                    Assert.Equal(new[] { Stores.Bob }, shown);
                    Assert.Equal((int)(answer == DialogResult.No ? EncryptionMasterPages.RecepientCertListConfirmPage : EncryptionMasterPages.RecepientCertSelectionPage), page);
                    // No still encrypts for A1 and B2 only, so adding Carol is dropped; Cancel
                    // leaves no container, which the empty string stands for.
                    Assert.Equal(answer == DialogResult.No ? "A1,B2" : "", File.Exists(ui.Win("out\\doc.txt.enc")) ? string.Join(",", Recipients(ui.Win("out\\doc.txt.enc"))) : "");
                }
            }
        }

        [Fact]
        public void DecryptAsEachRecipient()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Setup(ui);
                Encrypted(ui, conf, ui.Win("doc.txt.enc"));
                List<string> listed = null;
                int page = -1;
                Drive(ui, f =>
                {
                    // Only the top-level node texts are read, before any click; the assert expects
                    // Alice and Bob and no Carol.
                    listed = ((TreeView)Ui.Find(f, "certificatesTree")).Nodes.Cast<TreeNode>().Select(n => n.Text).ToList();
                    // Далее with no certificate chosen is refused first.
                    Click(f, "button4");
                    // Compared with 0 below: after the refused Next, the wizard is still on its
                    // first page.
                    page = Ui.Shown(f, "DecryptionMaster");
                    Ui.Find(f, "decFileFolder").Text = ui.Win("out");
                    // Setting decFileFolder first sends the result to out\doc.txt, which the last
                    // assert reads.
                    Decrypt(f, Stores.Alice);
                }, DialogResult.No);
                Program.Main(new[] { "/MethodName:Decrypt", "/FileName:" + ui.Win("doc.txt.enc") });
                Assert.Equal(new[] { Stores.Alice, Stores.Bob }, listed);
                Assert.Equal(0, page);
                Assert.Contains("Ошибка в идентификаторе сертификата пользователя", ui.Captions);
                Assert.Equal(Text, File.ReadAllText(ui.Win("out\\doc.txt")));

                // Bob's decryption profile becomes the default, so Decrypt(f, null) only clicks
                // button17 and the result goes to the bob.txt passed to Decrypt.
                SaveDefault(conf, 2, p => p.decryptionParams.strUserCert = Stores.Bob);
                Drive(ui, f => Decrypt(f, null), DialogResult.No);
                new ContextMenuHandler().Decrypt(ui.Win("doc.txt.enc"), ui.Win("bob.txt"), false);
                Assert.Equal(Text, File.ReadAllText(ui.Win("bob.txt")));
            }
        }

        [Fact]
        public void DecryptWithoutKeyOrAsNoRecipientFailsAndLeavesNoFile()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Setup(ui);
                Encrypted(ui, conf, ui.Win("doc.txt.enc"));
                // Adding the address book store makes Carol selectable although her certificate
                // there is a .cer, which holds no private key; decrypting as her must fail and
                // leave no output.
                conf.UserStoreAddressList.Add("sscu:AddressBook");
                conf.SaveCurrentConfiguration();
                Drive(ui, f =>
                {
                    Ui.Find(f, "decFileFolder").Text = ui.Win("out");
                    Decrypt(f, Stores.Carol);
                });
                Program.Main(new[] { "/MethodName:Decrypt", "/FileName:" + ui.Win("doc.txt.enc") });
                Assert.Contains("Ошибка расшифровывания", ui.Captions);
                Assert.False(File.Exists(ui.Win("out\\doc.txt")));

                // A result folder that is missing: Yes to saving anyway fails again and is told.
                ui.Captions.Clear();
                Drive(ui, f =>
                {
                    Ui.Find(f, "decFileFolder").Text = ui.Win("gone");
                    Decrypt(f, Stores.Alice);
                    // The wizard must still be open after the failed save; Drive's finally then
                    // closes it.
                    Assert.False(f.IsDisposed);
                });
                Program.Main(new[] { "/MethodName:Decrypt", "/FileName:" + ui.Win("doc.txt.enc") });
                Assert.Equal(2, ui.Captions.Count(c => c == "Сохранение расшифрованного файла"));

                // A silent run (as for decrypt-and-verify) with a profile whose certificate is
                // no recipient.
                ui.Captions.Clear();
                SaveDefault(conf, 2, p => p.decryptionParams.strUserCert = Stores.Old);
                Drive(ui, f => { });
                // DecryptionForm is built and InitializeMaster called directly with profile p;
                // true is expected even though decryption fails, so the caption and the missing
                // old.txt carry the check.
                Assert.True(new DecryptionForm(ui.Win("doc.txt.enc"), ui.Win("old.txt"), false).InitializeMaster("p", true, 0, false));
                Assert.Contains("Ошибка расшифровывания", ui.Captions);
                Assert.False(File.Exists(ui.Win("old.txt")));
            }
        }

        [Fact]
        public void DecryptChecksTheExtensionUnlessIgnored()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Setup(ui);
                // base64 false and the name doc.bin give a DER container without the .enc
                // extension.
                Encrypted(ui, conf, ui.Win("doc.bin"), false);
                bool shown = false;
                Drive(ui, f => shown = true, DialogResult.No);
                Program.Main(new[] { "/MethodName:Decrypt", "/FileName:" + ui.Win("doc.bin") });
                Assert.Contains("Несоответствие маски файла", ui.Captions);
                // shown staying false proves that the mismatch box, answered No, ended the run
                // before any wizard reached Drive.
                Assert.False(shown);

                ui.Captions.Clear();
                // The file page still finds no ".enc": No closes the wizard and decrypts nothing.
                Drive(ui, f => { Ui.Find(f, "decFileFolder").Text = ui.Win("out"); Decrypt(f, Stores.Alice); }, DialogResult.No);
                Program.Main(new[] { "/MethodName:Decrypt", "/FileName:" + ui.Win("doc.bin"), "/IgnoreExtension" });
                Assert.Contains("Ошибка имени файла зашифрованного контейнера", ui.Captions);
                Assert.False(File.Exists(ui.Win("out\\doc.bin")));

                ui.Captions.Clear();
                // Yes, and the name is typed in.
                Drive(ui, f =>
                {
                    Ui.Find(f, "decFileFolder").Text = ui.Win("out");
                    Decrypt(f, Stores.Alice);
                    // The first Decrypt's button17 raises the file-name question, answered Yes by
                    // default, and the second types doc.txt and presses button17 again.
                    Decrypt(f, null, "doc.txt");
                });
                Program.Main(new[] { "/MethodName:Decrypt", "/FileName:" + ui.Win("doc.bin"), "/IgnoreExtension" });
                Assert.DoesNotContain("Несоответствие маски файла", ui.Captions);
                // out\doc.txt proves the typed name was used instead of one derived from doc.bin.
                Assert.Equal(Text, File.ReadAllText(ui.Win("out\\doc.txt")));
            }
        }
    }
}
