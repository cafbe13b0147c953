/*
 * Runs a grid-based A* search over PathTile cells with four-way moves, shared through one static
 * instance. Callers set up the grid, mark cells as walkable, near-block or limit, call SearchPath,
 * and then call DrawPath. DrawPath walks back from the end tile through cells the search costed,
 * following non-increasing cost, and returns the tiles from end to start. Both methods open start
 * and end tiles flagged as limits for the duration of the call and close them again before
 * returning. Grid width and height are static, so all instances share them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Game {
  public class PathFinder {
    private Vector2 _start_tile          ,
                    _end_tile            ,
                    _current_tile        ;

    public  PathTile[,] _grid;
    private static PathFinder s_path = new PathFinder();
    private List<Vector2> _closed_list = new List<Vector2>();
    private List<Vector2> _open_list   = new List<Vector2>();
    /// <summary>
    /// Static, so every SetupGrid call replaces the dimensions used by all searches.
    /// </summary>
    public static int grid_width;
    public static int grid_height;

    public PathFinder() {

    }

    public static PathFinder singleton() {
      return s_path;
    }

    public List<Vector2> closed_list {
      get { return _closed_list; }
    }

    public List<Vector2> open_list {
      get { return _open_list; }
    }

    public void SetupGrid(PathTile[,] grid) {
      this._grid    = grid;
      grid_width    = grid.GetLength(0);
      grid_height   = grid.GetLength(1);
    }

    /// <summary>
    /// Allocates only when no grid exists yet, and creates no PathTile cells; the size is dimension
    /// times subdivision on each axis, so 4×3 with sub (2,2) gives 8×6.
    /// </summary>
    public void SetupGrid(DynamicGrid dg, Vector2 sub) {
      if (_grid == null) {
        grid_width = (int)dg._grid_dimension.x * (int)sub.x;
        grid_height = (int)dg._grid_dimension.y * (int)sub.y;
        this._grid = new PathTile[grid_width, grid_height];
      }
    }

    public bool SearchPath(Vector2 start, Vector2 end) {
      this._start_tile    = start;
      this._end_tile      = end;

      // Clears costs left by any earlier search; walkable flags are kept.
      for (int x = 0; x < grid_width; x++) {
        for (int y = 0; y < grid_height; y++) {
          _grid[x, y].Reset();
        }
      }

      // This has to come before the walkable checks below, so that limit tiles used as start or
      // end count as open.
      SetLimitWalkable();

      bool path_found = false;

      if (!_grid[(int)_start_tile.x, (int)_start_tile.y]._walkable) {
        Debug.Log("The Start tile is not walkable");
        ResetLimitWalkable();
        return path_found;
      }
      if (!_grid[(int)_end_tile.x, (int)_end_tile.y]._walkable) {
        Debug.Log("The End tile is not walkable");
        ResetLimitWalkable();
        return path_found;
      }

      _open_list.Clear();
      _closed_list.Clear();
      _open_list.Add(_start_tile);
      _current_tile = new Vector2(-1, -1);

      int index = 0;
      // The search gives up after 5000 expansions and returns false even if tiles remain open.
      while (_open_list.Count > 0 && index < 5000) {
        index++;
        // The goal is tested when the end tile is taken from the open list, not when it is first
        // added.
        _current_tile = GetTileWithLowestTotal(_open_list);

        if (_current_tile.x == _end_tile.x && _current_tile.y == _end_tile.y) {
          path_found = true;
          break;
        }

        _open_list.Remove(_current_tile);
        _closed_list.Add(_current_tile);
        List<Vector2> adjacent_tiles = GetAdjacentTiles(_current_tile);

        foreach (Vector2 tile in adjacent_tiles) {
          // Costs are set only when a tile is first discovered, and no parent is stored; DrawPath
          // rebuilds the route from _g alone.
          if (!_open_list.Contains(tile) && !_closed_list.Contains(tile)) {
            _open_list.Add(tile);

            PathTile        tile_a  = _grid[(int)tile.x, (int)tile.y],
                            tile_c  = _grid[(int)_current_tile.x, (int)_current_tile.y];

            int             mod             = 1;
            int             near_tile_mod   = tile_a._hasAdjacentNearBlock ? 6 : 1;

            // _c records whether a tile was reached vertically (1) or horizontally (0). Going on
            // in the same direction costs 1, or 6 next to a block, and turning costs 8. Start has
            // _c 0 after Reset, so its first vertical step costs 8 and a horizontal one costs 1.
            if (tile.x == _current_tile.x) { // Verticale
              mod = tile_c._c == 1 ? near_tile_mod : 8;
            }
            if (tile.y == _current_tile.y) { // Orrizontale
              mod = tile_c._c == 0 ? near_tile_mod : 8;
            }

            tile_a._c        = tile.x == _current_tile.x ? 1 : 0;
            tile_a._g        = _grid[(int)_current_tile.x, (int)_current_tile.y]._g + mod;
            // The heuristic is the Manhattan distance to the end tile.
            tile_a._h        = GetTraversalCost(tile);
            tile_a._f        = tile_a._g + tile_a._h;
          }
        }
      }

      // Closes the limit tiles again, whether the search succeeded, ran dry or hit the cutoff.
      ResetLimitWalkable();

      return path_found;
    }
	 
	/// <summary>
	/// Reads the start, end and cost state of the last SearchPath, so it must follow that call. At
	/// each step it first retries the neighbour at the list position chosen last time; otherwise it
	/// takes the first neighbour that the search visited, that is not already on the path, and
	/// whose _g is positive and not above the current tile's.
	/// </summary>
	public List<Vector2> DrawPath() {
		
      SetLimitWalkable();

      bool start_reached = false;
      Vector2 current_tile = _end_tile;
      List<Vector2> closed_list = new List<Vector2>();
      closed_list.Add(current_tile);
      int index = 0;
      int last_found = 0;

      while (!start_reached) {
        List<Vector2> adj_tiles = GetAdjacentTiles(current_tile);
        index++;
        int pos = 0;
        if (last_found >= 0 && last_found < adj_tiles.Count) {  
          Vector2 lf_vector = adj_tiles[last_found];
          if (lf_vector != -Vector2.one) { 
            if (_closed_list.Contains(lf_vector) || _open_list.Contains(lf_vector)) {
              // _g > 0 excludes the start and cells that were never costed.
              if (!closed_list.Contains(lf_vector) && _grid[(int)lf_vector.x, (int)lf_vector.y]._g <= _grid[(int)current_tile.x, (int)current_tile.y]._g && _grid[(int)lf_vector.x, (int)lf_vector.y]._g > 0) {
                current_tile = lf_vector; // as set the next current tile
                closed_list.Add(lf_vector);
                continue;
              }
            }
          }
        }
        // The start check comes first, so the walk ends as soon as the start is adjacent and adds
        // it as the last entry.
        foreach (Vector2 tile in adj_tiles) {
          if (tile.x == _start_tile.x && tile.y == _start_tile.y) {
            start_reached = true;
            closed_list.Add(tile);
            break;
          }
          if (_closed_list.Contains(tile) || _open_list.Contains(tile)) {
            if (!closed_list.Contains(tile) && _grid[(int)tile.x, (int)tile.y]._g <= _grid[(int)current_tile.x, (int)current_tile.y]._g && _grid[(int)tile.x, (int)tile.y]._g > 0) {
              current_tile = tile; // as set the next current tile
              closed_list.Add(tile);
              // pos is not incremented for the chosen tile, so it equals that tile's index in
              // adj_tiles.
              last_found = pos;
              break;
            }
          }
          pos++;
        }
        // After 150 steps the walk stops and returns the partial list.
        if (index > 150) {
          start_reached = true;
          Debug.Log("Salvagente");
        }
      }

      ResetLimitWalkable();

      return closed_list;
    }

    /// <summary>
    /// Cells flagged as limits are opened here only when they are the start or end tile.
    /// </summary>
    private void SetLimitWalkable() {
      if (_grid[(int)_start_tile.x, (int)_start_tile.y]._walkableLimit) {
        _grid[(int)_start_tile.x, (int)_start_tile.y]._walkable = true;
      }
      if (_grid[(int)_end_tile.x, (int)_end_tile.y]._walkableLimit) {
        _grid[(int)_end_tile.x, (int)_end_tile.y]._walkable = true;
      }
    }

    private void ResetLimitWalkable() {
      if (_grid[(int)_start_tile.x, (int)_start_tile.y]._walkableLimit) {
        _grid[(int)_start_tile.x, (int)_start_tile.y]._walkable = false;
      }
      if (_grid[(int)_end_tile.x, (int)_end_tile.y]._walkableLimit) {
        _grid[(int)_end_tile.x, (int)_end_tile.y]._walkable = false;
      }
    }

    public void SetWalkable(Vector2 v2, bool walkable) {
      PathTile pt = GetTile(v2);
      // Positions outside the grid are ignored, because GetTile returns null for them.
      if (pt == null) return;

      pt._walkable = walkable;
      if (!walkable)
        pt._walkableLimit = false; //non più limite se reso solido
    }

    public void SetNearBlock(Vector2 v2, bool near) {
      PathTile pt = GetTile(v2);
      if (pt == null) return;

      pt._hasAdjacentNearBlock = near;
    }

    public void SetLimitWalkable(Vector2 v2, bool walkable) {
      PathTile pt = GetTile(v2);
      if (pt != null) pt._walkableLimit = walkable;
    }

    /// <summary>
    /// Opens every cell and clears near-block flags; limit flags are left as they are.
    /// </summary>
    public void SetAllWalkable() {

      foreach (PathTile pt in _grid) {
        pt._walkable                = true;
        pt._hasAdjacentNearBlock    = false;
      }
    }

    /// <summary>
    /// Opens only cells not marked as near a block; the rest keep their current state.
    /// </summary>
    public void SetAllWalkableForLink() {

      foreach (PathTile pt in _grid) {
        if (!pt._hasAdjacentNearBlock)
          pt._walkable = true;
      }
    }

    /// <summary>
    /// Returns (-1,-1) for an empty list; because the test is &lt;=, the last tile with the lowest
    /// total wins a tie.
    /// </summary>
    public Vector2 GetTileWithLowestTotal(List<Vector2> p_list) {
      Vector2 result = new Vector2(-1, -1);
      int total = Int32.MaxValue;

      foreach (Vector2 v2 in p_list) {
        if (_grid[(int)v2.x, (int)v2.y]._f <= total) {
          total = _grid[(int)v2.x, (int)v2.y]._f;
          result = new Vector2((int)v2.x, (int)v2.y);
        }
      }

      return result;
    }

    public PathTile GetTile(Vector2 v2) {
      PathTile result = null;
      if (v2.x >= 0 && v2.x < grid_width && v2.y >= 0 && v2.y < grid_height) {
        result = _grid[(int)v2.x, (int)v2.y];
      }
      return result;
    }

    /// <summary>
    /// Neighbours are listed up, down, right, left; only the coordinate that changes is
    /// bounds-checked, so currentTile must lie inside the grid.
    /// </summary>
    public List<Vector2> GetAdjacentTiles(Vector2 currentTile) {
      List<Vector2> result = new List<Vector2>();

      Vector2 temp = new Vector2(currentTile.x, currentTile.y + 1);
      if (temp.y < grid_height && _grid[(int)temp.x, (int)temp.y]._walkable) {
        result.Add(temp);
      }

      temp = new Vector2(currentTile.x, currentTile.y - 1);
      if (temp.y >= 0 && _grid[(int)temp.x, (int)temp.y]._walkable)
        result.Add(temp);

      temp = new Vector2(currentTile.x + 1, currentTile.y);
      if (temp.x < grid_width && _grid[(int)temp.x, (int)temp.y]._walkable)
        result.Add(temp);

      temp = new Vector2(currentTile.x - 1, currentTile.y);
      if (temp.x >= 0 && _grid[(int)temp.x, (int)temp.y]._walkable)
        result.Add(temp);

      return result;
    }

    /// <summary>
    /// For example, tile (2,3) with end tile (5,1) gives 3 + 2 = 5.
    /// </summary>
    internal int GetTraversalCost(Vector2 location) {
      int xDistance               = (int)Mathf.Abs(_end_tile.x - location.x);
      int yDistance               = (int)Mathf.Abs(_end_tile.y - location.y);
      int remaining               = xDistance + yDistance;

      return remaining;
    }
  }

  /// <summary>
  /// One grid cell. _g is the cost from the start, _h the heuristic, _f their sum, and _c the
  /// arrival direction. _walkableLimit marks a cell that the search opens only when it is an
  /// endpoint.
  /// </summary>
  public class PathTile {
    public Vector2 _id;
    public int _g;
    public int _h;
    public int _f;
    public int _c;
    public bool _walkable;
    public bool _walkableLimit;
    public bool _hasAdjacentNearBlock;

    public PathTile(Vector2 id, bool walkable = true) {
      this._id        = id;
      this._walkable  = walkable;
    }

    /// <summary>
    /// Clears search costs only; the walkable and near-block flags survive.
    /// </summary>
    public void Reset() {
      this._g = 0;
      this._h = 0;
      this._f = 0;
      this._c = 0;
    }
  }
}
