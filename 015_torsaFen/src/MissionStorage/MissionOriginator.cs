/*
 * Holds a mission's waypoints, geofences and rally points and snapshots them as mementos. Save
 * wraps this object in a ConcreteMemento, and Restore replaces each list with a deep copy of that
 * memento's lists.
 */
using System;
using System.Collections.Generic;

namespace torsaFen.MissionStorage
{
    [Serializable]
    public class MissionOriginator
    {
        public List<GenericMissionItem> _waypoints = new List<GenericMissionItem>();
        public List<GeoFence> _geofences = new List<GeoFence>();
        public List<RallyPoint> _rallypoints = new List<RallyPoint>();

        public MissionOriginator()
        {
        }

        public IMemento Save()
        {
            return new ConcreteMemento(this);
        }

        public void Restore(IMemento memento)
        {
            // Any other memento type is ignored, so the current lists stay unchanged.
            if (memento is ConcreteMemento)
            {
                _waypoints = Common.DeepCopy(memento.GetState()._waypoints);
                _geofences = Common.DeepCopy(memento.GetState()._geofences);
                _rallypoints = Common.DeepCopy(memento.GetState()._rallypoints);
            }
        }
    }
}
