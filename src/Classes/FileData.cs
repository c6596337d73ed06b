/*
 * Holds one entry of the update API's JSON list; CheckUpdate reads Version, Enabled, FileName and
 * Url from the first entry only.
 */
namespace PriroLio.Classes
{
    public class FileData
    {
        public int Id { get; set; }
        public int System { get; set; }

        public string? FileName { get; set; }
        public string? Version { get; set; }
        public long Size { get; set; }
        public string? Description { get; set; }
        public DateTime LastUpdateOn { get; set; }
        public int Enabled { get; set; }
        public string? Url { get; set; }
    }
}
