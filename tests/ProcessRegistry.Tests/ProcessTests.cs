/*
 * Drives ProcessBLO against the test database: starting main and child processes, killing single
 * processes, subtrees, whole registrations and stale processes, the alive and busy flags, the
 * enabled check, and the repository's tree lookups. Start and RegisterAndStart also write the
 * static ProcessRegistryAppContext, which several tests check or set. Read lifts the soft-delete
 * filter so that killed processes can still be inspected. StartTree builds a three-level chain
 * that the kill, busy and lookup tests share.
 */
using System;
using System.Linq;
using Welnevel.ProcessRegistry.Model;
using Welnevel.ProcessRegistry.Model.BLOs;
using Welnevel.ProcessRegistry.Model.Entities;
using Welnevel.ProcessRegistry.Model.Exceptions;
using Welnevel.ProcessRegistry.Model.Repositories;
using Xunit;

namespace Welnevel.ProcessRegistry.Tests
{
    [Collection("Database")]
    public class ProcessTests
    {
        private readonly ProcessBLO _blo = new ProcessBLO();

        private static Process Read(int processId)
        {
            // Passing true lifts the soft-delete filter, so a killed process comes back with
            // IsDeleted set instead of as null.
            using (var uow = new ProcessRegistryUnitOfWork())
                return uow.GetRepository<Process>().GetById(processId, true);
        }

        /// <summary>
        /// A registration with a process tree: root, child, grandchild.
        /// </summary>
        private Process[] StartTree(string name)
        {
            var type = DatabaseFixture.CreateProcessType(name);
            // The root is started straight from its registration; the stale-process test shows
            // that plain Start leaves the registration's other processes alive.
            var root = _blo.Start(_blo.Register(type.Name).Id, "root");
            // Starting with a parent id and false makes a child under that parent; the child test
            // shows the parent survives and the context keeps it.
            var child = _blo.RegisterAndStart(type.Name, "child", root.Id, false);
            var grandchild = _blo.RegisterAndStart(type.Name, "grandchild", child.Id, false);
            return new[] { root, child, grandchild };
        }

        [Fact]
        public void RegisterAndStartOfAMainProcessKillsTheEarlierOnesAndSetsTheContext()
        {
            var type = DatabaseFixture.CreateProcessType("Main");
            // An earlier process of the same registration, which the main start must soft-delete.
            var earlier = _blo.Start(_blo.Register(type.Name).Id, "earlier");

            var main = _blo.RegisterAndStart(type.Name);

            Assert.True(Read(earlier.Id).IsDeleted);
            var stored = Read(main.Id);
            Assert.False(stored.IsDeleted);
            Assert.Null(stored.ParentProcessId);
            Assert.Equal(ProcessRegistryAppContext.CurrentMachine, stored.Machine);
            // RegisterAndStart of a main process puts its process, registration and type ids on
            // the static context.
            Assert.Equal(main.Id, ProcessRegistryAppContext.ProcessId);
            Assert.Equal(stored.ProcessRegistrationId, ProcessRegistryAppContext.ProcessRegistrationdId);
            Assert.Equal(type.Id, ProcessRegistryAppContext.ProcessTypeId);

            // Start without arguments takes the registration from that context.
            var fromContext = _blo.Start();
            Assert.Equal(stored.ProcessRegistrationId, Read(fromContext.Id).ProcessRegistrationId);
        }

        [Fact]
        public void ChildStartKeepsItsParentAndTheContext()
        {
            var type = DatabaseFixture.CreateProcessType("Child");
            var parent = _blo.RegisterAndStart(type.Name, "parent");

            // With a null name the child takes the type's name, as checked below.
            var child = _blo.RegisterAndStart(type.Name, null, parent.Id, false);

            var stored = Read(child.Id);
            Assert.Equal(parent.Id, stored.ParentProcessId);
            Assert.Equal(type.Name, stored.Name);
            Assert.False(Read(parent.Id).IsDeleted);
            // Starting the child leaves the context pointing at the parent.
            Assert.Equal(parent.Id, ProcessRegistryAppContext.ProcessId);
        }

