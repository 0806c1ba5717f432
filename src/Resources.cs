using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
internal class Resources
{
    private static ResourceManager resourceMan;

    private static CultureInfo resourceCulture;

    internal Resources()
    {
    }

    internal static ResourceManager ResourceManager
    {
        get
        {
            if (resourceMan == null)
            {
                resourceMan = new ResourceManager("Wand.App.Setup.Properties.Resources", typeof(Resources).Assembly);
            }
            return resourceMan;
        }
    }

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

    internal static Bitmap ErrorImage
    {
        get
        {
            return (Bitmap)ResourceManager.GetObject("Error", resourceCulture);
        }
    }

    internal static Icon AppIcon
    {
        get
        {
            return (Icon)ResourceManager.GetObject("Icon", resourceCulture);
        }
    }

    internal static Bitmap LoadingImage
    {
        get
        {
            return (Bitmap)ResourceManager.GetObject("Loading", resourceCulture);
        }
    }
}
