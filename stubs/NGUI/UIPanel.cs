// Stand-in for the NGUI plug-in's UIRoot, UIPanel and UICamera: the containers (a panel as wide as its clipping) and the camera of the UI.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}

public class UIPanel : MonoBehaviour
{
    /// <summary>
    /// Read once when the panel is made; NGUI's width follows the panel's clipping on each read.
    /// </summary>
    public float width = Screen.width;
}

public class UICamera : MonoBehaviour
{
}
