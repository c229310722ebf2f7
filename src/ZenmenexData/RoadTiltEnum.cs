namespace ZenmenexData
{
    /// <summary>
    /// 路面横坡方向 of a bed section. It is stored as an int in
    /// StationBedSurfaceParameter.TiltDirction and cast back; the code names no member.
    /// </summary>
    public enum RoadTiltEnum
    {
    }
}
