/*
 * Holds one labelled value of a pilot log header; Warning stays false unless a factory sets it to
 * mark the value as a warning.
 */
namespace Garvelix.PelroZo.Briefing
{
    internal class PilotLogHeaderEntry
    {
        public PilotLogHeaderEntry(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
        public bool Warning { get; set; }
    }
}
