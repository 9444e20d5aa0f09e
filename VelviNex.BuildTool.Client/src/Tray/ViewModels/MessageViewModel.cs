/*
 * View model for a question window. It holds a title, a message and buttons, and records which
 * button closed the window.
 */
using System.Collections.Generic;
using VelviNex.UI;
using VelviNex.UI.Services;

namespace VelviNex.BuildTool.Client.Tray.ViewModels;

/// <summary>
/// A question with its buttons; choosing a button closes the view with that answer.
/// </summary>
public class MessageViewModel {
    public MessageViewModel(IWindowManager windowManager, string title, string message, string[] buttons) {
        Title = title;
        Message = message;
        // An empty button list still gives the user one OK button.
        Buttons = buttons.Length > 0 ? buttons : new[] { "OK" };
        SelectButtonCommand = new DelegateCommand<string>(button => {
            SelectedButton = button;
            windowManager.Close(this, true);
        });
    }

    public string Title { get; }

    public string Message { get; }

    public IReadOnlyList<string> Buttons { get; }

    /// <summary>
    /// Null until a button is chosen.
    /// </summary>
    public string? SelectedButton { get; private set; }

    public DelegateCommand<string> SelectButtonCommand { get; }
}
