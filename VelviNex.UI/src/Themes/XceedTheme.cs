/*
 * Exposes the Xceed toolkit's theme ResourceKeys type so that it can be referenced as a resource
 * key type.
 */
using System;

using Xceed.Wpf.Toolkit.Themes;

namespace VelviNex.UI.Themes
{
    public static class XceedTheme
    {
        public static readonly Type XceedThemesResourceKeyType = typeof(ResourceKeys);
    }
}
