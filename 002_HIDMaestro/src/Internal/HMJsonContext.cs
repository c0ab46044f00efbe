using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using HIDMaestro.Internal;
using HIDMaestro;

namespace HIDMaestro.Internal;

/// <summary>
/// Source-generated JSON context for all HIDMaestro types. Enables fully-trimmed
/// AOT builds — no reflection over serializable types.
/// </summary>
[JsonSourceGenerationOptions(
    PropertyNamingPolicy                = JsonKnownNamingPolicy.CamelCase,
    PropertyNameCaseInsensitive         = true,
    ReadCommentHandling                 = JsonCommentHandling.Skip,
    AllowTrailingCommas                 = true,
    UnmappedMemberHandling              = JsonUnmappedMemberHandling.Disallow,
    AllowDuplicateProperties            = false,
    Converters                          = new[]
    {
        typeof(HMAxisJsonConverter),
        typeof(HMLayoutJsonConverter),
        typeof(SnakeCaseEnumConverter<HMLayoutKind>),
        typeof(SnakeCaseEnumConverter<HMAxisRole>),
        typeof(SnakeCaseEnumConverter<HMButtonRole>),
        typeof(SnakeCaseEnumConverter<HMPedalType>),
        typeof(SnakeCaseEnumConverter<HMRudderKind>),
        typeof(SnakeCaseEnumConverter<HMShifterKind>),
        typeof(SnakeCaseEnumConverter<HMShifterActuation>),
        typeof(SnakeCaseEnumConverter<HMHatLocation>),
        typeof(SnakeCaseEnumConverter<HMTriggerKind>),
        typeof(SnakeCaseEnumConverter<HMDpadEncoding>),
        typeof(SnakeCaseEnumConverter<HMStickSide>),
        typeof(SnakeCaseEnumConverter<HMTriggerSide>),
        typeof(SnakeCaseEnumConverter<HMRumbleKind>),
    })]

// v1.x types.
[JsonSerializable(typeof(ControllerProfile))]
[JsonSerializable(typeof(XInputSpec))]
[JsonSerializable(typeof(List<FieldSpec>))]
[JsonSerializable(typeof(DeviceModelFile))]
[JsonSerializable(typeof(IdentityDefaultsFile))]
// v2.0 HMLayout types + polymorphic root.
[JsonSerializable(typeof(HMLayout))]
[JsonSerializable(typeof(HMUnspecifiedLayout))]
[JsonSerializable(typeof(HMGamepadLayout))]
[JsonSerializable(typeof(HMJoystickLayout))]
[JsonSerializable(typeof(HMFlightStickLayout))]
[JsonSerializable(typeof(HMHotasLayout))]
[JsonSerializable(typeof(HMWheelLayout))]
[JsonSerializable(typeof(HMPedalsLayout))]
[JsonSerializable(typeof(HMShifterLayout))]
[JsonSerializable(typeof(HMHandbrakeLayout))]
[JsonSerializable(typeof(HMSingleAxisAccessoryLayout))]
[JsonSerializable(typeof(HMArcadeStickLayout))]
[JsonSerializable(typeof(HMDancePadLayout))]
[JsonSerializable(typeof(HMGuitarLayout))]
[JsonSerializable(typeof(HMMotionWandLayout))]
[JsonSerializable(typeof(HMRemoteLayout))]
[JsonSerializable(typeof(HMControllerAdapterLayout))]
internal sealed partial class HMJsonContext : JsonSerializerContext;
