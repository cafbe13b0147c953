/*
 * Lets UI image types hand out the material that their masking step produces.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game {
    public interface IMaskedImages {
      Material GetModifiedMaterialByMask();
    }

}
