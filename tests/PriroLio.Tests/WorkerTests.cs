/*
 * Calls the HangfireWorker job methods directly with tasks stored through the fixture. The tests
 * check what the methods start, the TaskLogs rows they write, and the status they store back on
 * the task. Running processes are recognised by name, so Program copies sleep under a chosen name,
 * and Shortcut builds a link file that points to a script or program. Type 2 checks depend on the
 * global VarGlobals.BackendPdvCheck flag, which a shown window's timer raises, so that test opens
 * a window before it expects the backend to be called.
 */
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PriroLio.Models;
using PriroLio.Services;

namespace PriroLio.Tests;

[Collection("app")]
public class WorkerTests(AppFixture app)
{
    /// <summary>
    /// The worker is fetched from the host's container on each use.
    /// </summary>
    private HangfireWorker Worker => app.Host.Services.GetRequiredService<HangfireWorker>();

    /// <summary>
    /// Ordering by Id makes Last the newest row.
    /// </summary>
    private List<TaskLog> Logs(string name) => app.Db(db => db.TaskLogs.Where(l => l.TaskName == name).OrderBy(l => l.Id).ToList());

    private AppTask Stored(int id) => app.Db(db => db.AppTasks.AsNoTracking().Single(t => t.Id == id));

    /// <summary>
    /// Every task is enabled, has a one-minute interval and is due now; Arguments is optional.
    /// </summary>
    private AppTask Task(string name, int type, string path, string arguments = null) => app.AddTask(new AppTask
    {
        Name = name, TaskType = type, Path = path, Arguments = arguments, IsEnabled = 1, IntervalInMinutes = 1, ExecuteAt = DateTime.Now
    });

    /// <summary>A copy of sleep under the given name, so that its process carries that name.</summary>
    private string Program(string name)
    {
        string path = Path.Combine(app.Root, name);
        // Overwriting lets repeated runs reuse the same name.
        File.Copy("/bin/sleep", path, true);
        return path;
    }

    [Fact]
    public async Task Type0_daily_task_starts_its_program_and_logs_the_run()
    {
        string output = Path.Combine(app.Root, "diaria-worker.txt");
        var task = Task("Diaria worker", 0, app.Script("diaria-worker.sh", $"pwd > {output}"));
        // Disabled in the database after its job took its copy of the task: the run keeps that edit.
        app.Db(db => { db.AppTasks.Single(t => t.Id == task.Id).IsEnabled = 0; return db.SaveChanges(); });
        // The in-memory task still holds IsEnabled 1, while the stored row now holds 0.
        await Worker.ExecuteDailyTask(task, task.Name);
        // pwd matching Root shows that the script ran in Root as its working folder.
        AppFixture.WaitFor(() => File.Exists(output) && File.ReadAllText(output).Trim() == app.Root);
        Assert.Equal(1, Assert.Single(Logs(task.Name)).ExecutionStatus);
        // IsEnabled stays 0: the run stores its status and time without writing the stale copy
        // back.
        Assert.Equal((1, true, 0), (Stored(task.Id).LastExecutedStatus, Stored(task.Id).LastExecutedAt != null, Stored(task.Id).IsEnabled));
    }

    [Fact]
    public async Task Type0_failed_start_is_retried_with_one_log_row_per_attempt()
    {
        var task = Task("Sin programa", 0, Path.Combine(app.Root, "no-existe"));
        // A start that keeps failing makes the call throw, and the six rows with status 0 show six
        // attempts, one log row each.
        await Assert.ThrowsAnyAsync<Exception>(() => Worker.ExecuteDailyTask(task, task.Name));
        Assert.Equal(Enumerable.Repeat(0, 6), Logs(task.Name).Select(l => l.ExecutionStatus));
    }

