namespace Game
{
    /// <summary>
    /// Indexes BlockGridCell.slots: left, right, top, bottom.
    /// </summary>
    public enum SLOT_DIRECTION
    {
        LEFT = 0,
        RIGHT = 1,
        TOP = 2,
        BOTTOM = 3
    }
}
