/*
 * A block that needs room on both sides. CanPlace rejects the first and last columns, requires
 * both horizontal neighbours' masks to hold its type bit, and refuses a stackable left neighbour
 * that is not main. It keeps two successors, and LinkCreated picks one by the output slot's local
 * y. UpdatePathGrid only calls the base.
 */
using UnityEngine;

namespace Game
{
	public class BloccoBlu_SX : Block
	{
		public static uint type;
		public static Slot[] slots;

		[SerializeField] private Block[] next = new Block[2];

		static BloccoBlu_SX()
		{
			type = 4;

			slots = new Slot[4];

			slots[0] = new Slot(146);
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

			// The edge columns are rejected outright, while the top and bottom checks are only
			// skipped at the edges.
			if (x == 0)
				return false;

			if ((BlockGrid.instance.GetCompatibilityMask(x - 1, y, SLOT_DIRECTION.RIGHT) & type) != type)
				return false;

			// The as cast yields null for blocks that are not IStackable, so only a stackable
			// neighbour that is not main blocks placement.
			IStackable stack = BlockGrid.instance.GetBlock(x - 1, y) as IStackable;

			if (stack != null && !stack.IsMain())
				return false;

			if (x == BlockGrid.instance.num_cells_x - 1)
				return false;

			if ((BlockGrid.instance.GetCompatibilityMask(x + 1, y, SLOT_DIRECTION.LEFT) & type) != type)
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
			base.UpdatePathGrid();
		}

		public override void SetNext(int index, Block nextBlock)
		{
			// The index is not range-checked; anything other than 0 or 1 throws
			// IndexOutOfRangeException.
			next[index] = nextBlock;
		}

		public override void LinkCreated(LinkSlot IN, LinkSlot OUT)
		{
			// An output at local y 1 maps to next[0] and one at y 3 to next[1]; any other y falls
			// back to index 0.
			int index = 0;

			if (OUT.localPosition.y == 1)
			{
				index = 0;
			}
			else if (OUT.localPosition.y == 3)
			{
				index = 1;
			}

			if (IN == null)
				next[index] = null;
			else
				next[index] = IN.parentBlock;
		}

		public override Block[] GetNext()
		{
			return next;
		}
	}
}
