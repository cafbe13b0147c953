namespace Game
{
    /// <summary>
    /// START is 0, the state of a block that has not been set up yet.
    /// </summary>
    public enum StateGraphicBlock
    {
        START = 0,
        PLACEHOLDER,
        CONFIG,
        PLACED
    }
}
