/*
 * Keeps a database registry of running program instances. Register finds or creates a
 * ProcessRegistration for a named ProcessType on the current machine. Start adds a Process row
 * under it, and RegisterAndStart combines both and records the new ids in
 * ProcessRegistryAppContext. Alive, SetBusy, IsBusy and the Kill methods act on a process id. When
 * no id is passed they fall back to the context's current id, and they do nothing when that
 * resolves to 0. Each public method opens its own unit of work, and Kill recurses through child
 * processes, each level in its own unit of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Welnevel.Model.Core.Repositories;
using Welnevel.ProcessRegistry.Model.BLOs.Base;
using Welnevel.ProcessRegistry.Model.Entities;
using Welnevel.ProcessRegistry.Model.Enums;
using Welnevel.ProcessRegistry.Model.Exceptions;
using Welnevel.ProcessRegistry.Model.Repositories;

namespace Welnevel.ProcessRegistry.Model.BLOs
{
  public class ProcessBLO : ProcessRegistryBaseBLO
  {
    public ProcessBLO() : base()
    {

    }
    public ProcessBLO(ProcessRegistryUnitOfWork unitOfWork = null) : base(unitOfWork)
    {

    }

    public void Alive(int? processId = null, string processInfo = null) // kui kutsuda ilma Id'ta siis arvutatakse protsess currentile
    {
      // An id of 0 means there is no current process, and Kill sets it to 0 after killing the
      // current one, so the heartbeat is skipped.
      int id = processId ?? ProcessRegistryAppContext.ProcessId;

      if (id == 0)
        return;
      
      using (var uow = this.GetUnitOfWork())
      {
        // Any failure, including a failed save, is swallowed, so a heartbeat never throws to the
        // caller.
        try
        {
          var repo = uow.GetRepository<Process>();
          var p = repo.GetById(id, true);

          if (p != null)
          {
            // Setting IsDeleted back to false makes the row count again for KillAll, which only
            // selects rows whose IsDeleted is false.
            p.IsDeleted = false;
            // Without explicit info, the current OS process's version, id, memory and CPU time are
            // recorded (see GetProcessInfo).
            p.MachineProcessInfo = processInfo ?? this.GetCurrentProcessInfo();
            repo.Update(p, true);

            uow.SaveChanges();
          }
        }
        catch (Exception)
        {
          // do nothing
        }
      }
    }
    
    /// <summary>
    /// Writes isBusy as given, so passing null resets the flag to unknown; unlike Alive, errors
    /// reach the caller.
    /// </summary>
    public void SetBusy(bool? isBusy, int? processId = null)
    {
      int id = processId ?? ProcessRegistryAppContext.ProcessId;

      if (id == 0)
        return;

      using (var uow = this.GetUnitOfWork())
      {
        var repo = uow.GetRepository<Process>();
        var p = repo.GetById(id, false);

        if (p != null)
        {
          p.IsBusy = isBusy;
          repo.Update(p, false);

          uow.SaveChanges();
        }
      }
    }

    /// <summary>
    /// Without includeChilds, or when the process itself is busy, its own flag is returned;
    /// otherwise the answer comes only from its child processes.
    /// </summary>
    public bool? IsBusy(int? processId = null, bool includeChilds = false)
    {
      int id = processId ?? ProcessRegistryAppContext.ProcessId;
      if (id == 0)
        return null;

      using (var uow = this.GetUnitOfWork())
      {
        Process proc = uow.GetRepository<Process>().GetById(id, false);
        if (proc == null)
          return null;

        if (includeChilds == false || proc.IsBusy == true)
          return proc.IsBusy;
        else
        {
          var procs = uow.GetRepository<Process>().GetAllChildProcesses(id, true);
          
          // All on an empty list is true, so a process without children yields null. For example,
          // children {null, false} give false, {null, true} give true, and {null, null} give null
          // even if the parent's own flag is false.
          if (procs.All(x => x.IsBusy == null))
            return null;
          else
            return procs.Any(x => x.IsBusy == true);
        }
      }
    }

    /// <summary>
    /// Defaults to enabled: no registration id in the argument or context, or an id with no
    /// matching row, both yield true, so only an existing row with IsEnabled false returns false.
    /// </summary>
    public bool IsEnabled(int? processRegistrationId = null)
    {
      int registrationId = processRegistrationId ?? ProcessRegistryAppContext.ProcessRegistrationdId ?? 0;

      if (registrationId == 0)
        return true;

      using (var uow = this.GetUnitOfWork())
      {
        var pr = uow.GetRepository<ProcessRegistration>().GetById(registrationId, false);
        return (pr != null) ? pr.IsEnabled : true;
      }
    }

    /// <summary>
    /// Children are killed first, recursively and each in its own unit of work, before the process
    /// itself is deleted; an unknown id does nothing.
    /// </summary>
    public void Kill(int? processId = null)
    {
      int id = processId ?? ProcessRegistryAppContext.ProcessId;

      if (id == 0)
        return;
      
      using (var uow = this.GetUnitOfWork())
      {
        var repo = uow.GetRepository<Process>();
        var p = repo.GetById(id, false);

        if (p != null)
        {
          var childs = repo.GetChildProcessIds(p.Id);
          foreach (var c in childs)
          {
            this.Kill(c);
          }

          // The recursive calls have already saved their own changes, so p is reloaded from the
          // store before Delete instead of using the copy read above.
          repo.Reload(p);
          repo.Delete(p);
          uow.SaveChanges();

          // The context id is reset to 0 only when the call targeted the context's current
          // process, which makes later parameterless calls no-ops.
          if (processId == null)
            ProcessRegistryAppContext.ProcessId = 0;
        }
      }
    }

    public void KillAll(int? processRegistrationId = null) // Exe ning selle versiooni koik protsessid. Ei proovi baasist parjast registrationId otsida, kontekst on ikka vajalik
    {
      int registrationId = processRegistrationId ?? ProcessRegistryAppContext.ProcessRegistrationdId ?? 0;

      if (registrationId == 0)
        return;

      using (var uow = this.GetUnitOfWork())
      {
        // Collects every process of the registration not flagged deleted, children included, not
        // just roots; the id list is materialised before any Kill opens its own unit of work.
        var rootIds =
          uow.GetRepository<Process>().All(false)
            .Where(p => p.ProcessRegistrationId == registrationId && p.IsDeleted == false)
            .Select(p => p.Id)
            .ToList();

        foreach (int pId in rootIds)
        {
          this.Kill(pId);
        }
      }
    }

    /// <summary>
    /// Removes the descendants of processId but leaves that process itself in place.
    /// </summary>
    public void KillChildren(int processId)
    {
      using (var uow = this.GetUnitOfWork())
      {
        var childs = uow.GetRepository<Process>().GetChildProcessIds(processId);
        foreach (var c in childs)
        {
          this.Kill(c);
        }
      }
    }

    public void KillOldProcesses(int idleMinutes, int[] excludeProcessIds = null)
    {
      // Now minus idleMinutes, e.g. 90 gives the time ninety minutes ago.
      var idleSince = DateTime.Now.AddMinutes(-idleMinutes);
      // Candidates are loaded into a list and the unit of work is closed before killing, since
      // each Kill opens its own.
      IList<Process> oldProcess = null;
      using (var uow = this.GetUnitOfWork())
      {
        // The edit time counts when set, otherwise the creation time; the highest ids are killed
        // first.
        oldProcess = uow.GetRepository<Process>().All(false).Where(x => (x.Edited.HasValue && x.Edited <= idleSince) || (!x.Edited.HasValue && x.Created <= idleSince)).OrderByDescending(x => x.Id).ToList();
      }

      foreach (var item in oldProcess)
      {
        // Exclusion only skips the direct call: an excluded process is still removed when an old
        // parent's Kill recurses into it.
        if (excludeProcessIds == null || excludeProcessIds.Contains(item.Id) == false)
          this.Kill(item.Id);
      }
    }

    /// <summary>
    /// Returns null for a blank name or an unknown process type; otherwise returns the existing
    /// registration for this machine and type, or creates an enabled one.
    /// </summary>
    public ProcessRegistration Register(string processTypeName)
    {
      if (string.IsNullOrWhiteSpace(processTypeName))
        return null;

      using (var uow = this.GetUnitOfWork())
      {
        var pt = uow.GetRepository<ProcessType>();
        // Names and, below, machines are compared ignoring case under the current culture, so
        // "Importer" and "importer" match the same type.
        var processType = pt.All(false).FirstOrDefault(t => t.Name.Equals(processTypeName, StringComparison.CurrentCultureIgnoreCase));
        if (processType == null)
          return null;
        
        
        string machine = ProcessRegistryAppContext.CurrentMachine;

        var reg = uow.GetRepository<ProcessRegistration>();
        var registration = reg.All(false).FirstOrDefault(r => r.Machine.Equals(machine, StringComparison.CurrentCultureIgnoreCase) && r.ProcessTypeId == processType.Id);
        if (registration != null)
          return registration;

        // FileName is the path of the entry assembly, or of this library's assembly when there is
        // none.
        registration = new ProcessRegistration() { IsEnabled = true, Machine = machine, ProcessTypeId = processType.Id, FileName = this.GetAssembly().Location};
        reg.Create(registration);
        uow.SaveChanges();
        // Reloaded after saving so the returned object carries the values as stored.
        reg.Reload(registration);

        return registration;
      }
    }

    public Process RegisterAndStart(string processTypeName, string processName = null)
    {
      return this.RegisterAndStart(processTypeName, processName, null, true);
    }

    /// <summary>
    /// Throws ProcessRegistrationException when the type cannot be registered. A main process first
    /// kills all earlier processes of the same registration, then becomes the context's current
    /// process so later parameterless calls act on it; a non-main process leaves the context
    /// untouched.
    /// </summary>
    public Process RegisterAndStart(string processTypeName, string processName, int? parentProcessId, bool isMainProcess = true)
    {
      var reg = this.Register(processTypeName);
      if (reg == null)
        throw new ProcessRegistrationException(processTypeName);
      
      // Default name: the exe's assembly name for a main process, the type name for a sub-process.
      if (string.IsNullOrWhiteSpace(processName))
        processName = isMainProcess ? this.GetExeName() : processTypeName;

      if (isMainProcess)
        this.KillAll(reg.Id);
      
      var p = this.Start(reg.Id, processName, parentProcessId);

      if (isMainProcess)
      {
        ProcessRegistryAppContext.ProcessTypeId = reg.ProcessTypeId;
        ProcessRegistryAppContext.ProcessRegistrationdId = reg.Id;
        ProcessRegistryAppContext.ProcessId = p.Id;
      }

      return p;
    }
    
    public Process Start() // if processregistrationid in context
    {
      // A missing context registration becomes 0, for which Start returns null.
      int registrationId = ProcessRegistryAppContext.ProcessRegistrationdId ?? 0;
      return this.Start(registrationId, null);
    }

    /// <summary>
    /// Returns null unless exactly one non-deleted registration has this id. A parent id of null, 0
    /// or a negative value is stored as no parent, since the lifted comparison null &gt; 0 is
    /// false.
    /// </summary>
    public Process Start(int processRegistrationId, string processName, int? processParentId = null, int? machineProcessId = null, string machineProcessInfo = null)
    {
      if (processRegistrationId == 0)
        return null;

      using (var uow = this.GetUnitOfWork())
      {
        var registrations = uow.GetRepository<ProcessRegistration>().All(false)
          .Where(r => r.Id == processRegistrationId && !r.IsDeleted)
          .ToList();

        if (registrations.Count != 1)
          return null;
        
        var p = new Process()
        {
          ProcessRegistrationId = processRegistrationId,
          ParentProcessId = (processParentId > 0) ? processParentId : null,
          Machine = ProcessRegistryAppContext.CurrentMachine,
          Name =  string.IsNullOrWhiteSpace(processName) ? this.GetExeName() : processName,
          MachineProcessInfo = machineProcessInfo ?? this.GetCurrentProcessInfo()
        };
        uow.GetRepository<Process>().Create(p);

        uow.SaveChanges();
        return p;
      }
    }


    private Assembly GetAssembly()
    {
      // GetEntryAssembly returns null when there is no managed entry point, for example when
      // loaded from unmanaged code, so the executing assembly is used instead.
      return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
    }

    private string GetExeName()
    {
      return this.GetAssembly().GetName().Name;
    }

    private string GetExeVersion()
    {
      return this.GetAssembly().GetName().Version.ToString();
    }

    private string GetCurrentProcessInfo()
    {
      // The Process handle is disposed after its values are read.
      using (var p = System.Diagnostics.Process.GetCurrentProcess())
        return this.GetProcessInfo(p, true);
    }

    /// <summary>
    /// Builds a JSON-style object by hand with every value quoted, such as {"version":
    /// "&lt;assembly version&gt;", "id": "&lt;pid&gt;", ...}; the doubled braces in the
    /// interpolated string emit literal braces.
    /// </summary>
    private string GetProcessInfo(System.Diagnostics.Process p, bool getVersionInfo = true)
    {
      if (p == null)
        return null;

      string versionInfo = null;
      if (getVersionInfo)
        versionInfo = $"\"version\": \"{this.GetExeVersion()}\"";

      return $"{{{versionInfo}, \"id\": \"{p.Id}\", \"peakVirtualMemory\": \"{p.PeakVirtualMemorySize64}\", \"virtualMemorySize\": \"{p.VirtualMemorySize64}\", \"totalProcessorTime\": \"{p.TotalProcessorTime}\"}}";
    }

    private int GetCurrentProcessId()
    {
      return System.Diagnostics.Process.GetCurrentProcess().Id;
    }
  }
}
