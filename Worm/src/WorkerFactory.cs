/*
 * Base for factories that build workers of type T by key, passing each worker the context given at
 * construction.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace Worm
{
    public abstract class WorkerFactory<T, TContext> : IWorkerFactory
        where T : IWorker<TContext>
    {
        private readonly TContext _context;

        protected WorkerFactory() { }

        protected WorkerFactory(TContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Every indexer read calls CreateWorker again; with the parameterless constructor the
        /// context is its default value.
        /// </summary>
        public T this[object key] => CreateWorker(key, _context);

        public abstract Dictionary<object, string> Keys { get; }
        public Type WorkerType => typeof(T);
        protected abstract T CreateWorker(object key, TContext context);
    }
}
