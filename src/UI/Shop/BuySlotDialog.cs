/*
 * Yes/no dialog for buying a slot: it sets its localization key and writes "= " plus the
 * KFormat-formatted price into the label under the "Hint" child.
 */
using Data;
using Universal.Common;
using Universal.NGUI;
using UnityEngine;
using UI.Dialogs;

namespace UI.Shop
{
	public class BuySlotDialog : QuestionDialog
	{
		private UILabel _slotPrice;

		public BuySlotDialog(int slotPrice, string prefabPath)
			: base(prefabPath)
		{			
			TextLocalize._key = "shop.popup.buyslot";

			_slotPrice = RootGO.transform.SeekChild("Hint").GetComponentInChildren<UILabel>();

			SlotPrice = slotPrice;
		}

		public int SlotPrice
		{
				set
				{
					_slotPrice.text = "= " + StringUtils.KFormat(value);
				}
		}
	}
}
