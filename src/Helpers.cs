using System;
using System.Collections;
using System.Collections.Generic;
using Dollhouse;
using Dollhouse.AI;
using Dollhouse.Mapgen;
using Priority_Queue;
using UnityEngine;

/// <summary>
/// Shared helpers of the game scripts: loaded augment and ability lookups on a player's network
/// state, camera visibility tests, map path searches, list shuffling and sorting, conversions
/// between map space (x, y) and world space (x, z), and small material, texture and UI utilities.
/// </summary>
public static class Helpers
{
    /// <summary>
    /// Render modes of a standard-shader material; the values are the shader's "_Mode" numbers.
    /// </summary>
    public enum BlendMode
    {
        Cutout = 1,
        Fade = 2,
    }

    #region Augments and abilities

    /// <summary>
    /// True when the player's loaded augments hold the augment with this id of this kind. The
    /// loaded augments are the parallel arrays invBottles.augmentIDs / augmentTypes (free slots
    /// hold -1); a character's own upgrade is loaded as the augment whose id is the character id.
    /// Without an id (-1), any loaded augment of the kind counts.
    /// </summary>
    public static bool LoadedAugment(IPlayerState state, PlayerUpgradeType type, int id = -1)
    {
        if (state == null || state.invBottles == null) return false;

        var ids = state.invBottles.augmentIDs;
        var types = state.invBottles.augmentTypes;
        for (int i = 0; i < ids.Length && i < types.Length; i++)
        {
            if (types[i] == (int)type && ids[i] >= 0 && (id < 0 || ids[i] == id)) return true;
        }
        return false;
    }

    /// <summary>
    /// As above for a player entity; false for no entity or an entity that is not a player.
    /// </summary>
    public static bool LoadedAugment(BoltEntity entity, PlayerUpgradeType type, int id = -1)
    {
        if (entity == null || !entity.StateIs<IPlayerState>()) return false;
        return LoadedAugment(entity.GetState<IPlayerState>(), type, id);
    }

    /// <summary>
    /// The server time at which the player last used the ability with this id, read from the
    /// parallel arrays invBottles.abilityIDs / abilityLastUseTime; -1 (never used) when the
    /// ability is not loaded or the entity is not a player.
    /// </summary>
    public static float AbilityLastUsedTime(BoltEntity entity, int abilityID)
    {
        if (entity == null || !entity.StateIs<IPlayerState>()) return -1f;

        IPlayerState state = entity.GetState<IPlayerState>();
        var ids = state.invBottles.abilityIDs;
        var times = state.invBottles.abilityLastUseTime;
        for (int i = 0; i < ids.Length && i < times.Length; i++)
        {
            if (ids[i] == abilityID) return times[i];
        }
        return -1f;
    }

    #endregion

    #region Detective evidence

    // Each evidence group of DetectionTypes has eleven members; a kind's value picks its member.
    private const int EvidenceGroupSize = 11;

    private static DetectionTypes Evidence(DetectionTypes first, int index)
    {
        return (DetectionTypes)((int)first + Mathf.Clamp(index, 0, EvidenceGroupSize - 1));
    }

    /// <summary>
    /// The mannequin penalty evidence of a level theme (the first theme after None is
    /// MANNI_PENALTY_1).
    /// </summary>
    public static DetectionTypes GetDetectiveType(MapThemeType theme)
    {
        return Evidence(DetectionTypes.MANNI_PENALTY_1, (int)theme - 1);
    }

    /// <summary>
    /// The evidence of a mannequin kind (MANNI_1 for the first kind).
    /// </summary>
    public static DetectionTypes GetDetectiveType(MannequinType type)
    {
        return Evidence(DetectionTypes.MANNI_1, (int)type);
    }

    /// <summary>
    /// The evidence of an illusion wall kind (ILLUSION_WALLS_1 for the first kind).
    /// </summary>
    public static DetectionTypes GetDetectiveType(IllusionWallType type)
    {
        return Evidence(DetectionTypes.ILLUSION_WALLS_1, (int)type);
    }

    /// <summary>
    /// The evidence of a pursuer kind (MONSTER_1 for the first kind; kinds past the eleventh
    /// share MONSTER_11).
    /// </summary>
    public static DetectionTypes MonsterScareTypeToDetectionType(MonsterScareType type)
    {
        return Evidence(DetectionTypes.MONSTER_1, (int)type);
    }

    #endregion

    #region Camera visibility

