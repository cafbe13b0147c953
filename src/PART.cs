using UnityEngine;
using TORDAZA;

public class PART : MonoBehaviour {
public int instanceID = -1;  // unique ID for importing scene instance
public uint id;         // index in the Mounting Line vector of parts
public Color color;
public PART_PARAMS parameters;              // parameters for current version
public static MountingLine currentMountingLine;    // current mounting line
public Material material;       //material of the part
private bool alphaMaterial;   //true if material is for alpha chanel
public bool createdFromWRL = false;
public Vector3 orientation;		// initial orientation of instanced part
public float direction;			// free|fixed|center

public enum Type { Any, Anello };

public enum MaterialType {
    White, GreyLight, Grey, Black, Blue, BlueGlass, Orange, OrangeGlass, Green, GreenGlass,
    Yellow, YellowGlass, YellowGreen, YellowGreenGlass, GreyDark, GreenDark, Red, OrangeDark,
    GreyBrown, Transparent, RedGlass
}

// Set materials of parts
public static Material[] materials = null;
/// <summary>
/// Materials are loaded once, one per MaterialType member name; a name with no resource leaves a
/// null entry.
/// </summary>
public static void InitializeMaterials(bool force = false)
{
    if (materials != null && !force) return;
    string[] materials_names = TORDAZA.Objects.GetMembersName(typeof(PART.MaterialType));
    materials = new Material[materials_names.Length];
    for (int i = 0; i < materials_names.Length; i++)
        materials[i] = Resources.Load("Materials/" + materials_names[i]) as Material;
}

public Vector3 outDirection
{
 // Direction scales the result, so zero gives a zero vector.
 get { return (direction * transform.TransformDirection(TORDAZA.Vectors.Rotate(parameters.free_axis, orientation))); }
}

void Start()
{
}

public void SetMaterials()
{
   InitializeMaterials();

   MountingLine.Part mp = currentMountingLine.parts[currentMountingLine.GetPartIndexByID(id)];
   // A material value below 1 falls back to the part's default from parameters; otherwise it is a
   // 1-based index, so 3 selects materials[2].
   Material mt = mp.material < 1 ? materials[(int)parameters.material] : materials[mp.material - 1];

// Set Mounting line material if it is defined
   if (mt != null && !createdFromWRL)
    {
     color = mt.color;
     // Each part gets its own copy, so later alpha and shader changes leave the shared material
     // untouched.
     material = new Material(mt);
     if (color.a == 1) material.shader = Shader.Find("Standard");
     alphaMaterial = color.a == 1 ? false : true;
     gameObject.SetMaterial(material);
    }
}
public void StartFade()
{
 if (material != null && !alphaMaterial) material.shader = Shader.Find("Teldevio/DefaultAlpha");
 alphaMaterial = true;
}

public void EndFade()
{
 if (material != null && alphaMaterial) material.shader = Shader.Find("Standard");
 alphaMaterial = false;
}

public void SetAlpha(float factor)
{
if (material == null) return;
   Color c = material.color;
   // Scales the part's own colour alpha, not the current one: a colour alpha of 0.5 with factor
   // 0.5 gives 0.25.
   float newAlpha = color.a * factor;
// need to wake up for enter and exit visibility
   if (!gameObject.activeInHierarchy)
    {
     // An inactive object stays inactive and unchanged when faded to zero.
     if (factor == 0) return;
     gameObject.SetActive(true);
    }
   if (!alphaMaterial && newAlpha < 1) StartFade();
   if (alphaMaterial && newAlpha == 1) EndFade();
   c.a = newAlpha;
   material.color = c;
// need to sleep for free scene visibility
   if (factor == 0) gameObject.SetActive(false);
}
// Initialize parameters for this instance
public bool InitializeParams(MountingLine.Part p)
{
  id = p.id;
  orientation = p.orientation;
  direction = p.direction;
  InitializeParams();
  return true;
}
public bool InitializeParams()
{
 // Without a mounting line, parameters are left as they are and true is still returned.
 if (currentMountingLine == null) return true;
 // Lookup order is mounting-line cache, then params file, then defaults; the latter two are stored
 // on the line so same-named parts share one instance.
 if (currentMountingLine.ContainsPartParams(name))
    parameters = currentMountingLine.Params(name);
 else if (TORDAZA.Editors.FileExists(ParamsFilePath()))
    {   
	   parameters = (PART_PARAMS)TORDAZA.Editors.Load(ParamsFilePath());
       currentMountingLine.SetParams(name, parameters);
    }
// i did nt find params, i will initialize
 else
   {
    parameters = new PART_PARAMS();
    currentMountingLine.SetParams(name, parameters);
    Bounds b = gameObject.GetLocalBounds();
    parameters.center = b.center;
    parameters.free_axis = new Vector3(0, 0, 1);
    Debug.Log("Part " + name + " Initialize Editing");
   }
 return true;
}
public string ParamsFilePath()
{
 return (Application.streamingAssetsPath + "/PartsParameters/" + gameObject.name + ".params");
}

public delegate void EditorFNC(PART pt);
public static EditorFNC editorAwake;
public static EditorFNC editorDrawGizmos;
void Awake()
{
 if (editorAwake != null) editorAwake(this);
}
void OnDrawGizmosSelected()
{
 if (editorDrawGizmos != null) editorDrawGizmos(this);
}
}
