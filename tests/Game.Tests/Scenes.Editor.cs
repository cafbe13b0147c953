// The block editor's drivers, on the scenes the example builds (Setup.EditorScene).
//   Editor(robot): the start, then the main menu's GoToMake for the robot's first build (MAKE_FREE).
//   Palette(tab, name) opens a tab and gives its entry; Drop(entry, Cell(x, y)) drags it as the EventSystem does and
//     resolves the drop (a frame); Move(block, to) does the same with a placed block after its long press; Choose(answer)
//     picks a tooltip button and lets it close (a frame).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Tests
{
    public static partial class Scenes
    {
        public static void Editor(RobotType robot)
        {
            Setup.Start();
            Host.Frame(Setup.DT);
            PlayerRobot.selected_robot = robot;
            GUI_main_menu.s_current.GoToMake();
            Host.Frame(Setup.DT);
        }

        // The palette: opens the tab with its button and gives the entry of that name.
        public static GameObject Palette(string tab, string name)
        {
            SingleTab st = GUI_TabManager.s_current.getSingleTabById(tab);
            st._btn.SelectTab(tab);
            Host.Frame(Setup.DT);
            return st._cnt.GetComponentsInChildren<DraggableInstantiator>().First(d => d.name == name).gameObject;
        }

        public static Vector2 Cell(int x, int y)
        {
            return BlockGrid.instance.transform.TransformPoint(BlockGrid.instance.CellCenterPosition(x, y));
        }

        // Drags a palette entry to a screen point as the EventSystem does: begin and drag on the entry (which spawns the block
        // and hands it the drag), drag and end on the block; one frame lets the drop resolve. Null when the drop was refused.
        public static Block Drop(GameObject entry, Vector2 to)
        {
            var d = new PointerEventData(null) { position = entry.transform.position, pointerDrag = entry };
            Input.mousePosition = d.position;
            ExecuteEvents.Execute(entry, d, ExecuteEvents.beginDragHandler);
            d.position = to;
            Input.mousePosition = to;
            ExecuteEvents.Execute(entry, d, ExecuteEvents.dragHandler);
            GameObject block = d.pointerDrag;
            ExecuteEvents.Execute(block, d, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(block, d, ExecuteEvents.endDragHandler);
            Host.Frame(Setup.DT);
            return block ? block.GetComponent<Block>() : null;
        }

        // Moves a placed block as a finger does: held until it may be dragged (its bounce), then dragged to a screen point;
        // one frame lets the drop resolve.
        public static void Move(Block block, Vector2 to)
        {
            var d = new PointerEventData(null) { position = block.transform.position, pointerDrag = block.gameObject };
            Input.mousePosition = d.position;
            block.OnPointerDown(d);
            for (int i = 0; i < 60; i++) Host.Frame(Setup.DT);
            ExecuteEvents.Execute(block.gameObject, d, ExecuteEvents.beginDragHandler);
            d.position = to;
            Input.mousePosition = to;
            ExecuteEvents.Execute(block.gameObject, d, ExecuteEvents.dragHandler);
            ExecuteEvents.Execute(block.gameObject, d, ExecuteEvents.endDragHandler);
            Host.Frame(Setup.DT);
        }

        // A button of the open tooltip (UIButtomTooltip.StartAction), then a frame for the close animation's end (EndClose).
        public static void Choose(string answer)
        {
            Transform c = UITooltip.s_current._content.transform;
            c = c.GetChild(c.childCount - 1);
            if (c.Find(answer) == null) throw new InvalidOperationException("the open tooltip has no " + answer);
            c.GetComponent<UIButtomTooltip>().StartAction(answer);
            Host.Frame(Setup.DT);
        }
    }
}
