using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace HIDMaestro.Internal;

/// <summary>
/// Source-generated JSON serialization context for the device-model types and the
/// <see cref="HMLayout"/> family. Properties are camel-cased and read case-insensitively,
/// comments and trailing commas are accepted, and unmapped or duplicate properties are rejected.
/// Enums are written in snake case.
/// </summary>
[JsonSourceGenerationOptions(
	PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
	PropertyNameCaseInsensitive = true,
	ReadCommentHandling = JsonCommentHandling.Skip,
	AllowTrailingCommas = true,
	UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
	AllowDuplicateProperties = false,
	Converters = new[]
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
internal sealed partial class HMJsonContext : JsonSerializerContext;
