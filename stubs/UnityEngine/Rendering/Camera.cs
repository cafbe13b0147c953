// Stand-in for Unity: Camera and Light as plain components (nothing is rendered; Host.Frame sends an enabled camera's
// components its render messages).
namespace UnityEngine
{
    public sealed class Camera : Behaviour { }

    public sealed class Light : Behaviour { }
}

namespace UnityEngine.Rendering
{
    // src imports this namespace (DeviceCameraController) without using a member of it
    public enum ShadowCastingMode { }
}
