namespace Tutorial
{
    /// <summary>
    /// The value indexes GetTrueActionTypes, so the order is fixed.
    /// </summary>
    public enum ActionType
    {
        NONE = 0,
        CLICK,
        HIGHLIGHT,
        INPUT,
        PLACE,
        LINK,
        EDIT
    }
}
