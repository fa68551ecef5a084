/*
 * Describes a worker by its Type and a map from object keys to strings.
 */
using System;
using System.Collections.Generic;

namespace Worm;

public interface IWorkerFactory
{
    Dictionary<object, string> Keys { get; }
    Type WorkerType { get; }
}
