using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using Welnevel.Model.Core.Infrastructure.API;
using Welnevel.Model.Core.Stores.API;

namespace Welnevel.Model.Core.Repositories
{
    /// <summary>
    /// Repository over a store; an optional default filter hides rows (e.g. soft deleted ones) from
    /// All and GetById unless the caller suppresses it.
    /// </summary>
    public class GenericRepository<T> : IGenericRepository<T> where T : class, IBaseEntity
    {
        private readonly IStoreAsync<T> _store;
        private readonly Expression<Func<T, bool>> _defaultFilter;
        private readonly List<string> _errors = new List<string>();

        public GenericRepository(IStoreAsync<T> store)
        {
            _store = store;
        }

        public GenericRepository(IStoreAsync<T> store, Expression<Func<T, bool>> defaultFilter) : this(store)
        {
            _defaultFilter = defaultFilter;
        }

        public IQueryable<T> All(bool supressDefaultFilter = false)
        {
            var query = _store.Queryable();
            return (supressDefaultFilter || _defaultFilter == null) ? query : query.Where(_defaultFilter);
        }//All

        public virtual T GetById(int id, bool supressDefaultFilter = false)
        {
            return this.All(supressDefaultFilter).FirstOrDefault(e => e.Id == id);
        }//GetById

        /// <summary>
        /// Validates the entity, stamps Created and adds it; a failed validation throws a
        /// ValidationException with every reported message.
        /// </summary>
        public virtual void Create(T entity)
        {
            _errors.Clear();
            this.ValidateCreate(entity);
            if (_errors.Count > 0)
                throw new ValidationException(string.Join(Environment.NewLine, _errors));

            if (entity is IRecordBaseEntity record)
                record.Created = DateTime.Now;

            _store.Add(entity);
        }//Create

        /// <summary>
        /// A new entity (Id 0) is created; otherwise Edited is stamped and the entity's changes are
        /// saved with the unit of work, unless the default filter hides its row.
        /// </summary>
        public virtual void Update(T entity, bool supressDefaultFilter = false)
        {
            if (entity.Id == 0)
            {
                this.Create(entity);
                return;
            }

            if (!this.All(supressDefaultFilter).Any(e => e.Id == entity.Id))
                return;

            if (entity is IRecordBaseEntity record)
                record.Edited = DateTime.Now;

            _store.Attach(entity);
        }//Update

        /// <summary>
        /// Soft deletes an ILightDeletableEntity, removes any other.
        /// </summary>
        public void Delete(T entity)
        {
            if (entity is ILightDeletableEntity deletable)
            {
                deletable.IsDeleted = true;
                if (entity is IRecordBaseEntity record)
                    record.Edited = DateTime.Now;
            }
            else _store.Remove(entity);
        }//Delete

        public void Delete(int id)
        {
            var entity = this.GetById(id, true);
            if (entity != null)
                this.Delete(entity);
        }//Delete

        public void Reload(T entity)
        {
            _store.Reload(entity);
        }//Reload

        /// <summary>
        /// Rules checked before an entity is created; report each broken one with ReportError.
        /// </summary>
        public virtual void ValidateCreate(T entity)
        {
        }//ValidateCreate

        protected void ReportError<TProperty>(Expression<Func<T, TProperty>> property, string message)
        {
            _errors.Add(message);
        }//ReportError

        public IStoreAsync<T2> GetStore<T2>() where T2 : class
        {
            return _store.UnitOfWork.GetStore<T2>();
        }

        public IGenericRepository<T2> GetRepository<T2>() where T2 : class, IBaseEntity
        {
            return _store.UnitOfWork.GetRepository<T2>();
        }
    }//GenericRepository
}//ns
