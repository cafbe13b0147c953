/*
 * Each frame, pressing the A key puts the block assigned to _actual_gb into CONFIG, which starts
 * its configuration.
 */
using UnityEngine;

namespace Game
{
    public class GraphicBlockManager : MonoBehaviour
    {
        public GraphicBlock _actual_gb;

        public GameObject _test;
        public GameObject _test_content;

        void Start()
        {            
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.A)) {
                _actual_gb.SetState(StateGraphicBlock.CONFIG);
            }
        }
    }
}
