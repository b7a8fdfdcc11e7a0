/*
 * Lets the user pick one certificate store and returns its full address to the caller.
 * InitializeForm must run before the form is shown: it builds the tree handler over the PKI object
 * and, if Init succeeds, fills the tree and records the searched prefix. Each search through
 * button3 refills the tree through the handler, and StoresListed then recomputes the prefix. A
 * selected node's text is joined to that prefix in the read-only address box. The add button
 * splits that address through the handler and refuses current-account stores in remote mode before
 * setting DialogResult.OK.
 */
using System;
using System.Windows.Forms;
using EOSPKILib;


namespace CARMAContextMenuHandler
{
	/// <summary>
	/// Lists the stores found at a location and address; the chosen one's full address
	/// (location:address\name) is returned in strStoreAddress with DialogResult.OK.
	/// </summary>
	public class AddStoreToCollectionForm : System.Windows.Forms.Form
	{
		public string					strStoreAddress					=	"";
		/// <summary>
		/// Created with the form; Init runs in InitializeForm, and the tree handler is built over
		/// this same object.
		/// </summary>
		private PKIClass				EosPKI							=	new PKIClass();
		/// <summary>
		/// Stays null until InitializeForm, and both button handlers call into it, so
		/// InitializeForm must run before the form is shown.
		/// </summary>
		private PKITreeHandler			storeTreeHandler				=	null;
		private bool					bIsRemote						=	false;
		/// <summary>
		/// Only handed by reference to the handler; this class itself never reads it.
		/// </summary>
		private bool					bStoreWasSelected				=	false;
		/// <summary>
		/// "location:address\" of the last search, which the names in treeView1 complete.
		/// </summary>
		private string					strSearchedAddress				=	"";

		private Label					label1;
		private Label					label2;
		private Label					label3;
		private ComboBox				storeLocationComboBox;
		private TextBox					textBox1;
		private Button					button3;
		private TreeView				treeView1;
		private TextBox					fullStoreAddressTextBox;
		private Button					button1;
		private Button					button2;

		public AddStoreToCollectionForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Starts with the current user's stores, "My" selected. bIsDemoMode is not changed here.
		/// </summary>
		public void InitializeForm(ref bool bIsDemoMode, bool bIsRemote, string strPKIInitString)
		{
			this.bIsRemote									=	bIsRemote;
			storeTreeHandler								=	new PKITreeHandler(EosPKI);

			try
			{
				// If Init fails, the method returns before the tree is filled and
				// strSearchedAddress stays empty.
				EosPKI.Init(strPKIInitString);
			}
			catch(System.Runtime.InteropServices.COMException exc)
			{
				MessageBox.Show("Не удалось инициализировать EosPKI! Сообщение об ошибке: " + exc.Message, "Ошибка инициализации компонент");
				return;
			}

			storeTreeHandler.ApplyStoreAddress("", ref treeView1, ref button3, ref storeLocationComboBox, ref textBox1, ref bStoreWasSelected, ref fullStoreAddressTextBox);
			StoresListed();
		}

		private void StoresListed()
		{
			// Worked example: location "remote" and address "\srv\" give "remote:srv\", and a node
			// "My" then gives "remote:srv\My"; an empty address gives "remote:".
			strSearchedAddress								=	storeLocationComboBox.Text + ":" + (textBox1.Text.Trim('\\') != "" ? textBox1.Text.Trim('\\') + "\\" : "");
			// Called with null arguments to refresh the address box for whatever node the refill
			// left selected; the handler does not read them.
			treeView1_AfterSelect(null, null);
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
			storeTreeHandler.FillCertificateStoreTree("", ref treeView1, ref button3, ref storeLocationComboBox, ref textBox1, ref bStoreWasSelected);
			StoresListed();
		}

