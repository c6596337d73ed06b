/*
 * Maps AppCfg, AppTask and TaskLog to the tables AppCfgs, AppTasks and TaskLogs. Each table gets
 * an index on Id, column lengths, datetime column types and database defaults.
 * DatabaseService.Initialize builds the schema from this model through EnsureCreated, so these
 * settings are what a new database file gets.
 */
using Microsoft.EntityFrameworkCore;
using PriroLio.Models;

namespace PriroLio.Data
{
    /// <summary>
    /// SQLite store of data/sierratask.db; tables, defaults, lengths and indexes follow the migration's
    /// target model. IsEnabled and PdvMinutesRange are always written, so that an unticked task
    /// (0) is not saved with the column default.
    /// </summary>
    public class AppDbContext(DbContextOptions<AppDbContext> options) : DbContext(options)
    {
        public DbSet<AppCfg> AppCfgs { get; set; }
        public DbSet<AppTask> AppTasks { get; set; }
        public DbSet<TaskLog> TaskLogs { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AppCfg>(b =>
            {
                b.ToTable("AppCfgs");
                b.HasIndex(e => e.Id).HasName("IX_AppCfg_Id");
                b.Property(e => e.BdPdvInstance).HasMaxLength(1000);
                // With HasDefaultValue, EF Core leaves an int that still holds 0 out of the
                // INSERT, and the column default is stored instead. An AppCfg saved with
                // BdPdvInterval unset reads back 1, and one saved with HttpPort 0 gets 10200.
                b.Property(e => e.BdPdvInterval).HasDefaultValue(1);
                // A default of 0 is the same as the CLR default, so these columns hold 0 whether
                // EF Core sends the value or leaves it out.
                b.Property(e => e.CheckBdPdv).HasDefaultValue(0);
                b.Property(e => e.CheckSiePdv).HasDefaultValue(0);
                b.Property(e => e.HttpPort).HasDefaultValue(10200);
                b.Property(e => e.License).HasMaxLength(6);
            });

            modelBuilder.Entity<AppTask>(b =>
            {
                b.ToTable("AppTasks");
                b.HasIndex(e => e.Id).HasName("IX_AppTask_Id");
                b.Property(e => e.Arguments).HasMaxLength(1000);
                // CURRENT_TIMESTAMP is SQLite's current UTC time; the database fills it in only
                // when CreatedAt is still default(DateTime) at insert.
                b.Property(e => e.CreatedAt).HasColumnType("datetime").HasDefaultValueSql("CURRENT_TIMESTAMP");
                b.Property(e => e.ExecuteAt).HasColumnType("datetime");
                b.Property(e => e.IsEnabled).HasDefaultValue(1).ValueGeneratedNever();
                b.Property(e => e.LastExecutedAt).HasColumnType("datetime");
                b.Property(e => e.LastExecutedStatus).HasDefaultValue(0);
                b.Property(e => e.Name).HasMaxLength(100);
                b.Property(e => e.Path).HasMaxLength(255);
                // ValueGeneratedNever makes EF Core always send the value, so the default of 5
                // reaches only rows inserted by SQL that leaves the column out.
                b.Property(e => e.PdvMinutesRange).HasDefaultValue(5).ValueGeneratedNever();
                b.Property(e => e.SkipEndTime).HasColumnType("datetime");
                b.Property(e => e.SkipStartTime).HasColumnType("datetime");
                b.Property(e => e.SkipTime).HasDefaultValue(0);
                b.Property(e => e.TaskType).HasDefaultValue(0);
                b.Property(e => e.UseBdPdvTime).HasDefaultValue(0);
            });

            modelBuilder.Entity<TaskLog>(b =>
            {
                b.ToTable("TaskLogs");
                b.HasIndex(e => e.Id).HasName("IX_TaskLog_Id");
                b.Property(e => e.ExecutionStatus).HasDefaultValue(0);
                b.Property(e => e.ExecutionTime).HasColumnType("datetime").HasDefaultValueSql("CURRENT_TIMESTAMP");
                b.Property(e => e.Result).HasMaxLength(1000);
                // SQLite does not enforce declared lengths, and EF Core does not check them on
                // save, so a longer TaskName is stored whole; IsRequired makes the column NOT
                // NULL.
                b.Property(e => e.TaskName).IsRequired().HasMaxLength(100);
                b.Property(e => e.TaskType).HasDefaultValue(0);
            });
        }
    }
}
