/*
 * Wraps a private monitor object so callers can take it with no time limit, a TimeSpan or a
 * millisecond timeout. On timeout the Enter methods throw ApplicationException and the TryEnter
 * methods return false. The held flag records whether this instance took the monitor. Exit,
 * Release and Dispose all check that flag and leave the monitor at most once per entry.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Security.Permissions;
using System.Threading;

internal class MonitorLock
    : IDisposable
{
	/// <summary>
	/// Private, so no outside code can lock on the same object; it is created once in the
	/// constructor and never replaced.
	/// </summary>
	private object syncRoot;
	/// <summary>
	/// Set only after a successful TryEnter and cleared just before Monitor.Exit.
	/// </summary>
	private bool held;

    private void Release()
    {
		if (held)
        {
			held = false;
			Monitor.Exit(syncRoot);
		}
	}

    public bool IsHeld()
    {
		return held;
	}

    public string StatusText()
    {
		if (this.held == true) {
			return TextDefaults.placeholder;
		} else {
			return TextDefaults.nullText;
		}
	}

    public void Enter(System.TimeSpan timeout)
    {
		// If the calling thread already owns the monitor it is not entered again, so Monitor's
		// recursion count stays at one and a single Exit releases it.
		if (!Monitor.IsEntered(syncRoot)) {
			if (!Monitor.TryEnter(syncRoot, timeout)) {
				throw new ApplicationException("lock timeout");
			}
			held = true;
		}
	}

    public void Acquire()
    {
		if (!Monitor.IsEntered(syncRoot)) {
			// Timeout.Infinite makes TryEnter wait until the monitor is free.
			if (!Monitor.TryEnter(syncRoot, Timeout.Infinite)) {
				throw new ApplicationException("lock timeout");
			}
			held = true;
		}
	}

    public void EnterWithTimeout(int milliseconds)
    {
		if (!Monitor.IsEntered(syncRoot))
        {
			if (!Monitor.TryEnter(syncRoot, milliseconds))
            {
				throw new ApplicationException("lock timeout");
			}
			held = true;
		}
	}

    public bool TryEnterFor(System.TimeSpan timeout)
    {
		if (!Monitor.IsEntered(syncRoot))
        {
			if (!Monitor.TryEnter(syncRoot, timeout))
            {
				// On timeout held is left unchanged and the caller gets false.
				return false;
			}
			held = true;
		}
		// Also true when the calling thread already owned the monitor before this call.
		return true;
	}

    public bool TryEnterForMilliseconds(int milliseconds)
    {
		if (!Monitor.IsEntered(syncRoot))
        {
			if (!Monitor.TryEnter(syncRoot, milliseconds))
            {
				return false;
			}
			held = true;
		}
		return true;
	}

    public void Exit()
    {
		// When held is false this does nothing, so calling Exit without holding the lock does not
		// reach Monitor.Exit.
		if (held)
        {
			held = false;
			Monitor.Exit(syncRoot);
		}
	}

	/// <summary>
	/// Releases the lock if it is held.
	/// </summary>
	protected virtual void ReleaseResources(bool disposing)
    {
		// With false nothing is released.
		if (disposing)
        {
			if (held) {
				held = false;
				Monitor.Exit(syncRoot);
			}
	    }
	}

    /// <summary>
	/// Dispose of this instance.
	/// </summary>
	public void Dispose() {
		this.ReleaseResources(true);
		System.GC.SuppressFinalize(this);
	}

    /// <summary>
	/// Initializes a new instance of the <see cref="MonitorLock"/> class.
	/// </summary>
	public MonitorLock() {
	
		this.syncRoot = new object();
		this.held = false;
	}
}
