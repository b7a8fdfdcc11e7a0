/*
 * Drives signature creation through the EosPKI and EosCrypto COM components. The caller constructs
 * the form and then calls InitializeMaster. That method initialises both components, loads the
 * signature profiles into three mirrored combo boxes and selects one. The selection raises
 * profileListComboBox_SelectedIndexChanged, which loads that profile, the certificate tree and the
 * output fields and picks the start page. Page moves go through SignMaster_Selected, whose page
 * checks copy the user's choices into currentProfileConfig and set bProfileWasChanged, asking
 * first when a saved profile would change. SignFile then signs, adds a signature or countersigns
 * from currentProfileConfig, reports the written path through the public fields and offers to save
 * the profile. userStoreAddress, currentProfileConfig and the selection flags are passed by
 * reference to PKITreeHandler, so its calls can rewrite them.
 */
using System;
using System.IO;
using System.Windows.Forms;
using EOSCrypto;
using EOSPKILib;


namespace CARMAContextMenuHandler
{
	/// <summary>
	/// Tab indexes of the pages of SignForm.
	/// </summary>
	enum SignMasterPages
	{
		/// <summary>
		/// Values must match the order in which InitializeComponent adds the pages, because
		/// SignMaster_Selected compares SelectedIndex with them; in modes 1 and 2 only index 0
		/// exists.
		/// </summary>
		UserCertSelectionPage = 0,
		SignatureFormatSelectionPage,
		FileNameSelectionPage
	}

	/// <summary>
	/// Three-page wizard: user certificate, signature format, signature file. One profile
	/// selection is mirrored on every page. Mode 0 signs the file; mode 1 adds a parallel
	/// signature and mode 2 a countersignature to the signature file given as the result file,
	/// which is rewritten in its own format, so these modes keep the certificate page only. In
	/// silent mode InitializeMaster runs SignFile straight from the selected profile and shows the
	/// wizard only when that cannot proceed.
	/// </summary>
	public class SignForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// COM objects created with the form but usable only after the Init calls in
		/// InitializeMaster; EosCrypto is initialised again before each signing in SignFile.
		/// </summary>
		private PKIClass				EosPKI							=	new PKIClass();
		private Crypto2Class			EosCrypto						=	new Crypto2Class();
		/// <summary>
		/// Limits TopMost to the first display, as SettingsButton_Click can run InitializeMaster
		/// again.
		/// </summary>
		private bool					bIsFirstInit					=	true;
		/// <summary>
		/// Set when a certificate node is picked in the tree, and passed by reference to
		/// PKITreeHandler, which can also change it.
		/// </summary>
		private bool					bUserCertificateWasSelected		=	false;
		/// <summary>
		/// Once set, further edits are taken without asking, and the end of SignFile offers to
		/// write the profile.
		/// </summary>
		private bool					bProfileWasChanged				=	false;
		/// <summary>
		/// Null until InitializeMaster; the page checks write the user's choices into its
		/// signatureParams, and SignFile signs from them.
		/// </summary>
		private ProfileConfiguration	currentProfileConfig			=	null;
		private PKITreeHandler			SignMasterTreeHandler			=	null;
		/// <summary>
		/// Cleared again when a silent run falls back to the visible wizard; while it is set,
		/// SignFile skips the file page check and the success and save-profile prompts.
		/// </summary>
		private bool					bSilentMode						=	false;
		/// <summary>
		/// Set by every failure in SignFile; makes a silent run reopen the wizard.
		/// </summary>
		private bool					bShowDialogOnError				=	false;
		/// <summary>
		/// Store list used for certificate lookup; passed by reference so PKITreeHandler and the
		/// store and settings dialogs can replace it.
		/// </summary>
		private System.Collections.Generic.List<String>	userStoreAddress						=	null;
		/// <summary>
		/// The document; for modes 1 and 2 it may be "" (an attached signature holds it).
		/// </summary>
		private string					strFileName						=	"";
		/// <summary>
		/// Input: a fixed signature path, or "" to build one; for modes 1 and 2 the signature file
		/// to extend. After a successful run it holds the full path written.
		/// </summary>
		public string					strResultFileName				=	"";
		/// <summary>
		/// Tells the caller that the signature written holds the document, so only it is mailed.
		/// </summary>
		public bool						AttachedSignatureWasMade		=	false;
		/// <summary>
		/// 0 signs strFileName, 1 adds a parallel signature, 2 countersigns a chosen signature; see
		/// SignFile.
		/// </summary>
		private int						iSignMode						=	0;
		/// <summary>
		/// Forced choices hold for this run only: they are never written to the profile.
		/// </summary>
		private bool					bForceAttached					=	false;
		/// <summary>
		/// Same rule as bForceAttached, applied to Base64 output.
		/// </summary>
		private bool					bForceBase64					=	false;
		/// <summary>
		/// Only compared with ResultFolderModes.UseSrcFileFolder, which puts the signature in the
		/// source file's folder.
		/// </summary>
		private int						resultFolderMode				=	0;
		/// <summary>
		/// Cleared when the folder is fixed by source-folder mode, by a given result file or by
		/// silent mode; the file page check then leaves the profile's folder alone.
		/// </summary>
		private bool					bSaveFolderToProfile			=	true;
		private bool					bThrowOuterExceptions			=	false;

		private System.ComponentModel.IContainer	components			=	null;
		private TabControl				SignMaster;
		private TabPage					SignMasterPage1;
		private Button					button7;
		private TreeView				userCertificatesTree;
		private TabPage					SignMasterPage2;
		private Button					button14;
		private Button					button15;
		private CheckBox				attachedSignatureCheckBox;
		private CheckBox				base64CheckBox;
		private TabPage					SignMasterPage3;
		private Button					button16;
		private Button					button17;
		private Button					browseResultFolderButton;
		private TextBox					sigFileFolder;
		private TextBox					sigFileName;
		private TextBox					sigFileMask;
		private Label					label12;
		private Label					label13;
		private Label					label14;
		private TextBox					selectedUserCertIdTextBox;
		private CheckBox				saveNewProfileCheckBox;
		private Button					SettingsButton;
		private Button					SettingsButton1;
		private Button					SettingsButton2;
		private Button					refreshUserButton;
		private Button					browseResultFileButton;
		private GroupBox				groupBox1;
		private ComboBox				profileListComboBox;
		private GroupBox				groupBox2;
		private ComboBox				profileListComboBox2;
		private GroupBox				groupBox3;
		private ComboBox				profileListComboBox3;

