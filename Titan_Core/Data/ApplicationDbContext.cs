using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore;
using Titan_Core.Models.Master;
using Titan_Core.Helpers;

namespace Titan_Core.Data
{
    /// <summary>
    /// EF Core context over a SQLite file. EquipmentMaster's key, EquipmentId, does not match the
    /// Id or EquipmentMasterId naming convention, so OnModelCreating must declare it explicitly.
    /// </summary>
    public class ApplicationDbContext : DbContext
    {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options) { }

        // DbSets represent tables in the database
        public DbSet<EquipmentMaster> EquipmentMaster { get; set; }
        public DbSet<EquipmentUpdatedData> EquipmentUpdatedData { get; set; }
        public DbSet<EquipmentDataLog> EquipmentDataLog { get; set; }
        public DbSet<EquipmentErrorLog> EquipmentErrorLog { get; set; }
        public DbSet<EquipmentDailyData> EquipmentDailyData { get; set; }
        public DbSet<SECProductData> SECProductData { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Options passed through the constructor take precedence. The DbPathHelper file is
            // used only when no provider was configured.
            if (!optionsBuilder.IsConfigured)
            {
                var dbPath = DbPathHelper.GetDatabasePath();
                optionsBuilder.UseSqlite($"Data Source={dbPath}");
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // EquipmentMaster queries skip IsDeleted rows unless IgnoreQueryFilters is used. The
            // one-to-one link makes EquipmentUpdatedData.EquipmentId unique, so each equipment has
            // at most one updated-data row.
            base.OnModelCreating(modelBuilder);

            // Configure the primary key for the EquipmentMaster entity
            modelBuilder.Entity<EquipmentMaster>()
                .HasKey(e => e.EquipmentId);

            // Configure the primary key for EquipmentUpdatedData entity
            modelBuilder.Entity<EquipmentUpdatedData>()
                .HasKey(u => u.ID);

            // Configure the primary key for EquipmentDataLog entity
            modelBuilder.Entity<EquipmentDataLog>()
                .HasKey(u => u.ID);

            // Configure the primary key for EquipmentErrorLog entity
            modelBuilder.Entity<EquipmentErrorLog>()
                .HasKey(u => u.ID);

            // Configure the primary key for EquipmentDailyData entity
            modelBuilder.Entity<EquipmentDailyData>()
                .HasKey(u => u.ID);

            // Query filter to exclude deleted records
            modelBuilder.Entity<EquipmentMaster>()
                .HasQueryFilter(e => e.IsDeleted == false);

            // Set up one-to-one relationship between EquipmentMaster and EquipmentUpdatedData
            modelBuilder.Entity<EquipmentMaster>()
                .HasOne(e => e.UpdatedData)
                .WithOne(u => u.Equipment)
                .HasForeignKey<EquipmentUpdatedData>(u => u.EquipmentId);

            // Configure one-to-many relationship between EquipmentMaster and EquipmentDataLog
            modelBuilder.Entity<EquipmentMaster>()
                .HasMany(e => e.DataLogs)
                .WithOne(d => d.Equipment)
                .HasForeignKey(d => d.EquipmentId);

            // Configure one-to-many relationship between EquipmentMaster and EquipmentDailyData
            modelBuilder.Entity<EquipmentMaster>()
                .HasMany(e => e.DailyData)
                .WithOne(el => el.Equipment)
                .HasForeignKey(el => el.EquipmentId);

            // Configuration for SECProductData entity
            modelBuilder.Entity<SECProductData>()
                .HasKey(s => s.ID);

            // Configure relationship: SECProductData belongs to one EquipmentMaster
            modelBuilder.Entity<SECProductData>()
                .HasOne(s => s.Equipment)
                .WithMany(e => e.SECProducts)
                .HasForeignKey(s => s.EquipmentId);    
        }
    }

    /// <summary>
    /// Factory class for creating ApplicationDbContext instances during design time (e.g., migrations).
    /// </summary>
    public class ApplicationDbContextFactory : IDesignTimeDbContextFactory<ApplicationDbContext>
    {
        /// <summary>
        /// Creates an instance of ApplicationDbContext for design-time operations.
        /// </summary>
        /// <param name="args">Command line arguments (not used)</param>
        /// <returns>A configured ApplicationDbContext instance</returns>
        public ApplicationDbContext CreateDbContext(string[] args)
        {
            var optionsBuilder = new DbContextOptionsBuilder<ApplicationDbContext>();
            // Uses the same path as OnConfiguring so that migrations target the same database file
            // the application opens.
            var dbPath = DbPathHelper.GetDatabasePath();

            optionsBuilder.UseSqlite($"Data Source={dbPath}");

            // The options already carry a provider, so the OnConfiguring fallback is skipped.
            return new ApplicationDbContext(optionsBuilder.Options);
        }
    }
}
