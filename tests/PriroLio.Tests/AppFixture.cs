using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PriroLio.Data;
using PriroLio.Models;

namespace PriroLio.Tests;

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }

/// <summary>
/// The program as Main joins it, on a temporary data folder and a free port: the logger and its log
/// box on a UI thread, the web host, and the form taken from the host's container.
/// </summary>
public sealed class AppFixture : IDisposable
{
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "prirolio-" + Guid.NewGuid().ToString("N"));
    public int Port { get; } = FreePort();
    public IWebHost Host { get; }
    public HttpClient Http { get; }
    private Control _ui;
    private FrmTaskManager _form;

    public AppFixture()
    {
        VarGlobals.DataDirectory = Path.Combine(Root, "data");
        VarGlobals.LogDirectory = Path.Combine(Root, "logs");
        Environment.SetEnvironmentVariable("TASKSCHEDULER_DIR", Path.Combine(Root, "scheduler"));
        var ready = new ManualResetEventSlim();
        var thread = new Thread(() =>
        {
            _ui = new Control();
            _ = _ui.Handle;
            Program.CreateLogger();
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();

        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Kestrel:Endpoints:Http:Url"] = $"http://localhost:{Port}",
            ["BackendWait"] = "1"
        }).Build();
        Host = Program.BuildHost([], config);
        Host.Start();
        Http = new HttpClient { BaseAddress = new Uri($"http://localhost:{Port}/") };
    }

    /// <summary>The program's form, made and shown on the UI thread as Main does.</summary>
    public FrmTaskManager Form => _form ??= Loaded(Ui(() =>
    {
        var form = Host.Services.GetRequiredService<FrmTaskManager>();
        form.SetRichTextBox(Program._richTextBox);
        return ShowAsMain(form);
    }));

    /// <summary>Joins the form as Main joins it and shows it as Application.Run does: shown, then activated.</summary>
    public static FrmTaskManager ShowAsMain(FrmTaskManager form)
    {
        Program.KeepDesignerStacking(form);
        Program.KeepWindowState(form);
        form.Show();
        form.Activate();
        return form;
    }

    /// <summary>Waits for the end of the form's Load (its reload of the service, its switches).</summary>
    public FrmTaskManager Loaded(FrmTaskManager form)
    {
        var statusTimer = (System.Windows.Forms.Timer)typeof(FrmTaskManager).GetField("statusTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
        WaitFor(() => Ui(() => statusTimer.Enabled));
        return form;
    }

    /// <summary>Whether the service lists a recurring job of that name; false while it cannot answer.</summary>
    public bool HasJob(string name)
    {
        try { return Http.GetStringAsync("api/jobs").Result.Contains($"\"Id\":\"{name}\""); }
        catch (AggregateException) { return false; }
    }

    public T Ui<T>(Func<T> func) => (T)_ui.Invoke(func);

    public void Ui(Action action) => _ui.Invoke(action);

    public T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

    /// <summary>Shows the button's tab, as a user would, and clicks the button.</summary>
    public void Click(Form form, string button) => Ui(() =>
    {
        var control = Find<Button>(form, button);
        if (control.Parent is TabPage page) ((TabControl)page.Parent).SelectedTab = page;
        control.PerformClick();
    });

    /// <summary>Reads the tasks again ("Leer Datos") and selects the row of the named task.</summary>
    public void Select(Form form, string name)
    {
        Click(form, "loadButton");
        int id = Db(db => db.AppTasks.Single(t => t.Name == name).Id);
        WaitFor(() => Ui(() => Find<DataGridView>(form, "tasksDataGridView").Rows.Count) == Db(db => db.AppTasks.Count()));
        Ui(() =>
        {
            var grid = Find<DataGridView>(form, "tasksDataGridView");
            var row = grid.Rows.Cast<DataGridViewRow>().Single(r => (int)r.Cells["Id"].Value == id);
            grid.CurrentCell = null;
            row.Selected = true;
            grid.CurrentCell = row.Cells["Name"];
            // A mouse click on the cell ends in the grid's CellClick event.
            typeof(DataGridView).GetMethod("OnCellClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(grid, [new DataGridViewCellEventArgs(row.Cells["Name"].ColumnIndex, row.Index)]);
        });
        WaitFor(() => Ui(() => Find<Label>(form, "idLabel").Text) == id.ToString());
    }

    public T Db<T>(Func<AppDbContext, T> query)
    {
        using var scope = Host.Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<AppDbContext>());
    }

    public AppTask AddTask(AppTask task)
    {
        Db(db => { db.AppTasks.Add(task); return db.SaveChanges(); });
        return task;
    }

    public void ClearTasks() => Db(db => db.Database.ExecuteSqlRaw("DELETE FROM AppTasks; DELETE FROM TaskLogs;"));

    /// <summary>An executable shell script in the temporary folder; it runs the given body.</summary>
    public string Script(string name, string body)
    {
        string path = Path.Combine(Root, name);
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        Process("chmod", "+x " + path).WaitForExit();
        return path;
    }

    /// <summary>Runs the action with a recording xdg-open first on the PATH; returns what it was handed.</summary>
    public string[] Opened(Action action, int count)
    {
        string bin = Path.Combine(Root, "opener"), record = Path.Combine(bin, "opened.txt");
        Directory.CreateDirectory(bin);
        File.Delete(record);
        File.Copy(Script("xdg-open", $"echo \"$@\" >> {record}"), Path.Combine(bin, "xdg-open"), true);
        string path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            action();
            WaitFor(() => File.Exists(record) && File.ReadAllLines(record).Length == count);
            return File.ReadAllLines(record);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    public static System.Diagnostics.Process Process(string file, string args) =>
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file, args) { UseShellExecute = false });

    public static string Output(string file, string args)
    {
        var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    public static void WaitFor(Func<bool> condition, int seconds = 20)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("condition not met in " + seconds + " s");
            Thread.Sleep(200);
        }
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        // No window may ask the stopped service for its status (a message box would wait forever).
        Ui(() =>
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
            Application.ExitThread();
        });
        Hangfire.Logging.LogProvider.SetCurrentLogProvider(null);
        Host.StopAsync().GetAwaiter().GetResult();
        Host.Dispose();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
