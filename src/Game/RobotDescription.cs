/*
 * Serializable data for one robot type: which motors, sensors and LED it has, plus its lists of
 * learning and build activities. Each activity has a description, an image, an id and block names,
 * and PlayerRobot searches the builds by _id_activity.
 */
using UnityEngine;

namespace Game {
  [System.Serializable]
  public class RobotDefinition {
    public RobotActivity _robot_activity;
    public string _description;
    public string _image;
    public string _id_activity;
    public string[] _blocks;
  }

  [System.Serializable]
  public class RobotDescription {
    public RobotType _rt;
    public bool _direct_drive_motor = false;
    public bool _arm_motors = false;
    public bool _ir_0 = false;
    public bool _ir_1 = false;
    public bool _pression = false;
    public bool _led = false;
    public RobotDefinition[] _learns;
    private int _last_learns_sel = 0;
    public RobotDefinition[] _builds;
    private int _last_build_sel = 0;
  }

}
