/*
 * Holds the settings of an accordion group: whether items open instantly or with a tween, and how
 * long that tween lasts. The required components provide vertical stacking, size fitting and a
 * toggle group on the same object.
 */
namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Extensions/Accordion/Accordion Group"), RequireComponent(typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(ToggleGroup))]
    public class Accordion : MonoBehaviour
    {
        #region Properties 
        [SerializeField] Transition                           m_Transition;
        /// <summary>
        /// Duration of the tween, in seconds by default.
        /// </summary>
        [SerializeField] float                                m_TransitionDuration = 0.3f;

        public Transition                                     transition {
          get { return m_Transition; }
          set { m_Transition = value; }
        }

        public float                                          transitionDuration {
          get { return m_TransitionDuration; }
          set { m_TransitionDuration = value; }
        }
        
        public enum Transition
        {
            Instant,
            Tween,
        }
        #endregion
    }
}
