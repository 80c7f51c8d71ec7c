/*
 * Keeps the static lists of all things and inanimate things and runs the world's per-frame work:
 * Init sets up the subsystems, Update advances them, and BeginDraw, Draw and EndDraw send one
 * frame to the screen in that order. Pausing is counted with tickets, so several callers can pause
 * at once and the world resumes only when the last one unpauses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	/// <summary>
	/// Holds the world's things and drives its update, draw and pausing.
	/// </summary>
	public static class World
	{
		public delegate void OnPauseDelegate();
		public static event OnPauseDelegate OnPauseEvent;
		public static event OnPauseDelegate OnUnpauseEvent;
		
		#region Static properties
		
		public static List<Thing> Everything { get { return everything; } }
		public static List<Thing> EveryInanimateThing { get { return everyInanimateThing; } }
		
		#endregion
		
		#region Members
		
		public static SpriteBatch spriteBatch = null;
		public static PolygonCanvas theCanvas = null;
		public static bool isEnvironmentEnabled = true;
		
		static List<Thing> everything;
		static List<Thing> everyInanimateThing;
		
		/// <summary>
		/// Outstanding tickets; the world counts as paused while any are held. Tickets start at 1,
		/// so -1 never matches one.
		/// </summary>
		static List<int> pauseTickets = new List<int>();
		static int nextPauseTicket = 1;
		
		#endregion
		
		#region Pause controls
		
		public static void Pause(ref int ticket)
		{
			bool isPaused = IsPaused;
			// Drops the caller's previous ticket first, so pausing twice with the same variable
			// still holds only one ticket.
			pauseTickets.Remove(ticket);
			
			pauseTickets.Add(nextPauseTicket);
			ticket = nextPauseTicket++;
			
			// Hooray, first pause ticket enacted ..
			if (isPaused == false && OnPauseEvent != null)
				OnPauseEvent();
		}
		
		public static void Unpause(ref int ticket)
		{
			bool isPaused = IsPaused;
			
			// Example: A pauses and gets 1, B pauses and gets 2. When A unpauses, ticket 2 remains
			// and no event fires. When B unpauses, OnUnpauseEvent fires. A second Unpause with -1
			// removes nothing.
			pauseTickets.Remove(ticket);
			ticket = -1;
			
			// Hooray, no more pause tickets
			if (isPaused == true && IsPaused == false && OnUnpauseEvent != null)
				OnUnpauseEvent();
		}
		
		public static bool IsPaused { get { return pauseTickets.Count() > 0; } }
		
		#endregion
		
		public static Shader defaultShader = null;

		/// <summary>
		/// Initialize the world's subsystems and thing lists.
		/// </summary>
		public static void Init()
		{
			IsoRender.Init();
			Physics.Init();
			Physics.EnableObstagons();
			ModelDepot.Init();
			Map.Init();
			CameraStack.Init();
			Particles.Init();
			Background.Init();
			Water.Init();
			LightEffects.Init();
			
			spriteBatch = new SpriteBatch();
			theCanvas = new PolygonCanvas();
			
			// These lists are created here, so Everything and EveryInanimateThing return null
			// until Init has run.
			everything = new List<Thing>();
			everyInanimateThing = new List<Thing>();
		}
		
		public static void Update()
		{
			CameraStack.Update();
			Background.Update();

			// Placement fading runs even while paused; only particles stop.
			Map.UpdateAlphas();
			
			if (!IsPaused)
			{
				Particles.Update();
			}
		}
		
		/// <summary>
		/// Begin submitting things to be drawn.
		/// </summary>
		public static void BeginDraw()
		{
			// Emptying this each frame means EndDraw draws only the polygons added since
			// BeginDraw.
			theCanvas.allThePrettyGons.Clear();
			spriteBatch.Begin();
			IsoRender.BeginDraw();
		}
		
		/// <summary>
		/// Make everything drawn so far appear on the screen.
		/// </summary>
		public static void EndDraw()
		{
			theCanvas.Draw(0);
			IsoRender.EndDraw();
			LightEffects.Draw();
			spriteBatch.End();
		}
		
		public static void Draw()
		{
			if (isEnvironmentEnabled)
			{
				Pro profiler = Pro.Start("World.Draw");
				Background.Draw();
				Map.Draw();
				Water.Draw();
				Particles.Draw();
				
				foreach (Thing thing in everyInanimateThing)
					// Only draw things whose map layer is visible.
					if (thing.MapLayer == null || !thing.MapLayer.IsHidden)
						thing.Draw();
				profiler.Stop();
			}
		}
		
		public static void FlushDrawRequests()
		{
			IsoRender.Flush();
			LightEffects.Flush();
			spriteBatch.Flush();
		}
		
		public static void UnloadAllInanimateThings()
		{
			// OnDespawn and Unload must not add to or remove from this list during the loop,
			// because foreach over a List throws if it changes.
			foreach (Thing thing in everyInanimateThing)
			{
				thing.OnDespawn();
				thing.Unload();
			}
			everyInanimateThing.Clear();
		}
	}
}
