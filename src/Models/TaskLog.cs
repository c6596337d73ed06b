/*
 * A row of the TaskLogs table holding the task's id, name and type, when it ran, a status number
 * and an optional result text.
 */
using System;

namespace PriroLio.Models
{
    public class TaskLog
    {
        public int Id { get; set; }
        public int TaskId { get; set; }
        public string TaskName { get; set; }
        public int TaskType { get; set; }
        public DateTime ExecutionTime { get; set; }
        public int ExecutionStatus { get; set; }
        public string? Result { get; set; }
    }
}
