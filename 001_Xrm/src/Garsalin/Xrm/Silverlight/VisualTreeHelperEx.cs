using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Garsalin.Xrm.Silverlight
{
    public static class VisualTreeHelperEx
    {
        /// <summary>
        /// Finds a Parent of a given item on the visual tree.
        /// </summary>
        /// <typeparam name="T">The Type of the Parent (must extend UIElement).</typeparam>
        /// <param name="control">A direct or indirect child of the needed parent.</param>
        /// <returns>The first parent item that matches the submitted type parameter. 
        /// If not matching item can be found, 
        /// a null reference is being returned.</returns>
        public static T FindParent<T>(UIElement control)
            where T : UIElement
        {
            // The search starts at the parent, so the control itself never matches.
            UIElement parent = VisualTreeHelper.GetParent(control) as UIElement;
            // A parent that is missing or is not a UIElement ends the search.
            if (parent != null)
            {
                if (parent is T)
                {
                    return parent as T;
                }
                else
                {
                    // Recursion depth equals the number of ancestors walked.
                    return FindParent<T>(parent);
                }
            }
            else
            {
                // T is a reference type, so this is null.
                return default(T);
            }
        }
    }
}
