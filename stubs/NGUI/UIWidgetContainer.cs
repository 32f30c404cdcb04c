// Stand-in for the NGUI plug-in's UIWidgetContainer: the base of the controls that hold widgets, also put on an object alone.
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour
{
}
