// Stand-in for the NGUI plug-in's UIInput: an edit box holding its text, checked character by character by onValidate.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public delegate char OnValidate(string text, int charIndex, char addedChar);

    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public OnValidate onValidate;
    [SerializeField] string _value = string.Empty;
    bool _selected;

    public string value
    {
        get { return _value; }
        set
        {
            _value = string.Empty;
            foreach (char c in value ?? string.Empty)
            {
                char added = onValidate != null ? onValidate(_value, _value.Length, c) : c;
                if (added != 0)
                    _value += added;
            }
        }
    }

    // Selecting the box tells its object, as NGUI's UICamera does with OnSelect.
    public bool isSelected
    {
        get { return _selected; }
        set
        {
            if (_selected == value)
                return;
            _selected = value;
            gameObject.SendMessage("OnSelect", value, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void Submit()
    {
        EventDelegate.Execute(onSubmit);
    }
}
