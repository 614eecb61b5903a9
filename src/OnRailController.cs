/*
 * Moves this object along a list of RailPoint targets, blending position, rotation and scale into
 * each target over that point's duration inside the _RailControl coroutine. StartRail and StopRail
 * manage that coroutine through the shared _RailIEnu handle. curPoint and reversed keep the
 * progress along the rail between runs. At either end, the OnRailType decides whether the object
 * turns back, wraps to the other end, jumps there, or stops.
 */
using UnityEngine;
using System.Collections;



/// <summary>
/// One stop on the rail: the transform to match and the seconds taken to reach it.
/// </summary>
[System.Serializable]
public class RailPoint
{
	public Transform target;
	public float duration;
}



public class OnRailController : MonoBehaviour
{
	[Header("Control Variables")]
	[SerializeField] private OnRailType type;
	[SerializeField] private bool onStart;
	[SerializeField] private bool reversed;

	[SerializeField]
	private RailPoint[] transformations;
	private int curPoint;

	private IEnumerator _RailIEnu;

	private void Start()
	{
		curPoint = 0;
		// Overrides any inspector value, so every rail begins moving forward.
		reversed = false;
		if (onStart) { StartRail(); }
	}

	public void StartRail(bool restart = false)
	{
		if (restart)
		{
			// A restart drops the running pass and begins again from point 0; without restart, a
			// call while a pass is running does nothing.
			if (_RailIEnu != null) { StopCoroutine(_RailIEnu); _RailIEnu = null; }
			curPoint = 0;
		}
		if (_RailIEnu == null) 
		{ 
			_RailIEnu = _RailControl(); 
			StartCoroutine(_RailIEnu);
		}
	}

	public void StopRail(bool cleanup = true)
	{
		if (_RailIEnu != null)
		{
			StopCoroutine(_RailIEnu);
			_RailIEnu = null;
			if (cleanup)
			{
				// Cleanup snaps the object onto the first point and clears progress; with cleanup
				// false, progress is kept, so StartRail resumes from curPoint.
				if (transformations.Length > 0)
				{
					transform.position = transformations[0].target.position;
					transform.eulerAngles = transformations[0].target.eulerAngles;
					transform.localScale = transformations[0].target.localScale;
				}
				curPoint = 0;
				reversed = false;
			}
		}
	}

	private IEnumerator _RailControl()
	{
		Transform target = null;
		Vector3 curPos = Vector3.zero, curRot = Vector3.zero, curSca = Vector3.one;
		float duration = 0, timer = 0;
		bool runRail = true;
		if ((curPoint >= 0) && (curPoint < transformations.Length))
		{
			if 	((transformations[curPoint].target.position == transform.position) &&
				(transformations[curPoint].target.eulerAngles == transform.eulerAngles) &&
				(transformations[curPoint].target.localScale == transform.localScale))
				{
					// If the object already sits exactly on the current point, the first leg goes
					// to the next point instead of spending duration with no motion.
					if (reversed) { curPoint--; } else { curPoint++; }
				}
			RailPoint tTrans  = transformations[curPoint];
			duration		= tTrans.duration;
			target			= tTrans.target;
			curPos			= transform.position;
			curRot			= transform.eulerAngles;
			curSca			= transform.localScale;
		}
		else
		{ runRail = false; }

		while (runRail)
		{
			timer			= Time.time + duration;

			while (timer >= Time.time)
			{
				// frac climbs from 0 to 1 as the leg's duration runs out.
				float frac		= (Time.time + duration - timer) / duration;
				// Position and scale move in a straight line; rotation takes the shortest way
				// round, including across the 0/360 wrap.
				Vector3 tv3		= Vector3.Lerp(curPos, target.position, frac);
				transform.position = tv3;
				transform.rotation = Quaternion.Slerp(Quaternion.Euler(curRot), target.rotation, frac);
				tv3				= Vector3.Lerp(curSca, target.localScale, frac);
				transform.localScale = tv3;
				yield return new WaitForEndOfFrame();
			}
			transform.position			= target.position;
			transform.eulerAngles		= target.eulerAngles;
			transform.localScale		= target.localScale;
			if (reversed)
			{
				curPoint--;
				if (curPoint < 0)
				{
					switch (type)
					{
						case OnRailType.BOUNCE:
							reversed	= !reversed;
							curPoint	+= 2;
							break;
						case OnRailType.REPEAT:
							curPoint	= transformations.Length - 1;
							break;
						case OnRailType.REPEAT_JUMP:
							curPoint	= transformations.Length - 1;
							transform.position		= transformations[curPoint].target.position;
							transform.eulerAngles	= transformations[curPoint].target.eulerAngles;
							transform.localScale	= transformations[curPoint].target.localScale;
							curPoint--;
							break;
						case OnRailType.NONE:
						default:
							{
								runRail = false;
								break;
							}
					}
				}
			}
			else
			{
				// With four points, BOUNCE turns 4 into 2 and reverses, so the next leg runs from
				// 3 to 2. REPEAT blends from the last point back to 0, REPEAT_JUMP puts the object
				// on point 0 and heads for 1, and NONE ends the pass.
				curPoint++;
				if (curPoint == transformations.Length)
				{
					switch (type)
					{
						case OnRailType.BOUNCE:
							reversed	= !reversed;
							curPoint	-= 2;
							break;
						case OnRailType.REPEAT:
							curPoint = 0;
							break;
						case OnRailType.REPEAT_JUMP:
							curPoint = 0;
							transform.position = transformations[curPoint].target.position;
							transform.eulerAngles = transformations[curPoint].target.eulerAngles;
							transform.localScale = transformations[curPoint].target.localScale;
							curPoint++;
							break;
						case OnRailType.NONE:
						default:
							{
								runRail = false;
								break;
							}
					}
				}
			}
			if ((curPoint >= 0) && (curPoint < transformations.Length))
			{
				RailPoint tTrans = transformations[curPoint];
				duration		= tTrans.duration;
				target			= tTrans.target;
				curPos			= transform.position;
				curRot			= transform.eulerAngles;
				curSca			= transform.localScale;
			}
		}
		// Clearing the handle lets a later StartRail begin a new pass.
		_RailIEnu = null;
	}
}
