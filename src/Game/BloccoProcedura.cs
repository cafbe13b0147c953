/*
 * A procedure block with the same placement rules, path-grid opening and successor handling as
 * BloccoGiallo. Place also prepares the attached GraphicBlock's logic block and loads the
 * procedure's logic through SchemeSerializer. The script number comes from the first parameter of
 * ProcedureLogicManager. The load source depends on PlayerRobot's last active game status.
 */
using UnityEngine;

namespace Game
{
	public class BloccoProcedura : Block
	{
		public static uint type;
		public static Slot[] slots;

		private Block[] next = new Block[1];

		static BloccoProcedura()
		{
			// The type comes from BlockType.PROCEDURE, not a literal, and it is the bit tested
			// against neighbour masks in CanPlace.
			type = BlockType.PROCEDURE;

			slots = new Slot[4];

			slots[0] = new Slot(210);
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

			stack = BlockGrid.instance.GetBlock(x + 1, y) as IStackable;

			if (stack != null && !stack.IsMain())
				return false;

			if (y > 0 && ((BlockGrid.instance.GetCompatibilityMask(x, y - 1, SLOT_DIRECTION.BOTTOM) & type) != type))
				return false;

			if (y < BlockGrid.instance.num_cells_y - 1 && ((BlockGrid.instance.GetCompatibilityMask(x, y + 1, SLOT_DIRECTION.TOP) & type) != type))
				return false;

			return true;
		}

		public override void Place(int x, int y)
		{
			this.gameObject.name = "procedure";

			BlockGrid.instance.AssignBlockToCell(x, y, this);
			BlockGrid.instance.SetCellSlots(x, y, slots[0], slots[1], slots[2], slots[3]);

			// setup the logic block if has not ID
			this.GetComponent<GraphicBlock>().SetupLogicBlock();

			// Place needs GraphicBlock and ProcedureLogicManager on the same GameObject, because
			// GetComponent returns null when a component is missing. SetupLogicBlock runs first,
			// so the parameters read next come after that setup.
			ProcedureLogicManager procedureManager = this.GetComponent<ProcedureLogicManager>();

			// The first parameter is truncated to int, and the logic is loaded for scriptNumber +
			// 1; a parameter of 0 loads procedure 1.
			int scriptNumber = (int)procedureManager.GetParamsForGraphicBlock()[0];

			// In MAKE_ACTIVITY status, the logic is read from a fixed folder under
			// streamingAssetsPath; otherwise the overload without a path is used.
			if(PlayerRobot.last_active_status_game == STATUS_GAME.MAKE_ACTIVITY)
			{
				SchemeSerializer.DeserializeProcedureLogic(scriptNumber + 1, procedureManager, Application.streamingAssetsPath + "/Programs/Attivita6/");
			}
            else
			{
				SchemeSerializer.DeserializeProcedureLogic(scriptNumber + 1, procedureManager);
			}
		}

		public override void UpdatePathGrid()
		{
			int _l_x = current_pos_x * BlockGrid.SUB_GRID_SIZE, _l_y = current_pos_y * BlockGrid.SUB_GRID_SIZE;

			Vector2 _local_position = new Vector2(_l_x, _l_y);

			base.UpdatePathGrid();

			PathFinder.singleton().SetWalkable(_local_position + new Vector2(2, 2), true);
			PathFinder.singleton().SetWalkable(_local_position + new Vector2(3, 2), true);
			PathFinder.singleton().SetWalkable(_local_position + new Vector2(4, 2), true);
		}

		public override void SetNext(int index, Block nextBlock)
		{
			if (index != 0)
				Debug.LogError("L'index del next per il blocco procedura dovrebbe essere 0");

			// Clearing a BloccoVerde successor unlinks its child LinkSlot before the reference is
			// dropped, as in BloccoGiallo.
			if (nextBlock == null && next[0] != null && next[0] is BloccoVerde)
				((BloccoVerde)next[0]).GetComponentInChildren<LinkSlot>().Linked(false);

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
	}
}
