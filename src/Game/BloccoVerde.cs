using UnityEngine;
using UnityEngine.EventSystems;

namespace Game
{
    public class BloccoVerde : Block, IStackable
    {
        public static uint type = 1u;
        static Slot[] main_slots;
        static Slot[] not_main_slots;
        static int count = 0;

        static BloccoVerde()
        {
            main_slots = new Slot[4];

            // sopra --- non ci possono stare blocchi compatibili non isdetti.
            main_slots[0] = new Slot(210u);  // IN/OUT type of slot


            // destra
            main_slots[1] = new Slot(18u); // IN/OUT (Direct Connection) type of slot

            // sopra
            main_slots[2] = new Slot(9u);  // IN/OUT (Internal call) type of slot
            main_slots[3] = new Slot(9u); // OUT ONLY type of slot

            not_main_slots = new Slot[4];

            // sopra (no animation)
            not_main_slots[0] = new Slot(16u);

            // destra
            not_main_slots[1] = new Slot(16u); // slot receiving
            
            // sopra (innternal call)
            not_main_slots[2] = new Slot(9u);
            not_main_slots[3] = new Slot(9u); // reserved
        }

        public bool isMain = false;
        public IStackable main = null;
        public IStackable nextStackable = null;
        Block[] next = new Block[1];

        public override uint GetBlockType()
        {
            return type;
        }

