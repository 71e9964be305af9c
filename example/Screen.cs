// What the player shows and how a person clicks and types on it, read from the loaded scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using UIButton = UnityEngine.UI.Button;
using ToolkitButton = UnityEngine.UIElements.Button;

namespace Elbevo.Example
{
    public static class Screen
    {
        /// <summary>
        /// Clicks the index-th visible button whose name or text is the given one: UI Toolkit buttons
        /// first, then active uGUI buttons.
        /// </summary>
        public static void Click(string name, int index)
        {
            // UI Toolkit buttons match by name or by text, but uGUI buttons match only by
            // GameObject name.
            var toolkit = VisibleElements().OfType<ToolkitButton>().Where(b => b.name == name || b.text == name).ToList();
            var ugui = ActiveObjects().Select(o => o.GetComponent<UIButton>()).Where(b => b && b.gameObject.name == name).ToList();
            // The index runs across both lists. With two Toolkit matches and one uGUI match, index
            // 2 clicks the uGUI button, because 2 - 2 = 0.
            if (index < toolkit.Count)
            {
                toolkit[index].SimulateClick();
            }
            else if (index - toolkit.Count < ugui.Count)
            {
                // As Unity's event system does, a listener's exception is logged.
                try
                {
                    ugui[index - toolkit.Count].onClick.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            else
            {
                // Raised as an ArgumentException so that Execute reports it instead of ending the
                // loop.
                throw new ArgumentException($"no visible button '{name}' [{index}]");
            }
        }

        public static void Type(string name, string text)
        {
            // The first active field with that name is used, and inactive fields are never
            // matched.
            var field = ActiveObjects().Select(o => o.GetComponent<TMP_InputField>()).FirstOrDefault(f => f && f.gameObject.name == name);
            if (!field)
            {
                throw new ArgumentException($"no active input field '{name}'");
            }

            // The whole text is assigned at once, replacing what was there.
            field.text = text;
        }

        public static void Show()
        {
            var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt);
            Console.WriteLine("scenes: " + string.Join(", ", scenes.Select(s => s.name)));
            // Only named elements are printed, and subtrees hidden by Visible are skipped.
            foreach (var element in VisibleElements().Where(e => !string.IsNullOrEmpty(e.name)))
            {
                Console.WriteLine("ui: " + element.name + (element is TextElement text ? $" \"{text.text}\"" : ""));
                if (element is ListView list)
                {
                    var row = 0;
                    // Rows are the ListView's direct children. Each row prints every text in its
                    // subtree, with buttons in brackets, for example "list[0]: Lobby [Join]".
                    foreach (var item in list.Children())
                    {
                        var texts = Tree(item).OfType<TextElement>().Select(t => t is ToolkitButton ? $"[{t.text}]" : t.text);
                        Console.WriteLine($"  {element.name}[{row++}]: " + string.Join(" ", texts));
                    }
                }
            }

            foreach (var gameObject in ActiveObjects())
            {
                // Each object is printed once, under the first kind that matches: button, then
                // field, then text.
                if (gameObject.GetComponent<UIButton>())
                {
                    Console.WriteLine($"control: button {gameObject.name}");
                }
                else if (gameObject.GetComponent<TMP_InputField>() is { } field && field)
                {
                    Console.WriteLine($"control: field {gameObject.name} \"{field.text}\"");
                }
                else if (gameObject.GetComponent<TextMeshProUGUI>() is { } label && label)
                {
                    Console.WriteLine($"control: text {gameObject.name} \"{label.text}\"");
                }
            }

            foreach (var (_, text) in GUI.labels)
            {
                Console.WriteLine("label: " + text);
            }

            foreach (var gameObject in ActiveObjects())
            {
                // Each active object is printed with its path from the root and its world
                // position.
                Console.WriteLine($"object: {Path(gameObject.transform)} {gameObject.transform.position}{Details(gameObject)}");
            }
        }

        /// <summary>
        /// Colour of a tinted renderer and size of a mesh, so views can be told apart.
        /// </summary>
        private static string Details(GameObject gameObject)
        {
            var details = "";
            foreach (var renderer in gameObject.GetComponents<Renderer>())
            {
                // Every renderer on the object adds its own material colour.
                details += " color " + renderer.material.color;
            }

            if (gameObject.GetComponent<MeshFilter>() is { } filter && filter && filter.mesh)
            {
                details += $" mesh {filter.mesh.vertices.Length} vertices";
            }

            return details;
        }

        private static string Path(Transform transform) =>
            transform.parent ? Path(transform.parent) + "/" + transform.gameObject.name : transform.gameObject.name;

        private static IEnumerable<GameObject> ActiveObjects()
        {
            var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt);
            // Activity is filtered after the walk, so children of inactive objects are visited but
            // dropped, since they are not active in the hierarchy.
            return scenes.SelectMany(s => s.GetRootGameObjects()).SelectMany(Hierarchy).Where(o => o.activeInHierarchy);
        }

        private static IEnumerable<GameObject> Hierarchy(GameObject gameObject)
        {
            yield return gameObject;
            foreach (Transform child in gameObject.transform)
            {
                foreach (var descendant in Hierarchy(child.gameObject))
                {
                    yield return descendant;
                }
            }
        }

        private static IEnumerable<VisualElement> VisibleElements() =>
            ActiveObjects().Select(o => o.GetComponent<UIDocument>()).Where(d => d && d.rootVisualElement != null)
                .SelectMany(d => Visible(d.rootVisualElement));

        private static IEnumerable<VisualElement> Visible(VisualElement element)
        {
            // A display of None hides the element together with its entire subtree.
            if (element.style.display.value == DisplayStyle.None)
            {
                yield break;
            }

            yield return element;
            foreach (var descendant in element.Children().SelectMany(Visible))
            {
                yield return descendant;
            }
        }

        private static IEnumerable<VisualElement> Tree(VisualElement element) =>
            new[] { element }.Concat(element.Children().SelectMany(Tree));
    }
}
