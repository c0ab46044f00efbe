/*
 * Supplies compile-time System.Text.Json metadata for controller profiles, XInput specs,
 * field-spec lists, device-model and identity-default files, and every layout type, so these can
 * be read and written without reflection. Shared options and converters declared once here apply
 * to all listed types. Each concrete layout class is listed separately so each has its own
 * generated metadata.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using HIDMaestro.Internal;
using HIDMaestro.Models;

namespace HIDMaestro.Internal;

// Reading is lenient about form but strict about content: comments and trailing commas are
// accepted and names match case-insensitively, so "axisRole" and "AxisRole" bind alike, yet a JSON
// property with no matching member or a repeated property name throws JsonException. Listed
// converters take over every value of their target type anywhere in these graphs.
[JsonSourceGenerationOptions(
	PropertyNamingPolicy         = JsonKnownNamingPolicy.CamelCase,
	PropertyNameCaseInsensitive  = true,
	ReadCommentHandling          = JsonCommentHandling.Skip,
	AllowTrailingCommas          = true,
	UnmappedMemberHandling       = JsonUnmappedMemberHandling.Disallow,
	AllowDuplicateProperties     = false,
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
