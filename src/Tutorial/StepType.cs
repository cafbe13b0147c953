namespace Tutorial
{
    /// <summary>
    /// NONE is 0, the value of an unset StepType.
    /// </summary>
    public enum StepType
    {
        NONE,
        POPUP,
        ACTION,
        NEW_PHASE
    }
}
