using VelviNex.BuildTool.Client.Contracts;
using VelviNex.BuildTool.Core.Models;
using Parameter = VelviNex.BuildTool.Client.Contracts.Parameter;

namespace VelviNex.BuildTool.Client.Tray.ViewModels;

/// <summary>
/// A package parameter as the parameter editors show it.
/// </summary>
public class ParameterViewModel {
    public ParameterViewModel(Parameter parameter) {
        Parameter = parameter;
    }

    public Parameter Parameter { get; }

    public ParameterType Type => Parameter.Type;
}
