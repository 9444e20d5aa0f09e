/*
 * Code-behind that loads the Legacy dictionary's XAML resources when it is constructed.
 */
using System.Windows;

namespace VelviNex.UI.Themes
{
    public partial class Legacy : ResourceDictionary
    {
        public Legacy()
        {
            InitializeComponent();
        }
    }
}
