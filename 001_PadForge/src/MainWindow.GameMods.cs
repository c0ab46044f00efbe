using System.ComponentModel;
using System.Windows.Threading;
using PadForge.Services;
using PadForge.ViewModels;
using Wpf.Ui.Controls;

namespace PadForge;

/// <summary>
/// The game mod receiver: started with the window when the Dashboard has it on, moved when its
/// port changes, switched off with the Dashboard, and stopped at exit so the stand-in and every
/// effect a game held go with it.
/// </summary>
public partial class MainWindow : FluentWindow
{
    private GameModServer? _gameModServer;

    /// <summary>Starts the receiver from the Dashboard's settings and follows them from then on.
    /// Runs once the settings are loaded.</summary>
    private void StartGameModServer()
    {
        _viewModel.Dashboard.PropertyChanged += OnGameModSettingChanged;
        ApplyGameModServer();
    }

    private void OnGameModSettingChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
        case nameof(DashboardViewModel.EnableGameModServer):
        case nameof(DashboardViewModel.GameModServerPort):
            ApplyGameModServer();
            break;
        case nameof(DashboardViewModel.GameModDsxStandIn):
            _gameModServer?.SetStandIn(_viewModel.Dashboard.GameModDsxStandIn);
            break;
        }
    }

    /// <summary>Listens on the Dashboard's port (the well-known one when none is set) while the
    /// receiver is on; stopped otherwise.</summary>
    private void ApplyGameModServer()
    {
        var dashboard = _viewModel.Dashboard;
        if (!dashboard.EnableGameModServer)
        {
            _gameModServer?.Stop();
            return;
        }

        int port = dashboard.GameModServerPort > 0 ? dashboard.GameModServerPort : GameModServer.DefaultPort;
        if (_gameModServer == null)
        {
            _gameModServer = new GameModServer();
            _gameModServer.StatusChanged += OnGameModStatusChanged;
        }
        else if (_gameModServer.State == GameModServer.ServerState.Listening && _gameModServer.Port != port)
        {
            _gameModServer.Stop();
        }
        _gameModServer.Start(port, dashboard.GameModDsxStandIn);
    }

    /// <summary>The receiver's status line goes to the status bar; it is raised on the receive
    /// thread too.</summary>
    private void OnGameModStatusChanged(object? sender, EventArgs e)
    {
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            var server = _gameModServer;
            if (server == null)
                return;
            bool failed = server.State is GameModServer.ServerState.PortInUse or GameModServer.ServerState.Failed;
            _viewModel.SetStatus(server.FormatStatus(), isError: failed);
        });
    }

    /// <summary>Stops the receiver for good, at exit.</summary>
    private void StopGameModServer()
    {
        if (_gameModServer == null)
            return;
        _viewModel.Dashboard.PropertyChanged -= OnGameModSettingChanged;
        _gameModServer.StatusChanged -= OnGameModStatusChanged;
        _gameModServer.Dispose();
        _gameModServer = null;
    }
}
