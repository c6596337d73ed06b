/*
 * Entity Framework Core migration that adds Client, ClientName and Site columns to the AppCfgs
 * table; Down drops the same three columns. The Migration attribute's ID places it among the other
 * migrations by its timestamp prefix. BuildTargetModel records the model of the AppCfg, AppTask
 * and TaskLog entities as it stands after this migration, which Entity Framework uses as the
 * target model when it works with this migration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PriroLio.Data;
using System;

#nullable disable

namespace PriroLio.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20241118000000_AddClientSiteColumnsToAppCfgs")]
    public class AddClientSiteColumnsToAppCfgs : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable with a default of 0, so existing rows get 0 and adding a NOT NULL
            // column succeeds on a populated table.
            migrationBuilder.AddColumn<int>(
                name: "Client",
                table: "AppCfgs",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // Nullable with no default, so existing rows get NULL; the 200-character limit matches
            // the model below.
            migrationBuilder.AddColumn<string>(
                name: "ClientName",
                table: "AppCfgs",
                type: "TEXT",
                maxLength: 200,
                nullable: true);

            // Same rule as Client: existing rows receive 0.
            migrationBuilder.AddColumn<int>(
                name: "Site",
                table: "AppCfgs",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops the columns and any client, site or client-name values stored in
            // them.
            migrationBuilder.DropColumn(
                name: "Client",
                table: "AppCfgs");

            migrationBuilder.DropColumn(
                name: "ClientName",
                table: "AppCfgs");

            migrationBuilder.DropColumn(
                name: "Site",
                table: "AppCfgs");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Records the Entity Framework Core version the snapshot was built with.
            modelBuilder.HasAnnotation("ProductVersion", "8.0.8");

            // The AppCfg snapshot already includes the three new columns: Client, ClientName and
            // Site.
            modelBuilder.Entity("PriroLio.Models.AppCfg", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<string>("BdPdvInstance")
                    .HasMaxLength(1000)
                    .HasColumnType("TEXT");

                // With ValueGeneratedOnAdd and a default value, EF omits the column on insert when
                // the property holds its CLR default, so the database default applies: an entity
                // with BdPdvInterval = 0 is stored as 1.
                b.Property<int>("BdPdvInterval")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(1);

                b.Property<int>("CheckBdPdv")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(0);

                b.Property<int>("CheckSiePdv")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(0);

                b.Property<int>("Client")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(0);

                b.Property<string>("ClientName")
                    .HasMaxLength(200)
                    .HasColumnType("TEXT");

                // A new row whose HttpPort is left at 0 is stored with port 10200, by the same
                // default rule.
                b.Property<int>("HttpPort")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(10200);

                // License holds at most six characters.
                b.Property<string>("License")
                    .HasMaxLength(6)
                    .HasColumnType("TEXT");

                b.Property<int>("Site")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(0);

                b.HasKey("Id");

                // A named index on Id in addition to the primary key; HasName is obsolete, which
                // is why warnings 612 and 618 are suppressed around this method.
                b.HasIndex("Id").HasName("IX_AppCfg_Id");

                b.ToTable("AppCfgs");
            });

            modelBuilder.Entity("PriroLio.Models.AppTask", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<string>("Arguments")
                    .HasMaxLength(1000)
                    .HasColumnType("TEXT");

                // CURRENT_TIMESTAMP is evaluated by the database at insert time, so the
                // application clock does not set CreatedAt.
                b.Property<DateTime>("CreatedAt")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("CURRENT_TIMESTAMP");

                // Nullable, so a task may have no scheduled execution time.
                b.Property<DateTime?>("ExecuteAt")
                    .HasColumnType("datetime");

                b.Property<int>("IntervalInMinutes")
                    .HasColumnType("INTEGER");

                b.Property<int>("IsEnabled")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(1);

                b.Property<DateTime?>("LastExecutedAt")
                    .HasColumnType("datetime");

                b.Property<int>("LastExecutedStatus")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(0);

                b.Property<string>("Name")
                    .HasMaxLength(100)
                    .HasColumnType("TEXT");

                b.Property<string>("Path")
                    .HasMaxLength(255)
                    .HasColumnType("TEXT");

                // A new task left at 0 gets a range of 5 minutes from the database default.
                b.Property<int>("PdvMinutesRange")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(5);

                b.Property<DateTime?>("SkipEndTime")
                    .HasColumnType("datetime");

                // SkipStartTime and SkipEndTime are nullable, unlike the integer SkipTime, which
                // defaults to 0.
                b.Property<DateTime?>("SkipStartTime")
                    .HasColumnType("datetime");

                b.Property<int>("SkipTime")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(0);

                b.Property<int>("TaskType")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(0);

                b.Property<int>("UseBdPdvTime")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(0);

                b.HasKey("Id");

                b.HasIndex("Id").HasName("IX_AppTask_Id");

                // AppTask maps to the plural table AppTasks, like the other two entities.
                b.ToTable("AppTasks");
            });

            modelBuilder.Entity("PriroLio.Models.TaskLog", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER");

                b.Property<int>("ExecutionStatus")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(0);

                // Like CreatedAt, the execution time defaults to the database's current timestamp
                // when it is not supplied.
                b.Property<DateTime>("ExecutionTime")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("datetime")
                    .HasDefaultValueSql("CURRENT_TIMESTAMP");

                b.Property<string>("Result")
                    .HasMaxLength(1000)
                    .HasColumnType("TEXT");

                // TaskId is a plain integer column; this snapshot declares no foreign key to
                // AppTasks.
                b.Property<int>("TaskId")
                    .HasColumnType("INTEGER");

                // The only string property marked required in this snapshot, so inserting a log
                // row without a task name fails.
                b.Property<string>("TaskName")
                    .IsRequired()
                    .HasMaxLength(100)
                    .HasColumnType("TEXT");

                b.Property<int>("TaskType")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("INTEGER")
                    .HasDefaultValue(0);

                b.HasKey("Id");

                b.HasIndex("Id").HasName("IX_TaskLog_Id");

                b.ToTable("TaskLogs");
            });
#pragma warning restore 612, 618
        }
    }
}
