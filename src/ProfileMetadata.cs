/*
 * Describes which files an operation takes, for a chosen menu command or a saved profile, by
 * filling a caller-supplied Scripting.Dictionary with one nested dictionary per parameter.
 * GetParametersOptions turns the method id back into a command by subtracting the offset that
 * ContextMenuHandler.GetMenuStructure adds to its menu ids, which is the last profile index plus
 * one. Ids that match no fixed command are read as saved profile indexes, and the profile's stored
 * type then picks the layout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Scripting;

namespace CARMAContextMenuHandler
{
    /// <summary>
    /// COM clients create this class by the fixed Guid and ProgId, so changing either breaks
    /// clients registered against them.
    /// </summary>
    [Guid("C16D3D53-BA37-4e2d-9DA2-55A9DEC71749")]
    [ProgId("CARMAContextMenuHandler.ProfileMetadata")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IProfileMetadata))]
    public class ProfileMetadata : IProfileMetadata
    {
        /// <summary>
        /// These are bit values, so one parameter can carry several kinds: Encrypt | Sign describes
        /// a signed and encrypted file. AddParameter writes the names, not the numbers.
        /// </summary>
        [Flags]
        private enum FileType
        {
            Document = 0x1,
            Encrypt = 0x2,
            Sign = 0x4
        };
        /// <summary>
        /// In | Out marks a file that is both input and output, as the signature file in AddSign
        /// and CoSign is.
        /// </summary>
        [Flags]
        private enum InOutParameter
        {
            In = 0x1,
            Out = 0x2
        };

        public void GetParametersOptions(int iMethodId, ref object profileMetadateDictionary)
        {
            Dictionary metadataDictionary = (Dictionary)profileMetadateDictionary;

            // The offset is recomputed from the profile folder on each call, so a menu id decodes
            // to the right command only while the number of profiles is the same as when the menu
            // was built.
            ApplicationConfiguration appConfig = new ApplicationConfiguration();
            ProfileConfiguration profileConfiguration = new ProfileConfiguration(appConfig.ProfileFolder);
            int iProfileIndex = profileConfiguration.GetLastProfileIndex() + 1;
            // Example: with a last profile index of 4 the offset is 5. The Encrypt item got the id
            // 1 + 5 = 6, and 6 - 5 gives back 1. An id of 3 gives -2 and falls to the default
            // branch.
            int iCommandId = iMethodId - iProfileIndex;

            switch (iCommandId)
            {
                // Parameter order matters: Parameter1 is the required document and Parameter2 is
                // the optional signature file to write.
                case (int)ContextMenuHandler.Command.Sign:
                    AddParameter(metadataDictionary, "Parameter1", FileType.Document, InOutParameter.In, false);
                    AddParameter(metadataDictionary, "Parameter2", FileType.Sign, InOutParameter.Out, true);
                    break;

                case (int)ContextMenuHandler.Command.Encrypt:
                    AddParameter(metadataDictionary, "Parameter1", FileType.Document, InOutParameter.In, false);
                    AddParameter(metadataDictionary, "Parameter2", FileType.Encrypt, InOutParameter.Out, true);
                    break;

                case (int)ContextMenuHandler.Command.Decrypt:
                    AddParameter(metadataDictionary, "Parameter1", FileType.Encrypt, InOutParameter.In, false);
                    AddParameter(metadataDictionary, "Parameter2", FileType.Document, InOutParameter.Out, true);
                    break;

                case (int)ContextMenuHandler.Command.Verify:
                    // Verify lists the signature first and the document second. This matches
                    // VerifySignature, which passes the signature as FileName and the document as
                    // FileName2.
                    AddParameter(metadataDictionary, "Parameter1", FileType.Sign, InOutParameter.In, false);
                    AddParameter(metadataDictionary, "Parameter2", FileType.Document, InOutParameter.In, true);
                    break;

                case (int)ContextMenuHandler.Command.SignAndEncrypt:
                    AddParameter(metadataDictionary, "Parameter1", FileType.Document, InOutParameter.In, false);
                    AddParameter(metadataDictionary, "Parameter2", FileType.Encrypt | FileType.Sign, InOutParameter.Out, true);
                    break;

                case (int)ContextMenuHandler.Command.DecryptAndVerify:
                    // The combined container is the only parameter, and it is marked optional.
                    AddParameter(metadataDictionary, "Parameter1", FileType.Encrypt | FileType.Sign, InOutParameter.In, true);
                    break;

                // AddSign and CoSign reverse Sign's flags: the document is optional, and the
                // signature file, which is both In and Out, is required.
                case (int)ContextMenuHandler.Command.AddSign:
                    AddParameter(metadataDictionary, "Parameter1", FileType.Document, InOutParameter.In, true);
                    AddParameter(metadataDictionary, "Parameter2", FileType.Sign, InOutParameter.In | InOutParameter.Out, false);
                    break;

                case (int)ContextMenuHandler.Command.CoSign:
                    AddParameter(metadataDictionary, "Parameter1", FileType.Document, InOutParameter.In, true);
                    AddParameter(metadataDictionary, "Parameter2", FileType.Sign, InOutParameter.In | InOutParameter.Out, false);
                    break;

                case (int)ContextMenuHandler.Command.SignEmail:
                    // SignEmail signs like Sign, so it gets Sign's layout: the document, then the
                    // optional signature file.
                    AddParameter(metadataDictionary, "Parameter1", FileType.Document, InOutParameter.In, false);
                    AddParameter(metadataDictionary, "Parameter2", FileType.Sign, InOutParameter.Out, true);
                    break;

                // Settings and DeleteProfile take no files, so no parameter is added.
                case (int)ContextMenuHandler.Command.Settings:
                    break;

                case (int)ContextMenuHandler.Command.DeleteProfile:
                    break;
                // Any other value is taken as a saved profile, which is read by the raw method id
                // and not by iCommandId.
                default:
                    profileConfiguration.ReadProfileByIndex(iMethodId);
                    // iCommandId is reused to hold the profile's type, which is compared with the
                    // same Command numbers. Types without a case below, such as SignEmail,
                    // Settings and DeleteProfile, add nothing.
                    iCommandId = profileConfiguration.iProfileType;
                    switch (iCommandId)
                    {
                        case (int)ContextMenuHandler.Command.Sign:
                            AddParameter(metadataDictionary, "Parameter1", FileType.Document, InOutParameter.In, false);
                            AddParameter(metadataDictionary, "Parameter2", FileType.Sign, InOutParameter.Out, true);
                            break;

                        case (int)ContextMenuHandler.Command.Encrypt:
                            AddParameter(metadataDictionary, "Parameter1", FileType.Document, InOutParameter.In, false);
                            AddParameter(metadataDictionary, "Parameter2", FileType.Encrypt, InOutParameter.Out, true);
                            break;

                        case (int)ContextMenuHandler.Command.Decrypt:
                            AddParameter(metadataDictionary, "Parameter1", FileType.Encrypt, InOutParameter.In, false);
                            AddParameter(metadataDictionary, "Parameter2", FileType.Document, InOutParameter.Out, true);
                            break;

                        case (int)ContextMenuHandler.Command.Verify:
                            AddParameter(metadataDictionary, "Parameter1", FileType.Sign, InOutParameter.In, false);
                            AddParameter(metadataDictionary, "Parameter2", FileType.Document, InOutParameter.In, true);
                            break;

                        case (int)ContextMenuHandler.Command.SignAndEncrypt:
                            AddParameter(metadataDictionary, "Parameter1", FileType.Document, InOutParameter.In, false);
                            AddParameter(metadataDictionary, "Parameter2", FileType.Encrypt | FileType.Sign, InOutParameter.Out, true);
                            break;

                        case (int)ContextMenuHandler.Command.DecryptAndVerify:
                            AddParameter(metadataDictionary, "Parameter1", FileType.Encrypt | FileType.Sign, InOutParameter.In, true);
                            break;

                        case (int)ContextMenuHandler.Command.AddSign:
                            AddParameter(metadataDictionary, "Parameter1", FileType.Document, InOutParameter.In, true);
                            AddParameter(metadataDictionary, "Parameter2", FileType.Sign, InOutParameter.In | InOutParameter.Out, false);
                            break;

                        case (int)ContextMenuHandler.Command.CoSign:
                            AddParameter(metadataDictionary, "Parameter1", FileType.Document, InOutParameter.In, true);
                            AddParameter(metadataDictionary, "Parameter2", FileType.Sign, InOutParameter.In | InOutParameter.Out, false);
                            break;
                    }
                    break;
            }
            // The dictionary filled above is stored back through the ref parameter for the COM
            // caller.
            profileMetadateDictionary = metadataDictionary;
        }

        /// <summary>
        /// Each parameter becomes a nested dictionary holding FileType and InOut strings from enum
        /// ToString. For combined flags, ToString joins the names with a comma, as in "Encrypt,
        /// Sign" or "In, Out". The Optional key is present only for optional parameters, and its
        /// value is empty.
        /// </summary>
        private static void AddParameter(Dictionary dict, string parameter, FileType fileType, InOutParameter inOut, bool optional)
        {
            Dictionary oParamDict = new DictionaryClass();
            AddDictValue(oParamDict, "FileType", fileType.ToString());
            AddDictValue(oParamDict, "InOut", inOut.ToString());
            if (optional) AddDictValue(oParamDict, "Optional", "");
            // Scripting.Dictionary.Add fails when the key is already present, so a passed
            // dictionary that already holds Parameter1 or Parameter2 makes this call fail.
            AddDictValue(dict, parameter, oParamDict);
        }

        /// <summary>
        /// The key and value are copied into object locals because the interop Add takes both by
        /// ref as object. This overload stores a nested dictionary.
        /// </summary>
        private static void AddDictValue(Dictionary dest, string key, Dictionary value)
        {
            Object keyObject = key;
            Object itemObject = value;
            dest.Add(ref keyObject, ref itemObject);
        }

        /// <summary>
        /// This does the same as the overload above, for a string value.
        /// </summary>
        private static void AddDictValue(Dictionary dest, string key, string value)
        {
            Object keyObject = key;
            Object itemObject = value;
            dest.Add(ref keyObject, ref itemObject);
        }
    }
}
