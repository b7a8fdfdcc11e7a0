/*
 * Declares a dispatch-only COM interface whose single method takes a code and passes a dictionary
 * object in and back out by reference as IDispatch.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CARMAContextMenuHandler
{
    [Guid("76ADE826-69F0-4a71-BC25-C86D3BD00DB7"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IProfileMetadata
    {
        [DispId(1)]
        void GetParametersOptions([In] int code, [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object profileMetadateDictionary);
    }
}
