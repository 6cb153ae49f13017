// Stand-in for Unity's animation types: keeps animator state plainly so the game's scripts can run.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter { public string name { get; set; } public AnimatorControllerParameterType type { get; set; } }

    /// <summary>A controller built in code: one layer, parameters, and states entered by their trigger.</summary>
    public class RuntimeAnimatorController : Object
    {
        internal sealed class State { public string name, trigger; public float length; public bool loop; }

        public string layerName = "Base Layer";
        internal readonly List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
        internal readonly List<State> states = new List<State>();

        public RuntimeAnimatorController() { }
        public RuntimeAnimatorController(string layerName) { this.layerName = layerName; }

        public RuntimeAnimatorController AddParameter(string name, AnimatorControllerParameterType type)
        {
            parameters.Add(new AnimatorControllerParameter { name = name, type = type });
            return this;
        }

        /// <summary>The first state added is the default; a state with a trigger is entered from any state when it is set.</summary>
        public RuntimeAnimatorController AddState(string name, float length = 1f, bool loop = false, string trigger = null)
        {
            states.Add(new State { name = name, length = length, loop = loop, trigger = trigger });
            return this;
        }

        internal AnimatorControllerParameter Parameter(string name) => parameters.Find(p => p.name == name);
    }

    public struct AnimatorStateInfo
    {
        readonly string state, layer;
        internal AnimatorStateInfo(string layer, string state, float length, bool loop, float normalizedTime)
        {
            this.layer = layer; this.state = state; this.length = length; this.loop = loop; this.normalizedTime = normalizedTime;
            speed = 1f; speedMultiplier = 1f;
        }

        public float length { get; }
        public bool loop { get; }
        public float speed { get; }
        public float speedMultiplier { get; }
        public float normalizedTime { get; }
        public bool IsName(string name) => state != null && (name == state || name == layer + "." + state);
    }

    /// <summary>Plays one layer of a RuntimeAnimatorController; transitions are instant.</summary>
    public class Animator : Behaviour, IEngineTick
    {
        RuntimeAnimatorController controller;
        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }

        // Runtime state; a copy starts again from the default state.
        [NonSerialized] RuntimeAnimatorController bound;
        [NonSerialized] Dictionary<string, bool> values;
        [NonSerialized] int current;
        [NonSerialized] float normalizedTime;

        public RuntimeAnimatorController runtimeAnimatorController { get => controller; set { controller = value; Rebind(); } }
        public AnimatorControllerParameter[] parameters => controller != null ? controller.parameters.ToArray() : new AnimatorControllerParameter[0];
        public int layerCount => controller != null ? 1 : 0;
        public string GetLayerName(int layer) => controller != null && layer == 0 ? controller.layerName : null;
        /// <summary>
        /// Always false here, because a state changes at once when its trigger is consumed; Unity
        /// reports true while a transition blends between states.
        /// </summary>
        public bool IsInTransition(int layer) => false;

        public static int StringToHash(string name)
        {
            // FNV-1a over the characters.
            uint hash = 2166136261;
            foreach (char c in name ?? "") unchecked { hash = (hash ^ c) * 16777619; }
            return unchecked((int)hash);
        }

        public bool HasState(int layer, int stateNameHash)
        {
            if (controller == null || layer != 0) return false;
            foreach (var s in controller.states)
                if (StringToHash(s.name) == stateNameHash || StringToHash(controller.layerName + "." + s.name) == stateNameHash) return true;
            return false;
        }

        public void SetBool(string name, bool value) { if (Check(name, AnimatorControllerParameterType.Bool)) Values[name] = value; }
        public bool GetBool(string name) => Check(name, AnimatorControllerParameterType.Bool) && Values.TryGetValue(name, out var v) && v;
        public void SetTrigger(string name) { if (Check(name, AnimatorControllerParameterType.Trigger)) Values[name] = true; }
        public void ResetTrigger(string name) { if (Check(name, AnimatorControllerParameterType.Trigger)) Values[name] = false; }

        /// <summary>Back to the default state at time 0 with every parameter false.</summary>
        public void Rebind()
        {
            bound = controller;
            Values.Clear();
            current = 0;
            normalizedTime = 0f;
        }

        /// <summary>
        /// Here this only advances time and consumes triggers; Unity's Animator.Update also
        /// evaluates the animation and writes the animated values.
        /// </summary>
        public void Update(float deltaTime) => Advance(deltaTime);
        void IEngineTick.EngineTick() => Advance(Time.deltaTime);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            var s = CurrentState();
            return s == null || layer != 0 ? default : new AnimatorStateInfo(controller.layerName, s.name, s.length, s.loop, normalizedTime);
        }

        Dictionary<string, bool> Values => values ??= new Dictionary<string, bool>();

        bool Check(string name, AnimatorControllerParameterType type)
        {
            var p = controller?.Parameter(name);
            if (p != null && p.type == type) return true;
            Debug.LogWarning($"Animator: parameter '{name}' does not exist.");
            return false;
        }

        RuntimeAnimatorController.State CurrentState()
        {
            if (controller == null) return null;
            if (bound != controller) Rebind();
            if (current >= controller.states.Count) { current = 0; normalizedTime = 0f; }
            return controller.states.Count > 0 ? controller.states[current] : null;
        }

        void Advance(float deltaTime)
        {
            var state = CurrentState();
            if (state == null) return;
            for (int i = 0; i < controller.states.Count; i++)
            {
                var trigger = controller.states[i].trigger;
                if (trigger == null || !Values.TryGetValue(trigger, out var set) || !set) continue;
                Values[trigger] = false;
                current = i; normalizedTime = 0f; state = controller.states[i];
                break;
            }
            // Time is scaled by the Animator's speed alone; in Unity, normalized time also follows
            // the state's own speed and multiplier, which these states do not have.
            if (state.length > 0f) normalizedTime += deltaTime * speed / state.length;
        }
    }
}
