/*
 * Plain data for one runnable check: path, optional arguments, interval, optional skip window and
 * last run result.
 */
using System;

namespace PriroLio.Models
{
    public class AppCheck
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string? Arguments { get; set; }
        public int IntervalInMinutes { get; set; }
        public DateTime? SkipStartTime { get; set; }
        public DateTime? SkipEndTime { get; set; }
        public DateTime? LastExecutedAt { get; set; }
        public int LastExecutedStatus { get; set; }
        /// <summary>
        /// Set to the UTC construction time unless it is overwritten.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
