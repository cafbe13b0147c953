using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // J10: building a block program in the editor (CreateFlowBlock), then the rules it rests on.
    public class EditorTests : EngineTest
    {
        /// <summary>
        /// Slot takes the first child slot of the given type.
        /// </summary>
        static Block At(int x, int y) { return BlockGrid.instance.GetBlock(x, y); }
        static LinkSlot Slot(Block b, LinkType t) { return b.GetComponentsInChildren<LinkSlot>().First(s => s.linkType == t); }

        [Fact]
        public void BuildsAProgramFromThePalette()
        {
            Scenes.Editor(RobotType.ELEVATOR);
            // A fresh editor always holds the start block at (0,3).
            Block start = At(0, 3);
            Assert.IsType<BloccoStart>(start);

            Block move = Scenes.Drop(Scenes.Palette("green", "ActionoMove"), Scenes.Cell(1, 3));
            // Each drop opens a tooltip with the block's options. Choose answers it.
            Assert.True(UITooltip.IsOpen());
            Scenes.Choose("move_up");
            Assert.Equal(1f, move.GetComponent<MoveLogic>().GetParamsForGraphicBlock()[0]);
            // A block dropped beside the start is linked to it without any click.
            Assert.Same(move, start.GetNext()[0]);

            Block cond = Scenes.Drop(Scenes.Palette("yellow", "condition"), Scenes.Cell(2, 3));
            Scenes.Choose("controller_timer");
            Assert.Same(cond, move.GetNext()[0]);
            Block turn = Scenes.Drop(Scenes.Palette("green", "ActionoTurn"), Scenes.Cell(5, 3));
            Scenes.Choose("turn_left");

            // A link needs an OUT clicked, then an IN, and only then does it set the OUT block's
            // next.
            Slot(cond, LinkType.OUT).ClickCallback(null);
            Slot(turn, LinkType.IN).ClickCallback(null);
            Assert.Same(turn, cond.GetNext()[0]);
            Link link = LinesBuilder.instance.linesContainer.GetComponentInChildren<Link>();
            Assert.Same(Slot(turn, LinkType.IN), link.IN);

            // In rubber mode a click on a link removes it, its line and the block's next.
            GUI_Crea.s_current.RubberClick();
            link.OnPointerClick(null);
            Host.Frame(DT);
            Assert.Empty(LinkManager.activeLinks);
            Assert.Null(cond.GetNext()[0]);
            Assert.Null(LinesBuilder.instance.linesContainer.GetComponentInChildren<Link>());
            turn.ClickDelete();
            Host.Frame(DT);
            Assert.Null(At(5, 3));
            // The deleted block is destroyed, not just taken off the grid.
            Assert.False(turn);
            GUI_Crea.s_current.PencilClick();
            Assert.False(BlockGrid.instance.deleting);

            Input.SetKey(KeyCode.LeftControl, true); // Ctrl+T writes the tutorial skeleton of the grid
            Input.SetKey(KeyCode.T, true);
            Host.Frame(DT);
            Input.SetKey(KeyCode.T, false);
            Host.Frame(DT);
            Input.SetKey(KeyCode.LeftControl, false);
            // Ctrl+T writes the tutorial into the persistent folder.
            Assert.Equal(3, SchemeSerializer.LoadTutorial(persistent + "/newTutorial.tut")["steps"].Count);

            // Reset asks first. After YES it takes two frames to leave only a new start at (0,3)
            // and destroy the rest.
            GUI_Crea.s_current.ResetGrid();
            Host.Frame(DT);
            SimplePopup sp = SystemPopup.s_current.sp;
            sp.ClosePopup((int)RESPONSE_POPUP.YES);
            Host.Frame(DT);
            Host.Frame(DT);
            Assert.IsType<BloccoStart>(BlockGrid.instance.blockList.Single());
            Assert.IsType<BloccoStart>(At(0, 3));
            Assert.False(move || cond);
        }

        [Fact]
        public void BlocksArePlacedOnlyWhereTheNeighboursSlotsTakeThem()
        {
            Scenes.Editor(RobotType.ELEVATOR);
            // A condition cannot follow the start directly. The refusal shows popup $419$ and
            // leaves the cell empty.
            Assert.Null(Scenes.Drop(Scenes.Palette("yellow", "condition"), Scenes.Cell(1, 3)));
            Host.Frame(DT);
            Assert.Equal(Localization.getTranslation("$419$"), SystemPopup.s_current.sp._txt_body.text);
            Assert.Null(At(1, 3));

            Assert.NotNull(Scenes.Drop(Scenes.Palette("green", "ActionoMove"), Scenes.Cell(1, 3)));
            Scenes.Choose("move_up");
            // setcondition takes two cells, and the same block answers for (2,3) and (2,4).
            Block red = Scenes.Drop(Scenes.Palette("yellow", "setcondition"), Scenes.Cell(2, 3));
            Assert.Same(red, At(2, 4));
            // The cell beside the red block's lower half takes an action block but no condition.
            Assert.Null(Scenes.Drop(Scenes.Palette("yellow", "condition"), Scenes.Cell(3, 4)));
            Assert.IsType<BloccoVerde>(Scenes.Drop(Scenes.Palette("green", "ActionoTurn"), Scenes.Cell(3, 4)));
            Assert.Same(red, At(2, 3));

            // the end block needs only an empty cell: not the start's
            Assert.Null(Scenes.Drop(Scenes.Palette("yellow", "end"), Scenes.Cell(0, 3)));
            Assert.IsType<BloccoStart>(At(0, 3));
            Assert.IsType<BloccoEnd>(Scenes.Drop(Scenes.Palette("yellow", "end"), Scenes.Cell(5, 5)));

            // the cell beyond the red block's second cell must take it too, whichever comes first
            Block under = Scenes.Drop(Scenes.Palette("green", "ActionoMove"), Scenes.Cell(7, 5));
            Scenes.Choose("move_up");
            Assert.Null(Scenes.Drop(Scenes.Palette("yellow", "setcondition"), Scenes.Cell(7, 3)));
            Assert.Same(under, At(7, 5));
            Assert.Null(At(7, 3));

            // a block in the first column is no neighbour of one at the end of the row above
            Block last = Scenes.Drop(Scenes.Palette("green", "ActionoMove"), Scenes.Cell(9, 5));
            Scenes.Choose("move_up");
            Assert.IsType<BloccoVerde>(Scenes.Drop(Scenes.Palette("green", "ActionoTurn"), Scenes.Cell(0, 6)));
            Scenes.Choose("turn_left");
            Assert.Null(last.GetNext()[0]);

            // a drop beside or above the grid takes no cell
            Assert.Null(Scenes.Drop(Scenes.Palette("green", "ActionoTurn"), Scenes.Cell(10, 4)));
            // Column 10 does not wrap into the next row's first cell.
            Assert.Null(At(0, 5));
            // A refused drop leaves no block selected.
            Assert.Null(Scenes.Drop(Scenes.Palette("yellow", "diverter"), Scenes.Cell(3, -2)));
            Assert.Null(Block.s_current_block);
        }

        [Fact]
        public void PathFinderRoutesAroundBlockedTilesOrAnswersNoRoute()
        {
            PathFinder pf = PathFinder.singleton();
            var tiles = new PathTile[10, 10];
            for (int x = 0; x < 10; x++) for (int y = 0; y < 10; y++) tiles[x, y] = new PathTile(new Vector2(x, y));
            pf.SetupGrid(tiles);
            // The wall at x = 5 leaves (5,9) as the only gap.
            for (int y = 0; y < 9; y++) pf.SetWalkable(new Vector2(5, y), false);
            Assert.True(pf.SearchPath(new Vector2(2, 2), new Vector2(8, 2)));
            List<Vector2> path = pf.DrawPath();
            // The path runs from the end back to the start.
            Assert.Equal(new Vector2(8, 2), path[0]);
            Assert.Equal(new Vector2(2, 2), path.Last());
            Assert.Contains(new Vector2(5, 9), path);
            // Every step moves one tile, never diagonally. path[i] is the tile before p.
            Assert.All(path.Skip(1), (p, i) => Assert.Equal(1f, (p - path[i]).magnitude));

            pf.SetWalkable(new Vector2(5, 9), false);
            // A limit-walkable tile can end a route but not be passed through, and it stays
            // unwalkable.
            pf.SetLimitWalkable(new Vector2(5, 9), true);
            Assert.False(pf.SearchPath(new Vector2(2, 2), new Vector2(8, 2)));
            // After a failed search the path holds a single tile.
            Assert.Single(pf.DrawPath());
            Assert.True(pf.SearchPath(new Vector2(2, 2), new Vector2(5, 9)));
            Assert.False(tiles[5, 9]._walkable);
            pf.SetWalkable(new Vector2(8, 2), false);
            Assert.False(pf.SearchPath(new Vector2(5, 9), new Vector2(8, 2))); // no route to a blocked end
            pf.SetWalkable(new Vector2(8, 2), true);
            // Re-opening (8,2) leaves (5,9) blocked.
            Assert.False(tiles[5, 9]._walkable);
            Assert.False(pf.SearchPath(new Vector2(2, 2), new Vector2(8, 2)));
        }

        [Fact]
        public void LinksJoinAnOutToAnInOnceAndBlockTheirRoute()
        {
            Scenes.Editor(RobotType.ELEVATOR);
            Scenes.Drop(Scenes.Palette("green", "ActionoMove"), Scenes.Cell(1, 3));
            Scenes.Choose("move_up");
            Block cond = Scenes.Drop(Scenes.Palette("yellow", "condition"), Scenes.Cell(2, 3));
            Scenes.Choose("controller_timer");
            Block a = Scenes.Drop(Scenes.Palette("green", "ActionoTurn"), Scenes.Cell(5, 3));
            Scenes.Choose("turn_left");
            Block b = Scenes.Drop(Scenes.Palette("green", "ActionoTurn"), Scenes.Cell(5, 5));
            Scenes.Choose("turn_right");

            // Two IN slots never make a link.
            Slot(a, LinkType.IN).ClickCallback(null);
            Slot(b, LinkType.IN).ClickCallback(null);
            Assert.Empty(LinkManager.activeLinks);
            LinkSlot o = Slot(cond, LinkType.OUT);
            o.ClickCallback(null);
            Slot(a, LinkType.IN).ClickCallback(null);
            Assert.Same(a, cond.GetNext()[0]);
            // The tile under the linked OUT slot becomes unwalkable, at cell × SUB_GRID_SIZE + the
            // slot's local position.
            Assert.False(PathFinder.singleton().GetTile(cond.GetCurrentPosition() * BlockGrid.SUB_GRID_SIZE + o.localPosition)._walkable);
            o.ClickCallback(null);
            // An OUT that is already linked keeps its link. A second IN is ignored.
            Slot(b, LinkType.IN).ClickCallback(null);
            Assert.Single(LinkManager.activeLinks);
            Assert.Same(a, cond.GetNext()[0]);
            Slot(b, LinkType.IN).ClickCallback(null); // the linked slot clicked second
            o.ClickCallback(null);
            Assert.Single(LinkManager.activeLinks);
            Assert.Same(a, cond.GetNext()[0]);

            // Deleting an unrelated block mid-link keeps the existing link.
            Slot(b, LinkType.IN).ClickCallback(null); // a link begun, then a block deleted
            GUI_Crea.s_current.RubberClick();
            Block c = At(1, 3);
            c.ClickDelete();
            Host.Frame(DT);
            Assert.False(c);
            Assert.Same(a, cond.GetNext()[0]);
            Assert.Single(LinkManager.activeLinks);
        }
    }
}
