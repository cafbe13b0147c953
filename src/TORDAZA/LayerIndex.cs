/*
 * Holds a Unity layer number, accepted only from 1 to 31 with other values ignored, and yields its
 * single-bit mask.
 */
using UnityEngine;

namespace TORDAZA{
[System.Serializable]
public class LayerIndex {
    [SerializeField]
    private int m_LayerIndex;
  
    public int index {
        get { return m_LayerIndex; }
    }
    public void Set(int _layerIndex) {
        if (0 < _layerIndex && _layerIndex < 32) {
            m_LayerIndex = _layerIndex;
        }
    } 
    public int mask {
        get { return (1 << m_LayerIndex); }
    }
    
}

}
