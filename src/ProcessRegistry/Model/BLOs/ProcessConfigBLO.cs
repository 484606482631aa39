/*
 * Reads and writes process parameters in two layers: defaults defined on a process type and its
 * parent types, and per-registration values that overlay them. _FindByProcessTypeId collects a
 * type's parameters and then its parents', child first. GetParametersByProcessRegistration builds
 * on that list and copies each registration value onto the matching parameter, and
 * GetParameterValue picks one parameter by name and converts it to the requested type. The setters
 * update either the type-level parameter or the registration's value row. Each method gets a unit
 * of work from GetUnitOfWork and saves once.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Welnevel.ProcessRegistry.Model.BLOs.Base;
using Welnevel.ProcessRegistry.Model.Entities;
using Welnevel.Model.Core.Repositories;
using Welnevel.ProcessRegistry.Model.Repositories;

namespace Welnevel.ProcessRegistry.Model.BLOs
{
    public class ProcessConfigBLO : ProcessRegistryBaseBLO
    {
        public ProcessConfigBLO()
            : base(null)
        { }

        public ProcessConfigBLO(ProcessRegistryUnitOfWork unitOfWork)
            : base(unitOfWork) { }

        /// <summary>
        /// With includeOverriden false, the nearest type's definition wins for each name. An
        /// unknown or deleted type gives an empty list.
        /// </summary>
        public IList<ProcessParameter> GetParametersByProcessType(long processTypeId, bool includeOverriden = false)
        {
            List<ProcessParameter> result = new List<ProcessParameter>();

            _FindByProcessTypeId(result, processTypeId, includeOverriden);

            return result;
        }

        public IList<ProcessParameter> GetParametersByProcessRegistration(int? processRegistrationId = null)
        {
            // The id comes from the argument, then from the app context, then 0. For example, a
            // null argument with context 17 gives 17, while both null gives 0 and throws.
            int registrationId = processRegistrationId ?? ProcessRegistryAppContext.ProcessRegistrationdId ?? 0;
            if (registrationId == 0) throw new ArgumentNullException(nameof(processRegistrationId));

            using (ProcessRegistryUnitOfWork unitofwork = GetUnitOfWork())
            {
                IGenericRepository<ProcessRegistration> repoReg = unitofwork.GetRepository<ProcessRegistration>();
                ProcessRegistration reg = repoReg.GetById(registrationId, false);
                // An unknown registration yields null rather than an empty list.
                if (reg == null) return null;

                IList<ProcessParameter> parameters = GetParametersByProcessType(reg.ProcessTypeId);
                // All value rows for the registration are loaded once, with their blobs, and
                // matched in memory for each parameter.
                List<ProcessParameterValue> vals = unitofwork.GetRepository<ProcessParameterValue>().All(false).Include(x => x.Blob).Where(x => x.ProcessRegistrationId == reg.Id).ToList();
                foreach (ProcessParameter par in parameters) {
                    ProcessParameterValue val = vals.FirstOrDefault(p => p.ProcessParameterId == par.Id);
                    // A parameter without a value row keeps its type default. One with a row takes
                    // the row's text and blob flag. If the row has no blob, the parameter's blob
                    // is cleared; otherwise the row's bytes are copied into it.
                    if (val != null) {
                        par.Value = val.Value;
                        par.HasBlobValue = val.HasBlobValue;
                        if (val.Blob == null) par.Blob = null;
                        else {
                            if (par.Blob == null) par.Blob = new ProcessParameterBlob();
                            par.Blob.Value = val.Blob.Value;
                        }
                    }
                }
                return parameters;
            }
        }

        public TDesired GetParameterValue<TDesired>(string parameterName, object defaultValue, int? processRegistrationId = null, IList<ProcessParameter> cachedParameters = null)
        {
            // The name match ignores case and takes the first hit, so in the child-first list the
            // nearest type's parameter is used. Passing cachedParameters from an earlier
            // GetParametersByProcessRegistration call skips reloading for every lookup.
            ProcessParameter par = (cachedParameters ?? GetParametersByProcessRegistration(processRegistrationId)).FirstOrDefault(x => x.Name.Equals(parameterName, StringComparison.CurrentCultureIgnoreCase));

            TDesired result;
            // A blank text Value means "unset"; a byte[] request is answered by the blob instead.
            if (par != null && (typeof(TDesired) == typeof(byte[]) ? par.HasBlobValue : !String.IsNullOrWhiteSpace(par.Value)))
            {
                try
                {
                    if (typeof(TDesired) == typeof(byte[]))
                    {
                        // Convert.ChangeType returns a byte array unchanged because the types
                        // already match, and a missing blob yields null.
                        result = (TDesired)Convert.ChangeType(par.Blob?.Value, typeof(TDesired));
                    }
                    else result = (TDesired)Convert.ChangeType(par.Value, typeof(TDesired));
                }
                catch (Exception ex)
                {
                    // Only conversion failures fall back to the default. For example, Value "abc"
                    // read as int raises FormatException, and "99999999999" read as int raises
                    // OverflowException, so both return the default. Any other exception is
                    // rethrown.
                    if (ex is InvalidCastException || ex is FormatException || ex is OverflowException || ex is ArgumentNullException)
                    {
                        //custom handling of InvalidCastExceptions, FormatExceptions, OverflowExceptions and ArgumentNullExceptions
                        //In the event that the conversion fails, the supplied default value is returned
                        return defaultValue == default(object) ? default(TDesired) : (TDesired)Convert.ChangeType(defaultValue, typeof(TDesired));
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                // The default also goes through Convert.ChangeType: defaultValue "3" with TDesired
                // int gives 3, and a null default gives default(TDesired), such as 0 for int.
                return defaultValue == default(object) ? default(TDesired) : (TDesired)Convert.ChangeType(defaultValue, typeof(TDesired));
            }

            return result;
        }

        public Boolean SetDefaultParameterValue(String parameterName, object value, Int32 processTypeId)
        {
            using (ProcessRegistryUnitOfWork unitofwork = GetUnitOfWork())
            {
                IGenericRepository<ProcessParameter> repoPars = unitofwork.GetRepository<ProcessParameter>();
                var par = repoPars.GetByNameByProcessType(parameterName, processTypeId);
                if (par == null) return false;
                // Values are stored as ToString text and parsed back by GetParameterValue. For
                // example, true is stored as "True", which converts back to bool.
                par.Value = value.ToString();
                repoPars.Update(par, false);
                unitofwork.SaveChanges();
                return true;
            }
        }
        /// <summary>
        /// Writes bytes as the type-level default. The blob flag makes
        /// GetParameterValue&lt;byte[]&gt; read the blob instead of the text Value.
        /// </summary>
        public bool SetDefaultParameterValue(String parameterName, byte[] value, Int32 processTypeId)
        {
            using (ProcessRegistryUnitOfWork unitofwork = GetUnitOfWork())
            {
                IGenericRepository<ProcessParameter> repoPars = unitofwork.GetRepository<ProcessParameter>();
                var par = repoPars.GetByNameByProcessType(parameterName, processTypeId);
                if (par == null) return false;
                par.HasBlobValue = true;
                par.Blob.Value = value;
                repoPars.Update(par, false);
                unitofwork.SaveChanges();
                return true;
            }
        }
        /// <summary>
        /// Writes the registration-level value that GetParametersByProcessRegistration lays over
        /// the type default. It returns false when no parameter with that name is reachable from
        /// the registration.
        /// </summary>
        public Boolean SetSpecificParameterValue(String parameterName, object value, Int32 processRegistrationId)
        {
            using (ProcessRegistryUnitOfWork unitofwork = GetUnitOfWork())
            {
                IGenericRepository<ProcessParameterValue> repoVals = unitofwork.GetRepository<ProcessParameterValue>();
                var val = repoVals.GetByNameByProcessRegistration(parameterName, processRegistrationId);
                if (val == null)
                {
                    ProcessParameter par = unitofwork.GetRepository<ProcessParameter>().GetByNameByProcessRegistration(parameterName, processRegistrationId);
                    // A missing value row is created against the parameter found through the
                    // registration; an unknown name returns false, as the default setter does.
                    if (par == null) return false;
                    val = new ProcessParameterValue { ProcessRegistrationId = processRegistrationId, ProcessParameterId = par.Id };
                }
                // Only the text is written; HasBlobValue and any existing blob on the row are left
                // as they are.
                val.Value = value.ToString();
                repoVals.Update(val, false);
                unitofwork.SaveChanges();
                return true;
            }
        }
        public bool SetSpecificParameterValue(String parameterName, byte[] value, Int32 processRegistrationId)
        {
            using (ProcessRegistryUnitOfWork unitofwork = GetUnitOfWork())
            {
                IGenericRepository<ProcessParameterValue> repoVals = unitofwork.GetRepository<ProcessParameterValue>();
                var val = repoVals.GetByNameByProcessRegistration(parameterName, processRegistrationId);
                if (val == null)
                {
                    ProcessParameter par = unitofwork.GetRepository<ProcessParameter>().GetByNameByProcessRegistration(parameterName, processRegistrationId);
                    if (par == null) return false;
                    val = new ProcessParameterValue { ProcessRegistrationId = processRegistrationId, ProcessParameterId = par.Id };
                }
                // Setting the flag makes reads through GetParameterValue<byte[]> answer from this
                // row's blob.
                val.HasBlobValue = true;
                // The blob shares the value's row, so an existing value keeps its blob object and only
                // a new value gets one.
                if (val.Blob == null) val.Blob = new ProcessParameterValueBlob();
                val.Blob.Value = value;
                repoVals.Update(val, false);
                unitofwork.SaveChanges();
                return true;
            }
        }

        /// <summary>
        /// Removes a parameter definition together with every registration value that references
        /// it.
        /// </summary>
        public void DeleteParameter(Int32 parameterId)
        {
            using (ProcessRegistryUnitOfWork unitofwork = GetUnitOfWork())
            {
                var repoVals = unitofwork.GetRepository<ProcessParameterValue>();
                // Value rows are marked for deletion before the parameter, and the single
                // SaveChanges below commits both.
                var vals = repoVals.All(false).Where(x => x.ProcessParameterId == parameterId);
                foreach (ProcessParameterValue val in vals)
                {
                    repoVals.Delete(val);
                }
                IGenericRepository<ProcessParameter> repoPars = unitofwork.GetRepository<ProcessParameter>();
                repoPars.Delete(parameterId);
                unitofwork.SaveChanges();
            }
        }

        private void _FindByProcessTypeId(List<ProcessParameter> result, long processTypeId, bool includeOverriden = false)
        {
            ProcessType processType = null;
            using (ProcessRegistryUnitOfWork unitofwork = GetUnitOfWork())
            {
                // A type flagged IsDeleted is treated as missing, so the walk stops there and
                // parents above it are not visited.
                processType = unitofwork.GetRepository<ProcessType>().All(false).FirstOrDefault(e => !e.IsDeleted && e.Id == processTypeId);
                if (processType == null) return;

                // Blobs are included so that callers reading byte[] parameters see the default
                // bytes without another query.
                var pars = unitofwork.GetRepository<ProcessParameter>().All(false).Include(x => x.Blob).Where(e => e.ProcessTypeId == processTypeId).ToList();
                if (pars.Count > 0)
                {
                    foreach (ProcessParameter par in pars)
                    {
                        // Because children are added before parents, a child "Timeout" hides a
                        // parent "timeout". With includeOverriden true, both are kept, child
                        // first.
                        if (result.FirstOrDefault(x => x.Name.Equals(par.Name, StringComparison.CurrentCultureIgnoreCase)) == null || includeOverriden)
                        {
                            result.Add(par);
                        }
                    }
                }
            }
            // Recursion happens after the unit of work is disposed, so each level opens its own, or
            // shares the injected one. A cycle in the parent chain would recurse without end.
            if (processType.ParentProcessTypeId.HasValue) _FindByProcessTypeId(result, processType.ParentProcessTypeId.Value, includeOverriden);
        }
    }
}
