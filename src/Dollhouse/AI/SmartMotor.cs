/*
 * Moves a transform along a path of points with iTween and reports animation values. SetPath turns
 * nav nodes into points from the start position to the end, straightens runs whose points can be
 * reached by raycast, flattens them to y 0 and measures the length. Move is then called each
 * frame: it turns in place at the start, then advances a 0 to 1 progress by speed over length and
 * returns turn and speed values for the animator.
 */
using UnityEngine;
using System.Collections.Generic;
using Dollhouse.Mapgen;

namespace Dollhouse.AI
{
    public class SmartMotor : MonoBehaviour
    {
        [SerializeField] private LayerMask pathCheckLayers;
        [SerializeField] private float movingSpeed = 14.5f;
        [SerializeField] private float runningSpeed = 38.5f;

        private Vector3[] path;
        private State _state;
        /// <summary>
        /// Total path length from iTween; Move divides the distance per frame by it to get
        /// progress.
        /// </summary>
        private float curPathDist;
        /// <summary>
        /// Fraction of the path covered, from 0 to 1; CompletedPath is true at 1.
        /// </summary>
        private float curPathProgress;
        private float moveSpeedMod = 1;

        public bool CompletedPath
        {
            get { return curPathProgress >= 1; }
        }

        private void Awake()
        {
            _state = new State();
        }

        public void Clear()
        {
            curPathDist = 0;
            curPathProgress = 0;
            path = null;
        }

        public void SetPath(Vector3 startPos, List<NavNode> path)
        {
            if (path == null) return;
            if (path.Count == 0) return;
            // Uses the last node's own position as the end, so no extra point is appended.
            SetPath(startPos, path, path[path.Count - 1].transform.position);
        }

