/*
 * Static helpers for formatting fractional hours, finding the nearest object along x, uniting
 * rects, wrapping hours, Roman numerals, reverse dictionary lookup and colour conversion.
 */
using System.Collections.Generic;
using UnityEngine;

public static class HelperFunctions
{

	/// <summary>
	/// The two arrays are parallel and descending, and they include the subtractive pairs so a
	/// greedy pass works.
	/// </summary>
	public static readonly int[] RomanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
	public static readonly string[] RomanLetters = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

    public static string TimeToString(float time)
	{
		// Time is in hours, so 13.5 gives "13:30".
		int hours = Mathf.FloorToInt(time);
		int minutes = Mathf.FloorToInt((time - hours) * 60);
		return hours.ToString("D2") + ":" + minutes.ToString("D2");
    }

	public static string DurationToString(float time, bool isDuration = false)
    {
		int hours = Mathf.FloorToInt(time);
		int minutes = Mathf.FloorToInt((time - hours) * 60);
		// 2.25 gives "2h15m", and 3.0 gives just "3h".
		string durationStr = hours.ToString("D1") + "h";
		if (minutes > 0)
        {
			durationStr += minutes.ToString("D2") + "m";
        }
		return durationStr;
    }

	/// <summary>
	/// An empty list gives null. On ties the first object found wins.
	/// </summary>
	public static GameObject FindClosestGameObject(float targetPosition, ICollection<GameObject> list)
	{
		float bestDistance = Mathf.Infinity;
		GameObject bestObject = null;
		foreach (GameObject obj in list)
		{
			float distance = Mathf.Abs(obj.transform.position.x - targetPosition);
			if (distance < bestDistance)
			{
				bestObject = obj;
				bestDistance = distance;
			}
		}
		return bestObject;
	}

	public static T FindClosestObject<T>(float targetPosition, ICollection<T> list) where T : MonoBehaviour
	{
		float bestDistance = Mathf.Infinity;
		T bestObject = null;
		foreach (T obj in list)
		{
			float distance = Mathf.Abs(obj.transform.position.x - targetPosition);
			if (distance < bestDistance)
			{
				bestObject = obj;
				bestDistance = distance;
			}
		}
		return bestObject;
	}

	public static GameObject FindClosestGameObjectOnSide(float targetPosition, IEnumerable<GameObject> list, int direction, float maxDistance = Mathf.Infinity)
    {
		float bestDistance = Mathf.Infinity;
		GameObject bestObject = null;
		foreach (GameObject obj in list)
		{
			// The signed distance is positive only beyond the target in the given direction, where
			// +1 means right. Objects at the target or beyond maxDistance are excluded.
			float distance = direction * (obj.transform.position.x - targetPosition);
			if (distance > 0 && distance < bestDistance && distance < maxDistance)
			{
				bestObject = obj;
				bestDistance = distance;
			}
		}
		return bestObject;
	}

    public static GameObject FindClosestGameObjectOnSameSide(float targetPosition, IEnumerable<GameObject> list, float cutoff, float maxDistance = Mathf.Infinity)
    {
        // The side is picked relative to the cutoff, but objects must still lie beyond the target.
        // With target 5 and cutoff 10, only objects left of 5 count.
        var direction = targetPosition < cutoff ? -1 : 1;
        return FindClosestGameObjectOnSide(targetPosition, list, direction, maxDistance);
    }

    public static T FindClosestObjectOnSide<T>(float closeTo, IEnumerable<T> list, int direction, float maxDistance = Mathf.Infinity) where T : MonoBehaviour
    {
        // Using the point itself as the cutoff limits the search to objects beyond closeTo.
        return FindClosestObjectOnSideOfCutoff<T>(closeTo, list, direction, closeTo, maxDistance);
    }

