namespace Welneza.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), DebuggerNonUserCode]
    internal class Resources
    {
        private static System.Globalization.CultureInfo resourceCulture;
        private static ResourceManager resourceMan;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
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

        internal static System.Drawing.Bitmap _20110703044155380_easyicon_cn_48
        {
            get
            {
                object obj2 = ResourceManager.GetObject("20110703044155380_easyicon_cn_48", resourceCulture);
                return (System.Drawing.Bitmap) obj2;
            }
        }

        internal static System.Drawing.Bitmap _20110703044301816_easyicon_cn_24
        {
            get
            {
                object obj2 = ResourceManager.GetObject("20110703044301816_easyicon_cn_24", resourceCulture);
                return (System.Drawing.Bitmap) obj2;
            }
        }

        internal static System.Drawing.Bitmap _20110906010626312_easyicon_cn_24
        {
            get
            {
                object obj2 = ResourceManager.GetObject("20110906010626312_easyicon_cn_24", resourceCulture);
                return (System.Drawing.Bitmap) obj2;
            }
        }

        internal static System.Drawing.Bitmap _20110906032123984_easyicon_cn_16
        {
            get
            {
                object obj2 = ResourceManager.GetObject("20110906032123984_easyicon_cn_16", resourceCulture);
                return (System.Drawing.Bitmap) obj2;
            }
        }

        internal static System.Drawing.Bitmap _20110906032809253_easyicon_cn_16
        {
            get
            {
                object obj2 = ResourceManager.GetObject("20110906032809253_easyicon_cn_16", resourceCulture);
                return (System.Drawing.Bitmap) obj2;
            }
        }

        internal static System.Drawing.Bitmap _2011090604205670_easyicon_cn_24
        {
            get
            {
                object obj2 = ResourceManager.GetObject("2011090604205670_easyicon_cn_24", resourceCulture);
                return (System.Drawing.Bitmap) obj2;
            }
        }

        internal static System.Drawing.Bitmap _20110906060205149_easyicon_cn_16
        {
            get
            {
                object obj2 = ResourceManager.GetObject("20110906060205149_easyicon_cn_16", resourceCulture);
                return (System.Drawing.Bitmap) obj2;
            }
        }

        internal static System.Drawing.Bitmap _20110906064621652_easyicon_cn_16
        {
            get
            {
                object obj2 = ResourceManager.GetObject("20110906064621652_easyicon_cn_16", resourceCulture);
                return (System.Drawing.Bitmap) obj2;
            }
        }

        internal static System.Drawing.Bitmap Add
        {
            get
            {
                object obj2 = ResourceManager.GetObject("Add", resourceCulture);
                return (System.Drawing.Bitmap) obj2;
            }
        }

        internal static System.Drawing.Bitmap Back
        {
            get
            {
                object obj2 = ResourceManager.GetObject("Back", resourceCulture);
                return (System.Drawing.Bitmap) obj2;
            }
        }

        internal static System.Drawing.Bitmap FormRunHS
        {
            get
            {
                object obj2 = ResourceManager.GetObject("FormRunHS", resourceCulture);
                return (System.Drawing.Bitmap) obj2;
            }
        }

        internal static System.Drawing.Bitmap NavBack
        {
            get
            {
                object obj2 = ResourceManager.GetObject("NavBack", resourceCulture);
                return (System.Drawing.Bitmap) obj2;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager manager = new ResourceManager("Welneza.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }
    }
}
