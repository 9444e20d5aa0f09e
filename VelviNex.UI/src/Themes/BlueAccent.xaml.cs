/*
 * Code-behind that loads the blue accent dictionary's XAML resources when it is constructed.
 */
using System.Windows;

namespace VelviNex.UI.Themes
{
    public partial class BlueAccent : ResourceDictionary
    {
        public BlueAccent()
        {
            InitializeComponent();
        }
    }
}
