/*
 * An empty MonoBehaviour that has only an explicit parameterless constructor.
 */
using UnityEngine;

public class CharacterNavigator : MonoBehaviour {
	public CharacterNavigator(){}
}
