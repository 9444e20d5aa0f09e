/*
 * Code-behind for the message window; the constructor only loads its XAML.
 */
using System.Windows;

namespace VelviNex.BuildTool.Client.Tray.Views;

public partial class MessageView : Window {
    public MessageView() {
        InitializeComponent();
    }
}
