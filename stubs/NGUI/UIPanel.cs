// Stand-in for the NGUI plug-in's UIRoot, UIPanel and UICamera: the containers and the camera of the UI.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}

public class UIPanel : MonoBehaviour
{
}

public class UICamera : MonoBehaviour
{
}
