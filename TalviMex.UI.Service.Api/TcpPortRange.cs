/*
 * Takes a snapshot of which local ports in a range are in use, from the system's active TCP
 * connections, TCP listeners and UDP listeners, and answers free-port queries against it. The
 * snapshot is built once in the constructor, so later changes on the machine are seen only by a
 * new instance. The static helpers create a new instance for each check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;

namespace TalviMex.UI.Service.Api
{
	public class TcpPortRange
	{
		private readonly List<int> occupied = new List<int>();

		public IEnumerable<int> Occupied => occupied;

		public int PortFrom { get; }

		public int PortTo { get; }

		public TcpPortRange(int portFrom = 0, int portTo = 65535)
		{
			CheckPort(portFrom, "portFrom");
			CheckPort(portTo, "portTo");
			if (portFrom > portTo)
			{
				// Reversed bounds are swapped, so (5000, 4000) covers 4000 to 5000.
				PortTo = portFrom;
				PortFrom = portTo;
			}
			else
			{
				PortFrom = portFrom;
				PortTo = portTo;
			}

			// Only ports inside the range are kept; the list is then sorted and deduplicated so
			// IsFree can binary-search it.
			var list = new List<int>();
			var globalProps = IPGlobalProperties.GetIPGlobalProperties();

			AddOccupiedPorts(list, globalProps.GetActiveTcpConnections());
			AddOccupiedPorts(list, globalProps.GetActiveTcpListeners());
			AddOccupiedPorts(list, globalProps.GetActiveUdpListeners());

			occupied = SortAndRemoveDuplicates(list);
		}

		public bool IsFree(int port)
		{
			// BinarySearch returns a negative number when the port is absent. Ports outside the
			// range were never recorded, so they count as free.
			return occupied.BinarySearch(port) < 0;
		}

		public int FindFreePort()
		{
			for (int port = PortFrom; port <= PortTo; port++)
			{
				if (IsFree(port))
				{
					return port;
				}
			}

			throw new InvalidOperationException(String.Format("All TCP ports in the range [{0}, {1}] are occupied",
				PortFrom, PortTo));
		}

		/// <summary>
		/// Takes a fresh snapshot every delay until the port's state matches isFree; a zero timeout
		/// returns false without checking.
		/// </summary>
		public static bool WaitForPort(int port, bool isFree, TimeSpan delay, TimeSpan timeout)
		{
			var sw = Stopwatch.StartNew();

			while (sw.Elapsed < timeout)
			{
				if (IsPortFree(port) == isFree)
				{
					return true;
				}

				Thread.Sleep(delay);
			}

			return false;
		}

		public static bool IsPortFree(int port)
		{
			return new TcpPortRange(port, port).IsFree(port);
		}

		private static void CheckPort(int port, string paramName)
		{
			if (port < 0 || port > 65535)
			{
				throw new ArgumentOutOfRangeException(paramName,
					String.Format("{0} value is out of range [{1}, {2}]: {3}", paramName, 0, 65535, port));
			}
		}

		private void AddOccupiedPort(List<int> list, IPEndPoint endPoint)
		{
			if (PortFrom <= endPoint.Port && endPoint.Port <= PortTo)
			{
				list.Add(endPoint.Port);
			}
		}

		private void AddOccupiedPorts(List<int> list, IPEndPoint[] endPoints)
		{
			foreach (IPEndPoint endPoint in endPoints)
			{
				AddOccupiedPort(list, endPoint);
			}
		}

		private void AddOccupiedPorts(List<int> list, TcpConnectionInformation[] connections)
		{
			foreach (TcpConnectionInformation c in connections)
			{
				AddOccupiedPort(list, c.LocalEndPoint);
			}
		}

		/// <summary>
		/// Sorts in place and copies the distinct values, so [3, 1, 3, 2] becomes [1, 2, 3]; an
		/// empty list is returned as is.
		/// </summary>
		protected static List<int> SortAndRemoveDuplicates(List<int> list)
		{
			int n = list.Count;
			if (n == 0) return list;

			list.Sort();

			int i, x0 = list[0];
			var unq = new List<int>(n) { x0 };

			for (i = 1; i < n; i++)
			{
				int x = list[i];
				if (x != x0)
				{
					unq.Add(x);
				}
				x0 = x;
			}

			return unq;
		}
	}
}
