// Stand-in: the look-text and dialog-variable system (InteractionDefinition, ThingInteractions,
// YarnGuy.Condition) and SaveFileHandler are not in the source; they keep what they are given,
// and nothing reads it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Clunky;

namespace TheGame
{
	public static class Global
	{
		public static Dictionary<string, bool> flags = new Dictionary<string, bool>();

		static int pauseTicket = -1;
		static int pauseFramesLeft = 0;

		/// <summary>
		/// Pauses the world, and with it the running script, for the given number of frames.
		/// </summary>
		public static void PauseFrames(int frames)
		{
			pauseFramesLeft = frames;
			World.Pause(ref pauseTicket);
		}

		public static void Update()
		{
			// Runs before Script.Update, so the script misses exactly the paused frames.
			if (pauseFramesLeft > 0)
				pauseFramesLeft--;
			else
				World.Unpause(ref pauseTicket);
		}

		/// <summary>
		/// Warps the actor to the ref point of the given name (callers pass the actor's own spawn
		/// point id) on the given layer: it vanishes and fades in there instead of walking.
		/// </summary>
		public static IEnumerable<int> WarpWithActor(Dude actor, string refPointName, string layerName)
		{
			actor.CutToFadeValue(0);
			actor.FadeIn(0.5f);
			actor.TeleportToRefPoint(Map.GetRefPoint(layerName, refPointName));
			yield break;
		}
	}

	public enum SaveFileSave
	{
		KING_NAME_DISCOVERED,
		GOT_AUGUR_EGG,
		GOT_SPEAR,
	}

	public static class SaveFileHandler
	{
		static HashSet<SaveFileSave> enabled = new HashSet<SaveFileSave>();

		public static void SetEnabled(SaveFileSave save, bool isEnabled)
		{
			if (isEnabled)
				enabled.Add(save);
			else
				enabled.Remove(save);
		}
	}

	public static class TheSpear
	{
		public static Dude omniscienceVoice { get { return AI.Get("Omniscience"); } }

		/// <summary>
		/// Plays the named song from the Music folder; an empty name stops the music.
		/// </summary>
		public static void PlaySong(string songName)
		{
			if (songName == "")
			{
				Sound.FadeOutAndStopMusic();
				return;
			}
			Sound.LoadNextMusic(songName);
			Sound.PlayNextMusic();
		}
	}

	/// <summary>
	/// Goldy spawns under the name set in overrideName, when one is set.
	/// </summary>
	public class GoldyTemplate : NonPlayerDudeTemplate
	{
		public string overrideName;

		public GoldyTemplate() : base("Goldy") { }

		public override void SetupForSpawn(Dude dude)
		{
			if (overrideName != null)
				dude.name = overrideName;
		}
	}

	public enum InteractionType
	{
		Look,
	}

	/// <summary>
	/// What a thing shows for one kind of interaction, and the conditions under which it shows.
	/// </summary>
	public class InteractionDefinition
	{
		public string dialog;
		public List<YarnGuy.Condition> conditions = new List<YarnGuy.Condition>();
		public List<InteractionDefinition> conditionals = new List<InteractionDefinition>();

		public InteractionDefinition AddConditional(YarnGuy.Condition condition)
		{
			InteractionDefinition conditional = new InteractionDefinition();
			conditional.conditions.Add(condition);
			conditionals.Add(conditional);
			return conditional;
		}
	}

	public static class YarnGuy
	{
		/// <summary>
		/// Holds when the dialog variable has the given value.
		/// </summary>
		public class Condition
		{
			public string variable;
			public string value;

			public static Condition SetValue(string variable, string value)
			{
				return new Condition { variable = variable, value = value };
			}
		}
	}

	public static class ThingInteractions
	{
		static ConditionalWeakTable<Thing, Dictionary<InteractionType, InteractionDefinition>> table =
			new ConditionalWeakTable<Thing, Dictionary<InteractionType, InteractionDefinition>>();

		extension(Thing thing)
		{
			public Dictionary<InteractionType, InteractionDefinition> interactions
			{
				get
				{
					return table.GetValue(thing, t => new Dictionary<InteractionType, InteractionDefinition>
						{ { InteractionType.Look, new InteractionDefinition() } });
				}
			}
		}
	}
}