        [Fact]
        public void AnInjectedUnitOfWorkServesEveryCallAndStaysOpen()
        {
            var type = DatabaseFixture.CreateProcessType("Injected");
            Process main, child;
            using (var uow = new ProcessRegistryUnitOfWork())
            {
                // Every call uses this unit of work; Kill without an id kills the context's
                // process, which RegisterAndStart set to main, together with its child.
                var blo = new ProcessBLO(uow);
                main = blo.RegisterAndStart(type.Name);
                child = blo.RegisterAndStart(type.Name, "child", main.Id, false);

                blo.Kill();

                // Using the unit of work after Kill shows the BLO left it open, and the kill can
                // already be seen through it.
                Assert.True(uow.GetRepository<Process>().GetById(child.Id, true).IsDeleted);
            }
            Assert.True(Read(main.Id).IsDeleted);
            Assert.True(Read(child.Id).IsDeleted);
        }

        [Fact]
        public void StartRefusesUnknownTypesAndRegistrations()
        {
            // An unknown type makes RegisterAndStart throw, while Start returns null for a zero or
            // missing registration id.
            Assert.Throws<ProcessRegistrationException>(() => _blo.RegisterAndStart("no such type"));
            Assert.Null(_blo.Start(0, "none"));
            Assert.Null(_blo.Start(int.MaxValue, "none"));
        }

        [Fact]
        public void AliveWritesTheInfoAndRevivesAKilledProcess()
        {
            var process = StartTree("Alive")[0];
            // The process is killed first, so the Alive call below must clear IsDeleted and store
            // the given info unchanged.
            _blo.Kill(process.Id);

            _blo.Alive(process.Id, "{\"id\": \"1\"}");

            var stored = Read(process.Id);
            Assert.False(stored.IsDeleted);
            Assert.Equal("{\"id\": \"1\"}", stored.MachineProcessInfo);

            // Without an info argument, Alive builds info that holds the current OS process id as
            // its id field.
            _blo.Alive(process.Id);
            Assert.Contains($"\"id\": \"{Environment.ProcessId}\"", Read(process.Id).MachineProcessInfo);
        }

        [Fact]
        public void IsBusyAnswersFromTheChildTreeOnlyWhenAsked()
        {
            var tree = StartTree("Busy");
            // Without the second argument IsBusy reads only the root's flag; with true it answers
            // from the child tree, and that answer is null while no child has been marked.
            _blo.SetBusy(false, tree[0].Id);

            Assert.False(_blo.IsBusy(tree[0].Id));
            Assert.Null(_blo.IsBusy(tree[0].Id, true));

            // Marking the grandchild busy changes only its own row, yet the tree query on the root
            // then reports true, so the query reaches past the direct children.
            _blo.SetBusy(true, tree[2].Id);

            Assert.False(Read(tree[0].Id).IsBusy);
            Assert.True(Read(tree[2].Id).IsBusy);
            Assert.False(_blo.IsBusy(tree[0].Id));
            Assert.True(_blo.IsBusy(tree[0].Id, true));
            // An unknown process gives null rather than false.
            Assert.Null(_blo.IsBusy(int.MaxValue));
        }

        [Fact]
        public void IsEnabledReadsTheRegistrationAndCountsNoneAsEnabled()
        {
            var type = DatabaseFixture.CreateProcessType("Enabled");
            var registration = _blo.Register(type.Name);
            Assert.True(_blo.IsEnabled(registration.Id));

            using (var uow = new ProcessRegistryUnitOfWork())
            {
                var repo = uow.GetRepository<ProcessRegistration>();
                var stored = repo.GetById(registration.Id);
                // Disabling the registration through its repository makes IsEnabled false.
                stored.IsEnabled = false;
                repo.Update(stored);
                uow.SaveChanges();
            }

            Assert.False(_blo.IsEnabled(registration.Id));
            // A registration id that has no row counts as enabled.
            Assert.True(_blo.IsEnabled(int.MaxValue));
        }

