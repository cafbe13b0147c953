// Stand-in for Unity: Animator, playing the controller the host gives it (AnimatorController): it starts in the start
// state when enabled, a trigger or a bool value leads to a state, and a state's event is sent at the end of its clip.
// With no controller the current state is the one last played or triggered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        string m_State;
        AnimatorController m_Controller;
        [NonSerialized] bool m_Live;
        [NonSerialized] string m_Event; // the current state's event method, until it is sent
        [NonSerialized] double m_Due;
        [NonSerialized] int m_Frame;

        // Not a Unity API: the controller asset, set by the host; an enabled Animator given one starts over.
        public AnimatorController controller
        {
            get { return m_Controller; }
            set { m_Controller = value; if (m_Live && value != null) Enter(value.start); }
        }

        public void Play(string stateName) { Enter(stateName); }
        public void SetTrigger(string name) { Enter(m_Controller != null && m_Controller.to.TryGetValue(name, out string to) ? to : name); }
        public void SetBool(string name, bool value) { if (m_Controller != null && m_Controller.to.TryGetValue(name + "=" + value, out string to)) Enter(to); }
        public bool IsInTransition(int layerIndex) { return false; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(m_State); }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(null); }

        void Enter(string state)
        {
            m_State = state;
            m_Event = null;
            if (m_Controller == null || !m_Controller.events.TryGetValue(state, out KeyValuePair<string, float> e)) return;
            m_Event = e.Key;
            m_Due = Time._time + e.Value;
            m_Frame = Host.frameCount;
        }

        // Enabled on an active object: it starts over in the controller's start state.
        internal void Refresh(bool live)
        {
            if (live && !m_Live && m_Controller != null) Enter(m_Controller.start);
            m_Live = live;
        }

        // Each frame: the state's event falls due from the next frame on, once its clip's length of game time has passed.
        internal void Tick()
        {
            if (!m_Live || m_Event == null || m_Frame == Host.frameCount || Time._time < m_Due) return;
            string method = m_Event;
            m_Event = null;
            Host.Send(gameObject, method, null);
        }
    }

    // Not a Unity API: the controller asset the host gives an Animator: its start state, the state a trigger or a bool
    // value leads to (from any state), and the method an event at the end of a state's clip sends.
    public class AnimatorController
    {
        internal readonly string start;
        internal readonly Dictionary<string, string> to = new Dictionary<string, string>();
        internal readonly Dictionary<string, KeyValuePair<string, float>> events = new Dictionary<string, KeyValuePair<string, float>>();

        public AnimatorController(string start) { this.start = start; }
        public AnimatorController Trigger(string trigger, string to) { this.to[trigger] = to; return this; }
        public AnimatorController Bool(string parameter, bool value, string to) { this.to[parameter + "=" + value] = to; return this; }
        // length: s of game time, 0 for the next frame
        public AnimatorController Event(string state, string method, float length = 0f) { events[state] = new KeyValuePair<string, float>(method, length); return this; }
    }

    public struct AnimatorStateInfo
    {
        readonly string m_Name;
        internal AnimatorStateInfo(string name) { m_Name = name; }
        // A state is named alone or with its layer, as "Base Layer.open".
        public bool IsName(string name) { return m_Name != null && (name == m_Name || name == "Base Layer." + m_Name); }
    }
}
