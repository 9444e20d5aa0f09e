using System;
using System.Windows;
using System.Windows.Markup;

namespace VelviNex.UI.Theming
{
    /// <summary>
    /// A markup extension whose value can change after it is provided: <see cref="Update"/> sets
    /// the value again on the property that the extension was applied to.
    /// </summary>
    public abstract class DynamicValueExtension : MarkupExtension
    {
        private WeakReference<DependencyObject>? _targetObject;
        private DependencyProperty? _targetProperty;
        private bool _isSourceNotificationSetUp;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (serviceProvider?.GetService(typeof(IProvideValueTarget)) is IProvideValueTarget { TargetObject: DependencyObject targetObject, TargetProperty: DependencyProperty targetProperty })
            {
                _targetObject = new WeakReference<DependencyObject>(targetObject);
                _targetProperty = targetProperty;
                if (!_isSourceNotificationSetUp)
                {
                    _isSourceNotificationSetUp = true;
                    SetUpSourceNotification();
                }
            }

            return GetValue();
        }

        /// <summary>
        /// Subscribes to whatever changes the value, so that <see cref="Update"/> is called.
        /// </summary>
        protected abstract void SetUpSourceNotification();

        protected abstract object GetValue();

        protected void Update()
        {
            if (_targetProperty != null && _targetObject != null && _targetObject.TryGetTarget(out var targetObject))
            {
                targetObject.Dispatcher.Invoke(() => targetObject.SetValue(_targetProperty, GetValue()));
            }
        }
    }
}
