using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace FiscalPrinter
{
    [CompilerGenerated]
    [DebuggerNonUserCode]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    internal class DriverResources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;
        internal DriverResources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("FiscalPrinter.DriverResources", typeof(DriverResources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static 
            byte[] Comm32Binary => (byte[])ResourceManager.GetObject("Comm32",resourceCulture);
        
        internal static byte[] CommandBinary => (byte[])ResourceManager.GetObject("Command", resourceCulture);

        internal static byte[] CommTxBinary => (byte[])ResourceManager.GetObject("CommTX", resourceCulture);
        

        internal static byte[] CustomEngineeringBinary => (byte[])ResourceManager.GetObject("CustomEngineering_CeFCom", resourceCulture);
        
        internal static byte[] EcrBinary => (byte[])ResourceManager.GetObject("ECR", resourceCulture);

        internal static byte[] EFoxCommBinary => (byte[])ResourceManager.GetObject("EFoxComm", resourceCulture);
            
        internal static byte[] EKasaEFoxCommBinary => (byte[])ResourceManager.GetObject("eKasaEFoxComm", resourceCulture);
        
        internal static byte[] ElcommBinary => (byte[])ResourceManager.GetObject("Elcomm", resourceCulture);
        
        internal static byte[] ElcommBdcBinary => (byte[])ResourceManager.GetObject("Elcomm_bdc", resourceCulture);

        internal static byte[] ElcommLangBinary => (byte[])ResourceManager.GetObject("Elcomm_lang", resourceCulture);

        internal static byte[] FiscalPrinterSkBinary => (byte[])ResourceManager.GetObject("FiscalPrinterSK", resourceCulture);
        
        internal static byte[] FisProDrvBinary => (byte[])ResourceManager.GetObject("FisProDrv", resourceCulture);
        
        internal static byte[] FmInterfaceDllBinary => (byte[])ResourceManager.GetObject("FMInterfaceDLL", resourceCulture);

        internal static byte[] PosBinary => (byte[])ResourceManager.GetObject("POS", resourceCulture);

        internal static byte[] PrireTiaBinary => (byte[])ResourceManager.GetObject("PrireTia", resourceCulture);


        internal static byte[] PrireTiaApiBinary => (byte[])ResourceManager.GetObject("PrireTiaAPI", resourceCulture);

    }
}
