/*
 * A block that can go only on an empty cell whose existing neighbours all accept its type bit.
 * Placing it registers it with BlockGrid along with four shared static slots. UpdatePathGrid runs
 * the base update and then opens a fixed pattern of sub-cells. It keeps one successor, which
 * SetNext or LinkCreated writes and GetNext returns.
 */
using UnityEngine;

namespace Game
{
	public class BloccoBlu_Isolato : Block
	{
		public static uint type;
		public static Slot[] slots;

		private Block[] next = new Block[1];

		static BloccoBlu_Isolato()
		{
			type = 32;

			slots = new Slot[4];

			slots[0] = new Slot(0);
			slots[1] = new Slot(0);
			slots[2] = new Slot(0);
			slots[3] = new Slot(0);
		}

		public override uint GetBlockType()
		{
			return type;
		}

		public override bool CanPlace(int x, int y)
		{
			if (!BlockGrid.instance.IsEmpty(x, y))
				return false;

			// Each side is checked only when a neighbour cell exists, so a block on the grid edge
			// skips that side. The AND test needs every bit of type in the neighbour's mask: with
			// type 32, a mask of 48 passes (48 & 32 = 32) and 16 fails.
			if (x > 0 && ((BlockGrid.instance.GetCompatibilityMask(x - 1, y, SLOT_DIRECTION.RIGHT) & type) != type))
				return false;

			if (x < BlockGrid.instance.num_cells_x - 1 && ((BlockGrid.instance.GetCompatibilityMask(x + 1, y, SLOT_DIRECTION.LEFT) & type) != type))
				return false;

			if (y > 0 && ((BlockGrid.instance.GetCompatibilityMask(x, y - 1, SLOT_DIRECTION.BOTTOM) & type) != type))
				return false;

			if (y < BlockGrid.instance.num_cells_y - 1 && ((BlockGrid.instance.GetCompatibilityMask(x, y + 1, SLOT_DIRECTION.TOP) & type) != type))
				return false;

			return true;
		}

		public override void Place(int x, int y)
		{
			this.gameObject.name = "placed";
			
			BlockGrid.instance.AssignBlockToCell(x, y, this);
			BlockGrid.instance.SetCellSlots(x, y, slots[0], slots[1], slots[2], slots[3]);
		}

		public override void UpdatePathGrid()
		{
			// The cell's origin in the path grid is its cell index times SUB_GRID_SIZE on each
			// axis.
			int _l_x = current_pos_x * BlockGrid.SUB_GRID_SIZE, _l_y = current_pos_y * BlockGrid.SUB_GRID_SIZE;

			Vector2 _local_position = new Vector2(_l_x, _l_y);

			// The base update runs first, so the SetWalkable(true) calls below win for these
			// sub-cells.
			base.UpdatePathGrid();

			// Opens a 2-by-5 patch (i 0..1, j 0..4) plus the two sub-cells (3,2) and (4,2).
			for(int i = 0; i < 2; ++i)
			{
				for(int j = 0; j < 5; ++j)
				{
					PathFinder.singleton().SetWalkable(_local_position + new Vector2(i, j), true);
				}
			}

			PathFinder.singleton().SetWalkable(_local_position + new Vector2(3, 2), true);
			PathFinder.singleton().SetWalkable(_local_position + new Vector2(4, 2), true);
		}

		public override void SetNext(int index, Block nextBlock)
		{
			// A wrong index only logs; the block is still stored in slot 0.
			if(index != 0)
				Debug.LogError("L'index del next per il blocco blu isolato dovrebbe essere 0");

			next[0] = nextBlock;
		}

		public override void LinkCreated(LinkSlot IN, LinkSlot OUT)
		{
			// A null IN clears the successor.
			if (IN == null)
				next[0] = null;
			else
				next[0] = IN.parentBlock;
		}

		public override Block[] GetNext()
		{
			return next;
		}
	}
}
