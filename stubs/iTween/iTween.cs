// Stand-in for iTween (the iTween animation plug-in): replacement written from its callers. A tween
// is a component on its target that moves it frame by frame (game time) with the chosen easing and
// removes itself at the end; the path functions compute a Catmull-Rom curve through the nodes.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeInOutCubic,
		easeInOutSine,
		easeOutBounce,
		spring
	}

	private enum Kind
	{
		Move,
		Rotate,
		Shake
	}

	private Kind kind;
	private float duration;
	private EaseType easeType;
	private float elapsed;
	private bool stopped;
	private int frame;
	private Vector3 fromPosition;
	private Vector3 toPosition;
	private Quaternion fromRotation;
	private Quaternion toRotation;
	private Vector3 shakeAmount;

	/// <summary>
	/// Pairs of name and value, names lowercased.
	/// </summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i].ToString().ToLowerInvariant()] = args[i + 1];
		}
		return table;
	}

	/// <summary>
	/// "position": a Transform (its position now) or a Vector3, in world space.
	/// </summary>
	public static void MoveTo(GameObject target, Hashtable args)
	{
		iTween tween = Launch(target, Kind.Move, args);
		tween.fromPosition = target.transform.position;
		tween.toPosition = ReadPosition(args, tween.fromPosition);
		tween.Apply();
	}

	/// <summary>
	/// "rotation": a Transform (its rotation now) or a Vector3 of Euler angles, in world space.
	/// </summary>
	public static void RotateTo(GameObject target, Hashtable args)
	{
		iTween tween = Launch(target, Kind.Rotate, args);
		tween.fromRotation = target.transform.rotation;
		tween.toRotation = tween.fromRotation;
		object rotation = args["rotation"];
		if (rotation is Transform)
		{
			tween.toRotation = ((Transform)rotation).rotation;
		}
		else if (rotation is Vector3)
		{
			tween.toRotation = Quaternion.Euler((Vector3)rotation);
		}
		tween.Apply();
	}

	/// <summary>
	/// Shakes by up to "x", "y", "z" around the current position, fading out; back in place at the end.
	/// </summary>
	public static void ShakePosition(GameObject target, Hashtable args)
	{
		iTween tween = Launch(target, Kind.Shake, args);
		tween.fromPosition = target.transform.position;
		tween.shakeAmount = new Vector3(ReadFloat(args, "x", 0f), ReadFloat(args, "y", 0f), ReadFloat(args, "z", 0f));
	}

	/// <summary>
	/// Stops every tween on the target where it is.
	/// </summary>
	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.Finish();
		}
	}

	/// <summary>
	/// Length of the curve through the nodes, from 20 straight pieces per stretch between nodes.
	/// </summary>
	public static float PathLength(Vector3[] path)
	{
		if (path == null || path.Length < 2)
		{
			return 0f;
		}
		int steps = (path.Length - 1) * 20;
		float length = 0f;
		Vector3 previous = PointOnPath(path, 0f);
		for (int i = 1; i <= steps; i++)
		{
			Vector3 next = PointOnPath(path, (float)i / steps);
			length += Vector3.Distance(previous, next);
			previous = next;
		}
		return length;
	}

	/// <summary>
	/// Point at "percent" of the way along the Catmull-Rom curve through the nodes (each stretch
	/// between two nodes takes an equal share of the percent). Beyond 0..1 the end stretches go on.
	/// </summary>
	public static Vector3 PointOnPath(Vector3[] path, float percent)
	{
		if (path == null || path.Length == 0)
		{
			return Vector3.zero;
		}
		int sections = path.Length - 1;
		if (sections == 0)
		{
			return path[0];
		}

		int section = Mathf.Clamp(Mathf.FloorToInt(percent * sections), 0, sections - 1);
		float u = percent * sections - section;
		// The curve is extended past both ends by mirroring the neighbour node.
		Vector3 a = section == 0 ? path[0] + (path[0] - path[1]) : path[section - 1];
		Vector3 b = path[section];
		Vector3 c = path[section + 1];
		Vector3 d = section + 2 < path.Length ? path[section + 2] : path[sections] + (path[sections] - path[sections - 1]);
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u)
			+ (2f * a - 5f * b + 4f * c - d) * (u * u)
			+ (-a + c) * u
			+ 2f * b);
	}

	public static void PutOnPath(Transform target, Vector3[] path, float percent)
	{
		target.position = PointOnPath(path, percent);
	}

	private static iTween Launch(GameObject target, Kind kind, Hashtable args)
	{
		// A new tween of a kind replaces the running one of that kind, as the plug-in does.
		foreach (iTween running in target.GetComponents<iTween>())
		{
			if (running.kind == kind && !running.stopped)
			{
				running.Finish();
			}
		}
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.duration = ReadFloat(args, "time", 1f);
		tween.easeType = args["easetype"] is EaseType ? (EaseType)args["easetype"] : EaseType.linear;
		return tween;
	}

	private static float ReadFloat(Hashtable args, string name, float fallback)
	{
		object value = args[name];
		return value == null ? fallback : System.Convert.ToSingle(value);
	}

	private static Vector3 ReadPosition(Hashtable args, Vector3 fallback)
	{
		object position = args["position"];
		if (position is Transform)
		{
			return ((Transform)position).position;
		}
		if (position is Vector3)
		{
			return (Vector3)position;
		}
		return fallback;
	}

	private void Update()
	{
		if (stopped)
		{
			return;
		}
		elapsed += Time.deltaTime;
		frame++;
		Apply();
	}

	// Sets the target to where the tween is now; at the end, to its end value, and removes the tween.
	private void Apply()
	{
		float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
		float eased = Ease(easeType, t);
		switch (kind)
		{
			case Kind.Move:
				transform.position = fromPosition + (toPosition - fromPosition) * eased;
				break;
			case Kind.Rotate:
				transform.rotation = Quaternion.SlerpUnclamped(fromRotation, toRotation, eased);
				break;
			case Kind.Shake:
				// Alternating sides each frame, shrinking to nothing.
				float side = frame % 2 == 0 ? 1f : -1f;
				transform.position = t >= 1f ? fromPosition : fromPosition + shakeAmount * ((1f - t) * side);
				break;
		}
		if (t >= 1f)
		{
			Finish();
		}
	}

	private void Finish()
	{
		stopped = true;
		Destroy(this);
	}

	private static float Ease(EaseType type, float t)
	{
		switch (type)
		{
			case EaseType.easeInOutCubic:
				return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(2f - 2f * t, 3f) / 2f;
			case EaseType.easeInOutSine:
				return (1f - Mathf.Cos(Mathf.PI * t)) / 2f;
			case EaseType.easeOutBounce:
				return Bounce(t);
			case EaseType.spring:
				// Overshoots and settles: a cosine wave damped to nothing at t = 1.
				return 1f - Mathf.Pow(1f - t, 3f) * Mathf.Cos(t * 2.5f * Mathf.PI);
			default:
				return t;
		}
	}

	// Four falling parabolas, each bounce lower than the last, touching 1 at the end.
	private static float Bounce(float t)
	{
		const float k = 7.5625f;
		if (t < 1f / 2.75f)
		{
			return k * t * t;
		}
		if (t < 2f / 2.75f)
		{
			t -= 1.5f / 2.75f;
			return k * t * t + 0.75f;
		}
		if (t < 2.5f / 2.75f)
		{
			t -= 2.25f / 2.75f;
			return k * t * t + 0.9375f;
		}
		t -= 2.625f / 2.75f;
		return k * t * t + 0.984375f;
	}
}
