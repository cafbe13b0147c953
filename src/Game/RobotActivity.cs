namespace Game {
  /// <summary>
  /// Type of RobotDefinition._robot_activity; no value is used in code.
  /// </summary>
  public enum RobotActivity {
  }
}