		/// <summary>
		/// Store lists are read once here; SettingsButton_Click and the store dialog in SignFile
		/// replace them later. bHideBlockAttachedCheckbox hides the attached-signature choice.
		/// bThrowOuterExceptions rethrows only an EosCrypto init failure.
		/// </summary>
		public SignForm(string strFileName, string strResultFileName, bool bHideBlockAttachedCheckbox, bool bThrowOuterExceptions)
		{
			ApplicationConfiguration	LocalAppConfiguration	=	new ApplicationConfiguration();

			InitializeComponent();

			this.strFileName						=	strFileName;
			this.userStoreAddress					=	LocalAppConfiguration.UserStoreAddressList;
			this.strResultFileName					=	strResultFileName;
			this.bThrowOuterExceptions				=	bThrowOuterExceptions;
			// Only hides the box; whether it can be changed is set in InitializeMaster from
			// bForceAttached.
			attachedSignatureCheckBox.Visible		=	!bHideBlockAttachedCheckbox;
		}

		/// <summary>
		/// Returns false when there is no file to sign (mode 0) or signature file to extend (modes 1
		/// and 2) or no profile folder, when a component fails to initialise, or when a silent run
		/// has to stop; true otherwise.
		/// </summary>
		public bool InitializeMaster(string strSelectedProfileName, int iSignMode, bool bSilentMode, bool bForceAttached, bool bForceBase64, int resultFolderMode)
		{
			#region Инициализация мастера и его компонент

			ApplicationConfiguration	LocalAppConfiguration		=	new ApplicationConfiguration();

			if((iSignMode == 0 ? strFileName : strResultFileName) == "" || LocalAppConfiguration.ProfileFolder == "")
			{
				return false;
			}

			this.iSignMode									=	iSignMode;
			this.bForceAttached								=	bForceAttached;
			this.bForceBase64								=	bForceBase64;
			this.resultFolderMode							=	resultFolderMode;
			// A fresh configuration on each call, so a rerun from SettingsButton_Click starts from
			// the folder's saved profiles.
			this.currentProfileConfig						=	new ProfileConfiguration(LocalAppConfiguration.ProfileFolder);

			try
			{
				EosPKI.Init(LocalAppConfiguration.PKIInitString);
			}
			catch(System.Runtime.InteropServices.COMException exc)
			{
				// Only a COMException is caught here; the message box is owned by
				// LoadFormHandler.loadForm, as StopThread has not run yet.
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

			// A forced choice is shown checked and cannot be changed.
			attachedSignatureCheckBox.Enabled				=	!bForceAttached;
			base64CheckBox.Enabled							=	!bForceBase64;

			// Adding a signature or countersigning rewrites the given signature file in its own
			// format, so only the certificate page stays, and its button finishes the wizard. The
			// pages go before any combo index is set, as the profile handler picks the start page.
			if(iSignMode != 0)
			{
				SignMaster.TabPages.Remove(SignMasterPage2);
				SignMaster.TabPages.Remove(SignMasterPage3);
				button7.Text								=	"Готово";
				this.Text									=	iSignMode == 1 ? "Мастер добавления электронной подписи" : "Мастер заверения электронной подписи";
			}

			// The same SearchForSignature value serves as the profile type, both for listing here
			// and when saving in SignFile.
			SignMasterTreeHandler							=	new PKITreeHandler(EosPKI, (int)PKITreeHandler.SearchExpression.SearchForSignature);

			System.Collections.Generic.List<ProfileConfiguration.ProfileIndex>	profileList	=	currentProfileConfig.GetProfileListByType((int)PKITreeHandler.SearchExpression.SearchForSignature);

			int ind	=	-1;

			for(int i = 0; i < profileList.Count; i++)
			{
				// The Contains check keeps a rerun of InitializeMaster from adding names twice,
				// and adding each name to all three boxes keeps their indexes aligned for
				// ProfileSelectedIndexesAreEqual.
				if(!profileListComboBox.Items.Contains(profileList[i].strProfileName))
				{
					profileListComboBox.Items.Add(profileList[i].strProfileName);
					profileListComboBox2.Items.Add(profileList[i].strProfileName);
					profileListComboBox3.Items.Add(profileList[i].strProfileName);
				}

				if(strSelectedProfileName == profileList[i].strProfileName)
				{
					// Index 0 of every profile combo box is the "новый профиль" entry.
					ind	=	i + 1;
				}
			}

			// The box starts at -1, so on the first call even index 0 raises SelectedIndexChanged.
			// Its handler loads the profile and fills the tree, the check boxes and the file
			// fields; a name that is not found falls back to the new-profile entry. The folder and
			// mask assignments below run after it and override what it filled.
			profileListComboBox.SelectedIndex							=	ind == -1 ? 0 : ind;

			// Rebuilt on each call, so a rerun replaces the menu instead of adding a second item.
			userCertificatesTree.ContextMenu							=	new ContextMenu();
			MenuItem	showFullUserCertInfo							=	new MenuItem("Показать полную информацию о сертификате");
			showFullUserCertInfo.Click									+=	new EventHandler(this.ShowFullUserCertInfo_Click);
			userCertificatesTree.ContextMenu.MenuItems.Add(showFullUserCertInfo);

			this.bSilentMode											=	bSilentMode;
			// In this mode the signature goes next to the source file, so the folder is neither
			// editable nor written to the profile.
			if(resultFolderMode == (int)ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder)
			{
				// Example: "C:\docs\a.pdf" gives the folder "C:\docs\", with the trailing
				// backslash kept.
				sigFileFolder.Text										=	strFileName.Substring(0, strFileName.LastIndexOf("\\") + 1);
				sigFileFolder.ReadOnly									=	true;
				this.bSaveFolderToProfile								=	false;

				// Убираем кнопки выборы папки как бесполезные
				browseResultFolderButton.Enabled						=	false;
				browseResultFileButton.Enabled							=	false;
			}
			else
			{
				sigFileFolder.Text										=	currentProfileConfig.signatureParams.strSignatureFolder;
				sigFileFolder.ReadOnly									=	false;
				this.bSaveFolderToProfile								=	true;
				browseResultFileButton.Enabled							=	true;
				browseResultFolderButton.Enabled						=	true;

				// Its TextChanged handler rebuilds sigFileName here as well, which is why the
				// fixed-name block below must come after this line.
				sigFileMask.Text										=	currentProfileConfig.signatureParams.strSignatureFileMask;
			}

			// Блокируем поля результирующего файла, если он уже задан
			if(strResultFileName != "")
			{
				// Example: "C:\out\a.sig" gives the name "a.sig" and the folder "C:\out\". This
				// runs after the mask assignment above, so the fixed name is what stays in
				// sigFileName.
				this.bSaveFolderToProfile								=	false;

				sigFileName.Text										=	strResultFileName.Substring(strResultFileName.LastIndexOf("\\") + 1);
				sigFileFolder.Text										=	strResultFileName.Substring(0, strResultFileName.LastIndexOf("\\") + 1);

				sigFileName.ReadOnly									=	true;
				sigFileFolder.ReadOnly									=	true;
				sigFileMask.ReadOnly									=	true;

				// Убираем кнопки выборы папки как бесполезные
				browseResultFolderButton.Enabled						=	false;
				browseResultFileButton.Enabled							=	false;
			}

			if(bSilentMode)
			{
				this.bSaveFolderToProfile								=	false;

				if(strResultFileName == "")
				{
					// если результирующий файл еще не задан - генерируем его имя самостоятельно;
					// written Windows-style, as the names are split at backslashes
					strResultFileName									=	Path.GetTempFileName().Replace('/', '\\');
					// GetTempFileName creates an empty file; only its unique name is wanted, and
					// the signature goes to that name plus the mask.
					File.Delete(strResultFileName);

					sigFileMask.Enabled									=	false;

					// Example: temp file "C:\Temp\tmp1A.tmp" with mask ".sig" gives the name
					// "tmp1A.tmp.sig" and the folder "C:\Temp" without a trailing backslash, which
					// SignFile's TrimEnd and added backslash handle.
					sigFileName.Text									=	strResultFileName.Substring(strResultFileName.LastIndexOf("\\") + 1) + sigFileMask.Text;
					sigFileName.ReadOnly								=	true;

					sigFileFolder.Text									=	strResultFileName.Substring(0, strResultFileName.LastIndexOf("\\"));
					sigFileFolder.ReadOnly								=	true;
				}

				// The new-profile entry has no saved settings to run from, so silent mode falls
				// back to the visible wizard.
				if(profileListComboBox.SelectedIndex == 0)
				{
					this.bSilentMode									=	false;
					ShowWizard();
				}
				else
				{
					// SignFile returns false only when the whole run should stop, such as a
					// declined overwrite.
					if(!SignFile())
					{
						return false;
					}
				}

				// A silent run that failed reopens the wizard with the output fields unlocked by
				// SignFile.
				if(bShowDialogOnError && this.bSilentMode)
				{
					this.bSilentMode									=	false;
					ShowWizard();
				}
			}

			// Reached on every path that returns true, so the loading window is gone before the
			// caller continues.
			LoadFormHandler.StopThread();

			// TopMost is set only on the first pass; SignForm_GotFocus clears it.
			if(bIsFirstInit)
			{
				TopMost												=	true;
				bIsFirstInit										=	false;
			}

			return true;
			#endregion
		}

		/// <summary>
		/// ShowDialog blocks, so InitializeMaster continues only once the wizard has closed.
		/// </summary>
		private void ShowWizard()
		{
			LoadFormHandler.StopThread();

			if(bIsFirstInit)
			{
				TopMost												=	true;
				bIsFirstInit										=	false;
			}

			this.ShowDialog();
		}

		private void button7_Click(object sender, System.EventArgs e)
		{
			// With the certificate page alone its button finishes the wizard.
			if(iSignMode != 0)
			{
				if(UserCertSelectionPageLeft())
				{
					// Its result is not needed here: on success SignFile closes the form, and
					// otherwise the wizard stays on this page.
					SignFile();
				}
				return;
			}

			// Changing the tab index raises SignMaster_Selected, where a forward move is checked.
			SignMaster.SelectedIndex++;
		}

		private void button14_Click(object sender, System.EventArgs e)
		{
			SignMaster.SelectedIndex--;
		}

		private void button15_Click(object sender, System.EventArgs e)
		{
			SignMaster.SelectedIndex++;
		}

		private void button16_Click(object sender, System.EventArgs e)
		{
			SignMaster.SelectedIndex--;
		}

		private void button17_Click(object sender, System.EventArgs e)
		{
			// The earlier pages were checked when they were left; SignFile runs the file page
			// check itself.
			SignFile();
		}

		private bool UserCertSelectionPageLeft()
		{
			// Returns false to keep the user on the certificate page; every state argument goes by
			// reference so the handler can set the flags, the profile and the store list.
			return SignMasterTreeHandler.CertSelectionPageLeft(ref bUserCertificateWasSelected, ref currentProfileConfig, ref bProfileWasChanged,
						ref currentProfileConfig.signatureParams.strUserCert, this.selectedUserCertIdTextBox.Text, ref userCertificatesTree, ref userStoreAddress);
		}

		private void SignMaster_Selected(object sender, System.Windows.Forms.TabControlEventArgs e)
		{
			#region Дополнительная проверка при переходах по страницам Мастера
			// Checks are cumulative: a jump past several pages runs each passed page's check in
			// order, and a failed check sends the wizard back to that page once the tab control
			// has finished changing page (Mono raises Selected before it shows the new page).
			if(SignMaster.SelectedIndex > (int)SignMasterPages.UserCertSelectionPage)
			{
				if(!UserCertSelectionPageLeft())
				{
					BeginInvoke(new MethodInvoker(() => SignMaster.SelectedIndex	=	(int)SignMasterPages.UserCertSelectionPage));
					return ;
				}
			}

			if(SignMaster.SelectedIndex > (int)SignMasterPages.SignatureFormatSelectionPage)
			{
				if(!SignatureFormatSelectionPageLeft())
				{
					BeginInvoke(new MethodInvoker(() => SignMaster.SelectedIndex	=	(int)SignMasterPages.SignatureFormatSelectionPage));
					return ;
				}
			}
			#endregion
		}

		#region Дополнительная проверка при уходе со страницы "Выбор формата подписи"
		private bool SignatureFormatSelectionPageLeft()
		{
			// A forced box offers the profile its own value, so it never counts as a change.
			bool	bAttached	=	bForceAttached ? currentProfileConfig.signatureParams.bAttachedSignature : attachedSignatureCheckBox.Checked;
			bool	bBase64		=	bForceBase64 ? currentProfileConfig.signatureParams.bUseBase64 : base64CheckBox.Checked;

			// Only an unchanged saved profile asks before taking the new format.
			if(currentProfileConfig.strProfileName != ""
				&& currentProfileConfig.iProfileType != -1
				&& !bProfileWasChanged)
			{
				if(bAttached != currentProfileConfig.signatureParams.bAttachedSignature
					|| bBase64 != currentProfileConfig.signatureParams.bUseBase64)
				{
					DialogResult		localDlgResult	=	MessageBox.Show("Вы уверены, что хотите изменить настройки данного профиля?", "Изменение типа подписи или формата ее сохранения", MessageBoxButtons.YesNoCancel);

					if(localDlgResult == DialogResult.Yes)
					{
						currentProfileConfig.signatureParams.bAttachedSignature			=	bAttached;
						currentProfileConfig.signatureParams.bUseBase64					=	bBase64;
						bProfileWasChanged												=	true;
					}
					else
					{
						// No and Cancel put the boxes back to the profile values; Cancel also
						// keeps the user on the page.
						attachedSignatureCheckBox.Checked								=	currentProfileConfig.signatureParams.bAttachedSignature || bForceAttached;
						base64CheckBox.Checked											=	currentProfileConfig.signatureParams.bUseBase64 || bForceBase64;
						if(localDlgResult == DialogResult.Cancel)
						{
							return false;
						}
					}
				}
			}
			else
			{
				currentProfileConfig.signatureParams.bAttachedSignature					=	bAttached;
				currentProfileConfig.signatureParams.bUseBase64							=	bBase64;
			}

			return true;
		}
		#endregion

		private bool FileNameSelectionPageLeft()
		{
			// Only spaces are trimmed, and the trimmed text is written back to the boxes.
			sigFileFolder.Text										=	sigFileFolder.Text.Trim(new char[]{' '});
			sigFileName.Text										=	sigFileName.Text.Trim(new char[]{' '});

			if(sigFileFolder.Text == "")
			{
				MessageBox.Show("Пожалуйста, выберите папку для сохранения полученного файла подписи.", "Ошибка параметров профиля");
				return false;
			}

			if(sigFileName.Text == "")
			{
				MessageBox.Show("Пожалуйста, введите имя файла для сохранения полученного файла подписи.", "Ошибка параметров профиля");
				return false;
			}

			// Проверка имени файла
			char[]									wincharsGroup	=	{'*', '?', '<', '>', '/', '|', ':', '\\', '"'};
			if(sigFileName.Text.IndexOfAny(wincharsGroup) != -1)
			{
				MessageBox.Show(String.Format("Имя файла не может содержать следующие символы: {0}.\r\nПожалуйста, введите корректное имя файла", new string(wincharsGroup)), "Ошибка ввода имени файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Comparison with the profile applies only when the caller did not fix the result
			// file; the rules are those of the format page.
			if(strResultFileName == "")
			{
				if(currentProfileConfig.strProfileName != ""
					&& currentProfileConfig.iProfileType != -1
					&& !bProfileWasChanged)
				{
					// The folder difference counts only when the folder comes from the profile.
					if(sigFileMask.Text != currentProfileConfig.signatureParams.strSignatureFileMask
						|| (
							new ApplicationConfiguration().ResultFolderMode != ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder
							&&
							(currentProfileConfig.signatureParams.strSignatureFolder != sigFileFolder.Text)
						   )
					  )
					{
						// Yes writes the values into the config; No uses them for this run
						// without touching it; Cancel restores the profile values.
						DialogResult	localDlgResult	=	MessageBox.Show("Вы уверены, что хотите изменить настройки данного профиля?", "Изменение типа подписи или формата ее сохранения", MessageBoxButtons.YesNoCancel);

						if(localDlgResult == DialogResult.Yes)
						{
							currentProfileConfig.signatureParams.strSignatureFileMask				=	sigFileMask.Text;
							if(bSaveFolderToProfile)
							{
								currentProfileConfig.signatureParams.strSignatureFolder				=	sigFileFolder.Text;
							}
							bProfileWasChanged														=	true;
						}
						else if(localDlgResult == DialogResult.Cancel)
						{
							sigFileMask.Text														=	currentProfileConfig.signatureParams.strSignatureFileMask;
							sigFileFolder.Text														=	currentProfileConfig.signatureParams.strSignatureFolder;
							return false;
						}
					}
				}
				else
				{
					// For a new or already changed profile, the mask, and the folder when allowed,
					// are taken without a prompt.
					currentProfileConfig.signatureParams.strSignatureFileMask						=	sigFileMask.Text;
					if(bSaveFolderToProfile)
					{
						currentProfileConfig.signatureParams.strSignatureFolder						=	sigFileFolder.Text;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// After a failure: bShowDialogOnError makes InitializeMaster reopen the wizard after a
		/// silent run, and the output fields are unlocked so another target can be picked.
		/// </summary>
		private void UnlockResultFileFields()
		{
			bShowDialogOnError													=	true;
			sigFileName.ReadOnly												=	false;
			sigFileFolder.ReadOnly												=	false;
			sigFileMask.ReadOnly												=	false;
			browseResultFolderButton.Enabled									=	true;
			browseResultFileButton.Enabled										=	true;
		}

		/// <summary>
		/// Returns false only when the whole run should stop (a declined overwrite); other
		/// failures return true and leave the wizard open.
		/// </summary>
		private bool SignFile()
		{
			// Mode 0 writes a new file named on the file page; modes 1 and 2 rewrite the given
			// signature file.
			string								strResultFileName					=	this.strResultFileName;
			if(iSignMode == 0)
			{
				if(!bSilentMode && !FileNameSelectionPageLeft())
				{
					UnlockResultFileFields();
					return true;
				}

				// "C:\out\" or "C:\out" with "a.txt.sig" both give "C:\out\a.txt.sig".
				strResultFileName												=	sigFileFolder.Text.TrimEnd(new char[]{'\\'}) + "\\" + sigFileName.Text;
			}

			ApplicationConfiguration		localAppConfiguration					=	new ApplicationConfiguration();

			// Выбор заверяемой подписи: the user picks it in the verification result dialog
			int								iSignatureIndex							=	-1;
			if(iSignMode == 2)
			{
				VerifyClass					verifyClass								=	new VerifyClass();
				verifyClass.SetResultDialogTitleAndBehavior("Выберите подпись для заверения", true);
				verifyClass.Verify(localAppConfiguration.CryptoInitString, localAppConfiguration.PKIInitString, strFileName, strResultFileName, ref userStoreAddress, false, true);
				iSignatureIndex														=	verifyClass.GetSelectedSignatureIndex();

				// With no choice made, bShowDialogOnError is set and true is returned without
				// closing, so the user can try again.
				if(iSignatureIndex == -1)
				{
					MessageBox.Show("Не выбрана подпись для заверения! Для продолжения выберите подпись из списка.", "Ошибка выбора подписи");
					bShowDialogOnError												=	true;
					return true;
				}
			}

			// Устаналиваем рабочие хранилище пользователя
			if(!SignMasterTreeHandler.SetCurrentStore(ref userStoreAddress))
			{
				MessageBox.Show("Не удалось установить хранилища сертификатов пользователя как рабочие! Пожалуйста, выберите другие хранилища!", "Ошибка установки рабочего хранилища");

				StoreConfigurationForm	configForm	=	new StoreConfigurationForm();
				bool					isAtFirst	=	false;

				configForm.InitializeForm(ref isAtFirst);
				configForm.ShowDialog(this);
				userStoreAddress	=	configForm.localConfiguration.UserStoreAddressList;

				// Reloads the profile and the tree against the newly chosen stores.
				this.profileListComboBox_SelectedIndexChanged(null, null);
				UnlockResultFileFields();

				return true;
			}

			// Выбра другого имени результирующего файла не предусмотрен; this prompt appears in
			// silent mode as well.
			if(iSignMode == 0 && File.Exists(strResultFileName))
			{
				if(MessageBox.Show("Файл подписи с таким именем уже существует.\r\nЖелаете, чтобы новая подпись все равно была сохранена под данным именем?", "Сохранение файла подписи", MessageBoxButtons.YesNo) != DialogResult.Yes)
				{
					UnlockResultFileFields();
					return false;
				}
			}

			// The forced flags only add: a forced choice is always on, and otherwise the profile
			// value decides.
			bool							bAttached								=	bForceAttached || currentProfileConfig.signatureParams.bAttachedSignature;
			string							strUserCert								=	currentProfileConfig.signatureParams.strUserCert;
			try
			{
				// Initialised again here with the current configuration's init string; its
				// exceptions land in the catch below.
				EosCrypto.Init2(localAppConfiguration.CryptoInitString);

				// Convert.ToInt32 turns each choice into 1, otherwise 0.
				if(iSignMode == 0)
				{
					EosCrypto.Sign(strFileName, strResultFileName, strUserCert, Convert.ToInt32(bAttached), Convert.ToInt32(bForceBase64 || currentProfileConfig.signatureParams.bUseBase64));
				}
				else if(iSignMode == 1)
				{
					EosCrypto.AddSign(strResultFileName, strFileName, strUserCert);
				}
				else
				{
					// iSignatureIndex is the one picked in the verification dialog above.
					EosCrypto.CoSign(strResultFileName, iSignatureIndex, strUserCert);
				}
			}
			catch(Exception exc)
			{
				// Any failure of the component or of the files leaves the wizard open.
				MessageBox.Show("Не удалось создать подпись с указанными параметрами!\r\nСообщение об ошибке: " + exc.Message, "Ошибка создания подписи");
				UnlockResultFileFields();

				return true;
			}

			// Hands the full output path back to the caller through the public fields.
			this.strResultFileName													=	strResultFileName;
			// Modes 1 and 2 always report false here.
			this.AttachedSignatureWasMade											=	iSignMode == 0 && bAttached;

			if(!bSilentMode)
			{
				MessageBox.Show(iSignMode == 0 ? "Подпись успешно создана!" : (iSignMode == 1 ? "Подпись успешно добавлена!" : "Подпись успешно заверена!"), "Успешное завершение операции");

				// Offers to save as a new profile when the profile is new or the user ticked
				// saveNewProfileCheckBox, which is shown only for a saved profile; otherwise a
				// changed saved profile is offered an in-place write.
				if(currentProfileConfig.strProfileName == ""
					|| currentProfileConfig.iProfileType == -1
					|| saveNewProfileCheckBox.Checked)
				{
					if(MessageBox.Show("Вы желаете сохранить данные параметры создания подписи в профиле?", "Сохранение профиля", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						// The type is set before the save dialog so that the new profile is listed
						// with the signature profiles.
						this.currentProfileConfig.iProfileType							=	(int)PKITreeHandler.SearchExpression.SearchForSignature;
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
			}

			// Success closes the form in both silent and visible runs; the failures above return
			// before this line and keep it open.
			this.Close();
			return true;
		}

		private void ShowFullUserCertInfo_Click(object sender, System.EventArgs e)
		{
			// Level 0 is a store, level 1 a certificate; a deeper node stands for its parent.
			TreeNode	clickedNode	=	userCertificatesTree.SelectedNode;
			// Store nodes have no certificate, so they, like an empty selection, get a prompt.
			if(clickedNode == null || clickedNode.Level == (int)PKITreeHandler.TreeLevels.STORE)
			{
				MessageBox.Show("Пожалуйста, выберите сертификат из представленного списка", "Ошибка идентификатора сертификата");
				return ;
			}

			if(clickedNode.Level > (int)PKITreeHandler.TreeLevels.CERTIFICATE)
			{
				clickedNode	=	clickedNode.Parent;
			}

			try
			{
				// The node text is the certificate identifier, which
				// userCertificatesTree_AfterSelect also copies to the id box.
				EosPKI.ShowCert2(clickedNode.Text);
			}
			catch(System.Runtime.InteropServices.COMException exc)
			{
				MessageBox.Show("Не удалось показать полную информацию о сертификате! Сообщение об ошибке: " + exc.Message, "Ошибка показа информации о сертификате");
			}
		}

		/// <summary>
		/// The three combo boxes, one per page, mirror a single profile selection.
		/// </summary>
		private bool ProfileSelectedIndexesAreEqual()
		{
			return profileListComboBox.SelectedIndex == profileListComboBox2.SelectedIndex
				 && profileListComboBox.SelectedIndex == profileListComboBox3.SelectedIndex;
		}

		private void profileListComboBox3_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!this.ProfileSelectedIndexesAreEqual())
			{
				// Profile loading lives only in profileListComboBox's handler, which runs because
				// that box is one of the targets here.
				profileListComboBox.SelectedIndex =
				profileListComboBox2.SelectedIndex =	profileListComboBox3.SelectedIndex;
			}
		}

		private void profileListComboBox2_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(!this.ProfileSelectedIndexesAreEqual())
			{
				profileListComboBox.SelectedIndex =
				profileListComboBox3.SelectedIndex =	profileListComboBox2.SelectedIndex;
			}
		}

		private void profileListComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			#region Обработка смены профиля
			if(!this.ProfileSelectedIndexesAreEqual())
			{
				// When this box is the one the user changed, the partner handlers only align the
				// indexes, and the loading below runs once, here.
				profileListComboBox3.SelectedIndex =
				profileListComboBox2.SelectedIndex =	profileListComboBox.SelectedIndex;
			}

			if(profileListComboBox.SelectedIndex != 0)
			{
				// Selecting a saved profile clears bProfileWasChanged and offers saving as a new
				// profile; the new-profile entry leaves the flag as it is.
				saveNewProfileCheckBox.Visible									=	true;
				bProfileWasChanged												=	false;
			}
			else
			{
				saveNewProfileCheckBox.Visible									=	false;
			}

			// Reads the profile chosen in the box into currentProfileConfig; the steps below show
			// its values.
			SignMasterTreeHandler.ReadProfileFromBase(ref currentProfileConfig, ref profileListComboBox);

			// Applies the profile's certificate id to the tree through the handler, which may
			// update bUserCertificateWasSelected and the store list.
			SignMasterTreeHandler.ApplyCertIdFromProfile(ref currentProfileConfig.signatureParams.strUserCert, ref userCertificatesTree, ref bUserCertificateWasSelected, ref userStoreAddress);

			// A forced choice shows as checked, whatever the profile holds.
			attachedSignatureCheckBox.Checked									=	currentProfileConfig.signatureParams.bAttachedSignature || bForceAttached;
			base64CheckBox.Checked												=	currentProfileConfig.signatureParams.bUseBase64 || bForceBase64;
			selectedUserCertIdTextBox.Text										=	currentProfileConfig.signatureParams.strUserCert;
			// Assigning the mask raises sigFileMask_TextChanged, which prefixes a missing dot and
			// rebuilds sigFileName from the source name.
			sigFileMask.Text													=	currentProfileConfig.signatureParams.strSignatureFileMask;
			// Корректируем неверный параметр - но без разрешения пользователя не сохраняем
			if(sigFileMask.Text.IndexOf(".") == (-1))
			{
				MessageBox.Show("В профиле указано неверное расширение файлов подписей. Запись профиля будет скорректирована", "Ошибка параметров профиля");
				sigFileMask.Text												=	"." + sigFileMask.Text;
				currentProfileConfig.signatureParams.strSignatureFileMask		=	sigFileMask.Text;
				if(!currentProfileConfig.WriteProfile())
				{
					MessageBox.Show("Не удалось скорректировать параметры профиля", "Ошибка параметров профиля");
				}
			}

			// если результирующий имя файла не задан
			if(strResultFileName == "")
			{
				// Example: "C:\docs\report.pdf" with ".sig" gives "report.pdf.sig".
				sigFileName.Text												=	strFileName.Substring(strFileName.LastIndexOf("\\") + 1) + sigFileMask.Text;
			}

			// Runs only when nothing has filled the folder yet; LoadResultFilesFolder fills
			// sigFileFolder by reference.
			if(strResultFileName == "" && resultFolderMode != (int)ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder
				&& sigFileFolder.Text == "")
			{
				ProfileFolderLoader	localFolderLoader										=	new ProfileFolderLoader(this);
				localFolderLoader.LoadResultFilesFolder(ref currentProfileConfig, ref sigFileFolder, "файлов подписей");
			}
			#endregion

			// A new profile starts at the user certificate; a saved one already holds every
			// choice, so it starts at the file page, or at the only page of modes 1 and 2.
			if(profileListComboBox.SelectedIndex == 0 || iSignMode != 0)
			{
				SignMaster.SelectedIndex												=	(int)SignMasterPages.UserCertSelectionPage;
			}
			else
			{
				// When the tab control raises Selected for this jump from page 0,
				// SignMaster_Selected runs the certificate and format checks in turn, so their
				// prompts can appear right after a profile is picked.
				SignMaster.SelectedIndex												=	(int)SignMasterPages.FileNameSelectionPage;
			}
		}

		#region Отлов события выбора сертификата из дерева сертификатов пользователя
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
					// Selecting the parent raises AfterSelect again, now for the certificate node,
					// so a click on a detail line selects its certificate.
					userCertificatesTree.SelectedNode											=	userCertificatesTree.SelectedNode.Parent;
				}
			}
		}

		private void userCertificatesTree_NodeMouseClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
		{
			// A right-click selects the node too, so the context menu acts on it.
			userCertificatesTree.SelectedNode	=	e.Node;
		}
		#endregion

		private void SignMasterPage1_Enter(object sender, System.EventArgs e)
		{
			// The tree is filled on first entry only when it is still empty;
			// refreshUserButton_Click reloads it on demand.
			if(userCertificatesTree.Nodes.Count == 0)
			{
				SignMasterTreeHandler.ApplyCertIdFromProfile(ref currentProfileConfig.signatureParams.strUserCert, ref userCertificatesTree, ref bUserCertificateWasSelected, ref userStoreAddress);
			}

			userCertificatesTree.Focus();
		}

		private void sigFileMask_TextChanged(object sender, System.EventArgs e)
		{
			if(sigFileMask.Text != ""
				&& sigFileMask.Text.IndexOf(".") == -1)
			{
				// "sig" becomes ".sig"; AppendText raises TextChanged again, which then stops.
				string localTemp		=	sigFileMask.Text;
				sigFileMask.Text		=	"";
				sigFileMask.AppendText(".");
				sigFileMask.AppendText(localTemp);
			}
			// The output name is always rebuilt from the source file name plus the mask.
			sigFileName.Text			=	strFileName.Substring(strFileName.LastIndexOf("\\") + 1) + sigFileMask.Text;
		}

		private void browseResultFolderButton_Click(object sender, System.EventArgs e)
		{
			#region Выбор папки с результирующими файлами
			// A read-only folder, fixed by source-folder mode, a given result file or silent mode,
			// is never changed by browsing; sigFileFolder_Click also lands here.
			if(sigFileFolder.ReadOnly)
			{
				return;
			}

			string					pathName	=	"";
			// Example: an empty box with source file "C:\docs\a.pdf" starts the dialog in
			// "C:\docs\".
			string					tempPath	=	sigFileFolder.Text != "" ? sigFileFolder.Text : this.strFileName.Substring(0, this.strFileName.LastIndexOf("\\") + 1);

			ProfileFolderLoader	profileFolderLoader	=	new ProfileFolderLoader(this);
			if(profileFolderLoader.SelectFileFolder("Выберите папку для сохранения полученных файлов подписей:", tempPath, out pathName))
			{
				sigFileFolder.Text						=	pathName;
			}
			#endregion
		}

		private void sigFileFolder_Click(object sender, System.EventArgs e)
		{
			browseResultFolderButton_Click(sender, e);
		}

		private void browseResultFile_Click(object sender, System.EventArgs e)
		{
			string					pathName				=	"";
			string					outFileName				=	"";
			string					tempPath				=	sigFileFolder.Text != "" ? sigFileFolder.Text : this.strFileName.Substring(0, this.strFileName.LastIndexOf("\\") + 1);

			ProfileFolderLoader	profileFolderLoader	=	new ProfileFolderLoader(this);
			profileFolderLoader.SelectFileName("Выберите файл для сохранения полученной цифровой подписи:", tempPath, out pathName, out outFileName);

			// A read-only folder is kept, but the chosen file name is still taken.
			if(!string.IsNullOrEmpty(pathName) && !sigFileFolder.ReadOnly)
			{
				sigFileFolder.Text						=	pathName;
			}

			if(!string.IsNullOrEmpty(outFileName))
			{
				sigFileName.Text						=	outFileName;
			}
		}

		private void SettingsButton_Click(object sender, System.EventArgs e)
		{
			ContextMenuHandlerConfiguration contextMenuHandlerConfigWindow	=	new ContextMenuHandlerConfiguration();
			contextMenuHandlerConfigWindow.ShowDialog(this);
			// The store list from the settings dialog replaces the current one even before the
			// rerun below.
			userStoreAddress												=	contextMenuHandlerConfigWindow.CurrentConfiguration.UserStoreAddressList;

			// Обновляем параметры
			this.InitializeMaster(this.profileListComboBox.SelectedIndex != 0 ? this.profileListComboBox.Items[this.profileListComboBox.SelectedIndex].ToString() : "", this.iSignMode, this.bSilentMode, this.bForceAttached, this.bForceBase64, (int)contextMenuHandlerConfigWindow.CurrentConfiguration.ResultFolderMode);
			// Called directly because an unchanged SelectedIndex raises no event, so the tree
			// would not be reloaded from the new stores.
			this.profileListComboBox_SelectedIndexChanged(null, null);
		}

		private void refreshUserButton_Click(object sender, System.EventArgs e)
		{
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			// Reloads the stores and their certificates into the tree, then expands each store
			// node.
			this.SignMasterTreeHandler.RefreshCertStoresAndCertsTree(ref this.userCertificatesTree, false);
			foreach(TreeNode node in this.userCertificatesTree.Nodes)
			{
				node.Expand();
			}

			this.Cursor = System.Windows.Forms.Cursors.Default;
		}

		private void SignForm_GotFocus(object sender, System.EventArgs e)
		{
			// Clears, at the first focus, the TopMost set by InitializeMaster or ShowWizard, so
			// the window is pushed to the front only once.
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
		/// The tab pages are added in SignMasterPages order. Each profile combo box starts with the
		/// single "новый профиль" item that index 0 stands for, and the three Настройки buttons all
		/// run SettingsButton_Click.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.Label label3;
			System.Windows.Forms.Label label4;
			System.Windows.Forms.Label label5;
			System.Windows.Forms.Label label6;
			System.Windows.Forms.Label label18;
			this.SignMaster = new System.Windows.Forms.TabControl();
			this.SignMasterPage1 = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.profileListComboBox = new System.Windows.Forms.ComboBox();
			this.refreshUserButton = new System.Windows.Forms.Button();
			this.SettingsButton = new System.Windows.Forms.Button();
			this.selectedUserCertIdTextBox = new System.Windows.Forms.TextBox();
			this.button7 = new System.Windows.Forms.Button();
			this.userCertificatesTree = new System.Windows.Forms.TreeView();
			this.SignMasterPage2 = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.profileListComboBox2 = new System.Windows.Forms.ComboBox();
			this.SettingsButton1 = new System.Windows.Forms.Button();
			this.button14 = new System.Windows.Forms.Button();
			this.button15 = new System.Windows.Forms.Button();
			this.attachedSignatureCheckBox = new System.Windows.Forms.CheckBox();
			this.base64CheckBox = new System.Windows.Forms.CheckBox();
			this.SignMasterPage3 = new System.Windows.Forms.TabPage();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.profileListComboBox3 = new System.Windows.Forms.ComboBox();
			this.SettingsButton2 = new System.Windows.Forms.Button();
			this.browseResultFileButton = new System.Windows.Forms.Button();
			this.label12 = new System.Windows.Forms.Label();
			this.saveNewProfileCheckBox = new System.Windows.Forms.CheckBox();
			this.button16 = new System.Windows.Forms.Button();
			this.button17 = new System.Windows.Forms.Button();
			this.browseResultFolderButton = new System.Windows.Forms.Button();
			this.sigFileFolder = new System.Windows.Forms.TextBox();
			this.sigFileName = new System.Windows.Forms.TextBox();
			this.sigFileMask = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			label3 = new System.Windows.Forms.Label();
			label4 = new System.Windows.Forms.Label();
			label5 = new System.Windows.Forms.Label();
			label6 = new System.Windows.Forms.Label();
			label18 = new System.Windows.Forms.Label();
			this.SignMaster.SuspendLayout();
			this.SignMasterPage1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SignMasterPage2.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SignMasterPage3.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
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
			label4.Size = new System.Drawing.Size(319, 13);
			label4.TabIndex = 20;
			label4.Text = "Имя выбранного профиля для выполнения данной операции:";
			// 
			// label5
			// 
			label5.AutoSize = true;
			label5.Location = new System.Drawing.Point(6, 16);
			label5.Name = "label5";
			label5.Size = new System.Drawing.Size(319, 13);
			label5.TabIndex = 20;
			label5.Text = "Имя выбранного профиля для выполнения данной операции:";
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
			// label18
			// 
			label18.AutoSize = true;
			label18.Location = new System.Drawing.Point(14, 323);
			label18.Name = "label18";
			label18.Size = new System.Drawing.Size(223, 13);
			label18.TabIndex = 26;
			label18.Text = "Идентификатор выбранного сертификата:";
			// 
			// SignMaster
			// 
			this.SignMaster.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			this.SignMaster.Controls.Add(this.SignMasterPage1);
			this.SignMaster.Controls.Add(this.SignMasterPage2);
			this.SignMaster.Controls.Add(this.SignMasterPage3);
			this.SignMaster.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SignMaster.Location = new System.Drawing.Point(0, 0);
			this.SignMaster.Name = "SignMaster";
			this.SignMaster.SelectedIndex = 0;
			this.SignMaster.Size = new System.Drawing.Size(594, 437);
			this.SignMaster.TabIndex = 0;
			this.SignMaster.Selected += new System.Windows.Forms.TabControlEventHandler(this.SignMaster_Selected);
			// 
			// SignMasterPage1
			// 
			this.SignMasterPage1.Controls.Add(this.groupBox1);
			this.SignMasterPage1.Controls.Add(this.refreshUserButton);
			this.SignMasterPage1.Controls.Add(this.SettingsButton);
			this.SignMasterPage1.Controls.Add(label18);
			this.SignMasterPage1.Controls.Add(this.selectedUserCertIdTextBox);
			this.SignMasterPage1.Controls.Add(this.button7);
			this.SignMasterPage1.Controls.Add(label6);
			this.SignMasterPage1.Controls.Add(this.userCertificatesTree);
			this.SignMasterPage1.Location = new System.Drawing.Point(4, 25);
			this.SignMasterPage1.Name = "SignMasterPage1";
			this.SignMasterPage1.Padding = new System.Windows.Forms.Padding(3);
			this.SignMasterPage1.Size = new System.Drawing.Size(586, 408);
			this.SignMasterPage1.TabIndex = 3;
			this.SignMasterPage1.Text = "Выбор сертификата пользователя";
			this.SignMasterPage1.UseVisualStyleBackColor = true;
			this.SignMasterPage1.Enter += new System.EventHandler(this.SignMasterPage1_Enter);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(label3);
			this.groupBox1.Controls.Add(this.profileListComboBox);
			this.groupBox1.Location = new System.Drawing.Point(8, 5);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(570, 42);
			this.groupBox1.TabIndex = 41;
			this.groupBox1.TabStop = false;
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
			this.userCertificatesTree.Size = new System.Drawing.Size(474, 244);
			this.userCertificatesTree.TabIndex = 8;
			this.userCertificatesTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.userCertificatesTree_AfterSelect);
			this.userCertificatesTree.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.userCertificatesTree_NodeMouseClick);
			// 
			// SignMasterPage2
			// 
			this.SignMasterPage2.Controls.Add(this.groupBox2);
			this.SignMasterPage2.Controls.Add(this.SettingsButton1);
			this.SignMasterPage2.Controls.Add(this.button14);
			this.SignMasterPage2.Controls.Add(this.button15);
			this.SignMasterPage2.Controls.Add(this.attachedSignatureCheckBox);
			this.SignMasterPage2.Controls.Add(this.base64CheckBox);
			this.SignMasterPage2.Location = new System.Drawing.Point(4, 25);
			this.SignMasterPage2.Name = "SignMasterPage2";
			this.SignMasterPage2.Size = new System.Drawing.Size(586, 408);
			this.SignMasterPage2.TabIndex = 6;
			this.SignMasterPage2.Text = "Выбор формата подписи";
			this.SignMasterPage2.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(label4);
			this.groupBox2.Controls.Add(this.profileListComboBox2);
			this.groupBox2.Location = new System.Drawing.Point(8, 5);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(570, 42);
			this.groupBox2.TabIndex = 41;
			this.groupBox2.TabStop = false;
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
			// SettingsButton1
			// 
			this.SettingsButton1.Location = new System.Drawing.Point(326, 365);
			this.SettingsButton1.Name = "SettingsButton1";
			this.SettingsButton1.Size = new System.Drawing.Size(120, 30);
			this.SettingsButton1.TabIndex = 43;
			this.SettingsButton1.Text = "Настройки";
			this.SettingsButton1.UseVisualStyleBackColor = true;
			this.SettingsButton1.Click += new System.EventHandler(this.SettingsButton_Click);
			// 
			// button14
			// 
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
			this.button15.Location = new System.Drawing.Point(452, 365);
			this.button15.Name = "button15";
			this.button15.Size = new System.Drawing.Size(120, 30);
			this.button15.TabIndex = 15;
			this.button15.Text = "Далее";
			this.button15.UseVisualStyleBackColor = true;
			this.button15.Click += new System.EventHandler(this.button15_Click);
			// 
			// attachedSignatureCheckBox
			// 
			this.attachedSignatureCheckBox.AutoSize = true;
			this.attachedSignatureCheckBox.Location = new System.Drawing.Point(17, 74);
			this.attachedSignatureCheckBox.Name = "attachedSignatureCheckBox";
			this.attachedSignatureCheckBox.Size = new System.Drawing.Size(420, 17);
			this.attachedSignatureCheckBox.TabIndex = 2;
			this.attachedSignatureCheckBox.Text = "Создать присоединенную подпись (подписываемый файл помещается в подпись)";
			this.attachedSignatureCheckBox.UseVisualStyleBackColor = true;
			// 
			// base64CheckBox
			// 
			this.base64CheckBox.AutoSize = true;
			this.base64CheckBox.Location = new System.Drawing.Point(17, 104);
			this.base64CheckBox.Name = "base64CheckBox";
			this.base64CheckBox.Size = new System.Drawing.Size(240, 17);
			this.base64CheckBox.TabIndex = 3;
			this.base64CheckBox.Text = "Сохранить подпись в формате Base 64";
			this.base64CheckBox.UseVisualStyleBackColor = true;
			// 
			// SignMasterPage3
			// 
			this.SignMasterPage3.Controls.Add(this.groupBox3);
			this.SignMasterPage3.Controls.Add(this.SettingsButton2);
			this.SignMasterPage3.Controls.Add(this.browseResultFileButton);
			this.SignMasterPage3.Controls.Add(this.label12);
			this.SignMasterPage3.Controls.Add(this.saveNewProfileCheckBox);
			this.SignMasterPage3.Controls.Add(this.button16);
			this.SignMasterPage3.Controls.Add(this.button17);
			this.SignMasterPage3.Controls.Add(this.browseResultFolderButton);
			this.SignMasterPage3.Controls.Add(this.sigFileFolder);
			this.SignMasterPage3.Controls.Add(this.sigFileName);
			this.SignMasterPage3.Controls.Add(this.sigFileMask);
			this.SignMasterPage3.Controls.Add(this.label13);
			this.SignMasterPage3.Controls.Add(this.label14);
			this.SignMasterPage3.Location = new System.Drawing.Point(4, 25);
			this.SignMasterPage3.Name = "SignMasterPage3";
			this.SignMasterPage3.Size = new System.Drawing.Size(586, 408);
			this.SignMasterPage3.TabIndex = 7;
			this.SignMasterPage3.Text = "Выбор имени файла подписи";
			this.SignMasterPage3.UseVisualStyleBackColor = true;
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(label5);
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
			this.label12.Location = new System.Drawing.Point(14, 166);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(520, 19);
			this.label12.TabIndex = 21;
			this.label12.Text = "Папка для сохранения полученного файла подписи:";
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
			// sigFileFolder
			// 
			this.sigFileFolder.Location = new System.Drawing.Point(17, 187);
			this.sigFileFolder.Name = "sigFileFolder";
			this.sigFileFolder.Size = new System.Drawing.Size(427, 20);
			this.sigFileFolder.TabIndex = 6;
			this.sigFileFolder.Click += new System.EventHandler(this.sigFileFolder_Click);
			// 
			// sigFileName
			// 
			this.sigFileName.Location = new System.Drawing.Point(17, 130);
			this.sigFileName.Name = "sigFileName";
			this.sigFileName.Size = new System.Drawing.Size(427, 20);
			this.sigFileName.TabIndex = 5;
			// 
			// sigFileMask
			// 
			this.sigFileMask.Location = new System.Drawing.Point(236, 57);
			this.sigFileMask.Name = "sigFileMask";
			this.sigFileMask.Size = new System.Drawing.Size(140, 20);
			this.sigFileMask.TabIndex = 4;
			this.sigFileMask.TextChanged += new System.EventHandler(this.sigFileMask_TextChanged);
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(14, 96);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(520, 30);
			this.label13.TabIndex = 2;
			this.label13.Text = "Имя файла для сохранения подписи (по-умолчанию - имя исходного файла с добавлением выбранного расширения):";
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(14, 60);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(198, 13);
			this.label14.TabIndex = 0;
			this.label14.Text = "Расширение файла подписи:";
			// 
			// SignForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(594, 437);
			this.Controls.Add(this.SignMaster);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(600, 465);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(600, 465);
			this.Name = "SignForm";
			this.ShowIcon = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Мастер создания электронной подписи";
			this.GotFocus += new System.EventHandler(this.SignForm_GotFocus);
			this.SignMaster.ResumeLayout(false);
			this.SignMasterPage1.ResumeLayout(false);
			this.SignMasterPage1.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.SignMasterPage2.ResumeLayout(false);
			this.SignMasterPage2.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.SignMasterPage3.ResumeLayout(false);
			this.SignMasterPage3.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
