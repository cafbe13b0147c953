/*
 * Whenever something enters this object's trigger, plays the named sound, or the entering
 * collider's tag when sound is empty. At Start it forces the collider to be a trigger and the
 * rigidbody to be kinematic. It also makes this collider ignore collisions with every other
 * collider under root.
 */
using UnityEngine;

namespace TORDAZA{
[RequireComponent(typeof(Collider), typeof(Rigidbody))]
public class SoundOnTrigger: MonoBehaviour {
	public string sound = string.Empty;

  private Collider thisCollider;
  public Transform root;

	void Start () {
			thisCollider = GetComponent<Collider>();
			var rb = GetComponent<Rigidbody>();
			if (thisCollider != null) {
			thisCollider.isTrigger = true;
				
				SetCollisions();
			}
			if (rb)
			{
				rb.isKinematic = true;
			}

			string errorMessage = string.Empty;
			if (!thisCollider)
			{
				errorMessage = "Please attach a collider marked as a trigger to this gameobject, this footstep trigger will not work";
			}
			else if (!rb)
			{
				errorMessage = "Please attach a rigidbody to this gameobject, this footstep trigger will not work";
			}

			if (errorMessage != string.Empty)
			{
				Debug.LogError(errorMessage);
				enabled = false;
				return;
			}
	}
  
	void OnEnable() {
		SetCollisions();
	}

	void OnTriggerEnter(Collider other) {
		Sounds.Play(sound != string.Empty ? sound : other.tag);
	}

	private void SetCollisions() {
		if (root == null) {
			return;
		}
    // OnEnable runs before Start, so the collider may not be cached yet.
    if (thisCollider == null) {
        thisCollider = GetComponent<Collider>();
    }
		Collider[] componentsInChildren = root.GetComponentsInChildren<Collider>();
    
		for (int i = 0; i < componentsInChildren.Length; i++) {
			// Skips this object's own collider, which can be among root's children.
			if (componentsInChildren[i] != GetComponent<Collider>()) {
        Physics.IgnoreCollision(thisCollider, componentsInChildren[i] );
			}
		}
	}
}

}
