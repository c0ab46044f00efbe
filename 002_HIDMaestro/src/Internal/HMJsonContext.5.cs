namespace HIDMaestro.Internal;

using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
///   Source-generated <see cref="JsonSerializerContext"/> for every runtime type reachable from
///   the <c>*.assembled.hmdc.jsonc</c> deserializer. Covers the whole outer envelope
///   (<see cref="ControllerProfile"/>), the XInput slot (<see cref="XInputSpec"/> + the
///   <see cref="FieldSpec"/> list), and the full layout hierarchy (<see cref="HMLayout"/> +
///   the archetype layouts + the layout enums).
/// </summary>
/// <remarks>
///   <para>
///     <strong>Why every type in scope is source-generated:</strong> AOT-friendly metadata
///     feeds both the trimmer and the publish-time AOT scan, so deserialization does not
///     rely on reflection.
///   </para>
/// </remarks>
[JsonSourceGenerationOptions(
  PropertyNamingPolicy         = JsonKnownNamingPolicy.CamelCase,
  PropertyNameCaseInsensitive  = true,
  ReadCommentHandling          = JsonCommentHandling.Skip,
  AllowTrailingCommas          = true,
  UnmappedMemberHandling       = JsonUnmappedMemberHandling.Disallow,
  AllowDuplicateProperties     = false,
  Converters                   = new[] {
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
// ---- top-level outer envelope + XInput specifics ------------------------
[JsonSerializable(typeof(ControllerProfile))]
[JsonSerializable(typeof(XInputSpec))]
[JsonSerializable(typeof(List<FieldSpec>))]
// ---- descriptor-bundle deserialization targets ---------------------------
[JsonSerializable(typeof(DeviceModelFile))]
[JsonSerializable(typeof(IdentityDefaultsFile))]
// ---- layout hierarchy: HMLayout archetypes ------------------------------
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
internal sealed partial class HMJsonContext : JsonSerializerContext {
}
