// Stand-in for Zenject's signals: a signal's Event is raised by its nested Trigger's Fire (bound by BindSignal/BindTrigger).
using System;

namespace Zenject.Commands
{
	internal interface ISignalTrigger
	{
		void SetSignal(object signal);
	}

	public class Signal
	{
		public event Action Event;

		internal void Raise()
		{
			Event?.Invoke();
		}

		public abstract class TriggerBase : ISignalTrigger
		{
			private Signal signal;

			void ISignalTrigger.SetSignal(object signal)
			{
				this.signal = (Signal)signal;
			}

			public void Fire()
			{
				signal.Raise();
			}
		}
	}

	public class Signal<TParam1>
	{
		public event Action<TParam1> Event;

		internal void Raise(TParam1 param1)
		{
			Event?.Invoke(param1);
		}

		public abstract class TriggerBase : ISignalTrigger
		{
			private Signal<TParam1> signal;

			void ISignalTrigger.SetSignal(object signal)
			{
				this.signal = (Signal<TParam1>)signal;
			}

			public void Fire(TParam1 param1)
			{
				signal.Raise(param1);
			}
		}
	}

	public class Signal<TParam1, TParam2>
	{
		public event Action<TParam1, TParam2> Event;

		internal void Raise(TParam1 param1, TParam2 param2)
		{
			Event?.Invoke(param1, param2);
		}

		public abstract class TriggerBase : ISignalTrigger
		{
			private Signal<TParam1, TParam2> signal;

			void ISignalTrigger.SetSignal(object signal)
			{
				this.signal = (Signal<TParam1, TParam2>)signal;
			}

			public void Fire(TParam1 param1, TParam2 param2)
			{
				signal.Raise(param1, param2);
			}
		}
	}

	public class Signal<TParam1, TParam2, TParam3>
	{
		public event Action<TParam1, TParam2, TParam3> Event;

		internal void Raise(TParam1 param1, TParam2 param2, TParam3 param3)
		{
			Event?.Invoke(param1, param2, param3);
		}

		public abstract class TriggerBase : ISignalTrigger
		{
			private Signal<TParam1, TParam2, TParam3> signal;

			void ISignalTrigger.SetSignal(object signal)
			{
				this.signal = (Signal<TParam1, TParam2, TParam3>)signal;
			}

			public void Fire(TParam1 param1, TParam2 param2, TParam3 param3)
			{
				signal.Raise(param1, param2, param3);
			}
		}
	}

	public class Signal<TParam1, TParam2, TParam3, TParam4>
	{
		public event Action<TParam1, TParam2, TParam3, TParam4> Event;

		internal void Raise(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4)
		{
			Event?.Invoke(param1, param2, param3, param4);
		}

		public abstract class TriggerBase : ISignalTrigger
		{
			private Signal<TParam1, TParam2, TParam3, TParam4> signal;

			void ISignalTrigger.SetSignal(object signal)
			{
				this.signal = (Signal<TParam1, TParam2, TParam3, TParam4>)signal;
			}

			public void Fire(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4)
			{
				signal.Raise(param1, param2, param3, param4);
			}
		}
	}
}
