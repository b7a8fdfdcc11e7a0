/*
 * Runs the mailing operations through Program.Main and checks the messages that end up in the test
 * folder's outbox. The plain /EmailFiles tests read the outbox as soon as Main returns. The sign,
 * encrypt and sign-encrypt tests first register the executable with /RegServer in Setup and then
 * poll with Mailed, because there the message is written by another run of the program. Each
 * expected message gives subject, a dialog flag, each attachment's path and name, then the body,
 * so the assertions also fix the attachment order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CARMAContextMenuHandler.Tests
{
    public class MailTests
    {
        /// <summary>
        /// The executable in the test output folder, run by Setup with /RegServer.
        /// </summary>
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CARMAContextMenuHandler.exe");

        // The test host runs shadow copies of the assemblies, and Mono looks for the mail client
        // stand-in beside the copy of the program.
        static MailTests()
        {
            // typeof(Program).Assembly.Location is where the loaded copy lives, which can differ
            // from BaseDirectory; the library is copied there once, and an existing copy is left
            // alone.
            string copy = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "libMAPI32.DLL.so");
            if (!File.Exists(copy))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libMAPI32.DLL.so"), copy);
            }
        }

        // The messages that the mail client stand-in has written into the test's outbox.
        private static string[] Outbox(Ui ui)
        {
            string folder = Path.Combine(ui.Folder, "outbox");
            // Files are sorted by path so several messages compare in a fixed order; a missing
            // outbox folder gives an empty array, which the tests treat as nothing mailed.
            return Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).Select(File.ReadAllText).ToArray() : new string[0];
        }

        [Fact]
        public void EmailFilesMailsBothFiles()
        {
            using (Ui ui = new Ui())
            {
                File.WriteAllText(Path.Combine(ui.Folder, "a.txt"), "a");
                File.WriteAllText(Path.Combine(ui.Folder, "a.txt.sig"), "s");
                Program.Main(new[] { "/EmailFiles", "/FileName:" + ui.Win("a.txt"), "/FileName2:" + ui.Win("a.txt.sig") });
                // Subject and body list both names in FileName, FileName2 order, the body
                // separated by CR LF, and each attachment keeps its full path.
                Assert.Equal(new[] { "Subject: Отправка: a.txt; a.txt.sig\nDialog: yes\n"
                    + "Attachment: " + ui.Win("a.txt") + "\nName: a.txt\n"
                    + "Attachment: " + ui.Win("a.txt.sig") + "\nName: a.txt.sig\n"
                    + "\nОтправка:\r\na.txt\r\na.txt.sig\n" }, Outbox(ui));
                Assert.Empty(ui.Captions);
            }
        }

        [Fact]
        public void EmailFilesWithoutFileMailsNoAttachment()
        {
            using (Ui ui = new Ui())
            {
                Program.Main(new[] { "/EmailFiles" });
                // Without /FileName the subject and body still appear, with no name and no
                // Attachment entries.
                Assert.Equal(new[] { "Subject: Отправка: \nDialog: yes\n\nОтправка:\r\n\n" }, Outbox(ui));
            }
        }

        [Fact]
        public void MissingAttachmentIsReportedAndNotMailed()
        {
            using (Ui ui = new Ui())
            {
                // OK answers the error box; the asserts then expect it to be the only caption and
                // no message at all.
                ui.Handler = form => { Ui.Press(form, DialogResult.OK); return true; };
                Program.Main(new[] { "/EmailFiles", "/FileName:" + ui.Win("gone.txt") });
                Assert.Equal(new[] { "Ошибка отправки по электронной почте" }, ui.Captions);
                Assert.Empty(Outbox(ui));
            }
        }

        // Waits for the run of the program that the operation starts to mail its result. The
        // stand-in creates the message file before it writes it, so an empty file is waited on.
        private static string[] Mailed(Ui ui)
        {
            // Polls up to 300 times at 100 ms, about 30 seconds, until some message has text; on
            // timeout it returns whatever is there, so the equality assert reports the failure.
            for (int i = 0; i < 300 && !Outbox(ui).Any(message => message != ""); i++)
            {
                Thread.Sleep(100);
            }
            return Outbox(ui);
        }

        // Settings with the test's certificate stores, results beside the source, a document, and
        // the program registered by its own /RegServer, so that it can start itself to mail.
        private static void Setup(Ui ui)
        {
            ApplicationConfiguration conf = Stores.Configure(ui);
            // Results beside the source, so the signature and container land next to a.txt, which
            // matches the attachment paths asserted.
            conf.ResultFolderMode = ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder;
            conf.SaveCurrentConfiguration();
            File.WriteAllText(Path.Combine(ui.Folder, "a.txt"), "text");
            // Registration has to happen before Main, since the mail in these tests comes from a
            // run the program starts itself.
            ProgramTests.Run(Exe, "/RegServer");
        }

        private static void Pick(Form form, string tree, string certificate)
        {
            TreeView view = (TreeView)Ui.Find(form, tree);
            // Only the children of the first root are searched, unlike the recursive Pick in
            // CryptoTests; First throws if the certificate is not there.
            view.SelectedNode = view.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == certificate);
        }

        private static void Click(Form form, params string[] buttons)
        {
            foreach (string button in buttons)
            {
                ((Button)Ui.Find(form, button)).PerformClick();
            }
        }

        // Drives the operation's wizard, declines to save a profile and accepts the other messages.
        private static Func<Form, bool> Wizard(string caption, Action<Form> drive)
        {
            return form =>
            {
                if (form.Text == caption)
                {
                    drive(form);
                }
                else
                {
                    // Only the profile-saving box is refused; every other form gets OK, such as
                    // the success box that EncryptEmailMailsTheContainer expects.
                    Ui.Press(form, form.Text == "Сохранение профиля" ? DialogResult.No : DialogResult.OK);
                }
                return true;
            };
        }

        [Fact]
        public void SignEmailMailsTheDocumentAndItsDetachedSignature()
        {
            using (Ui ui = new Ui())
            {
                Setup(ui);
                ui.Handler = Wizard("Мастер создания электронной подписи", form =>
                {
                    Pick(form, "userCertificatesTree", Stores.Alice);
                    // On the signature wizard the three buttons are clicked in order; the detached
                    // signature a.txt.sig is then mailed together with the document.
                    Click(form, "button7", "button15", "button17");
                });
                Program.Main(new[] { "/MethodName:SignEmail", "/FileName:" + ui.Win("a.txt") });
                Assert.Equal(new[] { "Subject: Отправка: a.txt; a.txt.sig\nDialog: yes\n"
                    + "Attachment: " + ui.Win("a.txt") + "\nName: a.txt\n"
                    + "Attachment: " + ui.Win("a.txt.sig") + "\nName: a.txt.sig\n"
                    + "\nОтправка:\r\na.txt\r\na.txt.sig\n" }, Mailed(ui));
            }
        }

        [Fact]
        public void EncryptEmailMailsTheContainer()
        {
            using (Ui ui = new Ui())
            {
                Setup(ui);
                ui.Handler = Wizard("Мастер шифрования файлов", form =>
                {
                    Pick(form, "userCertificatesTree", Stores.Alice);
                    Click(form, "button7", "button15");
                    Pick(form, "recepientCertificatesTree", Stores.Bob);
                    Click(form, "button8", "button12", "button17");
                });
                Program.Main(new[] { "/MethodName:EncryptEmail", "/FileName:" + ui.Win("a.txt") });
                Assert.Equal(new[] { "Subject: Отправка: a.txt.enc\nDialog: yes\nAttachment: " + ui.Win("a.txt.enc")
                    + "\nName: a.txt.enc\n\nОтправка:\r\na.txt.enc\n" }, Mailed(ui));
                // The captions in order: the wizard, the success box and the declined
                // profile-saving box.
                Assert.Equal(new[] { "Мастер шифрования файлов", "Успешное завершение операции", "Сохранение профиля" }, ui.Captions);
            }
        }

        [Fact]
        public void SignEncryptEmailMailsTheContainer()
        {
            using (Ui ui = new Ui())
            {
                Setup(ui);
                // Default profiles: Alice signs, and encrypts for Bob; both wizards run silently.
                ApplicationConfiguration conf = new ApplicationConfiguration();
                ProfileConfiguration profile = new ProfileConfiguration(conf.ProfileFolder);
                profile.strProfileName = "mail";
                profile.signatureParams.strUserCert = Stores.Alice;
                profile.encryptionParams.strUserCert = Stores.Alice;
                profile.encryptionParams.strRecepientCertificatesList = new List<string> { Stores.Bob };
                // The same object is written twice, as type 0 and as type 1, which gives the
                // indexes 1 and 2 set as defaults below.
                for (profile.iProfileType = 0; profile.iProfileType < 2; profile.iProfileType++)
                {
                    Assert.True(profile.WriteProfile());
                }
                conf.DefaultSignProfile = 1;
                conf.DefaultEncryptProfile = 2;
                conf.SaveCurrentConfiguration();
                Program.Main(new[] { "/MethodName:SignEncryptEmail", "/FileName:" + ui.Win("a.txt") });
                Assert.Equal(new[] { "Subject: Отправка: a.txt.sig.enc\nDialog: yes\nAttachment: " + ui.Win("a.txt.sig.enc")
                    + "\nName: a.txt.sig.enc\n\nОтправка:\r\na.txt.sig.enc\n" }, Mailed(ui));
                // No captions at all: both wizards ran from the defaults without showing a form,
                // and the mail came from the other run.
                Assert.Empty(ui.Captions);
            }
        }
    }
}
