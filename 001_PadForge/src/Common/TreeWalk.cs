using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace PadForge.Common;

/// <summary>
/// Walks up the visual tree where an element has one, and the logical tree otherwise.
/// </summary>
internal static class TreeWalk
{
    internal static DependencyObject? Parent(DependencyObject? d)
    {
        if (d is null)
        {
            return null;
        }
        // Visuals go up the visual tree; everything else up the logical tree.
        if (d is Visual or Visual3D)
        {
            return VisualTreeHelper.GetParent(d);
        }
        // Content elements such as Run have no visual parent.
        return LogicalTreeHelper.GetParent(d);
    }

    /// <summary>Whether <paramref name="d"/> is <paramref name="root"/> itself or under it.</summary>
    internal static bool IsWithin(DependencyObject root, DependencyObject? d)
    {
        // The walk starts with d itself, so root counts as within itself.
        for (; d is not null; d = Parent(d))
        {
            if (ReferenceEquals(d, root))
            {
                return true;
            }
        }
        return false;
    }
}
