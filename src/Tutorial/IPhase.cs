/*
 * One tutorial step driven by TutorialController: applied once, updated every frame until it
 * reports done, then finished.
 */
namespace Tutorial
{
	public interface IPhase
	{
		void Apply(TutorialController controller);

		void Update();

		bool IsDone();

		void Finish();
	}
}
