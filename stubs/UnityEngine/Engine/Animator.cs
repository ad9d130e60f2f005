// Stand-in for UnityEngine.Animator: parameters are kept; with no clips to play, the state machine has always run to its end.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        // With no clips, a state has always played to its end.
        public float normalizedTime
        {
            get { return 1f; }
        }

        // The controller has run through to its end state, whatever that state is called.
        public bool IsName(string name)
        {
            return true;
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
        }

        // Nothing is animated: the state is entered and played out at once.
        public void Play(string stateName)
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }
    }
}
