/*
 * Numbers the artefacts; ItemsCollection turns these numbers into the string IDs of its artefact
 * items.
 */
namespace Data
{
	public enum ArtefactId
	{
		Ankh = 0,
		Scarab = 1,
		Block = 2
	}
}
