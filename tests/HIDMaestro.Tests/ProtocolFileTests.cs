using System.Text;
using HIDMaestro.Internal;

namespace HIDMaestro.Tests;

public class ProtocolFileTests
{
    private static DeviceModelGroups Read(string text, bool bom = false)
    {
        byte[] utf8 = Encoding.UTF8.GetBytes(text);
        return ProfilePrograms.Read(bom ? [0xEF, 0xBB, 0xBF, .. utf8] : utf8);
    }

    private static FormException Refused(string text) => Assert.Throws<FormException>(() => Read(text));

    [Fact]
    public void AProtocolFileReadsIntoItsModelGroups()
    {
        DeviceModelGroups g = Read("""
            // a device that answers one command on its interrupt OUT endpoint
            {
              "name": "keys outside the groups are passed over",
              "protocol": {
                "state": [ { "name": "mode", "bits": 8, "initial": "0x01" } ],
                "input": { "endpoint": "0x81", "while": ["mode == 1"], "clock": { "periodMs": 4, "origin": "inputOpened" } },
                "commands": { "endpoint": "0x02", "minLength": 2, "rules": [
                  { "match": "05 ..", "set": { "mode": "0x02" }, "reply": [ { "hex": "05 01" }, { "echo": "1-1" } ] },
                ] },
                "replies": { "pending": 4, "overflow": "dropOldest" },
                "memory": [ { "name": "eeprom", "size": "0x100", "fill": "FF", "segments": [ { "at": 16, "hex": "0102" } ] } ],
                "log": 64,
              },
              "stateBlock": { "size": 8, "fields": { "buttons": 0 } },
              "liveFeatureReports": [],
            }
            """, bom: true);

        ProtocolSpec p = g.Protocol!;
        Assert.Equal(("mode", 1u), (p.State![0].Name, p.State[0].Initial!.Value.Value));
        Assert.Equal("mode == 1", p.Input!.While.Text);
        Assert.Equal((4.0, "inputOpened"), (p.Input.Clock!.PeriodMs, p.Input.Clock.Origin));
        ProtocolRuleSpec rule = Assert.Single(p.Commands!.Rules!);
        Assert.Equal(2u, rule.Set!["mode"].Value);
        Assert.Equal(["05 01", null], rule.Reply!.Select(r => r.Hex));
        Assert.Equal((0x100ul, 16u), (p.Memory![0].Size.Value, p.Memory[0].Segments![0].At.Value));
        Assert.Equal(64, p.Log);
        Assert.Equal(8, g.StateBlock!.Size);
        Assert.Empty(g.LiveFeatureReports!);
        Assert.Null(g.InputReports);
        Assert.False(g.IsEmpty);
    }

    [Fact]
    public void FormErrorsNameThePlaceInTheFile()
    {
        Assert.Equal("$.Protocol", Refused("""{ "Protocol": {} }""").Path);
        Assert.Equal("$.usbConfiguration.protocol", Refused("""{ "usbConfiguration": { "protocol": {} } }""").Path);
        Assert.Equal("$.stateBlock", Refused("""{ "stateBlock": { "size": 1 }, "stateBlock": { "size": 2 } }""").Path);
        FormException unknown = Refused("""{ "protocol": { "commands": { "rules": [ { "match": "01", "colour": 1 } ] } } }""");
        Assert.Equal("$.protocol.commands.rules[0].colour", unknown.Path);
        Assert.DoesNotContain(" Path: ", unknown.Reason);
        Assert.Equal("$.protocol.memory[0].size", Refused("""{ "protocol": { "memory": [ { "size": "0x100000001" } ] } }""").Path);
        FormException syntax = Refused("""{ "protocol": """);
        Assert.Equal("$", syntax.Path);
        Assert.StartsWith("the file does not parse", syntax.Reason);
    }
}
