/*
 * Profile slot that shows an equippable item's icon, localized name and equipped marker. Assigning
 * DataItem fills these visuals, and a slot whose icon sprite ends up named "NewSlot" counts as
 * empty and hides its name and marker. Clicking previews the item. While the toggle is on, a click
 * either opens the powerups screen for an empty slot or asks the server to flip the equipped
 * state. Toggle changes swap the background sprite and the name colour.
 */
using Data;
using NGUIExtensions;
using TiledObjects.MovingObjects;
using UnityEngine;
using Universal.Common;
using Universal.NGUI;

namespace UI.Shop
{
	public class PlayerProfileVisualItem : MonoBehaviour
	{
		public UISprite PowerupIcon;
		public UISprite EquipStatus;
		
		string _activeSpriteName = "item-placeholder-active";
		string _inactiveSpriteName = "item-placeholder-inactive";
		
		UISprite _itemBackground;
		bool _equipped;
		PowerupsViewer _viewer;
        UILocalizeRtlSupport _name;
		Item _item;
		UIToggle _toggle;
		Color _originalTextColor;

		public Item DataItem
		{
			set
			{
                _item = value;

                PowerupIcon.spriteName = _item.Name;
                PowerupIcon.alpha = 1;
                PowerupIcon.MakePixelPerfect();
                
				name = _item.Name;

                // IsEmptySlot reads the sprite name just assigned, so an item whose Name is
                // "NewSlot" marks an empty slot.
                _name.gameObject.SetActive(!IsEmptySlot);
                EquipStatus.gameObject.SetActive(!IsEmptySlot);

                if (!IsEmptySlot)
                {
                    _name.Key = _item.DescriptionKey + ".name";
                }
			}
		}

        static string _equippedSprite = "artefact_owned";
        static string _unequippedSprite = "artefact_tobuy";
		void ToggleEquipped()
		{
			Equipped = !Equipped;
		}

		public bool Equipped
		{
			get
			{
				return _equipped;
			}

			set
			{
                _equipped = value;
                
                // The marker sprite follows the stored flag and is the only visual change.
                EquipStatus.spriteName = _equipped ? _equippedSprite : _unequippedSprite;
			}
		}

        public bool IsEmptySlot
        {
            get { return PowerupIcon.spriteName == "NewSlot"; }
        }
		/// <summary>
		/// Siblings without a UIToggle are skipped; those that have one must also carry this
		/// component.
		/// </summary>
		void ToggleOffAll()
		{
			for (int i = 0; i < transform.parent.childCount; i++) 
			{
				UIToggle toggle = transform.parent.GetChild(i).GetComponent<UIToggle>();
				if(toggle != null)
				{
					toggle.value = false;
					transform.parent.GetChild(i).GetComponent<PlayerProfileVisualItem>().SetSelected(false);
				}
			}
		}
		
		void OnClick()
		{
			PreviewItem.Current.PreviewPlayerProfileItem(_item);
			
			if(_toggle.value)
			{
                if (IsEmptySlot)
                {
                    Viewer.DisplayPowerupsScreen();
                     
                }
                else
                {
                    LoadingIndicator.Instance().Visible = true;
                    // The requested state is captured before the call. Equipped changes only when
                    // the server reports no error, while the indicator is hidden either way.
                    var newEquipRequest = !_equipped;
                    UnitNetworkController.EquipPowerup(_item.ID_INT, newEquipRequest, (err, data) =>
                                                                                          {
                                                                                              if (string.IsNullOrEmpty(err))
                                                                                              {

                                                                                                  Equipped = newEquipRequest;
                                                                                              }
                                                                                              LoadingIndicator.Instance().Visible = false;


                                                                                          });
                }
			}
		}
		
		void Awake()
		{
			// ResolveRefs must run first, because AttachDelegates uses _toggle.
			ResolveRefs();
			AttachDelegates();
		}
		
		void AttachDelegates()
		{
			_toggle.onChange.Add(new EventDelegate(OnChange));
			
		}
		
		void ResolveRefs()
		{
			_name = transform.GetComponentInChildren<UILocalizeRtlSupport>();			
			_itemBackground = transform.Require<UISprite>();
			_toggle = transform.Require<UIToggle>();
			// Captured once so SetSelected can restore the label colour after deselection.
			_originalTextColor = _name.GetComponent<UILabel>().color;			 
		}
		
		void OnChange()
		{
			SetSelected(_toggle.value);
		}
		
		void SetSelected(bool value)
		{
			_itemBackground.spriteName = value ? _activeSpriteName : _inactiveSpriteName;
			
			_name.GetComponent<UILabel>().color = value ? Color.white : _originalTextColor;

		}
		
		PowerupsViewer Viewer
		{
			get
			{
				if(_viewer == null)
				{
					// Looked up from the parent chain on first use and cached.
					_viewer = NGUITools.FindInParents<PowerupsViewer>(gameObject);
				}
				
				return _viewer;
			}
		}
	}
}
