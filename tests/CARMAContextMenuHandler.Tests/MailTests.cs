using System;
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
        // The program as built, beside the mail client stand-in; the test host runs shadow copies
        // of the assemblies, and Mono looks for the stand-in beside the copy of the program.
        private static readonly string Exe = new Uri(typeof(Program).Assembly.CodeBase).LocalPath;

        static MailTests()
        {
            string copy = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "libMAPI32.DLL.so");
            if (!File.Exists(copy))
            {
                File.Copy(Path.Combine(Path.GetDirectoryName(Exe), "libMAPI32.DLL.so"), copy);
            }
        }

        // The messages that the mail client stand-in has written into the test's outbox.
        private static string[] Outbox(Ui ui)
        {
            string folder = Path.Combine(ui.Folder, "outbox");
            return Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).Select(File.ReadAllText).ToArray() : new string[0];
        }

        // Registers the program as its installer does, by running it with /RegServer.
        private static void Register()
        {
            using (Process process = Process.Start(Exe, "/RegServer"))
            {
                process.WaitForExit();
            }
        }

        [Fact]
        public void EmailFilesMailsBothFiles()
        {
            using (Ui ui = new Ui())
            {
                File.WriteAllText(Path.Combine(ui.Folder, "a.txt"), "a");
                File.WriteAllText(Path.Combine(ui.Folder, "a.txt.sig"), "s");
                Program.Main(new[] { "/EmailFiles", "/FileName:" + ui.Win("a.txt"), "/FileName2:" + ui.Win("a.txt.sig") });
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
                Assert.Equal(new[] { "Subject: Отправка: \nDialog: yes\n\nОтправка:\r\n\n" }, Outbox(ui));
            }
        }

        [Fact]
        public void MissingAttachmentIsReportedAndNotMailed()
        {
            using (Ui ui = new Ui())
            {
                ui.Handler = form => { Ui.Press(form, DialogResult.OK); return true; };
                Program.Main(new[] { "/EmailFiles", "/FileName:" + ui.Win("gone.txt") });
                Assert.Equal(new[] { "Ошибка отправки по электронной почте" }, ui.Captions);
                Assert.Empty(Outbox(ui));
            }
        }

        [Fact]
        public void RegServerRecordsTheStartPath()
        {
            using (Ui ui = new Ui())
            {
                Register();
                Assert.Equal(Exe, Program.GetStartPath());
                Assert.Empty(ui.Captions);
            }
        }
    }
}
