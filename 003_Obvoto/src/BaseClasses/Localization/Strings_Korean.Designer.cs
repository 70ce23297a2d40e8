using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Resources;

namespace BaseClasses.Localization
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    internal class Strings_Korean
    {
        private static ResourceManager resourceManager;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("BaseClasses.Localization.StringsResource", typeof(Strings_Korean).Assembly);
                }
                return resourceManager;
            }
        }

        internal Strings_Korean()
        {
        }
    }
}
