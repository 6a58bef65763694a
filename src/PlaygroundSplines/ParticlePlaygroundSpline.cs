/*
 * Spline options: how Bezier control points relate, and whether a spline uses Vector3 or Transform
 * points.
 */
using UnityEngine;

namespace PlaygroundSplines
{
	public enum BezierControlPointMode
	{
		Aligned,
		Mirrored,
		Free
	}
	
	public enum SplineMode
	{
		Vector3,
		Transform
	}
}
