/*
 * Fills a list from the verification reply and lets the user act on the chosen row. The
 * constructor parses the reply, keeps one row per usable line and preselects the first row. The
 * action buttons only raise events, so the caller must subscribe to them before the form is shown.
 * Their enabled state is decided once, at Load, by asking the CanDo handlers. In selection mode
 * the dialog closes with OK through selectButton, and with Cancel through closeButton or Esc.
 */
using System;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    /// <summary>
    /// Shows the reply of the crypto component's Verify: one row a signature or countersignature.
    /// The actions are raised as events that VerifyClass handles; in selection mode the user picks
    /// one row, whose index the component reported, for iSelectedSignatureIndex.
    /// </summary>
    public class SignatureVerificationResultForm : Form
    {
        /// <summary>
        /// Receives the certificate column text of the selected row.
        /// </summary>
        public event Action<string> ShowCert2;
        /// <summary>
        /// Queried only once, at Load; with no subscriber the button stays disabled.
        /// </summary>
        public event Func<bool> CanDoShowCert2;
        public event Action ShowSign;
        public event Func<bool> CanDoShowSign;
        public event Action<string> ExtractFileFromSignature;

        /// <summary>
        /// Stays -1 until a row is chosen with selectButton.
        /// </summary>
        public int iSelectedSignatureIndex = -1;
        private bool bIsAttachedSignature;
        /// <summary>
        /// Passed unchanged to ExtractFileFromSignature.
        /// </summary>
        private string strUri;

        public SignatureVerificationResultForm(string strTitle, string strVerifyResult, bool bIsAttachedSignature, bool bNeedsSignSelection, string strUri)
        {
            InitializeComponent();
            this.Text = strTitle;
            this.bIsAttachedSignature = bIsAttachedSignature;
            this.strUri = strUri;
            selectButton.Visible = bNeedsSignSelection;
            // selectButton is hidden outside selection mode, so selectButton_Click can only run in
            // it.
            closeButton.Text = bNeedsSignSelection ? "Отмена" : "Закрыть";
            // After the first line, each line is: index, level (0 a signature, 1 and deeper its
            // countersignatures), certificate id, signing time, and VALID, INVALID or NEED with
            // the reason.
            foreach (string strLine in strVerifyResult.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Lines with fewer than five tab-separated fields, such as lines with no tab, are
                // skipped.
                string[] fields = strLine.Split('\t');
                if (fields.Length < 5)
                    continue;
                // Convert.ToInt32 throws FormatException on a non-numeric field, which aborts
                // construction of the form.
                int iLevel = Convert.ToInt32(fields[1]);
                string strStatus = fields[4];
                // For example, "INVALID bad digest" becomes "Недействительна: bad digest". Any
                // status other than VALID or INVALID… has its first four characters cut off as the
                // NEED prefix.
                if (strStatus == "VALID")
                    strStatus = "Действительна";
                else if (strStatus.StartsWith("INVALID"))
                    strStatus = "Недействительна:" + strStatus.Substring("INVALID".Length);
                else
                    strStatus = "Не проверена:" + strStatus.Substring("NEED".Length);
                // Indentation grows four spaces per level, so a level-2 countersignature gets
                // eight spaces before its label.
                ListViewItem item = new ListViewItem(new string[] { new string(' ', 4 * iLevel) + (iLevel == 0 ? "ЭП" : "Заверяющая ЭП"), fields[2], fields[3], strStatus });
                // The reported index is kept here rather than the row position, because skipped
                // lines make the two differ.
                item.Tag = Convert.ToInt32(fields[0]);
                signatureListView.Items.Add(item);
            }
            // Preselecting the first row lets Show certificate and Select work without a click.
            if (signatureListView.Items.Count > 0)
                signatureListView.Items[0].Selected = true;
        }

        private void SignatureVerificationResultForm_Load(object sender, EventArgs e)
        {
            showCertButton.Enabled = CanDoShowCert2 != null && CanDoShowCert2();
            showSignButton.Enabled = CanDoShowSign != null && CanDoShowSign();
            // Only an attached signature holds the document.
            extractFileButton.Enabled = bIsAttachedSignature;
        }

        private void showCertButton_Click(object sender, EventArgs e)
        {
            // SubItems[1] is the certificate column.
            if (signatureListView.SelectedItems.Count != 0 && ShowCert2 != null)
                ShowCert2(signatureListView.SelectedItems[0].SubItems[1].Text);
        }

        private void showSignButton_Click(object sender, EventArgs e)
        {
            if (ShowSign != null)
                ShowSign();
        }

        private void extractFileButton_Click(object sender, EventArgs e)
        {
            if (ExtractFileFromSignature != null)
                ExtractFileFromSignature(strUri);
        }

        private void selectButton_Click(object sender, EventArgs e)
        {
            if (signatureListView.SelectedItems.Count == 0)
            {
                MessageBox.Show("Выберите ЭП в списке!", "Выбор ЭП");
                return;
            }
            // Setting DialogResult closes the modal dialog; closeButton returns Cancel and leaves
            // the index at -1.
            iSelectedSignatureIndex = (int)signatureListView.SelectedItems[0].Tag;
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.signatureListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.showCertButton = new System.Windows.Forms.Button();
            this.showSignButton = new System.Windows.Forms.Button();
            this.extractFileButton = new System.Windows.Forms.Button();
            this.selectButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // signatureListView
            //
            this.signatureListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.signatureListView.FullRowSelect = true;
            this.signatureListView.HideSelection = false;
            this.signatureListView.Location = new System.Drawing.Point(12, 12);
            this.signatureListView.MultiSelect = false;
            this.signatureListView.Name = "signatureListView";
            this.signatureListView.Size = new System.Drawing.Size(760, 200);
            this.signatureListView.TabIndex = 0;
            this.signatureListView.View = System.Windows.Forms.View.Details;
            this.columnHeader1.Text = "Подпись";
            this.columnHeader1.Width = 130;
            this.columnHeader2.Text = "Сертификат";
            this.columnHeader2.Width = 130;
            this.columnHeader3.Text = "Время подписания";
            this.columnHeader3.Width = 130;
            this.columnHeader4.Text = "Результат проверки";
            this.columnHeader4.Width = 365;
            //
            // showCertButton
            //
            this.showCertButton.Location = new System.Drawing.Point(12, 222);
            this.showCertButton.Name = "showCertButton";
            this.showCertButton.Size = new System.Drawing.Size(140, 30);
            this.showCertButton.TabIndex = 1;
            this.showCertButton.Text = "Показать сертификат";
            this.showCertButton.UseVisualStyleBackColor = true;
            this.showCertButton.Click += new System.EventHandler(this.showCertButton_Click);
            //
            // showSignButton
            //
            this.showSignButton.Location = new System.Drawing.Point(158, 222);
            this.showSignButton.Name = "showSignButton";
            this.showSignButton.Size = new System.Drawing.Size(120, 30);
            this.showSignButton.TabIndex = 2;
            this.showSignButton.Text = "Показать ЭП";
            this.showSignButton.UseVisualStyleBackColor = true;
            this.showSignButton.Click += new System.EventHandler(this.showSignButton_Click);
            //
            // extractFileButton
            //
            this.extractFileButton.Location = new System.Drawing.Point(284, 222);
            this.extractFileButton.Name = "extractFileButton";
            this.extractFileButton.Size = new System.Drawing.Size(120, 30);
            this.extractFileButton.TabIndex = 3;
            this.extractFileButton.Text = "Извлечь файл";
            this.extractFileButton.UseVisualStyleBackColor = true;
            this.extractFileButton.Click += new System.EventHandler(this.extractFileButton_Click);
            //
            // selectButton
            //
            this.selectButton.Location = new System.Drawing.Point(526, 222);
            this.selectButton.Name = "selectButton";
            this.selectButton.Size = new System.Drawing.Size(120, 30);
            this.selectButton.TabIndex = 4;
            this.selectButton.Text = "Выбрать";
            this.selectButton.UseVisualStyleBackColor = true;
            this.selectButton.Click += new System.EventHandler(this.selectButton_Click);
            //
            // closeButton
            //
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(652, 222);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(120, 30);
            this.closeButton.TabIndex = 5;
            this.closeButton.UseVisualStyleBackColor = true;
            //
            // SignatureVerificationResultForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(784, 264);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.selectButton);
            this.Controls.Add(this.extractFileButton);
            this.Controls.Add(this.showSignButton);
            this.Controls.Add(this.showCertButton);
            this.Controls.Add(this.signatureListView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SignatureVerificationResultForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.SignatureVerificationResultForm_Load);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView signatureListView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.Button showCertButton;
        private System.Windows.Forms.Button showSignButton;
        private System.Windows.Forms.Button extractFileButton;
        private System.Windows.Forms.Button selectButton;
        private System.Windows.Forms.Button closeButton;
    }
}
