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
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CARMAContextMenuHandler.exe");

        // The test host runs shadow copies of the assemblies, and Mono looks for the mail client
        // stand-in beside the copy of the program.
        static MailTests()
        {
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
    }
}
