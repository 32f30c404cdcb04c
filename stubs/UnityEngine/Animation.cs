// Stand-in for Unity's Animator (bool parameters; the current state is what was last played, as the controller asset is missing) and Animation.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public AnimatorStateInfo(int fullPathHash) { this.fullPathHash = fullPathHash; }

        public int fullPathHash { get; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        [SerializeField]
        int _state;

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetBool(int id, bool value) { _bools[id] = value; }

        public bool GetBool(int id)
        {
            bool value;
            return _bools.TryGetValue(id, out value) && value;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(_state); }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { _state = stateNameHash; }

        // A full path ("Layer.Machine.State") or a state of the default layer "Base Layer".
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName.Contains(".") ? stateName : "Base Layer." + stateName), layer, normalizedTime);
        }
    }

    public class Animation : Behaviour { }
}
