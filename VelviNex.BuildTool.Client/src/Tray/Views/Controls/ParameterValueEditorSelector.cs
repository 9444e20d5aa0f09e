/*
 * Chooses the WPF editor template for a parameter row from the ParameterType of its
 * ParameterViewModel. Each of the six template properties is assigned from outside, and a property
 * left unset makes its type return null.
 */
using System.Windows;
using System.Windows.Controls;

using VelviNex.BuildTool.Client.Tray.ViewModels;
using VelviNex.BuildTool.Core.Models;

namespace VelviNex.BuildTool.Client.Tray.Views.Controls;

public class ParameterValueEditorSelector : DataTemplateSelector {
    public DataTemplate BooleanTemplate { get; set; }
    public DataTemplate CodeTemplate { get; set; }
    public DataTemplate DecimalTemplate { get; set; }
    public DataTemplate IntegerTemplate { get; set; }
    public DataTemplate PasswordTemplate { get; set; }
    public DataTemplate StringTemplate { get; set; }

    public override DataTemplate? SelectTemplate(object item, DependencyObject container) {
        if (item is ParameterViewModel vm) {
            // For example, a view model whose Type is Password gets PasswordTemplate. Any
            // ParameterType without a case here falls back to the base selector.
            return vm.Type switch {
                ParameterType.String => StringTemplate,
                ParameterType.Boolean => BooleanTemplate,
                ParameterType.Code => CodeTemplate,
                ParameterType.Decimal => DecimalTemplate,
                ParameterType.Integer => IntegerTemplate,
                ParameterType.Password => PasswordTemplate,
                _ => base.SelectTemplate(item, container)
            };
        }

        // Items that are not a ParameterViewModel also fall back to the base selector, which
        // returns null by default.
        return base.SelectTemplate(item, container);
    }
}