        /// <summary>
        /// Checks by raycasts whether path[nextIndex] can be reached from path[curIndex], hopping
        /// over hits on the Navigation layer. Returns false for an empty array, an index past the
        /// end or a Default-layer hit, and true when nothing is hit or a Navigation hit lands
        /// within 2 units of the target.
        /// </summary>
        public bool Walkable(Vector3[] path, int curIndex, int nextIndex)
        {
            if (path.Length == 0)
            {
                return false;
            }
            if (curIndex > path.Length - 1 || nextIndex > path.Length - 1)
            {
                return false;
            }
            Vector3 pathBegin = path[curIndex];
            // One extra unit of ray length so the target itself can still be hit; the value
            // shrinks by each hit distance as the ray hops forward.
            float pIndDistance = Vector3.Distance(path[curIndex], path[nextIndex]) + 1;
            RaycastHit hit;
            do
            {
                Ray ray = new Ray(pathBegin, path[nextIndex] - pathBegin);
                if (Physics.Raycast(ray, out hit, pIndDistance, pathCheckLayers))
                {
                    //If we hit the next node early but are within 1 unit of reaching it to it, do nothing.
                    if (nextIndex == path.Length - 1 && hit.distance > pIndDistance)
                    {
                        return true;
                    }
                    //If we hit the world, do not continue since we cannot walk to node
                    if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Default"))
                    {
                        return false;
                    }
                    if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Navigation"))
                    {
                        // The next ray starts from the hit object's position, not from the hit
                        // point.
                        pathBegin = hit.transform.position;
                        pIndDistance -= hit.distance;
                        if (Vector3.Distance(hit.point, path[nextIndex]) < 2)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // Nothing blocks the rest of the way, so the target is reachable.
                    return true;
                }
            }
            while (pIndDistance - hit.distance > 2);

            return false;
        }

        public void SetPath(Vector3 startPos, List<NavNode> inputPath, Vector3 endPos)
        {
            Debug.Log("Start path");
            if (inputPath == null || inputPath.Count == 0)
            {
                return;
            }
            //If the most final node in our route is not close enough, add endPos to end of route
            if (inputPath[inputPath.Count - 1].transform.position != endPos)
            {
                // With an end position different from the last node the array is start, every
                // node, then end; three nodes give five points.
                path = new Vector3[inputPath.Count + 2];
                for (int i = 0; i < path.Length; i++)
                {
                    if (i == 0)
                    {
                        path[i] = startPos;
                    }
                    else if (i == path.Length - 1)
                    {
                        path[i] = endPos;
                    }
                    else
                    {
                        path[i] = inputPath[i - 1].transform.position;
                    }
                }
            }
            else
            {
                // Here the last node is the end, so three nodes give four points.
                path = new Vector3[inputPath.Count + 1];
                for (int i = 0; i < path.Length; i++)
                {
                    if (i == 0)
                    {
                        path[i] = startPos;
                    }
                    else
                    {
                        path[i] = inputPath[i - 1].transform.position;
                    }
                }
            }

            //Check path for optimization
            int lastExcludedIndex = 0;
            int nextPoint = 1;
            // The final point is never tested as nextPoint, and point 0 is never moved, so the
            // start and end stay fixed.
            while (nextPoint < path.Length - 1)
            {
                //If path at lastExcludedIndex to endIndex are walkable, extend endIndex by 1
                if (Walkable(path, lastExcludedIndex, nextPoint))
                {
                    nextPoint++;
                }
                else
                {
                    //Optimize the path between lastExcludedIndex and endIndex + 1
                    int lastIndex = nextPoint - 1;
                    // Example: lastExcludedIndex 0 with Walkable true for 1, 2 and 3 but false for
                    // 4 gives lastIndex 3 and two intervals, so points 1 and 2 move to one and two
                    // thirds of the way from point 0 to point 3.
                    int numIntervals = lastIndex - lastExcludedIndex - 1;
                    if (numIntervals >= 1)
                    {
                        for (int i = 1; i <= numIntervals; i++)
                        {
                            float percent = (float)i / ((float)numIntervals + 1);
                            path[lastExcludedIndex + i] = Vector3.Lerp(path[lastExcludedIndex], path[lastIndex], percent);
                        }
                    }
                    // The search restarts from the point that failed, and the next check is the
                    // one after it.
                    lastExcludedIndex = nextPoint;
                    nextPoint = nextPoint + 1;
                }
            }

            //Adjust Y
            for(int i = 0; i < path.Length; i++)
            {
                // Heights are dropped, so PutOnPath keeps the figure at y 0 regardless of node
                // heights.
                path[i].y = 0;
            }

            //Setup path
            curPathDist = iTween.PathLength(path);
            // Progress resets to 0, which makes Move turn in place again before walking.
            curPathProgress = 0;
        }

        public void SetMoveSpeedModifier(float mod)
        {
            moveSpeedMod = mod;
        }

        public State Move()
        {
            // Zero animation is returned when the path is done, missing or of zero length.
            _state.animVal = Vector2.zero;
            if (curPathProgress >= 1)
            {
                return _state;
            }
            if (path == null || path.Length == 0 || curPathDist == 0)
            {
                return _state;
            }

            //Get Angle of turn
            Vector3 targetPos = iTween.PointOnPath(path, curPathProgress + 0.05f);
            Vector3 diff = targetPos - transform.position;
            // Angle to a point 5% of the path ahead; Vector3.Angle is unsigned, 0 to 180.
            float angle = Vector3.Angle(transform.forward, diff);

            //If we're at beginning of path and things are not in view, rotate to view focus
            if (curPathProgress == 0 && angle > 5)
            {
                //Animate
                transform.forward = Vector3.Lerp(transform.forward, diff, Time.deltaTime * 3f);

                // Progress stays at 0 while turning, so this branch repeats each frame until the
                // figure faces within 5 degrees.
                _state.animVal = Vector2.zero;
                return _state;
            }

            //Ensure Progress is never above 100%
            float moveDist = (movingSpeed * moveSpeedMod) * Time.deltaTime;
            // Example: speed 14.5 with the 1.5 modifier from SmartAIController and 0.02 s frames
            // gives a 0.435 unit step; on a 100 unit path that adds 0.00435 progress.
            float prog = moveDist / curPathDist;
            curPathProgress += prog;
            curPathProgress = Mathf.Clamp01(curPathProgress);

            //Move along path
            Vector3 lastPos = transform.position;
            // PutOnPath moves the transform itself, and the speed below is measured from that
            // change in position.
            iTween.PutOnPath(transform, path, curPathProgress);
            Vector3 curPos = transform.position;
            Vector3 vDiff = curPos - lastPos;

            //Update angle
            transform.forward = vDiff;

            //Calc Speed
            float curSpeed = (Vector3.Distance(lastPos, curPos) / Time.deltaTime);

            // Speed up to movingSpeed maps to 0 to 1, speed between movingSpeed and runningSpeed
            // maps to 1 to 2. With the defaults, 7.25 gives 0.5, 26.5 gives 1.5 and 21.75 gives
            // about 1.3.
            float animV = curSpeed > movingSpeed ? Mathf.Lerp(1, 2, Mathf.Clamp01((curSpeed - movingSpeed) / (runningSpeed - movingSpeed))) : Mathf.Lerp(0, 1, Mathf.Clamp01((curSpeed / movingSpeed)));
            _state.animVal.y = animV;
            // The angle is never negative, so x runs 0 to 1: 45 degrees gives 0.5 and 120 is
            // clamped to 1.
            _state.animVal.x = Mathf.Clamp(angle, -90, 90) / 90;
            return _state;
        }

        /// <summary>
        /// Returned by value from Move; the one _state field is reused and its animVal reset at
        /// each call.
        /// </summary>
        public struct State
        {
            public Vector2 animVal;
        }
    }
}
