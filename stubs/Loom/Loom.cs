// Stand-in for Frankfort.Threading's Loom: it hands work from other threads to Unity's main thread. The
// engine stand-in runs on one thread, so the work runs at once.
using System;

namespace Frankfort.Threading
{
	public static class Loom
	{
		public static void DispatchToMainThread(Action action) { action(); }
	}
}
