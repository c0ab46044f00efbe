namespace PadForge.Resources.Strings {
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;

    public partial class Strings : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        public static event Action CultureChanged {
            add {
                if (value == null) return;
                lock (_cultureLock) {
                    if (HeldStrongly(value)) {
                        _staticCultureHandlers.Add(value);
                    } else {
                        // Sweep stale weak entries periodically.
                        if (_weakCultureHandlers.Count % 64 == 63) {
                            for (int i = _weakCultureHandlers.Count - 1; i >= 0; i--) {
                                object probe;
                                if (!_weakCultureHandlers[i].TargetRef.TryGetTarget(out probe))
                                    _weakCultureHandlers.RemoveAt(i);
                            }
                        }
                        _weakCultureHandlers.Add(new WeakCultureEntry(value.Target, value.Method));
                    }
                }
            }
            remove {
                if (value == null) return;
                lock (_cultureLock) {
                    if (HeldStrongly(value)) {
                        _staticCultureHandlers.Remove(value);
                    } else {
                        for (int i = _weakCultureHandlers.Count - 1; i >= 0; i--) {
                            var entry = _weakCultureHandlers[i];
                            object target;
                            if (Equals(entry.Method, value.Method)
                                && entry.TargetRef.TryGetTarget(out target)
                                && ReferenceEquals(target, value.Target)) {
                                _weakCultureHandlers.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }
        }

        // A static handler has no target to weaken, and a lambda's closure object is held only by its
        // delegate, so a weak entry would let it be collected; both are held strongly.
        private static bool HeldStrongly(Action handler) =>
            handler.Target == null || handler.Target.GetType().IsDefined(
                typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false);

        private static void RaiseCultureChanged() {
            List<Action> handlers;
            lock (_cultureLock) {
                handlers = new List<Action>(_staticCultureHandlers.Count + _weakCultureHandlers.Count);
                handlers.AddRange(_staticCultureHandlers);
                for (int i = _weakCultureHandlers.Count - 1; i >= 0; i--) {
                    var entry = _weakCultureHandlers[i];
                    object target;
                    if (entry.TargetRef.TryGetTarget(out target)) {
                        handlers.Add((Action)Delegate.CreateDelegate(
                            typeof(Action), target, entry.Method));
                    } else {
                        _weakCultureHandlers.RemoveAt(i);
                    }
                }
            }
            foreach (var handler in handlers) {
                try { handler(); } catch { }
            }
        }

        public static string Get(string key) {
            return _rm.GetString(key, System.Globalization.CultureInfo.CurrentUICulture) ?? key;
        }

        public static void ChangeCulture(System.Globalization.CultureInfo culture) {
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;

            Instance.PropertyChanged?.Invoke(Instance, new PropertyChangedEventArgs(null));
            RaiseCultureChanged();
        }

        /// <summary>
        ///   Common_Save
        /// </summary>
        public string Common_Save => Get("Common_Save");

        /// <summary>
        ///   Common_Cancel
        /// </summary>
        public string Common_Cancel => Get("Common_Cancel");

        /// <summary>
        ///   Common_Delete
        /// </summary>
        public string Common_Delete => Get("Common_Delete");

        /// <summary>
        ///   Common_Add
        /// </summary>
        public string Common_Add => Get("Common_Add");

        /// <summary>
        ///   Common_Remove
        /// </summary>
        public string Common_Remove => Get("Common_Remove");

        /// <summary>
        ///   Common_OK
        /// </summary>
        public string Common_OK => Get("Common_OK");

        /// <summary>
        ///   Common_Install
        /// </summary>
        public string Common_Install => Get("Common_Install");

        /// <summary>
        ///   Common_Uninstall
        /// </summary>
        public string Common_Uninstall => Get("Common_Uninstall");

        /// <summary>
        ///   Common_KeepLegacyDrivers
        /// </summary>
        public string Common_KeepLegacyDrivers => Get("Common_KeepLegacyDrivers");

        /// <summary>
        ///   LegacyCleanup_Title
        /// </summary>
        public string LegacyCleanup_Title => Get("LegacyCleanup_Title");

        /// <summary>
        ///   LegacyCleanup_Prompt_Format
        /// </summary>
        public string LegacyCleanup_Prompt_Format => Get("LegacyCleanup_Prompt_Format");

        /// <summary>
        ///   LegacyCleanup_Failed_Format
        /// </summary>
        public string LegacyCleanup_Failed_Format => Get("LegacyCleanup_Failed_Format");

        /// <summary>
        ///   Tray_Exit
        /// </summary>
        public string Tray_Exit => Get("Tray_Exit");

        /// <summary>
        ///   RemoteLink_AllowAssignments
        /// </summary>
        public string RemoteLink_AllowAssignments => Get("RemoteLink_AllowAssignments");

        /// <summary>
        ///   RemoteLink_AssignmentPermissionDescription
        /// </summary>
        public string RemoteLink_AssignmentPermissionDescription => Get("RemoteLink_AssignmentPermissionDescription");

        /// <summary>
        ///   RemoteLink_AssignDevices
        /// </summary>
        public string RemoteLink_AssignDevices => Get("RemoteLink_AssignDevices");

        /// <summary>
        ///   RemoteLink_AssignmentTitle_Format
        /// </summary>
        public string RemoteLink_AssignmentTitle_Format => Get("RemoteLink_AssignmentTitle_Format");

        /// <summary>
        ///   RemoteLink_AssignmentDescription
        /// </summary>
        public string RemoteLink_AssignmentDescription => Get("RemoteLink_AssignmentDescription");

        /// <summary>
        ///   RemoteLink_AssignmentProfile_Format
        /// </summary>
        public string RemoteLink_AssignmentProfile_Format => Get("RemoteLink_AssignmentProfile_Format");

        /// <summary>
        ///   RemoteLink_AssignmentDenied
        /// </summary>
        public string RemoteLink_AssignmentDenied => Get("RemoteLink_AssignmentDenied");

        /// <summary>
        ///   RemoteLink_AssignmentUnavailable
        /// </summary>
        public string RemoteLink_AssignmentUnavailable => Get("RemoteLink_AssignmentUnavailable");

        /// <summary>
        ///   RemoteLink_AssignmentStale
        /// </summary>
        public string RemoteLink_AssignmentStale => Get("RemoteLink_AssignmentStale");

        /// <summary>
        ///   RemoteLink_AssignmentTimeout
        /// </summary>
        public string RemoteLink_AssignmentTimeout => Get("RemoteLink_AssignmentTimeout");

        /// <summary>
        ///   RemoteLink_AssignmentNoDevices
        /// </summary>
        public string RemoteLink_AssignmentNoDevices => Get("RemoteLink_AssignmentNoDevices");

        /// <summary>
        ///   RemoteLink_AssignmentNoSlots
        /// </summary>
        public string RemoteLink_AssignmentNoSlots => Get("RemoteLink_AssignmentNoSlots");

        /// <summary>
        ///   RemoteLink_AssignmentBusy
        /// </summary>
        public string RemoteLink_AssignmentBusy => Get("RemoteLink_AssignmentBusy");

        /// <summary>
        ///   Common_Refresh
        /// </summary>
        public string Common_Refresh => Get("Common_Refresh");

        /// <summary>
        ///   Common_Copy
        /// </summary>
        public string Common_Copy => Get("Common_Copy");

        /// <summary>
        ///   Common_Paste
        /// </summary>
        public string Common_Paste => Get("Common_Paste");

        /// <summary>
        ///   Common_Duplicate
        /// </summary>
        public string Common_Duplicate => Get("Common_Duplicate");

        /// <summary>
        ///   Common_Enabled
        /// </summary>
        public string Common_Enabled => Get("Common_Enabled");

        /// <summary>
        ///   Common_Disabled
        /// </summary>
        public string Common_Disabled => Get("Common_Disabled");

        /// <summary>
        ///   Common_Installed
        /// </summary>
        public string Common_Installed => Get("Common_Installed");

        /// <summary>
        ///   Common_NotInstalled
        /// </summary>
        public string Common_NotInstalled => Get("Common_NotInstalled");

        /// <summary>
        ///   Common_NotAvailableOnArm64
        /// </summary>
        public string Common_NotAvailableOnArm64 => Get("Common_NotAvailableOnArm64");

        /// <summary>
        ///   Common_Ready
        /// </summary>
        public string Common_Ready => Get("Common_Ready");

        /// <summary>
        ///   Common_Stopped
        /// </summary>
        public string Common_Stopped => Get("Common_Stopped");

        /// <summary>
        ///   Common_Running
        /// </summary>
        public string Common_Running => Get("Common_Running");

        /// <summary>
        ///   Server_RunningOn_Format
        /// </summary>
        public string Server_RunningOn_Format => Get("Server_RunningOn_Format");

        /// <summary>
        ///   Server_RunningClients_Format
        /// </summary>
        public string Server_RunningClients_Format => Get("Server_RunningClients_Format");

        /// <summary>
        ///   Server_ListeningOn_Format
        /// </summary>
        public string Server_ListeningOn_Format => Get("Server_ListeningOn_Format");

        /// <summary>
        ///   Server_PortInUse_Format
        /// </summary>
        public string Server_PortInUse_Format => Get("Server_PortInUse_Format");

        /// <summary>
        ///   Server_AccessDenied_Format
        /// </summary>
        public string Server_AccessDenied_Format => Get("Server_AccessDenied_Format");

        /// <summary>
        ///   Server_FailedToStart
        /// </summary>
        public string Server_FailedToStart => Get("Server_FailedToStart");

        /// <summary>
        ///   Server_HttpsPortTaken_Format
        /// </summary>
        public string Server_HttpsPortTaken_Format => Get("Server_HttpsPortTaken_Format");

        /// <summary>
        ///   Server_HttpsBindFailed
        /// </summary>
        public string Server_HttpsBindFailed => Get("Server_HttpsBindFailed");

        /// <summary>
        ///   Server_HttpsListenerRejected_Format
        /// </summary>
        public string Server_HttpsListenerRejected_Format => Get("Server_HttpsListenerRejected_Format");

        /// <summary>
        ///   Server_PlainSamePort
        /// </summary>
        public string Server_PlainSamePort => Get("Server_PlainSamePort");

        /// <summary>
        ///   Common_Idle
        /// </summary>
        public string Common_Idle => Get("Common_Idle");

        /// <summary>
        ///   Common_Online
        /// </summary>
        public string Common_Online => Get("Common_Online");

        /// <summary>
        ///   Common_Offline
        /// </summary>
        public string Common_Offline => Get("Common_Offline");

        /// <summary>
        ///   Common_Unknown
        /// </summary>
        public string Common_Unknown => Get("Common_Unknown");

        /// <summary>
        ///   Common_Default
        /// </summary>
        public string Common_Default => Get("Common_Default");

        /// <summary>
        ///   Common_Browse
        /// </summary>
        public string Common_Browse => Get("Common_Browse");

        /// <summary>
        ///   Common_Proceed
        /// </summary>
        public string Common_Proceed => Get("Common_Proceed");

        /// <summary>
        ///   Common_Stop
        /// </summary>
        public string Common_Stop => Get("Common_Stop");

        /// <summary>
        ///   Common_Record
        /// </summary>
        public string Common_Record => Get("Common_Record");

        /// <summary>
        ///   Common_Recording
        /// </summary>
        public string Common_Recording => Get("Common_Recording");

        /// <summary>
        ///   Common_Clear
        /// </summary>
        public string Common_Clear => Get("Common_Clear");

        /// <summary>
        ///   Common_Increase
        /// </summary>
        public string Common_Increase => Get("Common_Increase");

        /// <summary>
        ///   Common_Decrease
        /// </summary>
        public string Common_Decrease => Get("Common_Decrease");

        /// <summary>
        ///   Common_ScrollUp
        /// </summary>
        public string Common_ScrollUp => Get("Common_ScrollUp");

        /// <summary>
        ///   Common_ScrollDown
        /// </summary>
        public string Common_ScrollDown => Get("Common_ScrollDown");

        /// <summary>
        ///   Common_ScrollLeft
        /// </summary>
        public string Common_ScrollLeft => Get("Common_ScrollLeft");

        /// <summary>
        ///   Common_ScrollRight
        /// </summary>
        public string Common_ScrollRight => Get("Common_ScrollRight");

        /// <summary>
        ///   Common_PageUp
        /// </summary>
        public string Common_PageUp => Get("Common_PageUp");

        /// <summary>
        ///   Common_PageDown
        /// </summary>
        public string Common_PageDown => Get("Common_PageDown");

        /// <summary>
        ///   Common_PageLeft
        /// </summary>
        public string Common_PageLeft => Get("Common_PageLeft");

        /// <summary>
        ///   Common_PageRight
        /// </summary>
        public string Common_PageRight => Get("Common_PageRight");

        /// <summary>
        ///   Common_None
        /// </summary>
        public string Common_None => Get("Common_None");

        /// <summary>
        ///   Common_Ms
        /// </summary>
        public string Common_Ms => Get("Common_Ms");

        /// <summary>
        ///   Common_Unassigned
        /// </summary>
        public string Common_Unassigned => Get("Common_Unassigned");

        /// <summary>
        ///   Common_DoesNotApply
        /// </summary>
        public string Common_DoesNotApply => Get("Common_DoesNotApply");

        /// <summary>
        ///   Common_PadForge
        /// </summary>
        public string Common_PadForge => Get("Common_PadForge");

        /// <summary>
        ///   ControllerType_Xbox
        /// </summary>
        public string ControllerType_Xbox => Get("ControllerType_Xbox");

        /// <summary>
        ///   ControllerType_PlayStation
        /// </summary>
        public string ControllerType_PlayStation => Get("ControllerType_PlayStation");

        /// <summary>
        ///   ControllerType_Nintendo
        /// </summary>
        public string ControllerType_Nintendo => Get("ControllerType_Nintendo");

        /// <summary>
        ///   ControllerType_Extended
        /// </summary>
        public string ControllerType_Extended => Get("ControllerType_Extended");

        /// <summary>
        ///   ControllerType_KeyboardMouse
        /// </summary>
        public string ControllerType_KeyboardMouse => Get("ControllerType_KeyboardMouse");

        /// <summary>
        ///   ControllerType_MIDI
        /// </summary>
        public string ControllerType_MIDI => Get("ControllerType_MIDI");

        /// <summary>
        ///   ControllerType_VR
        /// </summary>
        public string ControllerType_VR => Get("ControllerType_VR");

        /// <summary>
        ///   Main_ShuttingDown
        /// </summary>
        public string Main_ShuttingDown => Get("Main_ShuttingDown");

        /// <summary>
        ///   Main_StartingUp
        /// </summary>
        public string Main_StartingUp => Get("Main_StartingUp");

        /// <summary>
        ///   Main_CleaningPreviousSession
        /// </summary>
        public string Main_CleaningPreviousSession => Get("Main_CleaningPreviousSession");

        /// <summary>
        ///   Main_DevicesSuffix
        /// </summary>
        public string Main_DevicesSuffix => Get("Main_DevicesSuffix");

        /// <summary>
        ///   Main_AddController
        /// </summary>
        public string Main_AddController => Get("Main_AddController");

        /// <summary>
        ///   Main_DeleteVC
        /// </summary>
        public string Main_DeleteVC => Get("Main_DeleteVC");

        /// <summary>
        ///   Main_FullScreen
        /// </summary>
        public string Main_FullScreen => Get("Main_FullScreen");

        /// <summary>
        ///   Main_Minimize
        /// </summary>
        public string Main_Minimize => Get("Main_Minimize");

        /// <summary>
        ///   Main_Maximize
        /// </summary>
        public string Main_Maximize => Get("Main_Maximize");

        /// <summary>
        ///   Main_Restore
        /// </summary>
        public string Main_Restore => Get("Main_Restore");

        /// <summary>
        ///   Main_NavigationPane
        /// </summary>
        public string Main_NavigationPane => Get("Main_NavigationPane");

        /// <summary>
        ///   Main_ShowPadForge
        /// </summary>
        public string Main_ShowPadForge => Get("Main_ShowPadForge");

        /// <summary>
        ///   Main_VirtualController_Format
        /// </summary>
        public string Main_VirtualController_Format => Get("Main_VirtualController_Format");

        /// <summary>
        ///   Main_EngineStopped
        /// </summary>
        public string Main_EngineStopped => Get("Main_EngineStopped");

        /// <summary>
        ///   Main_AwaitingDevices
        /// </summary>
        public string Main_AwaitingDevices => Get("Main_AwaitingDevices");

        /// <summary>
        ///   Main_VcFailed
        /// </summary>
        public string Main_VcFailed => Get("Main_VcFailed");

        /// <summary>
        ///   Main_Active
        /// </summary>
        public string Main_Active => Get("Main_Active");

        /// <summary>
        ///   Main_Initializing
        /// </summary>
        public string Main_Initializing => Get("Main_Initializing");

        /// <summary>
        ///   Main_VCsEnabled
        /// </summary>
        public string Main_VCsEnabled => Get("Main_VCsEnabled");

        /// <summary>
        ///   Main_VCsDisabled
        /// </summary>
        public string Main_VCsDisabled => Get("Main_VCsDisabled");

        /// <summary>
        ///   Main_ControllersOffline
        /// </summary>
        public string Main_ControllersOffline => Get("Main_ControllersOffline");

        /// <summary>
        ///   Main_Xbox_Max_Format
        /// </summary>
        public string Main_Xbox_Max_Format => Get("Main_Xbox_Max_Format");

        /// <summary>
        ///   Main_PlayStation_Max_Format
        /// </summary>
        public string Main_PlayStation_Max_Format => Get("Main_PlayStation_Max_Format");

        /// <summary>
        ///   Main_Nintendo_Max_Format
        /// </summary>
        public string Main_Nintendo_Max_Format => Get("Main_Nintendo_Max_Format");

        /// <summary>
        ///   Main_Extended_Max_Format
        /// </summary>
        public string Main_Extended_Max_Format => Get("Main_Extended_Max_Format");

        /// <summary>
        ///   Main_KBM_Max_Format
        /// </summary>
        public string Main_KBM_Max_Format => Get("Main_KBM_Max_Format");

        /// <summary>
        ///   Main_MIDI_NotRunning
        /// </summary>
        public string Main_MIDI_NotRunning => Get("Main_MIDI_NotRunning");

        /// <summary>
        ///   Main_MIDI_Max_Format
        /// </summary>
        public string Main_MIDI_Max_Format => Get("Main_MIDI_Max_Format");

        /// <summary>
        ///   Main_VR_RequiresSteamVR
        /// </summary>
        public string Main_VR_RequiresSteamVR => Get("Main_VR_RequiresSteamVR");

        /// <summary>
        ///   Main_VR_Max_Format
        /// </summary>
        public string Main_VR_Max_Format => Get("Main_VR_Max_Format");

        /// <summary>
        ///   Settings_SteamVR
        /// </summary>
        public string Settings_SteamVR => Get("Settings_SteamVR");

        /// <summary>
        ///   Settings_SteamVRDesc
        /// </summary>
        public string Settings_SteamVRDesc => Get("Settings_SteamVRDesc");

        /// <summary>
        ///   Settings_SteamVRInstallDir
        /// </summary>
        public string Settings_SteamVRInstallDir => Get("Settings_SteamVRInstallDir");

        /// <summary>
        ///   Settings_SteamVRUninstall_Title
        /// </summary>
        public string Settings_SteamVRUninstall_Title => Get("Settings_SteamVRUninstall_Title");

        /// <summary>
        ///   Settings_SteamVRUninstallConfirm_Message
        /// </summary>
        public string Settings_SteamVRUninstallConfirm_Message => Get("Settings_SteamVRUninstallConfirm_Message");

        /// <summary>
        ///   Status_DownloadingSteamVR
        /// </summary>
        public string Status_DownloadingSteamVR => Get("Status_DownloadingSteamVR");

        /// <summary>
        ///   Status_DownloadingInstallingSteamVR
        /// </summary>
        public string Status_DownloadingInstallingSteamVR => Get("Status_DownloadingInstallingSteamVR");

        /// <summary>
        ///   Status_SteamVRInstallFailed_Format
        /// </summary>
        public string Status_SteamVRInstallFailed_Format => Get("Status_SteamVRInstallFailed_Format");

        /// <summary>
        ///   Status_UninstallingSteamVR
        /// </summary>
        public string Status_UninstallingSteamVR => Get("Status_UninstallingSteamVR");

        /// <summary>
        ///   Status_SteamVRRunningCloseFirst
        /// </summary>
        public string Status_SteamVRRunningCloseFirst => Get("Status_SteamVRRunningCloseFirst");

        /// <summary>
        ///   Status_RemovingHIDMaestro
        /// </summary>
        public string Status_RemovingHIDMaestro => Get("Status_RemovingHIDMaestro");

        /// <summary>
        ///   Status_HIDMaestroRemoved
        /// </summary>
        public string Status_HIDMaestroRemoved => Get("Status_HIDMaestroRemoved");

        /// <summary>
        ///   Status_HIDMaestroRemovedRestart
        /// </summary>
        public string Status_HIDMaestroRemovedRestart => Get("Status_HIDMaestroRemovedRestart");

        /// <summary>
        ///   Status_HIDMaestroRemovalBlocked_Format
        /// </summary>
        public string Status_HIDMaestroRemovalBlocked_Format => Get("Status_HIDMaestroRemovalBlocked_Format");

        /// <summary>
        ///   Status_HIDMaestroRemovalFailed
        /// </summary>
        public string Status_HIDMaestroRemovalFailed => Get("Status_HIDMaestroRemovalFailed");

        /// <summary>
        ///   Status_RemovingBthPS3
        /// </summary>
        public string Status_RemovingBthPS3 => Get("Status_RemovingBthPS3");

        /// <summary>
        ///   Status_BthPS3Removed
        /// </summary>
        public string Status_BthPS3Removed => Get("Status_BthPS3Removed");

        /// <summary>
        ///   Status_BthPS3RemovedRestart
        /// </summary>
        public string Status_BthPS3RemovedRestart => Get("Status_BthPS3RemovedRestart");

        /// <summary>
        ///   Status_BthPS3RemovalBlocked_Format
        /// </summary>
        public string Status_BthPS3RemovalBlocked_Format => Get("Status_BthPS3RemovalBlocked_Format");

        /// <summary>
        ///   Status_BthPS3RemovalFailed
        /// </summary>
        public string Status_BthPS3RemovalFailed => Get("Status_BthPS3RemovalFailed");

        /// <summary>
        ///   Status_InstallingHidHide
        /// </summary>
        public string Status_InstallingHidHide => Get("Status_InstallingHidHide");

        /// <summary>
        ///   Status_UninstallingHidHide
        /// </summary>
        public string Status_UninstallingHidHide => Get("Status_UninstallingHidHide");

        /// <summary>
        ///   Status_HidHideRefusedPadForge
        /// </summary>
        public string Status_HidHideRefusedPadForge => Get("Status_HidHideRefusedPadForge");

        /// <summary>
        ///   Status_HidHideInverse
        /// </summary>
        public string Status_HidHideInverse => Get("Status_HidHideInverse");

        /// <summary>
        ///   Status_UninstallingMidi
        /// </summary>
        public string Status_UninstallingMidi => Get("Status_UninstallingMidi");

        /// <summary>
        ///   Status_MidiNotRunning_Format
        /// </summary>
        public string Status_MidiNotRunning_Format => Get("Status_MidiNotRunning_Format");

        /// <summary>
        ///   Status_MidiCreateFailed_Format
        /// </summary>
        public string Status_MidiCreateFailed_Format => Get("Status_MidiCreateFailed_Format");

        /// <summary>
        ///   Status_MidiPortNotPicked_Format
        /// </summary>
        public string Status_MidiPortNotPicked_Format => Get("Status_MidiPortNotPicked_Format");

        /// <summary>
        ///   Status_MidiPortNotConnected_Format
        /// </summary>
        public string Status_MidiPortNotConnected_Format => Get("Status_MidiPortNotConnected_Format");

        /// <summary>
        ///   Status_MidiPortInUse_Format
        /// </summary>
        public string Status_MidiPortInUse_Format => Get("Status_MidiPortInUse_Format");

        /// <summary>
        ///   Status_MidiPortShared_Format
        /// </summary>
        public string Status_MidiPortShared_Format => Get("Status_MidiPortShared_Format");

        /// <summary>
        ///   Status_MidiPortDidNotOpen_Format
        /// </summary>
        public string Status_MidiPortDidNotOpen_Format => Get("Status_MidiPortDidNotOpen_Format");

        /// <summary>
        ///   Status_MidiReleaseTimedOut
        /// </summary>
        public string Status_MidiReleaseTimedOut => Get("Status_MidiReleaseTimedOut");

        /// <summary>
        ///   Status_MidiReleaseTimedOutDriver
        /// </summary>
        public string Status_MidiReleaseTimedOutDriver => Get("Status_MidiReleaseTimedOutDriver");

        /// <summary>
        ///   Status_DownloadingInstallingMidi
        /// </summary>
        public string Status_DownloadingInstallingMidi => Get("Status_DownloadingInstallingMidi");

        /// <summary>
        ///   Status_OperationCanceled
        /// </summary>
        public string Status_OperationCanceled => Get("Status_OperationCanceled");

        /// <summary>
        ///   Status_DeviceListRefreshed
        /// </summary>
        public string Status_DeviceListRefreshed => Get("Status_DeviceListRefreshed");

        /// <summary>
        ///   Status_Recorded_Format
        /// </summary>
        public string Status_Recorded_Format => Get("Status_Recorded_Format");

        /// <summary>
        ///   Status_NowMap_Format
        /// </summary>
        public string Status_NowMap_Format => Get("Status_NowMap_Format");

        /// <summary>
        ///   Status_MapPrompt_Format
        /// </summary>
        public string Status_MapPrompt_Format => Get("Status_MapPrompt_Format");

        /// <summary>
        ///   Status_DirectionRight
        /// </summary>
        public string Status_DirectionRight => Get("Status_DirectionRight");

        /// <summary>
        ///   Status_DirectionDown
        /// </summary>
        public string Status_DirectionDown => Get("Status_DirectionDown");

        /// <summary>
        ///   Status_DirectionLeft
        /// </summary>
        public string Status_DirectionLeft => Get("Status_DirectionLeft");

        /// <summary>
        ///   Status_DirectionUp
        /// </summary>
        public string Status_DirectionUp => Get("Status_DirectionUp");

        /// <summary>
        ///   Status_SDL3NotFound
        /// </summary>
        public string Status_SDL3NotFound => Get("Status_SDL3NotFound");

        /// <summary>
        ///   Status_SDL3NotFoundDetail
        /// </summary>
        public string Status_SDL3NotFoundDetail => Get("Status_SDL3NotFoundDetail");

        /// <summary>
        ///   Status_DriverOperationFailed_Format
        /// </summary>
        public string Status_DriverOperationFailed_Format => Get("Status_DriverOperationFailed_Format");

        /// <summary>
        ///   Status_SettingsCopied
        /// </summary>
        public string Status_SettingsCopied => Get("Status_SettingsCopied");

        /// <summary>
        ///   Status_DossierCopied
        /// </summary>
        public string Status_DossierCopied => Get("Status_DossierCopied");

        /// <summary>
        ///   Status_CopyFailed_Format
        /// </summary>
        public string Status_CopyFailed_Format => Get("Status_CopyFailed_Format");

        /// <summary>
        ///   Status_InvalidClipboard
        /// </summary>
        public string Status_InvalidClipboard => Get("Status_InvalidClipboard");

        /// <summary>
        ///   Status_SettingsPasted
        /// </summary>
        public string Status_SettingsPasted => Get("Status_SettingsPasted");

        /// <summary>
        ///   Status_PasteFailed_Format
        /// </summary>
        public string Status_PasteFailed_Format => Get("Status_PasteFailed_Format");

        /// <summary>
        ///   Status_NoDeviceToCopyFrom
        /// </summary>
        public string Status_NoDeviceToCopyFrom => Get("Status_NoDeviceToCopyFrom");

        /// <summary>
        ///   Status_NoOtherDevices
        /// </summary>
        public string Status_NoOtherDevices => Get("Status_NoOtherDevices");

        /// <summary>
        ///   Status_SettingsCopiedFromDevice
        /// </summary>
        public string Status_SettingsCopiedFromDevice => Get("Status_SettingsCopiedFromDevice");

        /// <summary>
        ///   Status_MacroCopied
        /// </summary>
        public string Status_MacroCopied => Get("Status_MacroCopied");

        /// <summary>
        ///   Status_MacroPasted
        /// </summary>
        public string Status_MacroPasted => Get("Status_MacroPasted");

        /// <summary>
        ///   Status_MacroClipboardInvalid
        /// </summary>
        public string Status_MacroClipboardInvalid => Get("Status_MacroClipboardInvalid");

        /// <summary>
        ///   Status_MacroCopiedFrom
        /// </summary>
        public string Status_MacroCopiedFrom => Get("Status_MacroCopiedFrom");

        /// <summary>
        ///   Status_MacroNoSource
        /// </summary>
        public string Status_MacroNoSource => Get("Status_MacroNoSource");

        /// <summary>
        ///   Status_ProfileCreatedEmpty_Format
        /// </summary>
        public string Status_ProfileCreatedEmpty_Format => Get("Status_ProfileCreatedEmpty_Format");

        /// <summary>
        ///   Status_ProfileCreated_Format
        /// </summary>
        public string Status_ProfileCreated_Format => Get("Status_ProfileCreated_Format");

        /// <summary>
        ///   Status_ProfileDeleted_Format
        /// </summary>
        public string Status_ProfileDeleted_Format => Get("Status_ProfileDeleted_Format");

        /// <summary>
        ///   Status_ProfileUpdated_Format
        /// </summary>
        public string Status_ProfileUpdated_Format => Get("Status_ProfileUpdated_Format");

        /// <summary>
        ///   Status_ProfileLoaded_Format
        /// </summary>
        public string Status_ProfileLoaded_Format => Get("Status_ProfileLoaded_Format");

        /// <summary>
        ///   Status_ProfileRevertedDefault
        /// </summary>
        public string Status_ProfileRevertedDefault => Get("Status_ProfileRevertedDefault");

        /// <summary>
        ///   Status_DeviceAssigned_Format
        /// </summary>
        public string Status_DeviceAssigned_Format => Get("Status_DeviceAssigned_Format");

        /// <summary>
        ///   Status_ErrorLoadingSettings_Format
        /// </summary>
        public string Status_ErrorLoadingSettings_Format => Get("Status_ErrorLoadingSettings_Format");

        /// <summary>
        ///   Status_SettingsSaved_Format
        /// </summary>
        public string Status_SettingsSaved_Format => Get("Status_SettingsSaved_Format");

        /// <summary>
        ///   Status_ErrorSavingSettings_Format
        /// </summary>
        public string Status_ErrorSavingSettings_Format => Get("Status_ErrorSavingSettings_Format");

        /// <summary>
        ///   Status_SettingsResetDefaults
        /// </summary>
        public string Status_SettingsResetDefaults => Get("Status_SettingsResetDefaults");

        /// <summary>
        ///   Status_SettingsReloaded
        /// </summary>
        public string Status_SettingsReloaded => Get("Status_SettingsReloaded");

        /// <summary>
        ///   Status_NoSettingsFile
        /// </summary>
        public string Status_NoSettingsFile => Get("Status_NoSettingsFile");

        /// <summary>
        ///   Status_NoDeviceToRecord
        /// </summary>
        public string Status_NoDeviceToRecord => Get("Status_NoDeviceToRecord");

        /// <summary>
        ///   Status_RecordingPrompt_Format
        /// </summary>
        public string Status_RecordingPrompt_Format => Get("Status_RecordingPrompt_Format");

        /// <summary>
        ///   Status_RecordingMotionPrompt_Format
        /// </summary>
        public string Status_RecordingMotionPrompt_Format => Get("Status_RecordingMotionPrompt_Format");

        /// <summary>
        ///   Status_NoMotionSensorToRecord_Format
        /// </summary>
        public string Status_NoMotionSensorToRecord_Format => Get("Status_NoMotionSensorToRecord_Format");

        /// <summary>
        ///   Status_RecordKindUp_Format
        /// </summary>
        public string Status_RecordKindUp_Format => Get("Status_RecordKindUp_Format");

        /// <summary>
        ///   Status_RecordKindDown_Format
        /// </summary>
        public string Status_RecordKindDown_Format => Get("Status_RecordKindDown_Format");

        /// <summary>
        ///   Status_RecordingCanceled
        /// </summary>
        public string Status_RecordingCanceled => Get("Status_RecordingCanceled");

        /// <summary>
        ///   Status_RecordingTimedOut_Format
        /// </summary>
        public string Status_RecordingTimedOut_Format => Get("Status_RecordingTimedOut_Format");

        /// <summary>
        ///   Status_EngineStarted
        /// </summary>
        public string Status_EngineStarted => Get("Status_EngineStarted");

        /// <summary>
        ///   Status_EngineStopped
        /// </summary>
        public string Status_EngineStopped => Get("Status_EngineStopped");

        /// <summary>
        ///   Status_NoMapping
        /// </summary>
        public string Status_NoMapping => Get("Status_NoMapping");

        /// <summary>
        ///   Status_Error_Format
        /// </summary>
        public string Status_Error_Format => Get("Status_Error_Format");

        /// <summary>
        ///   Status_SlotCreateFailed_Format
        /// </summary>
        public string Status_SlotCreateFailed_Format => Get("Status_SlotCreateFailed_Format");

        /// <summary>
        ///   Status_ProfileSwitched_Format
        /// </summary>
        public string Status_ProfileSwitched_Format => Get("Status_ProfileSwitched_Format");

        /// <summary>
        ///   Status_ProfileSwitchedDefault
        /// </summary>
        public string Status_ProfileSwitchedDefault => Get("Status_ProfileSwitchedDefault");

        /// <summary>
        ///   Profile_Default
        /// </summary>
        public string Profile_Default => Get("Profile_Default");

        /// <summary>
        ///   Profiles_Shortcuts
        /// </summary>
        public string Profiles_Shortcuts => Get("Profiles_Shortcuts");

        /// <summary>
        ///   Profiles_ShortcutsDescription
        /// </summary>
        public string Profiles_ShortcutsDescription => Get("Profiles_ShortcutsDescription");

        /// <summary>
        ///   Profiles_AddShortcut
        /// </summary>
        public string Profiles_AddShortcut => Get("Profiles_AddShortcut");

        /// <summary>
        ///   Profiles_ShortcutMode_Next
        /// </summary>
        public string Profiles_ShortcutMode_Next => Get("Profiles_ShortcutMode_Next");

        /// <summary>
        ///   Profiles_ShortcutMode_Previous
        /// </summary>
        public string Profiles_ShortcutMode_Previous => Get("Profiles_ShortcutMode_Previous");

        /// <summary>
        ///   Profiles_ShortcutMode_Specific
        /// </summary>
        public string Profiles_ShortcutMode_Specific => Get("Profiles_ShortcutMode_Specific");

        /// <summary>
        ///   Profiles_ShortcutMode_ToggleWindow
        /// </summary>
        public string Profiles_ShortcutMode_ToggleWindow => Get("Profiles_ShortcutMode_ToggleWindow");

        /// <summary>
        ///   Profiles_ShortcutMode_ToggleVCsDisabled
        /// </summary>
        public string Profiles_ShortcutMode_ToggleVCsDisabled => Get("Profiles_ShortcutMode_ToggleVCsDisabled");

        /// <summary>
        ///   Profiles_ShortcutDevice_Any
        /// </summary>
        public string Profiles_ShortcutDevice_Any => Get("Profiles_ShortcutDevice_Any");

        /// <summary>
        ///   Profiles_ShortcutLearn
        /// </summary>
        public string Profiles_ShortcutLearn => Get("Profiles_ShortcutLearn");

        /// <summary>
        ///   Profiles_ShortcutLearning
        /// </summary>
        public string Profiles_ShortcutLearning => Get("Profiles_ShortcutLearning");

        /// <summary>
        ///   Status_NoDeviceSelected
        /// </summary>
        public string Status_NoDeviceSelected => Get("Status_NoDeviceSelected");

        /// <summary>
        ///   Status_InvalidSlotIndex_Format
        /// </summary>
        public string Status_InvalidSlotIndex_Format => Get("Status_InvalidSlotIndex_Format");

        /// <summary>
        ///   Status_FailedAssignDevice
        /// </summary>
        public string Status_FailedAssignDevice => Get("Status_FailedAssignDevice");

        /// <summary>
        ///   Status_DeviceAssignedSlot_Format
        /// </summary>
        public string Status_DeviceAssignedSlot_Format => Get("Status_DeviceAssignedSlot_Format");

        /// <summary>
        ///   Status_DeviceUnassignedSlot_Format
        /// </summary>
        public string Status_DeviceUnassignedSlot_Format => Get("Status_DeviceUnassignedSlot_Format");

        /// <summary>
        ///   Status_DeviceHidden
        /// </summary>
        public string Status_DeviceHidden => Get("Status_DeviceHidden");

        /// <summary>
        ///   Status_DeviceRemoved
        /// </summary>
        public string Status_DeviceRemoved => Get("Status_DeviceRemoved");

        /// <summary>
        ///   Status_VCDeleted_Format
        /// </summary>
        public string Status_VCDeleted_Format => Get("Status_VCDeleted_Format");

        /// <summary>
        ///   Dashboard_Title
        /// </summary>
        public string Dashboard_Title => Get("Dashboard_Title");

        /// <summary>
        ///   Dashboard_InputEngine
        /// </summary>
        public string Dashboard_InputEngine => Get("Dashboard_InputEngine");

        /// <summary>
        ///   Dashboard_DevicesOnline
        /// </summary>
        public string Dashboard_DevicesOnline => Get("Dashboard_DevicesOnline");

        /// <summary>
        ///   Dashboard_VirtualControllers
        /// </summary>
        public string Dashboard_VirtualControllers => Get("Dashboard_VirtualControllers");

        /// <summary>
        ///   Dashboard_Mapped
        /// </summary>
        public string Dashboard_Mapped => Get("Dashboard_Mapped");

        /// <summary>
        ///   Dashboard_Connected
        /// </summary>
        public string Dashboard_Connected => Get("Dashboard_Connected");

        /// <summary>
        ///   Dashboard_EngineFlame_Running
        /// </summary>
        public string Dashboard_EngineFlame_Running => Get("Dashboard_EngineFlame_Running");

        /// <summary>
        ///   Dashboard_EngineFlame_Idle
        /// </summary>
        public string Dashboard_EngineFlame_Idle => Get("Dashboard_EngineFlame_Idle");

        /// <summary>
        ///   Dashboard_EngineFlame_Stopped
        /// </summary>
        public string Dashboard_EngineFlame_Stopped => Get("Dashboard_EngineFlame_Stopped");

        /// <summary>
        ///   Dashboard_SlotCard_Configure
        /// </summary>
        public string Dashboard_SlotCard_Configure => Get("Dashboard_SlotCard_Configure");

        /// <summary>
        ///   FirstRun_Title
        /// </summary>
        public string FirstRun_Title => Get("FirstRun_Title");

        /// <summary>
        ///   FirstRun_Body
        /// </summary>
        public string FirstRun_Body => Get("FirstRun_Body");

        /// <summary>
        ///   FirstRun_Begin
        /// </summary>
        public string FirstRun_Begin => Get("FirstRun_Begin");

        /// <summary>
        ///   FirstRun_Skip
        /// </summary>
        public string FirstRun_Skip => Get("FirstRun_Skip");

        /// <summary>
        ///   FirstRun_Next
        /// </summary>
        public string FirstRun_Next => Get("FirstRun_Next");

        /// <summary>
        ///   FirstRun_Done
        /// </summary>
        public string FirstRun_Done => Get("FirstRun_Done");

        /// <summary>
        ///   Tour_Slots_Title
        /// </summary>
        public string Tour_Slots_Title => Get("Tour_Slots_Title");

        /// <summary>
        ///   Tour_Slots_Body
        /// </summary>
        public string Tour_Slots_Body => Get("Tour_Slots_Body");

        /// <summary>
        ///   Tour_Engine_Title
        /// </summary>
        public string Tour_Engine_Title => Get("Tour_Engine_Title");

        /// <summary>
        ///   Tour_Engine_Body
        /// </summary>
        public string Tour_Engine_Body => Get("Tour_Engine_Body");

        /// <summary>
        ///   Tour_Cards_Title
        /// </summary>
        public string Tour_Cards_Title => Get("Tour_Cards_Title");

        /// <summary>
        ///   Tour_Cards_Body
        /// </summary>
        public string Tour_Cards_Body => Get("Tour_Cards_Body");

        /// <summary>
        ///   Tour_Services_Title
        /// </summary>
        public string Tour_Services_Title => Get("Tour_Services_Title");

        /// <summary>
        ///   Tour_Services_Body
        /// </summary>
        public string Tour_Services_Body => Get("Tour_Services_Body");

        /// <summary>
        ///   Tour_Status_Title
        /// </summary>
        public string Tour_Status_Title => Get("Tour_Status_Title");

        /// <summary>
        ///   Tour_Status_Body
        /// </summary>
        public string Tour_Status_Body => Get("Tour_Status_Body");

        /// <summary>
        ///   Settings_ShowTour
        /// </summary>
        public string Settings_ShowTour => Get("Settings_ShowTour");

        /// <summary>
        ///   Dashboard_Slot
        /// </summary>
        public string Dashboard_Slot => Get("Dashboard_Slot");

        /// <summary>
        ///   Pad_ScopeDevice
        /// </summary>
        public string Pad_ScopeDevice => Get("Pad_ScopeDevice");

        /// <summary>
        ///   Engine_Forging
        /// </summary>
        public string Engine_Forging => Get("Engine_Forging");

        /// <summary>
        ///   Macro_EmptyHint
        /// </summary>
        public string Macro_EmptyHint => Get("Macro_EmptyHint");

        /// <summary>
        ///   Instr_Raw
        /// </summary>
        public string Instr_Raw => Get("Instr_Raw");

        /// <summary>
        ///   Instr_Out
        /// </summary>
        public string Instr_Out => Get("Instr_Out");

        /// <summary>
        ///   Dashboard_StatusCold
        /// </summary>
        public string Dashboard_StatusCold => Get("Dashboard_StatusCold");

        /// <summary>
        ///   Pad_Tab_Preview
        /// </summary>
        public string Pad_Tab_Preview => Get("Pad_Tab_Preview");

        /// <summary>
        ///   Dashboard_Services
        /// </summary>
        public string Dashboard_Services => Get("Dashboard_Services");

        /// <summary>
        ///   Dashboard_MotionServer
        /// </summary>
        public string Dashboard_MotionServer => Get("Dashboard_MotionServer");

        /// <summary>
        ///   Dashboard_DsuDescription
        /// </summary>
        public string Dashboard_DsuDescription => Get("Dashboard_DsuDescription");

        /// <summary>
        ///   Dashboard_EnableDsu
        /// </summary>
        public string Dashboard_EnableDsu => Get("Dashboard_EnableDsu");

        /// <summary>
        ///   Dashboard_Port
        /// </summary>
        public string Dashboard_Port => Get("Dashboard_Port");

        /// <summary>
        ///   Dashboard_WebControllerPort
        /// </summary>
        public string Dashboard_WebControllerPort => Get("Dashboard_WebControllerPort");

        /// <summary>
        ///   Dashboard_RemoteLinkPort
        /// </summary>
        public string Dashboard_RemoteLinkPort => Get("Dashboard_RemoteLinkPort");

        /// <summary>
        ///   Dashboard_MotionServerPort
        /// </summary>
        public string Dashboard_MotionServerPort => Get("Dashboard_MotionServerPort");

        /// <summary>
        ///   Dashboard_DsuFooter
        /// </summary>
        public string Dashboard_DsuFooter => Get("Dashboard_DsuFooter");

        /// <summary>
        ///   Dashboard_GameMods
        /// </summary>
        public string Dashboard_GameMods => Get("Dashboard_GameMods");

        /// <summary>
        ///   Dashboard_GameModsDescription
        /// </summary>
        public string Dashboard_GameModsDescription => Get("Dashboard_GameModsDescription");

        /// <summary>
        ///   Dashboard_EnableGameMods
        /// </summary>
        public string Dashboard_EnableGameMods => Get("Dashboard_EnableGameMods");

        /// <summary>
        ///   Dashboard_GameModPort
        /// </summary>
        public string Dashboard_GameModPort => Get("Dashboard_GameModPort");

        /// <summary>
        ///   Dashboard_GameModStandIn
        /// </summary>
        public string Dashboard_GameModStandIn => Get("Dashboard_GameModStandIn");

        /// <summary>
        ///   Dashboard_GameModStandIn_Tooltip
        /// </summary>
        public string Dashboard_GameModStandIn_Tooltip => Get("Dashboard_GameModStandIn_Tooltip");

        /// <summary>
        ///   Dashboard_GameModsFooter
        /// </summary>
        public string Dashboard_GameModsFooter => Get("Dashboard_GameModsFooter");

        /// <summary>
        ///   GameMods_Sending_Format
        /// </summary>
        public string GameMods_Sending_Format => Get("GameMods_Sending_Format");
    }
}
