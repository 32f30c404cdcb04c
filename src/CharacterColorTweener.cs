/*
 * Tints the character mesh's shared material each frame, from black at UI alpha 0 to white at
 * alpha 1, following the alpha of the UI container.
 */
using UnityEngine;

public class CharacterColorTweener : MonoBehaviour {
	public UIWidget UIContainer;
	public SkinnedMeshRenderer CharacterMesh;
	
	private Material _characterMaterial;
	private Color _characterColor;
	
	// Use this for initialization
	void Start () {
		_characterMaterial = CharacterMesh.sharedMaterial;
		_characterColor = _characterMaterial.color;
	}
	
	// Update is called once per frame
	void Update () {
		// The alpha of UIContainer sets the blend, so an alpha of 0.5 gives mid grey, and the
		// colour read in Start is replaced on the first frame.
		_characterColor = Color.Lerp (Color.black, Color.white, UIContainer.alpha);
		_characterMaterial.color = _characterColor;
	}
}
