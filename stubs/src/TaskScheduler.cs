// Stand-in for the Windows Task Scheduler (package TaskScheduler), a host that does not exist here and
// whose package kills Mono. Registered tasks are kept as files in one folder (TASKSCHEDULER_DIR, else
// TaskScheduler under the local application data folder); the manager is that folder in the system's
// opener.
using System.Diagnostics;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskRunLevel { LUA, Highest }

    public abstract class Trigger
    {
        public bool Enabled { get; set; } = true;
    }

    public class LogonTrigger : Trigger { }

    public class BootTrigger : Trigger
    {
        public TimeSpan Delay { get; set; }
    }

    public class ExecAction(string path, string arguments, string workingDirectory)
    {
        public string Path { get; } = path;
        public string Arguments { get; } = arguments;
        public string WorkingDirectory { get; } = workingDirectory;
    }

    public class RegistrationInfo
    {
        public string Description { get; set; }
    }

    public class TaskSettings
    {
        public bool Enabled { get; set; }
        public bool WakeToRun { get; set; }
        public TimeSpan ExecutionTimeLimit { get; set; }
        public bool StartWhenAvailable { get; set; }
        public bool AllowDemandStart { get; set; }
    }

    public class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new();
        public List<Trigger> Triggers { get; } = [];
        public List<ExecAction> Actions { get; } = [];
        public TaskSettings Settings { get; } = new();
        public TaskPrincipal Principal { get; } = new();
    }

    /// <summary>
    /// Holds only the name; the library's Task also exposes its definition, its state and a Run
    /// method.
    /// </summary>
    public class Task(string name)
    {
        public string Name { get; } = name;
    }

    public class TaskFolder(string directory)
    {
        public IEnumerable<Task> Tasks =>
            Directory.Exists(directory)
                ? Directory.GetFiles(directory, "*.task").Select(f => new Task(System.IO.Path.GetFileNameWithoutExtension(f))).ToList()
                : [];

        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            Directory.CreateDirectory(directory);
            // Only the description, run level, trigger type names and actions are written to the
            // file. Settings and trigger properties such as Enabled and Delay are dropped, whereas
            // Task Scheduler stores and applies them.
            var lines = new List<string> { "Description=" + definition.RegistrationInfo.Description, "RunLevel=" + definition.Principal.RunLevel };
            lines.AddRange(definition.Triggers.Select(t => "Trigger=" + t.GetType().Name));
            lines.AddRange(definition.Actions.Select(a => $"Exec={a.Path}|{a.Arguments}|{a.WorkingDirectory}"));
            File.WriteAllLines(System.IO.Path.Combine(directory, path + ".task"), lines);
            return new Task(path);
        }
    }

    public class TaskService
    {
        public static string Folder =>
            Environment.GetEnvironmentVariable("TASKSCHEDULER_DIR")
            ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler");

        public TaskFolder RootFolder => new(Folder);

        public TaskDefinition NewTask() => new();

        public TaskFolder GetFolder(string folderName) => folderName == "\\" ? RootFolder : new(System.IO.Path.Combine(Folder, folderName.Trim('\\')));

        public void StartSystemTaskSchedulerManager()
        {
            Directory.CreateDirectory(Folder);
            Process.Start("xdg-open", Folder);
        }
    }
}
