/*
 * Runs the signing wizard end to end through Program.Main, ContextMenuHandler and SignForm, with
 * Drive deciding how each window is answered, then checks the written files with BouncyCastle.
 * Read loads a signature file as DER or base64 CMS, attached or detached against its document.
 * Signers turns the file into a name string, verifying every signature and countersignature
 * against a certificate carried in the same file. DefaultProfile saves an Alice sign profile as
 * the default so a run starts from it. Saved profiles are read back to see what the wizard wrote
 * or left alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Xunit;

namespace CARMAContextMenuHandler.Tests
{
    public class SignTests
    {
        /// <summary>
        /// Clicks the buttons in the given order; PerformClick runs the click handler at once, so a
        /// click that opens a modal window returns only after that window closes.
        /// </summary>
        private static void Click(Form form, params string[] buttons)
        {
            foreach (string button in buttons)
            {
                ((Button)Ui.Find(form, button)).PerformClick();
            }
        }

        private static void Pick(Form form, string certId)
        {
            TreeView tree = (TreeView)Ui.Find(form, "userCertificatesTree");
            // Looks for certId among the children of every store node; First throws if no
            // certificate node has that text.
            tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(store => store.Nodes.Cast<TreeNode>()).First(cert => cert.Text == certId);
        }

        private static CheckBox Box(Form form, string name)
        {
            return (CheckBox)Ui.Find(form, name);
        }

        private static int Page(Form form)
        {
            // The wizard's current step is the selected tab of SignMaster, compared by the tests
            // with SignMasterPages values.
            return ((TabControl)Ui.Find(form, "SignMaster")).SelectedIndex;
        }

        private static bool IsBase64(string sigFile)
        {
            // A DER-encoded CMS file starts with the SEQUENCE tag 0x30, while its base64 text
            // starts with 'M', so the first byte tells the two formats apart.
            return File.ReadAllBytes(sigFile)[0] != 0x30;
        }

        private static CmsSignedData Read(string sigFile, string document)
        {
            byte[] data = File.ReadAllBytes(sigFile);
            if (IsBase64(sigFile))
            {
                data = Convert.FromBase64String(Encoding.ASCII.GetString(data));
            }
            // With a document the signature is read as detached and checked against that file's
            // bytes; without one the content has to be inside the signature file.
            return document == null ? new CmsSignedData(data) : new CmsSignedData(new CmsProcessableFile(new FileInfo(document)), data);
        }

        /// <summary>
        /// The signers of a signature file, "Alice, Bob(Carol)" with countersigners in brackets,
        /// each signature checked against its certificate; document is null for an attached one.
        /// </summary>
        private static string Signers(string sigFile, string document)
        {
            CmsSignedData signed = Read(sigFile, document);
            return Names(signed.GetSignerInfos(), signed.GetCertificates().EnumerateMatches(null).ToList());
        }

        private static string Names(SignerInformationStore signers, List<X509Certificate> certificates)
        {
            // Each signer's certificate is found by SignerID among the file's certificates and its
            // signature is verified; countersignatures are named the same way, recursively, so Bob
            // countersigned by Alice, who is countersigned by Bob, gives Bob(Alice(Bob)).
            return string.Join(", ", signers.GetSigners().Select(signer =>
            {
                X509Certificate certificate = certificates.First(signer.SignerID.Match);
                Assert.True(signer.Verify(certificate));
                string counter = Names(signer.GetCounterSignatures(), certificates);
                // Only the first CN value of the subject is used, the plain name Stores gives each
                // certificate.
                return certificate.SubjectDN.GetValueList(X509Name.CN)[0] + (counter == "" ? "" : "(" + counter + ")");
            }));
        }

        private static string Document(Ui ui, string name)
        {
            // The content includes the file name, so every document differs.
            File.WriteAllText(Path.Combine(ui.Folder, name), "документ " + name);
            return Path.Combine(ui.Folder, name);
        }

        /// <summary>
        /// A saved sign profile for Alice with the result folder in the test's folder, set as the
        /// default sign profile.
        /// </summary>
        private static ProfileConfiguration DefaultProfile(Ui ui, ApplicationConfiguration conf, bool attached)
        {
            ProfileConfiguration profile = new ProfileConfiguration(conf.ProfileFolder);
            profile.strProfileName = "Подпись";
            profile.iProfileType = 0;
            profile.signatureParams.strUserCert = Stores.Alice;
            profile.signatureParams.bAttachedSignature = attached;
            // Win with an empty name gives the test folder in Windows form ending in a backslash,
            // so signatures land next to the documents.
            profile.signatureParams.strSignatureFolder = ui.Win("");
            Assert.True(profile.WriteProfile());
            conf.DefaultSignProfile = profile.iProfileIndex;
            conf.SaveCurrentConfiguration();
            return profile;
        }

        /// <summary>
        /// Hands the shown wizard to `wizard` once the timer's turn is over (its message boxes need
        /// the timer), then closes it if still open; names the profile in ProfileSaveForm, picks
        /// signature `cosign` in the selection dialog, answers every message box by its caption.
        /// </summary>
        private static void Drive(Ui ui, Action<Form> wizard, Func<string, DialogResult> answer, string profile = null, int cosign = -1)
        {
            // Returning true at once marks the wizard as handled, so later ticks skip it and reach
            // the message boxes and dialogs opened by the queued wizard action.
            ui.Handler = form =>
            {
                if (form is SignForm)
                {
                    // The close happens only if the action left the wizard open and undisposed.
                    form.BeginInvoke((Action)(() => { wizard(form); if (!form.IsDisposed) form.Close(); }));
                }
                else if (form is ProfileSaveForm)
                {
                    Ui.Find(form, "textBox1").Text = profile;
                    // The click is queued after the name is set, so it runs only after this
                    // handler has returned.
                    form.BeginInvoke((Action)(() => Click(form, "button1")));
                }
                else if (form.Text == "Выберите подпись для заверения")
                {
                    ((ListView)Ui.Find(form, "signatureListView")).Items.Cast<ListViewItem>().First(item => (int)item.Tag == cosign).Selected = true;
                    // The item whose Tag equals cosign is selected;
                    // AddsASignatureThenCountersignsOneAndItsCountersignature expects these tags
                    // to count the signatures in the file.
                    Click(form, "selectButton");
                }
                else if (!(form is LoadingForm))
                {
                    // Every other window, mostly message boxes, gets the DialogResult that answer
                    // picks from its caption.
                    Ui.Press(form, answer(form.Text));
                }
                return true;
            };
        }

        [Fact]
        public void SignsWithANewProfileThenWithTheDefaultOne()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Stores.Configure(ui);
                string doc = Document(ui, "doc.txt"), doc2 = Document(ui, "doc2.txt");
                // Success, "save in a profile?" and "make it the default?" are all accepted.
                Drive(ui, form =>
                {
                    // button7 leaves the certificate page with Alice picked, the attached box is
                    // set before button15, and button17 signs with the test folder as the result
                    // folder.
                    Pick(form, Stores.Alice);
                    Click(form, "button7");
                    Box(form, "attachedSignatureCheckBox").Checked = true;
                    Click(form, "button15");
                    Ui.Find(form, "sigFileFolder").Text = ui.Win("");
                    Click(form, "button17");
                }, caption => DialogResult.Yes, "Присоединенная");
                Program.Main(new[] { "/MethodName:Sign", "/FileName:" + ui.Win("doc.txt") });
                // The attached signature carries the document, so it is read without it; it was
                // also written as DER.
                Assert.Equal("Alice", Signers(doc + ".sig", null));
                Assert.False(IsBase64(doc + ".sig"));
                conf = new ApplicationConfiguration();
                ProfileConfiguration profile = new ProfileConfiguration(conf.ProfileFolder);
                // Accepting both questions saved the profile under the name entered in
                // ProfileSaveForm and made it the default.
                Assert.True(profile.ReadProfileByIndex(conf.DefaultSignProfile));
                Assert.Equal("Присоединенная", profile.strProfileName);

                // The default profile opens at the file page; going back to change the format
                // asks before changing the profile, and saving it is declined at the end.
                int page = -1;
                Drive(ui, form =>
                {
                    // Recorded before button16 goes back: a run with a default profile starts at
                    // the file page.
                    page = Page(form);
                    Click(form, "button16");
                    Box(form, "attachedSignatureCheckBox").Checked = false;
                    Box(form, "base64CheckBox").Checked = true;
                    Click(form, "button15", "button17");
                }, caption => caption == "Сохранение профиля" ? DialogResult.No : DialogResult.Yes);
                Program.Main(new[] { "/MethodName:Sign", "/FileName:" + ui.Win("doc2.txt") });
                Assert.Equal((int)SignMasterPages.FileNameSelectionPage, page);
                // The second signature is detached and base64, read against doc2.
                Assert.Equal("Alice", Signers(doc2 + ".sig", doc2));
                Assert.True(IsBase64(doc2 + ".sig"));
                Assert.Contains("Изменение типа подписи или формата ее сохранения", ui.Captions);
                // conf was reloaded after the first run, so this reads the new default, which
                // still says attached because the save was declined.
                Assert.True(profile.ReadProfileByIndex(conf.DefaultSignProfile));
                Assert.True(profile.signatureParams.bAttachedSignature);
            }
        }

        [Fact]
        public void SignWithDefaultProfileForcesAttachedAndHidesTheChoice()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Stores.Configure(ui);
                // The default profile asks for a detached signature, which the forced call below
                // overrides.
                ProfileConfiguration profile = DefaultProfile(ui, conf, false);
                string doc = Document(ui, "doc.txt");
                bool visible = true, attached = false;
                Drive(ui, form =>
                {
                    visible = Box(form, "attachedSignatureCheckBox").Visible;
                    attached = Box(form, "attachedSignatureCheckBox").Checked;
                    Click(form, "button17");
                }, caption => DialogResult.OK);
                // With true the attached signature is forced: the wizard hides the choice, shows
                // it checked, and the file carries the document.
                new ContextMenuHandler().SignWithDefaultProfile(ui.Win("doc.txt"), ui.Win("forced.p7s"), true);
                Assert.False(visible);
                Assert.True(attached);
                Assert.Equal("Alice", Signers(Path.Combine(ui.Folder, "forced.p7s"), null));
                // With false the profile's detached setting applies: the signature verifies only
                // against doc and, read alone, has no content.
                new ContextMenuHandler().SignWithDefaultProfile(ui.Win("doc.txt"), ui.Win("plain.p7s"), false);
                Assert.Equal("Alice", Signers(Path.Combine(ui.Folder, "plain.p7s"), doc));
                Assert.Null(Read(Path.Combine(ui.Folder, "plain.p7s"), null).SignedContent);
                // The forced choice is not written to the profile.
                Assert.True(profile.ReadProfileByIndex(profile.iProfileIndex));
                Assert.False(profile.signatureParams.bAttachedSignature);
            }
        }

        [Fact]
        public void SilentRunSignsFromTheProfileWithoutTheWizard()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Stores.Configure(ui);
                DefaultProfile(ui, conf, true);
                Document(ui, "doc.txt");
                SignForm signForm = new SignForm(ui.Win("doc.txt"), "", false, false);
                // SignForm is never shown; with these arguments InitializeMaster signs from the
                // profile named Подпись directly, so no window caption is recorded.
                Assert.True(signForm.InitializeMaster("Подпись", 0, true, false, true, 0));
                Assert.Empty(ui.Captions);
                // The result path comes back with backslashes and is turned to slashes before the
                // file is read.
                string result = signForm.strResultFileName.Replace('\\', '/');
                Assert.EndsWith(".sig", result);
                Assert.True(signForm.AttachedSignatureWasMade);
                Assert.True(IsBase64(result));
                Assert.Equal("Alice", Signers(result, null));
                File.Delete(result);
            }
        }

        [Fact]
        public void AddsASignatureThenCountersignsOneAndItsCountersignature()
        {
            using (Ui ui = new Ui())
            {
                Stores.Configure(ui);
                string doc = Document(ui, "doc.txt"), sig = doc + ".sig";
                // Points the library at the copied My store so Alice's key is found for the first,
                // direct signature.
                EOSPKILib.CertificateStores.Current = new List<string> { Path.Combine(ui.Folder, "stores", "sscu", "My") };
                // The starting signature for the runs is Alice's, written to doc.txt.sig by the
                // library directly.
                new EOSCrypto.Crypto2Class().Sign(doc, sig, Stores.Alice, 0, 1);
                // Each run: the signer, the signature to countersign (-1 adds one), the signers after.
                foreach (Tuple<string, int, string> run in new[]
                {
                    Tuple.Create(Stores.Bob, -1, "Alice, Bob"),
                    Tuple.Create(Stores.Alice, 1, "Alice, Bob(Alice)"),
                    Tuple.Create(Stores.Bob, 2, "Alice, Bob(Alice(Bob))")
                })
                {
                    string button = "";
                    Drive(ui, form =>
                    {
                        // Read on the certificate page before picking, so it is the label this
                        // mode gives that page's button.
                        button = Ui.Find(form, "button7").Text;
                        Pick(form, run.Item1);
                        Click(form, "button7");
                    }, caption => caption == "Сохранение профиля" ? DialogResult.No : DialogResult.OK, null, run.Item2);
                    // -1 runs AddSign and any other index CoSign; FileName2 names the existing
                    // signature file that each run extends.
                    Program.Main(new[] { run.Item2 == -1 ? "/MethodName:AddSign" : "/MethodName:CoSign", "/FileName:" + ui.Win("doc.txt"), "/FileName2:" + ui.Win("doc.txt.sig") });
                    Assert.Equal("Готово", button);
                    // Index 1 puts Alice under Bob, and index 2 puts Bob under that
                    // countersignature, so the indexes follow Alice, Bob, then Bob's
                    // countersigner.
                    Assert.Equal(run.Item3, Signers(sig, doc));
                    // The file stays base64 after each run.
                    Assert.True(IsBase64(sig));
                }
            }
        }

        [Fact]
        public void LeavingTheCertificatePageWithoutACertificateIsRefused()
        {
            using (Ui ui = new Ui())
            {
                Stores.Configure(ui);
                Document(ui, "doc.txt");
                foreach (string method in new[] { "Sign", "AddSign" })
                {
                    int page = -1;
                    Drive(ui, form =>
                    {
                        Click(form, "button7");
                        // Read after the click returned, once its error box was answered with OK;
                        // the wizard should still show the certificate page alone.
                        page = Ui.Shown(form, "SignMaster");
                    }, caption => DialogResult.OK);
                    Program.Main(new[] { "/MethodName:" + method, "/FileName:" + ui.Win("doc.txt"), "/FileName2:" + ui.Win("doc.sig") });
                    Assert.Equal((int)SignMasterPages.UserCertSelectionPage, page);
                    // Each method has to show the error; clearing the captions keeps the second
                    // method's check apart from the first.
                    Assert.Contains("Ошибка в идентификаторе сертификата пользователя", ui.Captions);
                    ui.Captions.Clear();
                }
                // Neither refused run wrote a file into the test folder.
                Assert.Equal(new[] { "doc.txt" }, Directory.GetFiles(ui.Folder).Select(Path.GetFileName));
            }
        }
    }
}
