/*
 * A marker PropertyAttribute with no members of its own.
 */
using UnityEngine;

namespace MIVEREX.Items
{
	public class RecipeInstanceReferenceAttribute : PropertyAttribute
	{
	}
}
