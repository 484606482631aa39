/*
 * Records that a process type is set up on a given machine. ProcessBLO.Register keeps one such row
 * per machine and type, Start hangs Process rows off it, and IsEnabled is what
 * ProcessBLO.IsEnabled reports.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Configuration;
using System.Linq.Expressions;
using System.Xml.Serialization;
using Welnevel.Model.Core.Infrastructure;
using Welnevel.Model.Core.Infrastructure.API;

namespace Welnevel.ProcessRegistry.Model.Entities
{
  public class ProcessRegistration : BaseEntity, ILightDeletableEntity
  {
    public DateTime Created { get; set; }
    public DateTime? Edited { get; set; }
    public bool IsDeleted { get; set; }

    public string FileName { get; set; }
    public string Machine { get; set; }
    
    public bool IsEnabled { get; set; }

    public int ProcessTypeId { get; set; }
    public virtual ProcessType ProcessType { get; set; }

    public override string ToString()
    {
      return string.Format("[{0}]: Id={1}, ProcessTypeId={2}", this.GetType().Name, this.Id, this.ProcessTypeId);
    }
  }

  public class ProcessRegistrationMapper : IEntityMapper
  {
    public void Map(DbModelBuilder modelBuilder)
    {
      // RowVersion is the optimistic concurrency token, so saving over a stale copy fails.
      modelBuilder.Entity<ProcessRegistration>().Property(x => x.RowVersion).IsRowVersion();
    }
  }
}
