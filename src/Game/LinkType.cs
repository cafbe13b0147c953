namespace Game
{
    /// <summary>
    /// IN is 0, OUT 1 and BOTH 2; reordering changes these values.
    /// </summary>
    public enum LinkType
    {
        IN,
        OUT,
        BOTH
    }
}
