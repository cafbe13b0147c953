/*
 * Holds the block-programming grid: a row-major array of cells, each with four slot masks and an
 * optional block, plus a finer pathfinding grid five tiles per cell side. Awake sizes the UI rect
 * and shader from the cell counts and builds the cells. It then seeds the path grid and, depending
 * on PlayerRobot.last_active_status_game, places the first block. Conversion methods map screen
 * points to cell or sub-cell indices with row 0 at the top, and map cell indices back to local
 * centre positions. Blocks are kept in blockList, which UpdateGrid uses to rebuild walkability and
 * ClearAll empties by deleting them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Game
{
public class BlockGrid : MonoBehaviour
{

    public ScrollRect gridRect;

    public bool deleting = false;

    /// <summary>
    /// Sub-tiles per cell side in the pathfinding grid; with cell_size 100 each sub-tile is 20
    /// units wide.
    /// </summary>
    static public readonly int SUB_GRID_SIZE = 5;        // dimensione della referenza grafica

    public int num_cells_x = 10;
    public int num_cells_y = 10;

    public int cell_size = 100;

    private BlockGridCell[] cells;
    private RectTransform rectTransform;
    public int sizeX;
    public int sizeY;

    private float Offset_tile_Y;            // per lo start dell'algoritmo
    public List<Block> blockList = new List<Block>();

    /// <summary>
    /// Set by the first BlockGrid to wake; later instances leave it unchanged. CheckBorder and
    /// DraggableItem read it.
    /// </summary>
    public static BlockGrid instance;    

    // STATIC VARIABLE
    public static int globalIndex;

    [Space(5)]
    public GameObject startPrefab;
    public GameObject INPrefab;
    public GameObject OUTPrefab;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }

        // Pixel size of the whole grid, e.g. 10 cells of 100 gives 1000.
        sizeX = num_cells_x * cell_size;
        sizeY = num_cells_y * cell_size;

        Offset_tile_Y = 3 * cell_size;

        cells = new BlockGridCell[num_cells_x * num_cells_y];
        for (int i = 0; i < cells.Length; i++)
        {
            cells[i] = new BlockGridCell();
        }

        rectTransform = GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(sizeX, sizeY);

        rectTransform.parent.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y);
        // The material receives cell counts, not pixel sizes.
        GetComponent<RawImage>().material.SetFloat("_SizeX", num_cells_x);
        GetComponent<RawImage>().material.SetFloat("_SizeY", num_cells_y);

        // Runs only after cells and rectTransform are set up.
        GeneratePathTile();
    }

    public void GeneratePathTile()
    {
        // 10x10 cells give a 50x50 tile grid, with every tile created walkable.
        int width = num_cells_x * SUB_GRID_SIZE;        // the visual representation is degraded
        int height = num_cells_y * SUB_GRID_SIZE;

        PathTile[,] tiles = new PathTile[width, height]; 

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                tiles[x, y] = new PathTile(new Vector2(x, y), true);
            }
        }

        PathFinder.singleton().SetupGrid(tiles);

        // Activity modes place nothing, MAKE_FREE places a start block, EDIT an input block; any
        // other status places none.
        if ( PlayerRobot.last_active_status_game == STATUS_GAME.MAKE_ACTIVITY) { // nulla
            return;

        } else if ( PlayerRobot.last_active_status_game == STATUS_GAME.EDIT_ACTIVITY) { //nulla       
            return;
        } else if (PlayerRobot.last_active_status_game == STATUS_GAME.MAKE_FREE) { // aggiungo start     
            PlaceStartBlock();

        } else if (PlayerRobot.last_active_status_game == STATUS_GAME.EDIT) { //aggiungo input e output      
            PlaceINOUTBlock();
        }

    }

    public void PlaceStartBlock()
    {
        // After this the start block takes orderIdentifier 0 and globalIndex is left at 1.
        globalIndex = 0;           // devo resettare perchè è statica
        GameObject bloccoS = Instantiate(startPrefab, this.transform);

        // The 0.4 scale matches the resting scale DraggableItem restores between drags.
        bloccoS.transform.localScale = new Vector3(0.4f, 0.4f, 1f);

        BloccoStart script = bloccoS.GetComponent<BloccoStart>();

        // Placed at row 3 of the left column.
        script.ManualPlace(new Vector2(0, 3));
        script.orderIdentifier = globalIndex++;
    }

    public void PlaceINOUTBlock()
    {
        globalIndex = 0;           // devo resettare perchè è statica
        GameObject bloccoS = Instantiate(INPrefab, this.transform);

        bloccoS.transform.localScale = new Vector3(0.4f, 0.4f, 1f);

        BloccoStart script = bloccoS.GetComponent<BloccoStart>();

        script.ManualPlace(new Vector2(0, 3));
        script.orderIdentifier = globalIndex++;
    }

    public void UpdateGrid()
    {
        // Clears all obstacles first, so blocks no longer in blockList stop blocking paths; each
        // remaining block then marks its own tiles.
        PathFinder.singleton().SetAllWalkable();

        foreach (Block block in blockList)
        {
            block.UpdatePathGrid();
        }
    }

    /// <summary>
    /// Row-major: with num_cells_x 10, (3,2) gives 23, and FlatToGridIndex(23) gives back (3,2).
    /// </summary>
    public int GridToFlatIndex(int x, int y)
    {
        return y * num_cells_x + x;
    }

    public Vector2 FlatToGridIndex(int i)
    {
        return new Vector2() {
            x = i % num_cells_x,
            y = i / num_cells_x
        };
    }

    public Vector2 ScreenPositionToCellIndices(Vector2 screenPos)
    {
        Vector2 localPoint;
        // A null camera is passed, which RectTransformUtility uses for Screen Space Overlay
        // canvases.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPos, null, out localPoint);

        // Shifts the centre-origin local point to the top-left corner and flips y so rows grow
        // downward: with a 1000x1000 grid, local (-450, 350) becomes (50, 150), which is cell (0,
        // 1).
        localPoint.x = localPoint.x + sizeX * 0.5f;
        localPoint.y = -localPoint.y + sizeY * 0.5f;

		// The int cast truncates toward zero, so small negative offsets also give column or row 0.
		int gridX = (int)(localPoint.x  / cell_size);
		int gridY = (int)(localPoint.y  / cell_size);

        return new Vector2(gridX, gridY);
    }

    // calcola l indice "esatto" dela posizione di tocco sulla griglia
    public Vector2 ScreenPositionToSubCellIndices(Vector2 screenPos)
    {
        Vector2 localPoint;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPos, null, out localPoint);

        localPoint.x = localPoint.x + sizeX * 0.5f;
        localPoint.y = -localPoint.y + sizeY * 0.5f;

        // cell_size / SUB_GRID_SIZE is integer division: 100 / 5 = 20, so local x 50 gives
        // sub-cell 2.
        int gridX = (int)(localPoint.x / (cell_size / SUB_GRID_SIZE));
        int gridY = (int)(localPoint.y / (cell_size / SUB_GRID_SIZE));

        return new Vector2(gridX, gridY);
    }

    public Vector2 CellCenterPosition(int x, int y)
    {
        Vector2 localPoint;
		// Inverse of ScreenPositionToCellIndices in local space: cell (0,0) of a 1000x1000 grid
		// centres at (-450, 450).
		localPoint.x = (cell_size) * x + (cell_size) * 0.5f - sizeX * 0.5f;
		localPoint.y = ((cell_size) * y + (cell_size) * 0.5f) * -1 + sizeY * 0.5f;

        return localPoint;
    }

    public void SetCellSlots(int x, int y, Slot left, Slot right, Slot top, Slot bottom)
    {
        int flatIndex = GridToFlatIndex(x, y);
        // Slot order is left, right, top, bottom; GetCompatibilityMask reads them back by the
        // integer value of SLOT_DIRECTION.
        cells[flatIndex].slots[0] = left;
        cells[flatIndex].slots[1] = right;
        cells[flatIndex].slots[2] = top;
        cells[flatIndex].slots[3] = bottom;
    }

    public bool IsEmpty(int x, int y)
    {
        int flatIndex = GridToFlatIndex(x, y);
        // Out-of-range cells count as empty; x beyond the row does not wrap into the next row.
        if (flatIndex < 0 || flatIndex >= cells.Length || x < 0 || x >= num_cells_x)
        {
            return true;
        }
        return cells[flatIndex].block == null;
    }

    public void AssignBlockToCell(int x, int y, Block block)
    {
        // No bounds check here: coordinates must lie inside the grid.
        int flatIndex = GridToFlatIndex(x, y);
        cells[flatIndex].block = block;
    }

    public uint GetCompatibilityMask(int x, int y, SLOT_DIRECTION direction)
    {
        int flatIndex = GridToFlatIndex(x, y);
        // A flat index outside the array returns the constant 0x64 instead of reading a slot.
        if (flatIndex >= cells.Length || flatIndex < 0)
        {
            return 0x64;       // è fuori lo spazio di gioco
        }

        return cells[flatIndex].slots[(int)direction].compatibilityMask;
    }

    public Block GetBlock(int x, int y)
    {
        int flatIndex = GridToFlatIndex(x, y);
        // Same bounds rule as IsEmpty; null means either out of range or no block in the cell.
        if (flatIndex >= cells.Length || flatIndex < 0 || x < 0 || x >= num_cells_x)
        {
            return null;
        }
        return cells[flatIndex].block;
    }

    public void ResetCell(int x, int y)
    {
        // No bounds check; Reset restores all four masks to uint.MaxValue and drops the block.
        int flatIndex = GridToFlatIndex(x, y);
        cells[flatIndex].Reset();
    }

    Vector3 mouseClickPosition;

    public void ClickCallback(BaseEventData data)
    {
        // Remembers the press position so EndClickCallback can tell a tap from a drag.
        mouseClickPosition = Input.mousePosition;
    }

    public void EndClickCallback(BaseEventData data)
    {
        // A release within 50 pixels of the press counts as a tap on the grid: the pending link is
        // discarded and the event is used so no other handler takes it.
        if((mouseClickPosition - Input.mousePosition).magnitude < 50) {
            LinkManager.Discard();
            data.Use();
        }
    }

    public void ClearAll()
    {
        // The loop relies on each Delete removing its block from blockList; otherwise it would not
        // end. Index 0 is re-read every pass.
        while(blockList.Count > 0)
        {
            blockList[0].Delete();
        }

        // In EDIT mode, clearing marks the procedure as changed.
        if(PlayerRobot.last_active_status_game == STATUS_GAME.EDIT) {
            GUI_Crea.dirtyProcedure = true;
        }
    }

    private void OnDestroy()
    {
        // Blocks are deleted along with the grid, so none outlive it.
        ClearAll();
    }

	public static bool CheckBorder(int x, int y)
	{
		bool res = true;

		// With num_cells_y 10, rows 7, 8 and 9 are refused, as is any row past the grid.
		if (y >= (BlockGrid.instance.num_cells_y -3))  // solo il blocco di start o di input
			res = false;

		// A drop beside or above the grid falls on no cell of it.
		if (x < 0 || y < 0 || x >= BlockGrid.instance.num_cells_x)
			res = false;

		return res;
	}
}

/// <summary>
/// One grid square: four slot masks in left, right, top, bottom order and the block occupying it,
/// if any. A new or reset cell has every mask at uint.MaxValue and no block.
/// </summary>
public class BlockGridCell
{
    public Slot[] slots;
    public Block block = null;

    public BlockGridCell()
    {
        slots = new Slot[4];
        slots[0] = new Slot(uint.MaxValue);
        slots[1] = new Slot(uint.MaxValue);
        slots[2] = new Slot(uint.MaxValue);
        slots[3] = new Slot(uint.MaxValue);
    }

    public void Reset()
    {
        slots[0].compatibilityMask = uint.MaxValue;
        slots[1].compatibilityMask = uint.MaxValue;
        slots[2].compatibilityMask = uint.MaxValue;
        slots[3].compatibilityMask = uint.MaxValue;
        block = null;
    }
}
}
