using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game
{
    public class BloccoRosso : Block
    {
        public static uint type = 16u;
        static Slot[] slots;

        static BloccoRosso()
        {
            slots = new Slot[6];

            // verso il blocco verde
            slots[0] = new Slot(0); // input slot
            slots[1] = new Slot(141u); // output slot

            // verso il blocco rosso
            slots[2] = new Slot(9u); // input slot
            slots[3] = new Slot(0);// output slot

            // sotto
            slots[4] = new Slot(9u); // input slot
            slots[5] = new Slot(9u); // output slot
        }

        Block[] next = new Block[1];

        public override uint GetBlockType()
        {
            return type;
        }

        /// <summary>
        /// The block occupies cell (x, y) and the cell above it, so both neighbours of each row are
        /// checked; it is never placed in the top row or in either edge column.
        /// </summary>
        public override bool CanPlace(int x, int y)
        {
            // tamponamento in alto
            if (!BlockGrid.instance.IsEmpty(x, y)) return false;

            // non è entrato in piano
            if (y == BlockGrid.instance.num_cells_y - 1) return false;

            // è al bordo in alto a sinistra
            if (x == 0) return false;

            // la cella a sinistra deve essere cpatibile con lo slot destro
            if ((BlockGrid.instance.GetCompatibilityMask(x - 1, y, SLOT_DIRECTION.RIGHT) & type) != type)
                return false;

          
            // la cella a sinistra è occupata dalla coda di un altro blocco di pari livello
            if ((BlockGrid.instance.GetCompatibilityMask(x - 1, y + 1, SLOT_DIRECTION.RIGHT) & type) != type)
                return false;

            // la cella a sinistra non è main (spigolo)
            IStackable iStackable = BlockGrid.instance.GetBlock(x - 1, y) as IStackable;
            // A stackable neighbour that is not the base of its stack blocks placement, so this
            // block only links to the bottom block of a green stack.
            if (iStackable != null && !iStackable.IsMain()) return false;

            if (x == BlockGrid.instance.num_cells_x - 1) return false;

            // la cella a destra deve essere compatibile con lo slot sinistro
            if ((BlockGrid.instance.GetCompatibilityMask(x + 1, y, SLOT_DIRECTION.LEFT) & type) != type) return false;

            // la cella a destra è occupata dalla coda di un altro blocco di pari livello
            if ((BlockGrid.instance.GetCompatibilityMask(x + 1, y + 1, SLOT_DIRECTION.LEFT) & type) != type) return false;

            iStackable = BlockGrid.instance.GetBlock(x + 1, y) as IStackable;
            if (iStackable != null && !iStackable.IsMain()) return false;

            // blocco sotto compatibile
            if (y > 0 && (BlockGrid.instance.GetCompatibilityMask(x, y - 1, SLOT_DIRECTION.BOTTOM) & type) != type) return false;

            // The top-row early return above makes this bound check always true here; the check is
            // against the cell at y + 1, which is also this block's own upper cell.
            if (y < BlockGrid.instance.num_cells_y - 1 && (BlockGrid.instance.GetCompatibilityMask(x, y + 1, SLOT_DIRECTION.TOP) & type) != type) return false;

            // The cell beyond the upper cell must take this block too.
            if (y < BlockGrid.instance.num_cells_y - 2 && (BlockGrid.instance.GetCompatibilityMask(x, y + 2, SLOT_DIRECTION.TOP) & type) != type) return false;

            return true;
        }

        public override void Place(int x, int y)
        {
            name = "placed";
            BlockGrid.instance.AssignBlockToCell(x, y, this);
            BlockGrid.instance.AssignBlockToCell(x, y + 1, this);

            // Lower cell: the slot passed in the fourth position is a mask with the low 24 bits
            // set, so any type up to that width passes that side.
            BlockGrid.instance.SetCellSlots(x, y, slots[5], slots[1], slots[0], new Slot(16777215u));
            // Upper cell: here the wide mask is the third argument, the reverse of the lower cell.
            BlockGrid.instance.SetCellSlots(x, y + 1, slots[4], slots[2], new Slot(16777215u), slots[3]);
        }

        public override void UpdatePathGrid()
        {
            // Cell coordinates are scaled to the finer path grid; each cell spans SUB_GRID_SIZE
            // path cells per axis.
            int x = current_pos_x * BlockGrid.SUB_GRID_SIZE;
            int y = current_pos_y * BlockGrid.SUB_GRID_SIZE;
            Vector2 grid_pos = new Vector2(x, y);
            base.UpdatePathGrid();

            // Opens a horizontal run of three path cells at row 2 across the block, after the base
            // class has set the defaults for the cell.
            PathFinder.singleton().SetWalkable(grid_pos + new Vector2(2, 2), true);
            PathFinder.singleton().SetWalkable(grid_pos + new Vector2(3, 2), true);
            PathFinder.singleton().SetWalkable(grid_pos + new Vector2(4, 2), true);
        }

        public override void SetNext(int index, Block nextBlock)
        {
            if (index != 0) Debug.LogError("L'index del next per il blocco rosso dovrebbe essere 0");

            // Clearing a link to a green block also resets that block's link slot so it no longer
            // shows as linked.
            if (nextBlock == null && next[0] is BloccoVerde)
                next[0].GetComponentInChildren<LinkSlot>().Linked(false);

            next[0] = nextBlock;
        }

        public override void LinkCreated(LinkSlot IN, LinkSlot OUT)
        {
            if (IN == null)
                next[0] = null;
            else
                next[0] = IN.parentBlock;
        }

        public override Block[] GetNext()
        {
            return next;
        }

        /// <summary>
        /// A block still on the grid (position not -1) frees the upper cell it holds, which the
        /// base class only resets for the lower cell.
        /// </summary>
        public override void BeginDrag(PointerEventData eventData)
        {
            base.BeginDrag(eventData);

            if (current_pos_x != -1 && current_pos_y != -1)
            {
                BlockGrid.instance.ResetCell(current_pos_x, current_pos_y + 1);
            }
        }

        /// <summary>
        /// The upper cell is reset before the base deletion, while current_pos_y still holds this
        /// block's position.
        /// </summary>
        public override void Delete()
        {
            BlockGrid.instance.ResetCell(current_pos_x, current_pos_y + 1);
            base.Delete();
        }
    }
}
