/*
 * Builds a UI grid of slot prefabs sized by _grid_dimension (x columns, y rows). It resizes its
 * own RectTransform and its parent's to fit, then gives PathFinder one walkable PathTile per
 * GridSlot. The last instance to run Awake becomes s_current, and the static helpers use its slot
 * list to update walkability, colour debug paths and look up slots by grid position. Those helpers
 * need CreateGrid to have run, since _list_slots stays null until then.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Game
{
	public class DynamicGrid : MonoBehaviour 
	{
		public Vector2 				_grid_dimension;

		public static DynamicGrid 	s_current;
		private List<GridSlot> 		_list_slots;

		private void Awake()
		{
			s_current = this;
		}

        // Start is called before the first frame update
        private void Start()
		{
			CreateGrid();
		}

		public void CreateGrid()
		{
			// The parent's scale is reset to one before the size is set, so the computed sizeDelta
			// is not distorted by an earlier zoom.
			this.transform.parent.localScale = Vector3.one;

			if(this._list_slots == null)
			{
				this._list_slots = new List<GridSlot>();
			}
			else
			{
				this._list_slots.Clear();
			}

			GridLayoutGroup _grid = this.transform.GetComponent<GridLayoutGroup>();

			Vector2 _cell_size = _grid.cellSize;
			Vector2 _spacing   = _grid.spacing;
			// The size covers n cells and n-1 gaps: 3 columns of width 100 with spacing 10 give
			// 3*100 + 2*10 = 320.
			Vector2 _sizeDelta = new Vector2(_cell_size.x * this._grid_dimension.x + _spacing.x * (this._grid_dimension.x - 1), 
											 _cell_size.y * this._grid_dimension.y + _spacing.y * (this._grid_dimension.y - 1));

			this.transform.GetComponent<RectTransform>().sizeDelta = _sizeDelta;
			this.transform.parent.GetComponent<RectTransform>().sizeDelta = _sizeDelta;

			int _create_i, _children_i;
			_children_i = this.transform.childCount;

			// Old children are destroyed in reverse order. Unity defers Destroy to the end of the
			// frame, so they still exist while the new slots are added.
			for(_create_i = _children_i - 1; _create_i >= 0; --_create_i)
			{
				Destroy(this.transform.GetChild(_create_i).gameObject);
			}

			// Rows (y) form the outer loop and columns (x) the inner loop. Children are therefore
			// added row by row, and each is named slot_x_y.
			for(_create_i = 0; _create_i < this._grid_dimension.y; ++_create_i)
			{
				for(int _second_i = 0; _second_i < this._grid_dimension.x; ++_second_i)
				{
					string _slot_name = "slot_" + _second_i + "_" + _create_i;
					GameObject _clone_slot = (Instantiate(Resources.Load("slot_grid", typeof(GameObject))) as GameObject);

					_clone_slot.transform.SetParent(this.transform);
					_clone_slot.transform.position = Vector3.zero;
					_clone_slot.transform.localScale = Vector3.one;
                    _clone_slot.name = _slot_name;

					GridSlot _grid_clone = _clone_slot.GetComponent<GridSlot>();

					// A prefab without GridSlot is still instantiated but is not tracked and gets
					// no PathTile.
					if(_grid_clone != null)
					{
						_grid_clone.Setup(_second_i, _create_i);

						this._list_slots.Add(_grid_clone);
					}
				}
			}

			GeneratePathTile();
		}

		public void GeneratePathTile()
		{
			Vector2 _gris_pathfinder_size = Vector2.one;
			int _gris_pathfinder_y, _gris_pathfinder_x;

			// The pathfinder size factor is one, so the tile array matches the grid dimensions,
			// and each slot's X and Y must fall inside them.
			_gris_pathfinder_x = (int)this._grid_dimension .x * (int)_gris_pathfinder_size.x;
			_gris_pathfinder_y = (int)this._grid_dimension .y * (int)_gris_pathfinder_size.y;

			PathTile[,] _all_grid = new PathTile[_gris_pathfinder_x, _gris_pathfinder_y];

			foreach(GridSlot _s in this._list_slots)
			{
				// creo il tile
				PathTile _tile = new PathTile(_s.position, true);

				_all_grid[_s.X, _s.Y] = _tile;
			}

			PathFinder.singleton().SetupGrid(_all_grid);
		}

		public static void UpdateGrid()
		{
			foreach(GridSlot g in s_current._list_slots)
			{
				// A slot is walkable only while it has no child objects, that is, while nothing is
				// placed in it.
				PathFinder.singleton().SetWalkable(g.position, g.transform.childCount <= 0);
			}
		}

		public static void debugResetColoringGrid()
		{
			foreach(GridSlot g in s_current._list_slots)
			{
				g.setColorDebug(new Color(1, 1, 1, 0.5f));
			}
		}

		public void debugColoringGrid(List<Vector2> path)
		{
			// colora il path quando disegnato
			foreach(Vector2 v2 in path)
			{
				GridSlot _g = SearchSlot(v2);

				_g.setColorDebug(Color.magenta);
			}
		}
		
		public static GridSlot SearchSlot(Vector2 pos)
		{
			foreach(GridSlot g in s_current._list_slots)
			{
				// A slot matches only if its position equals pos and it is walkable; a
				// non-walkable slot at that position gives null.
				if( g.position == pos && g.is_walkable)
				{
					return g;
				}
			}

			return null;
		}

		public static Vector2 GetPositionSlot(Vector2 v2)
		{
			// (-1,-1) is returned when no walkable slot matches; otherwise the slot's world x and
			// y.
			Vector2 _return_position = -Vector2.one;

			GridSlot _search = SearchSlot(v2);

			if(_search == null)
			{
				return _return_position;
			}

			return new Vector2(_search.transform.position.x,
							   _search.transform.position.y);
		}
	}
}
