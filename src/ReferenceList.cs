/*
 * Holds a list of GameObjects that can be set in the Inspector, with no behaviour of its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReferenceList : MonoBehaviour 
{
	public List<GameObject> Objects = new List<GameObject>();	
}
