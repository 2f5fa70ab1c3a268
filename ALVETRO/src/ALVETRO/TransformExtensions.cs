/*
 * Builds a slash-separated path from the root down to the transform by prepending each parent's
 * name.
 */
using UnityEngine;

namespace ALVETRO
{
    public static class TransformExtensions
    {
        // Hierarchy path like "Parent/Child/Child"
        public static string GetHierarchyPath(this Transform transform)
        {
            Transform current = transform.parent;

            string path = transform.name;
            // Example: Button under Panel under Canvas gives "Canvas/Panel/Button", and a root
            // yields just its own name.
            while (current)
            {
                path = current.name + "/" + path;
                current = current.parent;
            }

            return path;
        }
    }
}
