/*
 * A two-page Windows Forms wizard that decrypts one encrypted container file: page 0 picks a
 * recipient certificate from a tree, and page 1 sets the output folder, name and container
 * extension. InitializeMaster must run after the constructor. It initialises the EosPKI and
 * EosCrypto COM objects and fills both synchronized profile lists, and selecting a profile raises
 * profileListComboBox_SelectedIndexChanged, which loads that profile, fills the tree and fills
 * page 1. The finish handler copies the source to the output path, hands that copy and the profile
 * certificate to Decrypt2, deletes the copy on failure and offers to save the profile. In silent
 * mode finishing runs without showing the form, which appears when no profile is chosen, no
 * recipients are listed or finishing fails; the final path is left in the public
 * strResultFileName.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using CARMAContextMenuHandler;
using System.Runtime.InteropServices;
using EOSCrypto;
using EOSPKILib;
using Scripting;

namespace CARMAContextMenuHandler
{
	public partial class DecryptionForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set when a level-0 certificate node is picked in the tree, passed by ref to
		/// CertSelectionPageLeft when leaving page 0, and reset whenever the wizard returns to the
		/// certificate page for a missing or rejected choice.
		/// </summary>
		bool bCertificateWasSelected = false;
		/// <summary>
		/// Marks the loaded profile as edited in this run. FileNameSelectionPageLeft sets it and
		/// CertSelectionPageLeft receives it by ref; it is cleared when a saved profile is
		/// selected, and the finish handler reads it to offer WriteProfile.
		/// </summary>
		bool bProfileWasChanged = false; 
		ProfileConfiguration currentProfileConfig;
		PKITreeHandler DecryptionMasterTreeHandler;
		bool bSilentMode;
		/// <summary>
		/// Set on every failure path of button17_Click; after a silent finish InitializeMaster
		/// reads it to decide whether to show the wizard on its second page.
		/// </summary>
		bool bShowDialogOnError;
		
		/// <summary>
		/// Certificate store address list from the application configuration, passed by ref to the
		/// tree handler and reread after the settings dialog.
		/// </summary>
		List<string> userStoreAddress;

		/// <summary>
		/// Int form of ApplicationConfiguration.ResultFolderModes; UseSrcFileFolder ties the output
		/// folder to the source file's folder.
		/// </summary>
		int resultFolderMode;
		bool bThrowOuterExceptions;
		bool bIgnoreContainerExtension;

		System.ComponentModel.IContainer components;
		System.Windows.Forms.TabControl DecryptionMaster;
		System.Windows.Forms.TabPage DecryptionMasterPage2;
		System.Windows.Forms.Button button16;
		System.Windows.Forms.Button button17;
		System.Windows.Forms.Button browseResultFolderButton;
		System.Windows.Forms.TextBox decFileFolder;
		System.Windows.Forms.TextBox decFileName;
		System.Windows.Forms.TextBox decFileMask;
		System.Windows.Forms.Label label12;
		System.Windows.Forms.Label label13;
		System.Windows.Forms.Label label14;
		System.Windows.Forms.TabPage DecryptionMasterPage1;
		System.Windows.Forms.TextBox selectedCertIdTextBox;
		System.Windows.Forms.Button button4;
		System.Windows.Forms.TreeView certificatesTree;
		System.Windows.Forms.CheckBox saveNewProfileCheckBox;
		System.Windows.Forms.Button SettingsButton;
		System.Windows.Forms.Button refreshDecryptButton;
		System.Windows.Forms.GroupBox groupBox1;
		System.Windows.Forms.ComboBox profileListComboBox;
		System.Windows.Forms.GroupBox groupBox2;
		System.Windows.Forms.ComboBox profileListComboBox1;
		System.Windows.Forms.Button browseResultFile;
		System.Windows.Forms.Button SettingsButton1;

		/// <summary>
		/// True until the form first goes TopMost, so later InitializeMaster runs do not force
		/// TopMost again; DecryptionForm_GotFocus clears TopMost on focus.
		/// </summary>
		bool bIsFirstInit = true;

		/// <summary>
		/// COM objects shared by initialisation and finishing; both are initialised in
		/// InitializeMaster and again right before decryption.
		/// </summary>
		EOSPKILib.PKIClass EosPKI = new EOSPKILib.PKIClass ();
		EOSCrypto.Crypto2Class EosCrypto = new EOSCrypto.Crypto2Class ();

		string strFileName = "";
		/// <summary>
		/// Output path. When non-empty on entry it fixes the output folder and name and locks their
		/// boxes; after a successful finish it holds the full path of the decrypted file for the
		/// caller.
		/// </summary>
		public string strResultFileName = "";

		/// <summary>
		/// Whether the folder typed on page 1 may be stored in the profile; cleared when the folder
		/// comes from the source file, a fixed result path or silent mode.
		/// </summary>
		bool bSaveFolderToProfile = true;

		/// <summary>
		/// Stores the inputs and the store list only; the form is not usable until InitializeMaster
		/// has set up the COM objects, the tree handler and the profile.
		/// </summary>
		public DecryptionForm (string strFileName, string strResultFileName, bool bThrowOuterExceptions)
		{
			ApplicationConfiguration CurrentConfiguration = new ApplicationConfiguration ();
			InitializeComponent ();
			this.strFileName = strFileName;
			userStoreAddress = CurrentConfiguration.UserStoreAddressList;
			this.strResultFileName = strResultFileName;
			this.bThrowOuterExceptions = bThrowOuterExceptions;
		}

		/// <summary>
		/// Returns false when the source name or the profile folder is empty, when a COM object
		/// fails to initialise, or when the user declines a mismatched extension, and true
		/// otherwise. SettingsButton_Click calls it again on the already open form.
		/// </summary>
		public bool InitializeMaster (string strSelectedProfileName, 
			bool bSilentMode,
			int resultFolderMode,
			bool bIgnoreContainerExtension)
		{
			ApplicationConfiguration CurrentConfiguration = new ApplicationConfiguration ();
			if ((strFileName == "") || (CurrentConfiguration.ProfileFolder == ""))
			{
				return false;
			}
			this.resultFolderMode = resultFolderMode;
			currentProfileConfig = new ProfileConfiguration (CurrentConfiguration.ProfileFolder);
			try 
			{
				EosPKI.Init (CurrentConfiguration.PKIInitString);
			} 
			catch (COMException exc)
			{
				MessageBox.Show (LoadFormHandler.loadForm, "Не удалось инициализировать EosPKI! Сообщение об ошибке: " + exc.Message, "Ошибка инициализации компонент"); 
				// On a failed init the form is closed, and if the caller asked for it, the COM
				// exception is rethrown instead of returning false.
				Close ();
				if (bThrowOuterExceptions)
				{
					throw exc;
				}
				return false;
			} // try
			// The tree handler is set to search for decryption certificates and gets the store
			// list before the selection handler loads a profile into it.
			DecryptionMasterTreeHandler = new PKITreeHandler (EosPKI, (int)PKITreeHandler.SearchExpression.SearchForDecryption);
			DecryptionMasterTreeHandler.SetCurrentStore(ref userStoreAddress);
			
			try 
			{
				EosCrypto.Init2 (CurrentConfiguration.CryptoInitString);
			} 
			catch (COMException exc)
			{
				MessageBox.Show (LoadFormHandler.loadForm, "Не удалось инициализировать EosCrypto! Сообщение об ошибке: " + exc.Message, "Ошибка инициализации компонент"); 
				Close ();				
				if (bThrowOuterExceptions)
				{
					throw exc;
				}
				return false;
			} // try

			// Item 0 of each combo comes from the form resources, so list entry i lands at combo
			// index i+1; for example, asking for the third profile (i = 2) selects index 3. The
			// Contains test keeps reruns from adding the same names twice.
			List<ProfileConfiguration.ProfileIndex> profileList = currentProfileConfig.GetProfileListByType ((int)PKITreeHandler.SearchExpression.SearchForDecryption);
			int selectedIndex = -1;
            for (int i = 0; i < profileList.Count; i++)
			{
				if (!profileListComboBox.Items.Contains (profileList[i].strProfileName))
				{
					profileListComboBox.Items.Add (profileList[i].strProfileName);
					profileListComboBox1.Items.Add (profileList[i].strProfileName);
				} // if
				if (strSelectedProfileName == profileList[i].strProfileName)
				{
					selectedIndex = i+1;
				} // if
			} // for i
			
			this.bSilentMode = bSilentMode;
			this.bIgnoreContainerExtension = bIgnoreContainerExtension;

			// Interactive runs compare the source file's last extension with the profile's
			// container mask, for example .zip against .enc, and let the user abort. The check is
			// skipped in silent mode or when the caller asked to ignore it.
			if (!this.bIgnoreContainerExtension && !this.bSilentMode)
			{
				if (strFileName.LastIndexOf (".") != -1)
				{
					if (strFileName.Substring (strFileName.LastIndexOf (".")) != currentProfileConfig.decryptionParams.strEncryptedContainerFileMask)
					{						
						if (MessageBox.Show (LoadFormHandler.loadForm, "Расширение данного файла \"" + strFileName.Substring (strFileName.LastIndexOf (".")) +  "\" не соответствует расширению для зашифрованных контейнеров для данного профиля \"" + currentProfileConfig.decryptionParams.strEncryptedContainerFileMask + "\"\r\nВы уверены, что хотите продолжить?", "Несоответствие маски файла", 
							                    MessageBoxButtons.YesNo) == DialogResult.No)
						{
							return false;
						}
					} // if
				}
				else
				{
					if (MessageBox.Show (LoadFormHandler.loadForm, "Расширение данного файла отсутствует, что не соответствует расширению для зашифрованных контейнеров для данного профиля \"" + currentProfileConfig.decryptionParams.strEncryptedContainerFileMask + "\"\r\nВы уверены, что хотите продолжить?", "Несоответствие маски файла",
									    MessageBoxButtons.YesNo) == DialogResult.No)
					{
						return false;
					}
				} // else
			} // if

	        // Setting SelectedIndex raises profileListComboBox_SelectedIndexChanged, which loads
	        // the profile, fills the tree and fills page 1, so this step must come after the COM
	        // objects and the tree handler exist. A name that was not found falls back to item 0.
	        if (selectedIndex == -1)
			{
				profileListComboBox.SelectedIndex = 0;
			}
			else
			{
				profileListComboBox.SelectedIndex = selectedIndex;
			}
			// A fresh context menu is attached on each call, so a rerun from the settings dialog
			// replaces the menu rather than extending it.
			certificatesTree.ContextMenu = new ContextMenu ();
			MenuItem item1 = new MenuItem ("Показать полную информацию о сертификате");
			item1.Click += new EventHandler (ShowFullCertInfo_Click);
			if (!certificatesTree.ContextMenu.MenuItems.Contains (item1))
			{
				certificatesTree.ContextMenu.MenuItems.Add (item1);
			}
			// The folder keeps its trailing backslash: C:\In\a.enc gives C:\In\ and locks the box,
			// its picker button and profile saving of the folder.
			if (resultFolderMode == (int)ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder)
			{
				decFileFolder.Text = strFileName.Substring (0, strFileName.LastIndexOf ("\\") + 1);
				decFileFolder.ReadOnly = true;
				bSaveFolderToProfile = false;
				browseResultFolderButton.Enabled = false;
			}
			// A result path given by the caller is split at its last backslash into name and
			// folder, and every field that could change it is locked.
			if (strResultFileName != "")
			{
				bSaveFolderToProfile = false;
				decFileName.Text = strResultFileName.Substring (strResultFileName.LastIndexOf ("\\") + 1);
				decFileFolder.Text = strResultFileName.Substring (0, strResultFileName.LastIndexOf ("\\") + 1);
				decFileName.ReadOnly = true;
				decFileFolder.ReadOnly = true;
				decFileMask.ReadOnly = true;
				browseResultFolderButton.Enabled = false;
			}		
			if (bSilentMode)
			{
				bSaveFolderToProfile = false;
				if (strResultFileName == "")
				{
					// GetTempFileName creates an empty file; deleting it leaves a unique unused
					// name, which matters because File.Copy in the finish handler does not
					// overwrite. This folder has no trailing backslash, unlike the other branches;
					// the finish handler trims and re-adds one, so both forms give the same path.
					strResultFileName = Path.GetTempFileName();
					File.Delete (strResultFileName);
					decFileMask.Text = "";
					decFileMask.Enabled = false;
					decFileName.Text = strResultFileName.Substring (strResultFileName.LastIndexOf ("\\") + 1);
					decFileName.ReadOnly = true;
					decFileFolder.Text = strResultFileName.Substring (0, strResultFileName.LastIndexOf ("\\"));
					decFileFolder.ReadOnly = true;
				}
				// With item 0 (no saved profile) the wizard is shown interactively; otherwise the
				// finish handler runs at once without the form ever being shown.
				if (profileListComboBox.SelectedIndex == 0)
				{
					LoadFormHandler.StopThread ();
					if (bIsFirstInit)
					{
						TopMost = true;
						bIsFirstInit = false;
					} // if
					this.bSilentMode = false;
					ShowDialog ();
				}
				else
				{
					this.button17_Click (null, null);
				}
				// A silent finish that failed falls back to the visible wizard on its file page,
				// where the failure path has already unlocked the output fields.
				if (bShowDialogOnError && this.bSilentMode)
				{
					LoadFormHandler.StopThread ();
					if (bIsFirstInit)
					{
						TopMost = true;
						bIsFirstInit = false;
					} // if
					if (DecryptionMaster.SelectedIndex == 0)
					{
						DecryptionMaster.SelectedIndex = 1;
					} // if
					this.bSilentMode = false;
					ShowDialog ();
				} // if
			} // if

			// StopThread is called before every ShowDialog in this method and again before
			// returning.
			LoadFormHandler.StopThread ();
			if (bIsFirstInit)
			{
				TopMost = true;
				bIsFirstInit = false;
			} // if
			
			return true;			
		} // InitializeMaster

		/// <summary>
		/// Back button on page 1.
		/// </summary>
		void button16_Click (object sender, System.EventArgs e)
		{
			DecryptionMaster.SelectedIndex = DecryptionMaster.SelectedIndex-1;
		}

		/// <summary>
		/// Finish handler. Each failure path sets bShowDialogOnError and unlocks the output fields,
		/// so a silent caller can reopen the wizard for correction. The order is fixed: copy the
		/// source to the target, set the store, reinitialise the COM objects, then run Decrypt2 on
		/// the copy, which is deleted again if the store or decryption step fails.
		/// </summary>
		void button17_Click (object sender, System.EventArgs e)
		{
			// FileSelection Exit
			if (!bSilentMode && !FileNameSelectionPageLeft ())
			{
				bShowDialogOnError = true;
				decFileName.ReadOnly = false;
				decFileFolder.ReadOnly = false;
				decFileMask.ReadOnly = false;
				browseResultFolderButton.Enabled = true;
				return;
			} // if

			try
			{
				// TrimEnd strips trailing backslashes before one is added, so C:\Out\ and C:\Out
				// both give C:\Out\name.
				File.Copy (strFileName,  
				           decFileFolder.Text.TrimEnd (new char[2] {'\\', '\\'}) + "\\" + decFileName.Text);
			}
			catch (Exception IOexc) when (IOexc is IOException || IOexc is UnauthorizedAccessException)
			{
				if (MessageBox.Show ("Произошла ошибка при сохрании расшифрованного файла.\r\nСообщение об ошибке: " + IOexc.Message + ".\r\nЖелаете, чтобы расшифрованный файл был все равно сохранен под данным именем?", "Сохранение расшифрованного файла", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					// The user agreed to replace the existing file, so it is deleted and the copy
					// is retried. A second failure is reported and the fields are unlocked.
					try
					{
						File.Delete (decFileFolder.Text.TrimEnd (new char[2] {'\\', '\\'}) + "\\" + decFileName.Text);
						File.Copy (strFileName,  
				           decFileFolder.Text.TrimEnd (new char[2] {'\\', '\\'}) + "\\" + decFileName.Text);
					}
					catch (Exception retryExc) when (retryExc is IOException || retryExc is UnauthorizedAccessException)
					{
						MessageBox.Show ("Произошла ошибка при сохрании расшифрованного файла.\r\nСообщение об ошибке: " + retryExc.Message + ".", "Сохранение расшифрованного файла");
						bShowDialogOnError = true;
						decFileName.ReadOnly = false;
						decFileFolder.ReadOnly = false;
						decFileMask.ReadOnly = false;
						browseResultFolderButton.Enabled = true;
						return;
					}
				}
				else
				{
					bShowDialogOnError = true;
					decFileName.ReadOnly = false;
					decFileFolder.ReadOnly = false;
					decFileMask.ReadOnly = false;
					browseResultFolderButton.Enabled = true;
					return;
				}
			}
			// SettingsButton_Click can replace userStoreAddress after InitializeMaster, so the
			// store is set again here before decrypting.
			if (!DecryptionMasterTreeHandler.SetCurrentStore (ref userStoreAddress))
			{
				bShowDialogOnError = true;
				decFileName.ReadOnly = false;
				decFileFolder.ReadOnly = false;
				decFileMask.ReadOnly = false;
				browseResultFolderButton.Enabled = true;
				try
				{
					File.Delete (decFileFolder.Text.TrimEnd (new char[2] {'\\', '\\'}) + "\\" + decFileName.Text);
				}
				catch
				{
				}
				return;
			}
			// Both COM objects are initialised again from a fresh configuration right before
			// Decrypt2, which gets the copy's path and the profile's certificate id.
			ApplicationConfiguration CurrentConfiguration = new ApplicationConfiguration ();
			try
			{
				EosCrypto.Init2 (CurrentConfiguration.CryptoInitString);
				EosPKI.Init (CurrentConfiguration.PKIInitString);
				EosCrypto.Decrypt2 (decFileFolder.Text.TrimEnd (new char[2] {'\\', '\\'}) + "\\" + decFileName.Text,
					   	   currentProfileConfig.decryptionParams.strUserCert);
			}
			catch (System.Runtime.InteropServices.COMException comExc)
			{
				MessageBox.Show ("Не удалось расшифровать зашифрованный контейнер с указанными параметрами!\r\nСообщение об ошибке: " + comExc.Message, "Ошибка расшифровывания");
				bShowDialogOnError = true;
				decFileName.ReadOnly = false;
				decFileFolder.ReadOnly = false;
				decFileMask.ReadOnly = false;
				browseResultFolderButton.Enabled = true;
				try
				{
					File.Delete (decFileFolder.Text.TrimEnd (new char[2] {'\\', '\\'}) + "\\" + decFileName.Text);
				}
				catch
				{
				}
				return;
			} // try
			// Published for the caller only once decryption has succeeded.
			strResultFileName = decFileFolder.Text.TrimEnd (new char[2] {'\\', '\\'}) + "\\" + decFileName.Text;
			if (!bSilentMode)
			{
				MessageBox.Show ("Зашифрованный контейнер успешно расшифрован!", "Успешное завершение операции");
				// An unnamed profile, a profile with type -1 or a ticked save box leads to the
				// save-as dialog. A saved profile changed in this run is instead rewritten in
				// place after confirmation.
				if ((currentProfileConfig.strProfileName == "") || 
				    (currentProfileConfig.iProfileType == -1) ||
				    (saveNewProfileCheckBox.Checked))
				{
					if (MessageBox.Show ("Вы желаете сохранить данные параметры расшифровывания в профиле?", "Сохранение профиля", MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						// Uses the same type that InitializeMaster uses to list profiles, so the
						// new profile shows up in this wizard.
						currentProfileConfig.iProfileType = (int)PKITreeHandler.SearchExpression.SearchForDecryption;
                        ProfileSaveForm profileSaveForm = new ProfileSaveForm ();
						profileSaveForm.AttachProfileParameters (currentProfileConfig);
						profileSaveForm.ShowDialog (this);
					}
				}
				else
				{
					if (bProfileWasChanged)
					{
						if (MessageBox.Show ("Вы желаете сохранить изменения в данном профиле?", "Сохранение профиля", MessageBoxButtons.YesNo) == DialogResult.Yes)
						{
							if (!currentProfileConfig.WriteProfile ())
							{
								MessageBox.Show ("Не удалось сохранить профиль!", "Ошибка сохранения профиля");
							}
						}
					}
				} // if
			} // if
			// Closing happens on success in both modes; when silent InitializeMaster called this
			// handler directly, the form was never shown.
			Close ();
		} // button17_Click

		/// <summary>
		/// Context menu handler for the tree. A child node resolves to its level-0 parent, whose
		/// text is the certificate id passed to ShowCert2. A COM message containing NEED gets a
		/// message saying the certificate is missing from the chosen recipient store; any other
		/// error shows its raw text.
		/// </summary>
		void ShowFullCertInfo_Click (Object sender, EventArgs e)
		{
			if (certificatesTree.SelectedNode != null)
			{
				TreeNode certNode;
				if (certificatesTree.SelectedNode.Level == 0)
				{
					certNode = certificatesTree.SelectedNode;
				}
				else
				{
					certNode = certificatesTree.SelectedNode.Parent;
				}
				try
				{
					EosPKI.ShowCert2 (certNode.Text);
				}
				catch (COMException exc)
				{
					if (exc.Message.IndexOf ("NEED") != -1)
					{
						MessageBox.Show ("Не удалось показать полную информацию о сертификате, так как он отсутствует в выбранном хранилище сертификатов получателей!");
					}
					else
					{
						MessageBox.Show ("Не удалось показать полную информацию о сертификате! Сообщение об ошибке: " + exc.Message, "Ошибка показа информации о сертификате");
					}
				}
			}
			else
			{
				MessageBox.Show ("Пожалуйста, выберите сертификат из представленного списка", "Ошибка идентификатора сертификата");
			}
		}	

		/// <summary>
		/// Used by both combo handlers: setting one combo raises the other's handler, and this
		/// check stops them from setting each other back and forth.
		/// </summary>
		bool ProfileSelectedIndexesAreEqual ()
		{
			if (profileListComboBox.SelectedIndex == profileListComboBox1.SelectedIndex)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		void profileListComboBox1_SelectedIndexChanged (object sender, System.EventArgs e)
		{
			if (!ProfileSelectedIndexesAreEqual())
			{
				profileListComboBox.SelectedIndex = profileListComboBox1.SelectedIndex;
			}
        } // profileListComboBox1_SelectedIndexChanged

		/// <summary>
		/// Central profile load step, raised by the combo, by InitializeMaster and by
		/// SettingsButton_Click. It reloads currentProfileConfig from the selection, refills the
		/// tree, normalises the mask, derives the output name and folder, and picks the page to
		/// show.
		/// </summary>
		void profileListComboBox_SelectedIndexChanged (object sender, System.EventArgs e)
		{
			if (!ProfileSelectedIndexesAreEqual())
			{
				profileListComboBox1.SelectedIndex = profileListComboBox.SelectedIndex;
			}
			// The save-as-new box is offered for saved profiles, and picking one resets the
			// changed flag for the newly loaded profile.
			if (profileListComboBox.SelectedIndex != 0)
			{
				saveNewProfileCheckBox.Visible = true;
				bProfileWasChanged = false;
			}
			else
			{
				saveNewProfileCheckBox.Visible = false;
			} // if

			DecryptionMasterTreeHandler.ReadProfileFromBase (ref currentProfileConfig,
				ref profileListComboBox);
			bool bRecipientsListed = FillCertificatesTreeFromRecepientsList ();
			decFileMask.Text = currentProfileConfig.decryptionParams.strEncryptedContainerFileMask;
			// A mask without a dot, for example enc, is rewritten as .enc and saved back to the
			// profile; setting decFileMask.Text also raises decFileMask_TextChanged.
			if (decFileMask.Text.IndexOf (".") == -1)
			{
				MessageBox.Show ("В профиле указано неверное расширение файлов зашифрованных контейнеров. Запись профиля будет скорректирована", "Ошибка параметров профиля");
				decFileMask.Text = "." + decFileMask.Text;
				currentProfileConfig.decryptionParams.strEncryptedContainerFileMask = decFileMask.Text;
				if (!currentProfileConfig.WriteProfile ())
				{
					MessageBox.Show ("Не удалось скорректировать параметры профиля", "Ошибка параметров профиля");
				}
			}
			
			if (strResultFileName == "")
			{
				if (strFileName != "")
				{
					// The output name is the source name without its folder and mask. For
					// C:\In\report.txt.enc with .enc, the start is 5+1 = 6 and the mask begins at
					// 16, so Substring(6, 10) gives report.txt.
					if (CheckForFileMaskExistanceInFileName (true))
					{
						decFileName.Text = strFileName.Substring (strFileName.LastIndexOf ("\\")+1, strFileName.LastIndexOf (decFileMask.Text) - (strFileName.LastIndexOf ("\\") + 1));
					}
				}
				else
				{
					MessageBox.Show ("Передано пустое имя обрабатываемого файла. Мастер будет закрыт", "Ошибка входных параметров");					
                }
			}

            bool bDoFolderLoad = true;
            // The profile's saved folder is loaded only when no result path is fixed, the mode is
            // not the source folder, and the folder box is still empty.
            if (strResultFileName != "" || resultFolderMode == (int)ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder)
			{
				bDoFolderLoad = false;
			}
			if (strResultFileName == "")
			{
				if (decFileFolder.Text != "")
				{
					bDoFolderLoad = false;
				}
			}
			if (bDoFolderLoad)
			{
				ProfileFolderLoader profileFolderLoader = new ProfileFolderLoader (this);
                profileFolderLoader.LoadResultFilesFolder (ref currentProfileConfig, ref decFileFolder, 
				                                            "зашифрованных контейнеров");
			}

			// If the tree received no recipients in silent mode, the wizard is shown interactively
			// instead.
			if (!bRecipientsListed && bSilentMode)
			{
				bSilentMode = false;
				ShowDialog ();
			}

			// Item 0 starts on the certificate page with nothing selected; a saved profile jumps
			// to page 1, which raises DecryptionMaster_Selected and its certificate check.
			if (profileListComboBox.SelectedIndex == 0)
			{
				DecryptionMaster.SelectedIndex = 0;
				bCertificateWasSelected = false;
			}			
			else
			{
				DecryptionMaster.SelectedIndex = 1;
			}
			selectedCertIdTextBox.Text = currentProfileConfig.decryptionParams.strUserCert;
		} // profileListComboBox_SelectedIndexChanged

		/// <summary>
		/// Returns true when the mask is empty or is the source file's extension. In silent use a
		/// mismatch just returns false. Interactively, Yes waives the check through Tag and clears
		/// the name for manual entry, while No closes the form and returns false.
		/// </summary>
		bool CheckForFileMaskExistanceInFileName (bool bSilent)
		{
			// Only the last extension counts: for x.tar.enc the compared part is .enc.
			if (decFileMask.Text != "")
			{
				if (strFileName.LastIndexOf (".") != -1)
				{
					if (strFileName.Substring (strFileName.LastIndexOf (".")) != decFileMask.Text)
					{
						if (!bSilent)
						{
							if (MessageBox.Show ("Указанное расширение файлов зашифрованных контейнеров не найдено в имени выбранного файла.\r\nВы уверены, что хотите продолжить работу с этим файлом?", 
								            "Ошибка имени файла зашифрованного контейнера", 
								            MessageBoxButtons.YesNo) == DialogResult.Yes)
							{
								MessageBox.Show ("Для сохранения расшифрованного файла необходимо будет ввести его имя вручную", "Ошибка имени файла зашифрованного контейнера");
								decFileMask.Enabled = false;
								// Tag = true makes FileNameSelectionPageLeft skip this check on
								// later attempts, and disabling the mask box stops further edits
								// of it.
								decFileMask.Tag = true;
								decFileName.Text = "";
								return false;
							}
							else
							{
								Close ();
								return false;
							}
						}
						else
						{
							return false;
						}
					}
				}
				else
				{
					// A source name with no dot at all gets the same prompt and outcomes as a
					// mismatching extension.
					if (!bSilent)
					{
						if (MessageBox.Show ("Указанное расширение файлов зашифрованных контейнеров не найдено в имени выбранного файла.\r\nВы уверены, что хотите продолжить работу с этим файлом?", 
						            "Ошибка имени файла зашифрованного контейнера", 
						            MessageBoxButtons.YesNo) == DialogResult.Yes)
						{
							MessageBox.Show ("Для сохранения расшифрованного файла необходимо будет ввести его имя вручную", "Ошибка имени файла зашифрованного контейнера");
							decFileMask.Enabled = false;
							decFileMask.Tag = true;
							decFileName.Text = "";
							return false;
						}
						else
						{
							Close ();
							return false;
						}
					}
					else
					{
						return false;
					}
				} // if
			} // if
			return true;
		} // CheckForFileMaskExistanceInFileName

		/// <summary>
		/// Raised after a tab is selected, including changes made in code by the navigation buttons
		/// and the selection handler.
		/// </summary>
		void DecryptionMaster_Selected (object sender, System.Windows.Forms.TabControlEventArgs e)
		{
			if (DecryptionMaster.SelectedIndex > 0)
			{
				// Moving past the certificate page is checked by the tree handler. A rejected
				// choice sends the user back to page 0, once the tab control has finished changing
				// page (Mono raises Selected before it shows the new page), and shows the profile's
				// certificate again.
				if (!DecryptionMasterTreeHandler.CertSelectionPageLeft (ref this.bCertificateWasSelected,
				    ref this.currentProfileConfig,
				    ref this.bProfileWasChanged,
				    ref this.currentProfileConfig.decryptionParams.strUserCert,
				    this.selectedCertIdTextBox.Text,
				    ref this.certificatesTree,
				    ref this.userStoreAddress))
				{
					BeginInvoke (new MethodInvoker (() => DecryptionMaster.SelectedIndex = 0));
					bCertificateWasSelected = false;
					selectedCertIdTextBox.Text = currentProfileConfig.decryptionParams.strUserCert;
				}
			}
		}

		/// <summary>
		/// A read-only folder box ignores clicks, so a folder fixed by the mode or by a given
		/// result path cannot be changed here. The picker starts at the current folder or at the
		/// source file's folder, for example C:\In\ for C:\In\a.enc.
		/// </summary>
		void decFileFolder_Click (object sender, System.EventArgs e)
		{
			try
			{
				if (decFileFolder.ReadOnly)
				{
					return;
				}
				string description = "Выберите папку для сохранения полученных расшифрованных файлов:";
				string strSelectedFolder = "";
				string strInitialFolder = "";
				if (decFileFolder.Text != "")
				{
					strInitialFolder = decFileFolder.Text;
				}
				else
				{
					strInitialFolder = strFileName.Substring (0, strFileName.LastIndexOf ("\\")+1);
				}
				ProfileFolderLoader profileFolderLoader = new ProfileFolderLoader (this);
				profileFolderLoader.SelectFileFolder (description, strInitialFolder, 
				                                        out strSelectedFolder);
				decFileFolder.Text = strSelectedFolder;
			}
			catch (System.IO.IOException IOexc)
			{
				MessageBox.Show ("Произошла ошибка при выборе папки для сохранения полученного расшифрованного файла. Сообщение об ошибке:\r\n" + IOexc.Message + "\r\nПожалуйста, выберите другую папку", "Ошибка выбора папки для сохранения полученного расшифрованного файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Nodes drawn with a dark red background or yellow text cannot be picked. Picking a child
		/// moves the selection to its parent, which raises this handler again for the level-0 node,
		/// and that pass records the certificate id.
		/// </summary>
		void certificatesTree_AfterSelect (object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if ((certificatesTree.SelectedNode != null) && (certificatesTree.SelectedNode.Text != ""))
			{
				if ((certificatesTree.SelectedNode.BackColor == Color.DarkRed) || (certificatesTree.SelectedNode.ForeColor == Color.Yellow))
				{
					return;
				}
				if (certificatesTree.SelectedNode.Level == 0)
				{
					selectedCertIdTextBox.Text = certificatesTree.SelectedNode.Text;
					bCertificateWasSelected = true;
				}
				else
				{
					certificatesTree.SelectedNode = certificatesTree.SelectedNode.Parent;
				}
			}			
		}

		/// <summary>
		/// A mask typed without a dot, for example enc, becomes .enc; clearing the box and
		/// appending to it re-raise this handler, and the empty-text guard makes the pass for the
		/// cleared box do nothing. A matching mask yields the source name without folder and mask;
		/// otherwise the whole source file name is used.
		/// </summary>
		void decFileMask_TextChanged (object sender, System.EventArgs e)
		{
			if (decFileMask.Text != "")
			{
				if (decFileMask.Text.IndexOf (".") == -1)
				{
					string tmpStr = decFileMask.Text;
					decFileMask.Text = "";
					decFileMask.AppendText (".");
					decFileMask.AppendText (tmpStr);
				}
				if (CheckForFileMaskExistanceInFileName (true))
				{
					decFileName.Text = strFileName.Substring (strFileName.LastIndexOf ("\\")+1, strFileName.LastIndexOf (decFileMask.Text) - (strFileName.LastIndexOf ("\\") + 1));					
				} // if
				else
				{
					decFileName.Text = strFileName.Substring (strFileName.LastIndexOf ("\\")+1);
				}
			}// if
		}

		void button5_Click (object sender, System.EventArgs e)
		{
			DecryptionMaster.SelectedIndex = DecryptionMaster.SelectedIndex+1;		
		}

		void button14_Click (object sender, System.EventArgs e)
		{
			DecryptionMaster.SelectedIndex = DecryptionMaster.SelectedIndex-1;		
		}
		
		void button1_Click(object sender, System.EventArgs e)
		{
			DecryptionMaster.SelectedIndex = DecryptionMaster.SelectedIndex+1;		
		}

		void button2_Click(object sender, System.EventArgs e)
		{
			DecryptionMaster.SelectedIndex = DecryptionMaster.SelectedIndex-1;		
		}

		/// <summary>
		/// Next button and also the form's AcceptButton, so Enter moves from page 0 to page 1 and
		/// raises DecryptionMaster_Selected.
		/// </summary>
		void button4_Click_1 (object sender, System.EventArgs e)
		{
			DecryptionMaster.SelectedIndex = DecryptionMaster.SelectedIndex+1;
		}

		/// <summary>
		/// Shares the folder picker with a click on the folder box.
		/// </summary>
		void browseResultFolderButton_Click (object sender, EventArgs e)
		{
			decFileFolder_Click (sender, e);
		}
		
		/// <summary>
		/// Validates page 1 before finishing and copies its values into the profile; false keeps
		/// the user on the page. The checks run in order: folder, name, forbidden characters,
		/// extension match (skipped once waived through Tag), then profile changes.
		/// </summary>
		bool FileNameSelectionPageLeft ()
		{
			decFileFolder.Text = decFileFolder.Text.Trim ();
			decFileName.Text = decFileName.Text.Trim ();
			
			if (decFileFolder.Text == "")
			{
				MessageBox.Show ("Пожалуйста, выберите папку для сохранения полученных расшифрованных файлов.", "Ошибка параметров профиля");
				return false;
			}
			
			if (decFileName.Text == "")
			{
				MessageBox.Show ("Пожалуйста, введите имя файла для сохранения полученных расшифрованных файлов.", "Ошибка параметров профиля");
				return false;
			}
			// The loop builds a de-duplicated list of the forbidden characters, and the next loop
			// joins that list into a string for the error message.
			string illegalChars = @"*?<>/|:\""";
			string filteredChars = "";
			List<char> filteredCharList = new List <char>();
			foreach (char ch in illegalChars)
			{
				if (filteredCharList.FindIndex (delegate (char c) { return (ch == c); }) == -1)
				{
					filteredCharList.Add (ch);
				} // if
			} // foreach
			foreach (char ch in filteredCharList)
			{
				filteredChars += ch.ToString ();				
			} // foreach
			if (decFileName.Text.IndexOfAny (filteredCharList.ToArray ()) != -1)
			{
				MessageBox.Show (string.Format("Имя файла не может содержать следующие символы: {0}.\r\nПожалуйста, введите корректное имя файла", filteredChars), "Ошибка ввода имени файла", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			} // if

			// Convert.ToBoolean of the initially null Tag is false, so this check runs until
			// CheckForFileMaskExistanceInFileName sets Tag to true.
			if (!Convert.ToBoolean (decFileMask.Tag))
			{
				if (!CheckForFileMaskExistanceInFileName (false))
				{
					return false;
				}
			}
			if (decFileName.Text == "")
			{
				return false;
			} // if
			// Profile values are touched only when the caller did not fix a result path.
			if (strResultFileName == "")
			{
				if (((currentProfileConfig.strProfileName != "") &&
				   (currentProfileConfig.iProfileType != -1)) && !bProfileWasChanged)
				{
					// A saved, unchanged profile is compared with the page: a different mask, or a
					// different folder when the folder is not taken from the source, asks
					// Yes/No/Cancel. Yes copies the values in and marks the profile changed; No
					// goes on without touching it; Cancel restores both boxes from the profile and
					// stays on the page.
					if ((decFileMask.Text != currentProfileConfig.decryptionParams.strEncryptedContainerFileMask) ||
						(((new ApplicationConfiguration ()).ResultFolderMode != 
							ApplicationConfiguration.ResultFolderModes.UseSrcFileFolder) && (currentProfileConfig.decryptionParams.strDecryptedFilesFolder != decFileFolder.Text)))
					{
						DialogResult result = MessageBox.Show ("Вы уверены, что хотите изменить настройки данного профиля?", "Изменение параметров работы с зашифрованным контейнером", MessageBoxButtons.YesNoCancel);
						if (result == DialogResult.Yes)
						{
							currentProfileConfig.decryptionParams.strEncryptedContainerFileMask = decFileMask.Text;
							if (this.bSaveFolderToProfile)
							{
								currentProfileConfig.decryptionParams.strDecryptedFilesFolder = decFileFolder.Text; 
							}
							bProfileWasChanged = true;
						}
						else if (result == DialogResult.Cancel)
						{
							decFileMask.Text = currentProfileConfig.decryptionParams.strEncryptedContainerFileMask;
							decFileFolder.Text = currentProfileConfig.decryptionParams.strDecryptedFilesFolder;
							return false;
						}					
					}
				}
				else
				{
					// For an unnamed profile, or one already marked changed, the page values are
					// copied into it without asking; the folder only where it may be saved.
					currentProfileConfig.decryptionParams.strEncryptedContainerFileMask = decFileMask.Text;
					if (this.bSaveFolderToProfile)
					{
						currentProfileConfig.decryptionParams.strDecryptedFilesFolder = decFileFolder.Text; 
					}
				} // if
			} // if
			return true;
		} // FileNameSelectionPageLeft		

		/// <summary>
		/// Shared by the settings buttons on both pages. After the dialog the store list is reread,
		/// and InitializeMaster reruns with the current profile name (empty for item 0), the new
		/// result folder mode and the existing silent and extension flags; the selection handler
		/// then runs once more to reload the profile and the tree.
		/// </summary>
		void SettingsButton_Click(object sender, System.EventArgs e)
		{
			ContextMenuHandlerConfiguration settingsConfiguration = new ContextMenuHandlerConfiguration ();
			settingsConfiguration.ShowDialog (this);

			userStoreAddress = settingsConfiguration.CurrentConfiguration.UserStoreAddressList;
			
			this.InitializeMaster(((profileListComboBox.SelectedIndex != 0) ?
					profileListComboBox.Items[profileListComboBox.SelectedIndex].ToString () : ""),
			                      bSilentMode,
			                      (int) settingsConfiguration.CurrentConfiguration.ResultFolderMode,
			                      bIgnoreContainerExtension);

			this.profileListComboBox_SelectedIndexChanged (null, null);
		}

		/// <summary>
		/// Refills the tree under a wait cursor; the flag saying whether recipients were listed is
		/// not used here.
		/// </summary>
		void refreshDecryptButton_Click(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			FillCertificatesTreeFromRecepientsList ();
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Releases the designer component container when disposing, then defers to the base form.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		void InitializeComponent() 
		{
            System.Windows.Forms.Label label4;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CARMAContextMenuHandler.DecryptionForm));
            this.DecryptionMaster = new System.Windows.Forms.TabControl();
            this.DecryptionMasterPage1 = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
            this.profileListComboBox = new System.Windows.Forms.ComboBox();
            this.refreshDecryptButton = new System.Windows.Forms.Button();
            this.SettingsButton = new System.Windows.Forms.Button();
            label4 = new System.Windows.Forms.Label();
            this.selectedCertIdTextBox = new System.Windows.Forms.TextBox();
            this.button4 = new System.Windows.Forms.Button();
            System.Windows.Forms.Label label6 = new System.Windows.Forms.Label();
            this.certificatesTree = new System.Windows.Forms.TreeView();
            this.DecryptionMasterPage2 = new System.Windows.Forms.TabPage();
            this.browseResultFile = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            this.profileListComboBox1 = new System.Windows.Forms.ComboBox();
            this.saveNewProfileCheckBox = new System.Windows.Forms.CheckBox();
            this.button16 = new System.Windows.Forms.Button();
            this.button17 = new System.Windows.Forms.Button();
            this.browseResultFolderButton = new System.Windows.Forms.Button();
            this.decFileFolder = new System.Windows.Forms.TextBox();
            this.decFileName = new System.Windows.Forms.TextBox();
            this.decFileMask = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.SettingsButton1 = new System.Windows.Forms.Button();
            this.DecryptionMaster.SuspendLayout();
            this.DecryptionMasterPage1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.DecryptionMasterPage2.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // DecryptionMaster
            // 
            resources.ApplyResources(this.DecryptionMaster, "DecryptionMaster");
            this.DecryptionMaster.Controls.Add(this.DecryptionMasterPage1);
            this.DecryptionMaster.Controls.Add(this.DecryptionMasterPage2);
            this.DecryptionMaster.Name = "DecryptionMaster";
            this.DecryptionMaster.SelectedIndex = 0;
            this.DecryptionMaster.Selected += new System.Windows.Forms.TabControlEventHandler(this.DecryptionMaster_Selected);
            // 
            // DecryptionMasterPage1
            // 
            this.DecryptionMasterPage1.Controls.Add(this.groupBox1);
            this.DecryptionMasterPage1.Controls.Add(this.refreshDecryptButton);
            this.DecryptionMasterPage1.Controls.Add(this.SettingsButton);
            this.DecryptionMasterPage1.Controls.Add(label4);
            this.DecryptionMasterPage1.Controls.Add(this.selectedCertIdTextBox);
            this.DecryptionMasterPage1.Controls.Add(this.button4);
            this.DecryptionMasterPage1.Controls.Add(label6);
            this.DecryptionMasterPage1.Controls.Add(this.certificatesTree);
            resources.ApplyResources(this.DecryptionMasterPage1, "DecryptionMasterPage1");
            this.DecryptionMasterPage1.Name = "DecryptionMasterPage1";
            this.DecryptionMasterPage1.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(label2);
            this.groupBox1.Controls.Add(this.profileListComboBox);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // profileListComboBox
            // 
            this.profileListComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.profileListComboBox.FormattingEnabled = true;
            this.profileListComboBox.Items.AddRange(new object[] {
            resources.GetString("profileListComboBox.Items")});
            resources.ApplyResources(this.profileListComboBox, "profileListComboBox");
            this.profileListComboBox.Name = "profileListComboBox";
            this.profileListComboBox.SelectedIndexChanged += new System.EventHandler(this.profileListComboBox_SelectedIndexChanged);
            // 
            // refreshDecryptButton
            // 
            resources.ApplyResources(this.refreshDecryptButton, "refreshDecryptButton");
            this.refreshDecryptButton.Name = "refreshDecryptButton";
            this.refreshDecryptButton.UseVisualStyleBackColor = true;
            this.refreshDecryptButton.Click += new System.EventHandler(this.refreshDecryptButton_Click);
            // 
            // SettingsButton
            // 
            resources.ApplyResources(this.SettingsButton, "SettingsButton");
            this.SettingsButton.Name = "SettingsButton";
            this.SettingsButton.UseVisualStyleBackColor = true;
            this.SettingsButton.Click += new System.EventHandler(this.SettingsButton_Click);
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // selectedCertIdTextBox
            // 
            resources.ApplyResources(this.selectedCertIdTextBox, "selectedCertIdTextBox");
            this.selectedCertIdTextBox.Name = "selectedCertIdTextBox";
            this.selectedCertIdTextBox.ReadOnly = true;
            this.selectedCertIdTextBox.TabStop = false;
            // 
            // button4
            // 
            resources.ApplyResources(this.button4, "button4");
            this.button4.Name = "button4";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click_1);
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // certificatesTree
            // 
            resources.ApplyResources(this.certificatesTree, "certificatesTree");
            this.certificatesTree.Name = "certificatesTree";
            this.certificatesTree.ShowNodeToolTips = true;
            this.certificatesTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.certificatesTree_AfterSelect);
            // 
            // DecryptionMasterPage2
            // 
            this.DecryptionMasterPage2.Controls.Add(this.SettingsButton1);
            this.DecryptionMasterPage2.Controls.Add(this.browseResultFile);
            this.DecryptionMasterPage2.Controls.Add(this.groupBox2);
            this.DecryptionMasterPage2.Controls.Add(this.saveNewProfileCheckBox);
            this.DecryptionMasterPage2.Controls.Add(this.button16);
            this.DecryptionMasterPage2.Controls.Add(this.button17);
            this.DecryptionMasterPage2.Controls.Add(this.browseResultFolderButton);
            this.DecryptionMasterPage2.Controls.Add(this.decFileFolder);
            this.DecryptionMasterPage2.Controls.Add(this.decFileName);
            this.DecryptionMasterPage2.Controls.Add(this.decFileMask);
            this.DecryptionMasterPage2.Controls.Add(this.label12);
            this.DecryptionMasterPage2.Controls.Add(this.label13);
            this.DecryptionMasterPage2.Controls.Add(this.label14);
            resources.ApplyResources(this.DecryptionMasterPage2, "DecryptionMasterPage2");
            this.DecryptionMasterPage2.Name = "DecryptionMasterPage2";
            this.DecryptionMasterPage2.UseVisualStyleBackColor = true;
            // 
            // browseResultFile
            // 
            resources.ApplyResources(this.browseResultFile, "browseResultFile");
            this.browseResultFile.Name = "browseResultFile";
            this.browseResultFile.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(label1);
            this.groupBox2.Controls.Add(this.profileListComboBox1);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // profileListComboBox1
            // 
            this.profileListComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.profileListComboBox1.FormattingEnabled = true;
            this.profileListComboBox1.Items.AddRange(new object[] {
            resources.GetString("profileListComboBox1.Items")});
            resources.ApplyResources(this.profileListComboBox1, "profileListComboBox1");
            this.profileListComboBox1.Name = "profileListComboBox1";
            this.profileListComboBox1.SelectedIndexChanged += new System.EventHandler(this.profileListComboBox1_SelectedIndexChanged);
            // 
            // saveNewProfileCheckBox
            // 
            resources.ApplyResources(this.saveNewProfileCheckBox, "saveNewProfileCheckBox");
            this.saveNewProfileCheckBox.Name = "saveNewProfileCheckBox";
            this.saveNewProfileCheckBox.UseVisualStyleBackColor = true;
            // 
            // button16
            // 
            resources.ApplyResources(this.button16, "button16");
            this.button16.Name = "button16";
            this.button16.UseVisualStyleBackColor = true;
            this.button16.Click += new System.EventHandler(this.button16_Click);
            // 
            // button17
            // 
            resources.ApplyResources(this.button17, "button17");
            this.button17.Name = "button17";
            this.button17.UseVisualStyleBackColor = true;
            this.button17.Click += new System.EventHandler(this.button17_Click);
            // 
            // browseResultFolderButton
            // 
            resources.ApplyResources(this.browseResultFolderButton, "browseResultFolderButton");
            this.browseResultFolderButton.Name = "browseResultFolderButton";
            this.browseResultFolderButton.UseVisualStyleBackColor = true;
            this.browseResultFolderButton.Click += new System.EventHandler(this.browseResultFolderButton_Click);
            // 
            // decFileFolder
            // 
            resources.ApplyResources(this.decFileFolder, "decFileFolder");
            this.decFileFolder.Name = "decFileFolder";
            this.decFileFolder.Click += new System.EventHandler(this.decFileFolder_Click);
            // 
            // decFileName
            // 
            resources.ApplyResources(this.decFileName, "decFileName");
            this.decFileName.Name = "decFileName";
            // 
            // decFileMask
            // 
            resources.ApplyResources(this.decFileMask, "decFileMask");
            this.decFileMask.Name = "decFileMask";
            this.decFileMask.TextChanged += new System.EventHandler(this.decFileMask_TextChanged);
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // SettingsButton1
            // 
            resources.ApplyResources(this.SettingsButton1, "SettingsButton1");
            this.SettingsButton1.Name = "SettingsButton1";
            this.SettingsButton1.UseVisualStyleBackColor = true;
            this.SettingsButton1.Click += new System.EventHandler(this.SettingsButton_Click);
            // 
            // DecryptionForm
            // 
            this.AcceptButton = this.button4;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.DecryptionMaster);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DecryptionForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.GotFocus += new System.EventHandler(this.DecryptionForm_GotFocus);
            this.DecryptionMaster.ResumeLayout(false);
            this.DecryptionMasterPage1.ResumeLayout(false);
            this.DecryptionMasterPage1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.DecryptionMasterPage2.ResumeLayout(false);
            this.DecryptionMasterPage2.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

		}

        #endregion

        /// <summary>
        /// Drops TopMost once the form gets focus, so it is forced on top only when first shown.
        /// </summary>
        void DecryptionForm_GotFocus(object sender, EventArgs e)
        {
            TopMost = false;
        }

	} // class DecryptionForm
} // namespace CARMAContextMenuHandler
