/*
 * Checks what the program returns to the shell extension: the menu dictionary from
 * ContextMenuHandler.GetMenuStructure, parameter metadata from
 * ProfileMetadata.GetParametersOptions, and the default command ids. It also covers COM
 * registration with /RegServer and -unregserver, Program.Main with bad arguments, and saving
 * profiles through ProfileSaveForm. Most tests call Configure first, so command ids begin above
 * profile index 2; without it they begin lower. Entries flattens each dictionary into one string,
 * so a single equality covers keys, their order, nested menus and values. Dialogs are answered by
 * delegates assigned to ui.Handler, and outcomes are read from reread settings and ui.Captions.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Scripting;
using Xunit;

namespace CARMAContextMenuHandler.Tests
{
    /// <summary>
    /// What the shell extension asks of the program (menu, parameter metadata, default command
    /// ids), its registration, its start, and saving a profile.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Saves settings with a profile folder holding a signature and an encryption profile, so
        /// the last profile index is 2 and command ids start at 3.
        /// </summary>
        private static ApplicationConfiguration Configure(Ui ui, bool remote)
        {
            ApplicationConfiguration conf = new ApplicationConfiguration();
            conf.ProfileFolder = Path.Combine(ui.Folder, "profiles");
            conf.EnableRemoteMode = remote;
            conf.SaveCurrentConfiguration();
            // Type 0 is written before type 1, and the type 1 profile is the one the metadata test
            // treats as profile 2, the encryption profile.
            for (int type = 0; type < 2; type++)
            {
                ProfileConfiguration profile = new ProfileConfiguration(conf.ProfileFolder);
                profile.strProfileName = "p" + type;
                profile.iProfileType = type;
                Assert.True(profile.WriteProfile());
            }
            return conf;
        }

        private static Dictionary Menu()
        {
            // GetMenuStructure fills the passed DictionaryClass through the ref object parameter,
            // which is then cast back so its keys can be read.
            object menu = new DictionaryClass();
            new ContextMenuHandler().GetMenuStructure(ref menu);
            return (Dictionary)menu;
        }

        private static string Entries(Dictionary dict)
        {
            // Nested dictionaries recurse inside braces, enum values print as integers, and other
            // values print as text. Keys come out in insertion order, so the string also fixes the
            // menu order.
            return string.Join("|", dict.Keys().Select(k => k + "=" + (dict[k] is Dictionary ? "{" + Entries((Dictionary)dict[k]) + "}" : dict[k] is Enum ? Convert.ToInt32(dict[k]) : dict[k])));
        }

        [Fact]
        public void MenuHoldsCommandIdsAboveTheProfiles()
        {
            using (Ui ui = new Ui())
            {
                Configure(ui, false);
                // With profiles up to index 2, the commands take ids 3 to 10, the settings and
                // delete-profile items take 11 and 12, and the three e-mail variants take 13 to
                // 15.
                Assert.Equal("NumberOfItems=11|Подписать файл=3|Подписать файл и отправить по e-mail=13|Зашифровать файл=4|Зашифровать файл и отправить по e-mail=14|Flag5=MF_SEPARATOR"
                    + "|Проверить подпись=6|Расшифровать файл=5|Flag4=MF_SEPARATOR|КАРМА={NumberOfItems=10|Добавить ЭП к существующей=9|Заверить выбранную ЭП=10|Flag1=MF_SEPARATOR"
                    + "|Подписать и зашифровать файл=7|Подписать и зашифровать файл и отправить по e-mail=15|Расшифровать и проверить подпись=8|Flag2=MF_SEPARATOR"
                    + "|Настройки приложения=11|Удалить профиль=12}|ActiveOnVerbsOnly=True", Entries(Menu()));
            }
        }

        [Fact]
        public void RemoteAndUnconfiguredMenusAreShort()
        {
            using (Ui ui = new Ui())
            {
                // Unconfigured, the ids start at 9, so the settings items take 9 and 10. In remote
                // mode only verification remains at the top, at 6, and the settings items are back
                // at 11 and 12.
                Assert.Equal("NumberOfItems=3|КАРМА={NumberOfItems=2|Настройки приложения=9|Удалить профиль=10}|ActiveOnVerbsOnly=True", Entries(Menu()));
                Configure(ui, true);
                Assert.Equal("NumberOfItems=4|Проверить подпись=6|Flag4=MF_SEPARATOR|КАРМА={NumberOfItems=2|Настройки приложения=11|Удалить профиль=12}|ActiveOnVerbsOnly=True", Entries(Menu()));
            }
        }

        private static string Parameters(int id)
        {
            object dict = new DictionaryClass();
            new ProfileMetadata().GetParametersOptions(id, ref dict);
            return Entries((Dictionary)dict);
        }

        [Fact]
        public void ParameterMetadataFollowsCommandOrProfileType()
        {
            using (Ui ui = new Ui())
            {
                Configure(ui, false);
                // Both signing commands, 3 and its e-mail variant 13, expect a required input
                // document and an optional signature output.
                string sign = "Parameter1={FileType=Document|InOut=In}|Parameter2={FileType=Sign|InOut=Out|Optional=}";
                Assert.Equal(sign, Parameters(3));
                Assert.Equal(sign, Parameters(13));
                // Command 9 takes an optional document and a signature that is both input and
                // output; command 8 takes one optional input that may be encrypted or signed.
                Assert.Equal("Parameter1={FileType=Document|InOut=In|Optional=}|Parameter2={FileType=Sign|InOut=In, Out}", Parameters(9));
                Assert.Equal("Parameter1={FileType=Encrypt, Sign|InOut=In|Optional=}", Parameters(8));
                // Profile 2 is the encryption profile; 40 is neither a command nor a profile.
                Assert.Equal("Parameter1={FileType=Document|InOut=In}|Parameter2={FileType=Encrypt|InOut=Out|Optional=}", Parameters(2));
                // An id that is neither a command nor a profile, and the settings command 11, both
                // yield an empty dictionary.
                Assert.Equal("", Parameters(40));
                Assert.Equal("", Parameters(11));
            }
        }

        [Fact]
        public void DefaultCommandsFollowTheProfilesOrOpenTheSettings()
        {
            using (Ui ui = new Ui())
            {
                ContextMenuHandler handler = new ContextMenuHandler();
                // Before Configure there are no profiles, so the defaults fall back to 9, the
                // settings id in the short menu.
                Assert.Equal(9u, handler.GetDefaultSignCommand());
                Assert.Equal(9u, handler.GetDefaultDecryptAndVerifyCommand());
                Configure(ui, false);
                // After Configure each default equals its menu command id, from 3 for sign to 10
                // for co-sign.
                Assert.Equal(new uint[] { 3, 4, 5, 6, 7, 8, 9, 10 }, new[] { handler.GetDefaultSignCommand(), handler.GetDefaultEncryptCommand(), handler.GetDefaultDecryptCommand(),
                    handler.GetDefaultVerifyCommand(), handler.GetDefaultSignAndEncryptCommand(), handler.GetDefaultDecryptAndVerifyCommand(), handler.GetDefaultAddSignCommand(), handler.GetDefaultCoSignCommand() });
            }
        }

        /// <summary>
        /// Starts the program as the installer would, and waits for it to end.
        /// </summary>
        public static void Run(string exe, string arguments)
        {
            // Runs the exe under mono with its path quoted and without the shell; the test fails
            // if the process has not exited within 60 seconds.
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false }))
            {
                Assert.True(process.WaitForExit(60000));
            }
        }

        [Fact]
        public void RegServerThenUnregServer()
        {
            using (Ui ui = new Ui())
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CARMAContextMenuHandler.exe");
                Run(exe, "/RegServer");
                // Registration must record the exe's own path, which GetStartPath reads back.
                Assert.Equal(exe, Program.GetStartPath());
                Assert.NotNull(Registry.ClassesRoot.OpenSubKey("EOSExtension\\CARMAContextMenuHandler.ContextMenuHandler"));
                Assert.Equal("{C16D3D53-BA37-4e2d-9DA2-55A9DEC71749}", Registry.ClassesRoot.OpenSubKey("CARMAContextMenuHandler.ProfileMetadata\\CLSID").GetValue(""));
                // Unregistering runs in-process with a lowercase switch and must remove both
                // ProgIDs, the extension key and both CLSID keys.
                Program.Main(new[] { "-unregserver" });
                Assert.Null(Registry.ClassesRoot.OpenSubKey("EOSExtension\\CARMAContextMenuHandler.ContextMenuHandler"));
                Assert.Null(Registry.ClassesRoot.OpenSubKey("CARMAContextMenuHandler.ContextMenuHandler"));
                Assert.Null(Registry.ClassesRoot.OpenSubKey("CLSID\\{42C079D1-AFEB-47a7-817D-F79BAF64FDB9}"));
                Assert.Null(Registry.ClassesRoot.OpenSubKey("CLSID\\{C16D3D53-BA37-4e2d-9DA2-55A9DEC71749}"));
                Assert.Empty(ui.Captions);
            }
        }

        [Fact]
        public void WrongStartsEndWithAMessageAndNoWindow()
        {
            using (Ui ui = new Ui())
            {
                // Every box is answered OK. With no arguments, or with a method id but no
                // profiles, Main shows nothing; after Configure, a non-numeric id and an unknown
                // id each give their own error caption, in that order.
                ui.Handler = form => { Ui.Press(form, DialogResult.OK); return true; };
                Program.Main(new string[0]);
                Program.Main(new[] { "/MethodId:3" });
                Assert.Empty(ui.Captions);
                Configure(ui, false);
                Program.Main(new[] { "/MethodId:abc" });
                Program.Main(new[] { "/MethodId:99" });
                Assert.Equal(new[] { "Неверный индикатор метода", "Неверный идентификатор метода" }, ui.Captions);
                // The loading-form thread must have finished within five seconds of the last Main
                // call.
                Assert.True(LoadFormHandler.loadingFormThread.Join(5000));
            }
        }

        /// <summary>
        /// Saves a new decryption profile through ProfileSaveForm, first with an empty name, and
        /// answers the question about the default profile.
        /// </summary>
        private static void SaveDecryptionProfile(Ui ui, ApplicationConfiguration conf, DialogResult makeDefault)
        {
            ProfileConfiguration profile = new ProfileConfiguration(conf.ProfileFolder);
            profile.iProfileType = 2;
            ProfileSaveForm form = new ProfileSaveForm();
            form.AttachProfileParameters(profile);
            // The name starts as a single space, so the first Save raises the save error; the
            // handler then switches to a real name for the second press.
            string name = " ";
            ui.Handler = f =>
            {
                if (f is ProfileSaveForm)
                {
                    Ui.Find(f, "textBox1").Text = name;
                    name = "расшифровка";
                    ((Button)Ui.Find(f, "button1")).PerformClick();
                    return false;
                }
                // Error boxes get OK, and the question about the default profile gets makeDefault.
                Ui.Press(f, f.Text == "Ошибка сохранения профиля" ? DialogResult.OK : makeDefault);
                return true;
            };
            form.ShowDialog();
            // The opening caption contains two spaces, which tells it apart from the final one;
            // the save error comes between them.
            Assert.Equal(new[] { "Сохранение  профиля", "Ошибка сохранения профиля", "Сохранение профиля" }, ui.Captions);
        }

        [Fact]
        public void ProfileSaveFormSavesANewProfileAndOffersItAsDefault()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Configure(ui, false);
                // The decrypt default starts at 6, with profiles up to index 2. Answering Yes
                // makes the new profile, index 3, the default.
                conf.DefaultDecryptProfile = 2 + 4;
                conf.SaveCurrentConfiguration();
                SaveDecryptionProfile(ui, conf, DialogResult.Yes);
                ProfileConfiguration saved = new ProfileConfiguration(conf.ProfileFolder);
                // The new profile is found by name and type 2 and got index 3, one past the two
                // profiles Configure wrote.
                Assert.True(saved.ReadProfile("расшифровка", 2));
                Assert.Equal(3, saved.iProfileIndex);
                Assert.Equal(3, new ApplicationConfiguration().DefaultDecryptProfile);
            }
        }

        [Fact]
        public void ProfileSaveFormStaysOpenWhenTheProfileIsNotWritten()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = new ApplicationConfiguration();
                conf.ProfileFolder = Path.Combine(ui.Folder, "profiles");
                // The default must still be 4 after the failed write, which shows that a failing
                // save leaves the settings untouched.
                conf.DefaultDecryptProfile = 4;
                conf.SaveCurrentConfiguration();
                // profiles.xml is a folder, so no profile can be written.
                Directory.CreateDirectory(Path.Combine(conf.ProfileFolder, "profiles.xml"));
                ProfileConfiguration profile = new ProfileConfiguration(conf.ProfileFolder);
                profile.iProfileType = 2;
                ProfileSaveForm form = new ProfileSaveForm();
                form.AttachProfileParameters(profile);
                bool saved = false;
                ui.Handler = f =>
                {
                    if (f is ProfileSaveForm)
                    {
                        Ui.Find(f, "textBox1").Text = "расшифровка";
                        ((Button)Ui.Find(f, saved ? "button2" : "button1")).PerformClick();
                        saved = true;
                        return false;
                    }
                    Ui.Press(f, DialogResult.Yes);
                    return true;
                };
                form.ShowDialog();
                Assert.Equal(new[] { "Сохранение  профиля", "Ошибка сохранения профиля", "Отмена сохранения профиля" }, ui.Captions);
                Assert.Equal(4, new ApplicationConfiguration().DefaultDecryptProfile);
            }
        }

        [Fact]
        public void ProfileSaveFormShiftsTheNoDefaultNumbers()
        {
            using (Ui ui = new Ui())
            {
                ApplicationConfiguration conf = Configure(ui, false);
                // The last profile index is 2. The defaults 4 and 6 lie above it, while 2 names a
                // real profile.
                conf.DefaultSignProfile = 2 + 2;
                conf.DefaultEncryptProfile = 2;
                conf.DefaultDecryptProfile = 2 + 4;
                conf.SaveCurrentConfiguration();
                SaveDecryptionProfile(ui, conf, DialogResult.No);
                conf = new ApplicationConfiguration();
                // Adding profile 3 moves the values above the old last index up by one (4 to 5, 6
                // to 7), while 2 stays as it was.
                Assert.Equal(new[] { 5, 2, 7 }, new[] { conf.DefaultSignProfile, conf.DefaultEncryptProfile, conf.DefaultDecryptProfile });
            }
        }
    }
}
