using SQLite;

namespace BraleTec.Model
{
    /// <summary>
    /// Stored value by key: the current mission and the expense caches (as JSON).
    /// </summary>
    public class KeyValueOfflineData
    {
        [PrimaryKey]
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
