/*
 * A static playthrough counter that persists for the application's lifetime.
 */
using UnityEngine;

public class GlobalState
{
    public static int numberOfPlaythroughsInCurrentSession = 0;
}
