using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	public class LoadingGameState : IGameState
	{
		public static float timeShowingLoadingScreen;

		static LoadingGameState()
		{
		}

		public LoadingGameState()
		{
		}

		public override void OnStart()
		{
			timeShowingLoadingScreen = 0.0f;

			Dialog.ClearImmediate();
			World.isEnvironmentEnabled = false;
			Script.isSkipping = false;

			AsyncLoad.Start();

			// Pause is blocked for the whole load; OnStop lifts it again.
			PauseGameState.preventPause = true;

			Game.gameInstance.HideCursor();

			if ( !ScreenTransition.IsInTransition )
			{
				ScreenTransition.DoCutInFadeOutTransition();
			}
		}

		public override void OnStop()
		{
			PauseGameState.preventPause = false;

			Game.gameInstance.ShowCursor();

			CameraStack.CutToActiveCamera();

			ScreenTransition.SignalGo();
		}

		public override void Update()
		{
			timeShowingLoadingScreen += Game.FrameDeltaTime;

			ComicPlayer.Update();
			Dialog.Update();
			AsyncLoad.Update();
			ScreenTransition.Update();
			AmbientPlayer.UpdateSafelyWhileLoading();

			//	See if we're done loading:
			if ( AsyncLoad.IsLoading )
			{
				if ( ComicPlayer.CurrentPanel != null )
				{
					if ( ComicPlayer.CurrentPanel.isLoaded )
					{
						// The screen is revealed only once something can be shown: a loaded comic
						// panel, or the spinner animation.
						ScreenTransition.SignalGo();

						ComicPlayer.Play();
					}
				}
				else
				{
					if ( AsyncLoad.loadWidgetAnimName != null && AsyncLoad.loadWidgetAnim != null )
					{
						ScreenTransition.SignalGo();
					}
				}
			}
			else
			{
				if ( ComicPlayer.CurrentPanel != null )
				{
					//	Determine whether it's time to fade out:
					if ( timeShowingLoadingScreen >= ComicPlayer.CurrentPanel.duration )
					{
						//	Begin very long transition when this slide should end:
						if ( !ScreenTransition.IsInTransition )
						{
							ScreenTransition.DoStandardScriptTransition();
						}
						else//	End transition when fully transitioned if were done:
						{
							// Memory is released only once the transition fully covers the screen,
							// so the player never sees it vanish.
							if ( !ScreenTransition.IsNotFullyObscured )
							{
								AsyncLoad.UnloadLoadingScreen();//	Not sure if we actually want to release the memory used to show the loading screen... but leaning towards yes.
							}
						}
					}
				}
				else
				{
					//	Determine whether it's time to fade out:
					if ( AsyncLoad.loadWidgetAnim != null )
					{
						//	Begin very long transition when this slide should end:
						if ( !ScreenTransition.IsInTransition )
						{
							ScreenTransition.DoFastLoadEndTransition();
						}
						else//	End transition when fully transitioned if were done:
						{
							if ( !ScreenTransition.IsNotFullyObscured )
							{
								AsyncLoad.loadWidgetAnimName = null;
								AnimDepot.ReleaseAnim( ref AsyncLoad.loadWidgetAnim );
							}
						}
					}
				}

				//	Finally dismiss this state and start the new level if all that happened:
				if ( ComicPlayer.CurrentPanel == null && AsyncLoad.loadWidgetAnim == null )
				{
					AsyncLoad.DoPendingMapStart();
					// Queued stop; the state leaves the stack at the end of this frame's EndDraw.
					Game.StopState( this );
				}
			}
		}

		public override void Draw()
		{
			ComicPlayer.Draw();
			ScreenTransition.Draw();

			Animation anim = AsyncLoad.loadWidgetAnim;
			if ( anim != null )
			{
				// Loops the spinner from the time the loading screen was first shown.
				int frameIndex = (int)( timeShowingLoadingScreen * anim.framesPerSec ) % anim.FrameCount;

				anim.DrawFrame( GUI.theSpriteBatch
					, frameIndex
					, new Vector2( 1700, 900 )
					, 0, new Vector2( 0.5f, 0.5f )
					, Color.White
					, 1.0f
					, false, false, false );
			}
		}
	}
}
