// Stand-in for Unity: Animator. There are no controller assets: the current state is the one last played or
// triggered, there are no transitions, and animation events are the host's or a test's call.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        string m_State;

        public void Play(string stateName) { m_State = stateName; }
        public void SetTrigger(string name) { m_State = name; }
        public void SetBool(string name, bool value) { }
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
