using UnityEngine;

namespace Game.Tests
{
    public static partial class Scenes
    {
        // The app started through the example's setup and in the main menu, with store langSelected (1: English) saved.
        public static void MainMenu(int langSelected = 1)
        {
            PlayerPrefs.SetInt("langSelected", langSelected);
            Setup.Start();
            for (int i = 0; i < 30; i++) Host.Frame(EngineTest.DT);
        }
    }
}
