/*
 * Plain data record for one sound entry, defaulting to inactive, id -1 and empty names.
 */
using UnityEngine;

namespace Game {
    public class SoundSource
    {
        public bool Active = false;
        public int id = -1;
        public string name = string.Empty;
        public string short_name = string.Empty;
        public string file_name = string.Empty;
    }
}
