/*
 * Lets the user edit two store collections shown as trees and save them to the configuration. The
 * caller may replace localConfiguration and must then call InitializeForm, which creates the tree
 * handler, initialises the PKI object and fills both trees. The add, remove and refresh buttons
 * find their tree through Tag and hand the work to PKITreeHandler. Saving first writes both trees
 * into the address lists, then saves the configuration, then closes with OK.
 */
using System;
using System.Windows.Forms;
using EOSPKILib;


namespace CARMAContextMenuHandler
{
	/// <summary>
	/// Edits the collections of the user's stores and of the recipients' stores; "Сохранить"
	/// writes both into localConfiguration and saves it. Each tree keeps its stores at level 0.
	/// </summary>
	public class StoreConfigurationForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Public so the caller can supply or read the configuration; its address lists are passed
		/// by ref so the handler can replace them.
		/// </summary>
		public ApplicationConfiguration	localConfiguration				=	new ApplicationConfiguration();
		private PKIClass				EosPKI							=	new PKIClass();
		/// <summary>
		/// Null until InitializeForm runs, and every button handler uses it.
		/// </summary>
		private PKITreeHandler			storeTreeHandler				=	null;

		private Label					label1;
		private Label					label2;
		private TreeView				userStoresTree;
		private TreeView				encryptStoresTree;
		private Button					addUserStoreButton;
		private Button					removeUserStoreButton;
		private Button					refreshUserStoresButton;
		private Button					addEncryptStoreButton;
		private Button					removeEncryptStoreButton;
		private Button					refreshEncryptStoresButton;
		private Button					saveButton;
		private Button					cancelButton;

		public StoreConfigurationForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fills both trees from the saved lists. bIsAtFirst is not changed here.
		/// </summary>
		public void InitializeForm(ref bool bIsAtFirst)
		{
			// Created before Init, so it exists even when Init fails and the trees stay empty.
			storeTreeHandler								=	new PKITreeHandler(EosPKI);

			try
			{
				EosPKI.Init(localConfiguration.PKIInitString);
			}
			catch(System.Runtime.InteropServices.COMException exc)
			{
				MessageBox.Show("Не удалось инициализировать EosPKI! Сообщение об ошибке: " + exc.Message, "Ошибка инициализации компонент");
				return;
			}

			storeTreeHandler.FillCertStoresAndCertsTree(ref userStoresTree, localConfiguration.EnableRemoteMode, ref localConfiguration.UserStoreAddressList);
			storeTreeHandler.FillCertStoresAndCertsTree(ref encryptStoresTree, localConfiguration.EnableRemoteMode, ref localConfiguration.EncryptStoreAddressList);
		}

		// Each button's Tag is the tree it works on.
		private void addStoreButton_Click(object sender, System.EventArgs e)
		{
			TreeView	storeTree			=	(TreeView)((Button)sender).Tag;
			bool		bStoreWasSelected	=	false;
			// The selection flag it returns is not used here.
			storeTreeHandler.AddStoreToCollection(ref bStoreWasSelected, ref storeTree, localConfiguration.PKIInitString, this);
		}

		private void removeStoreButton_Click(object sender, System.EventArgs e)
		{
			TreeView	storeTree			=	(TreeView)((Button)sender).Tag;
			storeTreeHandler.RemoveSelectedStoreNodeFromTree(ref storeTree);
		}

		private void refreshStoresButton_Click(object sender, System.EventArgs e)
		{
			TreeView	storeTree			=	(TreeView)((Button)sender).Tag;
			storeTreeHandler.RefreshCertStoresAndCertsTree(ref storeTree, localConfiguration.EnableRemoteMode);
		}

