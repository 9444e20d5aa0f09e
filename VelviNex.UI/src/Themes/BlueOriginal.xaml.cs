/*
 * Code-behind that loads the blue original dictionary's XAML resources when it is constructed.
 */
using System.Windows;

namespace VelviNex.UI.Themes
{
    public partial class BlueOriginal : ResourceDictionary
    {
        public BlueOriginal()
        {
            InitializeComponent();
        }
    }
}
