// Stand-in for UnityEngine.UIElements' UIDocument and VisualTreeAsset (Unity is not here): a UXML
// file read into a tree of elements, which the document clones under its root.
using System.IO;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class VisualTreeAsset
    {
        private XElement _uxml;

        /// <summary>
        /// Stand-in only: reads a UXML file (as Unity imports one). Known elements are VisualElement,
        /// Button, Label and ListView, with the attributes name, text and style (display only).
        /// </summary>
        public static VisualTreeAsset Load(string path) => new VisualTreeAsset { _uxml = XElement.Load(path) };

        internal void CloneTree(VisualElement target)
        {
            foreach (var child in _uxml.Elements())
            {
                target.Add(Make(child));
            }
        }

        private static VisualElement Make(XElement node)
        {
            VisualElement element = node.Name.LocalName switch
            {
                "Button" => new Button(),
                "Label" => new Label(),
                "ListView" => new ListView(),
                _ => new VisualElement()
            };
            element.name = (string)node.Attribute("name");
            if (element is TextElement textElement)
            {
                textElement.text = (string)node.Attribute("text") ?? "";
            }
            foreach (var declaration in ((string)node.Attribute("style") ?? "").Split(';'))
            {
                var parts = declaration.Split(':');
                if (parts.Length == 2 && parts[0].Trim() == "display" && parts[1].Trim() == "none")
                {
                    element.style.display = DisplayStyle.None;
                }
            }
            foreach (var child in node.Elements())
            {
                element.Add(Make(child));
            }
            return element;
        }
    }

    /// <summary>
    /// The root is built from the asset when first read.
    /// </summary>
    public class UIDocument : MonoBehaviour
    {
        [System.NonSerialized] private VisualElement _root;

        public VisualTreeAsset visualTreeAsset;

        public VisualElement rootVisualElement
        {
            get
            {
                if (_root == null)
                {
                    _root = new VisualElement();
                    visualTreeAsset?.CloneTree(_root);
                }
                return _root;
            }
        }
    }
}
