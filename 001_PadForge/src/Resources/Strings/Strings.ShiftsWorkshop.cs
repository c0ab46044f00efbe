/*
 * Exposes a set of read-only text properties on the partial Strings class, each of which forwards
 * a fixed key to the shared Get method and returns its result unchanged. Every getter here follows
 * one pattern: the key literal is spelled exactly like the property name, so a property named X
 * always asks Get for "X". Nothing is cached in this part of the class, so each read calls Get
 * again and reflects whatever Get returns at that moment. The keys are grouped by prefix (Pad_,
 * Settings_, Status_, Profiles_, Starter_, Workshop_, Menu_), and declaration order has no effect
 * on lookup.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
namespace PadForge.Resources.Strings
{
  public partial class Strings : INotifyPropertyChanged
  {
    /// <summary>
    /// Get-only, like every property in this file, so callers cannot assign text here; changing
    /// what it shows means changing what Get returns for the key. The literal matches the property
    /// name character for character, and that holds for each property below. A property whose
    /// literal drifted from its name would quietly return another key's value rather than fail.
    /// </summary>
    public string Pad_Shift_DeleteConfirmTitle
    {
      get { return Get("Pad_Shift_DeleteConfirmTitle"); }
    }
    /// <summary>
    /// The _Format suffix is part of the key itself, so Get receives
    /// "Pad_Shift_DeleteConfirm_Format" with the suffix included. Nothing here formats the result;
    /// any substitution into the returned text happens in the caller.
    /// </summary>
    public string Pad_Shift_DeleteConfirm_Format
    {
      get { return Get("Pad_Shift_DeleteConfirm_Format"); }
    }
    /// <summary>
    /// The label key and its _Tooltip partner on the next property are two independent keys. Get is
    /// called once per property read, so binding both reads two separate entries, and either can be
    /// changed without touching the other.
    /// </summary>
    public string Pad_Shift_NoInherit
    {
      get { return Get("Pad_Shift_NoInherit"); }
    }
    public string Pad_Shift_NoInherit_Tooltip
    {
      get { return Get("Pad_Shift_NoInherit_Tooltip"); }
    }
    /// <summary>
    /// Each read evaluates Get afresh because no backing field stores the result. A caller that
    /// reads this property twice may get two different strings if Get's result for the key changes
    /// in between.
    /// </summary>
    public string Pad_Shift_Delay
    {
      get { return Get("Pad_Shift_Delay"); }
    }
    public string Pad_Shift_Delay_Tooltip
    {
      get { return Get("Pad_Shift_Delay_Tooltip"); }
    }
    /// <summary>
    /// The key is the plain label; its _Tooltip counterpart below is fetched separately with its
    /// own literal, following the same stem-plus-suffix scheme used by the NoInherit and Delay
    /// pairs above.
    /// </summary>
    public string Pad_Shift_AutoCancel
    {
      get { return Get("Pad_Shift_AutoCancel"); }
    }
    public string Pad_Shift_AutoCancel_Tooltip
    {
      get { return Get("Pad_Shift_AutoCancel_Tooltip"); }
    }
    /// <summary>
    /// The Pad_Reset keys begin here, without the Shift_ segment used by the neighbouring keys.
    /// Because the key is the literal string, the shorter prefix is what Get sees, not a nested
    /// Pad_Shift_ path.
    /// </summary>
    public string Pad_ResetTrimDeadzone
    {
      get { return Get("Pad_ResetTrimDeadzone"); }
    }
    public string Pad_ResetTrimRate
    {
      get { return Get("Pad_ResetTrimRate"); }
    }
    public string Pad_ResetTrimResetOnRelease
    {
      get { return Get("Pad_ResetTrimResetOnRelease"); }
    }
    /// <summary>
    /// Pad_ResetShiftAutoCancel and Pad_ResetShiftDelay join Shift into the key stem with no
    /// underscore, unlike the Pad_Shift_AutoCancel and Pad_Shift_Delay keys declared above. They
    /// are distinct keys, and Get is never given the underscored form from these two getters.
    /// </summary>
    public string Pad_ResetShiftAutoCancel
    {
      get { return Get("Pad_ResetShiftAutoCancel"); }
    }
    public string Pad_ResetShiftDelay
    {
      get { return Get("Pad_ResetShiftDelay"); }
    }
    /// <summary>
    /// Another label and _Tooltip pair. As with every getter here, nothing raises PropertyChanged,
    /// even though the class implements INotifyPropertyChanged, so a listener is not told when this
    /// text changes by reading this property.
    /// </summary>
    public string Pad_Shift_PostponeMapping
    {
      get { return Get("Pad_Shift_PostponeMapping"); }
    }
    public string Pad_Shift_PostponeMapping_Tooltip
    {
      get { return Get("Pad_Shift_PostponeMapping_Tooltip"); }
    }
    /// <summary>
    /// Returns Get's result for "Pad_Shift_ChordSecondInput" directly, with no null check or
    /// fallback in between; whatever Get yields for a key it cannot match is passed straight to the
    /// caller.
    /// </summary>
    public string Pad_Shift_ChordSecondInput
    {
      get { return Get("Pad_Shift_ChordSecondInput"); }
    }
    /// <summary>
    /// Returns Get's result for its key as is. No trimming or casing is applied between Get and the
    /// caller.
    /// </summary>
    public string Pad_Shift_AxisThreshold
    {
      get { return Get("Pad_Shift_AxisThreshold"); }
    }
    /// <summary>
    /// The cycle-related keys from here to Pad_Shift_CycleIncludeBase_Tooltip all share the
    /// Pad_Shift_Cycle or Pad_Shift_HostLayer stem, but each one is looked up on its own; nothing
    /// ties them together besides naming.
    /// </summary>
    public string Pad_Shift_CycleLayers
    {
      get { return Get("Pad_Shift_CycleLayers"); }
    }
    /// <summary>
    /// Pad_Shift_HostLayer, Pad_Shift_HostLayerAny and Pad_Shift_HostLayer_Tooltip differ only in
    /// their endings, so a typo in the literal would ask Get for one of the neighbouring keys
    /// instead of failing outright.
    /// </summary>
    public string Pad_Shift_HostLayer
    {
      get { return Get("Pad_Shift_HostLayer"); }
    }
    /// <summary>
    /// The Any ending is appended straight onto the stem with no underscore, which makes
    /// "Pad_Shift_HostLayerAny" the exact key passed to Get.
    /// </summary>
    public string Pad_Shift_HostLayerAny
    {
      get { return Get("Pad_Shift_HostLayerAny"); }
    }
    public string Pad_Shift_HostLayer_Tooltip
    {
      get { return Get("Pad_Shift_HostLayer_Tooltip"); }
    }
    public string Pad_Shift_CycleNextButton
    {
      get { return Get("Pad_Shift_CycleNextButton"); }
    }
    public string Pad_Shift_CyclePrevButton
    {
      get { return Get("Pad_Shift_CyclePrevButton"); }
    }
    public string Pad_Shift_CycleWrap
    {
      get { return Get("Pad_Shift_CycleWrap"); }
    }
    public string Pad_Shift_CycleWrap_Tooltip
    {
      get { return Get("Pad_Shift_CycleWrap_Tooltip"); }
    }
    public string Pad_Shift_CycleIncludeBase
    {
      get { return Get("Pad_Shift_CycleIncludeBase"); }
    }
    public string Pad_Shift_CycleIncludeBase_Tooltip
    {
      get { return Get("Pad_Shift_CycleIncludeBase_Tooltip"); }
    }
    /// <summary>
    /// Pad_Shift_Kind is the bare heading key; the three Kind entries after it add the choice name
    /// straight onto the stem (KindButton, KindChord, KindAxis) without an underscore, and each has
    /// a separate _Subtitle key further down.
    /// </summary>
    public string Pad_Shift_Kind
    {
      get { return Get("Pad_Shift_Kind"); }
    }
    public string Pad_Shift_KindButton
    {
      get { return Get("Pad_Shift_KindButton"); }
    }
    public string Pad_Shift_KindChord
    {
      get { return Get("Pad_Shift_KindChord"); }
    }
    public string Pad_Shift_KindAxis
    {
      get { return Get("Pad_Shift_KindAxis"); }
    }
    /// <summary>
    /// The three Kind subtitle keys are declared together after all three Kind labels rather than
    /// beside each label. Declaration order is only layout: each getter carries its own full key
    /// literal.
    /// </summary>
    public string Pad_Shift_KindButton_Subtitle
    {
      get { return Get("Pad_Shift_KindButton_Subtitle"); }
    }
    public string Pad_Shift_KindChord_Subtitle
    {
      get { return Get("Pad_Shift_KindChord_Subtitle"); }
    }
    public string Pad_Shift_KindAxis_Subtitle
    {
      get { return Get("Pad_Shift_KindAxis_Subtitle"); }
    }
    /// <summary>
    /// The Mode…_Subtitle keys appear with no matching bare Mode label property in this part of the
    /// class. Each getter still just forwards its own key to Get.
    /// </summary>
    public string Pad_Shift_ModeHold_Subtitle
    {
      get { return Get("Pad_Shift_ModeHold_Subtitle"); }
    }
    public string Pad_Shift_ModeToggle_Subtitle
    {
      get { return Get("Pad_Shift_ModeToggle_Subtitle"); }
    }
    public string Pad_Shift_ModeCustom_Subtitle
    {
      get { return Get("Pad_Shift_ModeCustom_Subtitle"); }
    }
    public string Pad_Shift_ModeCycle_Subtitle
    {
      get { return Get("Pad_Shift_ModeCycle_Subtitle"); }
    }
    public string Pad_Shift_ModeSticky_Subtitle
    {
      get { return Get("Pad_Shift_ModeSticky_Subtitle"); }
    }
    public string Pad_Shift_ModePassive_Subtitle
    {
      get { return Get("Pad_Shift_ModePassive_Subtitle"); }
    }
    /// <summary>
    /// Pad_Shift_InheritUnmapped's tooltip key is declared further down, after the FireOnRelease
    /// pair, not directly after this label. The gap does not affect lookup, since each key is a
    /// separate literal.
    /// </summary>
    public string Pad_Shift_InheritUnmapped
    {
      get { return Get("Pad_Shift_InheritUnmapped"); }
    }
    /// <summary>
    /// A label and _Tooltip pair declared together. Both getters return Get's result without
    /// change.
    /// </summary>
    public string Pad_Shift_FireOnRelease
    {
      get { return Get("Pad_Shift_FireOnRelease"); }
    }
    public string Pad_Shift_FireOnRelease_Tooltip
    {
      get { return Get("Pad_Shift_FireOnRelease_Tooltip"); }
    }
    /// <summary>
    /// Tooltip partner of Pad_Shift_InheritUnmapped, declared apart from its label. When one of the
    /// pair is renamed, the other has to be found by searching for the key rather than by its
    /// position in the file.
    /// </summary>
    public string Pad_Shift_InheritUnmapped_Tooltip
    {
      get { return Get("Pad_Shift_InheritUnmapped_Tooltip"); }
    }
    /// <summary>
    /// The Settings_ keys start here. Settings_CommunityConfigs and Settings_CommunityConfigsDesc
    /// put Desc straight onto the stem, while other pairs in this file use an underscore before
    /// Tooltip or Subtitle; the literal has to be matched exactly.
    /// </summary>
    public string Settings_CommunityConfigs
    {
      get { return Get("Settings_CommunityConfigs"); }
    }
    public string Settings_CommunityConfigsDesc
    {
      get { return Get("Settings_CommunityConfigsDesc"); }
    }
    public string Settings_EnableCommunityConfigs
    {
      get { return Get("Settings_EnableCommunityConfigs"); }
    }
    /// <summary>
    /// Settings_ShowLegacyConfigsTooltip also has no underscore before Tooltip, unlike the
    /// Pad_Shift_ tooltip keys, so Get receives the joined form.
    /// </summary>
    public string Settings_ShowLegacyConfigs
    {
      get { return Get("Settings_ShowLegacyConfigs"); }
    }
    public string Settings_ShowLegacyConfigsTooltip
    {
      get { return Get("Settings_ShowLegacyConfigsTooltip"); }
    }
    /// <summary>
    /// The Workshop cache and update settings keys are plain labels; reading them calls Get and
    /// nothing else.
    /// </summary>
    public string Settings_ClearWorkshopCache
    {
      get { return Get("Settings_ClearWorkshopCache"); }
    }
    public string Settings_CheckWorkshopUpdates
    {
      get { return Get("Settings_CheckWorkshopUpdates"); }
    }
    /// <summary>
    /// A Status_ key placed among the Settings_ keys. The prefix is part of the literal string, and
    /// grouping in the file has no effect on which key is requested.
    /// </summary>
    public string Status_WorkshopCacheCleared
    {
      get { return Get("Status_WorkshopCacheCleared"); }
    }
    /// <summary>
    /// Profiles_BrowseCommunity sits beside the Settings_ and Status_ keys, while its sibling
    /// Profiles_BrowseStarters is declared well below among the Starter_ keys.
    /// </summary>
    public string Profiles_BrowseCommunity
    {
      get { return Get("Profiles_BrowseCommunity"); }
    }
    /// <summary>
    /// The Starter_ keys begin here. Most come as _Name and _Description pairs, but
    /// Starter_Desktop_Name's _Description partner is declared much later, after
    /// Starter_Media_Description.
    /// </summary>
    public string Starter_Desktop_Name
    {
      get { return Get("Starter_Desktop_Name"); }
    }
    /// <summary>
    /// Starter_Layer_ keys each name one layer and have no _Description partner. Each getter, as
    /// everywhere in this file, passes exactly its own name to Get.
    /// </summary>
    public string Starter_Layer_CrossHotbarL
    {
      get { return Get("Starter_Layer_CrossHotbarL"); }
    }
    public string Starter_Layer_CrossHotbarR
    {
      get { return Get("Starter_Layer_CrossHotbarR"); }
    }
    public string Starter_Layer_DoubleCrossL
    {
      get { return Get("Starter_Layer_DoubleCrossL"); }
    }
    public string Starter_Layer_DoubleCrossR
    {
      get { return Get("Starter_Layer_DoubleCrossR"); }
    }
    public string Starter_Layer_Hotkeys
    {
      get { return Get("Starter_Layer_Hotkeys"); }
    }
    public string Starter_Layer_Hotbar
    {
      get { return Get("Starter_Layer_Hotbar"); }
    }
    public string Starter_Layer_Party
    {
      get { return Get("Starter_Layer_Party"); }
    }
    public string Starter_Layer_Shortcuts
    {
      get { return Get("Starter_Layer_Shortcuts"); }
    }
    /// <summary>
    /// Starter_QuietLayerName does not use the Starter_Layer_ prefix even though it is declared
    /// next to those keys, so Get sees "Starter_QuietLayerName", not a Starter_Layer_ form.
    /// </summary>
    public string Starter_QuietLayerName
    {
      get { return Get("Starter_QuietLayerName"); }
    }
    /// <summary>
    /// A _Name and _Description pair. Both are read independently; a caller showing both calls Get
    /// twice.
    /// </summary>
    public string Starter_Racing_Name
    {
      get { return Get("Starter_Racing_Name"); }
    }
    public string Starter_Racing_Description
    {
      get { return Get("Starter_Racing_Description"); }
    }
    public string Starter_SpaceSim_Name
    {
      get { return Get("Starter_SpaceSim_Name"); }
    }
    public string Starter_SpaceSim_Description
    {
      get { return Get("Starter_SpaceSim_Description"); }
    }
    /// <summary>
    /// Starter_SpaceSim_PrecisionLayerName extends the SpaceSim stem with a third entry rather than
    /// a separate Starter_Layer_ key, so it has to be looked up by this exact literal.
    /// </summary>
    public string Starter_SpaceSim_PrecisionLayerName
    {
      get { return Get("Starter_SpaceSim_PrecisionLayerName"); }
    }
    public string Starter_GyroAim_Name
    {
      get { return Get("Starter_GyroAim_Name"); }
    }
    public string Starter_GyroAim_Description
    {
      get { return Get("Starter_GyroAim_Description"); }
    }
    public string Starter_PointClick_Name
    {
      get { return Get("Starter_PointClick_Name"); }
    }
    public string Starter_PointClick_Description
    {
      get { return Get("Starter_PointClick_Description"); }
    }
    public string Starter_Strategy_Name
    {
      get { return Get("Starter_Strategy_Name"); }
    }
    public string Starter_Strategy_Description
    {
      get { return Get("Starter_Strategy_Description"); }
    }
    public string Starter_Isometric_Name
    {
      get { return Get("Starter_Isometric_Name"); }
    }
    public string Starter_Isometric_Description
    {
      get { return Get("Starter_Isometric_Description"); }
    }
    public string Starter_TwinStick_Name
    {
      get { return Get("Starter_TwinStick_Name"); }
    }
    public string Starter_TwinStick_Description
    {
      get { return Get("Starter_TwinStick_Description"); }
    }
    public string Starter_Media_Name
    {
      get { return Get("Starter_Media_Name"); }
    }
    public string Starter_Media_Description
    {
      get { return Get("Starter_Media_Description"); }
    }
    /// <summary>
    /// Description partner for Starter_Desktop_Name, declared here rather than next to its name
    /// key; declaration order plays no part in lookup.
    /// </summary>
    public string Starter_Desktop_Description
    {
      get { return Get("Starter_Desktop_Description"); }
    }
    public string Starter_Wasd_Name
    {
      get { return Get("Starter_Wasd_Name"); }
    }
    public string Starter_Wasd_Description
    {
      get { return Get("Starter_Wasd_Description"); }
    }
    public string Starter_Hotbar_Name
    {
      get { return Get("Starter_Hotbar_Name"); }
    }
    public string Starter_Hotbar_Description
    {
      get { return Get("Starter_Hotbar_Description"); }
    }
    public string Starter_Emulation_Name
    {
      get { return Get("Starter_Emulation_Name"); }
    }
    public string Starter_Emulation_Description
    {
      get { return Get("Starter_Emulation_Description"); }
    }
    public string Starter_Fighting_Name
    {
      get { return Get("Starter_Fighting_Name"); }
    }
    public string Starter_Fighting_Description
    {
      get { return Get("Starter_Fighting_Description"); }
    }
    /// <summary>
    /// The two Starter_Output keys are single labels with no paired description.
    /// </summary>
    public string Starter_OutputKeyboardMouse
    {
      get { return Get("Starter_OutputKeyboardMouse"); }
    }
    public string Starter_OutputGamepad
    {
      get { return Get("Starter_OutputGamepad"); }
    }
    /// <summary>
    /// Profiles_BrowseStarters belongs to the Profiles_ prefix even though it sits among Starter_
    /// keys; the prefix in the literal is what Get is given.
    /// </summary>
    public string Profiles_BrowseStarters
    {
      get { return Get("Profiles_BrowseStarters"); }
    }
    public string Starter_DialogTitle
    {
      get { return Get("Starter_DialogTitle"); }
    }
    public string Starter_Intro
    {
      get { return Get("Starter_Intro"); }
    }
    public string Starter_Save
    {
      get { return Get("Starter_Save"); }
    }
    /// <summary>
    /// The _Format suffix is kept in the key. The returned string is handed back unformatted, so
    /// filling in any values is the caller's job.
    /// </summary>
    public string Status_StarterImported_Format
    {
      get { return Get("Status_StarterImported_Format"); }
    }
    /// <summary>
    /// The Workshop_ keys begin here and run, together with the Workshop_Tr_ group, until the
    /// Status_Workshop update keys. Each is a single call to Get with no shared state between them.
    /// </summary>
    public string Workshop_DialogTitle
    {
      get { return Get("Workshop_DialogTitle"); }
    }
    public string Workshop_DialogPath
    {
      get { return Get("Workshop_DialogPath"); }
    }
    public string Workshop_ColdTitle
    {
      get { return Get("Workshop_ColdTitle"); }
    }
    public string Workshop_ColdBody
    {
      get { return Get("Workshop_ColdBody"); }
    }
    public string Workshop_EnableButton
    {
      get { return Get("Workshop_EnableButton"); }
    }
    public string Workshop_SearchPlaceholder
    {
      get { return Get("Workshop_SearchPlaceholder"); }
    }
    /// <summary>
    /// Workshop_GamesCount_Format is one of several _Format keys in this group; none of these
    /// getters takes arguments, so each only returns the text for its key.
    /// </summary>
    public string Workshop_GamesCount_Format
    {
      get { return Get("Workshop_GamesCount_Format"); }
    }
    public string Workshop_NoGamesFound
    {
      get { return Get("Workshop_NoGamesFound"); }
    }
    public string Workshop_SearchingSteam
    {
      get { return Get("Workshop_SearchingSteam"); }
    }
    public string Workshop_ReadingConfigs
    {
      get { return Get("Workshop_ReadingConfigs"); }
    }
    public string Workshop_ReadingConfig
    {
      get { return Get("Workshop_ReadingConfig"); }
    }
    /// <summary>
    /// Workshop_SortedByRating and Workshop_SortedBy are separate keys even though one name starts
    /// with the other; a literal shortened by mistake would quietly fetch the other entry.
    /// </summary>
    public string Workshop_SortedByRating
    {
      get { return Get("Workshop_SortedByRating"); }
    }
    public string Workshop_SortedBy
    {
      get { return Get("Workshop_SortedBy"); }
    }
    public string Workshop_SearchConfigs
    {
      get { return Get("Workshop_SearchConfigs"); }
    }
    /// <summary>
    /// The Workshop_Sort_ keys cover five sort choices and two directions, seven keys in all, each
    /// fetched by its own getter.
    /// </summary>
    public string Workshop_Sort_Rating
    {
      get { return Get("Workshop_Sort_Rating"); }
    }
    public string Workshop_Sort_Trend
    {
      get { return Get("Workshop_Sort_Trend"); }
    }
    public string Workshop_Sort_Newest
    {
      get { return Get("Workshop_Sort_Newest"); }
    }
    public string Workshop_Sort_Subscribers
    {
      get { return Get("Workshop_Sort_Subscribers"); }
    }
    public string Workshop_Sort_Votes
    {
      get { return Get("Workshop_Sort_Votes"); }
    }
    public string Workshop_Sort_Ascending
    {
      get { return Get("Workshop_Sort_Ascending"); }
    }
    public string Workshop_Sort_Descending
    {
      get { return Get("Workshop_Sort_Descending"); }
    }
    /// <summary>
    /// The run of _Format keys from here to Workshop_ConfigsCount_Format each return their text as
    /// Get provides it, with no placeholder handling in this class.
    /// </summary>
    public string Workshop_LayerBindings_Format
    {
      get { return Get("Workshop_LayerBindings_Format"); }
    }
    public string Workshop_Found_Format
    {
      get { return Get("Workshop_Found_Format"); }
    }
    public string Workshop_ShowingOf_Format
    {
      get { return Get("Workshop_ShowingOf_Format"); }
    }
    public string Workshop_ConfigsCount_Format
    {
      get { return Get("Workshop_ConfigsCount_Format"); }
    }
    public string Workshop_CommunityConfigsSuffix
    {
      get { return Get("Workshop_CommunityConfigsSuffix"); }
    }
    /// <summary>
    /// Workshop_ControllerSupportFull and Workshop_ControllerSupportPartial differ only in their
    /// last word. Each is a separate lookup.
    /// </summary>
    public string Workshop_ControllerSupportFull
    {
      get { return Get("Workshop_ControllerSupportFull"); }
    }
    public string Workshop_ControllerSupportPartial
    {
      get { return Get("Workshop_ControllerSupportPartial"); }
    }
    public string Workshop_BackToSearch
    {
      get { return Get("Workshop_BackToSearch"); }
    }
    /// <summary>
    /// Workshop_ByLine_Format is returned raw; the getter has no parameters, so it cannot fill in
    /// anything itself.
    /// </summary>
    public string Workshop_ByLine_Format
    {
      get { return Get("Workshop_ByLine_Format"); }
    }
    /// <summary>
    /// Workshop_TimeToday has no _Format suffix, while the Days, Months and Years keys that follow
    /// do. Each is its own key, so the suffix has to be written exactly as it appears in each
    /// literal.
    /// </summary>
    public string Workshop_TimeToday
    {
      get { return Get("Workshop_TimeToday"); }
    }
    public string Workshop_TimeDays_Format
    {
      get { return Get("Workshop_TimeDays_Format"); }
    }
    public string Workshop_TimeMonths_Format
    {
      get { return Get("Workshop_TimeMonths_Format"); }
    }
    public string Workshop_TimeYears_Format
    {
      get { return Get("Workshop_TimeYears_Format"); }
    }
    public string Workshop_Subs_Format
    {
      get { return Get("Workshop_Subs_Format"); }
    }
    public string Workshop_Votes_Format
    {
      get { return Get("Workshop_Votes_Format"); }
    }
    /// <summary>
    /// Workshop_TagAll is a single label key read through Get like the rest.
    /// </summary>
    public string Workshop_TagAll
    {
      get { return Get("Workshop_TagAll"); }
    }
    /// <summary>
    /// Title and body keys for the empty state; the body key carries _Format and is returned
    /// unformatted, as with every _Format key here.
    /// </summary>
    public string Workshop_EmptyTitle
    {
      get { return Get("Workshop_EmptyTitle"); }
    }
    public string Workshop_EmptyBody_Format
    {
      get { return Get("Workshop_EmptyBody_Format"); }
    }
    /// <summary>
    /// Workshop_ErrorTitle, Workshop_ErrorBody and Workshop_Retry are three independent keys;
    /// nothing in these getters links them.
    /// </summary>
    public string Workshop_ErrorTitle
    {
      get { return Get("Workshop_ErrorTitle"); }
    }
    public string Workshop_ErrorBody
    {
      get { return Get("Workshop_ErrorBody"); }
    }
    public string Workshop_Retry
    {
      get { return Get("Workshop_Retry"); }
    }
    /// <summary>
    /// Workshop_LegacyBody and Workshop_LegacyOpenButton share the Legacy stem but are fetched
    /// separately.
    /// </summary>
    public string Workshop_LegacyBody
    {
      get { return Get("Workshop_LegacyBody"); }
    }
    public string Workshop_LegacyOpenButton
    {
      get { return Get("Workshop_LegacyOpenButton"); }
    }
    /// <summary>
    /// Workshop_ManifestIdle is a plain key; the _Format key after it follows the same no-argument
    /// pattern as the other _Format getters.
    /// </summary>
    public string Workshop_ManifestIdle
    {
      get { return Get("Workshop_ManifestIdle"); }
    }
    public string Workshop_BindingsRead_Format
    {
      get { return Get("Workshop_BindingsRead_Format"); }
    }
    /// <summary>
    /// The three Workshop_Stat keys are separate entries, each returning Get's text for its name.
    /// </summary>
    public string Workshop_StatClean
    {
      get { return Get("Workshop_StatClean"); }
    }
    public string Workshop_StatPartial
    {
      get { return Get("Workshop_StatPartial"); }
    }
    public string Workshop_StatSkipped
    {
      get { return Get("Workshop_StatSkipped"); }
    }
    /// <summary>
    /// Workshop_SaveProfile and Workshop_SaveAndApply are distinct keys; each read calls Get once.
    /// </summary>
    public string Workshop_SaveProfile
    {
      get { return Get("Workshop_SaveProfile"); }
    }
    public string Workshop_SaveAndApply
    {
      get { return Get("Workshop_SaveAndApply"); }
    }
    public string Workshop_GroupOther
    {
      get { return Get("Workshop_GroupOther"); }
    }
    /// <summary>
    /// Status_WorkshopImported_Format uses the Status_ prefix, not Workshop_, so the literal must
    /// keep that prefix for Get to receive the right key.
    /// </summary>
    public string Status_WorkshopImported_Format
    {
      get { return Get("Status_WorkshopImported_Format"); }
    }
    /// <summary>
    /// The Workshop_Tr_ keys start here and run to Workshop_Tr_ScrollWheelApproximated. They form
    /// the largest single-prefix group in this file, and each getter passes its full name, prefix
    /// included, to Get.
    /// </summary>
    public string Workshop_Tr_DefaultAutomapPassthrough
    {
      get { return Get("Workshop_Tr_DefaultAutomapPassthrough"); }
    }
    /// <summary>
    /// Workshop_Tr_RowEmitted, Workshop_Tr_MacroEmitted and Workshop_Tr_ShiftLayerEmitted share the
    /// Emitted ending but are separate lookups.
    /// </summary>
    public string Workshop_Tr_RowEmitted
    {
      get { return Get("Workshop_Tr_RowEmitted"); }
    }
    public string Workshop_Tr_MacroEmitted
    {
      get { return Get("Workshop_Tr_MacroEmitted"); }
    }
    public string Workshop_Tr_ShiftLayerEmitted
    {
      get { return Get("Workshop_Tr_ShiftLayerEmitted"); }
    }
    /// <summary>
    /// From here the Workshop_Tr_ keys mostly end in NotSupported, Approximated, Dropped or
    /// Unknown…. The ending is part of the key, so Get must be given it exactly.
    /// </summary>
    public string Workshop_Tr_TouchpadTuningNotPerRow
    {
      get { return Get("Workshop_Tr_TouchpadTuningNotPerRow"); }
    }
    public string Workshop_Tr_TriggerThresholdApproximated
    {
      get { return Get("Workshop_Tr_TriggerThresholdApproximated"); }
    }
    public string Workshop_Tr_NoDeviceFreeTrigger
    {
      get { return Get("Workshop_Tr_NoDeviceFreeTrigger"); }
    }
    public string Workshop_Tr_GameActionsNotSupported
    {
      get { return Get("Workshop_Tr_GameActionsNotSupported"); }
    }
    public string Workshop_Tr_SteamSystemAction
    {
      get { return Get("Workshop_Tr_SteamSystemAction"); }
    }
    public string Workshop_Tr_UnsupportedControllerAction
    {
      get { return Get("Workshop_Tr_UnsupportedControllerAction"); }
    }
    /// <summary>
    /// The Workshop_Tr_Unknown… keys from here to Workshop_Tr_UnknownPhysicalInput each use their
    /// own literal; none fall back to a shared generic key within these getters.
    /// </summary>
    public string Workshop_Tr_UnknownBindingType
    {
      get { return Get("Workshop_Tr_UnknownBindingType"); }
    }
    public string Workshop_Tr_UnknownKey
    {
      get { return Get("Workshop_Tr_UnknownKey"); }
    }
    public string Workshop_Tr_UnsupportedKey
    {
      get { return Get("Workshop_Tr_UnsupportedKey"); }
    }
    public string Workshop_Tr_UnknownMouseButton
    {
      get { return Get("Workshop_Tr_UnknownMouseButton"); }
    }
    public string Workshop_Tr_UnknownXInputButton
    {
      get { return Get("Workshop_Tr_UnknownXInputButton"); }
    }
    public string Workshop_Tr_UnknownPhysicalInput
    {
      get { return Get("Workshop_Tr_UnknownPhysicalInput"); }
    }
    public string Workshop_Tr_MobileTouchSurfaceOnly
    {
      get { return Get("Workshop_Tr_MobileTouchSurfaceOnly"); }
    }
    public string Workshop_Tr_UnknownGroupMode
    {
      get { return Get("Workshop_Tr_UnknownGroupMode"); }
    }
    public string Workshop_Tr_TouchMenuNeedsOverlay
    {
      get { return Get("Workshop_Tr_TouchMenuNeedsOverlay"); }
    }
    public string Workshop_Tr_RadialMenuNeedsOverlay
    {
      get { return Get("Workshop_Tr_RadialMenuNeedsOverlay"); }
    }
    public string Workshop_Tr_MouseRegionNotSupported
    {
      get { return Get("Workshop_Tr_MouseRegionNotSupported"); }
    }
    public string Workshop_Tr_ReleaseActivatorNotSupported
    {
      get { return Get("Workshop_Tr_ReleaseActivatorNotSupported"); }
    }
    public string Workshop_Tr_LongPressNotSupported
    {
      get { return Get("Workshop_Tr_LongPressNotSupported"); }
    }
    public string Workshop_Tr_UnknownActivatorType
    {
      get { return Get("Workshop_Tr_UnknownActivatorType"); }
    }
    /// <summary>
    /// Workshop_Tr_ChordWithoutPartner and the Missing… keys below are separate keys; every one
    /// returns Get's result without a fallback.
    /// </summary>
    public string Workshop_Tr_ChordWithoutPartner
    {
      get { return Get("Workshop_Tr_ChordWithoutPartner"); }
    }
    public string Workshop_Tr_MissingGroup
    {
      get { return Get("Workshop_Tr_MissingGroup"); }
    }
    public string Workshop_Tr_MissingModeShiftGroup
    {
      get { return Get("Workshop_Tr_MissingModeShiftGroup"); }
    }
    public string Workshop_Tr_MissingPreset
    {
      get { return Get("Workshop_Tr_MissingPreset"); }
    }
    public string Workshop_Tr_ReferenceCycle
    {
      get { return Get("Workshop_Tr_ReferenceCycle"); }
    }
    public string Workshop_Tr_RemoveLayerApproximated
    {
      get { return Get("Workshop_Tr_RemoveLayerApproximated"); }
    }
    public string Workshop_Tr_ActivatorInputNotSupported
    {
      get { return Get("Workshop_Tr_ActivatorInputNotSupported"); }
    }
    /// <summary>
    /// Workshop_Tr_RowCapExceeded is a plain key with no arguments; the getter does not take or
    /// check any count.
    /// </summary>
    public string Workshop_Tr_RowCapExceeded
    {
      get { return Get("Workshop_Tr_RowCapExceeded"); }
    }
    public string Workshop_Tr_PresetHasNoActivator
    {
      get { return Get("Workshop_Tr_PresetHasNoActivator"); }
    }
    public string Workshop_Tr_AutomapAlsoActive
    {
      get { return Get("Workshop_Tr_AutomapAlsoActive"); }
    }
    public string Workshop_Tr_ShiftLayerEmpty
    {
      get { return Get("Workshop_Tr_ShiftLayerEmpty"); }
    }
    public string Workshop_Tr_AbsoluteMouseApproximated
    {
      get { return Get("Workshop_Tr_AbsoluteMouseApproximated"); }
    }
    public string Workshop_Tr_ResponseCurveNotSupported
    {
      get { return Get("Workshop_Tr_ResponseCurveNotSupported"); }
    }
    public string Workshop_Tr_GyroButtonMaskDropped
    {
      get { return Get("Workshop_Tr_GyroButtonMaskDropped"); }
    }
    public string Workshop_Tr_PlayerNumberActionNotSupported
    {
      get { return Get("Workshop_Tr_PlayerNumberActionNotSupported"); }
    }
    public string Workshop_Tr_LizardModeActionNotSupported
    {
      get { return Get("Workshop_Tr_LizardModeActionNotSupported"); }
    }
    /// <summary>
    /// The keys from here to Workshop_Tr_ScrollWheelApproximated follow the same one-line pattern;
    /// adding a new Workshop_Tr_ key means adding a getter whose literal matches its name.
    /// </summary>
    public string Workshop_Tr_ToggleLatchEmitted
    {
      get { return Get("Workshop_Tr_ToggleLatchEmitted"); }
    }
    public string Workshop_Tr_LongPressKeyTap
    {
      get { return Get("Workshop_Tr_LongPressKeyTap"); }
    }
    public string Workshop_Tr_CameraResetApproximated
    {
      get { return Get("Workshop_Tr_CameraResetApproximated"); }
    }
    public string Workshop_Tr_MouseRegionApproximated
    {
      get { return Get("Workshop_Tr_MouseRegionApproximated"); }
    }
    public string Workshop_Tr_MouseRegionTuningDropped
    {
      get { return Get("Workshop_Tr_MouseRegionTuningDropped"); }
    }
    public string Workshop_Tr_FlickStickSurfaceNotSupported
    {
      get { return Get("Workshop_Tr_FlickStickSurfaceNotSupported"); }
    }
    public string Workshop_Tr_DeadZoneRadialResidual
    {
      get { return Get("Workshop_Tr_DeadZoneRadialResidual"); }
    }
    public string Workshop_Tr_RotationNonlinearWithheld
    {
      get { return Get("Workshop_Tr_RotationNonlinearWithheld"); }
    }
    public string Workshop_Tr_GyroLaserPointer
    {
      get { return Get("Workshop_Tr_GyroLaserPointer"); }
    }
    public string Workshop_Tr_GyroRollFromHorizon
    {
      get { return Get("Workshop_Tr_GyroRollFromHorizon"); }
    }
    public string Workshop_Tr_GyroPitchFromHorizon
    {
      get { return Get("Workshop_Tr_GyroPitchFromHorizon"); }
    }
    public string Workshop_Tr_GyroTiltRangeCapped
    {
      get { return Get("Workshop_Tr_GyroTiltRangeCapped"); }
    }
    public string Workshop_Tr_OutputJoystickUnrouted
    {
      get { return Get("Workshop_Tr_OutputJoystickUnrouted"); }
    }
    public string Workshop_Tr_DpadPulseHeld
    {
      get { return Get("Workshop_Tr_DpadPulseHeld"); }
    }
    public string Workshop_Tr_SoftPressNoAnalog
    {
      get { return Get("Workshop_Tr_SoftPressNoAnalog"); }
    }
    public string Workshop_Tr_LayerReleaseEdgeApproximated
    {
      get { return Get("Workshop_Tr_LayerReleaseEdgeApproximated"); }
    }
    public string Workshop_Tr_MouseModeTuningDropped
    {
      get { return Get("Workshop_Tr_MouseModeTuningDropped"); }
    }
    public string Workshop_Tr_AxisInversionNotApplied
    {
      get { return Get("Workshop_Tr_AxisInversionNotApplied"); }
    }
    public string Workshop_Tr_ScrollWheelApproximated
    {
      get { return Get("Workshop_Tr_ScrollWheelApproximated"); }
    }
    /// <summary>
    /// Status_Workshop update keys begin here; they use the Status_ prefix and sit apart from the
    /// Status_WorkshopCacheCleared key declared near the Settings_ group.
    /// </summary>
    public string Status_WorkshopUpdatesOptInRequired
    {
      get { return Get("Status_WorkshopUpdatesOptInRequired"); }
    }
    public string Status_WorkshopNoImportedProfiles
    {
      get { return Get("Status_WorkshopNoImportedProfiles"); }
    }
    public string Status_WorkshopCheckingUpdates
    {
      get { return Get("Status_WorkshopCheckingUpdates"); }
    }
    public string Status_WorkshopProfilesCurrent_Format
    {
      get { return Get("Status_WorkshopProfilesCurrent_Format"); }
    }
    /// <summary>
    /// Workshop_UpdatesTitle, Workshop_UpdatesBody and Workshop_UpdateRow_Format return to the
    /// Workshop_ prefix; the last keeps its _Format suffix in the key.
    /// </summary>
    public string Workshop_UpdatesTitle
    {
      get { return Get("Workshop_UpdatesTitle"); }
    }
    public string Workshop_UpdatesBody
    {
      get { return Get("Workshop_UpdatesBody"); }
    }
    public string Workshop_UpdateRow_Format
    {
      get { return Get("Workshop_UpdateRow_Format"); }
    }
    /// <summary>
    /// Pad_Menus uses the Pad_ prefix, while the keys that follow switch to Menu_.
    /// </summary>
    public string Pad_Menus
    {
      get { return Get("Pad_Menus"); }
    }
    /// <summary>
    /// The Menu_ keys run to the end of the class. Menu_NewNameFormat has Format joined onto the
    /// stem without an underscore, unlike the _Format keys elsewhere, and the literal has to match
    /// that form.
    /// </summary>
    public string Menu_EmptyHint
    {
      get { return Get("Menu_EmptyHint"); }
    }
    public string Menu_NewNameFormat
    {
      get { return Get("Menu_NewNameFormat"); }
    }
    public string Menu_Name
    {
      get { return Get("Menu_Name"); }
    }
    public string Menu_Enabled
    {
      get { return Get("Menu_Enabled"); }
    }
    public string Menu_Style
    {
      get { return Get("Menu_Style"); }
    }
    /// <summary>
    /// Menu_Style_Radial and Menu_Style_Grid are the two style keys under Menu_Style; each is
    /// looked up separately.
    /// </summary>
    public string Menu_Style_Radial
    {
      get { return Get("Menu_Style_Radial"); }
    }
    public string Menu_Style_Grid
    {
      get { return Get("Menu_Style_Grid"); }
    }
    /// <summary>
    /// Menu_HostInput is the heading key; the Menu_Host_ keys after it add an underscore before the
    /// choice name, so heading and choices use different key shapes.
    /// </summary>
    public string Menu_HostInput
    {
      get { return Get("Menu_HostInput"); }
    }
    public string Menu_Host_LeftStick
    {
      get { return Get("Menu_Host_LeftStick"); }
    }
    public string Menu_Host_RightStick
    {
      get { return Get("Menu_Host_RightStick"); }
    }
    /// <summary>
    /// Menu_Host_Touchpad_Format keeps the _Format suffix and is returned unformatted, unlike its
    /// two stick neighbours, which have no suffix.
    /// </summary>
    public string Menu_Host_Touchpad_Format
    {
      get { return Get("Menu_Host_Touchpad_Format"); }
    }
    /// <summary>
    /// Menu_HostHalf heads three Menu_Half_ keys; note the heading is HostHalf while the choices
    /// drop Host.
    /// </summary>
    public string Menu_HostHalf
    {
      get { return Get("Menu_HostHalf"); }
    }
    public string Menu_Half_Whole
    {
      get { return Get("Menu_Half_Whole"); }
    }
    public string Menu_Half_Left
    {
      get { return Get("Menu_Half_Left"); }
    }
    public string Menu_Half_Right
    {
      get { return Get("Menu_Half_Right"); }
    }
    /// <summary>
    /// Menu_FireMode heads four Menu_Fire_ choice keys; each choice has a matching _Desc key
    /// declared further down.
    /// </summary>
    public string Menu_FireMode
    {
      get { return Get("Menu_FireMode"); }
    }
    public string Menu_Fire_Click
    {
      get { return Get("Menu_Fire_Click"); }
    }
    public string Menu_Fire_ClickRelease
    {
      get { return Get("Menu_Fire_ClickRelease"); }
    }
    public string Menu_Fire_TouchRelease
    {
      get { return Get("Menu_Fire_TouchRelease"); }
    }
    public string Menu_Fire_Always
    {
      get { return Get("Menu_Fire_Always"); }
    }
    /// <summary>
    /// The keys from here to Menu_CellBindings are single labels, each returning Get's text for its
    /// name.
    /// </summary>
    public string Menu_Cells
    {
      get { return Get("Menu_Cells"); }
    }
    public string Menu_HasCenter
    {
      get { return Get("Menu_HasCenter"); }
    }
    public string Menu_ShowLabels
    {
      get { return Get("Menu_ShowLabels"); }
    }
    public string Menu_Position
    {
      get { return Get("Menu_Position"); }
    }
    public string Menu_Scale
    {
      get { return Get("Menu_Scale"); }
    }
    public string Menu_Opacity
    {
      get { return Get("Menu_Opacity"); }
    }
    public string Menu_Deadzone
    {
      get { return Get("Menu_Deadzone"); }
    }
    public string Menu_CellBindings
    {
      get { return Get("Menu_CellBindings"); }
    }
    /// <summary>
    /// Menu_CellIndex_Format is returned raw; the getter has no index parameter.
    /// </summary>
    public string Menu_CellIndex_Format
    {
      get { return Get("Menu_CellIndex_Format"); }
    }
    public string Menu_CellCenter
    {
      get { return Get("Menu_CellCenter"); }
    }
    /// <summary>
    /// Three Menu_Binding_ choice keys, each a separate lookup.
    /// </summary>
    public string Menu_Binding_None
    {
      get { return Get("Menu_Binding_None"); }
    }
    public string Menu_Binding_Key
    {
      get { return Get("Menu_Binding_Key"); }
    }
    public string Menu_Binding_Button
    {
      get { return Get("Menu_Binding_Button"); }
    }
    /// <summary>
    /// The _Tip keys from here repeat the stems of labels declared above with _Tip appended, and
    /// each is its own independent key.
    /// </summary>
    public string Menu_Style_Tip
    {
      get { return Get("Menu_Style_Tip"); }
    }
    public string Menu_HostInput_Tip
    {
      get { return Get("Menu_HostInput_Tip"); }
    }
    public string Menu_HostHalf_Tip
    {
      get { return Get("Menu_HostHalf_Tip"); }
    }
    public string Menu_FireMode_Tip
    {
      get { return Get("Menu_FireMode_Tip"); }
    }
    /// <summary>
    /// The four Menu_Fire_…_Desc keys pair with the four Menu_Fire_ choice keys above by name only;
    /// nothing in the code links them.
    /// </summary>
    public string Menu_Fire_Click_Desc
    {
      get { return Get("Menu_Fire_Click_Desc"); }
    }
    public string Menu_Fire_ClickRelease_Desc
    {
      get { return Get("Menu_Fire_ClickRelease_Desc"); }
    }
    public string Menu_Fire_TouchRelease_Desc
    {
      get { return Get("Menu_Fire_TouchRelease_Desc"); }
    }
    public string Menu_Fire_Always_Desc
    {
      get { return Get("Menu_Fire_Always_Desc"); }
    }
    public string Menu_Cells_Tip
    {
      get { return Get("Menu_Cells_Tip"); }
    }
    public string Menu_HasCenter_Tip
    {
      get { return Get("Menu_HasCenter_Tip"); }
    }
    /// <summary>
    /// Last key in this part of the class; like every getter above, it calls Get on each read and
    /// returns its result unchanged.
    /// </summary>
    public string Menu_Deadzone_Tip
    {
      get { return Get("Menu_Deadzone_Tip"); }
    }
  }
}
