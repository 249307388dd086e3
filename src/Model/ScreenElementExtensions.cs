/*
 * Searches a tree of screen elements. Flatten walks the list lazily and depth first, entering the
 * children of fields and containers. The three public methods filter that walk: the first matching
 * field, the first matching element, or every match as a new list. Because the walk is lazy, the
 * two First methods stop at the first hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELVAZO.NetworkClient.Model
{
    public static class ScreenElementExtensions
    {
        public static ScreenField FindScreenField(this List<ScreenElement> elements, Func<ScreenField, bool> predicate)
        {
            return Flatten(elements).OfType<ScreenField>().FirstOrDefault(predicate);
        }

        public static ScreenElement FindScreenElement(this List<ScreenElement> elements, Func<ScreenElement, bool> predicate)
        {
            return Flatten(elements).FirstOrDefault(predicate);
        }

        public static List<ScreenElement> WhereScreenElement(this List<ScreenElement> elements, Func<ScreenElement, bool> predicate)
        {
            return Flatten(elements).Where(predicate).ToList();
        }

        /// <summary>
        /// Lists the elements depth first: each element, then the elements nested in a field or a container.
        /// </summary>
        private static IEnumerable<ScreenElement> Flatten(List<ScreenElement> elements)
        {
            foreach (ScreenElement element in elements)
            {
                yield return element;

                // Only fields and containers are entered; any other element, or a null list, ends
                // the branch. Example: [A (a field holding B and C), D] yields A, B, C, D.
                List<ScreenElement> children = element is ScreenField ? ((ScreenField)element).Elements : element is ScreenContainer ? ((ScreenContainer)element).Elements : null;

                if (children != null)
                {
                    foreach (ScreenElement child in Flatten(children))
                    {
                        yield return child;
                    }
                }
            }
        }
    }
}
