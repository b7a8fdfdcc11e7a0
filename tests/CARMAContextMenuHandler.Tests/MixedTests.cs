/*
 * Checks the combined operations against BouncyCastle rather than against the program's own
 * decryption. Configure prepares the profiles and chooses which of them are defaults, which
 * decides whether a wizard is shown at all. Reference containers are built from the .pfx and .cer
 * files in the test's store folders. Rows installs the form handler that records verification
 * rows; tests that must drive a wizard keep that handler and forward every other form to it. After
 * each run the container is opened as Bob and Alice's signature verified, and new temporary
 * folders are checked for a leftover doc.txt.sig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using Xunit;

namespace CARMAContextMenuHandler.Tests
{
    /// <summary>
    /// Sign-and-encrypt and decrypt-and-verify as the shell runs them, with default profiles
    /// (silent wizards) or without (the wizard is shown).
    /// </summary>
    public class MixedTests
    {
        /// <summary>
        /// Saves a signature profile (Alice, detached), an encryption profile (Alice to Bob,
        /// containers in "out") and a decryption profile (Bob), indexes 1 to 3, and makes the
        /// chosen ones the defaults; the last index 3 + 2, 3 or 4 means none.
        /// </summary>
        private static ApplicationConfiguration Configure(Ui ui, bool sign, bool encrypt, bool decrypt)
        {
            ApplicationConfiguration conf = Stores.Configure(ui);
            Directory.CreateDirectory(Path.Combine(ui.Folder, "out"));
            ProfileConfiguration profile = new ProfileConfiguration(conf.ProfileFolder);
            profile.strProfileName = "по умолчанию";
            profile.signatureParams.strUserCert = Stores.Alice;
            profile.encryptionParams.strUserCert = Stores.Alice;
            profile.encryptionParams.strRecepientCertificatesList = new List<string> { Stores.Bob };
            profile.encryptionParams.strEncryptedContainerFolder = ui.Win("out");
            profile.decryptionParams.strUserCert = Stores.Bob;
            // The same object is written once per type 0, 1 and 2, so one name yields three
            // profiles, each reading the parameters for its own type.
            for (int type = 0; type < 3; type++)
            {
                profile.iProfileType = type;
                Assert.True(profile.WriteProfile());
            }
            conf.DefaultSignProfile = sign ? 1 : 5;
            conf.DefaultEncryptProfile = encrypt ? 2 : 6;
            conf.DefaultDecryptProfile = decrypt ? 3 : 7;
            conf.SaveCurrentConfiguration();
            return conf;
        }

        private static string Document(Ui ui)
        {
            File.WriteAllText(Path.Combine(ui.Folder, "doc.txt"), "документ");
            return ui.Win("doc.txt");
        }

        private static Pkcs12Store Pfx(Ui ui, string id, out string alias)
        {
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            // The file name is the part of the certificate id before the first space, read from
            // the My store as a .pfx opened with an empty password.
            using (FileStream file = File.OpenRead(Path.Combine(ui.Folder, "stores", "sscu", "My", id.Split(' ')[0] + ".pfx")))
            {
                store.Load(file, new char[0]);
            }
            // The first alias holding a private key; GetKey and GetCertificate below use it.
            alias = store.Aliases.First(store.IsKeyEntry);
            return store;
        }

        /// <summary>
        /// An attached signature of data by Alice, encrypted for the certificate "to" only.
        /// </summary>
        private static byte[] Container(Ui ui, byte[] data, string to)
        {
            string alias;
            Pkcs12Store alice = Pfx(ui, Stores.Alice, out alias);
            CmsSignedDataGenerator signer = new CmsSignedDataGenerator();
            signer.AddSigner(alice.GetKey(alias).Key, alice.GetCertificate(alias).Certificate, CmsSignedGenerator.DigestSha256);
            signer.AddCertificates(CollectionUtilities.CreateStore(new[] { alice.GetCertificate(alias).Certificate }));
            CmsEnvelopedDataGenerator envelope = new CmsEnvelopedDataGenerator();
            envelope.AddKeyTransRecipient(new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Path.Combine(ui.Folder, "stores", "sscu", "AddressBook", to.Split(' ')[0] + ".cer"))));
            // The signature is generated with encapsulation on, so it is attached, then encoded
            // and enveloped with AES-256-CBC for a single key-transport recipient, the .cer from
            // AddressBook.
            return envelope.Generate(new CmsProcessableByteArray(signer.Generate(new CmsProcessableByteArray(data), true).GetEncoded()), CmsEnvelopedGenerator.Aes256Cbc).GetEncoded();
        }

        /// <summary>
        /// Whether a temporary folder that was not there before still holds a file of this name.
        /// </summary>
        private static bool TempKept(ICollection<string> before, string name)
        {
            // Only folders missing from before are considered, so older temporary folders holding
            // the same name do not count.
            return Directory.GetDirectories(Path.GetTempPath()).Any(d => !before.Contains(d) && File.Exists(Path.Combine(d, name)));
        }

        /// <summary>
        /// Records the rows of each verification result and closes it; the message box captioned
        /// yesTo is answered Yes, the others No; the wizards are closed.
        /// </summary>
        private static List<string> Rows(Ui ui, string yesTo = null)
        {
            List<string> rows = new List<string>();
            ui.Handler = form =>
            {
                if (form is SignatureVerificationResultForm)
                {
                    // Each row is recorded as the item text, subitem 1 and subitem 3 joined by |,
                    // giving strings such as ЭП|Alice #A1|Действительна.
                    rows.AddRange(((ListView)Ui.Find(form, "signatureListView")).Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[1].Text + "|" + i.SubItems[3].Text));
                    form.Close();
                }
                else if (form is SignForm || form is EncryptionForm || form is DecryptionForm)
                {
                    form.Close();
                }
                else
                {
                    // Only the box whose caption equals yesTo gets Yes; with yesTo null every box
                    // gets No.
                    Ui.Press(form, form.Text == yesTo ? DialogResult.Yes : DialogResult.No);
                }
                return true;
            };
            return rows;
        }

        /// <summary>
        /// The content of the container as Bob decrypts it, checked to be an attached signature of
        /// doc.txt by Alice.
        /// </summary>
        private static void AssertSignedByAlice(Ui ui, string container)
        {
            string alias;
            Pkcs12Store bob = Pfx(ui, Stores.Bob, out alias);
            // The recipient is matched against Bob's certificate; First throws if Bob is not among
            // the recipients.
            RecipientInformation recipient = new CmsEnvelopedData(File.ReadAllBytes(container)).GetRecipientInfos().GetRecipients().First(r => r.RecipientID.Match(bob.GetCertificate(alias).Certificate));
            CmsSignedData signed = new CmsSignedData(recipient.GetContent(bob.GetKey(alias).Key));
            MemoryStream content = new MemoryStream();
            signed.SignedContent.Write(content);
            // The attached content must equal doc.txt byte for byte, and exactly one signer must
            // verify under Alice's certificate; Single throws on zero or several signers.
            Assert.Equal(File.ReadAllBytes(Path.Combine(ui.Folder, "doc.txt")), content.ToArray());
            Pkcs12Store alice = Pfx(ui, Stores.Alice, out alias);
            Assert.True(signed.GetSignerInfos().GetSigners().Single().Verify(alice.GetCertificate(alias).Certificate));
        }

        [Fact]
        public void SignAndEncryptWithDefaultProfiles()
        {
            using (Ui ui = new Ui())
            {
                Configure(ui, true, true, true);
                // Temporary folders before the run, so TempKept looks only at folders the run
                // created.
                List<string> before = Directory.GetDirectories(Path.GetTempPath()).ToList();
                Program.Main(new[] { "/MethodName:SignAndEncrypt", "/FileName:" + Document(ui) });
                // Both wizards run silently; the signature profile's detached choice is overruled.
                Assert.Empty(ui.Captions);
                AssertSignedByAlice(ui, Path.Combine(ui.Folder, "out", "doc.txt.sig.enc"));
                // The intermediate doc.txt.sig must not remain in any temporary folder the run
                // created.
                Assert.False(TempKept(before, "doc.txt.sig"));
            }
        }

        [Fact]
        public void DecryptAndVerifyTheResult()
        {
            using (Ui ui = new Ui())
            {
                Configure(ui, true, true, true);
                Program.Main(new[] { "/MethodName:SignAndEncrypt", "/FileName:" + Document(ui) });
                // Installed after the encrypting run, which needed no handler, and before the
                // decrypting one, whose result form it reads.
                List<string> rows = Rows(ui);
                List<string> before = Directory.GetDirectories(Path.GetTempPath()).ToList();
                new ContextMenuHandler().DecryptAndVerify(ui.Win("out\\doc.txt.sig.enc"), false);
                // One valid signature by Alice, and the result form is the only caption.
                Assert.Equal(new[] { "ЭП|Alice #A1|Действительна" }, rows);
                Assert.Equal(new[] { "Результат проверки подписи" }, ui.Captions);
                Assert.False(TempKept(before, "doc.txt.sig"));
            }
        }

        [Fact]
        public void SignWizardWithoutDefaultProfileThenSilentEncryption()
        {
            using (Ui ui = new Ui())
            {
                Configure(ui, false, true, true);
                string doc = Document(ui);
                // A closed wizard ends the run before encryption.
                Rows(ui);
                Program.Main(new[] { "/MethodName:SignAndEncrypt", "/FileName:" + doc });
                Assert.Equal(new[] { "Мастер создания электронной подписи" }, ui.Captions);
                Assert.False(File.Exists(Path.Combine(ui.Folder, "out", "doc.txt.sig.enc")));
                bool visible = true;
                // The previous handler is kept so that every form but SignForm is still answered
                // by Rows' rules.
                Func<Form, bool> answer = ui.Handler;
                ui.Handler = form =>
                {
                    if (!(form is SignForm))
                    {
                        return answer(form);
                    }
                    // Read when the form is handed over; the assert expects the attached-signature
                    // box to be hidden in this operation.
                    visible = Ui.Find(form, "attachedSignatureCheckBox").Visible;
                    TreeView tree = (TreeView)Ui.Find(form, "userCertificatesTree");
                    // Certificates sit one level below the roots here, so only second-level nodes
                    // are searched.
                    tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).First(n => n.Text == Stores.Alice);
                    // BeginInvoke queues the clicks on the form's thread, so they run after the
                    // handler has returned true.
                    form.BeginInvoke((Action)(() =>
                    {
                        foreach (string button in new[] { "button7", "button15", "button17" })
                        {
                            ((Button)Ui.Find(form, button)).PerformClick();
                        }
                    }));
                    return true;
                };
                Program.Main(new[] { "/MethodName:SignAndEncrypt", "/FileName:" + doc });
                Assert.False(visible);
                AssertSignedByAlice(ui, Path.Combine(ui.Folder, "out", "doc.txt.sig.enc"));
            }
        }

        [Fact]
        public void ContainerForOtherRecipientsFailsWithDecryptionMessage()
        {
            using (Ui ui = new Ui())
            {
                Configure(ui, false, false, true);
                // A container for Carol only, named like a sign-and-encrypt result, while the
                // default decryption profile is Bob's.
                File.WriteAllBytes(Path.Combine(ui.Folder, "doc.txt.sig.enc"), Container(ui, new byte[] { 1 }, Stores.Carol));
                List<string> rows = Rows(ui);
                List<string> before = Directory.GetDirectories(Path.GetTempPath()).ToList();
                new ContextMenuHandler().DecryptAndVerify(ui.Win("doc.txt.sig.enc"), false);
                // The silent run reports the failure and reopens the wizard, which is closed.
                Assert.Equal(new[] { "Ошибка расшифровывания", "Мастер расшифровывания файлов" }, ui.Captions);
                // No verification form appeared, since decryption failed.
                Assert.Empty(rows);
                Assert.False(TempKept(before, "doc.txt.sig"));
            }
        }

        [Fact]
        public void WizardWithoutDefaultProfileAndIgnoreExtension()
        {
            using (Ui ui = new Ui())
            {
                Configure(ui, false, false, false);
                File.WriteAllBytes(Path.Combine(ui.Folder, "doc.p7m"), Container(ui, new byte[] { 4 }, Stores.Bob));
                // Every box is answered No except the file-name error, which gets Yes.
                List<string> rows = Rows(ui, "Ошибка имени файла зашифрованного контейнера");
                new ContextMenuHandler().DecryptAndVerify(ui.Win("doc.p7m"), false);
                // With false, the mismatch box answered No ends the run, so no wizard is shown.
                Assert.Equal(new[] { "Несоответствие маски файла" }, ui.Captions);
                Func<Form, bool> answer = ui.Handler;
                ui.Handler = form =>
                {
                    if (!(form is DecryptionForm))
                    {
                        return answer(form);
                    }
                    TreeView tree = (TreeView)Ui.Find(form, "certificatesTree");
                    // Here Bob is a root node, matched at the top level only.
                    tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == Stores.Bob);
                    form.BeginInvoke((Action)(() =>
                    {
                        // The file page asks about the extension too; Yes lets the name be typed.
                        ((Button)Ui.Find(form, "button4")).PerformClick();
                        ((Button)Ui.Find(form, "button17")).PerformClick();
                        // doc.p7s is typed after the second button17 brought the file-name
                        // question, which Rows answered Yes.
                        Ui.Find(form, "decFileName").Text = "doc.p7s";
                        ((Button)Ui.Find(form, "button17")).PerformClick();
                    }));
                    return true;
                };
                // With true the mismatch box is not asked first and the wizard opens.
                new ContextMenuHandler().DecryptAndVerify(ui.Win("doc.p7m"), true);
                Assert.Equal(new[] { "ЭП|Alice #A1|Действительна" }, rows);
                // Last, because the wizard and the file-name question come before the verification
                // result.
                Assert.Equal("Результат проверки подписи", ui.Captions.Last());
            }
        }
    }
}
