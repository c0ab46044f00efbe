/*
 * Declares a source-generated System.Text.Json context. At build time the generator emits
 * serialization metadata for each type named in a JsonSerializable attribute, and the shared
 * options and converters below apply to all of those types. Callers pass this context, or its
 * generated type-info properties, to JsonSerializer to read and write controller profiles, device
 * models, identity defaults, field lists and layouts without runtime reflection.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace HIDMaestro.Internal;

// Reading is lenient about syntax but strict about shape. Comments and trailing commas are
// accepted, and property names match regardless of case. Any JSON property with no matching
// member, or a property repeated within one object, makes deserialization throw. Writing uses
// camelCase names, and each enum listed here goes through the snake-case converter rather than the
// default numeric form. Each concrete layout class needs its own entry, because a type without one
// has no generated metadata in this context.
[JsonSourceGenerationOptions(
    PropertyNamingPolicy                = JsonKnownNamingPolicy.CamelCase,
    PropertyNameCaseInsensitive         = true,
    ReadCommentHandling                 = JsonCommentHandling.Skip,
    AllowTrailingCommas                 = true,
    UnmappedMemberHandling              = JsonUnmappedMemberHandling.Disallow,
    AllowDuplicateProperties            = false,
    Converters                          =
    [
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
    ])]
[JsonSerializable(typeof(ControllerProfile))]
[JsonSerializable(typeof(XInputSpec))]
[JsonSerializable(typeof(List<FieldSpec>))]
[JsonSerializable(typeof(DeviceModelFile))]
[JsonSerializable(typeof(IdentityDefaultsFile))]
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
internal sealed partial class HMJsonContext : JsonSerializerContext
{
}
