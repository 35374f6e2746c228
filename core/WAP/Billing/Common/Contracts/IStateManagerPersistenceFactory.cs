/*
 * Creates state persistence providers. Each one is IDisposable, so the caller of Create owns it
 * and disposes it.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IStateManagerPersistenceFactory
    {
        IStateManagerPersistenceProvider Create();
    }
}
