// Replacement of the maker's general library (GenLib, not to be had): runs an operation until it succeeds,
// with growing waits between attempts; a WinForms timer drives it, so every event comes on the UI thread.
using System;
using System.Windows.Forms;

namespace GenLib.Utils
{
	public class AutoRetryOperation
	{
		public const int InfinitAttempt = -1;
		public enum State { Idle, Running, Postponed, Finished }
		public enum OperationResult { Failed, Succ }

		public class OperationArgs
		{
			public int Attempt;
			public OperationResult Result = OperationResult.Failed;
			public object ResultTag;
			public bool StopTrying;
		}

		public class StatusArgs : EventArgs
		{
			public int Interval;
			public object ResultTag;
		}

		public delegate void Operation(object sender, OperationArgs args);
		public delegate void StatusEventHandler(object sender, StatusArgs args);

		public event StatusEventHandler Succ, BeforeNextRetry, MaxAttemptExceeded, MaxDurationExceeded, Stopped, Finished;

		public int MinInterval = 5;
		public int MaxInterval = 60;
		public int MaxAttempt = InfinitAttempt;
		public TimeSpan MaxDuration = TimeSpan.Zero;
		public bool RaiseBeforeRetryEverySecond;
		public int Attempt { get; private set; }
		public State CurrState { get; private set; }

		readonly Operation _operation;
		readonly object _sender;
		readonly bool _tryAtStart;
		readonly Timer _timer = new Timer();
		DateTime _started, _due;
		int _nextInterval;
		object _lastTag;

		/// With tryAtStart false the first attempt waits MinInterval.
		public AutoRetryOperation(Operation operation, object sender, bool tryAtStart)
		{
			_operation = operation;
			_sender = sender;
			_tryAtStart = tryAtStart;
			_timer.Interval = 1000;
			_timer.Tick += Timer_Tick;
		}

		public TimeSpan Elapsed
		{
			get { return DateTime.Now - _started; }
		}

		public void Start()
		{
			_started = DateTime.Now;
			Attempt = 0;
			_nextInterval = Math.Max(1, MinInterval);
			if (_tryAtStart) Run();
			else Postpone(_nextInterval);
		}

		public void Stop()
		{
			if (CurrState == State.Running || CurrState == State.Postponed) Finish(Stopped);
		}

		public void RetryNow()
		{
			if (CurrState != State.Postponed) return;
			_timer.Stop();
			Run();
		}

		void Run()
		{
			CurrState = State.Running;
			OperationArgs args = new OperationArgs();
			args.Attempt = ++Attempt;
			_operation(_sender, args);
			_lastTag = args.ResultTag;
			if (CurrState != State.Running) return;
			if (args.Result == OperationResult.Succ) Finish(Succ);
			else if (args.StopTrying) Finish(Stopped);
			else if (MaxAttempt != InfinitAttempt && Attempt >= MaxAttempt) Finish(MaxAttemptExceeded);
			else if (MaxDuration > TimeSpan.Zero && Elapsed >= MaxDuration) Finish(MaxDurationExceeded);
			else
			{
				int interval = _nextInterval;
				_nextInterval = Math.Min(Math.Max(1, MaxInterval), _nextInterval * 2);
				Postpone(interval);
			}
		}

		void Postpone(int seconds)
		{
			CurrState = State.Postponed;
			_due = DateTime.Now.AddSeconds(seconds);
			Raise(BeforeNextRetry, seconds);
			if (CurrState == State.Postponed) _timer.Start();
		}

		void Timer_Tick(object sender, EventArgs e)
		{
			int left = (int)Math.Ceiling((_due - DateTime.Now).TotalSeconds);
			if (left <= 0)
			{
				_timer.Stop();
				Run();
			}
			else if (RaiseBeforeRetryEverySecond)
			{
				Raise(BeforeNextRetry, left);
			}
		}

		void Finish(StatusEventHandler ending)
		{
			_timer.Stop();
			CurrState = State.Finished;
			Raise(ending, 0);
			Raise(Finished, 0);
		}

		void Raise(StatusEventHandler handler, int interval)
		{
			if (handler != null) handler(this, new StatusArgs { Interval = interval, ResultTag = _lastTag });
		}
	}
}
