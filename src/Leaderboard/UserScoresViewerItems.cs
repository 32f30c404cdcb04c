using UnityEngine;

namespace Leaderboard
{
    public partial class UserScoresViewer
    {
        // A new row from the prefab at the index; the rows from there on, left by an earlier fill, go.
        UserScoreVisualItem AddScoreItemAt(int index, UserScoreVisualItem prefab)
        {
            while (_items.Count > index)
            {
                UserScoreVisualItem old = _items[_items.Count - 1];
                _items.RemoveAt(_items.Count - 1);
                old.transform.parent = null;
                Destroy(old.gameObject);
            }

            UserScoreVisualItem item = NGUITools.AddChild(gameObject, prefab.gameObject).GetComponent<UserScoreVisualItem>();
            item.OnItemselected += OnItemSelected;
            _items.Add(item);
            return item;
        }
    }
}
