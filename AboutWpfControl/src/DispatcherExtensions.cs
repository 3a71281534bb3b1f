/*
 * Runs an action on the dispatcher's thread, directly when already there, otherwise through a
 * blocking Invoke.
 */
using System;
using System.Windows.Threading;

namespace AboutWpfControl
{
	public static class DispatcherExtensions
	{
		public static void DispatchInvoke(this Dispatcher dispatcher, Action action, params object[] args)
		{
			if (dispatcher.CheckAccess())
				action.Invoke();
			else
				dispatcher.Invoke(action, args);
		}
	}
}
