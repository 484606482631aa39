/*
 * Builds the EF model from mapper classes. It takes the entity types of the derived context's
 * public DbSet properties and finds their assemblies. It then runs Map on each concrete
 * IEntityMapper in those assemblies before the base model building.
 */
using System;
using System.Data.Entity;
using System.Linq;
using Welnevel.Model.Core.Infrastructure.API;

namespace Welnevel.Model.Core.DataContext.EF
{
    /// <summary>
    /// Entity Framework context that builds its model from every IEntityMapper found in the
    /// assemblies of its entities.
    /// </summary>
    public abstract class BaseDbContext : DbContext
    {
        protected BaseDbContext(string nameOrConnectionString) : base(nameOrConnectionString) { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Only public properties typed exactly DbSet<T> count; each assembly is scanned once,
            // even when it holds several entities.
            var assemblies = this.GetType().GetProperties()
                .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
                .Select(p => p.PropertyType.GetGenericArguments()[0].Assembly)
                .Distinct();

            // Each mapper is created with Activator.CreateInstance, so it needs a public
            // parameterless constructor.
            foreach (var mapperType in assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(IEntityMapper).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
            {
                ((IEntityMapper)Activator.CreateInstance(mapperType)).Map(modelBuilder);
            }

            base.OnModelCreating(modelBuilder);
        }//OnModelCreating
    }//BaseDbContext
}//ns
