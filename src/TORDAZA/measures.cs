namespace TORDAZA
{
	using UnityEngine;

[ExecuteInEditMode]
   	public class Measures : MonoBehaviour
{
	/// <summary>
	/// Values start at 1, so a zero type matches no member.
	/// </summary>
	public enum Type { Sphere=1, Box=2, Taper=3, Circle=4 };
	
   public  Type type = Type.Sphere;
   public  Vector3 size = Vector3.one;     // box size
   public  float   radius;                 // sphere | capsule | circle
   public  Color color = Color.yellow;
   public  float   length;                 // capsule | taper
}

} // end of namespace TORDAZA
