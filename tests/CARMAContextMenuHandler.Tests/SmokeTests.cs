using System;
using System.Windows.Forms;
using Xunit;

namespace CARMAContextMenuHandler.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void MenuAndForms()
        {
            using (Ui ui = new Ui())
            {
                object dict = new Scripting.DictionaryClass();
                new ContextMenuHandler().GetMenuStructure(ref dict);
                Assert.Equal(3, ((Scripting.Dictionary)dict)["NumberOfItems"]);
                DecryptionForm f = new DecryptionForm("a", "", false);
                ProfileSaveForm p = new ProfileSaveForm();
                ui.Handler = form => { Ui.Press(form, DialogResult.No); return true; };
                Console.WriteLine(MessageBox.Show("hello", "cap", MessageBoxButtons.YesNo));
                Assert.Contains("cap", ui.Captions);
            }
        }
    }
}
