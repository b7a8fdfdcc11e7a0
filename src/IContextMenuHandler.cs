/*
 * Declares the late-bound IDispatch interface through which COM clients ask for the menu
 * structure, a command string and the default commands, and start signing, verification,
 * encryption, decryption and the two combined operations. The two dictionary methods take the
 * client's object by reference, marshalled as IDispatch, so the handler reads it and may hand back
 * another one.
 */
using System;
using System.Runtime.InteropServices;

namespace CARMAContextMenuHandler
{
    /// <summary>
    /// The COM default interface of ContextMenuHandler. The GUID identifies the interface to COM
    /// clients and must not change.
    /// </summary>
    [Guid("5B0C4C6E-2F0E-4B57-9C7A-3D1E6A8F4B21"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IContextMenuHandler
    {
        /// <summary>
        /// Clients bind late through IDispatch, so the DispIds must stay as they are.
        /// </summary>
        [DispId(1)]
        void GetMenuStructure([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object menuStructureDictionary);
        [DispId(2)]
        string GetStartPath();
        /// <summary>
        /// Same in-out IDispatch marshalling as GetMenuStructure.
        /// </summary>
        [DispId(3)]
        void GetCommandString([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object menuStructureDictionary);
        [DispId(4)]
        UInt32 GetDefaultSignCommand();
        [DispId(5)]
        UInt32 GetDefaultAddSignCommand();
        [DispId(6)]
        UInt32 GetDefaultCoSignCommand();
        [DispId(7)]
        UInt32 GetDefaultVerifyCommand();
        [DispId(8)]
        UInt32 GetDefaultEncryptCommand();
        [DispId(9)]
        UInt32 GetDefaultDecryptCommand();
        [DispId(10)]
        UInt32 GetDefaultSignAndEncryptCommand();
        [DispId(11)]
        UInt32 GetDefaultDecryptAndVerifyCommand();
        [DispId(12)]
        void SignWithDefaultProfile([In] string FileName, [In] string SignFileName, [In] bool IsAttached);
        [DispId(13)]
        void VerifySignature([In] string FileName, [In] string SignFileName, [In] bool IgnoreSignatureExtension);
        [DispId(14)]
        void Encrypt([In] string FileName, [In] string ResultFileName);
        [DispId(15)]
        void Decrypt([In] string FileName, [In] string ResultFileName, [In] bool IgnoreContainerExtension);
        [DispId(16)]
        void SignAndEncrypt([In] string FileName, [In] string ResultFileName);
        /// <summary>
        /// Unlike Decrypt, no result name is passed in.
        /// </summary>
        [DispId(17)]
        void DecryptAndVerify([In] string EncryptedSignFileName, [In] bool IgnoreContainerExtension);
        /// <summary>
        /// One DispId serves both the getter and the setter of this property.
        /// </summary>
        [DispId(18)]
        bool ThrowExceptions { get; set; }
    }
}
