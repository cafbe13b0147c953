// Stand-in for Unity: Animator. There are no controller assets: the current state is the one last played or
// triggered, there are no transitions, and animation events are the host's or a test's call.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        string m_State;
        List<string> m_TrueBools = new List<string>();

        public void Play(string stateName) { m_State = stateName; }
        public void SetTrigger(string name) { m_State = name; }
        public void SetBool(string name, bool value) { m_TrueBools.Remove(name); if (value) m_TrueBools.Add(name); }
        public bool GetBool(string name) { return m_TrueBools.Contains(name); }
        public bool IsInTransition(int layerIndex) { return false; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(m_State); }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(null); }
    }

    public struct AnimatorStateInfo
    {
        readonly string m_Name;
        internal AnimatorStateInfo(string name) { m_Name = name; }
        // A state is named alone or with its layer, as "Base Layer.open".
        public bool IsName(string name) { return m_Name != null && (name == m_Name || name == "Base Layer." + m_Name); }
    }
}
