using UnityEngine;

public class BlockRef : MonoBehaviour
{
	// attenzione crea la copia figlia del blocco del ref e ovviamente non il ref
	public void SelectObject(Transform p_parent)
	{
		Debug.Log("SelectObject");
		GameObject block_copy = Instantiate(Resources.Load("Block_A", typeof(GameObject))) as GameObject;
		
		// Moves the parent of p_parent onto this ref's position before the copy is attached
		// beneath p_parent.
		p_parent.transform.parent.position = this.transform.position;

		block_copy.transform.SetParent(p_parent);
		block_copy.transform.localPosition = Vector3.zero;
		block_copy.transform.localScale = Vector3.one;
	}
}
