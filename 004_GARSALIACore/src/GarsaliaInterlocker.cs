/*
 * A spin lock scoped by using: constructing GarsaliaInterlocker spins until it atomically swaps
 * the shared token's UsingResource from 0 to 1, and Dispose sets it back to 0, so each token has
 * one holder at a time.
 */
using System;
using System.Threading;

namespace GARSALIA.Core
{
	public class GarsaliaInterlockerToken
	{
		public int UsingResource;

		public GarsaliaInterlockerToken ()
		{
		}
	}

	public class GarsaliaInterlocker : IDisposable
	{
		readonly GarsaliaInterlockerToken _token;

		public GarsaliaInterlocker (ref GarsaliaInterlockerToken token)
		{
			_token = token;

			// Acquire a resource
			SpinWait spinWait = new SpinWait();
			while (true)
			{
				if (Interlocked.Exchange(ref _token.UsingResource, 1) == 0)
				{
					return;
				}
				spinWait.SpinOnce();
			}
		}

		public void Dispose()
		{
			// Release a resource
			Interlocked.Exchange(ref _token.UsingResource, 0);
		}
	}
}
