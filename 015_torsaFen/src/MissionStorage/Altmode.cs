namespace torsaFen.MissionStorage
{
    /// <summary>
    /// The planner's own command ids of a survey grid and a corridor item. They are not MAVLink
    /// commands: such an item is sent as the waypoints it generates. One pair of numbers under
    /// the names the code reads (MavCmd.SurveyGridPattern/CorridorGridPattern, QGCSurveyMission).
    /// </summary>
    public enum Altmode : ushort
    {
        Grid = (ushort)MavLinkNet.MavCmd.SurveyGridPattern,
        Corridor = (ushort)MavLinkNet.MavCmd.CorridorGridPattern,
    }

    /// <summary>The same ids as <see cref="Altmode"/>, by the names of the map's planner tools.</summary>
    public enum QGCSurveyMission : ushort
    {
        Survey = (ushort)Altmode.Grid,
        Corridor = (ushort)Altmode.Corridor,
    }
}
