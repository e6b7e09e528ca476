/*
 * Provides a base for background workers. A derived class supplies OnProcessData, and the consumer
 * created by StartProcessor calls ProcessData with batches taken from the queue. ProcessData
 * always runs marker processing after the derived handler, and that marker processing is what
 * releases WaitForCompletion. Pause, resume, shield and wait calls are all forwarded to the one
 * queue object, so this class keeps no state besides the consumer and a disposed flag.
 * StartProcessor must run before IsQueueConsumerThreadTheCurrentThread is used, because
 * queueConsumer stays null until then.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GARSALIA.Core;

// All descendants of this base class must ensure concurrent calls to ProcessData do not cause any issues.
// If data depends on other data, this dependent data must be passed to the processor in the same ProcessData call
// so that the processor doesn't return from the ProcessData call until all data in the marker section is processed.
public abstract class GarsaliaQueueProcessor : IGarsaliaQueueProcessor, IDisposable
{
	//--------------------------------------------------------------------------------
	// CTOR
	//--------------------------------------------------------------------------------

	protected GarsaliaQueueProcessor(GarsaliaQueue queueToProcess)
	{
		// Construction does not start consuming. Nothing is delivered to OnProcessData until a
		// derived class calls StartProcessor.
		this.queueToProcess = queueToProcess;
	}

	protected void StartProcessor(ThreadPriority priority = ThreadPriority.Normal)
	{
		// Passes this processor to the consumer together with the queue it reads, and the consumer
		// calls back into ProcessData. Each call assigns a new consumer to the field.
		queueConsumer = new GarsaliaQueueConsumer(queueToProcess, this, priority);
	}

	//--------------------------------------------------------------------------------
	// Process Data
	//--------------------------------------------------------------------------------

	protected abstract Task OnProcessData(List<object> data, CancellationToken cancelToken);
	public async Task ProcessData(List<object> data, CancellationToken cancelToken)
	{
		// The finally block runs marker processing even when OnProcessData throws or is cancelled.
		// Any exception still propagates to the caller after the markers are handled.
		try
		{
			await OnProcessData(data, cancelToken);
		}
		finally
		{
			// any marked entries contained in the processed data should be notified
			// these entries are what will unblock WaitForCompletion()
			GarsaliaQueue.ProcessQueueMarkers(data);
		}
	}

	//--------------------------------------------------------------------------------
	// Queue Shield
	//--------------------------------------------------------------------------------

	protected bool QueueShieldActive => queueToProcess.ShieldActive;
	/// <summary>
	/// Shield state lives on the queue, not here. Derived classes read it through
	/// QueueShieldActive.
	/// </summary>
	public void ActivateQueueShield() => queueToProcess.ActivateShield();
	public void DeactivateQueueShield() => queueToProcess.DeactivateShield();

	//--------------------------------------------------------------------------------
	// Wait for Completion - Marker methods
	//--------------------------------------------------------------------------------

	public void WaitForCompletion() => queueToProcess.MarkQueueAndWaitForMarkerToBeProcessed(false);

	//--------------------------------------------------------------------------------
	// Pause and Resume
	//--------------------------------------------------------------------------------

	public void PauseThread() => queueToProcess.PauseQueue();
	/// <summary>
	/// emptyQFirst defaults to false and is passed straight to the queue.
	/// </summary>
	public void ResumeThread(bool emptyQFirst = false) => queueToProcess.ResumeQueue(emptyQFirst);
	public bool Paused => queueToProcess.Paused;

	//--------------------------------------------------------------------------------
	// Queue Consumer Thread Checking
	//--------------------------------------------------------------------------------

	public bool IsQueueConsumerThreadTheCurrentThread() => queueConsumer.IsQueueConsumerThreadTheCurrentThread();

	//--------------------------------------------------------------------------------
	// IDisposable Support
	//--------------------------------------------------------------------------------

	bool _disposed;
	/// <summary>
	/// The flag is set before the disposing check. A repeated call by either path therefore returns
	/// at once, and the finalizer path (disposing false) never touches the consumer.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (_disposed)
			return;
		_disposed = true;

		if (!disposing)
			return;

		// The null-conditional covers a processor whose StartProcessor was never called. The queue
		// itself is not disposed here.
		queueConsumer?.Dispose();
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	#region Implementation Details

	//--------------------------------------------------------------------------------
	// Queue Consumer
	//--------------------------------------------------------------------------------

	// The threaded queue consumer used to consume data sent to this Processor on a background thread.
	GarsaliaQueueConsumer queueConsumer;

	// The queue that this Processor will consume data from using the queueConsumer.
	protected readonly GarsaliaQueue queueToProcess;

	#endregion
}
