/*
 * Checks ProcessConfigBLO against the shared database. It covers inheritance of parameters from
 * parent process types, registration values that replace type defaults, typed reads with fallback
 * defaults, and writing defaults on a type. It also covers deleting a parameter with its values
 * and the validation rules of the parameter and value repositories. xUnit builds a new instance
 * for each test, so every test gets its own uniquely named parent and child types and a
 * registration from the constructor.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Welnevel.ProcessRegistry.Model;
using Welnevel.ProcessRegistry.Model.BLOs;
using Welnevel.ProcessRegistry.Model.Entities;
using Welnevel.ProcessRegistry.Model.Repositories;
using Xunit;

namespace Welnevel.ProcessRegistry.Tests
{
    /// <summary>
    /// The collection shares one DatabaseFixture, created once before these tests, and xUnit runs
    /// the tests of one collection one after another.
    /// </summary>
    [Collection("Database")]
    public class ConfigTests
    {
        private readonly ProcessConfigBLO _blo = new ProcessConfigBLO();
        /// <summary>
        /// Field initializers run before the constructor body, so the parent type exists when the
        /// child is created with its Id.
        /// </summary>
        private readonly ProcessType _parentType = DatabaseFixture.CreateProcessType("ConfigParent");
        private readonly ProcessType _childType;
        private readonly int _registrationId;

        /// <summary>
        /// A parent type (Timeout, Shared) and its child type (Shared, Flag, Picture as a blob), with a
        /// registration of the child type.
        /// </summary>
        public ConfigTests()
        {
            _childType = DatabaseFixture.CreateProcessType("ConfigChild", _parentType.Id);
            CreateParameter(_parentType.Id, "Timeout", "10");
            CreateParameter(_parentType.Id, "Shared", "parent");
            CreateParameter(_childType.Id, "Shared", "child");
            CreateParameter(_childType.Id, "Flag", "true");
            // Picture has no text value; its content is only the two-byte blob, stored as a
            // split-off part.
            CreateParameter(_childType.Id, "Picture", null, new byte[] { 1, 2 });
            _registrationId = new ProcessBLO().Register(_childType.Name).Id;
        }

        /// <summary>
        /// Each helper uses its own unit of work and saves at once, so the returned parameter
        /// already carries its database Id.
        /// </summary>
        private static ProcessParameter CreateParameter(int typeId, string name, string value, byte[] blob = null)
        {
            using (var uow = new ProcessRegistryUnitOfWork())
            {
                var parameter = new ProcessParameter { ProcessTypeId = typeId, Name = name, Value = value, ValueMimeType = blob == null ? null : "image/png" };
                if (blob != null)
                    parameter.Blob = new ProcessParameterBlob { Value = blob };
                uow.GetRepository<ProcessParameter>().Create(parameter);
                uow.SaveChanges();
                return parameter;
            }
        }

        /// <summary>
        /// Every value is stored with text "1", and a blob part is added only when one is given.
        /// </summary>
        private static void CreateValue(int parameterId, int registrationId, byte[] blob = null)
        {
            using (var uow = new ProcessRegistryUnitOfWork())
            {
                var value = new ProcessParameterValue { ProcessParameterId = parameterId, ProcessRegistrationId = registrationId, Value = "1" };
                if (blob != null)
                    value.Blob = new ProcessParameterValueBlob { Value = blob };
                uow.GetRepository<ProcessParameterValue>().Create(value);
                uow.SaveChanges();
            }
        }

        [Fact]
        public void TypeParametersAreInheritedAndTheNearestTypeWins()
        {
            var parameters = _blo.GetParametersByProcessType(_childType.Id);

            // The child sees its own Flag, Picture and Shared plus the parent's Timeout; the
            // parent's Shared is hidden by the child's.
            Assert.Equal(new[] { "Flag", "Picture", "Shared", "Timeout" }, parameters.Select(p => p.Name).OrderBy(n => n));
            Assert.Equal("child", parameters.Single(p => p.Name == "Shared").Value);
            Assert.Equal(new byte[] { 1, 2 }, parameters.Single(p => p.Name == "Picture").Blob.Value);
            // With the second argument true, both Shared rows are returned, the child's and the
            // parent's.
            Assert.Equal(2, _blo.GetParametersByProcessType(_childType.Id, true).Count(p => p.Name == "Shared"));
        }

        [Fact]
        public void RegistrationValuesReplaceTheTypeDefaults()
        {
            // The lower-case name still finds the Shared parameter, so lookup ignores case.
            Assert.True(_blo.SetSpecificParameterValue("shared", "registration", _registrationId));
            Assert.True(_blo.SetSpecificParameterValue("Picture", new byte[] { 9 }, _registrationId));

            var parameters = _blo.GetParametersByProcessRegistration(_registrationId);
            Assert.Equal("registration", parameters.Single(p => p.Name == "Shared").Value);
            Assert.Equal("10", parameters.Single(p => p.Name == "Timeout").Value);
            Assert.Equal(new byte[] { 9 }, _blo.GetParameterValue<byte[]>("Picture", null, _registrationId));

            Assert.True(_blo.SetSpecificParameterValue("Shared", 42, _registrationId));
            Assert.True(_blo.SetSpecificParameterValue("Picture", new byte[] { 8, 7 }, _registrationId));

            Assert.Equal(42, _blo.GetParameterValue<int>("Shared", 0, _registrationId));
            Assert.Equal(new byte[] { 8, 7 }, _blo.GetParameterValue<byte[]>("Picture", null, _registrationId));
            // Two rows remain after four writes, because the second writes for Shared and Picture
            // replaced the first ones instead of adding rows.
            using (var uow = new ProcessRegistryUnitOfWork())
                Assert.Equal(2, uow.GetRepository<ProcessParameterValue>().All().Count(v => v.ProcessRegistrationId == _registrationId));
        }

        [Fact]
        public void ParameterValuesConvertOrFallBackToTheDefault()
        {
            // "TIMEOUT" matches Timeout, and the inherited text "10" converts to the int 10.
            Assert.Equal(10, _blo.GetParameterValue<int>("TIMEOUT", 5, _registrationId));
            Assert.True(_blo.GetParameterValue<bool>("Flag", false, _registrationId));
            Assert.Equal("child", _blo.GetParameterValue<string>("Shared", null, _registrationId));
            Assert.Equal(new byte[] { 1, 2 }, _blo.GetParameterValue<byte[]>("Picture", null, _registrationId));
            // The text "true" cannot convert to int, so the default 7 is returned.
            Assert.Equal(7, _blo.GetParameterValue<int>("Flag", 7, _registrationId));
            Assert.Equal(3, _blo.GetParameterValue<int>("Missing", 3, _registrationId));

            // Registration id 0 throws, while an id with no registration returns null instead.
            Assert.Throws<ArgumentNullException>(() => _blo.GetParametersByProcessRegistration(0));
            Assert.Null(_blo.GetParametersByProcessRegistration(int.MaxValue));
        }

        [Fact]
        public void DefaultValuesAreWrittenOnTheType()
        {
            Assert.True(_blo.SetDefaultParameterValue("Timeout", 20, _parentType.Id));
            Assert.True(_blo.SetDefaultParameterValue("Picture", new byte[] { 5 }, _childType.Id));
            // Timeout belongs to the parent, so writing it on the child type is refused; the
            // registration then reads the parent's new 20.
            Assert.False(_blo.SetDefaultParameterValue("Timeout", 30, _childType.Id));

            Assert.Equal(20, _blo.GetParameterValue<int>("Timeout", 0, _registrationId));
            Assert.Equal(new byte[] { 5 }, _blo.GetParameterValue<byte[]>("Picture", null, _registrationId));
        }

        [Fact]
        public void DeleteParameterDeletesItsValues()
        {
            var parameter = CreateParameter(_childType.Id, "Deleted", "1");
            CreateValue(parameter.Id, _registrationId);

            _blo.DeleteParameter(parameter.Id);

            using (var uow = new ProcessRegistryUnitOfWork())
            {
                // Both reads suppress the default filter, so they also see soft deleted rows; the
                // parameter and its values must be gone entirely.
                Assert.Null(uow.GetRepository<ProcessParameter>().GetById(parameter.Id, true));
                Assert.Empty(uow.GetRepository<ProcessParameterValue>().All(true).Where(v => v.ProcessParameterId == parameter.Id));
            }
        }

        [Fact]
        public void ParameterAndValueRepositoriesRefuseRowsThatBreakTheirRules()
        {
            // "FLAG" clashes with the child's Flag despite the different case, yet the same name
            // is accepted on the parent, so names are unique only within one type.
            var duplicate = Assert.Throws<ValidationException>(() => CreateParameter(_childType.Id, "FLAG", "x"));
            Assert.Contains("Parametr s tímto názvem 'FLAG' již existuje", duplicate.Message);
            CreateParameter(_parentType.Id, "Flag", "x");

            var picture = _blo.GetParametersByProcessType(_childType.Id).Single(p => p.Name == "Picture");
            var flag = _blo.GetParametersByProcessType(_childType.Id).Single(p => p.Name == "Flag");
            // Three bad values are refused: parameter id 0, a value without a blob for the blob
            // parameter Picture, and a blob for the text parameter Flag.
            Assert.Contains("Parametr id=0 ne-existuje", Assert.Throws<ValidationException>(() => CreateValue(0, _registrationId)).Message);
            Assert.Contains("BLOB", Assert.Throws<ValidationException>(() => CreateValue(picture.Id, _registrationId)).Message);
            Assert.Contains("BLOB", Assert.Throws<ValidationException>(() => CreateValue(flag.Id, _registrationId, new byte[] { 1 })).Message);

            CreateValue(flag.Id, _registrationId);
            // A second value for the same parameter and registration is refused.
            Assert.Contains("již existuje", Assert.Throws<ValidationException>(() => CreateValue(flag.Id, _registrationId)).Message);
        }
    }//ConfigTests
}//ns
