/*
 * Tests drive the format editor's view models, a TelemetryFormatEdit holding TelemetryFieldEdit
 * rows, and check that what ToModel produces compiles and decodes. Each test edits a format, gates
 * it with Problem(1), where null means acceptable, and then compiles it with the runtime's
 * variable builder. The compiled format reads either a fixed-length big-endian packet or a JSON
 * document into a TelemetryFrame. Other tests cover the From/ToModel round trip, Copy, and choice
 * labels refreshing after a UI culture change.
 */
using System.Buffers.Binary;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using PadForge.Common.Input.Telemetry;
using PadForge.Resources.Strings;
using PadForge.ViewModels;

namespace PadForge.Tests;

/// <summary>The custom telemetry format editor: what the user edits is what the reader decodes with.</summary>
// The culture switch is process-wide, so these run apart from the other tests that switch it.
[Collection(SettingsCollectionDefinition.Name)]
public sealed class TelemetryFormatEditTests
{
    /// <summary>Compiles the edited format against the variables it names, as the runtime does.</summary>
    private static CompiledTelemetryFormat Compile(TelemetryFormatEdit edit)
    {
        // Only this one model is given to BuildVariables, so the variable indices come from this
        // format alone and Boost lands in Variables[0].
        CustomTelemetryFormat model = edit.ToModel();
        return new CompiledTelemetryFormat(model, GameTelemetryRuntime.BuildVariables([model]));
    }

    [Fact]
    public void A_format_edited_in_the_view_model_compiles_and_decodes_a_packet()
    {
        // The padded name checks that trimming happens on the way to the frame ("Rally" at the
        // assert). The U16 at offset 0 and the F32 at offset 4, which spans bytes 4 to 7, fill the
        // 8 bytes exactly.
        var edit = new TelemetryFormatEdit { Name = "  Rally  ", Length = 8, BigEndian = true };
        edit.Fields.Add(new TelemetryFieldEdit { Target = CustomTelemetryTarget.Speed, Type = CustomTelemetryType.U16, Offset = 0, Scale = 0.1 });
        edit.Fields.Add(new TelemetryFieldEdit { Target = CustomTelemetryTarget.Variable, Name = " Boost ", Type = CustomTelemetryType.F32, Offset = 4, Min = 0, Max = 2 });
        Assert.Null(edit.Problem(1));

        CompiledTelemetryFormat compiled = Compile(edit);
        // Here the fixed-length binary format counts as detectable. The JSON format without a key
        // later does not.
        Assert.True(compiled.Detectable);

        var packet = new byte[8];
        // The raw value 1800 is multiplied by Scale 0.1 to give 180.
        BinaryPrimitives.WriteUInt16BigEndian(packet, 1800);                // 180.0 km/h
        BinaryPrimitives.WriteSingleBigEndian(packet.AsSpan(4), 1.25f);
        var frame = new TelemetryFrame();
        // The frame is reset with 1, matching the single variable the format names, before
        // Variables[0] is read.
        frame.Reset(1);

        // With pinned false the packet must be recognised by the format itself. Here that means
        // its 8-byte length.
        Assert.True(compiled.TryRead(packet, frame, pinned: false));
        Assert.Equal("Rally", frame.CustomName);
        // The 180 from the scaled field is stored in m/s: 180 / 3.6 = 50.
        Assert.Equal(50f, frame.SpeedMs, 3);                               // 180 km/h in m/s
        // 1.25 lies inside Boost's 0 to 2 range, so it arrives unchanged.
        Assert.Equal(1.25f, frame.Variables[0]);

        // A packet of another length is not this format's.
        Assert.False(compiled.TryRead(new byte[9], frame, pinned: false));
    }

    [Fact]
    public void The_telemetry_choices_show_their_names_afresh_after_a_language_change()
    {
        // The current and the default UI culture are both saved, so the finally block can restore
        // the process-wide state that ChangeCulture alters.
        CultureInfo before = CultureInfo.CurrentUICulture;
        CultureInfo? defaultBefore = CultureInfo.DefaultThreadCurrentUICulture;
        var raised = new List<string?>();
        PropertyChangedEventHandler onChanged = (_, e) => raised.Add(e.PropertyName);
        // Targets is shared state, so the handler is removed in finally and does not outlive the
        // test.
        TelemetryChoices.Targets[1].PropertyChanged += onChanged;
        try
        {
            Strings.ChangeCulture(CultureInfo.GetCultureInfo("de-DE"));
            // The language change must raise PropertyChanged for Display, so bound labels re-read
            // their text.
            Assert.Contains(nameof(TelemetryChoice<CustomTelemetryTarget>.Display), raised);
        }
        finally
        {
            TelemetryChoices.Targets[1].PropertyChanged -= onChanged;
            CultureInfo.CurrentUICulture = before;
            CultureInfo.DefaultThreadCurrentUICulture = defaultBefore;
        }
    }

