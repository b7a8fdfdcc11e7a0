/*
 * Builds a two-level tree of the profiles in one folder and deletes the selected leaf after a
 * yes/no prompt. The constructor leaves the tree empty until FillProfileTree is called. Each fill
 * and each deletion opens a fresh ProfileConfiguration on the folder, so the tree is read again
 * from what the folder holds. After a deletion, any application default that pointed at the
 * deleted profile is reset, and the tree is rebuilt.
 */
using System;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    /// <summary>
    /// Lists the profiles of the profile folder under one node per type and deletes the chosen one
    /// after confirmation. Node i of the tree holds the profiles of type i (0 signature, 1
    /// encryption, 2 decryption).
    /// </summary>
    public class ProfileDeleteForm : Form
    {
        /// <summary>
        /// Folder handed to every ProfileConfiguration this form opens; it is set once, in the
        /// constructor.
        /// </summary>
        private string strProfileFolder;

        public ProfileDeleteForm(string strProfileFolder)
        {
            InitializeComponent();
            // As in the wizards, the loading window closes once this window is up.
            Load += (sender, e) => LoadFormHandler.StopThread();
            this.strProfileFolder = strProfileFolder;
        }

        public void FillProfileTree()
        {
            ProfileConfiguration profileConf = new ProfileConfiguration(strProfileFolder);
            string[] strTypeNames = { "Профили для подписания", "Профили для шифрования", "Профили для расшифровывания" };
            // Cleared first so that a refill after a deletion does not stack a second set of type
            // nodes.
            profileTree.Nodes.Clear();
            for (int iType = 0; iType < strTypeNames.Length; iType++)
            {
                // Type nodes are added in loop order, so the root node at index i holds type i;
                // deleteButton_Click reads the type back from Parent.Index.
                TreeNode typeNode = profileTree.Nodes.Add(strTypeNames[iType]);
                foreach (ProfileConfiguration.ProfileIndex profile in profileConf.GetProfileListByType(iType))
                {
                    typeNode.Nodes.Add(profile.strProfileName);
                }
            }
            profileTree.ExpandAll();
        }

        /// <summary>
        /// Deleting keeps the last index, so the other profiles and the "none" values of the
        /// defaults keep their numbers; a default that was the deleted profile becomes "none".
        /// </summary>
        private void deleteButton_Click(object sender, EventArgs e)
        {
            // Level 0 nodes are the type headings, so only a profile leaf can be deleted; having
            // nothing selected gives the same prompt.
            if (profileTree.SelectedNode == null || profileTree.SelectedNode.Level != 1)
            {
                MessageBox.Show("Выберите профиль для удаления!", "Удаление профиля");
                return;
            }
            string strProfileName = profileTree.SelectedNode.Text;
            int iProfileType = profileTree.SelectedNode.Parent.Index;
            if (MessageBox.Show("Вы действительно хотите удалить профиль \"" + strProfileName + "\"?", "Удаление профиля", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            ProfileConfiguration profileConf = new ProfileConfiguration(strProfileFolder);
            // The profile is read before it is deleted; the default checks below compare against
            // profileConf.iProfileIndex as these calls leave it.
            if (!profileConf.ReadProfile(strProfileName, iProfileType) || !profileConf.DeleteProfile(strProfileName, iProfileType))
            {
                MessageBox.Show("Не удалось удалить профиль!", "Ошибка удаления профиля");
                return;
            }
            ApplicationConfiguration appSettings = new ApplicationConfiguration();
            int iLastProfileIndex = profileConf.GetLastProfileIndex();
            if (appSettings.DefaultSignProfile == profileConf.iProfileIndex)
            {
                // Each kind has its own "none" value: the last index plus 2, 3 or 4. With a last
                // index of 5, a cleared sign default becomes 7.
                appSettings.DefaultSignProfile = iLastProfileIndex + 2;
            }
            if (appSettings.DefaultEncryptProfile == profileConf.iProfileIndex)
            {
                appSettings.DefaultEncryptProfile = iLastProfileIndex + 3;
            }
            if (appSettings.DefaultDecryptProfile == profileConf.iProfileIndex)
            {
                appSettings.DefaultDecryptProfile = iLastProfileIndex + 4;
            }
            if (!appSettings.SaveCurrentConfiguration())
            {
                MessageBox.Show("Не удалось изменить профили по умолчанию в файле конфигурации!", "Ошибка удаления профиля");
            }
            // Runs even when saving the settings failed, since the profile deletion itself
            // succeeded.
            FillProfileTree();
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// closeButton is both the CancelButton and a Cancel DialogResult, so Escape closes the
        /// form too.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.profileTree = new System.Windows.Forms.TreeView();
            this.deleteButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 9);
            this.label1.Name = "label1";
            this.label1.Text = "Выберите профиль для удаления:";
            //
            // profileTree
            //
            this.profileTree.HideSelection = false;
            this.profileTree.Location = new System.Drawing.Point(15, 30);
            this.profileTree.Name = "profileTree";
            this.profileTree.Size = new System.Drawing.Size(310, 250);
            this.profileTree.TabIndex = 0;
            //
            // deleteButton
            //
            this.deleteButton.Location = new System.Drawing.Point(205, 290);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(120, 30);
            this.deleteButton.TabIndex = 1;
            this.deleteButton.Text = "Удалить";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            //
            // closeButton
            //
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(80, 290);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(120, 30);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "Закрыть";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            //
            // ProfileDeleteForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(340, 332);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.profileTree);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProfileDeleteForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Удаление профиля";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TreeView profileTree;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.Button closeButton;
    }
}
