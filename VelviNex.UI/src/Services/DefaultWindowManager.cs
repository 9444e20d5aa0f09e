using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Microsoft.Extensions.DependencyInjection;

namespace VelviNex.UI.Services
{
    /// <summary>
    /// A default implementation of <see cref="IWindowManager"/> used to manage views of type <see cref="Window"/>. 
    /// </summary>
    public class DefaultWindowManager : IWindowManager
    {
        public IServiceProvider ServiceProvider { get; }

        public DefaultWindowManager(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        /// <summary>
        /// Creates an instance of the specified typed argument.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <returns>A new instance of T.</returns>
        private T CreateInstance<T>(params object?[]? parameters)
        {
            return ActivatorUtilities.CreateInstance<T>(ServiceProvider, parameters);
        }

        /// <summary>
        /// Creates a new view of type <typeparamref name="TView"/>.
        /// </summary>
        /// <typeparam name="TView">The type of the view that will be displayed.</typeparam>
        /// <param name="ownerContext">The context (typically the view model) of the owner for handling ownership and modal behavior.</param>
        /// <param name="dataContext">The context (ie. the view model) to be used by the view.</param>
        private TView CreateView<TView>(object? ownerContext, object? dataContext)
            where TView : Window
        {
            // The view is built through the service provider, so its constructor dependencies are
            // resolved there.
            var view = CreateInstance<TView>();

            // Reference comparison with the sentinel: WindowOwner.None skips ownership entirely,
            // while null or an unknown context falls back to the main window.
            if (ownerContext != WindowOwner.None) 
            {
                // The first open window bound to ownerContext owns the view; otherwise the
                // application's main window does.
                Window? owner = FindViews(ownerContext).FirstOrDefault() ?? Application.Current?.MainWindow;

                // An owner must be loaded before it can be assigned, and a window cannot own
                // itself.
                if (owner?.IsLoaded == true && owner != view)
                {
                    view.Owner = owner;
                }
            }

            // A null data context leaves whatever the view set up itself, including an inherited
            // value.
            if (dataContext != null)
            {
                view.DataContext = dataContext;
            }

            return view;
        }

        /// <inheritdoc/>
        public virtual void Show<TView>(object ownerContext, object? dataContext = default)
            where TView : Window
        {
            CreateView<TView>(ownerContext, dataContext).Show();
        }

        /// <inheritdoc/>
        public virtual void Show<TView, TViewModel>(object ownerContext, params object?[]? viewModelParameters)
            where TView : Window
        {
            // Extra parameters are passed to the view model constructor and the rest come from the
            // service provider.
            var viewModel = CreateInstance<TViewModel>(viewModelParameters);

            CreateView<TView>(ownerContext, viewModel).Show();
        }

        /// <inheritdoc/>
        public virtual bool? ShowModal<TView>(object ownerContext, object? dataContext = default)
            where TView : Window
        {
            var view = CreateView<TView>(ownerContext, dataContext);

            // Blocks until the window closes and returns its DialogResult.
            return view.ShowDialog(); 
        }

        /// <inheritdoc/>
        public virtual bool? ShowModal<TView, TViewModel>(object ownerContext, params object?[]? viewModelParameters)
            where TView : Window
        {
            return ShowModal<TView, TViewModel>(ownerContext, out _, viewModelParameters);
        }

        /// <inheritdoc/>
        public virtual bool? ShowModal<TView, TViewModel>(object ownerContext, out TViewModel viewModel, params object?[]? viewModelParameters)
            where TView : Window
        {
            viewModel = CreateInstance<TViewModel>(viewModelParameters);

            var view = CreateView<TView>(ownerContext, viewModel);

            return view.ShowDialog();
        }

        /// <inheritdoc/>
        public virtual void Close(object dataContext, bool? result = default)
        {
            // Without an application there is no window collection to search.
            if (Application.Current is null)
            {
                return;
            }

            // ToList snapshots the windows because closing one changes Application.Current.Windows
            // during the loop.
            foreach (var view in FindViews(dataContext).ToList())
            {
                try
                {
                    // Setting DialogResult on a modal window closes it; the Close call below
                    // handles non-modal ones.
                    view.DialogResult = result;
                }
                catch (InvalidOperationException)
                {
                    // This occurs when attempting to set a dialog result to a non-modal window.
                }

                try
                {
                    view.Close();
                }
                catch (InvalidOperationException)
                {
                    // This occurs when attempting to re-close a window that was already closed.
                }
            }
        }

        /// <summary>
        /// Returns the views that match the specified data context.
        /// </summary>
        /// <param name="dataContext">The data context of the view.</param>
        private static IEnumerable<Window> FindViews(object? dataContext) =>
            Application.Current?.Windows.OfType<Window>()
                .Where(w => Equals(w.DataContext, dataContext)) ?? Enumerable.Empty<Window>();
    }
}
