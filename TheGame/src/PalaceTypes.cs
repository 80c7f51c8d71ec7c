// Stand-in in part: Onija.RenderFace records the faces that are switched on, and nothing draws
// them, because the face art is not in the source.
using System;
using System.Collections.Generic;
using Clunky;

namespace TheGame
{
    public static partial class ThePalaceLevel
    {
        // Set once the judge's ruling has been dealt at the end of JudgeScene.
        public static bool cherishLife = false;

        static readonly float shakeDuration = 0.5f;

        /// <summary>
        /// Shakes the view by up to x, y world units on top of whatever camera is active, with
        /// two swings over shakeDuration whose size falls linearly to zero.
        /// </summary>
        public static void ShakeScreen(float x, float y)
        {
            CameraStack.GotoCamera(new ShakeCam(CameraStack.Cam, new Vector2(x, y)));
        }

        class ShakeCam : ICamera
        {
            ICamera under;
            Vector2 size;
            Vector3 offset = Vector3.Zero;
            float secondsLeft = shakeDuration;

            public ShakeCam(ICamera under, Vector2 size)
            {
                this.under = under;
                this.size = size;
            }

            public override void Update()
            {
                // The last offset is taken back first, so the camera underneath never sees it.
                Camera.WorldPosition = Camera.WorldPosition - offset;
                if (under != null) under.Update();

                secondsLeft = Math.Max(0f, secondsLeft - Game.FrameDeltaTime);
                float lerp = secondsLeft / shakeDuration;
                float sin = (float)Math.Sin(lerp * 4 * Math.PI);
                offset = Vector3.FromXyAndZ(size * (sin * lerp), 0);
                Camera.WorldPosition = Camera.WorldPosition + offset;

                if (secondsLeft <= 0f) CameraStack.RetireCamera(this);
            }
        }
    }

    /// <summary>
    /// Whether the prince is in the palace halls, and whether Bravelix is in the house; on the
    /// banquet map either switches the lamps off.
    /// </summary>
    public static class PalaceHallsGameState
    {
        public static bool hasPrince = false;
        public static bool bravelixInHouse = false;
    }

    /// <summary>
    /// The judge's answers and the one given. SetJudgeRuling is called on the dude the jurors'
    /// tally landed on.
    /// </summary>
    public static class Dside
    {
        public enum JudgeAnswer
        {
            Unknown,
            ForTheAgriwego,
            ForTheDeathOfGlug,
            ForTheImprisonmentOfBravelix,
            ForTheAcquittalOfBravelix,
        }

        public static Dude judge = null;
        public static JudgeAnswer ruling = JudgeAnswer.Unknown;

        public static void SetJudgeRuling(this Dude dude, JudgeAnswer answer)
        {
            judge = dude;
            ruling = answer;
        }
    }

    /// <summary>
    /// Onija's face reactions, shown beside a line of dialog. A face stays on until it is
    /// switched off; frame is the frame count of the line it is shown with.
    /// </summary>
    public class Onija
    {
        public enum FaceReaction
        {
            Happy0,
            Thinking0,
            Thinking1,
            Thinking2,
            Thinking3,
            Thinking4,
            Thinking5,
            Thinking6,
            Alarmed,
            CrushedFear0,
        }

        public static Onija inst = new Onija();

        public HashSet<FaceReaction> facesOn = new HashSet<FaceReaction>();
        public int faceFrame = 0;

        public void RenderFace(FaceReaction reaction, bool onOff, int frame = 0)
        {
            if (onOff)
            {
                facesOn.Add(reaction);
                faceFrame = frame;
            }
            else
            {
                facesOn.Remove(reaction);
            }
        }
    }
}
