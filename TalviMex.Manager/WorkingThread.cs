using System.Collections.Generic;
using System.Threading;

namespace TalviMex.Manager
{
	/// <summary>
	/// Lets a long calculation stop at its next check when another thread asks it to.
	/// </summary>
	public static class WorkingThread
	{
		private static readonly HashSet<int> stopRequests = new HashSet<int>();

		/// <summary>
		/// Asks the given thread to stop at its next Verify.
		/// </summary>
		public static void Stop(Thread thread)
		{
			lock (stopRequests)
				stopRequests.Add(thread.ManagedThreadId);
		}

		/// <summary>
		/// Returns false once a stop was asked for the current thread, and clears the request;
		/// with throwException set it throws InterruptCalculationException instead.
		/// </summary>
		public static bool Verify(bool throwException)
		{
			bool stop;
			lock (stopRequests)
				stop = stopRequests.Remove(Thread.CurrentThread.ManagedThreadId);

			if (stop && throwException)
				throw new InterruptCalculationException();

			return !stop;
		}
	}
}
