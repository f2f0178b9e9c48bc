using System;

namespace torsaFen.MissionStorage
{
    /// <summary>One saved state of the mission in the undo history, with the time it was taken.</summary>
    public interface IMemento
    {
        MissionOriginator GetState();

        DateTime GetDate();
    }
}
