/*
 * Empty Unity PropertyAttribute that only marks the fields it tags.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
    public EnumFlagsAttribute() { }
}
