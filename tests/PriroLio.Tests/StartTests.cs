/*
 * Copies the built program into a new temp folder and gives it a free port in appsettings.json. It
 * then starts the program under mono with /normal as its own process. The test polls the Hangfire
 * dashboard until it answers, then opens the SQLite file the program made under the temp root and
 * checks that it holds one config row and no tasks or logs. Next it finds the program's new window
 * by title with xdotool and clicks until the process exits, then checks the exit code and the last
 * log line. The finally block kills a process still running and deletes the whole temp root.
 */
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using PriroLio.Data;

namespace PriroLio.Tests;

/// <summary>The program as the README starts it: its own process, window, port and data folder.</summary>
public class StartTests
{
    /// <summary>
    /// Each xdotool output line is one window id, and blank lines are dropped.
    /// </summary>
    private static string[] Windows() => AppFixture.Output("xdotool", "search --name \"Administrador de Tareas\"").Split(['\n'], StringSplitOptions.RemoveEmptyEntries);

    [Fact]
    public void Start_creates_the_database_serves_the_port_and_Cerrar_Aplicacion_exits_with_0()
    {
        // The build output is reached by climbing five folders from the test's base directory;
        // every file below it, subfolders included, is copied.
        string source = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src/bin/Debug/net48"));
        // The GUID keeps each run's root apart, and the asserts look for data and logs beside bin
        // under this root.
        string root = Path.Combine(Path.GetTempPath(), "prirolio-start-" + Guid.NewGuid().ToString("N")), bin = Path.Combine(root, "bin");
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            // Cutting the source path and its separator keeps the relative layout, so
            // source/x64/a.dll lands at bin/x64/a.dll.
            string target = Path.Combine(bin, file.Substring(source.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        int port = AppFixture.FreePort();
        File.WriteAllText(Path.Combine(bin, "appsettings.json"), $"{{\"Kestrel\":{{\"Endpoints\":{{\"Http\":{{\"Url\":\"http://localhost:{port}\"}}}}}},\"BackendWait\":\"300\"}}");
        // Windows with the same title that are already open are recorded, so that only the one
        // this process opens gets clicked.
        var before = Windows();

        using var process = Process.Start(new ProcessStartInfo("mono", "PriroLio.exe /normal") { WorkingDirectory = bin, UseShellExecute = false });
        try
        {
            using var http = new HttpClient();
            // Connection errors count as "not ready yet", and the polling stops after 90 seconds.
            AppFixture.WaitFor(() => { try { return http.GetAsync($"http://localhost:{port}/hangfire").Result.IsSuccessStatusCode; } catch { return false; } }, 90);
            using (var db = new AppDbContext(new DbContextOptionsBuilder<AppDbContext>().UseSqlite($"Data Source={root}/data/sierratask.db").Options))
            {
                Assert.Equal(port, Assert.Single(db.AppCfgs.ToList()).HttpPort);
                Assert.Equal((0, 0), (db.AppTasks.Count(), db.TaskLogs.Count()));
            }

            AppFixture.WaitFor(() => Windows().Except(before).Any());
            // The "Servicio" tab, then its "Cerrar Aplicacion" button; again while the window is being
            // placed or made anew (the /normal switch recreates it).
            for (int i = 0; i < 6 && !process.WaitForExit(i == 0 ? 2000 : 15000); i++)
            {
                // The last new window is taken, because /normal can replace the first one with a
                // fresh window.
                string window = Windows().Except(before).Last();
                AppFixture.Output("xdotool", $"windowactivate --sync {window}");
                AppFixture.Output("xdotool", $"mousemove --window {window} 103 26 click 1");
                // The tab needs a moment to show its page before the button on it can be hit.
                Thread.Sleep(1000);
                AppFixture.Output("xdotool", $"mousemove --window {window} 862 413 click 1");
            }
            Assert.True(process.WaitForExit(60000));
            Assert.Equal(0, process.ExitCode);
            string log = Directory.GetFiles(Path.Combine(root, "logs")).Single();
            // Blank trailing lines are skipped, so the check reads the last written entry.
            Assert.Contains("Finalizando", File.ReadAllLines(log).Last(l => l.Length > 0));
        }
        finally
        {
            if (!process.HasExited) process.Kill();
            Directory.Delete(root, true);
        }
    }
}
