using CommunityToolkit.Mvvm.Input;
using PadForge.Engine.Common.BlissBox;

namespace PadForge.ViewModels;

public partial class DevicesViewModel
{
    /// <summary>Raised with the Bliss-Box action a button of the selected port's row asks for.</summary>
    public event EventHandler<BlissBoxAction>? BlissBoxActionRequested;

    [RelayCommand]
    private void RunBlissBoxAction(BlissBoxAction action) => BlissBoxActionRequested?.Invoke(this, action);
}
