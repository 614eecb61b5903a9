/*
 * Controls a cutscene monster. Start caches the API, the child motion controller and its starting
 * local position. Setup then spawns the persona's monster prefab as a child and drives it from the
 * motion controller's Animator through a DuplicateAnimatorState, so it must run before Show or
 * Stop. SetNextRoute walks the fixed pace routes in turn, and GoOutTheDoor sends the walker to a
 * distant hall before deactivating and cleaning up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dollhouse.Mapgen;

namespace Dollhouse.AI {
    public class CutSceneMonsterController : MonoBehaviour {
        DollhouseAPI _api;
        AIMotionController motionController;

        DuplicateAnimatorState dupper;

        int curRouteId = 0;
        [SerializeField] List<NavNode> paceRoute0 = new List<NavNode>();
        [SerializeField] List<NavNode> paceRoute1 = new List<NavNode>();
        [SerializeField] List<NavNode> paceRoute2 = new List<NavNode>();
        [SerializeField] List<NavNode> paceRoute3 = new List<NavNode>();

        MonsterScareType curScareType;
        public MonsterScareType scareType {
            get { return curScareType; }
        }

        Vector3 walkerPosition;

        // Use this for initialization
        void Start() {
            _api = Singleton<DollhouseAPI>.Instance;
            motionController = GetComponentInChildren<AIMotionController>();
            walkerPosition = motionController.transform.localPosition;

        }

        public void Setup() {
            // Restoring the saved local position lets Setup run again after an earlier cutscene
            // has moved the walker.
            motionController.transform.localPosition = walkerPosition;
            gameObject.SetActive(true);

            // The scare type comes from the pursuer persona, except on the Hoosegow theme.
            curScareType = _api.swarmManager.KillableScareType(_api.levelProgress.pursuerPersona);
            if (_api.mapgen.CurMapTheme == MapThemeType.Hoosegow)
            {
                curScareType = MonsterScareType.Prison; // Force monster scare type to always be prison for the prison level
            }
            GameObject specialMonster = _api.swarmManager.GetMonsterPrefab(curScareType);
            Texture2D monsterTexture = _api.swarmManager.GetMonsterTexture(curScareType);

            if (specialMonster == null) {
                Debug.LogWarning("Missing monster mirror prefab for :" + _api.levelProgress.pursuerPersona);
            }

            GameObject monsterInstance = Instantiate(specialMonster, transform.position, transform.rotation);
            monsterInstance.transform.SetParent(transform);

            // The prefab's own DuplicateAnimatorState is reused if it has one; otherwise one is
            // added.
            dupper = monsterInstance.GetComponent<DuplicateAnimatorState>();
            if (dupper == null) {
                dupper = monsterInstance.AddComponent<DuplicateAnimatorState>();
            }

            if (monsterTexture != null)
            {
                dupper.UseMonsterTexture(monsterTexture, null);
            }

            // Renderers on the Player or Monster layers, including inactive ones, move to the
            // ReflectionOnly layer.
            Renderer[] renderers = dupper.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer r in renderers) {
                if (r.gameObject.layer == LayerMask.NameToLayer("Player") || r.gameObject.layer == LayerMask.NameToLayer("Monster")) {
                    r.gameObject.layer = LayerMask.NameToLayer("ReflectionOnly");
                }
            }

			// The clone takes the motion controller's Animator as its target, is scaled to 1.2 and
			// starts a 0.25 second hide.
			dupper.targetAnimator = motionController.GetComponent<Animator>();
            dupper.bypassAnimator = true;

			dupper.transform.localScale = Vector3.one * 1.2f;

			dupper.Hide (0.25f);
        }

        public void Stop() {
            // An empty path halts the walker before the reveal.
            motionController.SetPath(new List<NavNode>(), false);

            Show();
        }

        public void Show(float duration = 1f) {
            Debug.Log("Showing Monster Identity");
            dupper.Show(duration);
        }

        public void CleanUp() {
            if (dupper)
			{
				// Only the spawned monster is destroyed; the walker stays for the next Setup.
				Destroy(dupper.gameObject);
			}

            motionController.SetPath(new List<NavNode>(), false);
        }

        // Pace Routes are HARDCODED paths that the Monster takes after they reveal themselves
        public void SetNextRoute()
        {
            // Each call picks the route for the current id and then advances it, cycling 0, 1, 2,
            // 3 and back to 0. Every pace route is passed with true, unlike the false used for the
            // other paths.
            switch (curRouteId) {
                case 0: {
                    motionController.SetPath(paceRoute0, true);
                    break;
                }
                case 1: {
                    motionController.SetPath(paceRoute1, true);
                    break;
                }
                case 2: {
                    motionController.SetPath(paceRoute2, true);
                    break;
                }
                case 3: {
                    motionController.SetPath(paceRoute3, true);
                    break;
                }
            }

            curRouteId++;
            if (curRouteId > 3) {
                curRouteId = 0;
            }
        }

        public void SetLookTarget(Transform target) {
            motionController.SetLookTarget(target);
        }

        public void GoOutTheDoor() {
            NavNode closestNode = _api.mapgen.GetClosestNavNode(transform.position);

            // The hall search is seeded from the closest nav node's position, with four map block
            // units and infinity as its other arguments.
            MapNode nextHall = _api.mapgen.GetRandomHallNode(closestNode.transform.position, _api.mapgen.MapBlockUnit * 4, float.PositiveInfinity);

            if (closestNode != null && nextHall != null) {
                StartCoroutine(_MonsterPathOut(closestNode, _api.mapgen.GetClosestNavNode(nextHall)));
            }
        }

        IEnumerator _MonsterPathOut(NavNode startNode, NavNode stopNode) {
            List<NavNode> path = null;

            // Waits for the path search to finish and receives the path through the callback.
            yield return StartCoroutine(Helpers.FindPath(_api, startNode, stopNode, (returnedPath) => {
                path = returnedPath;
            }));

            motionController.SetPath(path, false);

            // The monster walks for 20 seconds; then its path is cleared and the object is
            // deactivated and cleaned up.
            yield return new WaitForSeconds(20f);

            motionController.SetPath(new List<NavNode>(), false);

            gameObject.SetActive(false);
            CleanUp();
        }
    }
}