    /// <summary>
    /// True when any corner or the centre of the bounds projects inside the camera's view
    /// (in front of it and within the viewport), or the camera is inside the bounds.
    /// </summary>
    public static bool IsInViewportOf(this Bounds bounds, Camera cam)
    {
        if (cam == null) return false;
        if (bounds.Contains(cam.transform.position)) return true;

        Vector3 c = bounds.center;
        Vector3 e = bounds.extents;
        if (InViewport(cam, c)) return true;
        for (int i = 0; i < 8; i++)
        {
            Vector3 corner = new Vector3(
                c.x + ((i & 1) == 0 ? -e.x : e.x),
                c.y + ((i & 2) == 0 ? -e.y : e.y),
                c.z + ((i & 4) == 0 ? -e.z : e.z));
            if (InViewport(cam, corner)) return true;
        }
        return false;
    }

    public static bool IsInViewportOf(this Collider col, Camera cam)
    {
        return col != null && IsInViewportOf(col.bounds, cam);
    }

    public static bool IsInViewportOf(this Renderer renderer, Camera cam)
    {
        return renderer != null && IsInViewportOf(renderer.bounds, cam);
    }

    private static bool InViewport(Camera cam, Vector3 worldPos)
    {
        Vector3 v = cam.WorldToViewportPoint(worldPos);
        return v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f;
    }

    /// <summary>
    /// True when nothing on the layers stands between the camera and the collider's centre: a
    /// ray from the camera towards it hits nothing before it, or hits the collider (or its
    /// children) first.
    /// </summary>
    public static bool IsVisibleFrom(this Collider col, Camera cam, int layerMask = Physics.DefaultRaycastLayers)
    {
        if (col == null || cam == null) return false;
        return LineOfSight(cam.transform.position, col.bounds.center, col.transform, layerMask);
    }

    /// <summary>
    /// As above for a rigidbody: the first hit must belong to the rigidbody's object.
    /// </summary>
    public static bool IsVisibleFrom(this Rigidbody body, Camera cam, int layerMask = Physics.DefaultRaycastLayers)
    {
        if (body == null || cam == null) return false;
        return LineOfSight(cam.transform.position, body.transform.position, body.transform, layerMask);
    }

    private static bool LineOfSight(Vector3 from, Vector3 to, Transform target, int layerMask)
    {
        Vector3 dir = to - from;
        float dist = dir.magnitude;
        if (dist <= 0f) return true;

        RaycastHit hit;
        if (!Physics.Raycast(from, dir / dist, out hit, dist, layerMask)) return true;
        return hit.transform != null && (hit.transform == target || hit.transform.IsChildOf(target));
    }

    /// <summary>
    /// True when the point is in front of the camera and inside the central part of its view
    /// that the factor keeps (1: the whole viewport, 0.5: the middle half).
    /// </summary>
    public static bool WithinFOV(Camera cam, Vector3 worldPos, float fovFactor)
    {
        if (cam == null) return false;
        Vector3 v = cam.WorldToViewportPoint(worldPos);
        float half = 0.5f * fovFactor;
        return v.z > 0f && Mathf.Abs(v.x - 0.5f) <= half && Mathf.Abs(v.y - 0.5f) <= half;
    }

    public static bool WithinFOV(Camera cam, GameObject target, float fovFactor)
    {
        return target != null && WithinFOV(cam, target.transform.position, fovFactor);
    }

    /// <summary>
    /// True when the ray through the centre of the camera's view (the cursor) meets the
    /// collider's bounds within the range.
    /// </summary>
    public static bool WithinCursorRange(Camera cam, Collider col, float range)
    {
        if (cam == null || col == null) return false;
        Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        float enter;
        return RayHitsBounds(ray, col.bounds, out enter) && enter <= range;
    }

    /// <summary>
    /// True when the collider's centre shows near the middle of the view (within the tolerance,
    /// in viewport units, of the centre) and in front of the camera, and nothing on the mask
    /// lies between the camera and it. The map is where the collider stands (unused by the test).
    /// </summary>
    public static bool VisualProximityCheck(MapGenerator mapgen, Camera cam, Collider col, float tolerance, LayerMask mask)
    {
        if (cam == null || col == null) return false;

        Vector3 center = col.bounds.center;
        Vector3 v = cam.WorldToViewportPoint(center);
        if (v.z <= 0f) return false;
        if (Vector2.Distance(new Vector2(v.x, v.y), new Vector2(0.5f, 0.5f)) > tolerance) return false;

        Vector3 from = cam.transform.position;
        Vector3 dir = center - from;
        float dist = dir.magnitude;
        if (dist <= 0f) return true;

        RaycastHit hit;
        if (!Physics.Raycast(from, dir / dist, out hit, dist, mask)) return true;
        return hit.transform != null && (hit.transform == col.transform || hit.transform.IsChildOf(col.transform));
    }

