using UnityEngine;

namespace Game
{
	/// <summary>
	/// Terminal block: placement needs only an empty cell, and SetNext and LinkCreated ignore their
	/// arguments.
	/// </summary>
	public class BloccoEnd : Block
	{
		public static uint type;
		private static Slot[] slots;

		private Block[] next = new Block[1];

		static BloccoEnd()
		{
			type = 256;

			slots = new Slot[4];
			
			slots[0] = new Slot(18);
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
			// Only an empty cell is checked; no neighbour check is made.
			return BlockGrid.instance.IsEmpty(x, y);
		}

		public override void Place(int x, int y)
		{
			this.gameObject.name = "end";
			
			BlockGrid.instance.AssignBlockToCell(x, y, this);
			BlockGrid.instance.SetCellSlots(x, y, slots[0], slots[1], slots[2], slots[3]);
		}

		public override void UpdatePathGrid()
		{
			int _l_x = current_pos_x * BlockGrid.SUB_GRID_SIZE, _l_y = current_pos_y * BlockGrid.SUB_GRID_SIZE;

			Vector2 _local_position = new Vector2(_l_x, _l_y);
			
			// Blocks the whole sub-grid plus one extra row on each side in y (j runs from -1 to
			// SUB_GRID_SIZE). (0,2) is then marked with SetLimitWalkable.
			for(int i = 0; i < BlockGrid.SUB_GRID_SIZE; ++i)
			{
				for(int j = -1; j < BlockGrid.SUB_GRID_SIZE + 1; ++j)
				{
					PathFinder.singleton().SetWalkable(_local_position + new Vector2(i, j), false);
				}
			}

			// End Block Collider
			PathFinder.singleton().SetLimitWalkable(_local_position + new Vector2(0, 2), true);
		}

		public override void SetNext(int index, Block nextBlock)
		{
			// empty
		}

		public override void LinkCreated(LinkSlot IN, LinkSlot OUT)
		{
		}

		public override Block[] GetNext()
		{
			// next is never assigned, so this always returns a single null entry.
			return next;
		}
	}
}
