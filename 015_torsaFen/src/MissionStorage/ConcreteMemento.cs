/*
 * Holds a deep copy of a MissionOriginator taken at construction, plus the local time of capture,
 * and GetState returns that copy itself.
 */
using System;

namespace torsaFen.MissionStorage
{
	internal class ConcreteMemento : IMemento
	{
		private MissionOriginator _state;
		private DateTime _dateTime;

		public ConcreteMemento(MissionOriginator state)
		{
			this._state = Common.DeepCopy<MissionOriginator>(state);
			_dateTime = DateTime.Now;
		}

		public DateTime GetDate()
		{
			return _dateTime;
		}

		public MissionOriginator GetState()
		{
			return this._state;
		}
	}
}