    // Slab test of a ray against an axis-aligned box; enter is the distance along the ray.
    private static bool RayHitsBounds(Ray ray, Bounds b, out float enter)
    {
        float tMin = 0f;
        float tMax = float.MaxValue;
        Vector3 o = ray.origin;
        Vector3 d = ray.direction;
        Vector3 min = b.min;
        Vector3 max = b.max;
        for (int axis = 0; axis < 3; axis++)
        {
            float oa = o[axis], da = d[axis];
            if (Mathf.Abs(da) < 1e-8f)
            {
                if (oa < min[axis] || oa > max[axis]) { enter = 0f; return false; }
                continue;
            }
            float t1 = (min[axis] - oa) / da;
            float t2 = (max[axis] - oa) / da;
            if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
            tMin = Mathf.Max(tMin, t1);
            tMax = Mathf.Min(tMax, t2);
            if (tMin > tMax) { enter = 0f; return false; }
        }
        enter = tMin;
        return true;
    }

    #endregion

    #region Map paths

    /// <summary>
    /// Coroutine: finds the shortest chain of nav nodes from start to end (A* over
    /// NavNode.connectedTo, costs are world distances) and hands it, start and end included, to
    /// the callback; null when the end cannot be reached or a node is missing.
    /// </summary>
    public static IEnumerator FindPath(DollhouseAPI api, NavNode start, NavNode end, Action<List<NavNode>> callback)
    {
        List<NavNode> path = null;
        if (start != null && end != null)
        {
            var open = new SimplePriorityQueue<NavNode>();
            var cameFrom = new Dictionary<NavNode, NavNode>();
            var cost = new Dictionary<NavNode, float>();
            var closed = new HashSet<NavNode>();
            Vector3 goal = end.transform.position;

            cost[start] = 0f;
            open.Enqueue(start, Vector3.Distance(start.transform.position, goal));
            while (open.Count > 0)
            {
                NavNode cur = open.Dequeue();
                if (cur == end)
                {
                    path = new List<NavNode>();
                    for (NavNode n = end; n != null; n = cameFrom.ContainsKey(n) ? cameFrom[n] : null)
                    {
                        path.Add(n);
                    }
                    path.Reverse();
                    break;
                }
                closed.Add(cur);

                foreach (NavNode next in cur.connectedTo)
                {
                    if (next == null || closed.Contains(next)) continue;
                    float c = cost[cur] + Vector3.Distance(cur.transform.position, next.transform.position);
                    if (cost.ContainsKey(next) && c >= cost[next]) continue;

                    cost[next] = c;
                    cameFrom[next] = cur;
                    float priority = c + Vector3.Distance(next.transform.position, goal);
                    if (open.Contains(next)) open.UpdatePriority(next, priority);
                    else open.Enqueue(next, priority);
                }
            }
        }

        if (callback != null) callback(path);
        yield break;
    }

    /// <summary>
    /// The number of steps along map node connections between two map nodes (0 for the same
    /// node); int.MaxValue when either is missing or there is no way between them.
    /// </summary>
    public static int ShortestPathDistance(MapNode from, MapNode to)
    {
        if (from == null || to == null) return int.MaxValue;
        if (from == to) return 0;

        var depth = new Dictionary<MapNode, int>();
        var queue = new Queue<MapNode>();
        depth[from] = 0;
        queue.Enqueue(from);
        while (queue.Count > 0)
        {
            MapNode cur = queue.Dequeue();
            foreach (NodeConnector link in cur.connected)
            {
                MapNode next = link.to;
                if (next == null || depth.ContainsKey(next)) continue;
                depth[next] = depth[cur] + 1;
                if (next == to) return depth[next];
                queue.Enqueue(next);
            }
        }
        return int.MaxValue;
    }

    /// <summary>
    /// As above between the map nodes under two world positions.
    /// </summary>
    public static int ShortestPathDistance(MapGenerator mapgen, Vector3 from, Vector3 to)
    {
        if (mapgen == null) return int.MaxValue;
        return ShortestPathDistance(mapgen.GetMapNode(from), mapgen.GetMapNode(to));
    }

    /// <summary>
    /// A cheap lower bound of ShortestPathDistance: the grid (Manhattan) distance between the
    /// nodes' map coordinates; float.MaxValue when either node is missing.
    /// </summary>
    public static float PathCostEstimate(MapNode from, MapNode to)
    {
        if (from == null || to == null) return float.MaxValue;
        Vector2 d = from.coordinates - to.coordinates;
        return Mathf.Abs(d.x) + Mathf.Abs(d.y);
    }

    private static readonly Vector3[] Directions = { Vector3.forward, Vector3.right, Vector3.back, Vector3.left };

