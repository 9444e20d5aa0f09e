/*
 * Helpers on IWindowManager that show modal dialogs through MessageView and MessageViewModel.
 * ShowException builds its message text and then calls ShowMessage with no buttons.
 */
using System;
using System.Windows;

using VelviNex.UI.Services;
using VelviNex.BuildTool.Client.Tray.ViewModels;
using VelviNex.BuildTool.Client.Tray.Views;

namespace VelviNex.BuildTool.Client.Tray;

public static class WindowManagerExtensionMethods {
    public static string? ShowMessage(this IWindowManager windowManager, object ownerContext, string title, string message, params string[] buttons) {
        // The title, message and buttons go in as an object array, and null arguments become empty
        // values.
        var result = windowManager.ShowModal<MessageView, MessageViewModel>(ownerContext, out var viewModel, new object?[] {
            title ?? string.Empty,
            message ?? string.Empty,
            buttons ?? Array.Empty<string>()
        });

        // The chosen button text is returned only when the dialog result is true. A result of
        // false or null gives null.
        return result.GetValueOrDefault() ? viewModel.SelectedButton : null;
    }

    public static void ShowException(this IWindowManager windowManager, object ownerContext, string title, string message, Exception exception) {
        if (exception is HttpApiException httpApiException) {
            message = message + "\r\n\r\n" + httpApiException.Message;
        } else {
            // Other exceptions are added through their ToString text, while an HttpApiException
            // adds only its Message.
            message = message + "\r\n\r\n" + exception;
        }

        windowManager.ShowMessage(ownerContext, title, message);
    }
}
