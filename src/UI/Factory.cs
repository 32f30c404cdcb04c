/*
 * Builds NGUI widgets from prefabs in Resources. CreateWidget is the base step: it loads a prefab,
 * adds an instance as a child of the given parent, and sets its name, local position and scale.
 * The other methods call it with a fixed prefab path, then fetch a component and may set label
 * text, name the instance after that text or attach a UILocalizeRtlSupport key. CreateButtons and
 * CreateEditBoxes lay out rows of these along one direction.
 */
using UnityEngine;
using Common;

namespace UI{
    public static class Factory{
        /// <summary>
        /// localScale is nullable because Vector3.one is not a compile-time constant and so cannot
        /// be a default parameter value; null means a scale of one. The default localPosition is
        /// the zero vector.
        /// </summary>
        public static GameObject CreateWidget(string path, GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null) {
            GameObject prefab = Resources.Load(path) as GameObject;

            GameObject instance = NGUITools.AddChild(parent, prefab);
            // Gives the instance the prefab's own name.
            instance.name = prefab.name;
            instance.transform.localPosition = localPosition;
            instance.transform.localScale = localScale.HasValue? localScale.Value : Vector3.one;
            return instance;
        }

        /// <summary>
        /// A non-null key also attaches UILocalizeRtlSupport with that key. text must not be null,
        /// because it is trimmed to build the name.
        /// </summary>
        public static UILabel CreateLabel(string text, GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null, string key = null) {
            GameObject instance = CreateWidget("Prefabs/UITheme/Label", parent, localPosition, localScale);
            
            UILabel label = instance.GetComponent<UILabel>();
            label.text = text;
            if (key != null) {
                instance.AddComponent<NGUIExtensions.UILocalizeRtlSupport>()._key = key; 
            }
            // The name uses at most four characters of the trimmed text, with spaces turned into
            // underscores. For example, "  Hello World " becomes "Hello_World" and is cut to
            // "Hell_Label"; "Hi" gives "Hi_Label" and an empty string gives "_Label". Replace
            // keeps the length, so the Substring bound stays valid.
            int length = (text.Trim().Length > 4 ? 4 : text.Trim().Length);
            instance.name = text.Trim().Replace(' ', '_').Substring(0, length) + "_Label";
            return label;
        }

        /// <summary>
        /// Copies only overflow, position, size, alignment, colour, text and font size from source;
        /// everything else keeps the Label prefab's values. The position is copied as a local
        /// value, so it lines up with source only under a parent placed the same way.
        /// </summary>
        public static UILabel CloneLabel(UILabel source, GameObject parent) {
            UILabel label = CreateLabel("LabelClone", parent);
            label.overflowMethod = source.overflowMethod;
            label.transform.localPosition = source.transform.localPosition;
            label.width = source.width;
            label.height = source.height;
            label.alignment = source.alignment;
            label.color = source.color;
            label.text = source.text;
            label.fontSize = source.fontSize;

            return label;
        }

        public static UIButton CreateFixedWidthButton(string text, int width, GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null, string key = null) {
            UIButton button = Factory.CreateButton(text, parent, localPosition, localScale, key);
            UILabel label = button.GetComponentInChildren<UILabel>();
            UIWidget widget = button.GetComponent<UIWidget>();
            // Clears the button's anchors so they do not override the fixed width; the cast
            // selects the GameObject overload for null.
            widget.SetAnchor((GameObject)null);
            widget.width = width;
            // Anchoring the label to the button makes it follow the button's new width.
            label.SetAnchor(button.gameObject);

            return button;
        }

        public static UIButton CreateButton(string text, GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null, string key = null) {
            GameObject instance = CreateWidget("Prefabs/UITheme/Buttons/Button", parent, localPosition, localScale);
            UILabel buttonLabel = instance.GetComponentInChildren<UILabel>();
            buttonLabel.text = text;
            buttonLabel.fontStyle = FontStyle.Bold;

            // Unlike CreateLabel, the whole trimmed text goes into the name, so "Play Now" gives
            // "Play_Now_Button".
            instance.name = text.Trim().Replace(' ', '_') + "_Button";
            if (key != null) {
                buttonLabel.gameObject.AddComponent<NGUIExtensions.UILocalizeRtlSupport>()._key = key;
            }

            return instance.GetComponent<UIButton>();
        }

        public static UIInput CreateEditBox(string text, GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null, string key = null) {
            GameObject instance = CreateWidget("Prefabs/UITheme/EditBox", parent, localPosition, localScale);

            UILabel label = instance.GetComponentInChildren<UILabel>();

            // With a key, the label shows the localized, RTL-fixed string and text is used only
            // for the name, so text still must not be null.
            if (key != null)
                label.text = NGUIExtensions.UILocalizeRtlSupport.FixRtl(Localization.Get(key));
            else
                label.text = text;

            instance.name = text.Trim().Replace(' ', '_') + "_EditBox";

            return instance.GetComponent<UIInput>();
        }

        public static UIButton CreateYesButton(GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null) {
            GameObject widget = CreateWidget("Prefabs/UITheme/Buttons/YesButton", parent, localPosition, localScale);

            return widget.GetComponent<UIButton>();
        }

        public static UIButton CreateNoButton(GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null) {
            GameObject widget = CreateWidget("Prefabs/UITheme/Buttons/NoButton", parent, localPosition, localScale);
            return widget.GetComponent<UIButton>();
        }

