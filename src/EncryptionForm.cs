/*
 * Runs a four-page wizard that encrypts one source file for a chosen set of recipient certificates
 * through the EosPKI and EosCrypto COM objects, writing the result as a separate file. The
 * constructor records the source path, any preset result path and the certificate store lists, and
 * InitializeMaster must run next: it initializes both COM objects, creates the tree handler and
 * fills the four profile combo boxes, and selecting a profile raises the handler that loads that
 * profile into the trees and fields. Each page change runs checks in EncryptionMaster_Selected
 * that copy page values into currentProfileConfig and may ask before altering a saved profile.
 * EncryptFile, run from the Finish button or directly in silent mode, copies the source to the
 * result path, encrypts that copy and then offers to save the profile. The main shared state is
 * currentProfileConfig, strNewRecepientCertificatesList, bProfileWasChanged and
 * bShowDialogOnError.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using EOSCrypto;
using EOSPKILib;


namespace CARMAContextMenuHandler
{
	/// <summary>
	/// Wizard form; its four combo boxes, one per page, are kept on the same index, where index 0
	/// is the designer-added first item and every higher index is a profile read from the profile
	/// folder.
	/// </summary>
	public class EncryptionForm : System.Windows.Forms.Form
	{
		private PKIClass				EosPKI							=	new PKIClass();
		private Crypto2Class			EosCrypto						=	new Crypto2Class();
		/// <summary>
		/// Makes the form TopMost only on the first InitializeMaster pass; EncryptionForm_GotFocus
		/// clears TopMost again, so the window comes to the front once.
		/// </summary>
		private bool					bIsFirstInit					=	true;
		/// <summary>
		/// Passed by ref to the tree handler together with the user tree and set by
		/// userCertificatesTree_AfterSelect when a certificate-level node is picked.
		/// </summary>
		private bool					bUserCertificateWasSelected		=	false;
		private bool					bRecepientCertificateWasSelected=	false;
		/// <summary>
		/// Set when the user agrees to change a saved profile or when an invalid recipient list is
		/// reset; while true, the page checks copy values into the profile without asking again and
		/// EncryptFile offers WriteProfile. Cleared whenever a saved profile is selected.
		/// </summary>
		private bool					bProfileWasChanged				=	false;
		/// <summary>
		/// Created in InitializeMaster; the page checks write the user's choices into its
		/// encryptionParams, and EncryptFile reads everything it encrypts with from there.
		/// </summary>
		private ProfileConfiguration	currentProfileConfig			=	null;
		/// <summary>
		/// Created in InitializeMaster after both COM objects are initialized; every tree and page
		/// handler goes through it, so the form must not be shown before InitializeMaster succeeds.
		/// </summary>
		private PKITreeHandler			EncryptionMasterTreeHandler		=	null;
		/// <summary>
		/// While true, EncryptFile skips the file-name page check, the success message and all
		/// profile-saving prompts.
		/// </summary>
		private bool					bSilentMode						=	false;
		/// <summary>
		/// Set by the error paths of EncryptFile; in silent mode InitializeMaster checks it after
		/// EncryptFile returns and then shows the wizard so the user can correct the settings.
		/// </summary>
		private bool					bShowDialogOnError				=	false;
		/// <summary>
		/// Read from the configuration in the constructor, replaced by the store and settings
		/// dialogs, and passed by ref to the tree handler, which may change it.
		/// </summary>
		private System.Collections.Generic.List<String>	userStoreAddress						=	null;
		private System.Collections.Generic.List<String>	encryptStoreAddress						=	null;
		private string					strFileName						=	"";
		/// <summary>
		/// Holds the ids of the nodes in the selected-recipients tree in the same order; adding,
		/// removing and rebuilding always update both together. The profile's recipient list may be
		/// assigned this same list instance.
		/// </summary>
		public System.Collections.Generic.List<String>	strNewRecepientCertificatesList			=	new System.Collections.Generic.List<String>(0);
		/// <summary>
		/// Empty when the caller leaves the result path open; when preset, the name and folder
		/// fields are locked to it. After a successful encryption it holds the full path of the
		/// written file.
		/// </summary>
		public string					strResultFileName				=	"";
		private int						resultFolderMode				=	0;
		/// <summary>
		/// When false, page checks and EncryptFile leave the profile's stored folder untouched;
		/// cleared when the folder comes from the source file, a preset result path or silent mode.
		/// </summary>
		private bool					bSaveFolderToProfile			=	true;
		/// <summary>
		/// Consulted only when EosCrypto initialization fails, where the COM exception is rethrown
		/// after the form closes.
		/// </summary>
		private bool					bThrowOuterExceptions			=	false;

		private System.ComponentModel.IContainer	components			=	null;
		private TabControl				EncryptionMaster;
		private Button					button3;
		private Button					button1;
		private TreeView				treeView1;
		private TextBox					textBox1;
		private TabPage					EncryptionMasterPage1;
		private Button					button7;
		private TreeView				userCertificatesTree;
		private TabPage					EncryptionMasterPage3;
		private Button					button11;
		private Button					button12;
		private TreeView				recepientCertificatesTree;
		private TabPage					EncryptionMasterPage2;
		private Button					button14;
		private Button					button15;
		private CheckBox				base64CheckBox;
		private TabPage					EncryptionMasterPage4;
		private Button					button16;
		private Button					button17;
		private Button					browseResultFolderButton;
		private TextBox					encFileFolder;
		private TextBox					encFileName;
		private TextBox					encFileMask;
		private Label					label13;
		private Label					label14;
		private TreeView				selectedRecepientsCertificatesTree;
		private TextBox					selectedUserCertIdTextBox;
		private CheckBox				saveNewProfileCheckBox;
		private Button					button8;
		private Button					button4;
		private Button					SettingsButton;
		private Button					refreshUserButton;
		private Button					refreshRecepientsButton;
		private GroupBox				groupBox2;
		private ComboBox				profileListComboBox;
		private GroupBox				groupBox1;
		private ComboBox				profileListComboBox2;
		private GroupBox				groupBox3;
		private ComboBox				profileListComboBox3;
		private GroupBox				groupBox4;
		private ComboBox				profileListComboBox4;
		private Label					label12;
		private Button					browseResultFileButton;
		private Button					SettingsButton1;
		private Button					SettingsButton2;
		private Button					SettingsButton3;
		private CheckBox				saveRecepientsToProfileCheckBox;

		/// <summary>
		/// Only records inputs and store lists; neither COM object is initialized here, so
		/// InitializeMaster must be called before the form is used.
		/// </summary>
		public EncryptionForm(string strFileName, string strResultFileName, bool bThrowOuterExceptions)
		{
			ApplicationConfiguration	LocalAppConfiguration	=	new ApplicationConfiguration();

			InitializeComponent();

			this.strFileName						=	strFileName;
			this.userStoreAddress					=	LocalAppConfiguration.UserStoreAddressList;
			this.encryptStoreAddress				=	LocalAppConfiguration.EncryptStoreAddressList;
			this.strResultFileName					=	strResultFileName;
			this.bThrowOuterExceptions				=	bThrowOuterExceptions;
		}

		/// <summary>
		/// Prepares the wizard for strSelectedProfileName and, in silent mode, may encrypt straight
		/// away. Returns false when the source path or profile folder is empty, when a COM object
		/// cannot be initialized or when silent encryption gives up; otherwise true. In non-silent
		/// mode it does not show the form itself.
		/// </summary>
		public bool InitializeMaster(string strSelectedProfileName, bool bSilentMode, int resultFolderMode)
		{
			#region Инициализация мастера и его компонент

			ApplicationConfiguration	LocalAppConfiguration		=	new ApplicationConfiguration();

			// An empty source name or profile folder ends here before anything is initialized, so
			// the trees and combos stay empty.
			if(strFileName == "" || LocalAppConfiguration.ProfileFolder == "")
			{
				return false;
			}

			this.resultFolderMode							=	resultFolderMode;
			this.currentProfileConfig						=	new ProfileConfiguration(LocalAppConfiguration.ProfileFolder);

			try
			{
				EosPKI.Init(LocalAppConfiguration.PKIInitString);
			}
			catch(System.Runtime.InteropServices.COMException exc)
			{
				MessageBox.Show(LoadFormHandler.loadForm, "Не удалось инициализировать EosPKI! Сообщение об ошибке: " + exc.Message, "Ошибка инициализации компонент");
				this.Close();

				return false;
			}

			try
			{
				EosCrypto.Init2(LocalAppConfiguration.CryptoInitString);
			}
			catch(System.Runtime.InteropServices.COMException exc)
			{
				MessageBox.Show(LoadFormHandler.loadForm, "Не удалось инициализировать EosCrypto! Сообщение об ошибке: " + exc.Message, "Ошибка инициализации компонент");
				this.Close();

				if(bThrowOuterExceptions)
				{
					throw exc;
				}

				return false;
			}
			
			
			// The handler receives the already-initialized EosPKI and the encryption search type,
			// which is also used below to filter profiles.
			EncryptionMasterTreeHandler						=	new PKITreeHandler(EosPKI, (int)PKITreeHandler.SearchExpression.SearchForEncryption);

			System.Collections.Generic.List<ProfileConfiguration.ProfileIndex>	profileList	=	currentProfileConfig.GetProfileListByType((int)PKITreeHandler.SearchExpression.SearchForEncryption);

			int ind	=	-1;

			// A name already in the first combo is skipped in all four, so the combos stay
			// identical item for item.
			for(int i = 0; i < profileList.Count; i++)
			{
				if(!profileListComboBox.Items.Contains(profileList[i].strProfileName))
				{
					profileListComboBox.Items.Add(profileList[i].strProfileName);
					profileListComboBox2.Items.Add(profileList[i].strProfileName);
					profileListComboBox3.Items.Add(profileList[i].strProfileName);
					profileListComboBox4.Items.Add(profileList[i].strProfileName);
				}

				if(strSelectedProfileName == profileList[i].strProfileName)
				{
					// Plus one because index 0 of each combo is the designer-added first item;
					// example: the profile at list position 0 is combo index 1. With no match,
					// index 0 is selected.
					ind	=	i + 1;
				}
			}

			// Setting the index raises profileListComboBox_SelectedIndexChanged, which syncs the
			// other combos and loads the profile into the trees and fields before the rest of this
			// method runs.
			if(ind == -1)
			{
				profileListComboBox.SelectedIndex						=	0;
			}
			else
			{
				profileListComboBox.SelectedIndex						=	ind;
			}

			// A fresh ContextMenu is assigned to the tree on every call, so repeated
			// InitializeMaster calls (from the settings button) do not pile up duplicate items.
			userCertificatesTree.ContextMenu							=	new ContextMenu();
			MenuItem	showFullUserCertInfo							=	new MenuItem("Показать полную информацию о сертификате");
			showFullUserCertInfo.Click									+=	new EventHandler(this.ShowFullUserCertInfo_Click);
			if(!userCertificatesTree.ContextMenu.MenuItems.Contains(showFullUserCertInfo))
			{
				userCertificatesTree.ContextMenu.MenuItems.Add(showFullUserCertInfo);
			}

			// The available-recipients tree gets two items, add to recipients and show details, in
			// that order.
			recepientCertificatesTree.ContextMenu						=	new ContextMenu();
			MenuItem	addToSelectedCerts								=	new MenuItem("Добавить сертификат в список получателей");
			addToSelectedCerts.Click									+=	new EventHandler(this.AddCertificateToSelected_Click);
			if(!recepientCertificatesTree.ContextMenu.MenuItems.Contains(addToSelectedCerts))
			{
				recepientCertificatesTree.ContextMenu.MenuItems.Add(addToSelectedCerts);
			}

			MenuItem	showFullRecepientCertInfo						=	new MenuItem("Показать полную информацию о сертификате");
			showFullRecepientCertInfo.Click								+=	new EventHandler(this.ShowFullRecepientCertInfo_Click);
			if(!recepientCertificatesTree.ContextMenu.MenuItems.Contains(showFullRecepientCertInfo))
			{
				recepientCertificatesTree.ContextMenu.MenuItems.Add(showFullRecepientCertInfo);
			}

			// The selected-recipients tree gets remove and show details.
			selectedRecepientsCertificatesTree.ContextMenu				=	new ContextMenu();
			MenuItem	removeSelectedCert								=	new MenuItem("Удалить сертификат из списка получателей");
			removeSelectedCert.Click									+=	new EventHandler(this.RemoveCertificateFromSelected_Click);
			if(!selectedRecepientsCertificatesTree.ContextMenu.MenuItems.Contains(removeSelectedCert))
			{
				selectedRecepientsCertificatesTree.ContextMenu.MenuItems.Add(removeSelectedCert);
			}

			MenuItem	showFullSelectedRecepientCertInfo				=	new MenuItem("Показать полную информацию о сертификате");
			showFullSelectedRecepientCertInfo.Click						+=	new EventHandler(this.ShowFullSelectedRecepientCertInfo_Click);
			if(!selectedRecepientsCertificatesTree.ContextMenu.MenuItems.Contains(showFullSelectedRecepientCertInfo))
			{
				selectedRecepientsCertificatesTree.ContextMenu.MenuItems.Add(showFullSelectedRecepientCertInfo);
			}

			this.bSilentMode											=	bSilentMode;
			if(resultFolderMode == (int)ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder)
			{
				// The folder part keeps its trailing backslash; example: C:\data\a.txt gives
				// C:\data\. A path with no backslash gives an empty folder.
				encFileFolder.Text										=	strFileName.Substring(0, strFileName.LastIndexOf("\\") + 1);
				encFileFolder.ReadOnly									=	true;
				this.bSaveFolderToProfile								=	false;	

				// Убираем кнопки выборы папки как бесполезные
				browseResultFolderButton.Enabled						=	false;
				browseResultFileButton.Enabled							=	false;
			}
			else
			{
				encFileFolder.Text										=	currentProfileConfig.encryptionParams.strEncryptedContainerFolder;
				encFileFolder.ReadOnly									=	false;
				this.bSaveFolderToProfile								=	true;
				browseResultFileButton.Enabled							=	true;
				browseResultFolderButton.Enabled						=	true;

				encFileMask.Text										=	currentProfileConfig.encryptionParams.strEncryptedContainerFileMask;
			}

			// Блокируем поля результирующего файла, если он уже задан
			if(strResultFileName != "")
			{
				// если результирующий файла уже указал - его и нужно использовать
				this.bSaveFolderToProfile = false;

				// Splits the preset path at its last backslash; example: C:\out\a.enc gives name
				// a.enc and folder C:\out\. This block runs after the folder-mode block, so a
				// preset path overrides both of its settings.
				encFileName.Text										=	strResultFileName.Substring(strResultFileName.LastIndexOf("\\") + 1);
				encFileFolder.Text										=	strResultFileName.Substring(0, strResultFileName.LastIndexOf("\\") + 1);

				encFileName.ReadOnly									=	true;
				encFileFolder.ReadOnly									=	true;
				encFileMask.ReadOnly									=	true;

				// Убираем кнопки выборы папки как бесполезные
				browseResultFolderButton.Enabled						=	false;
				browseResultFileButton.Enabled							=	false;
			}

			if(bSilentMode)
			{
				this.bSaveFolderToProfile								= false;

				if(strResultFileName == "")
				{
					// если результирующий файл еще не задан - генерируем его имя самостоятельно
					strResultFileName									=	Path.GetTempFileName();
					// GetTempFileName creates an empty file to reserve a unique name; deleting it
					// keeps only the name, and EncryptFile later finds no file there and creates
					// the result itself.
					File.Delete(strResultFileName);

					encFileMask.Enabled									=	false;

					// The name is the temp file name plus the profile's mask, and the folder below
					// has no trailing backslash; EncryptFile trims and re-adds the backslash, so
					// both forms of folder work.
					encFileName.Text									=	strResultFileName.Substring(strResultFileName.LastIndexOf("\\") + 1) + encFileMask.Text;
					encFileName.ReadOnly								=	true;

					encFileFolder.Text									=	strResultFileName.Substring(0, strResultFileName.LastIndexOf("\\"));
					encFileFolder.ReadOnly								=	true;
				}
				

				// A silent run with the first combo item has no saved settings to use, so the
				// wizard is shown modally instead; silent mode is turned off first so EncryptFile
				// runs its interactive checks and prompts.
				if(profileListComboBox.SelectedIndex == 0)
				{
					LoadFormHandler.StopThread();

					if(bIsFirstInit)
					{
						TopMost										=	true;
						bIsFirstInit								=	false;
					}

					this.bSilentMode								=	false;

					this.ShowDialog();
				}
				else
				{
					// With a saved profile selected, EncryptFile runs directly on the profile's
					// settings; false (the user declined to overwrite an existing file, or the
					// copy failed) ends the whole run.
					if(!EncryptFile())
					{
						// Выбранный профиль показался абсолютно неправильным, грубо говоря - не проходит, мягкого исполнения не получится
						return false;
					}
				}

				// EncryptFile error paths return true with bShowDialogOnError set, so here the
				// wizard opens with its fields unlocked for correction.
				if(bShowDialogOnError && this.bSilentMode)
				{
					LoadFormHandler.StopThread();

					if(bIsFirstInit)
					{
						TopMost										=	true;
						bIsFirstInit								=	false;
					}

					this.bSilentMode								=	false;

					this.ShowDialog();
				}
			}

			// StopThread is called before every ShowDialog in this method and again here before
			// returning true.
			LoadFormHandler.StopThread();

			if(bIsFirstInit)
			{
				TopMost												=	true;
				bIsFirstInit										=	false;
			}
				
			return true;
			#endregion
		}

		/// <summary>
		/// Page navigation: each Back or Next button only moves the tab index by one; all
		/// validation happens in EncryptionMaster_Selected, which can send the wizard back.
		/// </summary>
		private void button6_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;	
		}

		private void button7_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;		
		}

		private void button13_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;		
		}

		private void button9_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;
		}

		private void button11_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;		
		}

		private void button12_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;	
		}

		private void button14_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;		
		}

		private void button15_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;
		}

		private void button16_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;		
		}

		/// <summary>
		/// Checks the last page and syncs its values into the profile. Returns false to keep the
		/// user on the page; true lets EncryptFile continue. Only spaces are trimmed from the
		/// folder and name.
		/// </summary>
		private bool FileNameSelectionPageLeft()
		{
			encFileFolder.Text										=	encFileFolder.Text.Trim(new char[]{' '});
			encFileName.Text										=	encFileName.Text.Trim(new char[]{' '});

			if(encFileFolder.Text == "")
			{
				MessageBox.Show("Пожалуйста, выберите папку для сохранения полученного файла зашифрованного контейнера.", "Ошибка параметров профиля");
				return false;
			}

			if(encFileName.Text == "")
			{
				MessageBox.Show("Пожалуйста, введите имя файла для сохранения полученного файла зашифрованного контейнера.", "Ошибка параметров профиля");
				return false;
			}

			// Проверка имени файла
			char[]									wincharsGroup	=	{'*', '?', '<', '>', '/', '|', ':', '\\', '"'};
			// The forbidden characters are deduplicated into charsList and joined into
			// fileCharsString in order, so the error message lists each one once.
			string									fileCharsString	=	"";
			System.Collections.Generic.List<char>	charsList		=	new System.Collections.Generic.List<char>();
			// Уникализируем массив "запрещенных" символов имен файлов
			foreach(char ch in wincharsGroup)
			{
				if(charsList.FindIndex(c => ch == c) == -1)
				{
					charsList.Add(ch);
				}				
			}
			// Списком запрещенных символов - для сообщения
			foreach(char ch in charsList)
			{
				fileCharsString										+=	ch.ToString();					
			}


			// Only the name is checked; the folder may contain backslashes and a colon.
			if(encFileName.Text.IndexOfAny(charsList.ToArray()) != -1)
			{
				MessageBox.Show(String.Format("Имя файла не может содержать следующие символы: {0}.\r\nПожалуйста, введите корректное имя файла", fileCharsString), "Ошибка ввода имени файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			
			// With a preset result path the profile keeps its stored mask and folder.
			if(strResultFileName == "")
			{
				// A saved, not yet changed profile is only altered after confirmation; a new
				// profile, or one the user already agreed to change, takes the values silently in
				// the else branch.
				if(currentProfileConfig.strProfileName != ""
					&& currentProfileConfig.iProfileType != -1
					&& !bProfileWasChanged)
				{
					
					// A differing mask always counts; a differing folder counts only when a
					// freshly read configuration does not take the folder from the source file.
					if(encFileMask.Text != currentProfileConfig.encryptionParams.strEncryptedContainerFileMask
						|| (
							new ApplicationConfiguration().ResultFolderMode != ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder
							&& 
							(currentProfileConfig.encryptionParams.strEncryptedContainerFolder != encFileFolder.Text)
						   )
					  )
					{
						// Yes writes mask (and folder when allowed) into the profile and marks it
						// changed; No keeps the typed values for this run but leaves the profile
						// as it was; Cancel restores the profile's values and keeps the user on
						// the page.
						DialogResult	localDlgResult	=	MessageBox.Show("Вы уверены, что хотите изменить настройки данного профиля?", "Изменение типа подписи или формата ее сохранения", MessageBoxButtons.YesNoCancel);

						if(localDlgResult == DialogResult.Yes)
						{
							currentProfileConfig.encryptionParams.strEncryptedContainerFileMask			=	encFileMask.Text;
							if(bSaveFolderToProfile)
							{
								currentProfileConfig.encryptionParams.strEncryptedContainerFolder		=	encFileFolder.Text;
							}
							bProfileWasChanged															=	true;
						}
						else if(localDlgResult == DialogResult.Cancel)
						{
							encFileMask.Text															=	currentProfileConfig.encryptionParams.strEncryptedContainerFileMask;
							encFileFolder.Text															=	currentProfileConfig.encryptionParams.strEncryptedContainerFolder;
							return false;
						}
					}
				}
				else
				{
					currentProfileConfig.encryptionParams.strEncryptedContainerFileMask					=	encFileMask.Text;
					if(bSaveFolderToProfile)
					{
						currentProfileConfig.encryptionParams.strEncryptedContainerFolder				=	encFileFolder.Text;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Finish button; the result of EncryptFile is not used here because every path either
		/// closes the form or leaves it open for correction.
		/// </summary>
		private void button17_Click(object sender, System.EventArgs e)
		{
			EncryptFile();
		}

		/// <summary>
		/// Steps, in order: check the name page (interactive only), set user stores, get the user
		/// certificate into a temp file, set recipient stores, register the certificate with
		/// EosCrypto, build the recipient dictionary, copy the source to the result path, encrypt
		/// the copy, clean up. Error paths return true with bShowDialogOnError set and the result
		/// fields unlocked, except a declined overwrite or a failed copy, which may return false.
		/// </summary>
		private bool EncryptFile()
		{
			// Формируем имя файла результата
			if(!bSilentMode && !FileNameSelectionPageLeft())
			{
				// Unlocking the fields here lets the user edit a name that may have been locked by
				// a preset or silent-mode path.
				bShowDialogOnError													=	true;
				encFileName.ReadOnly												=	false;
				encFileFolder.ReadOnly												=	false;
				encFileMask.ReadOnly												=	false;
				browseResultFolderButton.Enabled									=	true;
				browseResultFileButton.Enabled										=	true;

				return true;
			}
			// Устаналиваем рабочие хранилище пользователя
			if(!EncryptionMasterTreeHandler.SetCurrentStore(ref userStoreAddress))
			{
				// The store dialog replaces the user store list, and re-running the profile
				// handler rebuilds the trees from the new stores before the user retries.
				MessageBox.Show("Не удалось установить хранилища сертификатов пользователя как рабочие! Пожалуйста, выберите другие хранилища!", "Ошибка установки рабочего хранилища");

				StoreConfigurationForm	configForm	=	new StoreConfigurationForm();
				bool					isAtFirst	=	false;

				configForm.InitializeForm(ref isAtFirst);
				configForm.ShowDialog(this);
				userStoreAddress	=	configForm.localConfiguration.UserStoreAddressList;

				this.profileListComboBox_SelectedIndexChanged(null, null);
				bShowDialogOnError													=	true;
				encFileName.ReadOnly												=	false;
				encFileFolder.ReadOnly												=	false;
				encFileMask.ReadOnly												=	false;
				browseResultFolderButton.Enabled									=	true;
				browseResultFileButton.Enabled										=	true;

				return true;
			}
			// Получаем сертификат пользователя из хранилища - выбранного в параметрах
			string							strTempCert			=	Path.GetTempPath().TrimEnd(new char[]{'\\'}) + "\\tempCertFile.cer";
			// The temp certificate path is fixed, so it is the same file on every run; it is
			// passed here and again to SetCert below, and deleted after encryption or on the later
			// failure paths.
			try
			{
				EosPKI.GetCert(currentProfileConfig.encryptionParams.strUserCert, strTempCert);
			}
			catch(System.Runtime.InteropServices.COMException exc)
			{
				MessageBox.Show("Не удалось получить сертификат пользователя!\r\nСообщение об ошибке: " + exc.Message, "Ощибка получения сертификата пользователя");
				bShowDialogOnError													=	true;
				encFileName.ReadOnly												=	false;
				encFileFolder.ReadOnly												=	false;
				encFileMask.ReadOnly												=	false;
				browseResultFolderButton.Enabled									=	true;
				browseResultFileButton.Enabled										=	true;

				return true;
			}
			// Устанавливаем рабочие хранилища получателей
			if(!EncryptionMasterTreeHandler.SetCurrentStore(ref encryptStoreAddress))
			{
				MessageBox.Show("Не удалось установить хранилища сертификатов получателей как рабочие! Пожалуйста, выберите другие хранилища!", "Ошибка установки рабочего хранилища");

				StoreConfigurationForm	configForm	=	new StoreConfigurationForm();
				bool					isAtFirst	=	false;

				configForm.InitializeForm(ref isAtFirst);
				configForm.ShowDialog(this);
				encryptStoreAddress	=	configForm.localConfiguration.EncryptStoreAddressList;

				this.profileListComboBox_SelectedIndexChanged(null, null);
				bShowDialogOnError													=	true;
				encFileName.ReadOnly												=	false;
				encFileFolder.ReadOnly												=	false;
				encFileMask.ReadOnly												=	false;
				browseResultFolderButton.Enabled									=	true;
				browseResultFileButton.Enabled										=	true;

				return true;
			}

			// Both Init calls are repeated here with the strings of a freshly read configuration
			// before SetCert uses the temp certificate.
			ApplicationConfiguration		localAppConfiguration					=	new ApplicationConfiguration();

			try
			{
				EosCrypto.Init2(localAppConfiguration.CryptoInitString);
				EosPKI.Init(localAppConfiguration.PKIInitString);
				
				EosCrypto.SetCert(strTempCert, currentProfileConfig.encryptionParams.strUserCert);
			}
			catch(System.Runtime.InteropServices.COMException exc)
			{
				MessageBox.Show("Не удалось добавить сертификат пользователя во временное хранилище\r\nСообщение об ошибке: " + exc.Message, "Ошибка добавления сертификата во временное хранилище");
				bShowDialogOnError													=	true;
				encFileName.ReadOnly												=	false;
				encFileFolder.ReadOnly												=	false;
				encFileMask.ReadOnly												=	false;
				browseResultFolderButton.Enabled									=	true;
				browseResultFileButton.Enabled										=	true;

				return true;
			}
			// Формируем сертификаты получателей
			Scripting.Dictionary				certificateDictionary				=	new Scripting.DictionaryClass();
			// Recipients go in as a count followed by one-based id keys; example: ids A and B give
			// recipientsCount=2, recipientCertId1=A, recipientCertId2=B.
			object									firstObj							=	"recipientsCount";
			object									secondObj							=	currentProfileConfig.encryptionParams.strRecepientCertificatesList.Count;
			certificateDictionary.Add(ref firstObj, ref secondObj);

			for(int iter = 0; iter < currentProfileConfig.encryptionParams.strRecepientCertificatesList.Count; iter++)
			{
				firstObj			=	"recipientCertId" + Convert.ToString(iter + 1);
				secondObj			=	currentProfileConfig.encryptionParams.strRecepientCertificatesList[iter];
				certificateDictionary.Add(ref firstObj, ref secondObj);
			}

			// Trailing backslashes are trimmed before one is added; example: folder C:\out\ or
			// C:\out with name a.txt.enc both give C:\out\a.txt.enc.
			string								strResultFileName					=	encFileFolder.Text.TrimEnd(new char[]{'\\'}) + "\\" + encFileName.Text;
			try
			{
				// Выбра другого имени результирующего файла не предусмотрен
				if(File.Exists(strResultFileName))
				{
					// Yes deletes the existing file because File.Copy below fails when the target
					// exists; No unlocks the fields and returns false, which in silent mode ends
					// InitializeMaster with false.
					if(MessageBox.Show("Зашифрованный контейнер с таким именем файла уже существует.\r\nЖелаете, чтобы новый зашифрованный контейнер все равно сохранен под данным именем?", "Сохранение файла зашифрованного контейнера", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						File.Delete(strResultFileName);
					}
					else
					{
						bShowDialogOnError											=	true;
						encFileName.ReadOnly										=	false;
						encFileFolder.ReadOnly										=	false;
						encFileMask.ReadOnly										=	false;
						browseResultFolderButton.Enabled							=	true;
						browseResultFileButton.Enabled								=	true;

						return false;
					}
				}
				
				// Копируем файл во временную папку, т.к. остальные функции шифрования затирают исходный файл
				File.Copy(this.strFileName, strResultFileName);
				// The copy may carry the source's read-only flag, so it is cleared before
				// encryption writes to the file.
				FileInfo	LocalFileInfo		=	new FileInfo(strResultFileName);
				LocalFileInfo.IsReadOnly		=	false;
				// XOR only removes the Temporary flag when the check shows it set; without the
				// check XOR would add it to a file that lacked it.
				if((File.GetAttributes(strResultFileName) & FileAttributes.Temporary) == FileAttributes.Temporary)
				{
					File.SetAttributes(strResultFileName, File.GetAttributes(strResultFileName) ^ FileAttributes.Temporary);
				}
			}
			catch(Exception exc) when (exc is IOException || exc is UnauthorizedAccessException)
			{
				// Interactive mode returns false and leaves the wizard open; silent mode returns
				// true with bShowDialogOnError set, so InitializeMaster shows the wizard. Only a
				// failure to delete the temp certificate in silent mode ends the run with false.
				if(!bSilentMode)
				{
					MessageBox.Show("Произошла ошибка при сохранении файла зашифрованного контейнера.\r\nСообщение об ошибке: " + exc.Message + "\r\nПожалуйста, выберите другое имя для файла зашифрованного контейнера", "Сохранение файла зашифрованного контейнера");
					File.Delete(strTempCert);
					bShowDialogOnError												=	true;
					encFileName.ReadOnly											=	false;
					encFileFolder.ReadOnly											=	false;
					encFileMask.ReadOnly											=	false;
					browseResultFolderButton.Enabled								=	true;
					browseResultFileButton.Enabled									=	true;

					return false;
				}
				else
				{
					try
					{
						File.Delete(strTempCert);
						bShowDialogOnError											=	true;
						encFileName.ReadOnly										=	false;
						encFileFolder.ReadOnly										=	false;
						encFileMask.ReadOnly										=	false;
						browseResultFolderButton.Enabled							=	true;
						browseResultFileButton.Enabled								=	true;

						return true;
					}
					catch(IOException exc2)
					{
						MessageBox.Show("Не удалось скопировать файл зашифрованного контейнера.\r\nСообщение об ошибке: " + exc2.Message + ".\r\nРабота мастера будет прекращена", "Ошибка сохранения файла зашифрованного контейнера");

						return false;
					}
				}
			}

			try
			{
				EosCrypto.Init2(localAppConfiguration.CryptoInitString);
				EosPKI.Init(localAppConfiguration.PKIInitString);

				// The copy at strResultFileName is encrypted in place; the base64 flag goes in as
				// 1 or 0 through Convert.ToInt32 on the bool.
				EosCrypto.EncryptMulty(strResultFileName, currentProfileConfig.encryptionParams.strUserCert,
										certificateDictionary, Convert.ToInt32(currentProfileConfig.encryptionParams.bUseBase64));
			}
			catch(System.Runtime.InteropServices.COMException exc)
			{
				// The partly written result and the temp certificate are removed before the user
				// is told of the failure.
				File.Delete(strResultFileName);
				File.Delete(strTempCert);
				MessageBox.Show("Не удалось создать зашифрованный контейнер с указанными параметрами!\r\nСообщение об ошибке: " + exc.Message, "Ошибка создания зашифрованного контейнера");
				bShowDialogOnError													=	true;
				encFileName.ReadOnly												=	false;
				encFileFolder.ReadOnly												=	false;
				encFileMask.ReadOnly												=	false;
				browseResultFolderButton.Enabled									=	true;
				browseResultFileButton.Enabled										=	true;

				return true;
			}

			File.Delete(strTempCert);
			// Encryption may have left the Temporary flag on the file, so it is checked and
			// removed again as after the copy.
			if((File.GetAttributes(strResultFileName) & FileAttributes.Temporary) == FileAttributes.Temporary)
			{
				File.SetAttributes(strResultFileName, File.GetAttributes(strResultFileName) ^ FileAttributes.Temporary);
			}
			// The local path shadows the field until here, where the caller-visible field receives
			// the written file's path.
			this.strResultFileName													=	strResultFileName;


			if(!bSilentMode)
			{
				MessageBox.Show("Зашифрованный контейнер успешно создан!", "Успешное завершение операции");

				// With the save box unchecked, the recipients are dropped from the profile before
				// it can be saved, so a saved profile keeps no recipient list.
				if(!this.saveRecepientsToProfileCheckBox.Checked)
				{
					currentProfileConfig.encryptionParams.strRecepientCertificatesList	=	new System.Collections.Generic.List<String>(0);
				}

				// A new or untyped profile, or an explicit request to save as new, opens the save
				// form with the type set to encryption; otherwise a changed saved profile is
				// written in place after confirmation.
				if(currentProfileConfig.strProfileName == ""
					|| currentProfileConfig.iProfileType == -1
					|| saveNewProfileCheckBox.Checked)
				{
					if(MessageBox.Show("Вы желаете сохранить данные параметры создания зашифрованного контейнера в профиле?", "Сохранение профиля", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						this.currentProfileConfig.iProfileType							=	(int)PKITreeHandler.SearchExpression.SearchForEncryption;
						ProfileSaveForm	profileSaveForm										=	new ProfileSaveForm();
						profileSaveForm.AttachProfileParameters(currentProfileConfig);
						profileSaveForm.ShowDialog(this);		
					}
				}
				else if(bProfileWasChanged)
				{
					if(MessageBox.Show("Вы желаете сохранить изменения в данном профиле?", "Сохранение профиля", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						if(!currentProfileConfig.WriteProfile())
						{
							MessageBox.Show("Не удалось сохранить профиль!", "Ошибка сохранения профиля");
						}
					}
				}

				// Points the profile's recipients back at the live selection list, undoing the
				// emptying above for the rest of this form's life.
				currentProfileConfig.encryptionParams.strRecepientCertificatesList = this.strNewRecepientCertificatesList;
			}
			
			// The form closes on success in both modes.
			this.Close();
			return true;
		}

		private void ShowFullUserCertInfo_Click(object sender, System.EventArgs e)
		{
			ShowFullCertInfo_Click(userCertificatesTree);
		}

		private void ShowFullRecepientCertInfo_Click(object sender, System.EventArgs e)
		{
			ShowFullCertInfo_Click(recepientCertificatesTree);
		}

		/// <summary>
		/// The selected-recipients tree holds certificate clones at root level, so a root node is
		/// the certificate and a child node is resolved to its parent.
		/// </summary>
		private void ShowFullSelectedRecepientCertInfo_Click(object sender, System.EventArgs e)
		{
			if(selectedRecepientsCertificatesTree.SelectedNode != null)
			{
				TreeNode	clickedNode;

				if(selectedRecepientsCertificatesTree.SelectedNode.Level == 0)
				{
					clickedNode = selectedRecepientsCertificatesTree.SelectedNode;
				}
				else
				{
					clickedNode = selectedRecepientsCertificatesTree.SelectedNode.Parent;
				}

				try
				{
					EosPKI.ShowCert2(clickedNode.Text);
				}
				catch(System.Runtime.InteropServices.COMException exc)
				{
					// A COM message containing NEED is reported as a certificate missing from the
					// recipient stores; any other message is shown as it stands.
					if(exc.Message.IndexOf("NEED") != (-1))
					{
						MessageBox.Show("Не удалось показать полную информацию о сертификате, так как он отсутствует в выбранном хранилище сертификатов получателей!");
					}
					else
					{
						MessageBox.Show("Не удалось показать полную информацию о сертификате! Сообщение об ошибке: " + exc.Message, "Ошибка показа информации о сертификате");
					}
				}
			}
			else
			{
				MessageBox.Show("Пожалуйста, выберите сертификат из представленного списка", "Ошибка идентификатора сертификата");
			}
		}

		/// <summary>
		/// Shared by the user and available-recipients trees: a store node is refused, a
		/// certificate node is used, and any other level is resolved one step up to its parent.
		/// </summary>
		private void ShowFullCertInfo_Click(TreeView currentCertificateTree)
		{
			if(currentCertificateTree.SelectedNode != null)
			{
				if(currentCertificateTree.SelectedNode.Level == (int)PKITreeHandler.TreeLevels.STORE)
				{
					MessageBox.Show("В списке выбрано хранилище сертификатов. Показ полной информации о сертификате невозможен", "Ошибка показа полной информации о сертификате", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return ;
				}

				TreeNode	clickedNode;

				if(currentCertificateTree.SelectedNode.Level == (int)PKITreeHandler.TreeLevels.CERTIFICATE)
				{
					clickedNode = currentCertificateTree.SelectedNode;
				}
				else
				{
					clickedNode = currentCertificateTree.SelectedNode.Parent;
				}
				
				try
				{
					EosPKI.ShowCert2(clickedNode.Text);
				}
				catch(System.Runtime.InteropServices.COMException exc)
				{
					if(exc.Message.IndexOf("NEED") != (-1))
					{
						MessageBox.Show("Не удалось показать полную информацию о сертификате, так как он отсутствует в выбранном хранилище сертификатов получателей!");
					}
					else
					{
						MessageBox.Show("Не удалось показать полную информацию о сертификате! Сообщение об ошибке: " + exc.Message, "Ошибка показа информации о сертификате");
					}
				}
			}
			else
			{
				MessageBox.Show("Пожалуйста, выберите сертификат из представленного списка", "Ошибка идентификатора сертификата");
			}
		}

		/// <summary>
		/// True only when all four combos have the same index; the sync handlers use it to stop
		/// their chain of assignments.
		/// </summary>
		private bool ProfileSelectedIndexesAreEqual()
		{
			if(profileListComboBox.SelectedIndex == profileListComboBox2.SelectedIndex
				 && profileListComboBox.SelectedIndex == profileListComboBox3.SelectedIndex
				 && profileListComboBox.SelectedIndex == profileListComboBox4.SelectedIndex)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Setting another combo raises that combo's handler, which sees the indexes still differ
		/// and propagates further; once all four match, the check stops the chain, and assigning an
		/// unchanged index raises no event, so the main handler's loading work runs once.
		/// </summary>
		private void profileListComboBox4_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!this.ProfileSelectedIndexesAreEqual())
			{
				profileListComboBox.SelectedIndex =	
				profileListComboBox3.SelectedIndex =	
				profileListComboBox2.SelectedIndex =	profileListComboBox4.SelectedIndex;
			}
		}

		private void profileListComboBox3_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!this.ProfileSelectedIndexesAreEqual())
			{
				profileListComboBox.SelectedIndex =	
				profileListComboBox4.SelectedIndex =	
				profileListComboBox2.SelectedIndex =	profileListComboBox3.SelectedIndex;
			}		
		}

		private void profileListComboBox2_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!this.ProfileSelectedIndexesAreEqual())
			{
				profileListComboBox.SelectedIndex =	
				profileListComboBox3.SelectedIndex =	
				profileListComboBox4.SelectedIndex =	profileListComboBox2.SelectedIndex;
			}		
		}

		/// <summary>
		/// Main profile handler; it also runs when called directly with null arguments after the
		/// store or settings dialogs. It loads the profile, rebuilds both trees, the recipient
		/// selection and the file fields, then jumps to the page where work should resume.
		/// </summary>
		private void profileListComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			#region Обработка смены профиля
			if(!this.ProfileSelectedIndexesAreEqual())
			{
				profileListComboBox4.SelectedIndex =	
				profileListComboBox3.SelectedIndex =	
				profileListComboBox2.SelectedIndex =	profileListComboBox.SelectedIndex;
			}


			// The save-as-new box only makes sense for a saved profile; choosing a saved profile
			// also forgets earlier agreement to change one.
			if(profileListComboBox.SelectedIndex != 0)
			{
				// Учимся сохранению профиля
				saveNewProfileCheckBox.Visible									=	true;
				bProfileWasChanged												=	false;
			}
			else
			{
				saveNewProfileCheckBox.Visible									=	false;
			}

			// The handler receives the profile object and the first combo by ref, so it can load
			// the settings of the selected entry into currentProfileConfig.
			EncryptionMasterTreeHandler.ReadProfileFromBase(ref currentProfileConfig, ref profileListComboBox);

			EncryptionMasterTreeHandler.ApplyCertIdFromProfile(ref currentProfileConfig.encryptionParams.strUserCert, ref userCertificatesTree, ref bUserCertificateWasSelected, ref userStoreAddress);
			string strIgnoreCertId																				=	"";
			// The recipient tree is filled with an empty id, so no certificate is preselected
			// there.
			EncryptionMasterTreeHandler.ApplyCertIdFromProfile(ref strIgnoreCertId, ref recepientCertificatesTree, ref bRecepientCertificateWasSelected, ref encryptStoreAddress);
			// Для списка получателей необходимо внести само действие - копирование всех сертификатов входящих в список получателей из профиля
			selectedRecepientsCertificatesTree.Nodes.Clear();
			// The selection list and tree are emptied together so the rebuild from the profile
			// starts from nothing; the count check below therefore always takes the rebuild
			// branch.
			strNewRecepientCertificatesList.Clear();
			if(selectedRecepientsCertificatesTree.Nodes.Count == 0)
			{
				SetSelectedRecepientCertListFromProfile();		
			}
			else
			{
				CheckRecepientsCertList();
			}
			
			base64CheckBox.Checked																=	currentProfileConfig.encryptionParams.bUseBase64;
			selectedUserCertIdTextBox.Text														=	currentProfileConfig.encryptionParams.strUserCert;
			// An existing profile saved without recipients starts with the save box cleared; a new
			// profile or one with recipients starts with it checked. Changing the box here can
			// raise saveRecepientsToProfileCheckBox_CheckedChanged.
			if(currentProfileConfig.encryptionParams.strRecepientCertificatesList.Count == 0
				&& profileListComboBox.SelectedIndex != 0)
			{
				saveRecepientsToProfileCheckBox.Checked											=	false;
			}
			else
			{
				saveRecepientsToProfileCheckBox.Checked											=	true;
			}
			encFileMask.Text																	=	currentProfileConfig.encryptionParams.strEncryptedContainerFileMask;
			// Корректируем неверный параметр - но без разрешения пользователя не сохраняем
			if(encFileMask.Text.IndexOf(".") == (-1))
			{
				// An empty mask also lacks a dot, so it becomes a lone dot here. The fixed mask is
				// written to the profile file at once, and setting the text raises
				// encFileMask_TextChanged, which rebuilds the result name.
				MessageBox.Show("В профиле указано неверное расширение файлов зашифрованных контейнеров. Запись профиля будет скорректирована", "Ошибка параметров профиля");
				encFileMask.Text																=	"." + encFileMask.Text;
				currentProfileConfig.encryptionParams.strEncryptedContainerFileMask				=	encFileMask.Text;
				if(!currentProfileConfig.WriteProfile())
				{
					MessageBox.Show("Не удалось скорректировать параметры профиля", "Ошибка параметров профиля");
				}
			}


			
			// если результирующий имя файла не задан
			if(strResultFileName == "")
			{
				// The default result name is the source's file name plus the mask; example:
				// C:\d\a.txt with .enc gives a.txt.enc.
				if(strFileName != "")
				{
					encFileName.Text																=	strFileName.Substring(strFileName.LastIndexOf("\\") + 1) + encFileMask.Text;
				}
				else
				{
					System.Windows.Forms.MessageBox.Show("Передано пустое имя обрабатываемого файла. Мастер будет закрыт", "Ошибка входных параметров");
				}
			}
			
			
			// A folder is asked for only when no result path is preset, the folder mode does not
			// use the source folder and the folder field is still empty.
			bool			newLocalFolderSelection		=	true;
			if(strResultFileName != "" || resultFolderMode == (int)ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder
				|| encFileFolder.Text != "")
			{
				newLocalFolderSelection					=	false;
			}

			// Проверяем имя папки для результирующего файла
			if(newLocalFolderSelection)
			{
				ProfileFolderLoader	localFolderLoader										=	new ProfileFolderLoader(this);
				localFolderLoader.LoadResultFilesFolder(ref currentProfileConfig, ref encFileFolder, "зашифрованных контейнеров");
			}
			#endregion

			// Попадание на страницу выбор УЦ, для дальнейшего действия нужен выбранный УЦ
			if(profileListComboBox.SelectedIndex == 0)
			{
				// Setting the tab index raises EncryptionMaster_Selected, so the page checks run
				// on the way to the chosen page.
				EncryptionMaster.SelectedIndex													=	(int)EncryptionMasterPages.UserCertSelectionPage;
			}
			else if(currentProfileConfig.encryptionParams.strRecepientCertificatesList.Count != 0)
			{
				EncryptionMaster.SelectedIndex													=	(int)EncryptionMasterPages.RecepientCertListConfirmPage;
			}
			else
			{
				EncryptionMaster.SelectedIndex													=	(int)EncryptionMasterPages.RecepientCertSelectionPage;
			}
		}

		/// <summary>
		/// Checking the box on a saved profile that has no recipients marks the profile changed, so
		/// EncryptFile later offers to save the recipient list into it.
		/// </summary>
		private void saveRecepientsToProfileCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if(saveRecepientsToProfileCheckBox.Checked
				&& currentProfileConfig.encryptionParams.strRecepientCertificatesList.Count == 0
				&& profileListComboBox.SelectedIndex != 0)
			{
				bProfileWasChanged	=	true;
			}
		}

		private void button5_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;
		}

		private void button19_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;
		}

		private void button20_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex++;
		}

		private void button10_Click(object sender, System.EventArgs e)
		{
			EncryptionMaster.SelectedIndex--;
		}

		private void EncryptionMaster_Selected(object sender, System.Windows.Forms.TabControlEventArgs e)
		{
			#region Дополнительная проверка при переходах по страницам Мастера
			// Checks are cumulative: a jump past several pages runs each passed page's check in
			// order, and a failed check sends the wizard back to that page once the tab control has
			// finished changing page (Mono raises Selected before it shows the new page). The move
			// back raises Selected again for the page returned to.
			if(EncryptionMaster.SelectedIndex > (int)EncryptionMasterPages.UserCertSelectionPage)
			{
				// The user-certificate check gets the id shown in the text box along with the
				// profile, flags, tree and store list by ref.
				if(!EncryptionMasterTreeHandler.CertSelectionPageLeft(ref bUserCertificateWasSelected, ref currentProfileConfig, ref bProfileWasChanged, 
						ref currentProfileConfig.encryptionParams.strUserCert, this.selectedUserCertIdTextBox.Text, ref userCertificatesTree, ref userStoreAddress) )
				{
					BeginInvoke(new MethodInvoker(() => EncryptionMaster.SelectedIndex	=	(int)EncryptionMasterPages.UserCertSelectionPage));
					return ;
				}
			}

			if(EncryptionMaster.SelectedIndex > (int)EncryptionMasterPages.EncryptContainerFormatSelectionPage)
			{
				if(!EncryptionContainerFormatSelectionPageLeft())
				{
					BeginInvoke(new MethodInvoker(() => EncryptionMaster.SelectedIndex	=	(int)EncryptionMasterPages.EncryptContainerFormatSelectionPage));
					return ;
				}
			}

			if(EncryptionMaster.SelectedIndex > (int)EncryptionMasterPages.RecepientCertSelectionPage)
			{
				if(!RecepientCertSelectionPageLeft())
				{
					BeginInvoke(new MethodInvoker(() => EncryptionMaster.SelectedIndex	=	(int)EncryptionMasterPages.RecepientCertSelectionPage));
					return ;
				}
			}
			#endregion
		}

		/// <summary>
		/// Returns false when nothing is selected. For a saved, unchanged profile that has
		/// recipients, each selected id must be in the profile's list; the check runs only from the
		/// selection to the profile, so a selection that is a subset passes with no prompt.
		/// Otherwise the selection becomes the profile's list.
		/// </summary>
		private bool RecepientCertSelectionPageLeft()
		{
			if(strNewRecepientCertificatesList.Count == 0)
			{
				MessageBox.Show("Не выбраны сертификаты получателей зашифрованного сообщения! Для продолжения выберите сертификаты из списка.", "Ошибка списка сертификатов получателей");

				return false;
			}

			if(currentProfileConfig.strProfileName != ""
				&& currentProfileConfig.iProfileType != -1
				&& !bProfileWasChanged
				&& currentProfileConfig.encryptionParams.strRecepientCertificatesList.Count != 0)
			{
				foreach(string recepientsCertId in strNewRecepientCertificatesList)
				{
					bool localFound															=	false;
					foreach(string profileRecepientsCertId in currentProfileConfig.encryptionParams.strRecepientCertificatesList)
					{
						if(profileRecepientsCertId == recepientsCertId)
						{
							localFound														=	true;
							break;
						}
					}

					if(!localFound)
					{
						// Raised at the first selected id missing from the profile; the remaining
						// ids are not checked.
						DialogResult	localDlgResult	=	MessageBox.Show("Созданный список сертификатов получателей зашифрованного контейнера не совпадает со списком, сохраненным в данном профиле.\r\nВы действительно хотите изменить параметры профиля?", "Изменение идентификатора сертификата пользователя", MessageBoxButtons.YesNoCancel);

						if(localDlgResult == DialogResult.Yes)
						{
							// The profile now shares the selection list instance, so later
							// additions and removals change the profile's list too.
							currentProfileConfig.encryptionParams.strRecepientCertificatesList =	strNewRecepientCertificatesList;
							this.bProfileWasChanged											=	true;
							
							return true;
						}
						else
						{
							// No and Cancel both rebuild the recipient tree and selection from the
							// profile; No then moves on with the profile's list, Cancel stays on
							// the page.
							string	strIgnoreCertId											=	"";
							EncryptionMasterTreeHandler.ApplyCertIdFromProfile(ref strIgnoreCertId, ref recepientCertificatesTree, ref bRecepientCertificateWasSelected, ref encryptStoreAddress);
							selectedRecepientsCertificatesTree.Nodes.Clear();
							strNewRecepientCertificatesList.Clear();
							this.SetSelectedRecepientCertListFromProfile();

							return localDlgResult != DialogResult.Cancel;
						}
					}
				}
			}
			else
			{
				currentProfileConfig.encryptionParams.strRecepientCertificatesList			=	strNewRecepientCertificatesList;
				return true;
			}

			return true;
		}

		/// <summary>
		/// Copies the saved profile's recipients into the selection by finding each id among the
		/// certificate nodes under each store node. Returns false at the first id not found, after
		/// clearing the profile's list and marking it changed; ids found before it stay selected.
		/// Example: profile A, X with only A present leaves A selected and the profile list empty.
		/// </summary>
		private bool SetSelectedRecepientCertListFromProfile()
		{
			// The first combo item has no saved recipients, so nothing is added and true is
			// returned.
			if(profileListComboBox.SelectedIndex != 0)
			{
				for(int iter = 0; iter < currentProfileConfig.encryptionParams.strRecepientCertificatesList.Count; iter++)
				{
					bool			localFound													=	false;
					// The first store holding the id is enough; the search ends there.
					for(int firstLevelIter = 0; !localFound && firstLevelIter < recepientCertificatesTree.Nodes.Count; firstLevelIter++)
					{
						for(int secondLevelIter = 0; secondLevelIter < recepientCertificatesTree.Nodes[firstLevelIter].Nodes.Count; secondLevelIter++)
						{
							TreeNode	SecondLevelNode									=	recepientCertificatesTree.Nodes[firstLevelIter].Nodes[secondLevelIter];

							if(SecondLevelNode.Text != ""
								&& SecondLevelNode.Text == currentProfileConfig.encryptionParams.strRecepientCertificatesList[iter])
							{
								// A clone is added so the node can sit in the second tree while
								// the original stays in the store tree.
								TreeNode	cloneNode									=	(TreeNode)SecondLevelNode.Clone();

								selectedRecepientsCertificatesTree.Nodes.Add(cloneNode);
								this.strNewRecepientCertificatesList.Add(cloneNode.Text);
								localFound													=	true;
								break ;
							}
						}
					}

					if(!localFound)
					{
						MessageBox.Show("Указанный в профиле список сертификатов получателей зашифрованного контейнера не соответствует содержимому выбранного хранилища.\r\nПараметр будет сброшен.", "Ошибка параметров профиля");
						currentProfileConfig.encryptionParams.strRecepientCertificatesList	=	new System.Collections.Generic.List<String>(0);
						bProfileWasChanged													=	true;
						
						return false;
					}
				}
			}
			
			return true;
		}

		#region Отлов события выбора сертификата из дерева сертификатов пользователя
		/// <summary>
		/// A certificate node fills the id box; a store node is deselected; a deeper node is
		/// replaced by its parent, which raises this handler again at certificate level.
		/// </summary>
		private void userCertificatesTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(userCertificatesTree.SelectedNode != null
				&& userCertificatesTree.SelectedNode.Text != "")
			{
				if(userCertificatesTree.SelectedNode.Level == (int)PKITreeHandler.TreeLevels.CERTIFICATE)
				{
					selectedUserCertIdTextBox.Text												=	userCertificatesTree.SelectedNode.Text;
					bUserCertificateWasSelected													=	true;
				}
				else if(userCertificatesTree.SelectedNode.Level == (int)PKITreeHandler.TreeLevels.STORE)
				{
					userCertificatesTree.SelectedNode											=	null;
				}
				else
				{
					userCertificatesTree.SelectedNode											=	userCertificatesTree.SelectedNode.Parent;
				}
			}
		}
		#endregion

		/// <summary>
		/// Fills the user tree lazily, only when it is still empty on entering the page.
		/// </summary>
		private void EncryptionMasterPage1_Enter(object sender, System.EventArgs e)
		{
			if(userCertificatesTree.Nodes.Count == 0)
			{
				EncryptionMasterTreeHandler.ApplyCertIdFromProfile(ref currentProfileConfig.encryptionParams.strUserCert, ref userCertificatesTree, ref bUserCertificateWasSelected, ref userStoreAddress);
			}

			userCertificatesTree.Focus();
		}

		/// <summary>
		/// Removes selected recipients whose id no longer appears under any store in the recipient
		/// tree and lists their ids in one warning. Missing nodes are collected first and removed
		/// after the loop, so the collection being enumerated is not changed.
		/// </summary>
		private void CheckRecepientsCertList()
		{
			System.Collections.Generic.List<TreeNode>	missedCertificates	=	new System.Collections.Generic.List<TreeNode>(0);
			string										strCertId			=	"";
			foreach(TreeNode cert in selectedRecepientsCertificatesTree.Nodes)
			{
				bool									localIsFound		=	false;
				foreach(TreeNode store in recepientCertificatesTree.Nodes)
				{
					foreach(TreeNode storeCert in store.Nodes)
					{
						if(cert.Text == storeCert.Text)
						{
							localIsFound				=	true;
							break ;
						}
					}
				}

				if(!localIsFound)
				{
					missedCertificates.Add(cert);
					strCertId							+=	cert.Text + "\r\n";
				}
			}

			if(strCertId != "" && missedCertificates.Count > 0)
			{
				MessageBox.Show("Сертификаты получателей с данными идентификаторами:\r\n" + strCertId + "отсутствуют в выбранном хранилище сертификатов. Они будут удалены из списка получателей зашифрованного контейнера."
					, "Выбор сертификатов получателей зашифрованного контейнера", MessageBoxButtons.OK, MessageBoxIcon.Warning);

				foreach(TreeNode cert in missedCertificates)
				{
					selectedRecepientsCertificatesTree.Nodes.Remove(cert);
					strNewRecepientCertificatesList.Remove(cert.Text);
				}
			}
		}

		/// <summary>
		/// The recipient tree is filled only when empty; then an empty selection is rebuilt from
		/// the profile, and a non-empty one is checked against the current stores.
		/// </summary>
		private void EncryptionMasterPage3_Enter(object sender, System.EventArgs e)
		{
			if(recepientCertificatesTree.Nodes.Count == 0)
			{
				string						strCertId			=	"";
				recepientCertificatesTree.Nodes.Clear();
				EncryptionMasterTreeHandler.ApplyCertIdFromProfile(ref strCertId, ref recepientCertificatesTree, ref bRecepientCertificateWasSelected, ref encryptStoreAddress);
			}

			if(selectedRecepientsCertificatesTree.Nodes.Count == 0)
			{
				this.SetSelectedRecepientCertListFromProfile();
			}
			else
			{
				CheckRecepientsCertList();
			}

			recepientCertificatesTree.Focus();
		}

		/// <summary>
		/// A certificate node is added; a store node adds clones of all its certificates after
		/// confirmation; a deeper node adds its parent certificate. Duplicates are refused in
		/// addNodeToRecepientsList.
		/// </summary>
		private void AddCertificateToSelected_Click(object sender, System.EventArgs e)
		{
			if(recepientCertificatesTree.SelectedNode != null
				&& recepientCertificatesTree.SelectedNode.Text != "")
			{
				TreeNode					nodeToAdd;

				if(recepientCertificatesTree.SelectedNode.Level == (int)PKITreeHandler.TreeLevels.CERTIFICATE)
				{
					nodeToAdd				=	recepientCertificatesTree.SelectedNode;
					addNodeToRecepientsList(ref nodeToAdd);
				}
				else if(recepientCertificatesTree.SelectedNode.Level == (int)PKITreeHandler.TreeLevels.STORE)
				{
					if(MessageBox.Show("Выбрано хранилище сертификатов получателей. Добавить все сертификаты хранилища в список получателей?", "Выбор сертификатов получателей зашифрованного сообщения", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						for(int iter = 0; iter < recepientCertificatesTree.SelectedNode.Nodes.Count; iter++)
						{
							TreeNode	nodeToAdd2			=	(TreeNode)recepientCertificatesTree.SelectedNode.Nodes[iter].Clone();
							addNodeToRecepientsList(ref nodeToAdd2);		
						}
					}
					else
					{
						return ;
					}

					return ;
				}
				else
				{
					nodeToAdd				=	recepientCertificatesTree.SelectedNode.Parent;
					addNodeToRecepientsList(ref nodeToAdd);
				}
				
			}
		}

		/// <summary>
		/// Duplicates are detected by node text; example: adding A twice shows the message the
		/// second time and keeps one A. A new entry is cloned into the tree and its text appended
		/// to the list, keeping the two in step.
		/// </summary>
		private void addNodeToRecepientsList(ref TreeNode clickedNode)
		{
			bool						localIsFound			=	false;
			for(int iter = 0; iter < selectedRecepientsCertificatesTree.Nodes.Count; iter++)
			{
				TreeNode				node					=	selectedRecepientsCertificatesTree.Nodes[iter];
				
				if(clickedNode.Text == node.Text)
				{
					localIsFound								=	true;
				}
			}

			if(localIsFound)
			{
				MessageBox.Show("Данный сертификат уже находится в списке выбранных сертификатов получателей зашифрованного контейнера", "Ошибка добавления сертификата в список получателей");
			}
			else
			{
				TreeNode			cloneNode					=	(TreeNode)clickedNode.Clone();

				selectedRecepientsCertificatesTree.Nodes.Add(cloneNode);
				strNewRecepientCertificatesList.Add(cloneNode.Text);
			}
		}

		/// <summary>
		/// A root node is the certificate, a child is resolved to its parent. When the id is not in
		/// the list the message is shown, but the node is still removed from the tree.
		/// </summary>
		private void RemoveCertificateFromSelected_Click(object sender, System.EventArgs e)
		{
			if(selectedRecepientsCertificatesTree.SelectedNode != null
				&& selectedRecepientsCertificatesTree.SelectedNode.Text != "")
			{
				TreeNode	nodeToDelete;

				if(selectedRecepientsCertificatesTree.SelectedNode.Level != 0)
				{
					nodeToDelete				=	selectedRecepientsCertificatesTree.SelectedNode.Parent;
				}
				else
				{
					nodeToDelete				=	selectedRecepientsCertificatesTree.SelectedNode;
				}

				if(!strNewRecepientCertificatesList.Remove(nodeToDelete.Text))
				{
					MessageBox.Show("Не удалось удалить сертификат из списка получателей!", "Ошибка удаления сертификата из списка получателей");
				}
				selectedRecepientsCertificatesTree.Nodes.Remove(nodeToDelete);
			}
		}

		#region Дополнительная проверка при уходе со страницы "Выбор формата зашифрованного контейнера"
		/// <summary>
		/// Same rule as the name page for the base64 flag: a saved, unchanged profile is only
		/// altered after Yes; No restores the box and continues; Cancel restores it and stays on
		/// the page. New or already changed profiles take the box value silently.
		/// </summary>
		private bool EncryptionContainerFormatSelectionPageLeft()
		{
			if(currentProfileConfig.strProfileName != ""
				&& currentProfileConfig.iProfileType != -1
				&& !bProfileWasChanged)
			{	
				if(base64CheckBox.Checked != currentProfileConfig.encryptionParams.bUseBase64
					&& !bProfileWasChanged)
				{
					DialogResult		localDlgResult	=	MessageBox.Show("Вы уверены, что хотите изменить настройки данного профиля?", "Изменение формата сохранения зашифрованного контейнера", MessageBoxButtons.YesNoCancel);

					if(localDlgResult == DialogResult.Yes)
					{
						currentProfileConfig.encryptionParams.bUseBase64				=	base64CheckBox.Checked;
						bProfileWasChanged												=	true;
					}
					else
					{
						base64CheckBox.Checked											=	currentProfileConfig.encryptionParams.bUseBase64;
						if(localDlgResult == DialogResult.Cancel)
						{
							return false;
						}
					}
				}
			}
			else
			{
				currentProfileConfig.encryptionParams.bUseBase64						=	base64CheckBox.Checked;
			}

			return true;
		}
		#endregion

		#region Отлов событий выбора сертификатов
		/// <summary>
		/// Selecting on every click, including right clicks, makes the context menu commands act on
		/// the node the user clicked.
		/// </summary>
		private void recepientCertificatesTree_NodeMouseClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
		{
			recepientCertificatesTree.SelectedNode	=	e.Node;
		}

		private void selectedRecepientsCertificatesTree_NodeMouseClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
		{
			selectedRecepientsCertificatesTree.SelectedNode	=	e.Node;
		}

		private void userCertificatesTree_NodeMouseClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
		{
			userCertificatesTree.SelectedNode	=	e.Node;
		}
		#endregion

		/// <summary>
		/// A mask typed without a dot gets one in front; example: enc becomes .enc and the name
		/// becomes a.txt.enc. The result name is rebuilt from the source name on every change,
		/// replacing any name typed by hand.
		/// </summary>
		private void encFileMask_TextChanged(object sender, System.EventArgs e)
		{
			if(encFileMask.Text != ""
				&& encFileMask.Text.IndexOf(".") == -1)
			{
				// Clearing and appending raises this handler again for each step; AppendText
				// leaves the caret after the inserted text, so typing continues at the end.
				string localTemp		=	encFileMask.Text;
				encFileMask.Text		=	"";
				encFileMask.AppendText(".");
				encFileMask.AppendText(localTemp);
			}
			encFileName.Text			=	strFileName.Substring(strFileName.LastIndexOf("\\") + 1) + encFileMask.Text;
		}

		private void browseResultFolderButton_Click(object sender, System.EventArgs e)
		{
			#region Выбор папки с результирующими файлами
			try
			{
				// A locked folder, set from a preset result path or from the source folder, is
				// never replaced from here.
				if(encFileFolder.ReadOnly)
				{
					return;
				}

				string					labelText	=	"Выберите папку для сохранения полученных зашифрованных контейнеров:";
				string					pathName	=	"";
				string					tempPath	=	"";
				
				// The picker starts in the current folder, or in the source file's folder,
				// backslash included, when the field is empty.
				if(encFileFolder.Text != "")
				{
					tempPath						=	encFileFolder.Text;
				}
				else 
				{
					tempPath						=	this.strFileName.Substring(0, this.strFileName.LastIndexOf("\\") + 1);
				}
				ProfileFolderLoader	profileFolderLoader	=	new ProfileFolderLoader(this);
				profileFolderLoader.SelectFileFolder(labelText, tempPath, out pathName);

				encFileFolder.Text						=	pathName;
			}
			catch(IOException exc)
			{
				MessageBox.Show("Произошла ошибка при выборе папки для сохранения полученного зашифрованного контейнера. Сообщение об ошибке:\r\n"
					+ exc.Message + "\r\nПожалуйста, выберите другую папку", "Ошибка выбора папки для сохранения полученного зашифрованного контейнера", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			#endregion
		}

		/// <summary>
		/// Clicking the editable folder field opens the same folder picker.
		/// </summary>
		private void encFileFolder_Click(object sender, System.EventArgs e)
		{
			if(encFileFolder.ReadOnly)
			{
				return;
			}

			browseResultFolderButton_Click(sender, e);
		}

		private void button8_Click(object sender, System.EventArgs e)
		{
			AddCertificateToSelected_Click(sender, e);		
		}

		private void button4_Click(object sender, System.EventArgs e)
		{
			RemoveCertificateFromSelected_Click(sender, e);		
		}

		/// <summary>
		/// Shared by the Settings buttons on all four pages. After the dialog the store lists and
		/// folder mode are taken from its configuration and the wizard is reinitialized with the
		/// current profile name, or an empty name for the first combo item.
		/// </summary>
		private void SettingsButton_Click(object sender, System.EventArgs e)
		{
			ContextMenuHandlerConfiguration contextMenuHandlerConfigWindow	=	new ContextMenuHandlerConfiguration();
			contextMenuHandlerConfigWindow.ShowDialog(this);
			userStoreAddress												=	contextMenuHandlerConfigWindow.CurrentConfiguration.UserStoreAddressList;
			encryptStoreAddress												=	contextMenuHandlerConfigWindow.CurrentConfiguration.EncryptStoreAddressList;

			// Обновляем параметры
			this.InitializeMaster(this.profileListComboBox.SelectedIndex != 0 ? this.profileListComboBox.Items[this.profileListComboBox.SelectedIndex].ToString() : "", this.bSilentMode, (int)contextMenuHandlerConfigWindow.CurrentConfiguration.ResultFolderMode);
			// Called directly because InitializeMaster may reselect the same index, which raises
			// no SelectedIndexChanged, so the profile would not otherwise be reloaded.
			this.profileListComboBox_SelectedIndexChanged(null, null);
		}

		private void refreshUserButton_Click(object sender, System.EventArgs e)
		{
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			this.EncryptionMasterTreeHandler.RefreshCertStoresAndCertsTree(ref this.userCertificatesTree, false);
			// The rebuilt tree is expanded one level so each store's certificates are visible.
			foreach(TreeNode node in this.userCertificatesTree.Nodes)
			{
				node.Expand();
			}

			this.Cursor = System.Windows.Forms.Cursors.Default;
		}

		private void refreshRecepientsButton_Click(object sender, System.EventArgs e)
		{
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			this.EncryptionMasterTreeHandler.RefreshCertStoresAndCertsTree(ref this.recepientCertificatesTree, false);
			foreach(TreeNode node in this.recepientCertificatesTree.Nodes)
			{
				node.Expand();
			}

			// After the refresh the selection is rebuilt when empty, or pruned of certificates the
			// refreshed stores no longer hold.
			if(this.selectedRecepientsCertificatesTree.Nodes.Count == 0)
			{
				this.SetSelectedRecepientCertListFromProfile();
			}
			else
			{
				CheckRecepientsCertList();
			}
			this.Cursor = System.Windows.Forms.Cursors.Default;
		}

		private void browseResultFile_Click(object sender, System.EventArgs e)
		{
			#region Выбор папки с результирующими файлами
			string					labelText				=	"Выберите файл для сохранения полученной цифровой подписи:";
			string					pathName				=	"";
			string					tempPath				=	"";
			string					outFileName				=	"";

			if(encFileFolder.Text != "")
			{
				tempPath						=	encFileFolder.Text;
			}
			else 
			{
				tempPath						=	this.strFileName.Substring(0, this.strFileName.LastIndexOf("\\") + 1);
			}

			ProfileFolderLoader	profileFolderLoader	=	new ProfileFolderLoader(this);
			profileFolderLoader.SelectFileName(labelText, tempPath, out pathName, out outFileName);

			// The chosen folder is applied only when the field is editable, while a chosen name is
			// always applied.
			if(!string.IsNullOrEmpty(pathName) && !encFileFolder.ReadOnly)
			{
				encFileFolder.Text						=	pathName;
			}

			if(!string.IsNullOrEmpty(outFileName))
			{
				encFileName.Text						=	outFileName;
			}

			#endregion
		}

		/// <summary>
		/// Drops the TopMost state set on first initialization, so the wizard stops covering other
		/// windows once it has focus.
		/// </summary>
		private void EncryptionForm_GotFocus(object sender, System.EventArgs e)
		{
			TopMost								=	false;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Builds the four tab pages in the order they are added to EncryptionMaster: user
		/// certificate, container format, recipients, file name. Each page carries its own profile
		/// combo starting with one designer-added item and a Settings button wired to the same
		/// handler; the recipient page's Next button is the form's AcceptButton.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.Label label2;
			System.Windows.Forms.Label label1;
			System.Windows.Forms.Label label6;
			System.Windows.Forms.Label label10;
			System.Windows.Forms.Label label11;
			System.Windows.Forms.Label label15;
			System.Windows.Forms.Label label18;
			System.Windows.Forms.Label label3;
			System.Windows.Forms.Label label4;
			System.Windows.Forms.Label label7;
			System.Windows.Forms.Label label8;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EncryptionForm));
			this.EncryptionMaster = new System.Windows.Forms.TabControl();
			this.EncryptionMasterPage1 = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.profileListComboBox = new System.Windows.Forms.ComboBox();
			this.refreshUserButton = new System.Windows.Forms.Button();
			this.SettingsButton = new System.Windows.Forms.Button();
			this.selectedUserCertIdTextBox = new System.Windows.Forms.TextBox();
			this.button7 = new System.Windows.Forms.Button();
			this.userCertificatesTree = new System.Windows.Forms.TreeView();
			this.EncryptionMasterPage2 = new System.Windows.Forms.TabPage();
			this.SettingsButton2 = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.profileListComboBox3 = new System.Windows.Forms.ComboBox();
			this.button14 = new System.Windows.Forms.Button();
			this.button15 = new System.Windows.Forms.Button();
			this.base64CheckBox = new System.Windows.Forms.CheckBox();
			this.EncryptionMasterPage3 = new System.Windows.Forms.TabPage();
			this.saveRecepientsToProfileCheckBox = new System.Windows.Forms.CheckBox();
			this.SettingsButton1 = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.profileListComboBox2 = new System.Windows.Forms.ComboBox();
			this.refreshRecepientsButton = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.button8 = new System.Windows.Forms.Button();
			this.selectedRecepientsCertificatesTree = new System.Windows.Forms.TreeView();
			this.button11 = new System.Windows.Forms.Button();
			this.button12 = new System.Windows.Forms.Button();
			this.recepientCertificatesTree = new System.Windows.Forms.TreeView();
			this.EncryptionMasterPage4 = new System.Windows.Forms.TabPage();
			this.SettingsButton3 = new System.Windows.Forms.Button();
			this.browseResultFileButton = new System.Windows.Forms.Button();
			this.label12 = new System.Windows.Forms.Label();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.profileListComboBox4 = new System.Windows.Forms.ComboBox();
			this.saveNewProfileCheckBox = new System.Windows.Forms.CheckBox();
			this.button16 = new System.Windows.Forms.Button();
			this.button17 = new System.Windows.Forms.Button();
			this.browseResultFolderButton = new System.Windows.Forms.Button();
			this.encFileFolder = new System.Windows.Forms.TextBox();
			this.encFileName = new System.Windows.Forms.TextBox();
			this.encFileMask = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.button3 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.textBox1 = new System.Windows.Forms.TextBox();
			label2 = new System.Windows.Forms.Label();
			label1 = new System.Windows.Forms.Label();
			label6 = new System.Windows.Forms.Label();
			label10 = new System.Windows.Forms.Label();
			label11 = new System.Windows.Forms.Label();
			label15 = new System.Windows.Forms.Label();
			label18 = new System.Windows.Forms.Label();
			label3 = new System.Windows.Forms.Label();
			label4 = new System.Windows.Forms.Label();
			label7 = new System.Windows.Forms.Label();
			label8 = new System.Windows.Forms.Label();
			this.EncryptionMaster.SuspendLayout();
			this.EncryptionMasterPage1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.EncryptionMasterPage2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.EncryptionMasterPage3.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.EncryptionMasterPage4.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.SuspendLayout();
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(35, 65);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(255, 13);
			label2.TabIndex = 3;
			label2.Text = "Список доступных хранилищ по данному адресу:";
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(35, 20);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(458, 13);
			label1.TabIndex = 1;
			label1.Text = "Введите адрес для поиска доступных хранилищ (по умолчанию - локальные хранилища):";
			// 
			// label6
			// 
			label6.AutoSize = true;
			label6.Location = new System.Drawing.Point(14, 50);
			label6.Name = "label6";
			label6.Size = new System.Drawing.Size(291, 13);
			label6.TabIndex = 9;
			label6.Text = "Список доступных сертификатов в данных хранилищах:";
			// 
			// label10
			// 
			label10.AutoSize = true;
			label10.Location = new System.Drawing.Point(14, 50);
			label10.Name = "label10";
			label10.Size = new System.Drawing.Size(244, 13);
			label10.TabIndex = 9;
			label10.Text = "Список доступных сертификатов получателей:";
			// 
			// label11
			// 
			label11.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			label11.Location = new System.Drawing.Point(14, 94);
			label11.Name = "label11";
			label11.Size = new System.Drawing.Size(558, 45);
			label11.TabIndex = 17;
			label11.Text = resources.GetString("label11.Text");
			// 
			// label15
			// 
			label15.AutoSize = true;
			label15.Location = new System.Drawing.Point(324, 50);
			label15.Name = "label15";
			label15.Size = new System.Drawing.Size(248, 13);
			label15.TabIndex = 17;
			label15.Text = "Список выбранных сертификатов получателей:\r\n";
			// 
			// label18
			// 
			label18.AutoSize = true;
			label18.Location = new System.Drawing.Point(14, 323);
			label18.Name = "label18";
			label18.Size = new System.Drawing.Size(223, 13);
			label18.TabIndex = 26;
			label18.Text = "Идентификатор выбранного сертификата:";
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.Location = new System.Drawing.Point(6, 16);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(319, 13);
			label3.TabIndex = 20;
			label3.Text = "Имя выбранного профиля для выполнения данной операции:";
			// 
			// label4
			// 
			label4.AutoSize = true;
			label4.Location = new System.Drawing.Point(6, 16);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(292, 13);
			label4.TabIndex = 20;
			label4.Text = "Выбранный профиль для выполнения данной операции:";
			// 
			// label7
			// 
			label7.AutoSize = true;
			label7.Location = new System.Drawing.Point(6, 16);
			label7.Name = "label7";
			label7.Size = new System.Drawing.Size(319, 13);
			label7.TabIndex = 20;
			label7.Text = "Имя выбранного профиля для выполнения данной операции:";
			// 
			// label8
			// 
			label8.AutoSize = true;
			label8.Location = new System.Drawing.Point(6, 16);
			label8.Name = "label8";
			label8.Size = new System.Drawing.Size(319, 13);
			label8.TabIndex = 20;
			label8.Text = "Имя выбранного профиля для выполнения данной операции:";
			// 
			// EncryptionMaster
			// 
			this.EncryptionMaster.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			this.EncryptionMaster.Controls.Add(this.EncryptionMasterPage1);
			this.EncryptionMaster.Controls.Add(this.EncryptionMasterPage2);
			this.EncryptionMaster.Controls.Add(this.EncryptionMasterPage3);
			this.EncryptionMaster.Controls.Add(this.EncryptionMasterPage4);
			this.EncryptionMaster.Dock = System.Windows.Forms.DockStyle.Fill;
			this.EncryptionMaster.Location = new System.Drawing.Point(0, 0);
			this.EncryptionMaster.Name = "EncryptionMaster";
			this.EncryptionMaster.SelectedIndex = 0;
			this.EncryptionMaster.Size = new System.Drawing.Size(594, 437);
			this.EncryptionMaster.TabIndex = 0;
			this.EncryptionMaster.Selected += new System.Windows.Forms.TabControlEventHandler(this.EncryptionMaster_Selected);
			// 
			// EncryptionMasterPage1
			// 
			this.EncryptionMasterPage1.Controls.Add(this.groupBox2);
			this.EncryptionMasterPage1.Controls.Add(this.refreshUserButton);
			this.EncryptionMasterPage1.Controls.Add(this.SettingsButton);
			this.EncryptionMasterPage1.Controls.Add(label18);
			this.EncryptionMasterPage1.Controls.Add(this.selectedUserCertIdTextBox);
			this.EncryptionMasterPage1.Controls.Add(this.button7);
			this.EncryptionMasterPage1.Controls.Add(label6);
			this.EncryptionMasterPage1.Controls.Add(this.userCertificatesTree);
			this.EncryptionMasterPage1.Location = new System.Drawing.Point(4, 25);
			this.EncryptionMasterPage1.Name = "EncryptionMasterPage1";
			this.EncryptionMasterPage1.Padding = new System.Windows.Forms.Padding(3);
			this.EncryptionMasterPage1.Size = new System.Drawing.Size(586, 408);
			this.EncryptionMasterPage1.TabIndex = 3;
			this.EncryptionMasterPage1.Text = "Выбор сертификата пользователя";
			this.EncryptionMasterPage1.UseVisualStyleBackColor = true;
			this.EncryptionMasterPage1.Enter += new System.EventHandler(this.EncryptionMasterPage1_Enter);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(label3);
			this.groupBox2.Controls.Add(this.profileListComboBox);
			this.groupBox2.Location = new System.Drawing.Point(8, 5);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(570, 42);
			this.groupBox2.TabIndex = 41;
			this.groupBox2.TabStop = false;
			// 
			// profileListComboBox
			// 
			this.profileListComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.profileListComboBox.FormattingEnabled = true;
			this.profileListComboBox.Items.AddRange(new object[] {
			"новый профиль"});
			this.profileListComboBox.Location = new System.Drawing.Point(331, 13);
			this.profileListComboBox.Name = "profileListComboBox";
			this.profileListComboBox.Size = new System.Drawing.Size(233, 21);
			this.profileListComboBox.TabIndex = 19;
			this.profileListComboBox.SelectedIndexChanged += new System.EventHandler(this.profileListComboBox_SelectedIndexChanged);
			// 
			// refreshUserButton
			// 
			this.refreshUserButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.refreshUserButton.Location = new System.Drawing.Point(497, 66);
			this.refreshUserButton.Name = "refreshUserButton";
			this.refreshUserButton.Size = new System.Drawing.Size(75, 23);
			this.refreshUserButton.TabIndex = 28;
			this.refreshUserButton.Text = "Обновить";
			this.refreshUserButton.UseVisualStyleBackColor = true;
			this.refreshUserButton.Click += new System.EventHandler(this.refreshUserButton_Click);
			// 
			// SettingsButton
			// 
			this.SettingsButton.Location = new System.Drawing.Point(326, 365);
			this.SettingsButton.Name = "SettingsButton";
			this.SettingsButton.Size = new System.Drawing.Size(120, 30);
			this.SettingsButton.TabIndex = 27;
			this.SettingsButton.Text = "Настройки";
			this.SettingsButton.UseVisualStyleBackColor = true;
			this.SettingsButton.Click += new System.EventHandler(this.SettingsButton_Click);
			// 
			// selectedUserCertIdTextBox
			// 
			this.selectedUserCertIdTextBox.Location = new System.Drawing.Point(17, 339);
			this.selectedUserCertIdTextBox.Name = "selectedUserCertIdTextBox";
			this.selectedUserCertIdTextBox.ReadOnly = true;
			this.selectedUserCertIdTextBox.Size = new System.Drawing.Size(555, 20);
			this.selectedUserCertIdTextBox.TabIndex = 25;
			this.selectedUserCertIdTextBox.TabStop = false;
			// 
			// button7
			// 
			this.button7.Location = new System.Drawing.Point(452, 365);
			this.button7.Name = "button7";
			this.button7.Size = new System.Drawing.Size(120, 30);
			this.button7.TabIndex = 10;
			this.button7.Text = "Далее";
			this.button7.UseVisualStyleBackColor = true;
			this.button7.Click += new System.EventHandler(this.button7_Click);
			// 
			// userCertificatesTree
			// 
			this.userCertificatesTree.Location = new System.Drawing.Point(17, 66);
			this.userCertificatesTree.Name = "userCertificatesTree";
			this.userCertificatesTree.Size = new System.Drawing.Size(555, 244);
			this.userCertificatesTree.TabIndex = 8;
			this.userCertificatesTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.userCertificatesTree_AfterSelect);
			this.userCertificatesTree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.userCertificatesTree_NodeMouseClick);
			// 
			// EncryptionMasterPage2
			// 
			this.EncryptionMasterPage2.Controls.Add(this.SettingsButton2);
			this.EncryptionMasterPage2.Controls.Add(this.groupBox3);
			this.EncryptionMasterPage2.Controls.Add(label11);
			this.EncryptionMasterPage2.Controls.Add(this.button14);
			this.EncryptionMasterPage2.Controls.Add(this.button15);
			this.EncryptionMasterPage2.Controls.Add(this.base64CheckBox);
			this.EncryptionMasterPage2.Location = new System.Drawing.Point(4, 25);
			this.EncryptionMasterPage2.Name = "EncryptionMasterPage2";
			this.EncryptionMasterPage2.Size = new System.Drawing.Size(586, 408);
			this.EncryptionMasterPage2.TabIndex = 6;
			this.EncryptionMasterPage2.Text = "Выбор формата зашифрованного файла";
			this.EncryptionMasterPage2.UseVisualStyleBackColor = true;
			// 
			// SettingsButton2
			// 
			this.SettingsButton2.Location = new System.Drawing.Point(326, 365);
			this.SettingsButton2.Name = "SettingsButton2";
			this.SettingsButton2.Size = new System.Drawing.Size(120, 30);
			this.SettingsButton2.TabIndex = 43;
			this.SettingsButton2.Text = "Настройки";
			this.SettingsButton2.UseVisualStyleBackColor = true;
			this.SettingsButton2.Click += new System.EventHandler(this.SettingsButton_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(label7);
			this.groupBox3.Controls.Add(this.profileListComboBox3);
			this.groupBox3.Location = new System.Drawing.Point(8, 5);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(570, 42);
			this.groupBox3.TabIndex = 41;
			this.groupBox3.TabStop = false;
			// 
			// profileListComboBox3
			// 
			this.profileListComboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.profileListComboBox3.FormattingEnabled = true;
			this.profileListComboBox3.Items.AddRange(new object[] {
			"новый профиль"});
			this.profileListComboBox3.Location = new System.Drawing.Point(331, 13);
			this.profileListComboBox3.Name = "profileListComboBox3";
			this.profileListComboBox3.Size = new System.Drawing.Size(233, 21);
			this.profileListComboBox3.TabIndex = 19;
			this.profileListComboBox3.SelectedIndexChanged += new System.EventHandler(this.profileListComboBox3_SelectedIndexChanged);
			// 
			// button14
			// 
			this.button14.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.button14.Location = new System.Drawing.Point(17, 365);
			this.button14.Name = "button14";
			this.button14.Size = new System.Drawing.Size(120, 30);
			this.button14.TabIndex = 16;
			this.button14.Text = "Назад";
			this.button14.UseVisualStyleBackColor = true;
			this.button14.Click += new System.EventHandler(this.button14_Click);
			// 
			// button15
			// 
			this.button15.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.button15.Location = new System.Drawing.Point(452, 365);
			this.button15.Name = "button15";
			this.button15.Size = new System.Drawing.Size(120, 30);
			this.button15.TabIndex = 15;
			this.button15.Text = "Далее";
			this.button15.UseVisualStyleBackColor = true;
			this.button15.Click += new System.EventHandler(this.button15_Click);
			// 
			// base64CheckBox
			// 
			this.base64CheckBox.AutoSize = true;
			this.base64CheckBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.base64CheckBox.Location = new System.Drawing.Point(17, 74);
			this.base64CheckBox.Name = "base64CheckBox";
			this.base64CheckBox.Size = new System.Drawing.Size(294, 17);
			this.base64CheckBox.TabIndex = 3;
			this.base64CheckBox.Text = "Сохранить зашифрованный файл в формате Base 64";
			this.base64CheckBox.UseVisualStyleBackColor = true;
			// 
			// EncryptionMasterPage3
			// 
			this.EncryptionMasterPage3.Controls.Add(this.saveRecepientsToProfileCheckBox);
			this.EncryptionMasterPage3.Controls.Add(this.SettingsButton1);
			this.EncryptionMasterPage3.Controls.Add(this.groupBox1);
			this.EncryptionMasterPage3.Controls.Add(this.refreshRecepientsButton);
			this.EncryptionMasterPage3.Controls.Add(this.button4);
			this.EncryptionMasterPage3.Controls.Add(this.button8);
			this.EncryptionMasterPage3.Controls.Add(label15);
			this.EncryptionMasterPage3.Controls.Add(this.selectedRecepientsCertificatesTree);
			this.EncryptionMasterPage3.Controls.Add(this.button11);
			this.EncryptionMasterPage3.Controls.Add(this.button12);
			this.EncryptionMasterPage3.Controls.Add(label10);
			this.EncryptionMasterPage3.Controls.Add(this.recepientCertificatesTree);
			this.EncryptionMasterPage3.Location = new System.Drawing.Point(4, 25);
			this.EncryptionMasterPage3.Name = "EncryptionMasterPage3";
			this.EncryptionMasterPage3.Padding = new System.Windows.Forms.Padding(3);
			this.EncryptionMasterPage3.Size = new System.Drawing.Size(586, 408);
			this.EncryptionMasterPage3.TabIndex = 5;
			this.EncryptionMasterPage3.Text = "Выбор сертификатов получателей";
			this.EncryptionMasterPage3.UseVisualStyleBackColor = true;
			this.EncryptionMasterPage3.Enter += new System.EventHandler(this.EncryptionMasterPage3_Enter);
			// 
			// saveRecepientsToProfileCheckBox
			// 
			this.saveRecepientsToProfileCheckBox.AutoSize = true;
			this.saveRecepientsToProfileCheckBox.Checked = true;
			this.saveRecepientsToProfileCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.saveRecepientsToProfileCheckBox.Location = new System.Drawing.Point(17, 342);
			this.saveRecepientsToProfileCheckBox.Name = "saveRecepientsToProfileCheckBox";
			this.saveRecepientsToProfileCheckBox.Size = new System.Drawing.Size(240, 17);
			this.saveRecepientsToProfileCheckBox.TabIndex = 43;
			this.saveRecepientsToProfileCheckBox.Text = "Сохранить список получателей в профиле";
			this.saveRecepientsToProfileCheckBox.UseVisualStyleBackColor = true;
			this.saveRecepientsToProfileCheckBox.CheckedChanged += new System.EventHandler(this.saveRecepientsToProfileCheckBox_CheckedChanged);
			// 
			// SettingsButton1
			// 
			this.SettingsButton1.Location = new System.Drawing.Point(326, 365);
			this.SettingsButton1.Name = "SettingsButton1";
			this.SettingsButton1.Size = new System.Drawing.Size(120, 30);
			this.SettingsButton1.TabIndex = 42;
			this.SettingsButton1.Text = "Настройки";
			this.SettingsButton1.UseVisualStyleBackColor = true;
			this.SettingsButton1.Click += new System.EventHandler(this.SettingsButton_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(label4);
			this.groupBox1.Controls.Add(this.profileListComboBox2);
			this.groupBox1.Location = new System.Drawing.Point(8, 5);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(570, 42);
			this.groupBox1.TabIndex = 41;
			this.groupBox1.TabStop = false;
			// 
			// profileListComboBox2
			// 
			this.profileListComboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.profileListComboBox2.FormattingEnabled = true;
			this.profileListComboBox2.Items.AddRange(new object[] {
			"новый профиль"});
			this.profileListComboBox2.Location = new System.Drawing.Point(331, 13);
			this.profileListComboBox2.Name = "profileListComboBox2";
			this.profileListComboBox2.Size = new System.Drawing.Size(233, 21);
			this.profileListComboBox2.TabIndex = 19;
			this.profileListComboBox2.SelectedIndexChanged += new System.EventHandler(this.profileListComboBox2_SelectedIndexChanged);
			// 
			// refreshRecepientsButton
			// 
			this.refreshRecepientsButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.refreshRecepientsButton.Location = new System.Drawing.Point(262, 66);
			this.refreshRecepientsButton.Name = "refreshRecepientsButton";
			this.refreshRecepientsButton.Size = new System.Drawing.Size(65, 23);
			this.refreshRecepientsButton.TabIndex = 29;
			this.refreshRecepientsButton.Text = "Обновить";
			this.refreshRecepientsButton.UseVisualStyleBackColor = true;
			this.refreshRecepientsButton.Click += new System.EventHandler(this.refreshRecepientsButton_Click);
			// 
			// button4
			// 
			this.button4.Location = new System.Drawing.Point(273, 220);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(43, 30);
			this.button4.TabIndex = 19;
			this.button4.Text = "<<";
			this.button4.UseVisualStyleBackColor = true;
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// button8
			// 
			this.button8.Location = new System.Drawing.Point(273, 150);
			this.button8.Name = "button8";
			this.button8.Size = new System.Drawing.Size(43, 30);
			this.button8.TabIndex = 18;
			this.button8.Text = ">>";
			this.button8.UseVisualStyleBackColor = true;
			this.button8.Click += new System.EventHandler(this.button8_Click);
			// 
			// selectedRecepientsCertificatesTree
			// 
			this.selectedRecepientsCertificatesTree.Location = new System.Drawing.Point(327, 66);
			this.selectedRecepientsCertificatesTree.Name = "selectedRecepientsCertificatesTree";
			this.selectedRecepientsCertificatesTree.Size = new System.Drawing.Size(245, 270);
			this.selectedRecepientsCertificatesTree.TabIndex = 16;
			this.selectedRecepientsCertificatesTree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.selectedRecepientsCertificatesTree_NodeMouseClick);
			// 
			// button11
			// 
			this.button11.Location = new System.Drawing.Point(17, 365);
			this.button11.Name = "button11";
			this.button11.Size = new System.Drawing.Size(120, 30);
			this.button11.TabIndex = 14;
			this.button11.Text = "Назад";
			this.button11.UseVisualStyleBackColor = true;
			this.button11.Click += new System.EventHandler(this.button11_Click);
			// 
			// button12
			// 
			this.button12.Location = new System.Drawing.Point(452, 365);
			this.button12.Name = "button12";
			this.button12.Size = new System.Drawing.Size(120, 30);
			this.button12.TabIndex = 10;
			this.button12.Text = "Далее";
			this.button12.UseVisualStyleBackColor = true;
			this.button12.Click += new System.EventHandler(this.button12_Click);
			// 
			// recepientCertificatesTree
			// 
			this.recepientCertificatesTree.Location = new System.Drawing.Point(17, 66);
			this.recepientCertificatesTree.Name = "recepientCertificatesTree";
			this.recepientCertificatesTree.Size = new System.Drawing.Size(245, 270);
			this.recepientCertificatesTree.TabIndex = 8;
			this.recepientCertificatesTree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.recepientCertificatesTree_NodeMouseClick);
			// 
			// EncryptionMasterPage4
			// 
			this.EncryptionMasterPage4.Controls.Add(this.SettingsButton3);
			this.EncryptionMasterPage4.Controls.Add(this.browseResultFileButton);
			this.EncryptionMasterPage4.Controls.Add(this.label12);
			this.EncryptionMasterPage4.Controls.Add(this.groupBox4);
			this.EncryptionMasterPage4.Controls.Add(this.saveNewProfileCheckBox);
			this.EncryptionMasterPage4.Controls.Add(this.button16);
			this.EncryptionMasterPage4.Controls.Add(this.button17);
			this.EncryptionMasterPage4.Controls.Add(this.browseResultFolderButton);
			this.EncryptionMasterPage4.Controls.Add(this.encFileFolder);
			this.EncryptionMasterPage4.Controls.Add(this.encFileName);
			this.EncryptionMasterPage4.Controls.Add(this.encFileMask);
			this.EncryptionMasterPage4.Controls.Add(this.label13);
			this.EncryptionMasterPage4.Controls.Add(this.label14);
			this.EncryptionMasterPage4.Location = new System.Drawing.Point(4, 25);
			this.EncryptionMasterPage4.Name = "EncryptionMasterPage4";
			this.EncryptionMasterPage4.Size = new System.Drawing.Size(586, 408);
			this.EncryptionMasterPage4.TabIndex = 7;
			this.EncryptionMasterPage4.Text = "Выбор имени зашифрованного файла";
			this.EncryptionMasterPage4.UseVisualStyleBackColor = true;
			// 
			// SettingsButton3
			// 
			this.SettingsButton3.Location = new System.Drawing.Point(326, 365);
			this.SettingsButton3.Name = "SettingsButton3";
			this.SettingsButton3.Size = new System.Drawing.Size(120, 30);
			this.SettingsButton3.TabIndex = 43;
			this.SettingsButton3.Text = "Настройки";
			this.SettingsButton3.UseVisualStyleBackColor = true;
			this.SettingsButton3.Click += new System.EventHandler(this.SettingsButton_Click);
			// 
			// browseResultFileButton
			// 
			this.browseResultFileButton.Location = new System.Drawing.Point(459, 129);
			this.browseResultFileButton.Name = "browseResultFileButton";
			this.browseResultFileButton.Size = new System.Drawing.Size(113, 20);
			this.browseResultFileButton.TabIndex = 42;
			this.browseResultFileButton.Text = "Выбрать...";
			this.browseResultFileButton.UseVisualStyleBackColor = true;
			this.browseResultFileButton.Click += new System.EventHandler(this.browseResultFile_Click);
			// 
			// label12
			// 
			this.label12.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label12.Location = new System.Drawing.Point(14, 166);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(520, 19);
			this.label12.TabIndex = 21;
			this.label12.Text = "Папка для сохранения полученного зашифрованного файла:";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(label8);
			this.groupBox4.Controls.Add(this.profileListComboBox4);
			this.groupBox4.Location = new System.Drawing.Point(8, 5);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(570, 42);
			this.groupBox4.TabIndex = 41;
			this.groupBox4.TabStop = false;
			// 
			// profileListComboBox4
			// 
			this.profileListComboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.profileListComboBox4.FormattingEnabled = true;
			this.profileListComboBox4.Items.AddRange(new object[] {
			"новый профиль"});
			this.profileListComboBox4.Location = new System.Drawing.Point(331, 13);
			this.profileListComboBox4.Name = "profileListComboBox4";
			this.profileListComboBox4.Size = new System.Drawing.Size(233, 21);
			this.profileListComboBox4.TabIndex = 19;
			this.profileListComboBox4.SelectedIndexChanged += new System.EventHandler(this.profileListComboBox4_SelectedIndexChanged);
			// 
			// saveNewProfileCheckBox
			// 
			this.saveNewProfileCheckBox.AutoSize = true;
			this.saveNewProfileCheckBox.Location = new System.Drawing.Point(17, 342);
			this.saveNewProfileCheckBox.Name = "saveNewProfileCheckBox";
			this.saveNewProfileCheckBox.Size = new System.Drawing.Size(226, 17);
			this.saveNewProfileCheckBox.TabIndex = 35;
			this.saveNewProfileCheckBox.Text = "Сохранить настройки в новом профиле";
			this.saveNewProfileCheckBox.UseVisualStyleBackColor = true;
			this.saveNewProfileCheckBox.Visible = false;
			// 
			// button16
			// 
			this.button16.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.button16.Location = new System.Drawing.Point(17, 365);
			this.button16.Name = "button16";
			this.button16.Size = new System.Drawing.Size(120, 30);
			this.button16.TabIndex = 17;
			this.button16.Text = "Назад";
			this.button16.UseVisualStyleBackColor = true;
			this.button16.Click += new System.EventHandler(this.button16_Click);
			// 
			// button17
			// 
			this.button17.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.button17.Location = new System.Drawing.Point(452, 365);
			this.button17.Name = "button17";
			this.button17.Size = new System.Drawing.Size(120, 30);
			this.button17.TabIndex = 16;
			this.button17.Text = "Готово";
			this.button17.UseVisualStyleBackColor = true;
			this.button17.Click += new System.EventHandler(this.button17_Click);
			// 
			// browseResultFolderButton
			// 
			this.browseResultFolderButton.Location = new System.Drawing.Point(459, 187);
			this.browseResultFolderButton.Name = "browseResultFolderButton";
			this.browseResultFolderButton.Size = new System.Drawing.Size(113, 20);
			this.browseResultFolderButton.TabIndex = 7;
			this.browseResultFolderButton.Text = "Обзор...";
			this.browseResultFolderButton.UseVisualStyleBackColor = true;
			this.browseResultFolderButton.Click += new System.EventHandler(this.browseResultFolderButton_Click);
			// 
			// encFileFolder
			// 
			this.encFileFolder.Location = new System.Drawing.Point(17, 187);
			this.encFileFolder.Name = "encFileFolder";
			this.encFileFolder.Size = new System.Drawing.Size(427, 20);
			this.encFileFolder.TabIndex = 6;
			this.encFileFolder.Click += new System.EventHandler(this.encFileFolder_Click);
			// 
			// encFileName
			// 
			this.encFileName.Location = new System.Drawing.Point(17, 130);
			this.encFileName.Name = "encFileName";
			this.encFileName.Size = new System.Drawing.Size(427, 20);
			this.encFileName.TabIndex = 5;
			// 
			// encFileMask
			// 
			this.encFileMask.Location = new System.Drawing.Point(236, 57);
			this.encFileMask.Name = "encFileMask";
			this.encFileMask.Size = new System.Drawing.Size(140, 20);
			this.encFileMask.TabIndex = 4;
			this.encFileMask.TextChanged += new System.EventHandler(this.encFileMask_TextChanged);
			// 
			// label13
			// 
			this.label13.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label13.Location = new System.Drawing.Point(14, 96);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(520, 30);
			this.label13.TabIndex = 2;
			this.label13.Text = "Имя файла для сохранения зашифрованных данных (по-умолчанию - имя исходного файла с добавлением выбранного расширения):";
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(14, 60);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(198, 13);
			this.label14.TabIndex = 0;
			this.label14.Text = "Расширение зашифрованного файла:";
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(438, 35);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(117, 23);
			this.button3.TabIndex = 5;
			this.button3.Text = "Искать хранилища";
			this.button3.UseVisualStyleBackColor = true;
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(435, 365);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(120, 30);
			this.button1.TabIndex = 4;
			this.button1.Text = "Далее";
			this.button1.UseVisualStyleBackColor = true;
			// 
			// treeView1
			// 
			this.treeView1.LineColor = System.Drawing.Color.Empty;
			this.treeView1.Location = new System.Drawing.Point(35, 80);
			this.treeView1.Name = "treeView1";
			this.treeView1.Size = new System.Drawing.Size(520, 277);
			this.treeView1.TabIndex = 2;
			// 
			// textBox1
			// 
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox1.Location = new System.Drawing.Point(35, 37);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(397, 20);
			this.textBox1.TabIndex = 0;
			// 
			// EncryptionForm
			// 
			this.AcceptButton = this.button12;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(594, 437);
			this.Controls.Add(this.EncryptionMaster);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(600, 465);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(600, 465);
			this.Name = "EncryptionForm";
			this.ShowIcon = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Мастер шифрования файлов";
			this.GotFocus += new System.EventHandler(this.EncryptionForm_GotFocus);
			this.EncryptionMaster.ResumeLayout(false);
			this.EncryptionMasterPage1.ResumeLayout(false);
			this.EncryptionMasterPage1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.EncryptionMasterPage2.ResumeLayout(false);
			this.EncryptionMasterPage2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.EncryptionMasterPage3.ResumeLayout(false);
			this.EncryptionMasterPage3.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.EncryptionMasterPage4.ResumeLayout(false);
			this.EncryptionMasterPage4.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
