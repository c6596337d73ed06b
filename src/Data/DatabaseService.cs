using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace PriroLio.Data
{
    public class DatabaseService(AppDbContext context)
    {
        private readonly AppDbContext _context = context;

        /// <summary>
        /// Creates the data folder and the schema when they are missing; an existing database is left
        /// as it is.
        /// </summary>
        public void Initialize()
        {
            var builder = new SqliteConnectionStringBuilder(_context.Database.GetDbConnection().ConnectionString);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(builder.DataSource)));
            _context.Database.EnsureCreated();
        }
    }
}
