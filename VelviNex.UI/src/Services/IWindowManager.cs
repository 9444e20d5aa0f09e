/*
 * Declares how windows are opened and closed by view type, with an optional view model type, an
 * owner context and a nullable result from the modal calls.
 */
using System.Windows;

namespace VelviNex.UI.Services;

public interface IWindowManager
{
	bool? ShowModal<TView>(object ownerContext, object? dataContext = default) where TView : Window;
	bool? ShowModal<TView, TViewModel>(object ownerContext, params object?[] viewModelParameters) where TView : Window;
	/// <summary>
	/// Like the overload above, but the view model is also returned through the out parameter.
	/// </summary>
	bool? ShowModal<TView, TViewModel>(object ownerContext, out TViewModel viewModel, params object?[] viewModelParameters) where TView : Window;
	void Show<TView>(object ownerContext, object? dataContext = default) where TView : Window;
	void Show<TView, TViewModel>(object ownerContext, params object?[] viewModelParameters) where TView : Window;
	/// <summary>
	/// Names the window by its data context, not by the Window object.
	/// </summary>
	void Close(object dataContext, bool? result = default);
}
