using System;
using System.Linq;
using System.Linq.Expressions;
using Welnevel.Model.Core.Repositories;
using Welnevel.Model.Core.Stores.API;
using Welnevel.ProcessRegistry.Model.Entities;

namespace Welnevel.ProcessRegistry.Model.Repositories
{
    /// <summary>
    /// GenericRepository for entity ProcessParameter
    /// </summary>
    public class ProcessParameterRepository : GenericRepository<ProcessParameter>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="store">Persistent store as data source</param>
        public ProcessParameterRepository(IStoreAsync<ProcessParameter> store) : base(store) { }

        /// <summary>
        /// Validation before CREATE another ProcessParameter
        /// </summary>
        /// <param name="entity"></param>
        public override void ValidateCreate(ProcessParameter entity)
        {
            // Base validation runs first, so its errors come before the rules added here.
            base.ValidateCreate(entity);

            //MimeType must to have a value always when HasBlob = true
            if (entity.HasBlobValue && String.IsNullOrWhiteSpace(entity.ValueMimeType))
                this.ReportError(x => x.ValueMimeType, string.Format("Parametr {0} nemá pro BLOB data definován MIME typ!", entity.Name));

            // Parameter names are unique per process type, compared case-insensitively under the
            // current culture, so "Timeout" and "TIMEOUT" clash within one type.
            if (this.All().FirstOrDefault(x => x.Name.Equals(entity.Name, StringComparison.CurrentCultureIgnoreCase) && x.ProcessTypeId.Equals(entity.ProcessTypeId)) != null)
                this.ReportError(x => x.Name, string.Format("Parametr s tímto názvem '{0}' již existuje!", entity.Name));
        }//ValidateCreate

        /// <summary>
        /// Create ProcessParameter
        /// </summary>
        /// <param name="entity"></param>
        public override void Create(ProcessParameter entity)
        {
            // HasBlobValue is always derived from the blob here, so whatever value the caller set
            // is overwritten before validation and save.
            entity.HasBlobValue = entity.Blob != null && entity.Blob.Value != null;


            base.Create(entity);
        }//Create

        /// <summary>
        /// Update ProcessParameter with default filter for soft deleted records
        /// or update ProcessParameter with ignoring this filter by use of supressDefaultFilter = true
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="supressDefaultFilter">Select records with soft deleted records: true/false(default)</param>
        public override void Update(ProcessParameter entity, bool supressDefaultFilter = false)
        {
            //Asset HasBlob setting
            entity.HasBlobValue = entity.Blob != null && entity.Blob.Value != null;

            base.Update(entity, supressDefaultFilter);
        }

    }//ProcessParameterRepository


    /// <summary>
    /// Lookups of a parameter definition by its case-insensitive name within a process type.
    /// </summary>
    public static class ProcessParameterRepositoryExtensions
    {
        /// <summary>
        /// Returns null when the registration does not exist; otherwise the parameter is searched
        /// within that registration's process type.
        /// </summary>
        public static ProcessParameter GetByNameByProcessRegistration(this IGenericRepository<ProcessParameter> repository, string parameterName, int processRegistrationId)
        {
            var registration = repository.GetStore<ProcessRegistration>().Find(processRegistrationId);
            if (registration == null)
                return null;

            return repository.All()
                .FirstOrDefault(e => e.Name.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase) && e.ProcessTypeId == registration.ProcessTypeId);
        }//GetByNameByProcessRegistration

        public static ProcessParameter GetByNameByProcessType(this IGenericRepository<ProcessParameter> repository, string parameterName, int processTypeId)
        {
            return repository.All()
                .FirstOrDefault(e => e.Name.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase) && e.ProcessTypeId == processTypeId);
        }//GetByNameByProcessType

    }//ProcessParameterRepositoryExtensions

}//ns
