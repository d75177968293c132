// Stand-in for Frankfort.Threading's Loom: worker threads, and work handed from them to Unity's main thread.
// The main thread is the one running the engine stand-in's frames: work dispatched from it runs at once,
// work dispatched from another thread waits in a queue that the next frame runs (the caller may wait for it).
// The app's end (Engine.Reset) ends the worker threads, as a closed app's process takes them along.
using System;
using System.Threading;
using Frankfort.Threading.Internal;

namespace Frankfort.Threading
{
	public delegate void ThreadDispatchDelegate();
	public delegate object ThreadDispatchDelegateReturn();

	public static class Loom
	{
		public static bool CheckIfMainThread() { return MainThreadDispatcher.IsMainThread; }

		/// <summary>False once the app is paused or asked to quit: worker loops stop then.</summary>
		public static bool CheckUnityActive() { return !UnityEngine.Engine.IsPaused && !UnityEngine.Application.QuitRequested; }

		public static void DispatchToMainThread(ThreadDispatchDelegate dispatchCall, bool waitForExecution = false, bool safeMode = true)
		{
			MainThreadDispatcher.Run(() => { dispatchCall(); return null; }, waitForExecution, safeMode);
		}

		public static object DispatchToMainThreadReturn(ThreadDispatchDelegateReturn dispatchCall, bool safeMode = true)
		{
			return MainThreadDispatcher.Run(() => dispatchCall(), true, safeMode);
		}

		public static Thread StartSingleThread(ThreadStart targetMethod, ThreadPriority priority = ThreadPriority.Normal, bool autoStartThread = true)
		{
			var thread = new Thread(targetMethod) { IsBackground = true, Priority = priority };
			MainThreadDispatcher.Started(thread);
			if (autoStartThread) thread.Start();
			return thread;
		}
	}
}

namespace Frankfort.Threading.Internal
{
	/// <summary>The queue of work for the main thread, run by the engine stand-in once a frame.</summary>
	public static class MainThreadDispatcher
	{
		class Job { public Func<object> work; public bool safeMode; public object result; public readonly ManualResetEventSlim done = new ManualResetEventSlim(); }

		static readonly object gate = new object();
		static readonly System.Collections.Generic.Queue<Job> queue = new System.Collections.Generic.Queue<Job>();
		static readonly System.Collections.Generic.List<Thread> workers = new System.Collections.Generic.List<Thread>();

		static MainThreadDispatcher()
		{
			UnityEngine.Engine.OnFrame += RunQueued;
			UnityEngine.Engine.OnEnd += EndWorkers;
		}

		internal static void Started(Thread worker) { lock (gate) workers.Add(worker); }

		/// <summary>
		/// The app's end: its worker threads are interrupted (out of their sleeps and waits) and waited for, so none
		/// outlives its scene, nor uses the database that is closed after the scene, nor sends to the next start.
		/// </summary>
		static void EndWorkers()
		{
			Thread[] ending;
			lock (gate) { ending = workers.ToArray(); workers.Clear(); }
			foreach (var worker in ending)
				if (worker.IsAlive) worker.Interrupt();
			foreach (var worker in ending)
				if (worker.IsAlive) worker.Join(TimeSpan.FromSeconds(30));
			lock (gate) queue.Clear();
		}

		public static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == UnityEngine.Engine.MainThreadId; } }

		internal static object Run(Func<object> work, bool wait, bool safeMode)
		{
			if (IsMainThread) return Execute(new Job { work = work, safeMode = safeMode });
			var job = new Job { work = work, safeMode = safeMode };
			lock (gate) queue.Enqueue(job);
			if (!wait) return null;
			job.done.Wait();
			return job.result;
		}

		static object Execute(Job job)
		{
			try { job.result = job.work(); }
			catch (Exception e) { if (!job.safeMode) throw; UnityEngine.Debug.LogException(e); }
			finally { job.done.Set(); }
			return job.result;
		}

		static void RunQueued()
		{
			while (true)
			{
				Job job;
				lock (gate) { if (queue.Count == 0) return; job = queue.Dequeue(); }
				Execute(job);
			}
		}
	}
}
