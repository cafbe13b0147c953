using UnityEngine;

namespace Game
{
    /// <summary>
    /// Toggles the sound selector's animator: from the "closed_selected" state it fires "open", and
    /// from any other state it fires "close".
    /// </summary>
    public class GUI_select_sound : MonoBehaviour
    {
		private Animator anim_slected;

		private void Start()
        {
		}

		public void OpenSelector()
        {
			// The Animator is fetched on first use and cached.
			if( anim_slected == null )
				anim_slected = transform.GetComponent<Animator>();

			if( anim_slected.GetCurrentAnimatorStateInfo( 0 ).IsName( "closed_selected" ) == true )
			{
				anim_slected.SetTrigger( "open" );
			}
            else
            {
				anim_slected.SetTrigger( "close" );
			}
		}

		private void Update()
        {
            
        }
    }
}
