using Data;
using UnityEngine;
using Universal.Common;

namespace UI.Shop
{
    // The artefacts tab of the shop: a label for each artefact, named after it, shows the pieces the player holds.
    public class ArtefactsViewer : MonoBehaviour
    {
        public void View()
        {
            gameObject.SetActive(true);
            foreach (Item artefact in ItemsCollection.Artefacts)
            {
                UILabel pieces = transform.SeekComponent<UILabel>(artefact.Name);
                if (pieces != null)
                {
                    pieces.text = PlayerProfile.Current.GetUsedPieces(artefact.ID_INT).Length.ToString();
                }
            }
        }
    }
}
