/*
 * Loading state that hides the fight UI during loading, then restores it and completes fighter
 * content loading when stopped.
 */
using Clunky;

namespace TheGame
{
	public class LoadFightGameState : LoadingGameState
	{
		public override void OnStart()
		{
			base.OnStart();

			FightyUI.HideAllUI();
		}

		public override void OnStop()
		{
			FightyUI.ShowAllUI();
			FighterContent.CompleteLoad();

			base.OnStop();
		}
	}
}
