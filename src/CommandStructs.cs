/*
 * Declares the interop types that a native host and this component exchange: a callback delegate,
 * two sequential structs and the enums for message kinds, dialog answer types and admin command
 * numbers. Pack = 1 places the struct fields back to back with no padding. PP_ResponseCommand
 * points into unmanaged memory through pointer-and-size pairs, while PP_MessageStruct holds its
 * strings inline as fixed-length buffers.
 */
using System;
using System.Runtime.InteropServices;  // DllImport

namespace RentaTia
{
    /// <summary>
    /// Native callback shape: a command code, a pointer to an unmanaged buffer and that buffer's
    /// size, returning an int status.
    /// </summary>
    public delegate int NativeResponseCallback(
       [In]int intCommand,
       [In]IntPtr PtrResponseCommand,
       [In]int intSizeResponseCommand);


    /// <summary>
    /// Each IntPtr field is followed by the Int32 that gives its size. SysUInt makes the pointers
    /// native-sized, so the struct's layout differs between 32-bit and 64-bit processes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct PP_ResponseCommand
    {
        [MarshalAs(UnmanagedType.I4)]
        public Int32 ResponseCommand;
        [MarshalAs(UnmanagedType.SysUInt)]
        public IntPtr PtrResponseString;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 SizeResponseString;
        [MarshalAs(UnmanagedType.SysUInt)]

        public IntPtr PtrMessageStruct; 

        [MarshalAs(UnmanagedType.I4)]
        public Int32 SizeMessageStruct;

        /// <summary>
        /// Marshalled as a 4-byte integer, so the native side sees the numeric values of
        /// DialogOptionsType.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public DialogOptionsType DialogOptions;
        [MarshalAs(UnmanagedType.SysUInt)]
        public IntPtr PtrDialogOptionsParameterString;
        [MarshalAs(UnmanagedType.I4)]

        public Int32 SizeDialogOptionsParameter;


    }


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct PP_MessageStruct
    {
        [MarshalAs(UnmanagedType.I4)]
        public Int32 ResponseStatus;
        /// <summary>
        /// ByValTStr with CharSet.Unicode embeds SizeConst UTF-16 characters inline, so this field
        /// takes 512 bytes and a longer string is cut to fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]       // 256
        public string ResponseMessage;
        [MarshalAs(UnmanagedType.R8)]
        public double ResponseAmount;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string ResponseReference;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string ResponseCustReceiptTxt;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string ResponseStoreReceiptTxt;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ResponseCardType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]               // Size of AID 
        public string ResponseAID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string DiscountResponse;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 DiscountIndex;
        [MarshalAs(UnmanagedType.I4)]
        public Int32 DiscountQuantity;

        /// <summary>
        /// UnmanagedType.Bool is the 4-byte Win32 BOOL, not a single byte.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool ResponseConfirmSignature;
    }


    // --------------------------------- SaleTerm ------------

    public enum CBKMessageType
    {
        LogToDisplay = 1,
        LogAsInfo,
        LogAsStatus,
        LogAsWarning,
        LogAsError,
        ResponseOnCommand,
        ResponseLargePrintOut,
        LogToStatusRow,
        ResponseOK


    };

    public enum DialogOptionsType
    {
        NoResponseRequired = 0,
        ResponseOneParameter,
        ResponseConfirmation,
        ResponseSelectOption,
        ResponseTextEntry

    };

    /// <summary>
    /// VIMmain.ExecuteCommand acts on 888, 997 and the range 995 to 999. The other numbers here
    /// reach its unsupported-command result.
    /// </summary>
    public enum ExecuteCommand
    {
     InitializeParameters = 700,
 SoftwareUpdateRequest = 701,
 GetSalesLocationsRequest = 702,
 TerminalIsIntestMode = 888,
 StartSession = 900,
 EndSession = 901,
 GenerateXReport = 995,
 GenerateZReport = 996,
 ReversalLastTransaction = 997,
 GetLastTransaction = 998,
 GenerateExtendedSettleReport = 999,
 ActivateManualPANEntry = 1000,
 ChangeSettings = 1001
    }

}
