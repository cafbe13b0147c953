/*
 * Maps each listed robot type to its localized display name; any other value, such as NONE, falls
 * through to "UNKNOWN".
 */
using UnityEngine;

namespace Game {
  public static class EnumExtensions {
    public static string ToTranslation(this RobotType me) {
      switch (me) {
        case RobotType.DRAWER:
          return Localization.getTranslation("$014$");

        case RobotType.ELEVATOR:
          return Localization.getTranslation("$015$");

        case RobotType.ANALYZER:
          return Localization.getTranslation("$016$");

        case RobotType.FREE:
          return Localization.getTranslation("$019$");
      }
      return "UNKNOWN";
    }
  }
}
