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
    internal class SignatureResources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;
        internal SignatureResources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("FiscalPrinter.SignatureResources", typeof(SignatureResources).Assembly);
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
            byte[] DigestTemplateBinary => (byte[])ResourceManager.GetObject("digest_template",resourceCulture);

        internal static string Sha1SumText => ResourceManager.GetString("sha1sum", resourceCulture);

        internal static byte[] SignatureTemplateBinary => (byte[])ResourceManager.GetObject("signature_template", resourceCulture);
        
        internal static byte[] TemplateBinary => (byte[])ResourceManager.GetObject("template", resourceCulture);

      
    }
}
