/*
 * An InfoDialog with nothing added, using the NotificationDialog1 prefab unless another path is
 * given.
 */
using UnityEngine;

namespace UI.Dialogs{
    public class NotificationDialog:InfoDialog{

        public NotificationDialog():this("NotificationDialog1") {
            
        }

        public NotificationDialog(string prefabPath) : base(prefabPath) {
        }

    }
}
