namespace CARMAContextMenuHandler
{
    class ProfileWizardFormFlow
    {
        /// <summary>
        /// Profile types as they are stored in a profile (iProfileType).
        /// </summary>
        public enum ProfileType
        {
            Signature = 0,
            Encryption = 1,
            Decryption = 2
        }
    }
}
