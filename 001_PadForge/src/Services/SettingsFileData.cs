using System;
using PadForge.Common.Input;
using PadForge.Engine.Common;
using PadForge.Engine.Data;

namespace PadForge.Services
{
    /// <summary>
    /// XML-serializable classes for settings file backward compatibility.
    /// These maintain the original XML schema while using fixed arrays internally.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("PadForgeSettings")]
    public class SettingsFileData
    {
        /// <summary>Saved devices (arrays instead of collections for XML serialization).</summary>
        [System.Xml.Serialization.XmlArray("Devices")]
        [System.Xml.Serialization.XmlArrayItem("Device")]
        public PadForge.Engine.Data.UserDevice[] Devices { get; set; }

        /// <summary>Saved settings (arrays instead of collections for XML serialization).</summary>
        [System.Xml.Serialization.XmlArray("UserSettings")]
        [System.Xml.Serialization.XmlArrayItem("Setting")]
        public PadForge.Engine.Data.UserSetting[] Settings { get; set; }

        /// <summary>Saved pad settings (arrays instead of collections for XML serialization).</summary>
        [System.Xml.Serialization.XmlArray("PadSettings")]
        [System.Xml.Serialization.XmlArrayItem("PadSetting")]
        public PadForge.Engine.Data.PadSetting[] PadSettings { get; set; }

        /// <summary>Saved slot mapping sets (arrays instead of collections for XML serialization).</summary>
        [System.Xml.Serialization.XmlArray("SlotMappingSets")]
        [System.Xml.Serialization.XmlArrayItem("MappingSet")]
        public PadForge.Engine.Data.MappingSet[] SlotMappingSets { get; set; }

        /// <summary>Per-physical-device calibration presets.</summary>
        [System.Xml.Serialization.XmlArray("DeviceTunings")]
        [System.Xml.Serialization.XmlArrayItem("DeviceTuning")]
        public PadForge.Engine.Data.DeviceTuning[] DeviceTunings { get; set; }

        /// <summary>Global app settings.</summary>
        [System.Xml.Serialization.XmlElement("AppSettings")]
        public AppSettingsData AppSettings { get; set; }

        /// <summary>Saved macros.</summary>
        [System.Xml.Serialization.XmlArray("Macros")]
        [System.Xml.Serialization.XmlArrayItem("Macro")]
        public MacroData[] Macros { get; set; }

        /// <summary>Controller profiles (Keys+/Buttons+).</summary>
        [System.Xml.Serialization.XmlArray("Profiles")]
        [System.Xml.Serialization.XmlArrayItem("Profile")]
        public ProfileData[] Profiles { get; set; }

        /// <summary>The default settings kept while a profile is loaded, which Revert to Default brings back.</summary>
        [System.Xml.Serialization.XmlElement("PendingDefaultSnapshot")]
        public ProfileData PendingDefaultSnapshot { get; set; }

        // Obsolete enum coercions live in their owning *Data types
        // (AppSettingsData.MigrateLegacySchema, ProfileData.MigrateLegacySchema);
        // this root only fans out.
        public void MigrateLegacySchema()
        {
            // AppSettings is null when the file has no AppSettings element, so the
            // null-conditional lets such files load and skip that migration.
            AppSettings?.MigrateLegacySchema();

            // Profiles is null when the Profiles element is absent; null entries are skipped so
            // one empty Profile does not stop the others from migrating.
            if (Profiles != null)
                foreach (var profile in Profiles)
                    profile?.MigrateLegacySchema();
            PendingDefaultSnapshot?.MigrateLegacySchema();
        }
    }
}
