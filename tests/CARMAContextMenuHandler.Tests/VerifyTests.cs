/*
 * Exercises signature verification end to end: each test writes CMS signatures made with
 * BouncyCastle from PFX files under the test folder's stores, runs
 * ContextMenuHandler.VerifySignature or VerifyClass.Verify on them, and answers the forms that
 * appear through a callback assigned to ui.Handler. The callbacks record list rows, press buttons
 * or close forms, and the tests then compare the recorded rows and ui.Captions with the expected
 * Russian texts. Each test starts with Stores.Configure and disposes its ui at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Utilities.Collections;
using Xunit;

namespace CARMAContextMenuHandler.Tests
{
    public class VerifyTests
    {
        /// <summary>
        /// A CMS signature of data by the named certificate of the user's store, its certificate
        /// inside; counterName countersigns the signer, whose certificate stays in the store only.
        /// </summary>
        private static byte[] Sign(Ui ui, byte[] data, bool attached, string name, string counterName = null)
        {
            // The generator holds one signer plus its certificate, both read from the PFX file
            // that matches the name.
            CmsSignedDataGenerator generator = Signer(ui, name);
            // The attached flag is the encapsulate argument: true embeds data in the signature,
            // false leaves a detached signature that needs the data file when verifying.
            CmsSignedData signed = generator.Generate(new CmsProcessableByteArray(data), attached);
            if (counterName != null)
            {
                // Signer adds exactly one signer, so First is the signature to countersign.
                SignerInformation signer = signed.GetSignerInfos().GetSigners().First();
                // GenerateCounterSigners signs the signer's signature value, and AddCounterSigners
                // returns a new SignerInformation that carries those countersignatures.
                signer = SignerInformation.AddCounterSigners(signer, Signer(ui, counterName).GenerateCounterSigners(signer));
                // The countersigner's certificate is not added to the signed data's certificates
                // here, so a verifier has to find it in the configured store.
                signed = CmsSignedData.ReplaceSigners(signed, new SignerInformationStore(signer));
            }
            return signed.GetEncoded();
        }

        private static CmsSignedDataGenerator Signer(Ui ui, string name)
        {
            // A fresh empty store, filled only from the PFX file loaded below.
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            // Only the first word of the name picks the file, so "Bob #B2" reads My\Bob.pfx.
            using (FileStream file = File.OpenRead(Path.Combine(ui.Folder, "stores", "sscu", "My", name.Split(' ')[0] + ".pfx")))
            {
                // The PFX files are opened with an empty password.
                store.Load(file, new char[0]);
            }
            // First throws if no alias in the file holds a private key.
            string alias = store.Aliases.First(store.IsKeyEntry);
            CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
            generator.AddSigner(store.GetKey(alias).Key, store.GetCertificate(alias).Certificate, CmsSignedGenerator.DigestSha256);
            // The signer's own certificate goes into the signature so the verifier can name it
            // without the store.
            generator.AddCertificates(CollectionUtilities.CreateStore(new[] { store.GetCertificate(alias).Certificate }));
            return generator;
        }

        private static string Row(ListViewItem item)
        {
            // Joins columns 0, 1 and 3 with "|", trimming column 0; for example "ЭП|Alice
            // #A1|Действительна".
            return item.Text.Trim() + "|" + item.SubItems[1].Text + "|" + item.SubItems[3].Text;
        }

        /// <summary>
        /// Records the rows of each result form and closes it; message boxes are answered No.
        /// </summary>
        private static List<string> Rows(Ui ui)
        {
            // The list starts empty; the callback below fills it while the later verification
            // calls run, so callers read it only after those calls.
            List<string> rows = new List<string>();
            ui.Handler = form =>
            {
                if (form is SignatureVerificationResultForm)
                {
                    rows.AddRange(((ListView)Ui.Find(form, "signatureListView")).Items.Cast<ListViewItem>().Select(Row));
                }
                // Result forms are closed with Cancel, and every other form, such as a message
                // box, is answered No.
                Ui.Press(form, form is SignatureVerificationResultForm ? DialogResult.Cancel : DialogResult.No);
                return true;
            };
            return rows;
        }

        [Fact]
        public void VerifiesDetachedAndAttachedSignatures()
        {
            using (Ui ui = new Ui())
            {
                Stores.Configure(ui);
                // The Cyrillic text is written as UTF-8, and the signature below covers exactly
                // those bytes.
                File.WriteAllText(Path.Combine(ui.Folder, "a.txt"), "документ");
                File.WriteAllBytes(Path.Combine(ui.Folder, "a.txt.sig"), Sign(ui, File.ReadAllBytes(Path.Combine(ui.Folder, "a.txt")), false, Stores.Alice));
                // b.txt.sig holds Base64 text rather than DER, so the verifier has to accept the
                // text encoding as well.
                File.WriteAllText(Path.Combine(ui.Folder, "b.txt.sig"), Convert.ToBase64String(Sign(ui, new byte[] { 1, 2 }, true, Stores.Bob)));
                List<string> rows = Rows(ui);
                new ContextMenuHandler().VerifySignature(ui.Win("a.txt"), ui.Win("a.txt.sig"), false);
                // An empty data path, since b.txt.sig carries its data inside.
                new ContextMenuHandler().VerifySignature("", ui.Win("b.txt.sig"), false);
                // Appending "!" changes the signed data, so the third check reports that the
                // signature does not match its data.
                File.AppendAllText(Path.Combine(ui.Folder, "a.txt"), "!");
                new ContextMenuHandler().VerifySignature(ui.Win("a.txt"), ui.Win("a.txt.sig"), false);
                Assert.Equal(new[] { "ЭП|Alice #A1|Действительна", "ЭП|Bob #B2|Действительна", "ЭП|Alice #A1|Недействительна: ЭП не соответствует подписанным данным" }, rows);
                // Each of the three calls opens one result form and no other dialog.
                Assert.Equal(Enumerable.Repeat("Результат проверки подписи", 3), ui.Captions);
            }
        }

        [Fact]
        public void ExtractsDocumentShowsCertificateAndSignature()
        {
            using (Ui ui = new Ui())
            {
                Stores.Configure(ui);
                Directory.CreateDirectory(Path.Combine(ui.Folder, "in"));
                File.WriteAllBytes(Path.Combine(ui.Folder, "in", "c.txt.sig"), Sign(ui, new byte[] { 7, 8, 9 }, true, Stores.Alice));
                ui.Handler = form =>
                {
                    if (form is SignatureVerificationResultForm)
                    {
                        // Clicked after this tick, so that the dialogs it opens reach the handler.
                        form.BeginInvoke((Action)(() =>
                        {
                            ((Button)Ui.Find(form, "extractFileButton")).PerformClick();
                            ((Button)Ui.Find(form, "showCertButton")).PerformClick();
                            ((Button)Ui.Find(form, "showSignButton")).PerformClick();
                            form.Close();
                        }));
                    }
                    else if (form.Text == "Введите имя, под которым следует сохранить извлеченный файл:")
                    {
                        // Accepting the name dialog unchanged must yield in\c.txt, which the
                        // assertion below reads back.
                        form.AcceptButton.PerformClick();
                    }
                    else
                    {
                        // Any other dialog, such as the certificate or signature view, is
                        // confirmed with OK.
                        Ui.Press(form, DialogResult.OK);
                    }
                    return true;
                };
                new ContextMenuHandler().VerifySignature("", ui.Win("in\\c.txt.sig"), false);
                // The extracted file holds exactly the encapsulated bytes 7, 8, 9.
                Assert.Equal(new byte[] { 7, 8, 9 }, File.ReadAllBytes(Path.Combine(ui.Folder, "in", "c.txt")));
                Assert.Contains("Сохранение файла", ui.Captions);
                Assert.Contains("Certificate " + Stores.Alice, ui.Captions);
                Assert.Contains("Электронная подпись", ui.Captions);
                Assert.DoesNotContain(ui.Captions, c => c.StartsWith("Ошибка"));
            }
        }

        [Fact]
        public void SignatureExtensionIsCheckedUnlessIgnored()
        {
            using (Ui ui = new Ui())
            {
                Stores.Configure(ui);
                // A .p7s name, which the first call below rejects with a mask mismatch message.
                File.WriteAllBytes(Path.Combine(ui.Folder, "d.p7s"), Sign(ui, new byte[] { 1 }, true, Stores.Alice));
                List<string> rows = Rows(ui);
                new ContextMenuHandler().VerifySignature("", ui.Win("d.p7s"), false);
                // Without the ignore flag the file is not verified, so no result form opens and no
                // rows are recorded.
                Assert.Equal(new[] { "Несоответствие маски файла" }, ui.Captions);
                Assert.Empty(rows);
                // The last argument true skips the extension check, so the same file is verified
                // and yields one row.
                new ContextMenuHandler().VerifySignature("", ui.Win("d.p7s"), true);
                Assert.Equal(new[] { "Несоответствие маски файла", "Результат проверки подписи" }, ui.Captions);
                Assert.Single(rows);
            }
        }

        [Fact]
        public void CountersignatureRowsAndSelection()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Stores.Configure(ui);
                // Alice signs and Bob countersigns, which gives two rows: the signature and its
                // countersignature.
                File.WriteAllBytes(Path.Combine(ui.Folder, "e.sig"), Sign(ui, new byte[] { 5 }, true, Stores.Alice, Stores.Bob));
                List<string> rows = new List<string>();
                string pick = Stores.Bob;
                ui.Handler = form =>
                {
                    ListView list = (ListView)Ui.Find(form, "signatureListView");
                    rows.AddRange(list.Items.Cast<ListViewItem>().Select(Row));
                    // Selects the row whose certificate column equals pick before the select
                    // button is pressed.
                    list.Items.Cast<ListViewItem>().First(i => i.SubItems[1].Text == pick).Selected = true;
                    ((Button)Ui.Find(form, pick == null ? "closeButton" : "selectButton")).PerformClick();
                    return true;
                };
                VerifyClass verify = new VerifyClass();
                // Sets the result form caption to "Выбор ЭП" and turns on selection, so the form
                // shows the select button used above.
                verify.SetResultDialogTitleAndBehavior("Выбор ЭП", true);
                // conf.UserStoreAddressList is passed by ref to Verify.
                verify.Verify(conf.CryptoInitString, conf.PKIInitString, "", ui.Win("e.sig"), ref conf.UserStoreAddressList, false, false);
                Assert.Equal(new[] { "ЭП|Alice #A1|Действительна", "Заверяющая ЭП|Bob #B2|Действительна" }, rows);
                // The index follows row order: Bob's countersignature is row 1 and Alice's
                // signature row 0.
                Assert.Equal(1, verify.GetSelectedSignatureIndex());
                pick = Stores.Alice;
                verify.Verify(conf.CryptoInitString, conf.PKIInitString, "", ui.Win("e.sig"), ref conf.UserStoreAddressList, false, false);
                Assert.Equal(0, verify.GetSelectedSignatureIndex());
                // Cancel leaves no signature chosen.
                ui.Handler = form => { ((Button)Ui.Find(form, "closeButton")).PerformClick(); return true; };
                verify.Verify(conf.CryptoInitString, conf.PKIInitString, "", ui.Win("e.sig"), ref conf.UserStoreAddressList, false, false);
                Assert.Equal(-1, verify.GetSelectedSignatureIndex());
                Assert.Equal(new[] { "Выбор ЭП", "Выбор ЭП", "Выбор ЭП" }, ui.Captions);
            }
        }

        [Fact]
        public void ExpiredCertificateAndBrokenSignature()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Stores.Configure(ui);
                // Signed with the Old certificate, which the verifier reports as not valid at the
                // time of signing.
                File.WriteAllBytes(Path.Combine(ui.Folder, "f.sig"), Sign(ui, new byte[] { 3 }, true, Stores.Old));
                // Plain text, not a CMS structure, so verification fails with an error message
                // rather than a result row.
                File.WriteAllText(Path.Combine(ui.Folder, "g.sig"), "не подпись");
                List<string> rows = Rows(ui);
                new ContextMenuHandler().VerifySignature("", ui.Win("f.sig"), false);
                Assert.Equal(new[] { "ЭП|Old #D4|Недействительна: сертификат не действовал в момент подписания" }, rows);
                new ContextMenuHandler().VerifySignature("", ui.Win("g.sig"), false);
                // The failure shows an error box captioned "Ошибка проверки подписи" instead of a
                // result form.
                Assert.Equal("Ошибка проверки подписи", ui.Captions.Last());
                // A caller that asks for exceptions gets one after the message.
                Assert.ThrowsAny<Exception>(() => new VerifyClass().Verify(conf.CryptoInitString, conf.PKIInitString, "", ui.Win("g.sig"), ref conf.UserStoreAddressList, true, false));
                // One result form and two error messages: the exception-throwing call also shows
                // its message first.
                Assert.Equal(new[] { "Результат проверки подписи", "Ошибка проверки подписи", "Ошибка проверки подписи" }, ui.Captions);
            }
        }
    }
}
