using UnityEngine;
using UnityEngine.UI;

namespace Game {
    /// <summary>
    /// RawImage subclass that exposes its mask-adjusted material by running its own material
    /// through GetModifiedMaterial.
    /// </summary>
    public class MaskedRawImage : RawImage, IMaskedImages {

      public MaskedRawImage() {

      }

      public override Material GetModifiedMaterial(Material baseMaterial) {
        return base.GetModifiedMaterial(baseMaterial);
      }

      public Material GetModifiedMaterialByMask() {
        return GetModifiedMaterial(this.material);
      }
    }

}
