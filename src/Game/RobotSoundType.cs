namespace Game
{
    /// <summary>
    /// Type of GBSoundBlock._robot_sound_type; no value is used in code.
    /// </summary>
    public enum RobotSoundType
    {
    }
}