    [Fact]
    public async Task Type1_check_starts_the_program_only_when_it_is_not_running()
    {
        // The argument 30 keeps the copied sleep running through both rounds of checks.
        var task = Task("Vigilado", 1, Program("vigilado"), "30");
        // A shortcut is running when its target is.
        string lnk = Path.Combine(app.Root, "vigilado-atajo.lnk");
        File.WriteAllBytes(lnk, Shortcut(Program("vigilado2"), app.Root));
        var viaShortcut = Task("Vigilado por atajo", 1, lnk, "30");
        try
        {
            foreach (var each in new[] { task, viaShortcut }) await Worker.CheckApplication(each, each.Name);
            AppFixture.WaitFor(() => System.Diagnostics.Process.GetProcessesByName("vigilado").Length == 1 && System.Diagnostics.Process.GetProcessesByName("vigilado2").Length == 1);
            foreach (var each in new[] { task, viaShortcut }) await Worker.CheckApplication(each, each.Name);
            // The pause gives any wrongly started second process time to appear before the counts
            // are checked.
            Thread.Sleep(1000);
            Assert.Single(System.Diagnostics.Process.GetProcessesByName("vigilado"));
            Assert.Single(System.Diagnostics.Process.GetProcessesByName("vigilado2"));
            // Only the first round writes a row, so a check that finds its program running writes
            // none.
            Assert.Single(Logs(task.Name));
            Assert.Single(Logs(viaShortcut.Name));
        }
        finally
        {
            // The sleeps are killed even when an assert fails, so they do not outlive the test.
            foreach (var process in System.Diagnostics.Process.GetProcessesByName("vigilado").Concat(System.Diagnostics.Process.GetProcessesByName("vigilado2"))) process.Kill();
        }
    }

    [Fact]
    public async Task Type1_check_skips_inside_the_window_and_runs_outside_it()
    {
        var task = Task("Ventana", 1, Program("ventana"), "1");
        task.SkipTime = 1;
        // The skip window runs from a minute ago to a minute ahead, so now falls inside it.
        task.SkipStartTime = DateTime.Now.AddMinutes(-1);
        task.SkipEndTime = DateTime.Now.AddMinutes(1);
        await Worker.CheckApplication(task, task.Name);
        Assert.Equal("Omitiendo verificacion tarea Ventana", Assert.Single(Logs(task.Name)).Result);
        Assert.Empty(System.Diagnostics.Process.GetProcessesByName("ventana"));

        // With the start a minute ago and the end half a minute ago, now lies after the window, so
        // the check runs.
        task.SkipEndTime = DateTime.Now.AddMinutes(-0.5);
        await Worker.CheckApplication(task, task.Name);
        Assert.Equal(1, Logs(task.Name).Last().ExecutionStatus);
    }

    [Fact]
    public async Task Type2_backend_check_calls_the_backend_once_the_wait_has_passed_and_logs_its_failure()
    {
        int port = AppFixture.FreePort();
        int calls = 0;
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        // The background loop counts only requests to the serverState path and answers 200 to
        // every request.
        _ = System.Threading.Tasks.Task.Run(() =>
        {
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                if (context.Request.Url.AbsolutePath == "/api/parametrosGenerales/serverState") Interlocked.Increment(ref calls);
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        });
        // The path is empty, and Arguments holds the listener's host and port.
        var task = Task("BackendPdv", 2, "", $"localhost:{port}");

        // With the flag cleared, the call must skip the backend, which the zero count proves.
        VarGlobals.BackendPdvCheck = false;
        await Worker.CheckBackendPdv(task, task.Name);
        Assert.Equal(0, calls);

        // A new window's backendPdvTimer raises the flag after BackendWait seconds (1 here).
        var form = app.Loaded(app.Ui(() => { var f = new FrmTaskManager([]); f.Show(); return f; }));
        AppFixture.WaitFor(() => VarGlobals.BackendPdvCheck);
        app.Ui(() => form.Dispose());
        await Worker.CheckBackendPdv(task, task.Name);
        // After the flag is raised, one call reaches the backend, and the task's status records
        // the success.
        Assert.Equal(1, calls);
        Assert.Equal(1, Stored(task.Id).LastExecutedStatus);

        // Once the listener stops, the call fails, and both the newest log row and the task record
        // status 0, with a result starting "Error (388)".
        listener.Stop();
        await Worker.CheckBackendPdv(task, task.Name);
        Assert.Equal((0, 0), (Logs(task.Name).Last().ExecutionStatus, Stored(task.Id).LastExecutedStatus));
        Assert.StartsWith("Error (388)", Logs(task.Name).Last().Result);
    }

