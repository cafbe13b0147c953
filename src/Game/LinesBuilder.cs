using System;
using System.Collections.Generic;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace Game {
  /// <summary>
  /// Draws connections as child quads of one parent object per link and keeps every Link it made so
  /// Reset can destroy them all in one pass.
  /// </summary>
  public class LinesBuilder : MonoBehaviour {
    public static LinesBuilder instance;
    private static float LINE_THICKNESS = 0.15f;
    public GameObject linesContainer;
    public GameObject templateQuad;
    public Color lineColor;
    public Color glowColor;
    public float Pos;
    private List<Link> lines = new List<Link>();
    private Material verticalLineMat;
    private Material horizontalLineMat;
    private Material curvedLineMat1;
    private Material curvedLineMat2;
    private Material curvedLineMat3;
    private Material curvedLineMat4;
    private int count;

    /// <summary>
    /// Pushes Pos to every material using the highlight shaders each frame, so one value drives the
    /// glow on all lines together.
    /// </summary>
    private void Update() => Shader.SetGlobalFloat("_Pos", this.Pos);

    private void Awake() {
      // Only the first instance becomes the shared one; a later copy still builds its own
      // materials but nothing reaches it through instance.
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
      // The four radial materials differ only in Direction, one per corner orientation; DrawPath
      // picks among them by the turn's incoming and outgoing directions.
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

    private GameObject GenerateQuad(Vector3 p, Transform parent) {
      GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.templateQuad, parent);
      // Starts each quad with zero length so the caller sets its range before it is shown.
      gameObject.GetComponent<CustomRawImage>().SetLength(0, 0);
      gameObject.transform.localPosition = p;
      gameObject.transform.localScale = Vector3.one;
      return gameObject;
    }

    private void MarkCell(Vector2 p) {
      PathFinder.singleton().SetWalkable(p, false);
      // Resets the straight-run counter, so a run must pass three more sub-cells before its middle
      // cells are blocked again.
      this.count = 0;
    }

    /// <summary>
    /// Builds one quad per straight run and one per corner from a path of sub-grid cells. Needs at
    /// least two points, since the first direction comes from path[0] and path[1]. Blocks cells it
    /// passes so later routes avoid them.
    /// </summary>
    public void DrawPath(List<Vector2> path, LinkSlot IN, LinkSlot OUT) {
      int something = 1;
      GameObject gameObject1 = new GameObject("lineaParent");
      gameObject1.transform.SetParent(this.linesContainer.transform);
      gameObject1.transform.localPosition = Vector3.zero;
      gameObject1.transform.localScale = Vector3.one;
      Link link = gameObject1.AddComponent<Link>();
      link.IN = IN;
      link.OUT = OUT;
      this.lines.Add(link);
      int num2 = 0;
      this.count = 0;
      Vector2 p;
      // Sub-cell to local position: with cell_size 100 and sizeX 1000, x = 3 maps to 100/5*3 - 500
      // = -440. Y is flipped because grid rows grow downward.
      p.x = BlockGrid.instance.cell_size / 5 * path[0].x - BlockGrid.instance.sizeX * 0.5f;
      p.y = BlockGrid.instance.cell_size / 5 * path[0].y * -1f + BlockGrid.instance.sizeY * 0.5f;
      GameObject gameObject2 = this.GenerateQuad((Vector3) p, gameObject1.transform);
      Debug.Log((object) ("POSIZIONE QUAD ---> " + (object) gameObject2.transform.localPosition));
      CustomRawImage component1 = gameObject2.GetComponent<CustomRawImage>();
      component1.SetLength(0, 1);
      component1.angolo = false;
      // num2 is the axis of the current run: 0 horizontal, 1 vertical. Same x means the first step
      // is vertical.
      if (path[0].x == path[1].x) {
        num2 = 1;
        ((Graphic) component1).material = this.verticalLineMat;
        // Direction codes: 0 right, 1 left, 2 and 3 are the two vertical senses, chosen by whether
        // y grows along the path.
        component1.direction = (double) path[0].y >= (double) path[1].y ? 3 : 2;
      }
      else {
        ((Graphic) component1).material = this.horizontalLineMat;
        component1.direction = (double) path[0].x >= (double) path[1].x ? 1 : 0;
      }
      this.MarkCell(path[0]);
      for (int index1 = 0; index1 < path.Count - 1; ++index1) {
        bool flag1 = false;
        // A change on the other axis means the path turns at index1. A turn is never the first
        // step, so index1 - 1 is valid here.
        if ((double) path[index1 + 1][(num2 + 1) % 2] != (double) path[index1][(num2 + 1) % 2])
          flag1 = true;
        if (flag1) {
          Vector2 sizeDelta = gameObject2.GetComponent<RectTransform>().sizeDelta;
          // Shortens the current run by one sub-cell to make room for the corner quad.
          sizeDelta[num2] -= BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE;
          // Only a run still longer than one unit after shrinking keeps its own quad; otherwise
          // the existing quad is reused as the corner.
          if ((double) sizeDelta[num2] > 1.0) {
            gameObject2.GetComponent<RectTransform>().sizeDelta = sizeDelta;
            // A run heading in the negative direction was grown from the far end, so its position
            // shifts back by the removed sub-cell.
            if ((double) Mathf.Sign(path[index1][num2] - path[index1 - 1][num2]) == -1.0) {
              Vector2 localPosition = (Vector2) gameObject2.transform.localPosition;
              localPosition[num2] += BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE * (num2 == 0 ? 1f : -1f);
              gameObject2.transform.localPosition = (Vector3) localPosition;
            }
            component1.Decrement();
            p.x = BlockGrid.instance.cell_size / 5 * path[index1].x - BlockGrid.instance.sizeX * 0.5f;
            p.y = BlockGrid.instance.cell_size / 5 * path[index1].y * -1f + BlockGrid.instance.sizeY * 0.5f;
            gameObject2 = this.GenerateQuad((Vector3) p, gameObject1.transform);
            component1 = gameObject2.GetComponent<CustomRawImage>();
            // Each new quad takes the next length index so the segments chain in path order.
            component1.SetLength(something - 1, something);
            component1.angolo = true;
            component1.direction = (num2 + 1) % 2;
            this.MarkCell(path[index1]);
            if (num2 == 1) {
              // The corner material depends on where the path came from and where it goes next;
              // the same four cases are repeated below for the reused quad.
              if ((double) path[index1 - 1].y > (double) path[index1].y) {
                if ((double) path[index1 + 1].x > (double) path[index1].x)
                  ((Graphic) component1).material = this.curvedLineMat2;
                else
                  ((Graphic) component1).material = this.curvedLineMat1;
              }
              else if ((double) path[index1 + 1].x > (double) path[index1].x)
                ((Graphic) component1).material = this.curvedLineMat4;
              else
                ((Graphic) component1).material = this.curvedLineMat3;
            }
            else if ((double) path[index1 - 1].x > (double) path[index1].x) {
              if ((double) path[index1 + 1].y > (double) path[index1].y)
                ((Graphic) component1).material = this.curvedLineMat2;
              else
                ((Graphic) component1).material = this.curvedLineMat4;
            }
            else if ((double) path[index1 + 1].y > (double) path[index1].y)
              ((Graphic) component1).material = this.curvedLineMat1;
            else
              ((Graphic) component1).material = this.curvedLineMat3;
          }
          else {
            this.MarkCell(path[index1]);
            component1.angolo = true;
            component1.direction = (num2 + 1) % 2;
            if (num2 == 1) {
              if ((double) path[index1 - 1].y > (double) path[index1].y) {
                if ((double) path[index1 + 1].x > (double) path[index1].x)
                  ((Graphic) gameObject2.GetComponent<RawImage>()).material = this.curvedLineMat2;
                else
                  ((Graphic) gameObject2.GetComponent<RawImage>()).material = this.curvedLineMat1;
              }
              else if ((double) path[index1 + 1].x > (double) path[index1].x)
                ((Graphic) gameObject2.GetComponent<RawImage>()).material = this.curvedLineMat4;
              else
                ((Graphic) gameObject2.GetComponent<RawImage>()).material = this.curvedLineMat3;
            }
            else if ((double) path[index1 - 1].x > (double) path[index1].x) {
              if ((double) path[index1 + 1].y > (double) path[index1].y)
                ((Graphic) gameObject2.GetComponent<RawImage>()).material = this.curvedLineMat2;
              else
                ((Graphic) gameObject2.GetComponent<RawImage>()).material = this.curvedLineMat4;
            }
            else if ((double) path[index1 + 1].y > (double) path[index1].y)
              ((Graphic) gameObject2.GetComponent<RawImage>()).material = this.curvedLineMat1;
            else
              ((Graphic) gameObject2.GetComponent<RawImage>()).material = this.curvedLineMat3;
          }
          // After a turn the run continues on the other axis.
          num2 = (num2 + 1) % 2;
          if (index1 < path.Count - 1) {
            p.x = BlockGrid.instance.cell_size / 5 * path[index1 + 1].x - BlockGrid.instance.sizeX * 0.5f;
            p.y = BlockGrid.instance.cell_size / 5 * path[index1 + 1].y * -1f + BlockGrid.instance.sizeY * 0.5f;
            gameObject2 = this.GenerateQuad((Vector3) p, gameObject1.transform);
            component1 = gameObject2.GetComponent<CustomRawImage>();
            if (num2 == 0)
              ((Graphic) component1).material = this.horizontalLineMat;
            else
              ((Graphic) component1).material = this.verticalLineMat;
            component1.angolo = false;
            if (num2 == 0)
              component1.direction = (double) path[index1].x >= (double) path[index1 + 1].x ? 1 : 0;
            else
              component1.direction = (double) path[index1].y >= (double) path[index1 + 1].y ? 3 : 2;
            ++something;
            component1.SetLength(something - 1, something);
          }
        }
        else {
          RectTransform component2 = gameObject2.GetComponent<RectTransform>();
          Vector2 sizeDelta = component2.sizeDelta;
          // Straight step: lengthen the current quad by one sub-cell.
          sizeDelta[num2] += BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE;
          component2.sizeDelta = sizeDelta;
          int num3;
          this.count = num3 = this.count + 1;
          // Only every third straight sub-cell is blocked, so the counter restarts after each
          // MarkCell.
          if (num3 >= 3)
            this.MarkCell(path[index1]);
          // Growing toward the negative side also moves the quad, so it still covers the cells
          // already drawn.
          if ((double) Mathf.Sign(path[index1 + 1][num2] - path[index1][num2]) == -1.0) {
            Vector2 localPosition = (Vector2) gameObject2.transform.localPosition;
            localPosition[num2] -= BlockGrid.instance.cell_size / BlockGrid.SUB_GRID_SIZE * (num2 == 0 ? 1f : -1f);
            gameObject2.transform.localPosition = (Vector3) localPosition;
          }
          ++something;
          component1.Increment();
        }
      }
    }

    /// <summary>
    /// Removes every entry whose key or value is this link's IN slot, then rebuilds all remaining
    /// lines from activeLinks. Keys are collected first because the dictionary cannot change while
    /// it is being enumerated.
    /// </summary>
    public void Delete(Link link) {
      List<LinkSlot> linkSlotList = new List<LinkSlot>();
      foreach (LinkSlot key in LinkManager.activeLinks.Keys) {
        if ((UnityEngine.Object) key == (UnityEngine.Object) link.IN)
          linkSlotList.Add(key);
        if ((UnityEngine.Object) LinkManager.activeLinks[key] == (UnityEngine.Object) link.IN)
          linkSlotList.Add(key);
      }
      foreach (LinkSlot key in linkSlotList)
        LinkManager.activeLinks.Remove(key);
      link.IN.Linked(false);
      link.OUT.Linked(false);
      UnityEngine.Object.Destroy((UnityEngine.Object) link.gameObject);
      this.lines.Remove(link);
      // The grid is refreshed before RecreateLinks so pathfinding starts from the current walkable
      // state and not the cells the deleted line blocked.
      BlockGrid.instance.UpdateGrid();
      LinkManager.RecreateLinks();
      // Outside edit mode the procedure is not flagged dirty.
      if (PlayerRobot.last_active_status_game != STATUS_GAME.EDIT)
        return;
      GUI_Crea.dirtyProcedure = true;
    }

    public void Reset() {
      foreach (Link line in this.lines)
        UnityEngine.Object.Destroy((UnityEngine.Object) line.gameObject);
      this.lines.Clear();
    }
  }
}
