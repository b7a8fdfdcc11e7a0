namespace CARMAContextMenuHandler
{
    /// <summary>
    /// Tab indexes of the pages of EncryptionForm.
    /// </summary>
    enum EncryptionMasterPages
    {
        UserCertSelectionPage = 0,
        EncryptContainerFormatSelectionPage,
        RecepientCertSelectionPage,
        RecepientCertListConfirmPage
    }
}
