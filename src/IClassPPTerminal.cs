/*
 * Defines the COM contract the host calls for terminal registration, payment, cancel, settle,
 * admin commands, dialog answers and callback registration. It also declares an empty dispatch
 * interface that VIMmain names as its event source. PreserveSig on each method makes COM callers
 * receive the int or string result directly, in place of an HRESULT; in VIMmain, 1 marks success
 * and negative numbers mark distinct failures.
 */
namespace RentaTia
{
    [System.Runtime.InteropServices.GuidAttribute("D1D55219-C1FB-49FE-AF17-49916A3E2739")]

    //This interface is defined to allow the defintion of
    //callback methods in a C# class that is intended to be 
    //exported as an ActiveX. This means it also is usable 
    //from within VB6.
    public interface IClassPPTerminal
    {
        [System.Runtime.InteropServices.PreserveSig]
        int CloseTerminal();
        [System.Runtime.InteropServices.PreserveSig]
        int GetVersionNumber();

        [System.Runtime.InteropServices.PreserveSig]
        int MakeSettle(string Account);

        /// <summary>
        /// callbackPointer arrives as a 32-bit int holding a native function address. In VIMmain a
        /// value of 0 skips registration and keeps any callback set earlier through
        /// RegisterNativeCallBack or RegisterCommandCallBack.
        /// </summary>
        [System.Runtime.InteropServices.PreserveSig]
        int RegisterTerminal(string sComInterFace, [System.Runtime.InteropServices.In]int iComParam, [System.Runtime.InteropServices.In]int callbackPointer, string sAdditionalSettings);

        /// <summary>
        /// IsReversal is an int flag. VIMmain treats 2, or an Amount within 0.001 of zero, as a
        /// balance inquiry in place of a payment.
        /// </summary>
        [System.Runtime.InteropServices.PreserveSig]
        int StartMakePayment([System.Runtime.InteropServices.In]double Amount, [System.Runtime.InteropServices.In]double Vat, [System.Runtime.InteropServices.In]double Cashback, string Currency,
                                  [System.Runtime.InteropServices.In]int CurrencyCode, string ReceiptReference,
            string Cashier, [System.Runtime.InteropServices.In]int IsReversal, string Account);
 
        [System.Runtime.InteropServices.PreserveSig]
        int TryCancelMakePayment();
        [System.Runtime.InteropServices.PreserveSig]
        int TryStopOngoingProcessAtTimeOut();



        /// <summary>
        /// Passes the host's answer to a dialog the terminal raised. VIMmain accepts it only while
        /// a payment is in progress.
        /// </summary>
        [System.Runtime.InteropServices.PreserveSig]
        int SendResponseOnDialogCommand( string sCommand );

        [System.Runtime.InteropServices.PreserveSig]
        int ExecuteCommand([System.Runtime.InteropServices.In]int iCommand);
       
        [System.Runtime.InteropServices.PreserveSig]
        int ExecuteCommandWithParam([System.Runtime.InteropServices.In]int iCommand, 
            [System.Runtime.InteropServices.In]string sAdditionalParameters);


        /// <summary>
        /// There are two registration paths: a managed delegate here, or a raw function pointer
        /// through RegisterNativeCallBack. VIMmain stores both in the same callback handle.
        /// </summary>
        [System.Runtime.InteropServices.PreserveSig]
        int RegisterCommandCallBack(NativeResponseCallback CommandCallBack);

        [System.Runtime.InteropServices.PreserveSig]
        int RegisterNativeCallBack([System.Runtime.InteropServices.In]int callbackPointer);

        [System.Runtime.InteropServices.PreserveSig]
        string GetLastMessage(CBKMessageType iMessageType);

        [System.Runtime.InteropServices.PreserveSig]

       int AddRecieptRow(string cReceiptReference,
         double cAmountToPay,
         double cQuantity,
         int cVaruGrupp,
         double cVATpercent,
         string cArticleGroup,
         string cVarukod,
         string cArticleText,
         string cArticleNo,
         string cBarcode,
         string cValidationKey,
         double cDiscountValue,
         int cDiscountQuantity);


    }

    //The COM source (events) interface of VIMmain. VIMmain raises no events.
    [System.Runtime.InteropServices.GuidAttribute("9EC511EE-EF29-46A4-9FB5-D95BDBF35A4B")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IClassPPTerminalEvents
    {
    }

}
