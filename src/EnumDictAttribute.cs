/*
 * Unity property attribute storing an enum Type for its marked field.
 */
using UnityEngine;
using System;

public class EnumDictAttribute : PropertyAttribute
{
    public Type enumType;

    public EnumDictAttribute(Type enumType)
    {
        this.enumType = enumType;
    }
}