        [Fact]
        public void KillDeletesTheWholeTreeAndClearsTheContextOnlyForItsOwnProcess()
        {
            var tree = StartTree("Kill");
            // The context points at the root, yet killing the root by an explicit id deletes the
            // whole tree and leaves the context's id unchanged.
            ProcessRegistryAppContext.ProcessId = tree[0].Id;

            _blo.Kill(tree[0].Id);

            Assert.All(tree, p => Assert.True(Read(p.Id).IsDeleted));
            Assert.Equal(tree[0].Id, ProcessRegistryAppContext.ProcessId);

            var own = _blo.RegisterAndStart(DatabaseFixture.CreateProcessType("KillOwn").Name);
            // Kill without an id kills the context's own process and resets the context id to
            // zero.
            _blo.Kill();

            Assert.True(Read(own.Id).IsDeleted);
            Assert.Equal(0, ProcessRegistryAppContext.ProcessId);
        }

        [Fact]
        public void KillChildrenAndKillAll()
        {
            var tree = StartTree("KillChildren");

            // KillChildren deletes the child and the grandchild but spares the given process;
            // KillAll on its registration then deletes the root as well.
            _blo.KillChildren(tree[0].Id);

            Assert.False(Read(tree[0].Id).IsDeleted);
            Assert.True(Read(tree[1].Id).IsDeleted);
            Assert.True(Read(tree[2].Id).IsDeleted);

            _blo.KillAll(tree[0].ProcessRegistrationId);

            Assert.True(Read(tree[0].Id).IsDeleted);
        }

        [Fact]
        public void KillOldProcessesGoesByEditedElseCreatedAndSparesExcludedIds()
        {
            var type = DatabaseFixture.CreateProcessType("Old");
            var registrationId = _blo.Register(type.Name).Id;
            // Four processes of one registration, whose times are set below so that each covers
            // one case of the age rule.
            var processes = Enumerable.Range(0, 4).Select(i => _blo.Start(registrationId, "old" + i)).ToArray();
            var old = DateTime.Now.AddHours(-2);
            using (var uow = new ProcessRegistryUnitOfWork())
            {
                // The back-dated times are written through the store and saved directly rather
                // than through the repository's Update.
                var store = uow.GetStore<Process>();
                store.Find(processes[0].Id).Edited = old;
                store.Find(processes[1].Id).Created = old;
                store.Find(processes[2].Id).Created = old;
                store.Find(processes[2].Id).Edited = DateTime.Now;
                store.Find(processes[3].Id).Created = old;
                uow.SaveChanges();
            }

            // With a 60-minute limit, [0] is old by Edited, [1] has only an old Created, [2] has
            // an old Created but a fresh Edited so Edited decides, and [3] is old but excluded,
            // which gives true, true, false, false.
            _blo.KillOldProcesses(60, new[] { processes[3].Id });

            Assert.Equal(new[] { true, true, false, false }, processes.Select(p => Read(p.Id).IsDeleted));
        }

        [Fact]
        public void ProcessLookupsAnswerFromTheDatabase()
        {
            var tree = StartTree("Lookups");
            using (var uow = new ProcessRegistryUnitOfWork())
            {
                var processes = uow.GetRepository<Process>();
                // GetChildProcessIds returns only direct children, while GetAllChildProcesses also
                // reaches the grandchild unless passed false and is empty for an unknown id.
                Assert.Equal(new[] { tree[1].Id }, processes.GetChildProcessIds(tree[0].Id));
                Assert.Equal(new[] { tree[1].Id, tree[2].Id }, processes.GetAllChildProcesses(tree[0].Id).Select(p => p.Id).OrderBy(id => id));
                Assert.Equal(new[] { tree[1].Id }, processes.GetAllChildProcesses(tree[0].Id, false).Select(p => p.Id));
                Assert.Empty(processes.GetAllChildProcesses(int.MaxValue));

                var type = processes.GetProcessType(tree[2].Id);
                // The fixture names a type with the given prefix followed by a dash.
                Assert.StartsWith("Lookups-", type.Name);

                // The machine name is passed in lower case while registrations store it in upper
                // case, so this lookup must ignore case.
                var registration = uow.GetRepository<ProcessRegistration>().GetByProcessTypeIdByMachineName(type.Id, ProcessRegistryAppContext.CurrentMachine.ToLower());
                Assert.Equal(tree[0].ProcessRegistrationId, registration.Id);
            }
        }
    }//ProcessTests
}//ns
