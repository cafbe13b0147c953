/*
 * Builds links between slots from two clicks. The first click records the start slot, its point
 * and its mask. The second checks the pair, searches a path from the IN slot to the OUT slot and
 * has LinesBuilder draw it. All state is static: activeLinks maps each first-clicked slot to the
 * second, and the flags carry the pending click between calls.
 */
using System.Collections.Generic;
using Tutorial;
using UnityEngine;

namespace Game {
  public class LinkManager {
    public static Dictionary<LinkSlot, LinkSlot> activeLinks = new Dictionary<LinkSlot, LinkSlot>();
    private static uint currentLinkMask = 0;
    private static bool isLinking = false;
    private static Vector2 startPoint = new Vector2();
    private static LinkSlot startSlot;
    private static bool recreating = false;

    /// <summary>
    /// Each call toggles: with no link pending it highlights slot and starts a link; otherwise it
    /// clears the start slot's highlight and tries to finish at slot.
    /// </summary>
    public static void SetLink(Vector2 pos, uint mask, uint blockType, LinkSlot slot) {
      if (LinkManager.isLinking) {
        LinkManager.startSlot.SetActive(false);
        LinkManager.EndLink(pos, blockType, slot);
      }
      else {
        slot.SetActive(true);
        LinkManager.StartLink(pos, mask, slot);
      }
    }

    public static void Discard() {
      if (LinkManager.isLinking) {
        LinkManager.startSlot.SetActive(false);
        LinkManager.startSlot = null;
      }
      LinkManager.isLinking = false;
    }

    /// <summary>
    /// Redraws every stored link by replaying both clicks, after dropping a link in progress. With
    /// recreating set, EndLink skips the duplicate check and does not add the link again.
    /// </summary>
    public static void RecreateLinks() {
      LinkManager.Discard();
      LinesBuilder.instance.Reset();
      LinkManager.recreating = true;
      foreach (LinkSlot key in LinkManager.activeLinks.Keys) {
        key.ClickCallback(null);
        LinkManager.activeLinks[key].ClickCallback(null);
      }
      LinkManager.recreating = false;
    }

    private static void StartLink(Vector2 start, uint mask, LinkSlot slot) {
      LinkManager.currentLinkMask = mask;
      LinkManager.startPoint = start;
      LinkManager.startSlot = slot;
      LinkManager.isLinking = true;
    }

    /// <summary>
    /// Frees the slot's cell and one horizontal neighbour: x - 1 for IN, x + 1 for OUT, so (4, 2)
    /// as IN frees (4, 2) and (3, 2).
    /// </summary>
    private static void ResetWalkableLimit(Vector2 p, LinkType type) {
      PathFinder.singleton().SetWalkable(p, true);
      if (type == LinkType.IN)
        --p.x;
      if (type == LinkType.OUT)
        ++p.x;
      PathFinder.singleton().SetWalkable(p, true);
    }

    private static void EndLink(Vector2 end, uint blockType, LinkSlot slot) {
      if (!LinkManager.isLinking)
        return;
      // Cleared before any check, so a rejected second click still ends the attempt.
      LinkManager.isLinking = false;
      if (slot.linkType == LinkType.OUT && LinkManager.startSlot.linkType == LinkType.OUT || slot.linkType == LinkType.IN && LinkManager.startSlot.linkType == LinkType.IN || !LinkManager.recreating && BlockProgramTutorial.isActive && !TutorialRuntime.Execute("LinkCreating", LinkManager.startSlot, slot))
        return;
      // Every bit of the second block's type must be present in the start mask: mask 0b0110
      // accepts type 0b0100 but not 0b0101.
      if ((LinkManager.currentLinkMask & blockType) != blockType) {
        Debug.Log("NON COMPATIBILI");
      }
      else {
        // A slot that already has a link, clicked first or second, is refused.
        if (!LinkManager.recreating && (LinkManager.activeLinks.ContainsKey(LinkManager.startSlot) || LinkManager.activeLinks.ContainsValue(LinkManager.startSlot) || LinkManager.activeLinks.ContainsKey(slot) || LinkManager.activeLinks.ContainsValue(slot)))
          return;
        LinkManager.ResetWalkableLimit(LinkManager.startPoint, LinkManager.startSlot.linkType);
        LinkManager.ResetWalkableLimit(end, slot.linkType);
        if (!LinkManager.recreating) {
          LinkManager.activeLinks.Add(LinkManager.startSlot, slot);
          // Both ends share one order number, then the global counter advances.
          LinkManager.startSlot.orderIdentifier = BlockGrid.globalIndex;
          slot.orderIdentifier = BlockGrid.globalIndex++;
        }
        LinkSlot OUT;
        LinkSlot IN;
        // The search always runs from the IN slot's point to the OUT slot's point, whichever was
        // clicked first.
        if (slot.linkType == LinkType.OUT) {
          OUT = slot;
          IN = LinkManager.startSlot;
          PathFinder.singleton().SearchPath(LinkManager.startPoint, end);
        }
        else {
          OUT = LinkManager.startSlot;
          IN = slot;
          PathFinder.singleton().SearchPath(end, LinkManager.startPoint);
        }
        List<Vector2> path = PathFinder.singleton().DrawPath();
        // A single-point path draws nothing, skips LinkCreated and leaves both slots unlinked.
        if (path.Count == 1)
          return;
        LinesBuilder.instance.DrawPath(path, IN, OUT);
        OUT.parentBlock.LinkCreated(IN, OUT);
        IN.Linked(true);
        OUT.Linked(true);
        if (PlayerRobot.last_active_status_game != STATUS_GAME.EDIT)
          return;
        GUI_Crea.dirtyProcedure = true;
      }
    }
  }
}
