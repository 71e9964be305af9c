// Stand-in for UnityEngine.UI's Button and TextMesh Pro's text components (Unity is not here):
// components that hold their text or click event and draw nothing.
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// A click is onClick.Invoke().
    /// </summary>
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace TMPro
{
    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
    }
}
