/*
 * Three registries map an event value to handlers: plain actions, actions taking an object
 * payload, and asynchronous handlers taking a payload. Register stores an (event, handler) pair
 * and returns an IDisposable that removes that same pair. Fire calls each handler whose stored
 * event equals the fired one. Dispose fires the manager's dispose event once, after which Register
 * throws.
 */
using System;
using System.Linq;

namespace GARSALIA.Core
{
	public class EventManager<TEventType> : IDisposable
	{
		readonly GarsaliaThreadSafeList<(TEventType, Action)> _actions = new GarsaliaThreadSafeList<(TEventType, Action)>();
		/// <summary>
		/// Event value fired on disposal; it also names the manager in the disposed-exception
		/// message.
		/// </summary>
		private readonly TEventType _disposeEvent;
		private bool _disposed = false;

		public EventManager(TEventType disposeEvent)
		{
			_disposeEvent = disposeEvent;
		}

		/// <summary>Registers an event, with the same event and action cannot be registered twice.</summary>
		public IDisposable Register(TEventType evt, Action action)
		{
			if (_disposed)
				throw new ObjectDisposedException($"EventManager.Register called on Disposed EventManager ({_disposeEvent}).");
			var toAdd = (evt, action);
			// The returned token removes exactly this tuple; when AddIfNew reports the pair as not
			// added, null comes back, so callers must null-check before disposing.
			if (_actions.AddIfNew(toAdd)) return new DisposeAction(() => _actions.Remove(toAdd));
			return null;
		}

		public void Fire(TEventType evt)
		{
			// ToList copies the matching pairs before any handler runs, so a handler that
			// registers or disposes a registration does not alter this loop; entries with a null
			// event key never match, and a throwing handler stops the rest.
			foreach (var (e, act) in _actions.Where(entry => entry.Item1 != null && entry.Item1.Equals(evt)).ToList())
			{
				act?.Invoke();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (_disposed) return;
			// The flag is set before firing, so a handler that calls Dispose again returns at once
			// instead of firing the dispose event a second time.
			_disposed = true;
			if (!disposing) return;
			Fire(_disposeEvent);
		}
	}

	public class AsyncEventManager<TEventType> : IDisposable
	{
		readonly GarsaliaThreadSafeList<(TEventType, Func<object, System.Threading.Tasks.Task>)> _actions = new GarsaliaThreadSafeList<(TEventType, Func<object, System.Threading.Tasks.Task>)>();
		private readonly TEventType _disposeEvent;
		private bool _disposed = false;

		public AsyncEventManager(TEventType disposeEvent)
		{
			_disposeEvent = disposeEvent;
		}

		/// <summary>Registers an event, with the same event and action cannot be registered twice.</summary>
		public IDisposable Register(TEventType evt, Func<object, System.Threading.Tasks.Task> action)
		{
			if (_disposed)
				throw new ObjectDisposedException($"AsyncEventManager.Register called on Disposed EventManager ({_disposeEvent}).");
			var toAdd = (evt, action);
			if (_actions.AddIfNew(toAdd)) return new DisposeAction(() => _actions.Remove(toAdd));
			return null;
		}

		public async System.Threading.Tasks.Task Fire(TEventType evt, object payload)
		{
			if (_actions == null)
				return;
			// Handlers are awaited one at a time, so each starts only after the previous task
			// completes, and a faulted task ends the loop.
			foreach (var (e, act) in _actions.Where(entry => entry.Item1 != null && entry.Item1.Equals(evt)).ToList())
			{
				if (act != null)
					await act.Invoke(payload);
			}
		}
		public void Dispose()
		{
			// waits for the dispose handlers, so they have finished and their failures reach the caller
			Dispose(true).GetAwaiter().GetResult();
			GC.SuppressFinalize(this);
		}

		private async System.Threading.Tasks.Task Dispose(bool disposing)
		{

			if (_disposed) return;
			_disposed = true;
			if (!disposing) return;

			// The manager itself is the payload, letting dispose handlers tell which manager is
			// going away.
			await Fire(_disposeEvent, this);
		}
	}
	
	public class EventManagerWithParameter<TEventType> : IDisposable
	{
		private readonly GarsaliaThreadSafeList<(TEventType, Action<object>)> _actions = new GarsaliaThreadSafeList<(TEventType, Action<object>)>();
		private readonly TEventType _disposeEvent;
		private bool _disposed = false;

		public EventManagerWithParameter(TEventType disposeEvent)
		{
			_disposeEvent = disposeEvent;
		}

		/// <summary>Registers an event, with the same event and action cannot be registered twice.</summary>
		public IDisposable Register(TEventType evt, Action<object> action)
		{
			if (_disposed)
				throw new ObjectDisposedException($"EventManagerWithParameter.Register called on Disposed EventManager ({_disposeEvent}).");
			var toAdd = (evt, action);
			if (_actions.AddIfNew(toAdd)) return new DisposeAction(() => _actions.Remove(toAdd));
			return null;
		}

		public void Fire(TEventType evt, object payload)
		{
			foreach (var (e, act) in _actions.Where(entry => entry.Item1 != null && entry.Item1.Equals(evt)).ToList())
				act?.Invoke(payload);
		}
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (_disposed) return;
			_disposed = true;
			if (!disposing) return;
			Fire(_disposeEvent, this);
		}
	}
}
