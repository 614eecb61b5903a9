// Stand-in for UnityEngine.Animator (Unity engine): plain replacement. Keeps its parameters (listed
// as they are first used, by name or by StringToHash id), layer weights, speed, culling mode,
// controller and the state last played per layer, and reports them back. Nothing is animated and no
// IK pass runs. Bones are the transforms of the animator's hierarchy named after them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Names behind the ids StringToHash has given, so parameters set by id can be listed by name.
        static readonly Dictionary<int, string> s_HashNames = new Dictionary<int, string>();

        // Run-time state: a copy made by Instantiate starts without it, as in the engine.
        [NonSerialized]
        readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        [NonSerialized]
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        [NonSerialized]
        readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();
        [NonSerialized]
        readonly Dictionary<HumanBodyBones, Transform> m_Bones = new Dictionary<HumanBodyBones, Transform>();

        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; } = AnimatorCullingMode.AlwaysAnimate;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>CRC-32 of the name's UTF-8 bytes.</summary>
        public static int StringToHash(string name)
        {
            int id = StringHash.Crc32(name);
            lock (s_HashNames)
                s_HashNames[id] = name;
            return id;
        }

        /// <summary>The parameters used so far, in the order of first use.</summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var copy = new AnimatorControllerParameter[m_Parameters.Count];
                for (int i = 0; i < copy.Length; i++)
                    copy[i] = m_Parameters[i].Clone();
                return copy;
            }
        }

        AnimatorControllerParameter Find(int id)
        {
            foreach (AnimatorControllerParameter p in m_Parameters)
                if (p.nameHash == id)
                    return p;
            return null;
        }

        /// <summary>
        /// Creates a parameter the first time an id is set and retypes an existing one to match the
        /// setter; Unity only writes parameters defined in the controller, logs a warning for an
        /// unknown name and never changes a type.
        /// </summary>
        AnimatorControllerParameter FindOrAdd(int id, AnimatorControllerParameterType type)
        {
            AnimatorControllerParameter p = Find(id);
            if (p == null)
            {
                string name;
                lock (s_HashNames)
                    s_HashNames.TryGetValue(id, out name);
                p = new AnimatorControllerParameter { name = name ?? string.Empty, nameHash = id, type = type };
                m_Parameters.Add(p);
            }
            else
            {
                p.type = type;
            }
            return p;
        }

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { FindOrAdd(id, AnimatorControllerParameterType.Float).defaultFloat = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(StringToHash(name), value, dampTime, deltaTime); }

        /// <summary>Moves the kept value towards the target, covering deltaTime/dampTime of the gap.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            AnimatorControllerParameter p = FindOrAdd(id, AnimatorControllerParameterType.Float);
            float t = dampTime <= 0f ? 1f : Mathf.Clamp01(deltaTime / dampTime);
            p.defaultFloat += (value - p.defaultFloat) * t;
        }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }

        /// <summary>
        /// An id never set gives 0 silently here; Unity logs a warning that the parameter does not
        /// exist.
        /// </summary>
        public float GetFloat(int id)
        {
            AnimatorControllerParameter p = Find(id);
            return p == null ? 0f : p.defaultFloat;
        }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { FindOrAdd(id, AnimatorControllerParameterType.Int).defaultInt = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }

        public int GetInteger(int id)
        {
            AnimatorControllerParameter p = Find(id);
            return p == null ? 0 : p.defaultInt;
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { FindOrAdd(id, AnimatorControllerParameterType.Bool).defaultBool = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }

        public bool GetBool(int id)
        {
            AnimatorControllerParameter p = Find(id);
            return p != null && p.defaultBool;
        }

        /// <summary>A trigger stays set until reset (no state machine consumes it).</summary>
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { FindOrAdd(id, AnimatorControllerParameterType.Trigger).defaultBool = true; }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { FindOrAdd(id, AnimatorControllerParameterType.Trigger).defaultBool = false; }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            m_LayerWeights[layerIndex] = weight;
        }

        /// <summary>Layer 0 weighs 1 unless set; other layers 0 unless set.</summary>
        public float GetLayerWeight(int layerIndex)
        {
            float w;
            if (m_LayerWeights.TryGetValue(layerIndex, out w))
                return w;
            return layerIndex == 0 ? 1f : 0f;
        }

        /// <summary>Records the state as the layer's current one (layer -1 means layer 0).</summary>
        public void PlayInFixedTime(string stateName, int layer, float fixedTime)
        {
            // Any negative layer is treated as layer 0; Unity, given -1, plays the first state of
            // that name found on any layer.
            int l = layer < 0 ? 0 : layer;
            m_States[l] = new AnimatorStateInfo(stateName, fixedTime);
        }

        /// <summary>
        /// A layer with nothing played gives a default value whose IsName is false for every name;
        /// Unity reports the layer's current state, starting from its default state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            AnimatorStateInfo info;
            m_States.TryGetValue(layerIndex, out info);
            return info;
        }

        /// <summary>Back to the start: parameters, layer weights and states are cleared, bones looked up again.</summary>
        public void Rebind()
        {
            m_Parameters.Clear();
            m_LayerWeights.Clear();
            m_States.Clear();
            m_Bones.Clear();
        }

        /// <summary>The transform in the animator's hierarchy named after the bone (a "prefix:" is ignored), or null.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            Transform bone;
            if (m_Bones.TryGetValue(humanBoneId, out bone) && bone != null)
                return bone;
            bone = null;
            if (humanBoneId != HumanBodyBones.LastBone)
            {
                string want = humanBoneId.ToString();
                foreach (Transform t in GetComponentsInChildren<Transform>(true))
                {
                    string n = t.name;
                    int colon = n.LastIndexOf(':');
                    if (colon >= 0)
                        n = n.Substring(colon + 1);
                    if (string.Equals(n, want, StringComparison.OrdinalIgnoreCase))
                    {
                        bone = t;
                        break;
                    }
                }
            }
            m_Bones[humanBoneId] = bone;
            return bone;
        }

        // No IK pass runs, so IK goals and look-at targets have nothing to act on.
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) { }
    }

    public sealed class AnimatorControllerParameter
    {
        public string name { get; set; } = string.Empty;
        public int nameHash { get; internal set; }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }

        internal AnimatorControllerParameter Clone()
        {
            return (AnimatorControllerParameter)MemberwiseClone();
        }
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    /// <summary>The state last played on a layer (nothing runs, so its time stays where it was put).</summary>
    public struct AnimatorStateInfo
    {
        readonly string m_Name;
        readonly float m_Time;

        internal AnimatorStateInfo(string name, float time)
        {
            m_Name = name;
            m_Time = time;
        }

        /// <summary>No clip data: a state lasts 0 s and its normalized time is 0.</summary>
        public float length
        {
            get { return 0f; }
        }

        public float normalizedTime
        {
            get { return 0f; }
        }

        /// <summary>
        /// Matches only the exact string given to PlayInFixedTime, so "Base Layer.Run" and "Run"
        /// differ here; Unity's IsName accepts a state's short name or its name prefixed with the
        /// layer.
        /// </summary>
        public bool IsName(string name)
        {
            return m_Name != null && m_Name == name;
        }
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    /// <summary>
    /// No members here; Unity's class also exposes the controller's animation clips.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        /// <summary>
        /// Nothing in this stub calls these; under Unity the animator invokes them as states are
        /// entered, updated and left.
        /// </summary>
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public enum AvatarIKGoal
    {
        LeftFoot = 0,
        RightFoot = 1,
        LeftHand = 2,
        RightHand = 3
    }

    public enum HumanBodyBones
    {
        Hips = 0,
        LeftUpperLeg = 1,
        RightUpperLeg = 2,
        LeftLowerLeg = 3,
        RightLowerLeg = 4,
        LeftFoot = 5,
        RightFoot = 6,
        Spine = 7,
        Chest = 8,
        Neck = 9,
        Head = 10,
        LeftShoulder = 11,
        RightShoulder = 12,
        LeftUpperArm = 13,
        RightUpperArm = 14,
        LeftLowerArm = 15,
        RightLowerArm = 16,
        LeftHand = 17,
        RightHand = 18,
        LeftToes = 19,
        RightToes = 20,
        LeftEye = 21,
        RightEye = 22,
        Jaw = 23,
        LeftThumbProximal = 24,
        LeftThumbIntermediate = 25,
        LeftThumbDistal = 26,
        LeftIndexProximal = 27,
        LeftIndexIntermediate = 28,
        LeftIndexDistal = 29,
        LeftMiddleProximal = 30,
        LeftMiddleIntermediate = 31,
        LeftMiddleDistal = 32,
        LeftRingProximal = 33,
        LeftRingIntermediate = 34,
        LeftRingDistal = 35,
        LeftLittleProximal = 36,
        LeftLittleIntermediate = 37,
        LeftLittleDistal = 38,
        RightThumbProximal = 39,
        RightThumbIntermediate = 40,
        RightThumbDistal = 41,
        RightIndexProximal = 42,
        RightIndexIntermediate = 43,
        RightIndexDistal = 44,
        RightMiddleProximal = 45,
        RightMiddleIntermediate = 46,
        RightMiddleDistal = 47,
        RightRingProximal = 48,
        RightRingIntermediate = 49,
        RightRingDistal = 50,
        RightLittleProximal = 51,
        RightLittleIntermediate = 52,
        RightLittleDistal = 53,
        UpperChest = 54,
        LastBone = 55
    }

    // The string hash behind Animator.StringToHash: CRC-32 of the UTF-8 bytes.
    internal static class StringHash
    {
        static readonly uint[] s_Table = MakeTable();

        static uint[] MakeTable()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }

        public static int Crc32(string s)
        {
            if (s == null)
                return 0;
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(s))
                crc = s_Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return unchecked((int)(crc ^ 0xFFFFFFFFu));
        }
    }
}
