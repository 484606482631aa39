/*
 * Exercises the registry's data layer against the test database: finding registrations through
 * ProcessBLO, which repository type the unit of work hands out for each entity, the values read
 * from app settings, the soft-delete filter, validation on create, and the Created and Edited
 * stamps written on save. Each test makes its own process type through DatabaseFixture, so rows
 * from other tests don't disturb it. Each step opens a fresh ProcessRegistryUnitOfWork, so each
 * read sees what an earlier unit of work saved rather than objects it still tracks. The Database
 * collection keeps these tests from running in parallel with the other classes that share the
 * database.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Welnevel.EventSystem.Model.Repositories;
using Welnevel.Model.Core.Repositories;
using Welnevel.ProcessRegistry.Model;
using Welnevel.ProcessRegistry.Model.BLOs;
using Welnevel.ProcessRegistry.Model.Entities;
using Welnevel.ProcessRegistry.Model.Repositories;
using Xunit;

namespace Welnevel.ProcessRegistry.Tests
{
    [Collection("Database")]
    public class FrameworkTests
    {
        [Fact]
        public void RegisterCreatesTheRegistrationOnceAndFindsItAgain()
        {
            var type = DatabaseFixture.CreateProcessType("Register");
            var blo = new ProcessBLO();

            // The upper-cased name still finds the type, so the lookup ignores case, and the
            // second call must return the same registration instead of adding a row.
            var first = blo.Register(type.Name.ToUpper());
            var second = blo.Register(type.Name);

            Assert.NotNull(first);
            Assert.Equal(first.Id, second.Id);
            // The registration is bound to the machine name taken from the app context.
            Assert.Equal(ProcessRegistryAppContext.CurrentMachine, first.Machine);
            Assert.True(first.IsEnabled);
            // A blank name and an unknown type both give null rather than an exception.
            Assert.Null(blo.Register(" "));
            Assert.Null(blo.Register("no such type"));
            // Counting through a new unit of work confirms that the two Register calls left
            // exactly one row for the type.
            using (var uow = new ProcessRegistryUnitOfWork())
                Assert.Single(uow.GetRepository<ProcessRegistration>().All().Where(r => r.ProcessTypeId == type.Id));
        }

        [Fact]
        public void UnitOfWorkHandsOutEachEntitysOwnRepository()
        {
            using (var uow = new ProcessRegistryUnitOfWork())
            {
                Assert.IsType<ProcessRepository>(uow.GetRepository<Process>());
                Assert.IsType<ProcessTypeRepository>(uow.GetRepository<ProcessType>());
                Assert.IsType<ProcessRegistrationRepository>(uow.GetRepository<ProcessRegistration>());
                Assert.IsType<ProcessParameterRepository>(uow.GetRepository<ProcessParameter>());
                Assert.IsType<ProcessParameterValueRepository>(uow.GetRepository<ProcessParameterValue>());
                // ProcessLog has no repository of its own, so it falls back to the generic one.
                Assert.IsType<GenericRepository<ProcessLog>>(uow.GetRepository<ProcessLog>());
            }
        }

        [Fact]
        public void SettingsComeFromTheAppSettings()
        {
            // These values come from the test project's app settings.
            Assert.Equal("TestProcessType", ProcessRegistryAppContext.ProcessTypeName);
            Assert.Equal("Data Source=processregistry-tests.db", ProcessRegistryAppContext.ConnectionString);
            // CurrentMachine is the host name in upper case, which is why other tests compare
            // stored machines with it.
            Assert.Equal(System.Net.Dns.GetHostName().ToUpper(), ProcessRegistryAppContext.CurrentMachine);
        }

        [Fact]
        public void DefaultFilterHidesSoftDeletedRowsUnlessSuppressed()
        {
            var type = DatabaseFixture.CreateProcessType("SoftDelete");
            using (var uow = new ProcessRegistryUnitOfWork())
            {
                // Delete only marks the type as deleted, as the reads below with the suppress flag
                // show.
                uow.GetRepository<ProcessType>().Delete(type.Id);
                uow.SaveChanges();
            }

            using (var uow = new ProcessRegistryUnitOfWork())
            {
                var repo = uow.GetRepository<ProcessType>();
                // Without the flag, GetById and All both hide the row; passing true lifts the
                // filter and returns the row with IsDeleted set.
                Assert.Null(repo.GetById(type.Id));
                Assert.DoesNotContain(repo.All(), t => t.Id == type.Id);
                Assert.True(repo.GetById(type.Id, true).IsDeleted);
                Assert.Contains(repo.All(true), t => t.Id == type.Id);
            }
        }

        [Fact]
        public void FailedValidationRefusesTheRowWithItsMessage()
        {
            var type = DatabaseFixture.CreateProcessType("Validation");
            using (var uow = new ProcessRegistryUnitOfWork())
            {
                var repo = uow.GetRepository<ProcessParameter>();
                // The parameter carries blob bytes but no MIME type, so Create must reject it at
                // once.
                var parameter = new ProcessParameter { Name = "Picture", ProcessTypeId = type.Id, Blob = new ProcessParameterBlob { Value = new byte[] { 1 } } };

                var error = Assert.Throws<ValidationException>(() => repo.Create(parameter));

                // The expected message starts with the parameter's name.
                Assert.Contains("Picture nemá pro BLOB data definován MIME typ", error.Message);
                // Saving after the refused Create must write nothing for this type, so the invalid
                // row is not left pending.
                uow.SaveChanges();
                Assert.Empty(repo.All().Where(p => p.ProcessTypeId == type.Id));
            }
        }

        [Fact]
        public void UpdateInsertsANewEntityAndStampsCreatedThenEdited()
        {
            var type = DatabaseFixture.CreateProcessType("Update");
            var registration = new ProcessBLO().Register(type.Name);
            // With Id still zero, Update must insert this entity rather than update an existing
            // row.
            var process = new Process { Name = "updated", ProcessRegistrationId = registration.Id };
            using (var uow = new ProcessRegistryUnitOfWork())
            {
                uow.GetRepository<Process>().Update(process);
                uow.SaveChanges();
            }
            // After the save, the generated Id is written back onto the same object, Created holds
            // the current local time, and Edited stays null for an insert.
            Assert.NotEqual(0, process.Id);
            Assert.True(process.Created > DateTime.Now.AddMinutes(-1));
            Assert.Null(process.Edited);

            using (var uow = new ProcessRegistryUnitOfWork())
            {
                var repo = uow.GetRepository<Process>();
                var stored = repo.GetById(process.Id);
                // Changing a loaded entity and updating it in a second unit of work stamps Edited,
                // which a third unit of work then reads back.
                stored.Name = "edited";
                repo.Update(stored);
                uow.SaveChanges();
            }

            using (var uow = new ProcessRegistryUnitOfWork())
            {
                var stored = uow.GetRepository<Process>().GetById(process.Id);
                Assert.Equal("edited", stored.Name);
                Assert.NotNull(stored.Edited);
            }
        }
    }//FrameworkTests
}//ns
