using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Scripting;

namespace CARMAContextMenuHandler
{
	public partial class DecryptionForm
	{
		/// <summary>
		/// Fills certificatesTree with the recipients of the container that the user's stores
		/// (set current by InitializeMaster) hold, one level 0 node each, and selects the
		/// profile's certificate among them. False when the recipients cannot be listed.
		/// </summary>
		bool FillCertificatesTreeFromRecepientsList ()
		{
			certificatesTree.Nodes.Clear ();
			bCertificateWasSelected = false;
			Dictionary recipients;
			try
			{
				recipients = EosCrypto.GetRecipients (strFileName);
			}
			catch (COMException exc)
			{
				MessageBox.Show ("Не удалось получить список получателей зашифрованного контейнера!\r\nСообщение об ошибке: " + exc.Message, "Ошибка получения списка сертификатов");
				return false;
			}
			for (int i = 1; i <= Convert.ToInt32 (recipients["recipientsCount"]); i++)
			{
				TreeNode certNode = certificatesTree.Nodes.Add ((string) recipients["recipientCertId" + i]);
				if (certNode.Text == currentProfileConfig.decryptionParams.strUserCert)
				{
					certificatesTree.SelectedNode = certNode;
				}
			}
			return true;
		}
	}
}
