/*
 * Holds the player's robot selection and recent panel and game state on a component that Awake
 * registers as s_current, keeps alive across scene loads, and uses to keep the screen awake. The
 * static properties and lookups all go through s_current. They resolve robot descriptions and
 * build entries by activity id.
 */
using UnityEngine;

namespace Game {
  public class PlayerRobot : MonoBehaviour  {

    public static PlayerRobot s_current;
    public bool _first_start = true;
    /// <summary>
    /// Returns true only on the first read; the getter clears the flag, so every later read gives
    /// false.
    /// </summary>
    public static bool first_start {
      get {
        if (s_current._first_start) {
          s_current._first_start = false;
          return true;
        } 
        return s_current._first_start;
      }
    }

    public static RobotType selected_robot {
      get {
        return s_current._selected_robot;
      }
      set {
        s_current._selected_robot = value;
      }
    }

    private RobotType _selected_robot = RobotType.NONE;

    /// <summary>
    /// Selects the type of the first description whose builds contain the id; nothing changes when
    /// there is no match.
    /// </summary>
    public static void SetSelectdRobotByBuild(string id_build) {
      foreach (RobotDescription rd in s_current._robot_desc) {
        foreach (RobotDefinition rdef in rd._builds) {
          if (rdef._id_activity == id_build) {
            s_current._selected_robot = rd._rt;
            return;
          }
        }
      }
    }
    
    public RobotDescription[] _robot_desc;

    
    /// <summary>
    /// Returns null when there is no component or descriptions array, or when no entry matches the
    /// selected type.
    /// </summary>
    public static RobotDescription selected_robot_decription {
      get {

        if (s_current == null || s_current._robot_desc == null)
          return null;
        for (int q = 0; q < s_current._robot_desc.Length; q++) {
          if (s_current._robot_desc[q]._rt == s_current._selected_robot) {
            return s_current._robot_desc[q];
          }
        }

        return null;
      }
    }

    private MAIN_PANEL _last_active_main_panel;
    
    public static MAIN_PANEL last_active_main_panel {
      get {
        return s_current._last_active_main_panel;
      }
      set {
        if (value == s_current._last_active_main_panel)
          return;
          s_current._last_active_main_panel = value;
      }
    }

    private STATUS_GAME _last_active_status_game;

    public static STATUS_GAME last_active_status_game {
      get {
        return s_current._last_active_status_game;
      }
      set {
        if (value == s_current._last_active_status_game)
          return;
          s_current._last_active_status_game = value;
      }
    }

    /// <summary>
    /// Searches the array passed in rather than the component's own data, and returns an empty
    /// string when the id is absent.
    /// </summary>
    public static string GetDescriptionByID(string id, RobotDefinition[] definitions) {
      if (s_current == null)
        return string.Empty;

      for (int q = 0; q < definitions.Length; q++) {
        if (definitions[q]._id_activity == id) {
          return definitions[q]._description;
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Indexes _robot_desc by the enum's numeric value, so the array order must match RobotType;
    /// when rt is NONE, the current selection is used instead.
    /// </summary>
    public static string GetBuildDescription(string id, RobotType rt = RobotType.NONE) {
      if (rt == RobotType.NONE)
        rt = s_current._selected_robot;

      RobotDescription rd = s_current._robot_desc[(int)rt];

      for (int q = 0; q < rd._builds.Length; q++) {
        if (rd._builds[q]._id_activity == id) {
          return rd._builds[q]._description;
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Uses the same lookup as GetBuildDescription but returns the build's block names, or null
    /// when the id is not found.
    /// </summary>
    public static string[] GetBlocksByID(string id, RobotType rt = RobotType.NONE) {
      if (rt == RobotType.NONE)
        rt = s_current._selected_robot;

      RobotDescription rd = s_current._robot_desc[(int)rt];

      for (int q = 0; q < rd._builds.Length; q++) {
        if (rd._builds[q]._id_activity == id) {
          return rd._builds[q]._blocks;
        }
      }

      return null;
    }

    /// <summary>
    /// Registering in Awake makes the statics usable from other components' Start; a later instance
    /// overwrites s_current.
    /// </summary>
    void Awake() {
      Screen.sleepTimeout = SleepTimeout.NeverSleep;
      s_current = this;
      DontDestroyOnLoad(this.gameObject);
    }

    // Update is called once per frame
    void Update () {
	  }
  }

}
