/*
 * Empty PropertyAttribute used as a tag on serialized fields.
 */
using UnityEngine;

namespace ALVETRO
{
    public class LocalizationKeyReferenceAttribute : PropertyAttribute { }
}
