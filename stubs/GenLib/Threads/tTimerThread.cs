// Replacement of the maker's general library (GenLib, not to be had): a background thread that raises
// TimerEvent at its interval, or at once when FireNow is set.
using System;
using System.Threading;

namespace GenLib.Threads
{
	public class tTimerThread
	{
		public delegate void TimerDelegate();
		public event TimerDelegate TimerEvent;
		readonly AutoResetEvent _wake = new AutoResetEvent(false);
		readonly string _name;
		readonly int _interval;
		volatile bool _active, _stop;

		public tTimerThread(string name, int intervalMs)
		{
			_name = name;
			_interval = intervalMs;
		}

		/// True from Start until the thread has finished its last event after Stop.
		public bool TimerActive
		{
			get { return _active; }
		}

		public bool FireNow
		{
			set { if (value) _wake.Set(); }
		}

		public void Start()
		{
			_stop = false;
			_active = true;
			new Thread(Loop) { IsBackground = true, Name = _name }.Start();
		}

		public void Stop()
		{
			_stop = true;
			_wake.Set();
		}

		void Loop()
		{
			while (!_stop)
			{
				_wake.WaitOne(_interval);
				if (_stop) break;
				try
				{
					if (TimerEvent != null) TimerEvent();
				}
				catch (Exception ex)
				{
					Log.Add(_name + " thread: " + ex, "tTimerThread");
				}
			}
			_active = false;
		}
	}
}
