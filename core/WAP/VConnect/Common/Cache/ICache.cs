/*
 * Defines a string-keyed cache contract for reference-type items: get, add, remove, check, clear.
 */
namespace SelbeLix.WAP.VConnect.Common.Cache
{
    public interface ICache<T> where T : class
    {
        T GetItem(string key);

        void AddItem(string key, T item);

        bool RemoveItem(string key);

        bool Contains(string key);

        void ClearAll();
    }
}
