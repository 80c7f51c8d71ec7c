/*
 * Runs the phone as its own game state. OpenPhone starts it, OnStart loads the phone and begins
 * the slide-in, and each Update advances scripts, dialog and scrolling. ClosePhone only starts the
 * slide-out; Update stops the state once the slide finishes, and OnStop then clears messages and
 * unloads. Init must run first so inst is set.
 */
using Clunky;

namespace TheGame
{
    public class GarysPhoneState : IGameState
    {
        public static GarysPhoneState inst;
        public static void Init()
        {
            if (inst == null)
            {
                inst = new GarysPhoneState();
            }

            if (GarysPhone.buzzSound == null)
            {
                GarysPhone.buzzSound = SoundEffectDepot.AcquireSound("phoneBuzz1");
            }
            
        }

        public static void OpenPhone()
        {
            Game.StartState(inst);
        }

        public static void ClosePhone()
        {
            GarysPhone.StartClosing();
        }

        public override bool ShouldAllowDrawBeneath { get { return true; } }

        public override void OnStart()
        {
            base.OnStart();
            GarysPhone.Load();
            GarysPhone.StartOpening();
        }

        public override void OnStop()
        {
            // Messages are dropped on every stop, so a thread does not carry over to the next
            // opening.
            GarysPhone.ClearMessages();
            GarysPhone.StartClosing();
            GarysPhone.Unload();
            base.OnStop();
        }

        public override void Update()
        {
            base.Update();

            Script.Update();
            Dialog.Update();
            GarysPhone.Update();

            if (GarysPhone.IsFinishedClosing)
            {
                Game.StopState(this);
            }
        }

        public override void Draw()
        {
            base.Draw();
            GarysPhone.Draw();
        }
    }
}
