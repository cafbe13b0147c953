/*
 * Draws each link between two slots as a chain of UI quads under its own parent object, built from
 * a grid path of sub-cell coordinates. Awake prepares six materials: straight ones for horizontal
 * and vertical runs and four radial ones for corners. Update feeds the shared _Pos shader value
 * every frame. DrawPath walks the path, stretching one straight quad per run and inserting a
 * corner quad at each turn, and marks some visited cells unwalkable in the path finder so later
 * searches route around the line. Delete and Reset remove drawn lines; Delete also drops the
 * matching LinkManager entries and has it redraw the rest.
 */
using System;
using System.Collections.Generic;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace Game {
  public class LinesBuilder : MonoBehaviour {
    /// <summary>
    /// Set by the first instance to wake; later instances leave it unchanged.
    /// </summary>
    public static LinesBuilder instance;
    private static float LINE_THICKNESS = 0.15f;
    public GameObject linesContainer;
    public GameObject templateQuad;
    public Color lineColor;
    public Color glowColor;
    public float Pos;
    /// <summary>
    /// One Link per drawn line, in drawing order; Reset destroys them and clears the list.
    /// </summary>
    private List<Link> lines = new List<Link>();
    private Material verticalLineMat;
    private Material horizontalLineMat;
    private Material curvedLineMat1;
    private Material curvedLineMat2;
    private Material curvedLineMat3;
    private Material curvedLineMat4;
    /// <summary>
    /// Straight steps since a cell was last marked unwalkable; MarkCell zeroes it.
    /// </summary>
    private int count;

    private void Update() => Shader.SetGlobalFloat("_Pos", this.Pos);

    /// <summary>
    /// The two line materials differ only in the VERTICAL/HORIZONTAL keyword, and the four corner
    /// materials only in their Direction vector. All of them copy the thickness and colours here,
    /// so lineColor and glowColor must be set before Awake runs; later changes do not reach these
    /// materials.
    /// </summary>
    private void Awake() {
      if (LinesBuilder.instance == null)
        LinesBuilder.instance = this;
      this.verticalLineMat = new Material(Shader.Find("MEC/Highlight_Linea"));
      this.verticalLineMat.EnableKeyword("VERTICAL");
      this.verticalLineMat.DisableKeyword("HORIZONTAL");
      this.verticalLineMat.SetFloat("_Spessore", LinesBuilder.LINE_THICKNESS);
      this.verticalLineMat.SetColor("_BaseColor", this.lineColor);
      this.verticalLineMat.SetColor("_Color", this.glowColor);
      this.horizontalLineMat = new Material(Shader.Find("MEC/Highlight_Linea"));
      this.horizontalLineMat.EnableKeyword("HORIZONTAL");
      this.horizontalLineMat.DisableKeyword("VERTICAL");
      this.horizontalLineMat.SetFloat("_Spessore", LinesBuilder.LINE_THICKNESS);
      this.horizontalLineMat.SetColor("_BaseColor", this.lineColor);
      this.horizontalLineMat.SetColor("_Color", this.glowColor);
      // DrawPath picks a corner material only from the two neighbours the corner joins, whatever
      // the travel direction: 1 joins the cells at greater y and lower x, 2 greater y and greater
      // x, 3 lower y and lower x, 4 lower y and greater x, all in grid coordinates.
      this.curvedLineMat1 = new Material(Shader.Find("MEC/Highlight_Radial"));
      this.curvedLineMat1.SetVector("Direction", new Vector4(1f, 1f, 0.0f, 0.0f));
      this.curvedLineMat1.SetFloat("_Spessore", LinesBuilder.LINE_THICKNESS);
      this.curvedLineMat1.SetColor("_BaseColor", this.lineColor);
      this.curvedLineMat1.SetColor("_Color", this.glowColor);
      this.curvedLineMat2 = new Material(Shader.Find("MEC/Highlight_Radial"));
      this.curvedLineMat2.SetVector("Direction", new Vector4(-1f, 1f, 1f, 0.0f));
      this.curvedLineMat2.SetFloat("_Spessore", LinesBuilder.LINE_THICKNESS);
      this.curvedLineMat2.SetColor("_BaseColor", this.lineColor);
      this.curvedLineMat2.SetColor("_Color", this.glowColor);
      this.curvedLineMat3 = new Material(Shader.Find("MEC/Highlight_Radial"));
      this.curvedLineMat3.SetVector("Direction", new Vector4(1f, -1f, 0.0f, 1f));
      this.curvedLineMat3.SetFloat("_Spessore", LinesBuilder.LINE_THICKNESS);
      this.curvedLineMat3.SetColor("_BaseColor", this.lineColor);
      this.curvedLineMat3.SetColor("_Color", this.glowColor);
      this.curvedLineMat4 = new Material(Shader.Find("MEC/Highlight_Radial"));
      this.curvedLineMat4.SetVector("Direction", new Vector4(-1f, -1f, 1f, 1f));
      this.curvedLineMat4.SetFloat("_Spessore", LinesBuilder.LINE_THICKNESS);
      this.curvedLineMat4.SetColor("_BaseColor", this.lineColor);
      this.curvedLineMat4.SetColor("_Color", this.glowColor);
    }

    /// <summary>
    /// Creates a quad from templateQuad under parent at local position p, with zero length and unit
    /// scale; callers set the material, direction and length afterwards.
    /// </summary>
    private GameObject GenerateQuad(Vector3 p, Transform parent) {
      GameObject quad = UnityEngine.Object.Instantiate<GameObject>(this.templateQuad, parent);
      quad.GetComponent<CustomRawImage>().SetLength(0, 0);
      quad.transform.localPosition = p;
      quad.transform.localScale = Vector3.one;
      return quad;
    }

    /// <summary>
    /// Blocks the cell in the path finder and restarts the straight-step count, so the next mark
    /// comes at least three straight steps later.
    /// </summary>
    private void MarkCell(Vector2 p) {
      PathFinder.singleton().SetWalkable(p, false);
      this.count = 0;
    }

    /// <summary>
    /// Needs at least two points, each differing from the previous one on one axis only. The Link
    /// holding IN and OUT is added to lines before any quad exists.
    /// </summary>
    public void DrawPath(List<Vector2> path, LinkSlot IN, LinkSlot OUT) {
      int lengthIndex = 1;
      GameObject lineParent = new GameObject("lineaParent");
      lineParent.transform.SetParent(this.linesContainer.transform);
      lineParent.transform.localPosition = Vector3.zero;
      lineParent.transform.localScale = Vector3.one;
      Link link = lineParent.AddComponent<Link>();
      link.IN = IN;
      link.OUT = OUT;
      this.lines.Add(link);
      int axis = 0;
      this.count = 0;
      Vector2 p;
      // Grid to local: one sub-cell is cell_size / SUB_GRID_SIZE, x counts from the left edge and
      // y from the top, hence the sign flip. With cell_size 100, SUB_GRID_SIZE 4, sizeX 400 and
      // sizeY 200, point (3, 2) maps to (75 - 200, -50 + 100) = (-125, 50).
      p.x = BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE * path[0].x - BlockGrid.instance.sizeX * 0.5f;
      p.y = BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE * path[0].y * -1f + BlockGrid.instance.sizeY * 0.5f;
      GameObject quad = this.GenerateQuad(p, lineParent.transform);
      Debug.Log("POSIZIONE QUAD ---> " + quad.transform.localPosition);
      CustomRawImage image = quad.GetComponent<CustomRawImage>();
      image.SetLength(0, 1);
      image.angolo = false;
      // axis is that of the current run: 0 horizontal, 1 vertical. Same x means the first step
      // is vertical.
      if (path[0].x == path[1].x) {
        axis = 1;
        image.material = this.verticalLineMat;
        // Direction codes: 0 toward greater x, 1 toward lower or equal x, 2 toward greater y, 3
        // toward lower or equal y.
        image.direction = path[0].y >= path[1].y ? 3 : 2;
      }
      else {
        image.material = this.horizontalLineMat;
        image.direction = path[0].x >= path[1].x ? 1 : 0;
      }
      // The first cell is marked whatever the path length.
      this.MarkCell(path[0]);
      // lengthIndex rises by one for every step, straight or turning, so each new quad receives
      // the step count reached so far through SetLength.
      for (int i = 0; i < path.Count - 1; ++i) {
        bool turns = false;
        // A change on the other axis means the path turns at i. A turn is never the first
        // step, so i - 1 is valid here.
        if (path[i + 1][(axis + 1) % 2] != path[i][(axis + 1) % 2])
          turns = true;
        if (turns) {
          Vector2 sizeDelta = quad.GetComponent<RectTransform>().sizeDelta;
          // Shortens the run by one sub-cell, because the turning cell gets its own corner quad.
          sizeDelta[axis] -= BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE;
          if (sizeDelta[axis] > 1f) {
            quad.GetComponent<RectTransform>().sizeDelta = sizeDelta;
            // For a run toward lower coordinates, reverses one of the position shifts made while
            // growing it, matching the sub-cell just removed.
            if (Mathf.Sign(path[i][axis] - path[i - 1][axis]) == -1f) {
              Vector2 localPosition = quad.transform.localPosition;
              localPosition[axis] += BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE * (axis == 0 ? 1f : -1f);
              quad.transform.localPosition = localPosition;
            }
            image.Decrement();
            p.x = BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE * path[i].x - BlockGrid.instance.sizeX * 0.5f;
            p.y = BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE * path[i].y * -1f + BlockGrid.instance.sizeY * 0.5f;
            // The new corner quad sits at the turning cell and keeps the current step count.
            quad = this.GenerateQuad(p, lineParent.transform);
            image = quad.GetComponent<CustomRawImage>();
            image.SetLength(lengthIndex - 1, lengthIndex);
            image.angolo = true;
            image.direction = (axis + 1) % 2;
            this.MarkCell(path[i]);
            // For example, arriving from greater y and leaving toward greater x selects
            // curvedLineMat2.
            if (axis == 1) {
              if (path[i - 1].y > path[i].y) {
                if (path[i + 1].x > path[i].x)
                  image.material = this.curvedLineMat2;
                else
                  image.material = this.curvedLineMat1;
              }
              else if (path[i + 1].x > path[i].x)
                image.material = this.curvedLineMat4;
              else
                image.material = this.curvedLineMat3;
            }
            else if (path[i - 1].x > path[i].x) {
              if (path[i + 1].y > path[i].y)
                image.material = this.curvedLineMat2;
              else
                image.material = this.curvedLineMat4;
            }
            else if (path[i + 1].y > path[i].y)
              image.material = this.curvedLineMat1;
            else
              image.material = this.curvedLineMat3;
          }
          else {
            // When shortening would leave a length of 1 or less, the current quad keeps its size
            // and becomes the corner itself: no new quad and no Decrement.
            this.MarkCell(path[i]);
            image.angolo = true;
            image.direction = (axis + 1) % 2;
            if (axis == 1) {
              if (path[i - 1].y > path[i].y) {
                if (path[i + 1].x > path[i].x)
                  quad.GetComponent<RawImage>().material = this.curvedLineMat2;
                else
                  quad.GetComponent<RawImage>().material = this.curvedLineMat1;
              }
              else if (path[i + 1].x > path[i].x)
                quad.GetComponent<RawImage>().material = this.curvedLineMat4;
              else
                quad.GetComponent<RawImage>().material = this.curvedLineMat3;
            }
            else if (path[i - 1].x > path[i].x) {
              if (path[i + 1].y > path[i].y)
                quad.GetComponent<RawImage>().material = this.curvedLineMat2;
              else
                quad.GetComponent<RawImage>().material = this.curvedLineMat4;
            }
            else if (path[i + 1].y > path[i].y)
              quad.GetComponent<RawImage>().material = this.curvedLineMat1;
            else
              quad.GetComponent<RawImage>().material = this.curvedLineMat3;
          }
          // After the turn, the next run starts as a fresh straight quad at path[i + 1] on the
          // other axis.
          axis = (axis + 1) % 2;
          if (i < path.Count - 1) {
            p.x = BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE * path[i + 1].x - BlockGrid.instance.sizeX * 0.5f;
            p.y = BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE * path[i + 1].y * -1f + BlockGrid.instance.sizeY * 0.5f;
            quad = this.GenerateQuad(p, lineParent.transform);
            image = quad.GetComponent<CustomRawImage>();
            if (axis == 0)
              image.material = this.horizontalLineMat;
            else
              image.material = this.verticalLineMat;
            image.angolo = false;
            if (axis == 0)
              image.direction = path[i].x >= path[i + 1].x ? 1 : 0;
            else
              image.direction = path[i].y >= path[i + 1].y ? 3 : 2;
            // The turning step is counted here, because the corner reused the previous value.
            ++lengthIndex;
            image.SetLength(lengthIndex - 1, lengthIndex);
          }
        }
        else {
          RectTransform quadRect = quad.GetComponent<RectTransform>();
          Vector2 sizeDelta = quadRect.sizeDelta;
          // A straight step lengthens the current quad by one sub-cell.
          sizeDelta[axis] += BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE;
          quadRect.sizeDelta = sizeDelta;
          ++this.count;
          // Counting from a marked cell, every third straight step marks path[i]. Starting from
          // path[0], the steps at i = 0, 1, 2 mark path[2], and i = 5 then marks path[5].
          if (this.count >= 3)
            this.MarkCell(path[i]);
          // Moving toward lower coordinates also shifts the quad by one sub-cell: left on x, or up
          // (local y grows) when grid y falls, since grid y is flipped.
          if (Mathf.Sign(path[i + 1][axis] - path[i][axis]) == -1f) {
            Vector2 localPosition = quad.transform.localPosition;
            localPosition[axis] -= BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE * (axis == 0 ? 1f : -1f);
            quad.transform.localPosition = localPosition;
          }
          ++lengthIndex;
          image.Increment();
        }
      }
    }

    /// <summary>
    /// Removes entries where link.IN is the key or the value, because activeLinks stores slots in
    /// click order. Removal happens after the loop because the dictionary cannot change while it is
    /// enumerated.
    /// </summary>
    public void Delete(Link link) {
      List<LinkSlot> linkSlotList = new List<LinkSlot>();
      foreach (LinkSlot key in LinkManager.activeLinks.Keys) {
        if (key == link.IN)
          linkSlotList.Add(key);
        if (LinkManager.activeLinks[key] == link.IN)
          linkSlotList.Add(key);
      }
      foreach (LinkSlot key in linkSlotList)
        LinkManager.activeLinks.Remove(key);
      link.IN.Linked(false);
      link.OUT.Linked(false);
      UnityEngine.Object.Destroy(link.gameObject);
      this.lines.Remove(link);
      // The grid is updated first, then LinkManager redraws every remaining link, so all their
      // paths are searched again on the updated grid.
      BlockGrid.instance.UpdateGrid();
      LinkManager.RecreateLinks();
      if (PlayerRobot.last_active_status_game != STATUS_GAME.EDIT)
        return;
      GUI_Crea.dirtyProcedure = true;
    }

    /// <summary>
    /// Destroys only the drawn objects; activeLinks and the path finder's walkable cells stay as
    /// they are.
    /// </summary>
    public void Reset() {
      foreach (Link line in this.lines)
        UnityEngine.Object.Destroy(line.gameObject);
      this.lines.Clear();
    }
  }
}
