/*
 * Soft-deletable process record that forms a tree through ParentProcess and Childs and points to
 * the ProcessRegistration that created it.
 */
using System;
using System.Collections.Generic;
using Welnevel.Model.Core.Infrastructure;
using Welnevel.Model.Core.Infrastructure.API;

namespace Welnevel.ProcessRegistry.Model.Entities
{
    public class Process : BaseEntity, ILightDeletableEntity, IRecordBaseEntity, IBaseEntity
    {
        public DateTime Created { get; set; }
        public DateTime? Edited { get; set; }
        public bool IsDeleted { get; set; }

        public string Name { get; set; }


        /// <summary>
        /// Null for a root process; ProcessMapper maps this as the optional foreign key whose
        /// inverse collection is Childs.
        /// </summary>
        public int? ParentProcessId { get; set; }
        public virtual Process ParentProcess { get; set; }


        /// <summary>
        /// Identifikace Dispatcheru který proces vytvořil
        /// </summary>
        public int ProcessRegistrationId { get; set; }
        public virtual ProcessRegistration ProcessRegistration { get; set; }


        public bool? IsBusy { get; set; }
        
        public string Machine { get; set; }

        public string MachineProcessInfo { get; set; }


        public virtual IList<Process> Childs { get; set; }


        /// <summary>
        /// Lists identity, parent, registration and machine, leaving out Name and the flags;
        /// ParentProcessId prints as empty text for a root.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}]: Id={1}, ParentProcessId={2}, ProcessRegistrationId={3}, Machine={4}",
                this.GetType().Name, this.Id, this.ParentProcessId, this.ProcessRegistrationId, this.Machine);
        }//ToString

    }//Process
}//ns
