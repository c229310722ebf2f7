namespace ZenmenexData
{
    /// <summary>
    /// 水沟断面处的排水方向, from the signs of the longitudinal slopes before and after it.
    /// </summary>
    public enum DrainageDirection
    {
        None = 0,
        Left,
        Right,
        UnilateralOblique,
        OppositeSlope
    }
}
