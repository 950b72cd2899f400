using GALREVAN.BaseService.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.BaseService.DB;

/// <summary>
/// The module's tables. The host picks the database provider through the options.
/// </summary>
public class BaseServiceDbContext : DbContext
{
    public BaseServiceDbContext(DbContextOptions<BaseServiceDbContext> options) : base(options)
    {
    }

    public DbSet<ResContactEntity> Contacts { get; set; } = null!;
    public DbSet<ResPartnerEntity> ResPartners { get; set; } = null!;
    public DbSet<ResPartnerMapUserEntity> ResPartnerMapUserEntities { get; set; } = null!;
}