		private void saveButton_Click(object sender, System.EventArgs e)
		{
			bool		bStoreWasSelected				=	false;
			bool		bStoreConfigurationWasChanged	=	false;

			// An empty collection is refused with a message, and the form stays open.
			if(!storeTreeHandler.StoreSelectionPageLeft(ref localConfiguration.UserStoreAddressList, ref userStoresTree, localConfiguration.EnableRemoteMode, ref bStoreWasSelected, ref bStoreConfigurationWasChanged)
				|| !storeTreeHandler.StoreSelectionPageLeft(ref localConfiguration.EncryptStoreAddressList, ref encryptStoresTree, localConfiguration.EnableRemoteMode, ref bStoreWasSelected, ref bStoreConfigurationWasChanged))
			{
				// Because || short-circuits, the recipients' list is not processed when the user
				// list is refused.
				return;
			}

			// Saving happens only after both lists have been written back; on failure the form
			// stays open.
			if(!localConfiguration.SaveCurrentConfiguration())
			{
				MessageBox.Show("Не удалось сохранить настройки хранилищ сертификатов!", "Ошибка сохранения настроек");
				return;
			}

			this.DialogResult								=	DialogResult.OK;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// AcceptButton makes Enter save, and CancelButton makes Esc close with Cancel without
		/// saving.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.userStoresTree = new System.Windows.Forms.TreeView();
			this.encryptStoresTree = new System.Windows.Forms.TreeView();
			this.addUserStoreButton = new System.Windows.Forms.Button();
			this.removeUserStoreButton = new System.Windows.Forms.Button();
			this.refreshUserStoresButton = new System.Windows.Forms.Button();
			this.addEncryptStoreButton = new System.Windows.Forms.Button();
			this.removeEncryptStoreButton = new System.Windows.Forms.Button();
			this.refreshEncryptStoresButton = new System.Windows.Forms.Button();
			this.saveButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(14, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(216, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Хранилища сертификатов пользователя:";
			// 
			// userStoresTree
			// 
			this.userStoresTree.HideSelection = false;
			this.userStoresTree.Location = new System.Drawing.Point(17, 35);
			this.userStoresTree.Name = "userStoresTree";
			this.userStoresTree.Size = new System.Drawing.Size(270, 290);
			this.userStoresTree.TabIndex = 1;
			// 
			// addUserStoreButton
			// 
			this.addUserStoreButton.Location = new System.Drawing.Point(17, 331);
			this.addUserStoreButton.Name = "addUserStoreButton";
			this.addUserStoreButton.Size = new System.Drawing.Size(86, 23);
			this.addUserStoreButton.TabIndex = 2;
			this.addUserStoreButton.Tag = this.userStoresTree;
			this.addUserStoreButton.Text = "Добавить...";
			this.addUserStoreButton.UseVisualStyleBackColor = true;
			this.addUserStoreButton.Click += new System.EventHandler(this.addStoreButton_Click);
			// 
			// removeUserStoreButton
			// 
			this.removeUserStoreButton.Location = new System.Drawing.Point(109, 331);
			this.removeUserStoreButton.Name = "removeUserStoreButton";
			this.removeUserStoreButton.Size = new System.Drawing.Size(86, 23);
			this.removeUserStoreButton.TabIndex = 3;
			this.removeUserStoreButton.Tag = this.userStoresTree;
			this.removeUserStoreButton.Text = "Удалить";
			this.removeUserStoreButton.UseVisualStyleBackColor = true;
			this.removeUserStoreButton.Click += new System.EventHandler(this.removeStoreButton_Click);
			// 
			// refreshUserStoresButton
			// 
			this.refreshUserStoresButton.Location = new System.Drawing.Point(201, 331);
			this.refreshUserStoresButton.Name = "refreshUserStoresButton";
			this.refreshUserStoresButton.Size = new System.Drawing.Size(86, 23);
			this.refreshUserStoresButton.TabIndex = 4;
			this.refreshUserStoresButton.Tag = this.userStoresTree;
			this.refreshUserStoresButton.Text = "Обновить";
			this.refreshUserStoresButton.UseVisualStyleBackColor = true;
			this.refreshUserStoresButton.Click += new System.EventHandler(this.refreshStoresButton_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(304, 15);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(212, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "Хранилища сертификатов получателей:";
			// 
			// encryptStoresTree
			// 
			this.encryptStoresTree.HideSelection = false;
			this.encryptStoresTree.Location = new System.Drawing.Point(307, 35);
			this.encryptStoresTree.Name = "encryptStoresTree";
			this.encryptStoresTree.Size = new System.Drawing.Size(270, 290);
			this.encryptStoresTree.TabIndex = 6;
			// 
			// addEncryptStoreButton
			// 
			this.addEncryptStoreButton.Location = new System.Drawing.Point(307, 331);
			this.addEncryptStoreButton.Name = "addEncryptStoreButton";
			this.addEncryptStoreButton.Size = new System.Drawing.Size(86, 23);
			this.addEncryptStoreButton.TabIndex = 7;
			this.addEncryptStoreButton.Tag = this.encryptStoresTree;
			this.addEncryptStoreButton.Text = "Добавить...";
			this.addEncryptStoreButton.UseVisualStyleBackColor = true;
			this.addEncryptStoreButton.Click += new System.EventHandler(this.addStoreButton_Click);
			// 
			// removeEncryptStoreButton
			// 
			this.removeEncryptStoreButton.Location = new System.Drawing.Point(399, 331);
			this.removeEncryptStoreButton.Name = "removeEncryptStoreButton";
			this.removeEncryptStoreButton.Size = new System.Drawing.Size(86, 23);
			this.removeEncryptStoreButton.TabIndex = 8;
			this.removeEncryptStoreButton.Tag = this.encryptStoresTree;
			this.removeEncryptStoreButton.Text = "Удалить";
			this.removeEncryptStoreButton.UseVisualStyleBackColor = true;
			this.removeEncryptStoreButton.Click += new System.EventHandler(this.removeStoreButton_Click);
			// 
			// refreshEncryptStoresButton
			// 
			this.refreshEncryptStoresButton.Location = new System.Drawing.Point(491, 331);
			this.refreshEncryptStoresButton.Name = "refreshEncryptStoresButton";
			this.refreshEncryptStoresButton.Size = new System.Drawing.Size(86, 23);
			this.refreshEncryptStoresButton.TabIndex = 9;
			this.refreshEncryptStoresButton.Tag = this.encryptStoresTree;
			this.refreshEncryptStoresButton.Text = "Обновить";
			this.refreshEncryptStoresButton.UseVisualStyleBackColor = true;
			this.refreshEncryptStoresButton.Click += new System.EventHandler(this.refreshStoresButton_Click);
			// 
			// saveButton
			// 
			this.saveButton.Location = new System.Drawing.Point(331, 370);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(120, 30);
			this.saveButton.TabIndex = 10;
			this.saveButton.Text = "Сохранить";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(457, 370);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(120, 30);
			this.cancelButton.TabIndex = 11;
			this.cancelButton.Text = "Отмена";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// StoreConfigurationForm
			// 
			this.AcceptButton = this.saveButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(594, 415);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.userStoresTree);
			this.Controls.Add(this.addUserStoreButton);
			this.Controls.Add(this.removeUserStoreButton);
			this.Controls.Add(this.refreshUserStoresButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.encryptStoresTree);
			this.Controls.Add(this.addEncryptStoreButton);
			this.Controls.Add(this.removeEncryptStoreButton);
			this.Controls.Add(this.refreshEncryptStoresButton);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StoreConfigurationForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Настройка хранилищ сертификатов";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
