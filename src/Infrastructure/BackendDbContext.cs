using Microsoft.EntityFrameworkCore;
using LANBERO.Domain.Entities;

namespace LANBERO.Infrastructure;

/// <summary>
/// The back end's database: the outbox table, sized as the claim SQL declares its columns.
/// </summary>
public class BackendDbContext(DbContextOptions<BackendDbContext> options) : DbContext(options)
{
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<IntegrationOutBox>(entity =>
        {
            entity.ToTable("OutBoxIntegrationEvents");
            entity.Property(e => e.EventName).HasMaxLength(200);
            entity.Property(e => e.Data).HasMaxLength(500);
        });
    }
}
