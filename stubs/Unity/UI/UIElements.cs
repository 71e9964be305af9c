// Stand-in for UnityEngine.UIElements (UI Toolkit; Unity is not here): a tree of elements with names,
// inline display style, text, click events and list views, with no layout or drawing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle
    {
        Flex,
        None
    }

    public enum FlexDirection
    {
        Row
    }

    public enum Justify
    {
        SpaceBetween
    }

    public enum StyleKeyword
    {
        Initial
    }

    /// <summary>
    /// A style value set from a value, or from a keyword, which stands for the initial (default)
    /// value, e.g. DisplayStyle.Flex.
    /// </summary>
    public struct StyleEnum<T> where T : struct, Enum
    {
        public StyleEnum(T value)
        {
            this.value = value;
        }

        public T value { get; }

        public static implicit operator StyleEnum<T>(T value) => new StyleEnum<T>(value);
        public static implicit operator StyleEnum<T>(StyleKeyword keyword) => new StyleEnum<T>(default);
    }

    public interface IStyle
    {
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
    }

    /// <summary>
    /// An element hidden by display None hides its whole subtree.
    /// </summary>
    public class VisualElement
    {
        private sealed class InlineStyle : IStyle
        {
            public StyleEnum<DisplayStyle> display { get; set; }
            public StyleEnum<FlexDirection> flexDirection { get; set; }
            public StyleEnum<Justify> justifyContent { get; set; }
        }

        private readonly List<VisualElement> _children = new();

        public string name { get; set; }
        public IStyle style { get; } = new InlineStyle();

        public void Add(VisualElement child) => _children.Add(child);
        public IEnumerable<VisualElement> Children() => _children;

        internal void Clear() => _children.Clear();

        /// <summary>
        /// The first element of type T (with that name, if given) in depth-first order, starting
        /// with this element itself; null when there is none.
        /// </summary>
        public T Q<T>(string name = null) where T : VisualElement
        {
            if (this is T match && (name == null || this.name == name))
            {
                return match;
            }
            foreach (var child in _children)
            {
                var found = child.Q<T>(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Nothing here draws or navigates focus, so focusing has no visible effect.
        /// </summary>
        public void Focus()
        {
        }
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; } = "";
    }

    public class Label : TextElement
    {
    }

    /// <summary>
    /// A button's click handlers; a button given a new one drops the handlers of the old.
    /// </summary>
    public class Clickable
    {
        public Clickable(Action handler)
        {
            clicked += handler;
        }

        public event Action clicked;

        internal Delegate[] Listeners => clicked?.GetInvocationList() ?? Array.Empty<Delegate>();
    }

    public class Button : TextElement
    {
        public Clickable clickable { get; set; } = new Clickable(null);

        public event Action clicked
        {
            add => clickable.clicked += value;
            remove => clickable.clicked -= value;
        }

        /// <summary>
        /// Stand-in only: a click, as a pointer or submit would give. Each listener's exception is
        /// logged and the others still run.
        /// </summary>
        public void SimulateClick()
        {
            foreach (var listener in clickable.Listeners)
            {
                try
                {
                    ((Action)listener)();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// Rows are the list's children: Rebuild makes and binds one row per item.
    /// </summary>
    public class ListView : VisualElement
    {
        public IList itemsSource { get; set; }
        public Func<VisualElement> makeItem { get; set; }
        public Action<VisualElement, int> bindItem { get; set; }

        public void Rebuild()
        {
            Clear();
            if (itemsSource == null || makeItem == null)
            {
                return;
            }
            for (int i = 0; i < itemsSource.Count; i++)
            {
                var row = makeItem();
                Add(row);
                bindItem?.Invoke(row, i);
            }
        }
    }
}
