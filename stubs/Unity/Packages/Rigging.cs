// Stand-in for the Animation Rigging package (not here): a rig only keeps its weight.

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        public float weight { get; set; } = 1f;
    }
}