    [Fact]
    public void Switching_the_format_to_json_carries_every_field_and_decodes_by_key()
    {
        var edit = new TelemetryFormatEdit { Name = "Sim" };
        edit.Fields.Add(new TelemetryFieldEdit { Target = CustomTelemetryTarget.Rpm, Key = "engine.rpm" });
        // The kind is switched after the field was added. The assert shows the existing field
        // follows it.
        edit.Kind = CustomTelemetryKind.Json;
        Assert.True(edit.Fields[0].IsJson);

        // A JSON field without a key, or a format without one to detect by, is refused or pinned-only.
        edit.Fields[0].Key = " ";
        // A whitespace-only key counts as no key.
        Assert.NotNull(edit.Problem(1));
        edit.Fields[0].Key = "engine.rpm";
        Assert.Null(edit.Problem(1));
        // The format has no key of its own, so it cannot be detected and would be read only when
        // pinned.
        Assert.False(Compile(edit).Detectable);

        // With the format key "engine" and the field key "engine.rpm", the document below is both
        // recognised and decoded: rpm 6500.
        edit.Key = "engine";
        var frame = new TelemetryFrame();
        Assert.True(Compile(edit).TryRead(Encoding.UTF8.GetBytes("{\"engine\":{\"rpm\":6500}}"), frame, pinned: false));
        Assert.Equal(6500f, frame.Rpm);
    }

    [Fact]
    public void Problem_names_a_bad_format_name_a_bad_variable_name_and_a_field_past_the_length()
    {
        var edit = new TelemetryFormatEdit { Name = "Rally|2" };
        // A '|' in the format name is refused.
        Assert.NotNull(edit.Problem(1));

        edit.Name = "Rally";
        edit.Fields.Add(new TelemetryFieldEdit { Target = CustomTelemetryTarget.Variable, Name = "a:b" });
        // A ':' in a variable name is refused.
        Assert.NotNull(edit.Problem(1));

        // A 4-byte field fits at offset 4 of 8 bytes but not at offset 5.
        edit.Fields[0] = new TelemetryFieldEdit { Target = CustomTelemetryTarget.Throttle, Type = CustomTelemetryType.F32, Offset = 4 };
        edit.Length = 8;
        // The 4-byte F32 at offset 4 ends at byte 8, which fits. At offset 5 it would need 9
        // bytes.
        Assert.Null(edit.Problem(1));
        edit.Fields[0].Offset = 5;
        Assert.NotNull(edit.Problem(1));
        // Length 0 takes any size, so the offset is not checked.
        edit.Length = 0;
        Assert.Null(edit.Problem(1));
    }

    [Fact]
    public void A_round_trip_keeps_the_fields_drops_null_ones_and_a_copy_owns_its_fields()
    {
        var model = new CustomTelemetryFormat
        {
            Name = "Truck",
            Kind = CustomTelemetryKind.Json,
            Key = "truck",
            UseGearValues = true,
            GearReverse = 9,
            GearNeutral = 10,
            Fields = [new CustomTelemetryField { Target = CustomTelemetryTarget.Gear, Key = "gear", Scale = 2 }, null!],
        };

        // From skips the null entry, leaving exactly one field.
        TelemetryFormatEdit edit = TelemetryFormatEdit.From(model);
        TelemetryFieldEdit field = Assert.Single(edit.Fields);
        // The field takes its kind from the format, so it is a JSON field.
        Assert.Equal(CustomTelemetryKind.Json, field.Kind);

        // An infinite scale typed into the field leaves the previous one.
        field.Scale = double.PositiveInfinity;
        CustomTelemetryFormat back = edit.ToModel();
        // The Scale of 2 from the model survives because the infinite value was not taken.
        Assert.Equal(2, Assert.Single(back.Fields).Scale);
        // The gear settings and the format key survive the round trip unchanged.
        Assert.Equal((true, 9, 10, "truck"), (back.UseGearValues, back.GearReverse, back.GearNeutral, back.Key));

        TelemetryFormatEdit copy = edit.Copy("Truck 1");
        // Editing the copy's field must not reach the original, so Copy gives each copy its own
        // field objects.
        copy.Fields[0].Key = "other";
        Assert.Equal("gear", edit.Fields[0].Key);
        Assert.Equal("Truck 1", copy.Name);
    }
}
