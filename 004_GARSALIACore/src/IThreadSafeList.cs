using System.Collections.Generic;

namespace GARSALIA.Core
{
    /// <summary>
    /// A list whose members lock; GetLockObject is the lock they take, and whoever holds it may
    /// work on the unsafe list underneath directly.
    /// </summary>
    public interface IThreadSafeList<T> : IList<T>
    {
        object GetLockObject();
        List<T> GetInternalUnSafeList();
    }
}
