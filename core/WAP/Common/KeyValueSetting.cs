/*
 * A key and value pair that KeyValueDataStore stores and matches by Key.
 */
namespace SelbeLix.WAP.Common
{
    public class KeyValueSetting
    {
        public KeyValueSetting()
        {
        }

        public KeyValueSetting(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }
}
