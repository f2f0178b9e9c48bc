using System.Collections.Generic;
using System.Linq;

namespace torsaFen.MissionStorage
{
	/// <summary>
	/// Undo history of at most 20 snapshots; current indexes the one last restored or saved.
	/// </summary>
	internal class Caretaker
	{
		private MissionOriginator _originator;
		private List<IMemento> _mementos = new List<IMemento>();
		private bool _undo;

		public Caretaker(MissionOriginator originator)
		{
			this._originator = originator;
		}

		private int _current;

		private int current
		{
			get { return _current; }
			set { _current = value; }
		}

		public void Reset()
		{
			_mementos.Clear();
			_current = 0;
		}

		public void TruncateToCurrent()
		{
			if (_current + 1 >= _mementos.Count) // nothing to truncate
				return;
			_mementos.RemoveRange(_current + 1, (_mementos.Count - _current - 1));
		}


		public void Backup()
		{
			// A save made after an undo or redo drops the redo branch first.
			if (_undo)
			{
				TruncateToCurrent(); // we are saving but not on last memento - delete all mementos from current+1
				_undo = false;
			}
			_mementos.Add(_originator.Save());
			// Dropping the oldest keeps current pointing at the newest snapshot.
			if (_mementos.Count > 20) // remove oldest one
				_mementos.RemoveAt(0);
			current = _mementos.Count() - 1;
		}

		public void LoadIfEmpty()
		{
			if (_mementos.Count != 0)
				return;
			_mementos.Add(_originator.Save());
			current = 0;
		}
		
		/// <summary>
		/// Compares the bounds of each item with the newest snapshot. Returns true when nothing is
		/// saved or none of the bounds changed, and false when a count or a point differs.
		/// </summary>
		public bool IsFakedBoundChange()
		{
			if (_mementos.Count == 0) // no saved memento
				return true;
			var position = _mementos.Count - 1;
			foreach (var pair in _originator._waypoints.Select((t, i) => new {Waypoint = t, Index = i}))
			{
				if (pair.Waypoint.Bounds != null)
				{
					// The snapshot must hold at least as many items as the current state, or this
					// index throws.
					var boundsOther = _mementos[position].GetState()._waypoints[pair.Index].Bounds;
					if (boundsOther == null)
						return true; // other point is null but is not null in current state
					if (pair.Waypoint.Bounds.Count != boundsOther.Count)
						return false; // other point has other amount of bounds than us
					foreach (var boundsPair in pair.Waypoint.Bounds.Select((t, i) => new {PointLatLngAlt = t, Index = i}))
					{
						if (!boundsPair.PointLatLngAlt.Equals(boundsOther[boundsPair.Index]))
							return false; // points are not matches in current and saved state
					}
				}
			}
			return true;
		}

		public void Undo()
		{
			if (_mementos.Count == 0)
				return;
			try
			{
				if (current - 1 >= 0 && current - 1 < _mementos.Count)
				{
					current--;
					_originator.Restore(_mementos[current]);
					_undo = true;
				}
			}
			catch (System.Exception)
			{
				// If a restore throws, the undo is retried one step further back; current has
				// already moved down.
				Undo();
			}
		}

		public void Redo()
		{
			try
			{
				if (current + 1 >= 0 && current + 1 < _mementos.Count)
				{
					current++;
					_originator.Restore(_mementos[current]);
					_undo = true;
				}
			}
			catch (System.Exception)
			{
				Redo();
			}
		}
	}
}
