/*
 * Option enums for a particle system: source and sorting modes, manipulator types, shapes and
 * properties, event kinds and routing, transitions, color sources and threading choices, plus a
 * delegate for particle events. Several enums reuse member names with different integer values, so
 * converting between them by number does not keep the meaning.
 */
using UnityEngine;

namespace ParticlePlayground
{
    public enum TrackingMethod
    {
        ManipulatorId,
        ParticleId
    }

	/// <summary>
	/// Nine anchor points of a 3×3 grid, row by row from top-left (0) to bottom-right (8).
	/// </summary>
	public enum PLAYGROUNDORIGINC
	{
		TopLeft,
		TopCenter,
		TopRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		BottomLeft,
		BottomCenter,
		BottomRight
	}
	
	/// <summary>
	/// Explicit values fix each member's integer regardless of declaration order.
	/// </summary>
	public enum SOURCEC
	{
		State=0,
		Transform=1,
		WorldObject=2,
		SkinnedWorldObject=3,
		Script=4,
		Paint=5,
		Projection=6,
		Spline=7
	}
	public enum SORTINGC
	{
		Scrambled=0,
		ScrambledLinear=1,
		Burst=2,
		Linear=3,
		Reversed=4,
		NearestNeighbor=5,
		NearestNeighborReversed=6,
		Custom=7
	}
	public enum OVERFLOWMODEC
	{
		SourceTransform,
		World,
		SourcePoint
	}
	public enum PIXELMODEC
	{
		Bilinear,
		Pixel32
	}
	/// <summary>
	/// Scrambled is 0 and Reversed is 2 here, while in MASKSORTINGC Scrambled is 2; the same name
	/// maps to a different number.
	/// </summary>
	public enum TARGETSORTINGC
	{
		Scrambled=0,
		Linear=1,
		Reversed=2
	}
	/// <summary>
	/// Linear is 0 here but 1 in TARGETSORTINGC, so a stored integer cannot be read across the two
	/// enums.
	/// </summary>
	public enum MASKSORTINGC
	{
		Linear=0,
		Reversed=1,
		Scrambled=2
	}
	public enum NEARESTNEIGHBORORIGINMETHOD
	{
		SourcePoint,
		Vector3,
		Transform
	}
	public enum COLLISIONTYPEC
	{
		Physics3D,
		Physics2D
	}
	public enum BRUSHDETAILC
	{
		Perfect,
		High,
		Medium,
		Low
	}
	public enum TURBULENCETYPE
	{
		None,
		Simplex,
		Perlin
	}
	public enum COLORSOURCEC
	{
		Source,
		LifetimeColor,
		LifetimeColors
	}
	public enum COLORMETHOD
	{
		Lifetime,
		ParticleArray
	}
	public enum VELOCITYBENDINGTYPEC
	{
		SourcePosition,
		ParticleDeltaPosition
	}
	public enum SPLINETARGETMETHOD
	{
		SplineTime,
		ParticleTime
	}
	public enum MINMAXVECTOR3METHOD
	{
		Rectangular,
		RectangularLinear,
		Spherical,
		SphericalLinear
	}
	
	public enum VALUEMETHOD
	{
		Constant,
		RandomBetweenTwoValues
	}

	public enum EVENTTYPEC
	{
		Birth,
		Death,
		Collision,
		Time
	}
	public enum EVENTINHERITANCEC
	{
		User,
		Particle,
		Source
	}
	public enum EVENTBROADCASTC
	{
		Target,
		EventListeners,
		Both
	}
	
	public enum MANIPULATORTYPEC
	{
		None,
		Attractor,
		AttractorGravitational,
		Repellent,
		Property,
		Combined,
		Vortex
	}
	public enum MANIPULATORSHAPEC
	{
		Sphere,
		Box
	}
	
	public enum MANIPULATORPROPERTYTYPEC
	{
		None,
		Color,
		Velocity,
		AdditiveVelocity,
		Size,
		Target,
		Death,
		Attractor,
		Gravitational,
		Repellent,
		LifetimeColor,
		Vortex,
		MeshTarget,
		SkinnedMeshTarget,
		Turbulence,
		StateTarget,
		SplineTarget,
		Math
	}

	/// <summary>
	/// Transition modes between manipulator property values: none, lerp or linear.
	/// </summary>
	public enum MANIPULATORPROPERTYTRANSITIONC
	{
		None,
		Lerp,
		Linear,
	}

	/// <summary>
	/// Particle quantity a math manipulator writes to: size, rotation, velocity or position.
	/// </summary>
	public enum MATHMANIPULATORPROPERTY
	{
		Size,
		Rotation,
		Velocity,
		Position
	}

	public enum MATHMANIPULATORCLAMP
	{
		None,
		ClampInValue,
		ClampOutValue
	}

	public enum MATHMANIPULATORTYPE
	{
		Sin,
		Cos,
		Lerp,
		Add,
		Subtract
	}

	/// <summary>
	/// Base easing choices; INDIVIDUALTRANSITIONTYPEC below repeats them shifted by one.
	/// </summary>
	public enum TRANSITIONTYPEC
	{
		Linear=0,
		EaseIn=1,
		EaseOut=2
	}
	/// <summary>
	/// Inherit takes 0, so each shared name is one higher than in TRANSITIONTYPEC: EaseIn is 1
	/// there and 2 here.
	/// </summary>
	public enum INDIVIDUALTRANSITIONTYPEC
	{
		Inherit=0,
		Linear=1,
		EaseIn=2,
		EaseOut=3
	}

	public enum LERPTYPEC
	{
		PositionColor,
		Position,
		Color
	}

	public enum ONDONE
	{
		Inactivate,
		Destroy
	}

    /// <summary>
    /// Only this threading enum offers Automatic.
    /// </summary>
    public enum ThreadMethod
    {
        NoThreads,
        OnePerSystem,
        OneForAll,
        Automatic
    }

    public enum ThreadMethodComponent
    {
        InsideParticleCalculation,
        OnePerSystem,
        OneForAll
    }

    /// <summary>
    /// Adds Inherit at 0, so NoThreads is 1 here but 0 in ThreadMethod.
    /// </summary>
    public enum ThreadMethodLocal
    {
        Inherit,
        NoThreads,
        OnePerSystem,
        OneForAll
    }

    /// <summary>
    /// Callback signature that receives one PlaygroundEventParticle.
    /// </summary>
    public delegate void OnPlaygroundParticle(PlaygroundEventParticle particle);
}
