/*
 * Defines a named kind of process that can form two trees over itself: an optional parent type
 * with its Childs, and an optional host type with the types it hosts in Hosts. ProcessTypeMapper
 * wires both self-references and the row-version token, and ProcessBLO.Register looks types up by
 * Name, ignoring case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Configuration;
using System.Linq.Expressions;
using System.Xml.Serialization;
using Welnevel.Model.Core.Infrastructure;
using Welnevel.Model.Core.Infrastructure.API;
using Welnevel.ProcessRegistry.Model.Enums;
using Welnevel.ProcessRegistry.Model.Repositories;

namespace Welnevel.ProcessRegistry.Model.Entities
{
  public class ProcessType : BaseEntity, ILightDeletableEntity
  {
    public DateTime Created { get; set; }
    public DateTime? Edited { get; set; }
    public bool IsDeleted { get; set; }

    public int? ParentProcessTypeId { get; set; }
    public virtual ProcessType ParentProcessType { get; set; }

    public int? HostProcessTypeId { get; set; }
    public virtual ProcessType HostProcessType { get; set; }

    public string Name { get; set; }
    public string Description { get; set; }
    
    public virtual IList<ProcessType> Childs { get; set; }
    /// <summary>
    /// Holds the types whose HostProcessType is this one, not this type's own hosts.
    /// </summary>
    public virtual IList<ProcessType> Hosts { get; set; }
    public virtual IList<ProcessParameter> ProcessParameterTypes { get; set; }


    public override string ToString()
    {
      return string.Format("[{0}]: Id={1}, Name={2}", this.GetType().Name, this.Id, this.Name);
    }

  }

  public class ProcessTypeMapper : IEntityMapper
  {
    public void Map(DbModelBuilder modelBuilder)
    {
      // Each optional foreign key is paired explicitly with its own inverse collection, since two
      // self-references on one type cannot be paired by convention alone.
      modelBuilder.Entity<ProcessType>().HasOptional(x => x.ParentProcessType).WithMany(x => x.Childs).HasForeignKey(x => x.ParentProcessTypeId);
      modelBuilder.Entity<ProcessType>().HasOptional(x => x.HostProcessType).WithMany(x => x.Hosts).HasForeignKey(x => x.HostProcessTypeId);
      modelBuilder.Entity<ProcessType>().Property(x => x.RowVersion).IsRowVersion();

    }

  }
}