		private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			fullStoreAddressTextBox.Text					=	treeView1.SelectedNode != null ? strSearchedAddress + treeView1.SelectedNode.Text : "";
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			// Empty text means no node is selected, since the box is read-only and only
			// treeView1_AfterSelect writes it.
			if(fullStoreAddressTextBox.Text == "")
			{
				MessageBox.Show("Не выбрано хранилище! Пожалуйста, выберите хранилище из списка", "Ошибка выбора хранилища сертификатов");
				return;
			}

			string		strStoreLocation	=	"";
			string		strAddress			=	"";
			string		strStoreName		=	"";
			storeTreeHandler.GetStoreParameters(fullStoreAddressTextBox.Text, out strStoreLocation, out strAddress, out strStoreName);
			// The same rule as the certificate trees: in remote mode the stores of the current
			// account are refused.
			if(bIsRemote && (strStoreLocation == "sscu" || (strStoreLocation == "sslm" && strAddress == "")))
			{
				MessageBox.Show("Хранилище для сертификатов по адресу " + fullStoreAddressTextBox.Text + " является хранилищем текущей учетной записи пользователя.\r\nДанный вариант настройки недоступен в удаленном режиме", "Ошибка выбора расположения хранилища сертификатов", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			// Reached only after both checks pass; closing through button2 leaves strStoreAddress
			// as "".
			strStoreAddress									=	fullStoreAddressTextBox.Text;
			this.DialogResult								=	DialogResult.OK;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.storeLocationComboBox = new System.Windows.Forms.ComboBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.button3 = new System.Windows.Forms.Button();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.fullStoreAddressTextBox = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(35, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(458, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "Введите адрес для поиска доступных хранилищ (по умолчанию - локальные хранилища):";
			// 
			// storeLocationComboBox
			// 
			this.storeLocationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.storeLocationComboBox.Items.AddRange(new object[] {
			"sscu",
			"sslm",
			"sss",
			"remote"});
			this.storeLocationComboBox.Location = new System.Drawing.Point(35, 37);
			this.storeLocationComboBox.Name = "storeLocationComboBox";
			this.storeLocationComboBox.Size = new System.Drawing.Size(80, 21);
			this.storeLocationComboBox.TabIndex = 2;
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(121, 37);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(311, 20);
			this.textBox1.TabIndex = 3;
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(438, 35);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(117, 23);
			this.button3.TabIndex = 4;
			this.button3.Text = "Искать хранилища";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(35, 65);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(255, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "Список доступных хранилищ по данному адресу:";
			// 
			// treeView1
			// 
			this.treeView1.HideSelection = false;
			this.treeView1.Location = new System.Drawing.Point(35, 80);
			this.treeView1.Name = "treeView1";
			this.treeView1.Size = new System.Drawing.Size(520, 230);
			this.treeView1.TabIndex = 6;
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(35, 318);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(180, 13);
			this.label3.TabIndex = 7;
			this.label3.Text = "Адрес выбранного хранилища:";
			// 
			// fullStoreAddressTextBox
			// 
			this.fullStoreAddressTextBox.Location = new System.Drawing.Point(35, 335);
			this.fullStoreAddressTextBox.Name = "fullStoreAddressTextBox";
			this.fullStoreAddressTextBox.ReadOnly = true;
			this.fullStoreAddressTextBox.Size = new System.Drawing.Size(520, 20);
			this.fullStoreAddressTextBox.TabIndex = 8;
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(309, 370);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(120, 30);
			this.button1.TabIndex = 9;
			this.button1.Text = "Добавить";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(435, 370);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(120, 30);
			this.button2.TabIndex = 10;
			this.button2.Text = "Отмена";
			this.button2.UseVisualStyleBackColor = true;
			// 
			// AddStoreToCollectionForm
			// 
			this.AcceptButton = this.button1;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(594, 415);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.storeLocationComboBox);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.treeView1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.fullStoreAddressTextBox);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddStoreToCollectionForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Добавление хранилища в коллекцию хранилищ";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
