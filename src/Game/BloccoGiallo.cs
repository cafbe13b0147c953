/*
 * A block that sits between left and right neighbours. CanPlace rejects both edge columns, needs
 * both horizontal masks to hold its type bit, and refuses a stackable neighbour on either side
 * that is not main. It keeps one successor. UpdatePathGrid reopens three sub-cells in row 2 after
 * the base update. SetNext also unlinks a BloccoVerde successor when it is cleared.
 */
using UnityEngine;

namespace Game
{
	public class BloccoGiallo : Block
	{
		public static uint type;
		public static Slot[] slots;

		private Block[] next = new Block[1];

		static BloccoGiallo()
		{
			type = 2;

			slots = new Slot[4];

			slots[0] = new Slot(9);
			slots[1] = new Slot(141);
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

			// The leftmost and rightmost columns are invalid because both horizontal neighbours
			// are required.
			if (x == 0)
				return false;

			if ((BlockGrid.instance.GetCompatibilityMask(x - 1, y, SLOT_DIRECTION.RIGHT) & type) != type)
				return false;

			IStackable stack = BlockGrid.instance.GetBlock(x - 1, y) as IStackable;

			if (stack != null && !stack.IsMain())
				return false;

			if (x == BlockGrid.instance.num_cells_x - 1)
				return false;

			if ((BlockGrid.instance.GetCompatibilityMask(x + 1, y, SLOT_DIRECTION.LEFT) & type) != type)
				return false;

			// The same main-only rule as on the left applies to the right neighbour.
			stack = BlockGrid.instance.GetBlock(x + 1, y) as IStackable;

			if (stack != null && !stack.IsMain())
				return false;

			// The vertical checks are skipped at the top and bottom edges, as in the other blocks.
			if (y > 0 && ((BlockGrid.instance.GetCompatibilityMask(x, y - 1, SLOT_DIRECTION.BOTTOM) & type) != type))
				return false;

			if (y < BlockGrid.instance.num_cells_y - 1 && ((BlockGrid.instance.GetCompatibilityMask(x, y + 1, SLOT_DIRECTION.TOP) & type) != type))
				return false;

			return true;
		}

		public override void Place(int x, int y)
		{
			gameObject.name = "placed";
			
			BlockGrid.instance.AssignBlockToCell(x, y, this);
			BlockGrid.instance.SetCellSlots(x, y, slots[0], slots[1], slots[2], slots[3]);
		}

		public override void UpdatePathGrid()
		{
			int _l_x = current_pos_x * BlockGrid.SUB_GRID_SIZE, _l_y = current_pos_y * BlockGrid.SUB_GRID_SIZE;

			Vector2 _local_position = new Vector2(_l_x, _l_y);

			base.UpdatePathGrid();			

			// Reopens sub-cells (2,2), (3,2) and (4,2) after base.UpdatePathGrid.
			PathFinder.singleton().SetWalkable(_local_position + new Vector2(2, 2), true);
			PathFinder.singleton().SetWalkable(_local_position + new Vector2(3, 2), true);
			PathFinder.singleton().SetWalkable(_local_position + new Vector2(4, 2), true);
		}

		public override void SetNext(int index, Block nextBlock)
		{
			if (index != 0)
				Debug.LogError("L'index del next per il blocco giallo dovrebbe essere 0");

			// When a BloccoVerde successor is being cleared, its first child LinkSlot gets
			// Linked(false) before next[0] is overwritten on the following line; reversing the
			// order would lose the reference.
			if (nextBlock == null && next[0] != null && next[0] is BloccoVerde)
				((BloccoVerde)next[0]).GetComponentInChildren<LinkSlot>().Linked(false);

			next[0] = nextBlock;
		}

		public override void LinkCreated(LinkSlot IN, LinkSlot OUT)
		{
			// Unlike SetNext, this path does not notify an old BloccoVerde when IN is null.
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
