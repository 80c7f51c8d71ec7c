/*
 * Runs the lyre as a game state stacked over the world. Init builds the single instance and
 * registers note sequences with callbacks, and Start pushes that instance. OnStart and OnStop take
 * and give back the world pause, mouse control, the lyre image and one sound instance per string.
 * Each frame, Update fades the GUI in, turns mouse drags across note buttons into presses and
 * shakes the labels of recently struck strings. OnPressNote plays the string, appends its index to
 * a bounded queue and fires the callback of the first registered sequence that ends the queue.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Clunky;
using SoundState = Microsoft.Xna.Framework.Audio.SoundState;

namespace TheGame
{
	public class LyreGameState : IGameState
	{
		/// <summary>
		/// Only Init assigns this. The static OnChooseExit reads it, so Init must run before the
		/// exit button can be clicked.
		/// </summary>
		private static LyreGameState inst = null;
		public static LyreGameState Inst
		{
			get
			{
				return inst;
			}
		}

		/// <summary>
		/// Builds one button per note. Each delegate captures its own copy of the index, because
		/// the for-loop variable is shared across iterations and would otherwise give every button
		/// the final value.
		/// </summary>
		public LyreGameState()
		{
			noteList.align = Clunky.GUIList.LayoutAlign.LeftToRight;
			noteList.fitInside = true;
			noteList.firstIsContainer = false;

			int numNotes = LyreGameState.numNotes;
			Color highlightColor = new Color(0.5f, 0.5f, 1.0f);
			for (int i = 0; i < numNotes; i++)
			{
				int iForClosure = i;
				GUIButton noteButton = new GUIButton(noteLabels[i], delegate (ButtonInternal b) { this.OnPressNote(iForClosure); }, null);
				noteButton.playPressSound = false;
				noteButton.butt.Font = FightyUI.labelFont;
				noteButton.panelArt = null;
				noteButton.highlightLabelColor = highlightColor;
				noteList.Adopt(noteButton);
			}

			guiRoot.Adopt(lyreImage);
			guiRoot.Adopt(noteList);
		}

		/// <summary>
		/// Index i of notePitches, noteLabels, vibration, stringSfxInstances and noteList.Babies
		/// all refer to the same string. Each pitch is passed to the sound instance for that
		/// string.
		/// </summary>
		public static readonly float[] notePitches = new float[] { -0.5f, -1.0f / 3.0f, -0.25f, -1.0f / 12.0f, 1.0f / 12.0f, 1.0f / 3.0f };
		/// <summary>
		/// One fade step, in Game.CurrentTime units. It is the delay before the GUI attaches, the
		/// ramp of the background overlay, and the wait before the state stops on exit.
		/// </summary>
		private static readonly float fadeDuration = 0.66f;
		private static readonly int numNotes = 6;
		private static readonly string[] noteLabels = new string[] { "F#", "G#", "A", "B", "C#", "E" };
		
		/// <summary>
		/// A value of -1 means no ticket is held. It is passed by ref to World.Pause in OnStart and
		/// to World.Unpause in OnStop.
		/// </summary>
		private int worldPauseTicket = -1;
		/// <summary>
		/// Per-string shake timers. OnPressNote sets one to 1, and Update lowers it by the frame
		/// delta down to 0.
		/// </summary>
		private float[] vibration = new float[numNotes];
		/// <summary>
		/// Indices of the most recent notes, trimmed in OnPressNote to the length of the longest
		/// registered sequence.
		/// </summary>
		private Queue<int> sequence = new Queue<int>();

		private GUIElement guiRoot = new GUIElement();
		private GUIImage lyreImage = new GUIImage();
		private GUIButton exitButton = new GUIButton("Back", OnChooseExit);
		private GUIList noteList = new GUIList();

		private int mouseControlTicket = -1;
		private SoundEffectInstance[] stringSfxInstances = new SoundEffectInstance[numNotes];
		/// <summary>
		/// Index of the note button under the held mouse on the previous frame, or -1 when there is
		/// none or the button is up.
		/// </summary>
		public int lastFrameMousePressIndex = -1;

		private double stateStartTime;
		private double choseExitTime;
		private bool isExiting;
		/// <summary>
		/// OnStop uses this flag together with numNotesPlayed to decide whether to start the
		/// failure scene.
		/// </summary>
		public bool playedASequence;
		public int numNotesPlayed;

		public class PossibleSequence
		{
			public int[] notes;
			public PlaySequenceDelegate onPlaySequence;

			public PossibleSequence(int[] n, PlaySequenceDelegate onPlay)
			{
				this.notes = n;
				this.onPlaySequence = onPlay;
			}
		}
		/// <summary>
		/// FindPossibleSequence keeps the note arrays in this list unique.
		/// </summary>
		private List<PossibleSequence> possibleSequences = new List<PossibleSequence>();

		public delegate bool PlaySequenceDelegate();

		public static void Init()
		{
			inst = new LyreGameState();

			// Notes 4, 2, 0, 3 are the C#, A, F#, B buttons. The callback always returns true, so
			// a match always starts the exit, but the scene only starts inside the story-progress
			// window.
			inst.RegisterSequenceHandler(new int[] { 4, 2, 0, 3 }, delegate
			{
				if (Winkali.progress >= Winkali.StoryProgress.DefeatedWyYueen && Winkali.progress < Winkali.StoryProgress.HintAbtLyreSongName)
				{
					Script.StartScript(ThePalaceLevel.PlayHarpScene());
				}
				return true;
			});
		}

		public static void Start()
		{
			Game.StartState(inst);
		}

		public override bool ShouldAllowDrawBeneath { get { return true; } }
		public override bool ShouldAllowUpdateBeneath { get { return true; } }

		public override void OnStart()
		{
			base.OnStart();

			// The flag is forced off only for the ClearImmediate call and then restored, so the
			// setting in place before this state survives.
			bool willClearOnNext = Dialog.willFramedCamClearOnContinue;
			Dialog.willFramedCamClearOnContinue = false;
			Dialog.ClearImmediate();
			Dialog.willFramedCamClearOnContinue = willClearOnNext;

			stateStartTime = Game.CurrentTime;
			sequence.Clear();
			playedASequence = false;
			numNotesPlayed = 0;

			lyreImage.image = ImageDepot.AcquireImage(Path.Combine("Image", "palace", "lyre"));

			// Sizes the image in fractions of the screen and centres it. For example, an
			// 800-pixel-wide texture on a 1600-pixel viewport gives w = 0.5 and x = 0.25.
			FloatRectangle screenBounds = TheGraphics.ViewportBounds.ToFloatRectangle();
			FloatRectangle imgBounds = lyreImage.image.texture.Bounds;
			float w = (float)imgBounds.Width / screenBounds.Width;
			float h = (float)imgBounds.Height / screenBounds.Height;
			lyreImage.LocalBounds = new FloatRectangle(0.5f - 0.5f * w, 0.5f - 0.5f * h, w, h);

			float exitButtonW = 0.1f;
			exitButton.LocalBounds = new FloatRectangle(0.5f - 0.5f * exitButtonW, 0.85f, exitButtonW, 0.05f);
			noteList.LocalBounds = new FloatRectangle(0.2f, 0.1f, 0.6f, 0.05f);
			noteList.localLayer = 0.6f;

			isExiting = false;

			World.Pause(ref worldPauseTicket);

			Mouse.AcquireControl(ref mouseControlTicket);
			// The exit button is detached on every start so that Update adds it back only once the
			// image has fully faded in.
			if (exitButton.Mama != null)
			{
				guiRoot.Disown(exitButton);
			}
			if (Bravelix.progress >= Bravelix.StoryProgress.SpokeToHollyMirrorman && Winkali.progress < Winkali.StoryProgress.HintAbtLyreSongName)
			{
				GarysPockets.ForceShow(3.0f);
			}

			List<Thing> toFrame = new List<Thing>() { AurochLyre.TheLyre };
			List<Vector3> frameAt = new List<Vector3>() { AurochLyre.TheLyre.Position + new Vector3(0.0f, 0.0f, 8.0f) };
			Dialog.FrameScene(toFrame, frameAt, false);

			// Only empty slots are filled. OnStop releases the instances and sets them to null, so
			// each start makes fresh ones.
			for (int i = 0; i < stringSfxInstances.Length; i++)
			{
				if (stringSfxInstances[i] == null)
				{
					stringSfxInstances[i] = Sound.CreateInstance(AurochLyreTemplate.noteSound, 1.0f, notePitches[i], 0.0f, false);
				}
			}

			lastFrameMousePressIndex = -1;

			Dialog.showCinematicBars = true;

			// Re-enables the controls in case an earlier OnSuspend disabled them.
			exitButton.Enable();
			exitButton.Show();
			foreach (GUIElement noteButton in noteList.Babies)
			{
				noteButton.Enable();
			}
		}

		public override void OnStop()
		{
			Dialog.ClearFramedCamera();
			Mouse.ReleaseControl(ref mouseControlTicket);
			World.Unpause(ref worldPauseTicket);

			GUI.root.Disown(guiRoot);

			ImageDepot.ReleaseImage(ref lyreImage.image);

			base.OnStop();
			// The failure scene starts when notes were played but no registered sequence matched,
			// and only before the lyre-song hint.
			if (!playedASequence && numNotesPlayed > 0 && Winkali.progress < Winkali.StoryProgress.HintAbtLyreSongName)
			{
				Script.StartScript(ThePalaceLevel.FailHarpScene());
			}

			for ( int i = 0; i < stringSfxInstances.Length; i++)
			{
				SoundEffectInstance sfx = stringSfxInstances[i];
				if (sfx != null)
				{
					// The slot is cleared before release so the next OnStart recreates the
					// instance.
					stringSfxInstances[i] = null;
					Sound.StopAndRelease(ref sfx);
				}
			}

			Dialog.showCinematicBars = false;
		}

		public override void OnSuspend()
		{
			// While another state is on top, the exit button is hidden and all buttons are
			// disabled. OnResume undoes this.
			exitButton.Disable();
			exitButton.Hide();
			foreach (GUIElement noteButton in noteList.Babies)
			{
				noteButton.Disable();
			}
			base.OnSuspend();
		}

		public override void OnResume()
		{
			base.OnResume();
			exitButton.Enable();
			exitButton.Show();
			foreach (GUIElement noteButton in noteList.Babies)
			{
				noteButton.Enable();
			}
		}

		public override void Update()
		{
			base.Update();

			double time = Game.CurrentTime;

			// On exit, the GUI is removed at once and the state stops after one fade step. Draw
			// fades the overlay out over that same interval.
			if (isExiting)
			{
				if (guiRoot.Mama != null)
				{
					GUI.root.Disown(guiRoot);
				}
				if ((float)(time - choseExitTime) > fadeDuration)
				{
					Game.StopState(this);
				}
			}
			else if (IsTopState)
			{
				// The GUI attaches only while this is the top state and one fade step after start.
				if (guiRoot.Mama == null)
				{
					if ((float)(time - stateStartTime) > fadeDuration)
					{
						GUI.root.Adopt(guiRoot);
					}
				}
			}

			// Holding the mouse and leaving a button presses that button. For example, holding
			// over button 2 and moving to 3 (or off every button, which gives -1) calls
			// OnPressNote(2). Releasing resets the index without a press, so a plain click relies
			// on the button's own delegate.
			if (guiRoot.Mama != null && Mouse.LBHeld())
			{
				int pressI = -1;
				int index = 0;
				foreach (GUIElement g in noteList.Babies)
				{
					if (g.IsMouseOver)
					{
						pressI = index;
						break;
					}
					index++;
				}
				if (lastFrameMousePressIndex != -1 && pressI != lastFrameMousePressIndex)
				{
					OnPressNote(lastFrameMousePressIndex);
				}
				lastFrameMousePressIndex = pressI;
			}
			else
			{
				lastFrameMousePressIndex = -1;
			}

			// Stays at 0 for one fade step, then ramps to 1. At 0.99 after start: (0.99 - 0.66) /
			// 0.66 = 0.5.
			float fadeAlpha = TheMath.Limit(((float)(time - stateStartTime) - fadeDuration) / fadeDuration, 0.0f, 1.0f);
			lyreImage.opacity = fadeAlpha;
			if (exitButton.Mama == null && fadeAlpha >= 1.0f)
			{
				guiRoot.Adopt(exitButton);
			}

			float dt = Game.FrameDeltaTime;
			float vibFrequency = 260.0f;
			float maxVibAmplitude = 10.0f;
			// Horizontal offset of up to ±10 at 260 cycles per time unit, scaled per string by its
			// timer (capped at 1). A struck label therefore shakes for one time unit while the
			// shake dies away.
			float vibX = maxVibAmplitude * (float)System.Math.Cos(2.0 * Math.PI * time * vibFrequency);
			for (int i = 0; i < numNotes; i++)
			{
				vibration[i] = Math.Max(0, vibration[i] - dt);
				float v = Math.Min(1.0f, vibration[i]);

				// Relies on the button order matching the note indices. Children that are not
				// GUIButtons are skipped.
				GUIButton noteButton = noteList.Babies[i] as GUIButton;
				if (noteButton != null)
				{
					noteButton.butt.textOffset.X = v * vibX;
				}
			}
		}

		public override void Draw()
		{
			base.Draw();

			double time = Game.CurrentTime;
			// Ramps to 1 over the first fade step. On exit it is multiplied by 1 - exitAlpha, so
			// it returns to 0 by the time Update stops the state. The overlay tops out at 0.66
			// opacity.
			float alpha = TheMath.Limit((float)(time - stateStartTime) / fadeDuration, 0.0f, 1.0f);
			if (isExiting)
			{
				float exitAlpha = TheMath.Limit((float)(time - choseExitTime) / fadeDuration, 0.0f, 1.0f);
				alpha *= 1.0f - exitAlpha;
			}
			GUI.DrawRect(GUI.theSpriteBatch, TheGraphics.ViewportBounds.ToFloatRectangle(), new Clunky.Color(0.9f, 0.9f, 1.0f, 0.66f * alpha), 0.0f);
		}

		public void StartExiting()
		{
			// Keeps the first exit time, so repeated calls do not extend the fade.
			if (!isExiting)
			{
				isExiting = true;
				choseExitTime = Game.CurrentTime;
			}
		}

		public static void OnChooseExit(ButtonInternal b)
		{
			inst.StartExiting();
		}

		public void OnPressNote(int index)
		{
			if (isExiting)
			{
				return;
			}
			numNotesPlayed++;
			vibration[index] = 1.0f;

			if (index >= 0 && index < stringSfxInstances.Length)
			{
				SoundEffectInstance inst = stringSfxInstances[index];
				if (inst != null)
				{
					// A string that is still sounding is replaced by a new playing instance at the
					// same pitch, which restarts it. A stopped instance is simply played again.
					if (inst.State != SoundState.Stopped)
					{
						float pitch = inst.Pitch;
						inst.Stop();
						Sound.StopAndRelease(ref inst);
						inst = Sound.PlayAndKeepInstance(AurochLyreTemplate.noteSound, 1.0f, pitch, 0.0f, false);
						stringSfxInstances[index] = inst;
					}
					else
					{
						inst.Play();
					}
				}
			}

			sequence.Enqueue(index);

			// @hack
			int minNotes = int.MaxValue;
			int maxNotes = 0;
			foreach (PossibleSequence seq in possibleSequences)
			{
				int n = seq.notes.Length;
				minNotes = Math.Min(minNotes, n);
				maxNotes = Math.Max(maxNotes, n);
			}
			while (sequence.Count > maxNotes)
			{
				sequence.Dequeue();
			}
			if (sequence.Count >= minNotes)
			{
				foreach (PossibleSequence seq in possibleSequences)
				{
					if (seq.notes.Length > sequence.Count)
					{
						continue;
					}
					if (seq.onPlaySequence == null)
					{
						continue;
					}
					bool matches = true;
					// Compares the sequence against the tail of the queue. For queue [1,4,2,0,3]
					// and sequence 4,2,0,3, elements 1 through 4 are compared, and they match.
					for (int i = 0; i < seq.notes.Length; i++)
					{
						int shouldBe = seq.notes[i];
						int isNow = sequence.ElementAt(sequence.Count - seq.notes.Length + i);
						if (isNow != shouldBe)
						{
							matches = false;
							break;
						}
					}
					if (matches)
					{
						playedASequence = true;
						// Only the first matching sequence fires. A true result also starts the
						// exit.
						bool doExit = seq.onPlaySequence();
						if (!doExit)
						{
							break;
						}
						StartExiting();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns the first entry whose notes are equal element by element with the same length,
		/// or null.
		/// </summary>
		private PossibleSequence FindPossibleSequence(int[] notes)
		{
			foreach (PossibleSequence s in possibleSequences)
			{
				if (s.notes.Length == notes.Length)
				{
					bool equals = true;
					for (int i = 0; i < notes.Length; i++)
					{
						if (notes[i] != s.notes[i])
						{
							equals = false;
							break;
						}
					}
					if (equals)
					{
						return s;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Re-registering the same notes replaces the callback instead of adding a duplicate. The
		/// array is stored as passed.
		/// </summary>
		public void RegisterSequenceHandler(int[] notes, PlaySequenceDelegate onPlay)
		{
			PossibleSequence poss = FindPossibleSequence(notes);
			if (poss == null)
			{
				possibleSequences.Add(new PossibleSequence(notes, onPlay));
			}
			else
			{
				poss.onPlaySequence = onPlay;
			}
		}

		public void UnregisterSequenceHandler(int[] notes)
		{
			// Repeats until no equal entry remains, so every duplicate is removed.
			while (true)
			{
				PossibleSequence poss = FindPossibleSequence(notes);
				if (poss == null)
				{
					return;
				}
				possibleSequences.Remove(poss);
			}
		}
	}
}
