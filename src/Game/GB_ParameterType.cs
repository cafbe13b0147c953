namespace Game
{
    /// <summary>
    /// The lower-case name names the "cmd_" child and the "tooltip/cnt_..._tooltip" resource, and
    /// prefixes the tooltip answers.
    /// </summary>
    public enum GB_ParameterType
    {
        INPUT_TEXT,
        ACTIVE,
        ROTATION,
        SPEED,
        ARM,
        LED,
        MOVE,
        TURN,
        CONTROLLER,
        CONTROLLERDIV,
        NEXIT,
        PLAYSOUND
    }
}
