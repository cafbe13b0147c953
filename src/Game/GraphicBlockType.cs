namespace Game
{
    /// <summary>
    /// Underlying values run in order from MOTOR_1 = 0 to TURN = 6.
    /// </summary>
    public enum GraphicBlockType
    {
        MOTOR_1,
        MOTOR_2,
        MOTOR_3,
        ARM,
        LED,
        MOVE,
        TURN
    }
}
