using System;

namespace Export_DJI_Waypoints
{
    /// <summary>
    /// One waypoint of a DJI uav routine, with the values in the order of the CSV header
    /// </summary>
    struct Waypoint
    {
        public double Latitude, Longitude, Altitude, Speed, TimeLimit, YawDegree, HoldTime, StartDelay, Period, RepeatTime, RepeatDistance;
        public string TurnMode;

        public string Waypoint_string
        {
            get
            {
                // Invariant formatting keeps a decimal point under any culture, so 45.5 never
                // becomes "45,5" and adds a column.
                return FormattableString.Invariant($"{Latitude}, {Longitude}, {Altitude}, {Speed}, {TimeLimit}, {YawDegree}, {HoldTime}, {StartDelay}, {Period}, {RepeatTime}, {RepeatDistance}, {TurnMode}");
            }
        }
    }
}