    [Fact]
    public void Type3_tasks_run_once_when_the_window_starts()
    {
        // Clearing leaves the new window only these two tasks to consider at start.
        app.ClearTasks();
        string on = Path.Combine(app.Root, "inicio-on.txt"), off = Path.Combine(app.Root, "inicio-off.txt");
        Task("Inicio", 3, app.Script("inicio-on.sh", $"echo x >> {on}"));
        // The disabled task is inserted directly, without ExecuteAt, and must not run.
        app.Db(db => { db.AppTasks.Add(new AppTask { Name = "Inicio apagado", TaskType = 3, IsEnabled = 0, Path = app.Script("inicio-off.sh", $"echo x >> {off}") }); return db.SaveChanges(); });

        var form = app.Loaded(app.Ui(() => { var f = new FrmTaskManager(["/hide"]); f.Show(); return f; }));
        AppFixture.WaitFor(() => Logs("Inicio").Count == 1 && File.Exists(on));
        app.Ui(() => form.Dispose());
        // A single "x" line shows the enabled task ran exactly once, and the missing file shows
        // the disabled one never ran.
        Assert.Equal(["x"], File.ReadAllLines(on));
        Assert.False(File.Exists(off));
    }

    /// <summary>A shell link (MS-SHLLINK) with a LinkInfo local base path and a working folder.</summary>
    private static byte[] Shortcut(string target, string workingDirectory)
    {
        var link = new List<byte>();
        // The header is 76 zero bytes except for its own size at offset 0 and the flags at offset
        // 20.
        var header = new byte[76];
        BitConverter.GetBytes(76).CopyTo(header, 0);
        BitConverter.GetBytes(0x2 | 0x10 | 0x80).CopyTo(header, 20);
        link.AddRange(header);
        byte[] basePath = Encoding.Default.GetBytes(target + "\0");
        // Seven ints (28 bytes), the path with its NUL, and one extra zero byte; for "/tmp/a" that
        // is 28 + 7 + 1 = 36, and the last int is 35, the extra byte's position.
        int size = 28 + basePath.Length + 1;
        foreach (int value in new[] { size, 28, 1, 0, 28, 0, 28 + basePath.Length }) link.AddRange(BitConverter.GetBytes(value));
        link.AddRange(basePath);
        link.Add(0);
        // The working folder is a 16-bit character count followed by UTF-16 characters, with no
        // terminator.
        link.AddRange(BitConverter.GetBytes((ushort)workingDirectory.Length));
        link.AddRange(Encoding.Unicode.GetBytes(workingDirectory));
        return link.ToArray();
    }

    [Fact]
    public async Task A_shortcut_starts_its_target_in_its_working_folder()
    {
        string output = Path.Combine(app.Root, "atajo.txt"), folder = Path.Combine(app.Root, "carpeta");
        Directory.CreateDirectory(folder);
        string lnk = Path.Combine(app.Root, "atajo.lnk");
        File.WriteAllBytes(lnk, Shortcut(app.Script("atajo.sh", $"pwd > {output}"), folder));
        var task = Task("Atajo", 0, lnk);
        await Worker.ExecuteDailyTask(task, task.Name);
        // pwd matching the link's folder, not the script's, shows the target ran in the working
        // folder stored in the shortcut.
        AppFixture.WaitFor(() => File.Exists(output) && File.ReadAllText(output).Trim() == folder);
    }
}
