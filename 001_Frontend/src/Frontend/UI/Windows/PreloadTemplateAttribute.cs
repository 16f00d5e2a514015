using System;

namespace Frontend.UI.Windows
{
    public enum ETemplateCategory
    {
        Window
    }

    /// <summary>
    /// Marks a window constructor whose layout template is preloaded (see the window's
    /// PreloadElements); Category says which template group it belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Class)]
    public class PreloadTemplateAttribute : Attribute
    {
        public ETemplateCategory Category { get; private set; }

        public PreloadTemplateAttribute(ETemplateCategory _category)
        {
            Category = _category;
        }
    }
}
