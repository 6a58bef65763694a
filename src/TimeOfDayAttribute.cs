/*
 * Empty marker attribute tagging float fields that hold a time of day.
 */
using UnityEngine;

public class TimeOfDayAttribute : PropertyAttribute
{
    
}
