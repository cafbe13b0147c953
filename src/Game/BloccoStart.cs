/*
 * The start block fills one grid cell, and only its upward slot has a nonzero compatibility mask;
 * it can always be placed. It blocks its whole sub-grid area for the path finder except two limit
 * points, keeps one next-block reference set by SetNext or LinkCreated, and drops its links on
 * Start after the EDIT status.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game
{
    public class BloccoStart : Block
    {
        public static uint type = 64u;

        
        static Slot[] slots;

        static BloccoStart() {

            slots = new Slot[4];

            //L'animazione del robot parte dallo start

            //SOUND SLOT
            slots[0] = new Slot(0);//SOTTO
            // Neighbours test a side with (mask & type) == type, so the zero masks on the other
            // three sides reject every nonzero block type.
            slots[1] = new Slot(137u);//SU
            slots[2] = new Slot(0);//DX
            slots[3] = new Slot(0);//SX
        }



        Block[] next = new Block[1];

        public override uint GetBlockType()
        {
            return type;
        }

        /// <summary>
        /// No neighbour or emptiness checks are made, so placement is accepted on any cell.
        /// </summary>
        public override bool CanPlace(int x, int y)
        {
            return true;
        }

        public override void Place(int x, int y)
        {
            name = "start";
            BlockGrid.instance.AssignBlockToCell(x, y, this);
            BlockGrid.instance.SetCellSlots(x, y, slots[0], slots[1], slots[2], slots[3]);
        }

        public override void UpdatePathGrid()
        {
            int x = current_pos_x * BlockGrid.SUB_GRID_SIZE;
            int y = current_pos_y * BlockGrid.SUB_GRID_SIZE;
            Vector2 grid_pos = new Vector2(x, y);

            // Every sub-cell is made unwalkable first, then (2,0) and (2,4) are reopened as limit
            // points.
            for (int i = 0; i < BlockGrid.SUB_GRID_SIZE; i++)
            {
                for (int j = 0; j < BlockGrid.SUB_GRID_SIZE; j++)
                {
                    PathFinder.singleton().SetWalkable(grid_pos + new Vector2(i, j), false);
                }
            }

            PathFinder.singleton().SetLimitWalkable(grid_pos + new Vector2(2, 0), true);
            PathFinder.singleton().SetLimitWalkable(grid_pos + new Vector2(2, 4), true);
        }

        public override void SetNext(int index, Block nextBlock)
        {
            // A wrong index only logs; the block is still stored in slot 0.
            if (index != 0) Debug.LogError("L'index del next per il blocco start dovrebbe essere 0");
            next[0] = nextBlock;
        }

        public override void LinkCreated(LinkSlot IN, LinkSlot OUT)
        {
            // A null IN slot clears the stored next block.
            next[0] = IN == null ? null : IN.parentBlock;
        }

        public override Block[] GetNext()
        {
            return next;
        }

        private void Start()
        {
            if (PlayerRobot.last_active_status_game == STATUS_GAME.EDIT)
            {
                DeleteLinks(LinkType.BOTH, false, false);
            }

        }
    }
}
