namespace Game
{
    /// <summary>
    /// NONE is 0, nothing chosen yet. The lower-case names are the tooltip answers' suffixes.
    /// </summary>
    public enum GB_ConditionType
    {
        NONE = 0,
        IR1,
        IR2,
        PRESSION,
        TIMER
    }
}
