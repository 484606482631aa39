/*
 * Defines the stored value of a process parameter for one ProcessRegistration, with its binary
 * content split into a separate entity. ProcessParameterValueMapper maps both classes onto the
 * single ProcessParameterValues table through a required one-to-one link. Value holds the text
 * form, while the byte array sits in the BlobValue column and can be loaded apart from the row's
 * other columns.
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
  public class ProcessParameterValue : BaseEntity, IRecordBaseEntity
  {
    public DateTime Created { get; set; }
    public DateTime? Edited { get; set; }
    public string Value { get; set; }
    public Boolean HasBlobValue { get; set; }

    
    public int ProcessParameterId { get; set; }
    public virtual ProcessParameter ProcessParameter { get; set; }

    public int ProcessRegistrationId { get; set; }
    public virtual ProcessRegistration ProcessRegistration { get; set; }
   
    public virtual ProcessParameterValueBlob Blob { get; set; }

    
    /// <summary>
    /// Prints only scalar columns and does not touch Blob, so formatting a value never reads its
    /// bytes.
    /// </summary>
    public override string ToString()
    {
      return string.Format("[{0}]: Id={1}, ProcessParameterId={2}, HasBlobValue={3}, Value={4}", this.GetType().Name, this.Id, this.ProcessParameterId, this.HasBlobValue, this.Value);
    }
  }
  
  public class ProcessParameterValueBlob : SplitBaseEntity
  {
    public byte[] Value { get; set; }
  }

  public class ProcessParameterValueMapper : IEntityMapper
  {
    public void Map(DbModelBuilder modelBuilder)
    {

      // WithRequiredPrincipal makes ProcessParameterValue the principal so the blob shares its Id;
      // together with the same ToTable name below this is Entity Framework table splitting.
      modelBuilder.Entity<ProcessParameterValue>().HasRequired(c => c.Blob).WithRequiredPrincipal();
      modelBuilder.Entity<ProcessParameterValue>().HasKey(pk => pk.Id).ToTable("ProcessParameterValues");
      modelBuilder.Entity<ProcessParameterValue>().Property(x => x.RowVersion).IsRowVersion();

      // The bytes are stored as BlobValue to keep them apart from the text Value column in the
      // shared table.
      modelBuilder.Entity<ProcessParameterValueBlob>().Property(x => x.Value).HasColumnName("BlobValue");
      modelBuilder.Entity<ProcessParameterValueBlob>().HasKey(pk => pk.Id).ToTable("ProcessParameterValues");
      modelBuilder.Entity<ProcessParameterValue>().Property(x => x.RowVersion).IsRowVersion();
    }
  }
}
