/*
 * Provides the base for draggable grid blocks that chain to their horizontal neighbours, sharing
 * BlockGrid.instance.blockList for placement and LinkManager.activeLinks for drawn links. A drag
 * starts in BeginDrag, which detaches the left neighbour, frees the cell and leaves a faded copy
 * behind. EndDrag restores the parent and starts EndDragR, which waits a frame and then either
 * places the block in the dropped cell and wires it to its left and right neighbours, or returns
 * it. ManualPlace does the same wiring without drag checks. Subclasses supply CanPlace, Place,
 * GetNext and SetNext, which the chaining, link cleanup and IsValid walk all depend on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    [RequireComponent(typeof(LineRenderer))]
    public abstract class Block : DraggableItem
    {
        [HideInInspector] public string prefabName;
        /// <summary>
        /// Set by BeginDrag and cleared at the end of EndDragR or by ReleaseCurrentBlock; while it
        /// is set, every further BeginDrag returns early, so only one block drags at a time.
        /// </summary>
        public static Block s_current_block;
        /// <summary>
        /// When set, the dragged block is moved under this transform for the drag, and
        /// lastValidParent puts it back in EndDrag.
        /// </summary>
        public static Transform s_support_drag_parent;
        public Material HighlightedMaterial;

        /// <summary>
        /// Stays -1 until a successful drop gives it BlockGrid.globalIndex; ManualPlace does not
        /// assign it.
        /// </summary>
        public int orderIdentifier = -1;
        /// <summary>
        /// Cell indices on the grid, with -1 meaning not placed; BeginDrag skips ResetCell while
        /// either is -1.
        /// </summary>
        protected int current_pos_x = -1;
        protected int current_pos_y = -1;

        /// <summary>
        /// Faded copy left at the start position during a drag; EndDragR and Delete destroy it.
        /// </summary>
        private GameObject cloned;
        private Texture originalTexture;
        /// <summary>
        /// Local position restored when a drop is rejected.
        /// </summary>
        protected Vector2 startDragPosition;
        private Transform lastValidParent;

        public abstract bool CanPlace(int x, int y);
        public abstract void Place(int x, int y);
        public abstract uint GetBlockType();
        public static class BlockType { public const uint PROCEDURE = 128; }
        /// <summary>
        /// Index 0 is the single successor; for BloccoBlu_SX each index matches one entry of
        /// GetNext.
        /// </summary>
        public abstract void SetNext(int index, Block nextBlock);
        public abstract void LinkCreated(LinkSlot IN, LinkSlot OUT);

        /// <summary>
        /// Hook run at the end of EndDragR with the final cell, whether the drop succeeded or the
        /// block was returned.
        /// </summary>
        public virtual void ChangeOrder(int x, int y)
        {
            return;
        }
        /// <summary>
        /// Converts the cell to sub-grid coordinates and marks the block's columns unwalkable,
        /// including one row above and below, and flags a one-cell margin on all sides as near a
        /// block. Example with SUB_GRID_SIZE 3 and cell (2,1): the origin is (6,3), x 6..8 by y
        /// 2..6 become unwalkable, and x 5..9 by y 2..6 are marked near.
        /// </summary>
        public virtual void UpdatePathGrid()
        {
            int x = current_pos_x * BlockGrid.SUB_GRID_SIZE;
            int y = current_pos_y * BlockGrid.SUB_GRID_SIZE;

            Vector2 pos = new Vector2(x, y);
            for (int i = -1; i < BlockGrid.SUB_GRID_SIZE + 1; ++i)
            {
                for (int j = -1; j < BlockGrid.SUB_GRID_SIZE + 1; ++j)
                {
                    if (i >= 0 && i < BlockGrid.SUB_GRID_SIZE)
                    {
                        PathFinder.singleton().SetWalkable(pos + new Vector2(i, j), false);
                    }
                    PathFinder.singleton().SetNearBlock(pos + new Vector2(i, j), true);
                }
            }
        }

        /// <summary>
        /// Returns (-1,-1) for a block that has not been placed.
        /// </summary>
        public Vector2 GetCurrentPosition()
        {
            return new Vector2(current_pos_x, current_pos_y);
        }

        public abstract Block[] GetNext();

        /// <summary>
        /// Skips the CanPlace, border and HUD checks that EndDragR applies, and calls RecreateLinks
        /// before rewiring the neighbours rather than after.
        /// </summary>
        public void ManualPlace(Vector2 cellIndex)
        {
            Vector2 cellCenter = BlockGrid.instance.CellCenterPosition((int)cellIndex.x, (int)cellIndex.y);
            current_pos_x = (int)cellIndex.x;
            current_pos_y = (int)cellIndex.y;

            transform.localPosition = cellCenter;
            Place(current_pos_x, current_pos_y);
            BlockGrid.instance.blockList.Add(this);
            BlockGrid.instance.UpdateGrid();

            LinkManager.RecreateLinks();
            // Direct adjacency replaces drawn links: the left block's OUT links and this block's
            // IN links are dropped for the listed types before the left block points at this one.
            // refreshGrid is false so the grid updates once at the end.
            if (!BlockGrid.instance.IsEmpty(current_pos_x - 1, current_pos_y))
            {
                Block prev_block = BlockGrid.instance.GetBlock(current_pos_x - 1, current_pos_y);
                if (prev_block is BloccoGiallo || prev_block is BloccoRosso || prev_block is BloccoProcedura)
                    prev_block.DeleteLinks(LinkType.OUT, false);
                if (this is BloccoVerde || this is BloccoProcedura || this is BloccoBlu_SX || this is BloccoEnd)
                    this.DeleteLinks(LinkType.IN, false);
                prev_block.SetNext(0, this);
            }
            // Mirror of the left-neighbour case, with this block's OUT links and the right block's
            // IN links dropped before this block points at the right one.
            if (!BlockGrid.instance.IsEmpty(current_pos_x + 1, current_pos_y))
            {
                Block next_block = BlockGrid.instance.GetBlock(current_pos_x + 1, current_pos_y);
                if (next_block is BloccoVerde || next_block is BloccoProcedura || next_block is BloccoBlu_SX || next_block is BloccoEnd)
                    next_block.DeleteLinks(LinkType.IN, false);
                if (this is BloccoGiallo || this is BloccoRosso || this is BloccoProcedura)
                    this.DeleteLinks(LinkType.OUT, false);
                this.SetNext(0, next_block);
            }
            UpdateLinksSlots();
        }

        public override void BeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Runs before the null and s_current_block checks, so even a refused drag discards any
            // pending link.
            LinkManager.Discard();
            if (BlockGrid.instance == null) return;
            Debug.Log("OnBeginDrag");
            if (s_current_block != null)
                return;
            s_current_block = this;
            // The left neighbour stops pointing at this block for the duration of the drag.
            if (!BlockGrid.instance.IsEmpty(current_pos_x - 1, current_pos_y))
            {
                BlockGrid.instance.GetBlock(current_pos_x - 1, current_pos_y).SetNext(0, null);
            }

            if (current_pos_x != -1 && current_pos_y != -1) BlockGrid.instance.ResetCell(current_pos_x, current_pos_y);
            // Taken out of the list so grid updates during the drag ignore it; EndDragR adds it
            // back on both outcomes.
            BlockGrid.instance.blockList.Remove(this);

            startDragPosition = transform.localPosition;
            // Blocks named "tmp" get no copy and are destroyed if their drop fails.
            if (name != "tmp")
            {
                cloned = Instantiate(gameObject);
                cloned.transform.SetParent(gameObject.transform.parent);
                cloned.transform.position = gameObject.transform.position;
                cloned.transform.localScale = gameObject.transform.localScale;


                // Puts the dragged block just after its copy in sibling order so it draws above
                // it.
                this.transform.SetSiblingIndex(cloned.transform.GetSiblingIndex() + 1);

                // Fades every RawImage in the copy to alpha 0.5.
                var ris = cloned.GetComponentsInChildren<UnityEngine.UI.RawImage>();
                foreach (var ri in ris)
                {
                    Color rc = ri.color;
                    rc.a = .5f;
                    ri.color = rc;
                }

            }
            base.BeginDrag(eventData);
            // Captured after base.BeginDrag and before reparenting, so EndDrag can restore the
            // parent the block had when the drag started.
            lastValidParent = transform.parent;
            if (s_support_drag_parent != null)
            {
                transform.SetParent(s_support_drag_parent);
            }

            // Zoom stays off for the whole drag and is turned back on first thing in EndDrag.
            PinchZoom.ZoomEnabled(false);
        }

        public override void EndDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            PinchZoom.ZoomEnabled(true);
            transform.SetParent(lastValidParent);
            base.EndDrag(eventData);
            StartCoroutine(EndDragR(eventData));
        }

        /// <summary>
        /// Waits for the end of the frame before reading the drop position, then restores this
        /// block's own image to full alpha.
        /// </summary>
        System.Collections.IEnumerator EndDragR(UnityEngine.EventSystems.PointerEventData eventData)
        {
            GraphicBlock gb;
            yield return new WaitForEndOfFrame();
            Debug.Log("OnEndDrag");
            var img = GetComponent<UnityEngine.UI.RawImage>();
            Color tmpEnabledColor = img.color;
            tmpEnabledColor.a = 1f;
            img.color = tmpEnabledColor;

            bool outHUD = GUI_TabManager.ValidatePosition(GetComponent<RectTransform>());


            if (cloned != null)
            {
                Destroy(cloned);
                cloned = null;
            }

            bool blockPlaced = true;

            Vector2 cellIndex = BlockGrid.instance.ScreenPositionToCellIndices(eventData.position);
            Vector2 cellCenter = BlockGrid.instance.CellCenterPosition((int)cellIndex.x, (int)cellIndex.y);

            // A drop succeeds only if the cell is inside the border, ValidatePosition accepts the
            // rectangle, CanPlace allows the cell, and invalidDrag from DraggableItem is false.
            if (BlockGrid.CheckBorder((int)cellIndex.x, (int)cellIndex.y) && outHUD && CanPlace((int)cellIndex.x, (int)cellIndex.y) && !invalidDrag)
            {
                // Only single-successor blocks clear their old successor here; blocks with several
                // successors keep theirs.
                if (this.GetNext().Length == 1)
                    this.SetNext(0, null);
                // Shows all of this block's slots; the neighbour wiring and UpdateLinksSlots then
                // hide the ones that are linked.
                EnableLinksSlot();
                current_pos_x = (int)cellIndex.x;
                current_pos_y = (int)cellIndex.y;

                transform.localPosition = cellCenter;
                Place(current_pos_x, current_pos_y);
                BlockGrid.instance.blockList.Add(this);
                BlockGrid.instance.UpdateGrid();
                if (!BlockGrid.instance.IsEmpty(current_pos_x - 1, current_pos_y))
                {
                    Block prev_block = BlockGrid.instance.GetBlock(current_pos_x - 1, current_pos_y);
                    if (prev_block is BloccoGiallo || prev_block is BloccoRosso || prev_block is BloccoProcedura)
                        prev_block.DeleteLinks(LinkType.OUT, false);
                    if (this is BloccoVerde || this is BloccoProcedura || this is BloccoBlu_SX || this is BloccoEnd)
                        this.DeleteLinks(LinkType.IN, false);
                    prev_block.SetNext(0, this);
                }
                if (!BlockGrid.instance.IsEmpty(current_pos_x + 1, current_pos_y))
                {
                    Block next_block = BlockGrid.instance.GetBlock(current_pos_x + 1, current_pos_y);
                    if (next_block is BloccoVerde || next_block is BloccoProcedura || next_block is BloccoBlu_SX || next_block is BloccoEnd)
                        next_block.DeleteLinks(LinkType.IN, false);
                    if (this is BloccoGiallo || this is BloccoRosso || this is BloccoProcedura)
                        this.DeleteLinks(LinkType.OUT, false);
                    this.SetNext(0, next_block);
                }
                LinkManager.RecreateLinks();

                gb = GetComponent<Transform>().GetComponent<GraphicBlock>();
                if (gb != null)
                    gb.SetState(StateGraphicBlock.CONFIG);

                // BloccoRosso and BloccoBlu_SX move to the last sibling index, so they draw above
                // their siblings; every other block goes to index 1.
                if (this.GetComponent<BloccoRosso>() != null || this.GetComponent<BloccoBlu_SX>() != null)
                    this.transform.SetSiblingIndex(this.transform.parent.transform.childCount - 1);
                else
                    this.transform.SetSiblingIndex(1);

                // Post-increment: if globalIndex is 5, this block gets 5 and the next drop gets 6.
                orderIdentifier = BlockGrid.globalIndex++;

                //INTERCETTAZIONE DEL PIAZZAMENTO BLOCCO TUTORIAL
                blockPlaced = Tutorial.TutorialRuntime.Execute("BlockPlaced", this, cellIndex);

                if (blockPlaced)
                    TORDAZA.Sounds.PlayClip("Build_Special_0" + Random.Range(1, 3), false);

                if (PlayerRobot.last_active_status_game == STATUS_GAME.EDIT)
                    GUI_Crea.dirtyProcedure = true;
            }
            else
            {
                SystemPopup.OpenSimplePopUp("$412$ERRORE", "$419$Inserisci il blocco in una posizione valida.", Tutorial.TutorialRuntime.ClosePopupCallback);

                // Other blocks return to startDragPosition and are placed again at their previous
                // cell, which is still (-1,-1) for a block that was never placed.
                if (gameObject.name == "tmp")
                {
                    Destroy(this.gameObject);
                }
                else
                {
                    transform.localPosition = startDragPosition;
                    Place(current_pos_x, current_pos_y);
                    BlockGrid.instance.blockList.Add(this);
                    BlockGrid.instance.UpdateGrid();
                }

            }

            // blockPlaced is true on the rejection branch as well, so only a false tutorial result
            // leaves the drag lock held.
            if (blockPlaced)
            {
                s_current_block = null;
                UpdateLinksSlots();

                ChangeOrder(current_pos_x, current_pos_y);
            }
        }

        /// <summary>
        /// Linked(true) hides a slot's image; BloccoStart blocks are never touched.
        /// </summary>
        void DisableLinkSlots(Block bl, LinkType linkType, bool disable)
        {
            if (bl is BloccoStart) return;
            LinkSlot[] slots = bl.GetComponentsInChildren<LinkSlot>();
            foreach (LinkSlot slot in slots)
            {
                if (slot.linkType == linkType)
                {
                    slot.Linked(disable);
                }
            }
        }

        /// <summary>
        /// Shows every child slot by setting each to not linked.
        /// </summary>
        public virtual void EnableLinksSlot()
        {
            LinkSlot[] slots = this.transform.GetComponentsInChildren<LinkSlot>();
            foreach (LinkSlot slot in slots)
            {
                slot.Linked(false);

            }


        }
        /// <summary>
        /// Refreshes slot visibility for every block in blockList. A non-main BloccoVerde loses its
        /// IN links and hides its IN slots. A main BloccoVerde, BloccoProcedura, BloccoEnd or
        /// BloccoBlu_SX hides its IN slots when it has a left neighbour or an active link ends at
        /// that slot. OUT slots are hidden whenever the matching successor is set.
        /// </summary>
        public virtual void UpdateLinksSlots()
        {
            List<Block> blocks = BlockGrid.instance.blockList;
            foreach (Block bl in blocks)
            {
                LinkSlot[] slots = bl.GetComponentsInChildren<LinkSlot>();
                BloccoVerde bv = bl as BloccoVerde;
                if (bv != null && !bv.isMain)
                {
                    bv.DeleteLinks(LinkType.IN, true);
                    DisableLinkSlots(bv, LinkType.IN, true);
                }
                if ((bv != null && bv.isMain) || (bl is BloccoProcedura || bl is BloccoEnd || bl is BloccoBlu_SX))//aggiunto BloccoBlu_SX da disabilitare,la sua connessione viene gestita nella checkIN del SX
                {
                    Block prev = BlockGrid.instance.GetBlock(bl.current_pos_x - 1, bl.current_pos_y);
                    foreach (var slot in slots)
                    {
                        bool active = false;
                        if (slot.linkType == LinkType.IN)
                        {
                            active = LinkManager.activeLinks.ContainsValue(slot);
                            // Each IN slot's check is reapplied to all IN slots of the block, so
                            // with several IN slots the last one checked decides.
                            DisableLinkSlots(bl, LinkType.IN, prev != null || active);
                        }
                    }
                }

                //GESTIONE BLOCCO "SWITCH"
                if (bl is BloccoBlu_SX)
                {
                    // The index h counts every child slot, IN slots included, and is used directly
                    // as the GetNext index for that OUT slot.
                    for (int h = 0; h < slots.Length; h++)
                    {
                        if (slots[h].linkType == LinkType.OUT)
                        {
                            slots[h].Linked(bl.GetNext()[h] != null);
                        }
                    }
                    //this is the only one with more than one OUT
                    continue;
                }
                foreach (var slot in slots)
                {
                    if (slot.linkType == LinkType.OUT)
                    {
                        slot.Linked(bl.GetNext()[0] != null);
                    }
                }
            }
        }

        /// <summary>
        /// For each of its own slots, first hides it, or shows it when forceNotLinked is set. It
        /// then collects every activeLinks entry whose key or value is that slot. Collecting first
        /// avoids changing the dictionary while enumerating its keys. Only entries whose own slot
        /// type matches t, or any type for BOTH, are removed. Either side that is an OUT slot of a
        /// single-successor block clears that block's successor, and both slot images are shown
        /// again. The grid and links are rebuilt only if refreshGrid is set and something was
        /// removed.
        /// </summary>
        public virtual void DeleteLinks(LinkType t = LinkType.BOTH, bool refreshGrid = true, bool forceNotLinked = false)
        {
            bool changed = false;
            LinkSlot[] slots = this.transform.GetComponentsInChildren<LinkSlot>();
            foreach (LinkSlot slot in slots)
            {
                if (forceNotLinked)
                    slot.Linked(false);
                else
                    slot.Linked(true);
                // Warning: strategy to avoid concurrent modification exception
                List<LinkSlot> toRemove = new List<LinkSlot>();
                foreach (var item in LinkManager.activeLinks.Keys)
                {
                    if (item == slot)
                        toRemove.Add(item);
                    if (LinkManager.activeLinks[item] == slot)
                        toRemove.Add(item);
                }
                foreach (var item in toRemove)
                {
                    if (t == LinkType.BOTH || t == slot.linkType)
                    {
                        if (item.parentBlock.GetNext().Length == 1 && item.linkType == LinkType.OUT)
                        {
                            item.parentBlock.SetNext(0, null);
                        }
                        if (LinkManager.activeLinks[item].parentBlock.GetNext().Length == 1 && LinkManager.activeLinks[item].linkType == LinkType.OUT)
                        {
                            LinkManager.activeLinks[item].parentBlock.SetNext(0, null);
                        }

                        item.Linked(false);
                        LinkManager.activeLinks[item].Linked(false);
                        LinkManager.activeLinks.Remove(item);
                        changed = true;
                    }
                }
            }
            if (refreshGrid && changed)
            {
                BlockGrid.instance.UpdateGrid();
                LinkManager.RecreateLinks();
            }
        }

        /// <summary>
        /// Unlike DeleteLinks, drops every link touching its slots with no type filter and without
        /// clearing successors through them. It then clears the left neighbour's successor and
        /// removes the faded copy. A BloccoVerde that has a main block also clears the stack link
        /// of a BloccoVerde in the cell above. Destroy is deferred by Unity, but the block has
        /// already left blockList, so the refresh that follows skips it.
        /// </summary>
        public virtual void Delete()
        {
            BlockGrid.instance.blockList.Remove(this);
            LinkSlot[] slots = this.transform.GetComponentsInChildren<LinkSlot>();
            foreach (LinkSlot slot in slots)
            {
                // Warning: strategy to avoid concurrent modification exception
                List<LinkSlot> toRemove = new List<LinkSlot>();
                foreach (var item in LinkManager.activeLinks.Keys)
                {
                    if (item == slot)
                        toRemove.Add(item);
                    if (LinkManager.activeLinks[item] == slot)
                        toRemove.Add(item);
                }
                foreach (var item in toRemove)
                {
                    item.Linked(false);
                    LinkManager.activeLinks[item].Linked(false);
                    LinkManager.activeLinks.Remove(item);
                }
            }
            if (!BlockGrid.instance.IsEmpty(current_pos_x - 1, current_pos_y))
            {
                Block prev = BlockGrid.instance.GetBlock(current_pos_x - 1, current_pos_y);
                prev.SetNext(0, null);
            }
            if (cloned != null)
            {
                Destroy(cloned);
                cloned = null;
            }
            if (this is BloccoVerde)
            {

                BloccoVerde bv = (BloccoVerde)this;
                BloccoVerde prev_cell = BlockGrid.instance.GetBlock(bv.current_pos_x, bv.current_pos_y - 1) as BloccoVerde;
                if (bv.GetMain() != null && prev_cell != null)
                {

                    prev_cell.AssignNextInStack(null);
                }
            }

            BlockGrid.instance.ResetCell(current_pos_x, current_pos_y);
            Destroy(this.gameObject);
            BlockGrid.instance.UpdateGrid();
            LinkManager.RecreateLinks();
            UpdateLinksSlots();
            if (PlayerRobot.last_active_status_game == STATUS_GAME.EDIT)
                GUI_Crea.dirtyProcedure = true;
        }

        /// <summary>
        /// Deletes only while the grid is in deleting mode.
        /// </summary>
        public void ClickDelete()
        {
            if (BlockGrid.instance.deleting)
                Delete();
        }

        public static void ReleaseCurrentBlock()
        {
            s_current_block = null;
        }

        /// <summary>
        /// Replaces the texture with HighlightedMaterial and keeps the texture for Deactivate. A
        /// second Activate without a Deactivate in between saves null, and the texture then stays
        /// cleared.
        /// </summary>
        public virtual void Activate()
        {
            var img = GetComponent<UnityEngine.UI.RawImage>();

            img.material = HighlightedMaterial;
            originalTexture = img.texture;
            img.texture = null;
        }

        public virtual void Deactivate()
        {
            var img = GetComponent<UnityEngine.UI.RawImage>();

            img.material = null;
            if (originalTexture != null)
                img.texture = originalTexture;
        }

        /// <summary>
        /// False if any successor is null; an empty GetNext array counts as having a next.
        /// </summary>
        public virtual bool HasNext()
        {
            Block[] bs = GetNext();
            foreach (Block block in bs)
                if (block == null)
                    return false;
            return true;
        }
        /// <summary>
        /// Walks the successor chain recursively. A BloccoBlu_SX needs both branches to be valid,
        /// and the chain may end only at a BloccoGiallo with a null successor. Example: BloccoVerde
        /// to BloccoGiallo with no next gives true, while the same chain ending at any other block
        /// gives false.
        /// </summary>
        public virtual bool IsValid()
        {
            if (HasNext())
            {
                Block[] bs = GetNext();
                if (this is BloccoBlu_SX)
                {
                    return bs[0].IsValid() && bs[1].IsValid();
                }
                else
                    return bs[0].IsValid();
            }
            else
                if (this is BloccoGiallo) return true;
            return false;
        }
    }
}
