using System;
using System.Runtime.InteropServices;

namespace InventorServiceWrapper
{
    /// <summary>
    /// COM licensing class factory. Methods must stay in vtable order, so they must not be
    /// reordered or removed.
    /// </summary>
    [
    ComImport,
    Guid("B196B28F-BAB4-101A-B69C-00AA00341D07"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    internal interface IClassFactory2
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        object CreateInstance(
            [In, MarshalAs(UnmanagedType.Interface)] object unused,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);

        void LockServer(int fLock);

        IntPtr GetLicInfo();

        [return: MarshalAs(UnmanagedType.BStr)]
        string RequestLicKey(
            [In, MarshalAs(UnmanagedType.U4)] int reserved);

        [return: MarshalAs(UnmanagedType.Interface)]
        object CreateInstanceLic(
            [In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
            [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrKey);
    } //END OF IClassFactory2 INTERFACE.

    /// <summary>
    /// This is a utiliy of InventorLT.
    /// </summary>
    public class InventorLTUtility
    {
        //Appclassobj flags.
        private const Int32 CLSCTX_LOCAL_SERVER = 4;
        /// <summary>
        /// Key passed to CreateInstanceLic to create a licensed instance.
        /// </summary>
        private const string INVENTORLTLIC = "<INVENTOR_LT_LICENSE_KEY>";
        private const string INVENTORPROID = "Inventor.Application";

        /// <summary>
        /// With PreserveSig false, a failing HRESULT is thrown as an exception and handled by the
        /// catch below.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoGetClassObject", PreserveSig=false, ExactSpelling=true)]
        private static extern IClassFactory2 CoGetClassObject(
            [In] ref Guid clsid,
            Int32 dwContext,
            Int32 serverInfo,
            [In] ref Guid refiid);

        /// <summary>
        /// Returns null when the ProgID is not registered, or when factory or instance creation
        /// fails. Otherwise the caller owns the returned COM object.
        /// </summary>
        public static Inventor.Application CreateInventorLTObj()
        {
            Type lClassFactoryType = typeof(IClassFactory2);
            Type aAppType = typeof(Inventor.Application);
            Type appT = Type.GetTypeFromProgID(INVENTORPROID);
            if (appT == null)
                return null;

            Guid appCLSID = appT.GUID;
            Guid IFACTORY2UUID = lClassFactoryType.GUID;
            // The interop interface GUID is the IID requested from the factory.
            Guid IDISPATCHUUID = aAppType.GUID;

            IClassFactory2 pCF = null;
            Inventor.Application pApp = null;

            try
            {
                //Create class facotry.
                System.Console.WriteLine("Create class facotry...");
                // Local-server context only, so Inventor runs out of process.
                pCF = CoGetClassObject(ref appCLSID, CLSCTX_LOCAL_SERVER,
                    0, ref IFACTORY2UUID);

                //Create an inventor object with license key intact.
                System.Console.WriteLine("Create inventor LT object...");
                // "as" gives null if the object is not an Inventor.Application; that case is
                // handled below.
                pApp = pCF.CreateInstanceLic(null, null, IDISPATCHUUID,
                    INVENTORLTLIC) as Inventor.Application;
            }
            catch (Exception)
            {
                if (pCF != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(pCF);
                    pCF = null;
                }

                if (pApp != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(pApp);
                    pApp = null;
                }

                return null;
            }

            if (pApp == null)
            {
                if (pCF != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(pCF);
                    pCF = null;
                }

                return null;
            }

            return pApp;
        }
    }
}
