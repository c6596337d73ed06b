/*
 * Plain data for one runnable task, like AppCheck but adding an enabled value, a task type, an
 * optional ExecuteAt time and BdPdv-related settings.
 */
using System;

namespace PriroLio.Models
{
    public class AppTask
    {
        public int Id { get; set; }
        public int IsEnabled { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string? Arguments { get; set; }
        public int TaskType { get; set; }
        public DateTime? ExecuteAt { get; set; }
        public int IntervalInMinutes { get; set; }
        public int SkipTime { get; set; }
        public DateTime? SkipStartTime { get; set; }
        public DateTime? SkipEndTime { get; set; }
        public DateTime? LastExecutedAt { get; set; }
        public int LastExecutedStatus { get; set; }
        /// <summary>
        /// The zero initializer equals the int default, so new tasks start at 0 either way.
        /// </summary>
        public int UseBdPdvTime { get; set; } = 0;
        public int PdvMinutesRange { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    }
}
