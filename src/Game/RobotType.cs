namespace Game {
  /// <summary>
  /// 0 to 3 are the main menu's four robot panels and index PlayerRobot._robot_desc; NONE is none.
  /// </summary>
  public enum RobotType {
    DRAWER = 0,
    ELEVATOR = 1,
    ANALYZER = 2,
    FREE = 3,
    NONE = 4
  }
}
