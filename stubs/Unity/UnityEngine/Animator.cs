// Stand-in for Unity's Animator: not Unity. No animation plays and no body moves; the animator
// keeps the parameters, layer weights, cross-faded states and IK goals set on it, and states last
// their length in time. The Animator Controller asset's layers and state lengths come from the host
// (SetLayers, SetStateLength).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarTarget { Root, Body, LeftFoot, RightFoot, LeftHand, RightHand }

    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public struct AnimatorStateInfo
    {
        /// <summary>Seconds the state lasts.</summary>
        public float length { get; internal set; }
    }

    public struct MatchTargetWeightMask
    {
        public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight) { }
    }

    public class Animator : Behaviour
    {
        [SerializeField] private List<string> m_Layers = new List<string> { "Base Layer" };
        [SerializeField] private List<float> m_LayerWeights = new List<float> { 1f };
        [SerializeField] private List<string> m_StateNames = new List<string>();
        [SerializeField] private List<float> m_StateLengths = new List<float>();
        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        private readonly Dictionary<int, (int state, float start)> states = new Dictionary<int, (int, float)>();
        private float matchingUntil = float.NegativeInfinity;
        private readonly Vector3[] ikPositions = new Vector3[4];
        private readonly Quaternion[] ikRotations = new Quaternion[4];
        private readonly float[] ikPositionWeights = new float[4], ikRotationWeights = new float[4];

        /// <summary>The host's part: the controller's layers after the base layer; they start at weight 0.</summary>
        public void SetLayers(params string[] names)
        {
            m_Layers = new List<string> { "Base Layer" };
            m_Layers.AddRange(names);
            m_LayerWeights = new List<float> { 1f };
            m_LayerWeights.AddRange(new float[names.Length]);
        }

        /// <summary>The host's part: how long the named state's clip lasts; a state it gives no length lasts 0 seconds.</summary>
        public void SetStateLength(string stateName, float seconds)
        {
            m_StateNames.Add(stateName);
            m_StateLengths.Add(seconds);
        }

        private float Length(int stateHash)
        {
            int i = m_StateNames.FindLastIndex(n => StringToHash(n) == stateHash);
            return i < 0 ? 0f : m_StateLengths[i];
        }

        /// <summary>CRC-32 of the name, as Unity hashes state and parameter names.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        /// <summary>-1 when the controller has no layer of that name.</summary>
        public int GetLayerIndex(string layerName) => m_Layers.IndexOf(layerName);
        public float GetLayerWeight(int layerIndex) => m_LayerWeights[layerIndex];
        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;

        private T Get<T>(string name) => parameters.TryGetValue(StringToHash(name), out var v) && v is T t ? t : default;

        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public bool GetBool(string name) => Get<bool>(name);
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;

        /// <summary>A trigger stays set until a transition would use it; with no animation, until ResetTrigger.</summary>
        public void SetTrigger(string name) => parameters[StringToHash(name)] = true;
        public void ResetTrigger(string name) => parameters[StringToHash(name)] = false;

        /// <summary>The layer goes to the state at once and starts it at the given normalized time.</summary>
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) =>
            states[layer] = (stateHashName, Time.time - normalizedTimeOffset * Length(stateHashName));

        /// <summary>The state the layer was last cross-faded to (a blank one if none).</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { length = states.TryGetValue(layerIndex, out var s) ? Length(s.state) : 0f };

        /// <summary>True until the base layer's state reaches the targetNormalizedTime of the last MatchTarget.</summary>
        public bool isMatchingTarget => Time.time < matchingUntil;

        /// <summary>No body moves here: matching only lasts its time.</summary>
        public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime)
        {
            var (state, start) = states.TryGetValue(0, out var s) ? s : (0, Time.time);
            matchingUntil = start + targetNormalizedTime * Length(state);
        }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => ikPositions[(int)goal] = goalPosition;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => ikRotations[(int)goal] = goalRotation;
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => ikPositionWeights[(int)goal] = value;
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => ikRotationWeights[(int)goal] = value;
    }
}
