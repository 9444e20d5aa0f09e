/*
 * Delivers the static Theme.ThemeChanged event to IWeakEventListener listeners. AttachEventHandler
 * hooks the manager's handler onto that event, and the hiding AddListener and RemoveListener fix
 * the manager type argument.
 */
using System;
using System.Windows;

namespace VelviNex.UI.Theming
{
    public class ThemeChangedEventManager : StaticEventManager
    {
        protected override void AttachEventHandler(EventHandler eventHandler)
        {
            Theme.ThemeChanged += eventHandler;
        }

        #region Helper Methods
        public static new void AddListener(IWeakEventListener listener)
        {
            AddListener<ThemeChangedEventManager>(listener);
        }

        public static new void RemoveListener(IWeakEventListener listener)
        {
            RemoveListener<ThemeChangedEventManager>(listener);
        }
        #endregion
    }
}
