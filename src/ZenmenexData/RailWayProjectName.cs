namespace ZenmenexData
{
    /// <summary>
    /// 项目类型, chosen by the option of the key-in that opens the project structure tree.
    /// </summary>
    public enum RailWayProjectName
    {
        站场,
        路基,
        或权线
    }
}