    /// <summary>
    /// Searches through a list of objects for the closest match, constrained to a side of a cutoff.
    /// Example uses:
    /// 1) When the cline is to the left of the cutoff, you only want to look at objects to the left of the cutoff.
    /// 2) When the cline is to the right of the cutoff, you only want to look at objects to the right of the cutoff.
    /// </summary>
    public static T FindClosestObjectOnSameSide<T>(float closeTo, IEnumerable<T> list, float cutoff, float maxDistance = Mathf.Infinity) where T : MonoBehaviour
    {
        // Here the side filter uses the cutoff itself. With closeTo 5 and cutoff 10, an object at
        // 7 qualifies because it is left of 10.
        var direction = closeTo < cutoff ? -1 : 1;
        return FindClosestObjectOnSideOfCutoff<T>(closeTo, list, direction, cutoff, maxDistance);
    }

    private static T FindClosestObjectOnSideOfCutoff<T>(float closeTo, IEnumerable<T> list, int direction, float cutoff, float maxDistance = Mathf.Infinity) where T : MonoBehaviour
    {
        float bestDistance = float.MaxValue;
        T bestObject = null;
        foreach (T obj in list)
        {
            var objPosX = obj.transform.position.x;
            var distanceToCutoff = objPosX - cutoff;
            var distanceToTarget = Mathf.Abs(objPosX - closeTo);
            // Objects exactly on the cutoff are excluded, and maxDistance is exclusive.
            if (distanceToCutoff * direction > 0 && distanceToTarget < bestDistance && distanceToTarget < maxDistance)
            {
                bestObject = obj;
                bestDistance = distanceToTarget;
            }
        }
        return bestObject;
    }

    /// <summary>
    /// Both rects always contribute, so a default zero rect at the origin stretches the union to
    /// (0,0).
    /// </summary>
    public static Rect RectUnion(Rect a, Rect b)
	{
		Rect r = new Rect();
		r.xMin = Mathf.Min(a.xMin, b.xMin);
		r.xMax = Mathf.Max(a.xMax, b.xMax);
		r.yMin = Mathf.Min(a.yMin, b.yMin);
		r.yMax = Mathf.Max(a.yMax, b.yMax);
		return r;
	}

	/// <summary>
	/// Restricts a value between 0 and 24;
	/// </summary>
	public static float Time24(float time)
	{
		// Floor-based wrapping also handles negatives: -1 gives 23, 25 gives 1, and 24 gives 0.
		return time - 24f * Mathf.Floor(time / 24f);
	}

    public static string RomanNumeral(int n) {
        string result = string.Empty;
        for (int i = 0; i < RomanLetters.Length; i++) {
            // Takes as many of each value as fit, largest first. 1994 becomes M, CM, XC, IV,
            // giving MCMXCIV. Zero or negative input yields an empty string.
            int count =  n/ RomanValues[i];
            n -= count * RomanValues[i];
            for (;count > 0; count--) {
                result += RomanLetters[i];
            }
        }
        return result;
    }

	public static string GetKeyFromValue<T>(T value, Dictionary<string, T> dictionary)
    {
		foreach (var kvp in dictionary)
		{
			// Returns the first matching key in enumeration order, using the default comparer, or
			// null if no value matches.
			if (EqualityComparer<T>.Default.Equals(kvp.Value, value))
			{
				return kvp.Key;
			}
		}
		return null;
	}
	
	public static string DictToString<TK, TV>(Dictionary<TK, TV> dict)
    {
		string result = "";
		foreach (var kvp in dict)
        {
			// Writes one "key : value" line per entry.
			result += string.Format("{0} : {1}\n", kvp.Key, kvp.Value);
        }
		return result;
    }
	
	public static float[] SerializeColor(Color color)
    {
		// Alpha is dropped, and DeserializeColor's three-argument Color gives alpha 1.
		float[] rgb = new float[3];
		rgb[0] = color.r;
		rgb[1] = color.g;
		rgb[2] = color.b;
		return rgb;
    }
	
	public static Color DeserializeColor(float[] rgb)
    {
		return new Color(rgb[0], rgb[1], rgb[2]);
	}
}
