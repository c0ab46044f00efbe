/*
 * Plain data classes that XmlSerializer reads and writes, each public get/set property becoming an
 * attribute on its element; none holds any logic or checks its values.
 */
using PadForge.Common;
using PadForge.Engine.Data;

namespace PadForge.Services
{
    /// <summary>
    /// Path is stored as given; nothing here checks that it exists.
    /// </summary>
    public class SoundPackageData
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Name { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Path { get; set; }
    }

    public class IconPackageData
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Name { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Path { get; set; }
    }

    /// <summary>
    /// When the Button attribute is missing on load, Button stays 0, unlike
    /// HandheldButtonData.Button, which starts at -1.
    /// </summary>
    public class NfcTagData
    {
        [System.Xml.Serialization.XmlAttribute] public string Uid { get; set; }
        [System.Xml.Serialization.XmlAttribute] public string Name { get; set; }
        [System.Xml.Serialization.XmlAttribute] public int Button { get; set; }
    }

    public class LearnedKeyMapData
    {
        [System.Xml.Serialization.XmlAttribute] public string Product { get; set; }
        [System.Xml.Serialization.XmlAttribute] public string Names { get; set; }
    }

    /// <summary>
    /// Contents is stored as a single attribute string, so XmlSerializer escapes quotes, angle
    /// brackets and line breaks inside it.
    /// </summary>
    public class KeyboardProfileBackupData
    {
        [System.Xml.Serialization.XmlAttribute] public string Product { get; set; }
        [System.Xml.Serialization.XmlAttribute] public int Profile { get; set; }
        [System.Xml.Serialization.XmlAttribute] public string Contents { get; set; }
    }

    public class ChatCommandData
    {
        /// <summary>
        /// Word and Button form one pairing; duplicate words are not rejected here.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute] public string Word { get; set; }
        [System.Xml.Serialization.XmlAttribute] public int Button { get; set; }
    }

    public class VoicePhraseData
    {
        [System.Xml.Serialization.XmlAttribute] public string Phrase { get; set; }
        [System.Xml.Serialization.XmlAttribute] public string Name { get; set; }
        [System.Xml.Serialization.XmlAttribute] public int Button { get; set; }
    }
}
