/*
 * Reads and saves application configuration through an Entity Framework context, and checks via
 * the raw connection whether an AppCfgs table exists in SQLite.
 */
using Microsoft.EntityFrameworkCore;
using PriroLio.Data;
using PriroLio.Models;

namespace PriroLio.Services
{
    public class AppCfgService(AppDbContext context)
    {
        private readonly AppDbContext _context = context;

        public async Task<AppCfg?> GetAppCfgAsync()
        {
            // Takes the first row in whatever order the provider returns it, and gives null when
            // the table is empty.
            return await _context.AppCfgs.FirstOrDefaultAsync();
        }

        public async Task<bool> GetAppCfgTableAsync()
        {
            var connection = _context.Database.GetDbConnection();
            await connection.OpenAsync();

            using var command = connection.CreateCommand();
            command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='AppCfgs';";
            var result = (long?)await command.ExecuteScalarAsync();

            return result > 0;
        }

        public async Task<bool> SaveRunningHttpPort(AppCfg cfg)
        {
            try
            {
                // Update marks every column as modified; any exception from the save is swallowed
                // and reported as false.
                _context.AppCfgs.Update(cfg);
                await _context.SaveChangesAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
