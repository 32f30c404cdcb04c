// Stand-in for the NGUI plug-in's UIWidget.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public float alpha = 1f;
}
