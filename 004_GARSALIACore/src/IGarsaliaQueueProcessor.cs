using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GARSALIA.Core
{
    /// <summary>
    /// Takes the batches a GarsaliaQueueConsumer draws from its queue.
    /// </summary>
    public interface IGarsaliaQueueProcessor
    {
        Task ProcessData(List<object> data, CancellationToken cancelToken);
    }
}
