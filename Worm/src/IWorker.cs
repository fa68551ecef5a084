namespace Worm;

/// <summary>
/// A worker built by WorkerFactory for a context of type TContext.
/// </summary>
public interface IWorker<TContext>
{
}
