/*
 * Verifies a detached or attached signature through a PKI component and a crypto component, then
 * shows the textual result in a modal result form. Verify stores the file names and init strings
 * in fields, checks the signature extension against the default profile's mask, initialises both
 * components and calls the crypto Verify. On success it opens the form and wires its events to the
 * private handlers, which reuse the stored fields and component instances. Call
 * SetResultDialogTitleAndBehavior before Verify for it to affect the form.
 * GetSelectedSignatureIndex reads the index afterwards.
 */
using System;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    class VerifyClass
    {
        /// <summary>
        /// One instance of each component lives as long as this object and is shared by Verify and
        /// every form event handler, so the handlers act on whatever state Verify left in them.
        /// </summary>
        private EOSPKILib.PKIClass EosPKI = new EOSPKILib.PKIClass();
        private EOSCrypto.Crypto2Class EosCrypto = new EOSCrypto.Crypto2Class();

        /// <summary>
        /// Passed to the result form; it stays false unless SetResultDialogTitleAndBehavior sets
        /// it.
        /// </summary>
        private bool bResultDialogNeedsSignSelection;
        private PKITreeHandler SignatureVerificationMasterTreeHandler;
        private string strSigFileName = "";
        private string strFileName = "";
        private string strResultDialogTitle = "Результат проверки подписи";
        /// <summary>
        /// -1 means no signature was chosen; Verify resets it at its start and changes it only when
        /// the form closes with OK.
        /// </summary>
        private int iSelectedSignatureIndex = -1;
        private string strCryptoAxInitString = "";
        private string strPKIInitString = "";

        /// <summary>
        /// Decides whether ExtractFileFromSignature does anything; detached signatures leave it
        /// false.
        /// </summary>
        private bool bIsAttachedSignature;
        private SignatureVerificationResultForm signatureVerificationResultForm = null;
        /// <summary>
        /// Both values are read only when a later Verify call builds the form, so a form that is
        /// already open is not changed.
        /// </summary>
        public void SetResultDialogTitleAndBehavior(string strNewResultDialogTitle, bool bResultDialogNeedsSignSelection)
        {
            this.strResultDialogTitle = strNewResultDialogTitle;
            this.bResultDialogNeedsSignSelection = bResultDialogNeedsSignSelection;
        }
        /// <summary>
        /// Checks the signature strFileName against the document strFileName2, or, when
        /// strFileName2 is empty, as an attached signature, and shows the result. With
        /// bThrowExceptions an error is shown and then thrown to the caller; bIgnoreExtension
        /// skips the question about a signature file without the signature extension.
        /// </summary>
        public void Verify(string strCryptoAxInitString, string strPKIInitString, string strFileName2, string strFileName, ref System.Collections.Generic.List<string> userStoreAddressList, bool bThrowExceptions, bool bIgnoreExtension)
        {
            this.strCryptoAxInitString = strCryptoAxInitString;
            this.strPKIInitString = strPKIInitString;
            // The component takes the document and the signature, or an attached signature alone
            // (strSigFileName empty); the handlers below pass the fields on in that form.
            bIsAttachedSignature = (strFileName2 == "");
            this.strFileName = bIsAttachedSignature ? strFileName : strFileName2;
            this.strSigFileName = bIsAttachedSignature ? "" : strFileName;
            iSelectedSignatureIndex = -1;
            // The result and any question replace the loading window.
            LoadFormHandler.StopThread();

            // Here strFileName is the parameter, not the field, so this is always the signature
            // file's name. If there is no backslash, LastIndexOf gives -1 and the whole string is
            // kept. "C:\d\a.txt.sig" gives "a.txt.sig" and the extension ".sig", dot included;
            // "readme" gives an empty extension.
            string strName = strFileName.Substring(strFileName.LastIndexOf("\\") + 1);
            string strExtension = (strName.LastIndexOf(".") == -1) ? "" : strName.Substring(strName.LastIndexOf("."));
            if (!bIgnoreExtension)
            {
                // The expected extension is the signature file mask of the default signing
                // profile; with no such profile it stays the default mask of a new profile.
                ApplicationConfiguration applicationConfiguration = new ApplicationConfiguration();
                ProfileConfiguration profileConfiguration = new ProfileConfiguration(applicationConfiguration.ProfileFolder);
                profileConfiguration.ReadProfileByIndex(applicationConfiguration.DefaultSignProfile);
                string strMask = profileConfiguration.signatureParams.strSignatureFileMask;
                // The comparison is exact and case-sensitive, so ".SIG" against ".sig" also asks.
                // Answering No returns before any component is touched, leaving the index at -1.
                if (strExtension != strMask
                    && MessageBox.Show("Расширение файла подписи \"" + strExtension + "\" не соответствует расширению файлов подписи \"" + strMask + "\"\r\nВы уверены, что хотите продолжить?", "Несоответствие маски файла", MessageBoxButtons.YesNo) == DialogResult.No)
                    return;
            }

            string strResult;
            try
            {
                // PKI must be initialised before the tree handler is built on it. The user store
                // list is handed on by reference. Only COMException is caught; any other exception
                // from these calls reaches the caller.
                EosPKI.Init(strPKIInitString);
                SignatureVerificationMasterTreeHandler = new PKITreeHandler(EosPKI, 0);
                SignatureVerificationMasterTreeHandler.SetCurrentStore(ref userStoreAddressList);
                EosCrypto.Init2(strCryptoAxInitString);
                // The second argument is either the keyword "attached" or the path of the detached
                // signature file.
                strResult = EosCrypto.Verify(this.strFileName, bIsAttachedSignature ? "attached" : strSigFileName);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                MessageBox.Show("Не удалось инициализировать компоненты!\r\nСообщение об ошибке: " + e.Message + ".", "Ошибка инициализации компонент");
                if (bThrowExceptions)
                    throw;
                return;
            }
            // Failure is detected only by the substring "ERROR" in the returned text; otherwise
            // the whole text is handed to the form for display.
            if (strResult.IndexOf("ERROR") != -1)
            {
                MessageBox.Show("Не удалось проверить подпись.\r\nСообщение об ошибке: " + strResult + ".", "Ошибка проверки подписи");
                if (bThrowExceptions)
                    throw new Exception(strResult);
                return;
            }

            // The name proposed for an extracted document is the signature's name without its
            // extension.
            signatureVerificationResultForm = new SignatureVerificationResultForm(strResultDialogTitle, strResult, bIsAttachedSignature, bResultDialogNeedsSignSelection, strName.Substring(0, strName.Length - strExtension.Length));
            signatureVerificationResultForm.ShowCert2 += signatureVerificationResultForm_ShowCert2;
            signatureVerificationResultForm.CanDoShowCert2 += signatureVerificationResultForm_CanDoShowCert2;
            signatureVerificationResultForm.ShowSign += signatureVerificationResultForm_ShowSign;
            signatureVerificationResultForm.CanDoShowSign += signatureVerificationResultForm_CanDoShowSign;
            signatureVerificationResultForm.ExtractFileFromSignature += signatureVerificationResultForm_ExtractFileFromSignature;
            // The index is copied only on OK; the form is disposed either way, and its handlers
            // are not detached.
            if (signatureVerificationResultForm.ShowDialog() == DialogResult.OK)
                iSelectedSignatureIndex = signatureVerificationResultForm.iSelectedSignatureIndex;
            signatureVerificationResultForm.Dispose();
        }
        public int GetSelectedSignatureIndex()
        {
            return iSelectedSignatureIndex;
        }
        /// <summary>
        /// CanDo runs first so that a missing capability raises a COMException into the same catch.
        /// A message containing "NEED" gets its own text about the certificate missing from the
        /// selected store.
        /// </summary>
        private void signatureVerificationResultForm_ShowCert2(string strCertId)
        {
            try
            {
                EosPKI.CanDo("ShowCert2");
                EosPKI.ShowCert2(strCertId);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                if (e.Message.IndexOf("NEED") != -1)
                    MessageBox.Show("Не удалось показать полную информацию о сертификате, так как он отсутствует в выбранном хранилище сертификатов получателей!");
                else
                    MessageBox.Show("Не удалось показать информацию о сертификате.\r\nСообщение об ошибке: " + e.Message + ".", "Ошибка показа информации о сертификате");
            }
        }
        /// <summary>
        /// Any exception, of any type, reports the capability as unavailable.
        /// </summary>
        private bool signatureVerificationResultForm_CanDoShowCert2()
        {
            try { EosPKI.CanDo("ShowCert2"); }
            catch { return false; }

            return true;
        }
        /// <summary>
        /// The crypto object is reinitialised with the configured init string, not the one given to
        /// Verify. If CanDo reports ERROR, nothing is shown and no message appears. For an attached
        /// signature, strSigFileName is empty.
        /// </summary>
        private void signatureVerificationResultForm_ShowSign()
        {
            ApplicationConfiguration applicationConfiguration = new ApplicationConfiguration();
            try
            {
                    EosCrypto.Init2(applicationConfiguration.CryptoInitString);
                    if (EosCrypto.CanDo("ShowSign").IndexOf("ERROR") == -1)
                        EosCrypto.ShowSign(strFileName, strSigFileName);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                MessageBox.Show("Не удалось показать подпись.\r\nСообщение об ошибке: " + e.Message + ".", "Ошибка показа подписи");
            }
        }
        /// <summary>
        /// Uses Init, not Init2, and judges both calls only by "ERROR" in their text; no exception
        /// is caught here.
        /// </summary>
        private bool signatureVerificationResultForm_CanDoShowSign()
        {
            ApplicationConfiguration applicationConfiguration = new ApplicationConfiguration();
            if (EosCrypto.Init(applicationConfiguration.CryptoInitString).IndexOf("ERROR") != -1)
                return false;
            if (EosCrypto.CanDo("ShowSign").IndexOf("ERROR") != -1)
                return false;

            return true;
        }
        /// <summary>
        /// Acts only for attached signatures; for a detached one the call does nothing. strUri
        /// becomes the proposed file name.
        /// </summary>
        private void signatureVerificationResultForm_ExtractFileFromSignature(string strUri)
        {
            if (bIsAttachedSignature)
            {
                string strSaveAttachedFn = "";
                System.Windows.Forms.SaveFileDialog oSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
                // The dialog opens in the folder of the attached signature when its path contains
                // a backslash.
                if (strFileName.IndexOf("\\") != -1)
                    oSaveFileDialog.InitialDirectory = strFileName.Substring(0, strFileName.LastIndexOf("\\"));
                oSaveFileDialog.Filter = "Все файлы (*.*)|*.*";
                oSaveFileDialog.Title = "Введите имя, под которым следует сохранить извлеченный файл:";
                oSaveFileDialog.FileName = strUri;
                oSaveFileDialog.OverwritePrompt = true;
                DialogResult saveDialogResult = oSaveFileDialog.ShowDialog();
                // The chosen name is read before Dispose; cancelling returns without touching the
                // crypto object.
                strSaveAttachedFn = oSaveFileDialog.FileName;
                oSaveFileDialog.Dispose();
                if (saveDialogResult != DialogResult.OK)
                    return;

                ApplicationConfiguration applicationConfiguration = new ApplicationConfiguration();
                string strResult = EosCrypto.Init(applicationConfiguration.CryptoInitString);
                if (strResult.IndexOf("ERROR") != -1)
                {
                    System.Windows.Forms.MessageBox.Show("Не удалось инициализировать объект криптографии!\r\nСообщение об ошибке: " + strResult + ".", "Ошибка извлечения файла из присоединенной подписи");
                    return;
                }
                // The target path is appended in quotes to the keyword, as in
                // attached"C:\out\a.txt", which asks the component to write out the embedded
                // document.
                strResult = EosCrypto.Verify(strFileName, "attached" + "\"" + strSaveAttachedFn + "\"");
                // Success needs "DONE" present and "NEED" absent; anything else is shown as an
                // error.
                if (strResult.IndexOf("DONE") == -1 || strResult.IndexOf("NEED") != -1)
                {
                    System.Windows.Forms.MessageBox.Show("Не удалось извлечь файл из присоединенной подписи.\r\nСообщение об ошибке: " + strResult + ".", "Ошибка извлечения файла из присоединенной подписи");
                    return;
                }

                System.Windows.Forms.MessageBox.Show("Файл успешно извлечен из присоединенной подписи", "Сохранение файла");
            }
        }
    }
}
