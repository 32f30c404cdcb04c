/*
 * List entry for a power-up or an in-app purchase pack. Setting DataItem or IapItem fills the icon
 * and GameObject name through ComDataItem and sets the localization key. Clicking deselects every
 * sibling and selects this entry. Selecting swaps the background sprite, whitens the name and
 * raises OnItemselected.
 */
using System;
using Data;
using NGUIExtensions;
using UnityEngine;
using Universal.Common;

namespace UI.Shop
{
	public class PowerupVisualItem : MonoBehaviour
	{
		public UISprite PowerupIcon;
		
		string _activeSpriteName = "item-placeholder-active";
		string _inactiveSpriteName = "item-placeholder-inactive";
		
		UISprite _itemBackground;
		UIToggle _toggle;
        UILocalizeRtlSupport _name;
		Item _item;
        IapItem _iapItem;
		Color _originalTextColor;
		
		public CommonDataItem ComDataItem
		{
			set
			{
				
				PowerupIcon.spriteName = value.Name;
				PowerupIcon.alpha = 1;
				PowerupIcon.MakePixelPerfect();
               
				name = value.Name;
			}
		}

		public Item DataItem
		{
			get
			{
				return _item;
			}
			
			set
			{
				ComDataItem = value;
				_item = value;
                // Power-ups use DescriptionKey plus ".name", while IapItem uses DescriptionKey
                // unchanged.
                _name.Key = value.DescriptionKey + ".name";

			}
		}
		
		public IapItem IapItem
		{
			get
			{
				return _iapItem;
			}
			
			set
			{
                ComDataItem = value;
                _iapItem = value;
                _name.Key = value.DescriptionKey;
			}
		}
		
		public Action<PowerupVisualItem> OnItemselected;
		
		void Awake()
		{
			ResolveRefs();
			AttachDelegates();
		}
		
		void ResolveRefs()
		{
			_itemBackground = transform.Require<UISprite>();
			_toggle = GetComponent<UIToggle>();
			_name = transform.GetComponentInChildren<UILocalizeRtlSupport>();
		    _originalTextColor = _name.GetComponent<UILabel>().color;
		}

		void AttachDelegates()
		{
			// Cleared first so that OnChange is the only handler on the toggle.
			_toggle.onChange.Clear();
			_toggle.onChange.Add(new EventDelegate(OnChange));
		}
		
		void ToggleOffAll()
		{
			// Every sibling must carry both a UIToggle and a PowerupVisualItem.
			for (int i = 0; i < transform.parent.childCount; i++) 
			{
				transform.parent.GetChild(i).GetComponent<UIToggle>().value = false;
				transform.parent.GetChild(i).GetComponent<PowerupVisualItem>().SetSelected(false);
			}
		}
		
		void OnClick()
		{
			ToggleOffAll();
			_toggle.value = true;
			
			// Applies the toggle's current value, which now is true, so SetSelected raises
			// OnItemselected.
			OnChange();
		}
		
		void OnChange()
		{			
			SetSelected(_toggle.value);
		}
		
		public void SetSelected(bool value)
		{
			_itemBackground.spriteName = value ? _activeSpriteName : _inactiveSpriteName;
			
			_name.GetComponent<UILabel>().color = value ? Color.white : _originalTextColor;
			
			if(value && OnItemselected != null)
				OnItemselected(this);
		}
	}
}
