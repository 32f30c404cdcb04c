/*
 * A MonoBehaviour whose mouse-down handler is empty, so clicks on its collider do nothing.
 */
using UnityEngine;

namespace LeopotamGroup.NguiExtensions {
    sealed class UnityToNguiTranslator : MonoBehaviour {
	    void OnMouseDown () {
	    }
    }
}