    /// <summary>
    /// The four level directions (unit vectors along x and z) that none of the given directions
    /// points along.
    /// </summary>
    public static HashSet<Vector3> OtherDirections(HashSet<Vector3> taken)
    {
        var result = new HashSet<Vector3>();
        foreach (Vector3 dir in Directions)
        {
            bool used = false;
            if (taken != null)
            {
                foreach (Vector3 t in taken)
                {
                    Vector3 flat = new Vector3(t.x, 0f, t.z);
                    if (flat.sqrMagnitude > 0f && Vector3.Dot(flat.normalized, dir) > 0.7f)
                    {
                        used = true;
                        break;
                    }
                }
            }
            if (!used) result.Add(dir);
        }
        return result;
    }

    #endregion

    #region Lists

    /// <summary>
    /// Shuffles the list in place (Fisher-Yates with UnityEngine.Random, so a seeded state gives
    /// the same order) and returns it.
    /// </summary>
    public static List<T> Shuffle<T>(this List<T> list)
    {
        if (list == null) return null;
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
        return list;
    }

    /// <summary>
    /// A new list of the objects ordered from the nearest to the farthest from the position.
    /// </summary>
    public static List<GameObject> SortByDist(Vector3 pos, List<GameObject> objects)
    {
        var sorted = new List<GameObject>(objects);
        sorted.Sort((a, b) => Vector3.Distance(pos, a.transform.position).CompareTo(Vector3.Distance(pos, b.transform.position)));
        return sorted;
    }

    public static List<GameObject> SortByDist(GameObject origin, List<GameObject> objects)
    {
        return SortByDist(origin.transform.position, objects);
    }

    #endregion

    #region Space conversions

    /// <summary>
    /// World (x, y, z) to map space (x, z).
    /// </summary>
    public static Vector2 Vec3toVec2(Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }

    /// <summary>
    /// Map space (x, y) to world (x, 0, y).
    /// </summary>
    public static Vector3 Vec2toVec3(Vector2 v)
    {
        return new Vector3(v.x, 0f, v.y);
    }

    /// <summary>
    /// The anchored position that <paramref name="to"/> needs for its pivot to sit on the centre
    /// of <paramref name="from"/> (both under the same canvas; rotation is not taken into account).
    /// </summary>
    public static Vector2 SwitchToRectTransform(RectTransform from, RectTransform to)
    {
        Vector3 worldCenter = from.TransformPoint(from.rect.center);
        Vector3 local = to.InverseTransformPoint(worldCenter);
        Vector3 scale = to.localScale;
        return to.anchoredPosition + new Vector2(local.x * scale.x, local.y * scale.y);
    }

    #endregion

    #region Assets

    /// <summary>
    /// The bounds that hold every renderer under the object; a zero-size box at its position
    /// when it has none.
    /// </summary>
    public static Bounds GetCompoundBounds(Transform root)
    {
        Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0) return new Bounds(root.position, Vector3.zero);

        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }
        return bounds;
    }

    /// <summary>
    /// A copy of the texture turned upside down (rows in reverse order).
    /// </summary>
    public static Texture2D FlipTexture(Texture2D original)
    {
        int w = original.width;
        int h = original.height;
        Color32[] src = original.GetPixels32();
        Color32[] dst = new Color32[src.Length];
        for (int y = 0; y < h; y++)
        {
            Array.Copy(src, y * w, dst, (h - 1 - y) * w, w);
        }

        Texture2D flipped = new Texture2D(w, h);
        flipped.SetPixels32(dst);
        flipped.Apply();
        return flipped;
    }

    /// <summary>
    /// The path to load the asset with Resources.Load. Assets here sit at the root of the
    /// resources, so the path is the asset's name; empty for no asset.
    /// </summary>
    public static string GetResourcePath(UnityEngine.Object asset)
    {
        return asset == null ? string.Empty : asset.name;
    }

    /// <summary>
    /// Switches a standard-shader material to the render mode: blend factors, depth writes,
    /// alpha keywords and render queue as the shader expects for that mode.
    /// </summary>
    public static void ChangeRenderMode(this Material material, BlendMode mode)
    {
        material.SetFloat("_Mode", (float)mode);
        switch (mode)
        {
            case BlendMode.Cutout:
                material.SetInt("_SrcBlend", 1);   // Rendering.BlendMode.One
                material.SetInt("_DstBlend", 0);   // Rendering.BlendMode.Zero
                material.SetInt("_ZWrite", 1);
                material.EnableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 2450;       // alpha test queue
                break;
            case BlendMode.Fade:
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;       // transparent queue
                break;
        }
    }

    #endregion
}
