/*
 * Extension methods that walk the visual tree depth-first in pre-order, starting with the given
 * element itself, and test each node against an IMatchUIElementRule. FindDescendant stops at the
 * first match. FindDescendants collects every match into one list through a recursive helper. Only
 * visual children from VisualTreeHelper are visited, not logical-only children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AboutWpfControl
{
    /// <summary>
    /// UI要素から子の検索を行うモジュール。
    /// </summary>
    public static class UIChildFinder
    {
        /// <summary>
        /// 子要素から検索条件に合う最初の要素を見つけます。
        /// </summary>
        /// <param name="element">対象の要素。</param>
        /// <param name="rule">UI要素の検索条件。</param>
        /// <returns>見つかった要素。無い場合は null。</returns>
        public static DependencyObject FindDescendant(this DependencyObject element, IMatchUIElementRule rule)
        {
            // The start element is tested first, so a matching root is returned before any child
            // is checked.
            if (rule.Match(element))
                return element;

            var childrenCount = VisualTreeHelper.GetChildrenCount(element);
            // Children are searched in index order, so if both a grandchild under child 0 and
            // child 1 match, the grandchild is returned.
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as DependencyObject;
                var descendant = FindDescendant(child, rule);
                if (descendant != null)
                    return descendant;
            }
            // Null means neither the element nor any visual descendant matched.
            return null;
        }

        /// <summary>
        /// 子要素から検索条件に合う要素をすべて見つけます。
        /// </summary>
        /// <param name="element">対象の要素。</param>
        /// <param name="rule">UI要素の検索条件。</param>
        /// <returns>見つかった要素の一覧。</returns>
        public static IEnumerable<DependencyObject> FindDescendants(this DependencyObject element, IMatchUIElementRule rule)
        {
            var descendants = new List<DependencyObject>();
            // One list is shared across the whole recursion rather than merged level by level.
            FindDescendantsInternal(element, rule, descendants);
            return descendants;
        }

        private static void FindDescendantsInternal(DependencyObject element, IMatchUIElementRule rule, List<DependencyObject> descendants)
        {
            // A parent is added before its descendants, so the result list is in pre-order.
            if (rule.Match(element))
                descendants.Add(element);

            var childrenCount = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as DependencyObject;
                FindDescendantsInternal(child, rule, descendants);
            }
        }
    }
}
