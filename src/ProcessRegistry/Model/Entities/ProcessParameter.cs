using System;
using Welnevel.Model.Core.Infrastructure;
using Welnevel.Model.Core.Infrastructure.API;

namespace Welnevel.ProcessRegistry.Model.Entities
{
    /// <summary>
    /// A parameter defined for a process type, with a default string value or a blob; registrations
    /// can override it with ProcessParameterValue.
    /// </summary>
    public class ProcessParameter : BaseEntity, IRecordBaseEntity, IBaseEntity
    {
        public DateTime Created { get; set; }
        public DateTime? Edited { get; set; }

        /// <summary>
        /// Vazba na ProcessType (typ procesu, pro který je tento parameter definován)
        /// </summary>
        public int ProcessTypeId { get; set; }
        public virtual ProcessType ProcessType { get; set; }

        //GENERICKÝ PARAMETR PROCESU. SPOLU S VAZBOU NA STEP MÁ MOŽNOST TVORBY STEP-SPECIFICKÉHO PARAMETRU

        /// <summary>
        /// Kód parametru - neměnný, použitelný pro zaiedrování v programech
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Kratký název parametru - pro uživatelské zobrazení účelu parametru (pokud je trocha IQ uživatel)
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Hint - nápověda pro nastavování hodnoty parametru (předavadán uživateli)
        /// </summary>
        public string Hint { get; set; }

        //HODNOTA PARAMETRU JEŠTĚ V GENERICKÉM FORMÁTU

        /// <summary>
        /// Typ vstupu použitelného pro editaci této hodnoty
        /// </summary>
        public string ValueInputType { get; set; }

        /// <summary>
        /// Hodnota (defaultní), string
        /// </summary>
        public string Value { get; set; }

        //BLOB DATA PRO PŘIŘAZENÍ HODNOTY, POKUD VALUE JE NULL a PARAMETR POŽADUJE (HasBlob = true)
        /// <summary>
        /// MIME type binárních dat Blob (multimedia nebo zazipovaný adresář)
        /// toto musí být vyplněno, pokud HasBlob je true
        /// </summary>
        public string ValueMimeType { get; set; }
        /// <summary>
        /// Indikátor že hodnota není string
        /// </summary>
        public bool HasBlobValue { get; set; }
        public virtual ProcessParameterBlob Blob { get; set; }

        //VALIDAČNÍ VZOREC ŘETĚZCE HODNOTY PARAMETRU
        public string ValidationRegEx { get; set; }


        public override string ToString()
        {
            return
                string.Format("[{0}]: Id={1}, ProcessTypeId={2}, Name={3}, HasBlobValue={4}, Value={5}", this.GetType().Name, this.Id, this.ProcessTypeId, this.Name, this.HasBlobValue, this.Value);
        }

    }//ProcessParameter

    /// <summary>
    /// The blob column is split into its own entity on the same table, so loading a parameter does
    /// not read the bytes.
    /// </summary>
    public class ProcessParameterBlob : SplitBaseEntity
    {
        public byte[] Value { get; set; }
    }//ProcessParameterBlob
}//ns
