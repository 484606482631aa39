/*
 * Repository for registration-specific values of process parameters. Create and Update first
 * derive HasBlobValue from whether a Blob with data is attached, so the stored flag follows the
 * attached data rather than the caller's setting. ValidateCreate checks a new value against its
 * parameter definition and against existing values, reporting problems through ReportError. The
 * extension finds a value by registration and parameter name.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Welnevel.Model.Core.Repositories;
using Welnevel.Model.Core.Stores.API;
using Welnevel.ProcessRegistry.Model.Entities;

namespace Welnevel.ProcessRegistry.Model.Repositories
{
    /// <summary>
    /// GenericRepository for entity ProcessParameterValue
    /// </summary>
    public class ProcessParameterValueRepository : GenericRepository<ProcessParameterValue>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="store"></param>
        public ProcessParameterValueRepository(IStoreAsync<ProcessParameterValue> store) : base(store) { }

        /// <summary>
        /// Validace before CREATE entity
        /// </summary>
        /// <param name="entity"></param>
        public override void ValidateCreate(ProcessParameterValue entity)
        {
            base.ValidateCreate(entity);

            // The parameter definition is read from the store directly. A missing one is reported,
            // and the later check that needs the definition is skipped.
            var processTypeParam = GetStore<ProcessParameter>().Queryable().FirstOrDefault(x => x.Id.Equals(entity.ProcessParameterId));

            if (processTypeParam == null)
                ReportError(x => x.ProcessParameterId, string.Format("Parametr id={0} ne-existuje", entity.ProcessParameterId));

            // A value must agree with its parameter on carrying blob data. For example, a
            // parameter with HasBlobValue true paired with a value that has no blob reports an
            // error on HasBlobValue.
            if (processTypeParam != null && processTypeParam.HasBlobValue != entity.HasBlobValue)
                ReportError(x => x.HasBlobValue,
                    string.Format(
                        "Parametr a Specifická hodnota musí oba stejně mít/nemít BLOB data: Parameter({0}).HasBlob={1}, ParameterValue({2}).HasBlob={3}",
                        processTypeParam.Id, processTypeParam.HasBlobValue, entity.Id, entity.HasBlobValue));

            // At most one value is allowed per pair of parameter and registration. If parameter 5
            // already has a value for registration 3, a second one is reported on
            // ProcessRegistrationId.
            if (this.All().FirstOrDefault(x => x.ProcessParameterId.Equals(entity.ProcessParameterId) && x.ProcessRegistrationId.Equals(entity.ProcessRegistrationId)) != null)
                ReportError(x => x.ProcessRegistrationId,
                    string.Format("Specifická hodnota pro registraci id={0} a parameter id={1} již existuje",
                        entity.ProcessRegistrationId, entity.ProcessParameterId));
        }//ValidateCreate

        /// <summary>
        /// Create ProcessParameterValue
        /// </summary>
        /// <param name="entity"></param>
        public override void Create(ProcessParameterValue entity)
        {
            // A Blob that is present but has a null Value still yields false.
            entity.HasBlobValue = entity.Blob != null && entity.Blob.Value != null;


            base.Create(entity);
        }//Create

        /// <summary>
        /// Update ProcessParameterValue with default filter for soft deleted records
        /// or update ProcessParameterValue with ignoring this filter by use of supressDefaultFilter = true
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="supressDefaultFilter">Select records with soft deleted records: true/false(default)</param>
        public override void Update(ProcessParameterValue entity, bool supressDefaultFilter = false)
        {
            //Asset HasBlob setting
            entity.HasBlobValue = entity.Blob != null && entity.Blob.Value != null;


            base.Update(entity, supressDefaultFilter);
        }
    }//ProcessParameterValueRepository

    public static class ProcessParameterValueRepositoryExtensions
    {
        public static ProcessParameterValue GetByNameByProcessRegistration(this IGenericRepository<ProcessParameterValue> repository, string parameterName, int processRegistrationId)
        {
            // Matches the parameter name through the ProcessParameter navigation, ignoring case
            // under the current culture, and returns the first match or null.
            return repository.All()
                .FirstOrDefault(e => e.ProcessRegistrationId == processRegistrationId && e.ProcessParameter.Name.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase));
        }//GetByNameByProcessRegistration
    }//ProcessParameterValueRepositoryExtensions
}//ns
