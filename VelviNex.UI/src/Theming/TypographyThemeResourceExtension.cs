/*
 * Resolves a typography setting from the theme by trying a class-specific key, then a general key,
 * and then a fixed default value.
 */
using System.Windows;
using System.Windows.Markup;

namespace VelviNex.UI.Theming
{
    [MarkupExtensionReturnType(typeof(object))]
    [Localizability(LocalizationCategory.NeverLocalize)]
    public class TypographyThemeResourceExtension : ThemeResourceExtension
    {
        private const string ResourcePrefix = "Theme.Typography.";

        [ConstructorArgument("typographyClass")]
        public TypographyClass TypographyClass { get; set; }

        [ConstructorArgument("settingName")]
        public string SettingName { get; set; }

        [ConstructorArgument("defaultValue")]
        public object DefaultValue { get; set; }

        /// <summary>
        /// ResourceKey from the base class is left unset because GetValue is overridden to build
        /// its own keys.
        /// </summary>
        public TypographyThemeResourceExtension(TypographyClass typographyClass, string settingName, object defaultValue)
        {
            this.TypographyClass = typographyClass;
            this.SettingName = settingName;
            this.DefaultValue = defaultValue;
        }

        protected override object GetValue()
        {
            // For a class C and the setting FontSize, the lookups are "Theme.Typography.CFontSize"
            // and then "Theme.Typography.FontSize", with no separator between class and setting.
            // DefaultValue is used only when both lookups return null.
            return Theme.GetThemeResource(ResourcePrefix + this.TypographyClass.ToString() + this.SettingName)
                ?? Theme.GetThemeResource(ResourcePrefix + this.SettingName)
                ?? this.DefaultValue;
        }
    }
}
