using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace Clunky
{
	/// <summary>
	/// Static driver for a single cutscene routine. Only one routine runs at a time; starting
	/// another replaces it.
	/// </summary>
	public static class Script
	{
		/// <summary>
		/// A trigger script is a generator. Each yield hands control back to the frame loop, and
		/// the yielded int is never read.
		/// </summary>
		public delegate IEnumerable<int> TriggerScript( TriggerRegion trigger, Player player );

		#region private / internal

		public static IEnumerator<int> activeRoutineIter = null;

		/// <summary>
		/// Ticket filled in by Player.LockMovementControl. Lock and unlock must pair up through
		/// this one field, so nested SetupScene calls share a single ticket.
		/// </summary>
		static int lockPlayerMovementTicket = -1;

		public static bool isWaiting = false;
		public static double WaitStartTime = 0;
		
		public static bool isSkipping = false;

		#endregion

		/// <summary>
		/// Runs the first step at once, in the same frame. A null routine stops whatever is
		/// running.
		/// </summary>
		public static void StartScript( IEnumerable<int> routine)
		{
			if( routine != null )
			{
				activeRoutineIter = routine.GetEnumerator();
				Update();
			}
			else
			{
				StopScript();
			}
		}

		public static void StopScript()
		{
			activeRoutineIter = null;
		}

		/// <summary>
		/// Advances the active routine by one step per frame. Nothing moves while the world is
		/// paused.
		/// </summary>
		public static void Update()
		{
			if( !World.IsPaused )
			{
				if( activeRoutineIter != null )
				{
					//ok do it as a loop, starting at the top
					//go until we get told to yield, by returning without finishing our enumerator
					bool goAgain = true;
					// The cap of 10 limits how many chained routines can start and finish in one
					// frame, so a script that keeps replacing itself cannot hang the frame.
					for( int i = 0; i < 10 && goAgain; i++ )
					{
						goAgain = false; //shut down the loop unless one of the scripts explicitly says go again

						// Keep a local copy because MoveNext may call StartScript and swap
						// activeRoutineIter during the step.
						IEnumerator<int> rout = activeRoutineIter;
						if( !rout.MoveNext() )
						{
							//if we didn't move, then we're at the end of the iteration. So we can clean up either way.
							if( activeRoutineIter == rout )
							{
								activeRoutineIter = null;
								// Skip mode ends together with the routine that was skipping, so
								// the next script plays normally.
								isSkipping = false;
							}
							else if( activeRoutineIter != null )
							{
								//the finished routine started a new one, so keep going with that.
								goAgain = true;
							}
						}
					}
				}
				else
				{
					isSkipping = false;
				}
			}
		}

		
		public static void SetupScene()
		{
			LockPlayerMovement();
			Dialog.willFramedCamClearOnContinue = false;
			Dialog.showCinematicBars = true;
		}

		public static void SetupScene( Player player, Dude dude )
		{
			SetupScene();
			FrameScene( player, dude );
		}

		/// <summary>
		/// Undoes SetupScene and also clears any dialog that is still showing.
		/// </summary>
		public static void CleanupScene()
		{
			Dialog.showCinematicBars = false;
			Dialog.willFramedCamClearOnContinue = true;
			Dialog.Clear();
			UnlockPlayerMovement();

			//prevent the player from clomping on us for at least a bit longer.
			Player.saveNextFrameInControl = true;
		}

		public static void FrameScene( Thing thing, bool cut = false )
		{
			Dialog.FrameScene( new List<Thing> { thing }, cut );
		}

		public static void FrameScene( Thing thing1, Thing thing2, bool cut = false )
		{
			Dialog.FrameScene( new List<Thing> { thing1, thing2 }, cut );
		}


		public static void LockPlayerMovement()
		{
			Player.LockMovementControl( ref lockPlayerMovementTicket );
		}

		public static void UnlockPlayerMovement()
		{
			Player.UnlockMovementControl( ref lockPlayerMovementTicket );
		}

		/// <summary>
		/// Wraps a script as a trigger callback. The trigger disables itself before the script
		/// starts, so it cannot fire again while the script runs. A player object that is not a
		/// Player arrives as null.
		/// </summary>
		public static TriggerEvent.FireDelegate GetTriggerHandler( TriggerScript scriptFunction )
		{
			return
				delegate ( TriggerRegion trigger, object playerObject )
				{
					if( trigger != null )
					{
						trigger.triggerEvent.isEnabled = false;
					}
					StartScript( scriptFunction( trigger, playerObject as Player ) );
				};
		}
		
		/// <summary>
		/// Call this in a loop such as "while( Wait(1) ) yield return 0;". The first call starts
		/// the timer and each later call checks it. Because isWaiting is shared, only one wait can
		/// be pending at a time. A duration of zero or less returns false at once.
		/// </summary>
		public static bool Wait( float duration = 0.5f ) //waits for a certain time
		{
			//if we're skipping, stop going into wait states
			if( isSkipping )
			{
				isWaiting = false;
				return false;
			}

			if( isWaiting )
			{
				// Example: started at 10.0 with duration 0.5, this returns true until CurrentTime
				// reaches 10.5, then clears the flag.
				isWaiting = Game.CurrentTime - WaitStartTime < duration;
				return isWaiting;
			}
			else
			{
				if( duration > float.Epsilon )
				{
					isWaiting = true;
					WaitStartTime = Game.CurrentTime;

					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public static void EndWaitPrematurely()
		{
			isWaiting = false;
		}

		/// <summary>
		/// While skipping, every Wait returns false at once, so the script runs straight through to
		/// the next SkipPoint or to its end.
		/// </summary>
		public static void SkipAhead()
		{
			isSkipping = true;
		}

		public static void SkipPoint()
		{
			isSkipping = false;
		}

		/// <summary>
		/// An avatar, if given, is called once per frame while the line waits, with the count of
		/// frames waited so far.
		/// </summary>
		public static IEnumerable<int> SayWait( Dude speaker, string msg, SoundEffectContent sound = null, System.Action<int> avatar = null )
		{
			Dialog.SayAndContinue( speaker, msg, sound );
			for( int frame = 0; Dialog.IsWaitingForContinue; frame++ )
			{
				if( avatar != null ) avatar( frame );
				yield return 0;
			}
		}

		/// <summary>
		/// Says the line with choices under it and waits for a pick, which goes to onChoice; with
		/// waitForContinue it then also waits for the dialog continue.
		/// </summary>
		public static IEnumerable<int> SayWait( Dude speaker, string msg, Dialog.OnChoiceDelegate onChoice, SoundEffectContent sound, bool waitForContinue, string[] choices )
		{
			bool isChosen = false;
			Dialog.Say( speaker, msg, sound );
			Dialog.OfferChoices( choices, ( int i ) => { isChosen = true; onChoice( i ); } );
			while( !isChosen ) yield return 0;
			while( waitForContinue && Dialog.IsWaitingForContinue ) yield return 0;
		}

		#region choosin'

		public static int chooseIndex = -1;

		/// <summary>
		/// Waits for a pick and then for the dialog continue. chooseIndex holds the picked index
		/// afterwards, with -1 meaning none picked yet.
		/// </summary>
		public static IEnumerable<int> SayChoose( Dude speaker, string prompt, params string[] choices )
		{
			chooseIndex = -1;
			Dialog.Say( speaker, prompt, null );
			Dialog.OfferChoices( choices, ( int i ) => { chooseIndex = i; } );
			while( chooseIndex == -1 ) yield return 0;
			while( Dialog.IsWaitingForContinue ) yield return 0;
		}

		public static IEnumerable<int> Choose( params string[] choices )
		{
			chooseIndex = -1;
			Dialog.OfferChoices( choices, ( int i ) => { chooseIndex = i; } );
			while( chooseIndex == -1 ) yield return 0;
			while( Dialog.IsWaitingForContinue ) yield return 0;
		}

		#endregion
	}
}
