/*
 * Supplies the theme resource named by ResourceKey as a markup value. It registers itself for
 * theme changes through ThemeChangedEventManager and, when such an event arrives, calls Update so
 * the value can be read again through GetValue.
 */
using System.Windows;
using System.Windows.Markup;


namespace VelviNex.UI.Theming
{
    [MarkupExtensionReturnType(typeof(object))]
    [Localizability(LocalizationCategory.NeverLocalize)]
    public class ThemeResourceExtension : DynamicValueExtension, IWeakEventListener
    {
        [ConstructorArgument("resourceKey")]
        public string ResourceKey { get; set; }

        public ThemeResourceExtension()
            : base()
        {
        }

        public ThemeResourceExtension(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        protected override void SetUpSourceNotification()
        {
            ThemeChangedEventManager.AddListener(this);
        }

        protected override object GetValue()
        {
            return Theme.GetThemeResource(ResourceKey); 
        }

        // IWeakEventListener Members
        bool IWeakEventListener.ReceiveWeakEvent(System.Type managerType, object sender, System.EventArgs e)
        {
            // Only theme-changed events are handled. Returning false for any other manager reports
            // the event as not handled.
            if (typeof(ThemeChangedEventManager).IsAssignableFrom(managerType))
            {
                Update();
                return true;
            }

            return false;
        }
    }
}
