/*
 * Keeps the scroll offsets of ScrollViewers in step when they share a ScrollGroup name under the
 * same scroll scope, which is an ancestor marked with IsSynchronizedScrollScope. Marked scopes sit
 * in a static list, and each hooked viewer maps to a key that pairs its scope with its group. The
 * last offset for each key is stored separately for each axis. Setting a group hooks the viewer,
 * which seeds or adopts the stored offsets; its ScrollChanged then copies each new offset to the
 * other viewers of the group, and Unloaded and Loaded detach and reattach it. The key's scope is
 * fixed at hookup, so a scope marked later does not change it until the viewer is hooked again.
 */
using Qualefen.UI.Extensions;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Qualefen.UI.AttachedProperties
{
    public static class ScrollSynchronizer
    {
        public static readonly DependencyProperty IsSynchronizedScrollScopeProperty =
            DependencyProperty.RegisterAttached("IsSynchronizedScrollScope", typeof(bool), typeof(ScrollSynchronizer),
                new PropertyMetadata(OnIsSynchronizedScrollScopeChanged));

        /// <summary>
        /// Only valid on a ScrollViewer; the change callback throws NotSupportedException for any
        /// other element.
        /// </summary>
        public static readonly DependencyProperty ScrollGroupProperty =
            DependencyProperty.RegisterAttached("ScrollGroup", typeof(string), typeof(ScrollSynchronizer),
                new PropertyMetadata(OnScrollGroupChanged));

        public static bool GetIsSynchronizedScrollScope(UIElement element)
        {
            {
                if (element is null)
                    throw new ArgumentNullException(nameof(element));
            }

            return (bool)element.GetValue(IsSynchronizedScrollScopeProperty);
        }

        public static void SetIsSynchronizedScrollScope(UIElement element, bool value)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            element.SetValue(IsSynchronizedScrollScopeProperty, value);
        }

        public static string GetScrollGroup(UIElement element)
        {
            {
                if (element is null)
                    throw new ArgumentNullException(nameof(element));
            }

            return (string)element.GetValue(ScrollGroupProperty);
        }

        public static void SetScrollGroup(UIElement element, string value)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            element.SetValue(ScrollGroupProperty, value);
        }

        private enum ScrollDirection
        {
            None,
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Registered scopes, each held at most once, searched by the ancestor lookups in
        /// HookupScrollViewer and scrollViewer_ScrollChanged.
        /// </summary>
        private static readonly Collection<UIElement> s_scrollScopes = new Collection<UIElement>();

        /// <summary>
        /// A viewer is hooked exactly when it is a key here, and UnhookScrollViewer relies on this
        /// to remove its ScrollChanged handler only once.
        /// </summary>
        private static readonly Dictionary<ScrollViewer, KeyValuePair<UIElement, string>> s_scrollViewers
            = new Dictionary<ScrollViewer, KeyValuePair<UIElement, string>>();

        /// <summary>
        /// Last known offset per (scope, group) key, so a viewer hooked later or reloaded starts at
        /// the group's position; nothing in this class removes entries.
        /// </summary>
        private static readonly Dictionary<KeyValuePair<UIElement, string>, double> s_horizontalScrollOffsets
            = new Dictionary<KeyValuePair<UIElement, string>, double>();
        private static readonly Dictionary<KeyValuePair<UIElement, string>, double> s_verticalScrollOffsets
            = new Dictionary<KeyValuePair<UIElement, string>, double>();

        private static void OnIsSynchronizedScrollScopeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Non-UIElement targets are ignored without error, unlike ScrollGroup, which throws.
            var element = d as UIElement;

            if (element != null)
            {
                if ((bool)e.NewValue)
                {
                    // The Contains checks keep the list free of duplicates, so a single Remove is
                    // enough to clear an element.
                    if (!s_scrollScopes.Contains(element))
                    {
                        s_scrollScopes.Add(element);
                    }
                }
                else
                {
                    if (s_scrollScopes.Contains(element))
                    {
                        s_scrollScopes.Remove(element);
                    }
                }
            }
        }

        private static void OnScrollGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = d as ScrollViewer;

            if (scrollViewer is null)
            {
                throw new NotSupportedException("A scroll group can only be set on a scroll viewer.");
            }

            var newGroup = (string)e.NewValue;
            HookupScrollViewer(scrollViewer, newGroup);
        }

        private static void HookupScrollViewer(ScrollViewer scrollViewer, string? newGroup)
        {
            // Unhooking first keeps ScrollChanged from being subscribed twice and keeps the Add
            // below from throwing on a viewer that is already a key; with a null or empty group
            // the viewer simply stays unhooked.
            UnhookScrollViewer(scrollViewer);
            var scrollScope = scrollViewer.FindAncestor<UIElement>(ancestor => s_scrollScopes.Contains(ancestor));

            if (!string.IsNullOrEmpty(newGroup))
            {
                // The scope from the ancestor search may be null; two viewers share stored offsets
                // only when both the scope and the group match.
                var key = new KeyValuePair<UIElement?, string?>(scrollScope, newGroup);

                // A viewer with horizontal scrolling disabled neither adopts nor seeds the
                // horizontal offset, whereas vertical offsets are handled for every viewer.
                if (scrollViewer.HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled)
                {
                    // The first viewer of a key seeds the stored offset from its own position, and
                    // later ones jump to the stored value, for example to 240 if an earlier viewer
                    // had scrolled there.
                    if (s_horizontalScrollOffsets.Keys.Contains(key))
                    {
                        scrollViewer.ScrollToHorizontalOffset(s_horizontalScrollOffsets[key]);
                    }
                    else
                    {
                        s_horizontalScrollOffsets.Add(key, scrollViewer.HorizontalOffset);
                    }
                }

                if (s_verticalScrollOffsets.Keys.Contains(key))
                {
                    scrollViewer.ScrollToVerticalOffset(s_verticalScrollOffsets[key]);
                }
                else
                {
                    s_verticalScrollOffsets.Add(key, scrollViewer.VerticalOffset);
                }

                s_scrollViewers.Add(scrollViewer, key);
                scrollViewer.ScrollChanged += scrollViewer_ScrollChanged;

                // Removing before adding leaves exactly one subscription no matter how often the
                // group is set.
                scrollViewer.Unloaded -= scrollViewer_Unloaded;
                scrollViewer.Unloaded += scrollViewer_Unloaded;
                scrollViewer.Loaded -= scrollViewer_Loaded;
                scrollViewer.Loaded += scrollViewer_Loaded;
            }
        }

        private static void scrollViewer_Unloaded(object? sender, RoutedEventArgs e)
        {
            if (sender is ScrollViewer scrollViewer)
            {
                UnhookScrollViewer(scrollViewer);
            }
        }

        private static void scrollViewer_Loaded(object? sender, RoutedEventArgs e)
        {
            // A viewer that was unhooked on Unloaded is hooked again with its current group; one
            // that is still hooked is left alone.
            if (sender is ScrollViewer scrollViewer && !s_scrollViewers.ContainsKey(scrollViewer))
            {
                HookupScrollViewer(scrollViewer, GetScrollGroup(scrollViewer));
            }
        }

        private static void UnhookScrollViewer(ScrollViewer scrollViewer)
        {
            if (s_scrollViewers.ContainsKey(scrollViewer))
            {
                scrollViewer.ScrollChanged -= scrollViewer_ScrollChanged;
                s_scrollViewers.Remove(scrollViewer);
            }
        }

        private static void scrollViewer_ScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            var scrollDirection = ScrollDirection.None;

            // Horizontal wins when both axes change in one event, so only the horizontal offset is
            // passed on in that case; events that change neither offset, such as extent or
            // viewport changes, are ignored.
            if (e.HorizontalChange != 0)
            {
                scrollDirection = ScrollDirection.Horizontal;
            }
            else if (e.VerticalChange != 0)
            {
                scrollDirection = ScrollDirection.Vertical;
            }

            if (scrollDirection != ScrollDirection.None)
            {
                var scrollViewer = sender as ScrollViewer;

                if (scrollViewer != null)
                {
                    // The scope is looked up again here and used to choose the peers, while the
                    // stored key keeps the scope found at hookup.
                    var scrollScope = scrollViewer.FindAncestor<UIElement>(ancestor => s_scrollScopes.Contains(ancestor));
                    Scroll(scrollViewer, scrollScope, scrollDirection);
                }
            }
        }

        private static void Scroll(ScrollViewer? sourceScrollViewer, UIElement? scrollScope, ScrollDirection scrollDirection)
        {
            // The indexer throws if the sender is not hooked, but ScrollChanged is subscribed only
            // while the viewer is a key, so calls from scrollViewer_ScrollChanged always find one.
            var scrollGroup = s_scrollViewers[sourceScrollViewer].Value;

            // Deferred query, evaluated when the foreach runs: the peers are viewers whose
            // ancestor search finds the scope, whose group name matches and which are not the
            // source.
            var scrollViewers = s_scrollViewers
                .Where(s => s.Key.FindAncestor<UIElement>(ancestor => ancestor == scrollScope) != null
                    && s.Value.Value == scrollGroup
                    && s.Key != sourceScrollViewer)
                .Select(s => s.Key);

            switch (scrollDirection)
            {
                case ScrollDirection.Horizontal:
                    // Stores the new offset under the source's key so that viewers hooked later
                    // start from it.
                    s_horizontalScrollOffsets[s_scrollViewers[sourceScrollViewer]] = sourceScrollViewer.HorizontalOffset;

                    foreach (var scrollViewer in scrollViewers)
                    {
                        // The inequality check ends the echo: when peer B is moved to A's offset
                        // of 120, B's own ScrollChanged calls Scroll with B as the source, finds A
                        // already at 120 and sets nothing.
                        if (scrollViewer.HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled
                            && scrollViewer.HorizontalOffset != sourceScrollViewer.HorizontalOffset)
                        {
                            scrollViewer.ScrollToHorizontalOffset(sourceScrollViewer.HorizontalOffset);
                        }
                    }
                    break;
                case ScrollDirection.Vertical:
                    s_verticalScrollOffsets[s_scrollViewers[sourceScrollViewer]] = sourceScrollViewer!.VerticalOffset;

                    foreach (var scrollViewer in scrollViewers)
                    {
                        if (scrollViewer.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled
                            && scrollViewer.VerticalOffset != sourceScrollViewer.VerticalOffset)
                        {
                            scrollViewer.ScrollToVerticalOffset(sourceScrollViewer.VerticalOffset);
                        }
                    }
                    break;
            }
        }
    }
}