        public static UIButton CreateDuelButton(GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null) {
            GameObject widget = CreateWidget("Prefabs/UITheme/Buttons/ControlPanel/DuelButton", parent, localPosition, localScale);
            return widget.GetComponent<UIButton>();
        }

        public static UIButton CreateNextIcon(GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null) {
            GameObject widget = CreateWidget("Prefabs/UITheme/NextIcon", parent, localPosition, localScale);

            return widget.GetComponent<UIButton>();
        }

        public static UIButton CreatePreviousIcon(GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null) {
            GameObject widget = CreateWidget("Prefabs/UITheme/NextIcon", parent, localPosition, localScale);
            // Reuses the NextIcon prefab mirrored on the x axis; this replaces whatever localScale
            // was passed.
            widget.transform.localScale = new Vector3(-1f, 1f, 1f);

            return widget.GetComponent<UIButton>();
        }

        /// <summary>
        /// Builds one fixed-width button per label, stepping by offset from startPosition along y
        /// for Up or along x for Right. For startPosition -100, offset 60 and three labels going
        /// Up, the buttons sit at y -100, -40 and 20. Any other direction leaves that array slot
        /// null. When keys is given, it must have at least as many entries as labels.
        /// </summary>
        public static UIButton[] CreateButtons(string[] labels, int width, float offset, Common.Types.Direction creationDirection, MonoBehaviour holder, float startPosition, Vector3? localscale = null, string[] keys = null) {
            UIButton[] buttons = new UIButton[labels.Length];
            for (int i = 0; i < labels.Length; i++) {
                switch (creationDirection) {
                    case Common.Types.Direction.Up:
                        buttons[i] = Factory.CreateFixedWidthButton(labels[i], width, holder.gameObject, new Vector3(0, startPosition + i * offset, 0), localscale, (keys != null) ? keys[i] : null);
                        break;
                    case Common.Types.Direction.Right:
                        buttons[i] = Factory.CreateFixedWidthButton(labels[i], width, holder.gameObject, new Vector3(startPosition + i * offset, 0, 0), localscale, (keys != null) ? keys[i] : null);
                        break;
                }
            }
            return buttons;
        }

        public static UIInput[] CreateEditBoxes(string[] labels, float offset, Common.Types.Direction creationDirection, MonoBehaviour holder, float startPosition) {
            UIInput[] input = new UIInput[labels.Length];
            for (int i = 0; i < labels.Length; i++) {
                // Each box is created at local zero and then moved, and a direction other than Up
                // or Right leaves it there. No keys are passed, so the labels show the raw text.
                input[i] = Factory.CreateEditBox(labels[i], holder.gameObject);
                switch (creationDirection) {
                    case Common.Types.Direction.Up:
                        input[i].transform.localPosition = new Vector3(0, startPosition + i * offset, 0);
                        break;
                    case Common.Types.Direction.Right:
                        input[i].transform.localPosition = new Vector3(startPosition + i * offset, 0, 0);
                        break;
                }
            }

            return input;
        }

        public static UIButton CreateFacebookButton(GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null) {
            GameObject facebook = CreateWidget("Prefabs/UITheme/Buttons/FacebookButton", parent, localPosition, localScale);
            UILabel label = facebook.GetComponentInChildren<UILabel>();

            // The label text comes from this fixed localization key, not from a parameter.
            label.gameObject.AddComponent<NGUIExtensions.UILocalizeRtlSupport>()._key = "login.facebook";
            return facebook.GetComponent<UIButton>();
        }

        public static UIButton CreateTwitterButton(GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null) {

            GameObject twitter = CreateWidget("Prefabs/UITheme/Buttons/TwitterButton", parent, localPosition, localScale);
            UILabel label = twitter.GetComponentInChildren<UILabel>();

            label.gameObject.AddComponent<NGUIExtensions.UILocalizeRtlSupport>()._key = "login.twitter";
            return twitter.GetComponent<UIButton>();
        }

        public static UIButton CreateInstagramButton(GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null) {
            GameObject instagram = CreateWidget("Prefabs/UITheme/Buttons/InstagramButton", parent, localPosition, localScale);
            UILabel label = instagram.GetComponentInChildren<UILabel>();

            label.gameObject.AddComponent<NGUIExtensions.UILocalizeRtlSupport>()._key = "login.instagram";
            return instagram.GetComponent<UIButton>();
        }

        public static UISprite CreateFacebookIcon(GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null) {
            GameObject facebook = CreateWidget("Prefabs/UITheme/Icons/FacebookIcon", parent, localPosition, localScale);
            return facebook.GetComponent<UISprite>();
        }

        public static UISprite CreateTwitterIcon(GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null) {
            GameObject twitter = CreateWidget("Prefabs/UITheme/Icons/TwitterIcon", parent, localPosition, localScale);
            return twitter.GetComponent<UISprite>();
        }

        public static UISprite CreateInstagramIcon(GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null) {
            GameObject instagram = CreateWidget("Prefabs/UITheme/Icons/InstagramIcon", parent, localPosition, localScale);
            return instagram.GetComponent<UISprite>();
        }

        /// <summary>
        /// Returns the bar's GameObject rather than a component.
        /// </summary>
        public static GameObject CreateLanguageBar(GameObject parent, Vector3 localPosition = new Vector3(), Vector3? localScale = null) {

            return CreateWidget("Prefabs/UITheme/Bars/LanguageBar", parent, localPosition, localScale);
        }
    }
}
