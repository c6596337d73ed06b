/*
 * Tests DatabaseService.Initialize and AppCfgService against real SQLite files. A new context is
 * opened for each step, so every assertion reads what was written to disk.
 */
using Microsoft.EntityFrameworkCore;
using PriroLio.Data;
using PriroLio.Models;
using PriroLio.Services;

namespace PriroLio.Tests;

public class DataLayerTests
{
    private static AppDbContext NewContext(string file) =>
        new(new DbContextOptionsBuilder<AppDbContext>().UseSqlite($"Data Source={file}").Options);

    /// <summary>
    /// A path under a new folder that does not exist yet, so each test starts with no database and
    /// Initialize must create the data directory itself.
    /// </summary>
    private static string TempDb() => Path.Combine(Path.GetTempPath(), "prirolio-" + Guid.NewGuid().ToString("N"), "data", "sierratask.db");

    [Fact]
    public void Initialize_creates_folder_and_three_tables_and_leaves_an_existing_database_alone()
    {
        string file = TempDb();
        using (var db = NewContext(file))
        {
            new DatabaseService(db).Initialize();
            db.AppTasks.Add(new AppTask { Name = "Backup", Path = "/bin/true", IsEnabled = 0 });
            db.SaveChanges();
        }

        using (var db = NewContext(file))
        {
            new DatabaseService(db).Initialize();
            var tables = db.Database.GetDbConnection();
            tables.Open();
            using var command = tables.CreateCommand();
            // Lists the user tables from sqlite_master, skipping SQLite's internal sqlite_ tables,
            // joined by commas.
            command.CommandText = "SELECT group_concat(name) FROM (SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%' ORDER BY name)";
            Assert.Equal("AppCfgs,AppTasks,TaskLogs", command.ExecuteScalar());
            var task = Assert.Single(db.AppTasks.ToList());
            // An unticked task stays disabled although the column's default is 1.
            Assert.Equal(0, task.IsEnabled);
        }
    }

    [Fact]
    public async Task AppCfg_table_is_found_only_after_Initialize_and_the_port_row_is_inserted_then_updated()
    {
        string file = TempDb();
        // The folder exists but Initialize is not run, so opening the file gives a database with
        // no tables.
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        using (var db = NewContext(file))
        {
            Assert.False(await new AppCfgService(db).GetAppCfgTableAsync());
        }

        using (var db = NewContext(file))
        {
            new DatabaseService(db).Initialize();
            var service = new AppCfgService(db);
            Assert.True(await service.GetAppCfgTableAsync());
            Assert.True(await service.SaveRunningHttpPort(new AppCfg { HttpPort = 10200 }));
        }

        using (var db = NewContext(file))
        {
            var service = new AppCfgService(db);
            var cfg = await service.GetAppCfgAsync();
            // The first save left BdPdvInterval at 0, so the column default of 1 was stored.
            Assert.Equal(1, cfg.BdPdvInterval);
            cfg.HttpPort = 10300;
            Assert.True(await service.SaveRunningHttpPort(cfg));
        }

        using (var db = NewContext(file))
        {
            // One row after two saves shows that the second save updated the row instead of adding
            // another.
            var row = Assert.Single(db.AppCfgs.ToList());
            Assert.Equal(10300, row.HttpPort);
        }
    }
}