        /// <summary>
        /// CanPlace also sets isMain as a side effect: true only when the cell below is empty or y
        /// is 0. Place works this out again on its own.
        /// </summary>
        public override bool CanPlace(int x, int y)
        {
            //set default status
            isMain = true;

            // se esiste il blocco di sotto non sono main
            if (y > 0 && !BlockGrid.instance.IsEmpty(x, y - 1)) isMain = false;

            // la cella corrente deve essere vuota
            if (!BlockGrid.instance.IsEmpty(x, y))
            {
                return false;
            }

            // se la maschera della cella a sinistra non mi include return false
            // se la cella a sinistra non è compatibile con questo blocco return false
            // se la cella a sinistra contiene un blocco che non è compatibile con questo return false
            if (x > 0)
            {
                if ((BlockGrid.instance.GetCompatibilityMask(x - 1, y, SLOT_DIRECTION.RIGHT) & type) != type)
                    return false;

                // A stacked (non-main) block also checks the type of the block on its left against
                // the not-main slot mask.
                if (!isMain)
                {
                    if (BlockGrid.instance.GetBlock(x - 1, y) != null)
                    {
                        uint typeBlockL = BlockGrid.instance.GetBlock(x - 1, y).GetBlockType();
                        if ((not_main_slots[0].compatibilityMask & typeBlockL) != typeBlockL) return false;
                    }
                }
            }
            // se la maschera della cella a destra non mi include return false
            // se la cella a destra non è compatibile con questo blocco return false
            // se la cella a destra contiene un blocco che non è compatibile con questo return false
            if (x < BlockGrid.instance.num_cells_x - 1)
            {
                //cella adiacente compatibile
                if ((BlockGrid.instance.GetCompatibilityMask(x + 1, y, SLOT_DIRECTION.LEFT) & type) != type)
                    return false;

                //non è main elemento a dx non compatibile
                if (!isMain)
                {
                    if (BlockGrid.instance.GetBlock(x + 1, y) != null)
                    {
                        uint typeBlockL = BlockGrid.instance.GetBlock(x + 1, y).GetBlockType();
                        if ((not_main_slots[1].compatibilityMask & typeBlockL) != typeBlockL) return false;
                    }
                }
            }
            // se la cella sotto non è compatibile return false
            if (y > 0 && (BlockGrid.instance.GetCompatibilityMask(x, y - 1, SLOT_DIRECTION.BOTTOM) & type) != type) return false;

            // GRAFICA

            // se la maschera della cella sopra non mi include return false
            // se la cella sopra non è compatibile con questo blocco return false
            // se la cella sopra contiene un blocco che non è compatibile con questo return false
            // se contiene un blocco isMain return false
            if (y < BlockGrid.instance.num_cells_y - 1)
            {
                if ((BlockGrid.instance.GetCompatibilityMask(x, y + 1, SLOT_DIRECTION.TOP) & type) != type)
                    return false;

                IStackable bu = BlockGrid.instance.GetBlock(x, y + 1) as IStackable;
                // When the block above is the base of a stack, its left and right neighbours must
                // be empty or be red blocks (type 16); otherwise placing below it is refused.
                if (bu != null && bu.IsMain())
                {
                    if (x > 0 && !BlockGrid.instance.IsEmpty(x - 1, y + 1) && BlockGrid.instance.GetBlock(x - 1, y + 1).GetBlockType() != BloccoRosso.type)
                        return false;

                    if (x < BlockGrid.instance.num_cells_x - 1 && !BlockGrid.instance.IsEmpty(x + 1, y + 1) && BlockGrid.instance.GetBlock(x + 1, y + 1).GetBlockType() != BloccoRosso.type)
                        return false;
                }
            }

            // Only one sound block is allowed per vertical column of green blocks; the walk
            // goes down and then up until it reaches a cell that is not green.
            GBSoundBlock playsound_b = GetComponent<GBSoundBlock>();
            if (playsound_b != null)
            {
                int yTemp = y - 1;
                BloccoVerde bu_temp = BlockGrid.instance.GetBlock(x, yTemp) as BloccoVerde;
                while (bu_temp != null)
                {
                    if (bu_temp.GetComponent<GBSoundBlock>() != null)
                        return false;

                    yTemp = yTemp - 1;

                    //prendere il blocco sotto
                    bu_temp = BlockGrid.instance.GetBlock(x, yTemp) as BloccoVerde;
                }

                yTemp = y + 1;
                //prendere il blocco sopra
                bu_temp = BlockGrid.instance.GetBlock(x, yTemp) as BloccoVerde;
                while (bu_temp != null)
                {
                    if (bu_temp.GetComponent<GBSoundBlock>() != null)
                        return false;

                    yTemp = yTemp + 1;

                    //prendere il blocco sopra
                    bu_temp = BlockGrid.instance.GetBlock(x, yTemp) as BloccoVerde;
                }
            }

            GBActionBlock action_b = GetComponent<GBActionBlock>();
            if (action_b != null)
            {
                GraphicBlockType graphicBlockType = action_b._graphic_block_type;
                // In the same way, only one LED action block is allowed per column of green
                // blocks.
                if (graphicBlockType == GraphicBlockType.LED)
                {
                    //controllo i blocchi sotto
                    int yTemp = y - 1;
                    BloccoVerde bu_temp = BlockGrid.instance.GetBlock(x, yTemp) as BloccoVerde;
                    while (bu_temp != null)
                    {
                        if (bu_temp.GetComponent<GBActionBlock>()._graphic_block_type == GraphicBlockType.LED)
                            return false;

                        yTemp = yTemp - 1;

                        //prendere il blocco sotto
                        bu_temp = BlockGrid.instance.GetBlock(x, yTemp) as BloccoVerde;
                    }

                    //controllo i blocchi sopra
                    yTemp = y + 1;
                    //prendere il blocco sopra
                    bu_temp = BlockGrid.instance.GetBlock(x, yTemp) as BloccoVerde;
                    while (bu_temp != null)
                    {
                        if (bu_temp.GetComponent<GBActionBlock>()._graphic_block_type == GraphicBlockType.LED)
                            return false;

                        yTemp = yTemp + 1;

                        //prendere il blocco sopra
                        bu_temp = BlockGrid.instance.GetBlock(x, yTemp) as BloccoVerde;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Sets this block's sibling index just after the block below it, so the transform order
        /// follows the stack order.
        /// </summary>
        public override void ChangeOrder(int x, int y)
        {
            if (y > 0 && !BlockGrid.instance.IsEmpty(x, y - 1))
            {
                Block temp_b = BlockGrid.instance.GetBlock(current_pos_x, current_pos_y - 1);
                transform.SetSiblingIndex(temp_b.transform.GetSiblingIndex() + 1);
                Debug.Log(" sibiling >-- " + name + " :: " + transform.GetSiblingIndex());
                
            }

            foreach (Transform child in transform.parent) 
            {
                Debug.Log(" :: " + child.name + " -- " + child.GetSiblingIndex());
            }
        }

        /// <summary>
        /// The name counter is static, so names are unique across every green block made in the
        /// session.
        /// </summary>
        public override void Place(int x, int y)
        {
            name = "blocco_verde_" + (count++);

            isMain = true;

            //se il blocco di sotto non è vuoto sono isMain == false
            if (y > 0 && !BlockGrid.instance.IsEmpty(x, y - 1)) isMain = false;


            BlockGrid.instance.AssignBlockToCell(x, y, this);

            // settare gli slot della cella
            if (isMain)
            {
                BlockGrid.instance.SetCellSlots(x, y, main_slots[0], main_slots[1] /* in place */, main_slots[2], main_slots[3]/*stack linear */);
            }
            else
            {
                BlockGrid.instance.SetCellSlots(x, y, not_main_slots[0], not_main_slots[1], not_main_slots[2], not_main_slots[3]);
            }

            //se il blocco sopra esiste e implementa ISTACKABLE
            if (current_pos_y < BlockGrid.instance.num_cells_y - 1 && BlockGrid.instance.GetBlock(current_pos_x, (current_pos_y + 1)) is IStackable)
            {
                (BlockGrid.instance.GetBlock(current_pos_x, (current_pos_y + 1)) as IStackable).SetMain(false);
                // Place on the block above may change shared grid state, so isMain is set again
                // here before the block below is checked.
                isMain = true;
                BlockGrid.instance.GetBlock(current_pos_x, current_pos_y + 1).Place(current_pos_x, current_pos_y + 1);
                BlockGrid.instance.UpdateGrid();
                AssignNextInStack(BlockGrid.instance.GetBlock(current_pos_x, (current_pos_y + 1)) as IStackable);
                AssignMain(this);
            }
            else
            {
                AssignNextInStack(null);
            }

            //se il blocco sotto esiste e implementa ISTACKABLE
            if (current_pos_y > 0 && (BlockGrid.instance.GetBlock(current_pos_x, (current_pos_y - 1)) is IStackable))
            {
                isMain = false;
                IStackable bottomIStackable = BlockGrid.instance.GetBlock(current_pos_x, (current_pos_y - 1)) as IStackable;
                Block bloccoBottom = BlockGrid.instance.GetBlock(current_pos_x, (current_pos_y - 1));
                //Questo blocco diventa il prossimo del blocco di sotto
                bottomIStackable.AssignNextInStack(this);
                Debug.Log(" sibiling bg_up --> " + bloccoBottom.name + " :: " + bloccoBottom.transform.GetSiblingIndex());
                AssignMain(bottomIStackable.GetMain());
            }
            BlockGrid.instance.UpdateGrid();
        }

        public override void UpdatePathGrid()
        {
            int x = current_pos_x * BlockGrid.SUB_GRID_SIZE;
            int y = current_pos_y * BlockGrid.SUB_GRID_SIZE;
            Vector2 grid_pos = new Vector2(x, y);

            base.UpdatePathGrid();

            if (isMain)
            {
                PathFinder.singleton().SetLimitWalkable(grid_pos + new Vector2(0, 2), true);
            }
        }

        public override void SetNext(int index, Block nextBlock)
        {
            if (index != 0) Debug.LogError("L'index del next per il blocco verde dovrebbe essere 0");

            if (nextBlock == null)
            {
                if (next[0] is BloccoGiallo || next[0] is BloccoRosso)
                    next[0].GetComponentInChildren<LinkSlot>().Linked(false);
            }

            next[0] = nextBlock;
        }

        public override void LinkCreated(LinkSlot IN, LinkSlot OUT)
        {
            Debug.LogError("Link Created chiamata su un blocco verde");
        }

        public override Block[] GetNext()
        {
            return next;
        }

        /// <summary>
        /// Lifting a block splits the stack. The block above becomes main of its own stack and is
        /// placed again, and the block below no longer points to this block.
        /// </summary>
        public override void BeginDrag(PointerEventData eventData)
        {
            base.BeginDrag(eventData);

            if (current_pos_x == -1 || current_pos_y == -1) return;

            if (current_pos_y < BlockGrid.instance.num_cells_y - 1 && BlockGrid.instance.GetBlock(current_pos_x, (current_pos_y + 1)) is IStackable)
            {
                IStackable stackableAbove = BlockGrid.instance.GetBlock(current_pos_x, (current_pos_y + 1)) as IStackable;
                stackableAbove.SetMain(true);
                BlockGrid.instance.GetBlock(current_pos_x, current_pos_y + 1).Place(current_pos_x, current_pos_y + 1);
                BlockGrid.instance.UpdateGrid();
                stackableAbove.AssignMain(stackableAbove);
            }

            // The grid lookup happens before the y > 0 check, so it also runs with y - 1 equal to
            // -1 when the block is in row 0.
            IStackable bottomIStackable = BlockGrid.instance.GetBlock(current_pos_x, (current_pos_y - 1)) as IStackable;
            if ((current_pos_y > 0) && (bottomIStackable != null))
            {

                bottomIStackable.AssignNextInStack(null);
                IStackable aboveIStackable = GetNextStackable();
                if (aboveIStackable != null)
                {
                    aboveIStackable.SetMain(true);
                    aboveIStackable.AssignMain(aboveIStackable);
                }
            }
        }

        public bool IsMain()
        {
            return isMain;
        }
        public void SetMain(bool main)
        {
            isMain = main;
        }



        /// <summary>
        /// The main reference is passed up the nextStackable chain, so every block above this one
        /// takes on the same main.
        /// </summary>
        public void AssignMain(IStackable mainStackable)
        {
            main = mainStackable;
            if (nextStackable != null)
            {
                nextStackable.AssignMain(main);
            }
        }
        public void AssignNextInStack(IStackable NextStackable)
        {
            nextStackable = NextStackable;
        }


        public IStackable GetMain()
        {
            return main;
        }
        public IStackable GetNextStackable()
        {
            return nextStackable;
        }
    }
}
