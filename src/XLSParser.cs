/*
 * Base MonoBehaviour whose virtual Parse is empty until a subclass overrides it.
 */
using UnityEngine;

public class XLSParser : MonoBehaviour
{

	public virtual void Parse ()
	{
	}
}
