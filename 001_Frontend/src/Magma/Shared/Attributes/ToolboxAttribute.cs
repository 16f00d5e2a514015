/*
 * Carries an icon path plus an optional display name and category name as public read-only fields
 * set at construction.
 */
using System;

namespace Magma.Shared.Attributes
{
    public class ToolboxAttribute : Attribute
    {
        public readonly string IconPath;
        public readonly string DisplayName;
        public readonly string CategoryName;

        /// <summary>
        /// The display and category names stay null when omitted.
        /// </summary>
        public ToolboxAttribute(string iconPath, string displayName = null, string categoryName = null)
        {
            IconPath = iconPath;
            DisplayName = displayName;
            CategoryName = categoryName;
        }
    }
}
