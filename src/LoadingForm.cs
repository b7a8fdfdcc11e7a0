using System.Drawing;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    /// <summary>
    /// The small window that LoadFormHandler shows on its own thread while a wizard is prepared.
    /// </summary>
    public class LoadingForm : Form
    {
        public LoadingForm()
        {
            Label label = new Label();
            label.Text = "Загрузка, пожалуйста, подождите...";
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(label);
            ClientSize = new Size(260, 60);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "КАРМА";
        }
    }
}
