/*
 * Carries one public unsigned mask, which the constructor sets.
 */
namespace Game {
  public struct Slot {
    public uint compatibilityMask;

    public Slot(uint CompatibilityMask) => this.compatibilityMask = CompatibilityMask;
  }
}
