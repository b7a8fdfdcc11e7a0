// Part of the stand-in for Crypto2Class of the vendor's crypto component (EOSCrypto): checking CMS
// signatures through BouncyCastle, and showing one. Signers' certificates are taken from the
// signature, else from the stores that the PKI stand-in has set current.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Utilities;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;

namespace EOSCrypto
{
    public partial class Crypto2Class
    {
        /// <summary>
        /// Checks every signer of a signature and every countersigner below it. With spec the path
        /// of a detached signature, file is the signed document; with spec "attached" file is an
        /// attached signature, and attached"path" also writes the document it holds to path.
        /// The reply's first line is DONE, or NEED when a certificate to check a signature with is
        /// missing, or ERROR and the reason; then one line a signature, in the order signer, its
        /// countersigners (each followed by its own), next signer; counting from 0:
        /// index TAB level (0 a signer, 1 its countersigner, ...) TAB certificate id TAB signing
        /// time TAB VALID, or INVALID and the reason, or NEED and the reason.
        /// </summary>
        public string Verify(string file, string spec)
        {
            CmsSignedData signed;
            try
            {
                if (spec.StartsWith("attached"))
                {
                    signed = new CmsSignedData(ReadContainer(file));
                    if (signed.SignedContent == null)
                    {
                        return "ERROR ЭП не содержит подписанного файла";
                    }
                    string path = spec.Substring("attached".Length).Trim('"');
                    if (path != "")
                    {
                        using (FileStream stream = File.Create(path))
                        {
                            signed.SignedContent.Write(stream);
                        }
                    }
                }
                else
                {
                    signed = new CmsSignedData(new CmsProcessableFile(new FileInfo(file)), ReadContainer(spec));
                }
                List<X509Certificate> certificates = signed.GetCertificates().EnumerateMatches(null).ToList();
                certificates.AddRange(EOSPKILib.CertificateStores.Current.Where(Directory.Exists).SelectMany(EOSPKILib.CertificateStores.Read).Select(c => c.Certificate));
                StringBuilder lines = new StringBuilder();
                int index = 0;
                ReportSigners(signed.GetSignerInfos(), 0, certificates, lines, ref index);
                return (lines.ToString().Contains("\tNEED") ? "NEED" : "DONE") + "\r\n" + lines;
            }
            catch (Exception e)
            {
                return "ERROR " + e.Message;
            }
        }

        private static void ReportSigners(SignerInformationStore signers, int level, List<X509Certificate> certificates, StringBuilder lines, ref int index)
        {
            foreach (SignerInformation signer in signers.GetSigners())
            {
                Org.BouncyCastle.Asn1.Cms.Attribute time = signer.SignedAttributes == null ? null : signer.SignedAttributes[CmsAttributes.SigningTime];
                DateTime? signingTime = time == null ? (DateTime?)null : Time.GetInstance(time.AttrValues[0]).ToDateTime().ToLocalTime();
                X509Certificate certificate = certificates.FirstOrDefault(signer.SignerID.Match);
                string status;
                if (certificate == null)
                {
                    status = "NEED нет сертификата подписавшего (серийный номер " + signer.SignerID.SerialNumber.ToString(16).ToUpperInvariant() + ")";
                }
                else if (!SignatureMatches(signer, certificate))
                {
                    status = "INVALID ЭП не соответствует подписанным данным";
                }
                else if (!certificate.IsValid(signingTime.HasValue ? signingTime.Value.ToUniversalTime() : DateTime.UtcNow))
                {
                    status = "INVALID сертификат не действовал в момент подписания";
                }
                else
                {
                    status = "VALID";
                }
                lines.Append(index++ + "\t" + level + "\t" + (certificate == null ? "#" + signer.SignerID.SerialNumber.ToString(16).ToUpperInvariant() : EOSPKILib.CertificateStores.IdOf(certificate))
                    + "\t" + (signingTime.HasValue ? signingTime.Value.ToString("dd.MM.yyyy HH:mm:ss") : "") + "\t" + status + "\r\n");
                ReportSigners(signer.GetCounterSignatures(), level + 1, certificates, lines, ref index);
            }
        }

        private static bool SignatureMatches(SignerInformation signer, X509Certificate certificate)
        {
            try
            {
                // The key alone: the certificate's validity is checked on its own.
                return signer.Verify(certificate.GetPublicKey());
            }
            catch (CmsException)
            {
                // A digest that does not match the data is reported by an exception.
                return false;
            }
        }

        /// <summary>
        /// Shows the structure of a signature: sigFile, or file itself when sigFile is empty.
        /// </summary>
        public void ShowSign(string file, string sigFile)
        {
            CmsSignedData signed;
            try
            {
                signed = new CmsSignedData(ReadContainer(sigFile == "" ? file : sigFile));
            }
            catch (Exception exc)
            {
                throw new System.Runtime.InteropServices.COMException("ERROR " + exc.Message);
            }
            using (Form form = new Form())
            {
                TextBox text = new TextBox();
                text.Multiline = true;
                text.ReadOnly = true;
                text.TabStop = false;
                text.ScrollBars = ScrollBars.Both;
                text.Dock = DockStyle.Fill;
                text.Text = Asn1Dump.DumpAsString(signed.ContentInfo).Replace("\n", "\r\n");
                form.Controls.Add(text);
                form.ClientSize = new Size(600, 400);
                form.StartPosition = FormStartPosition.CenterScreen;
                form.Text = "Электронная подпись";
                form.ShowDialog();
            }
        }
    }
}
