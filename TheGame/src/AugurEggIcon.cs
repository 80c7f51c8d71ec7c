/*
 * Pocket icon for the egg screen: starting it begins exiting the lyre state and shows
 * EggGameState, and its showing and stopping checks ask that state's instance.
 */
using System.IO;
using Clunky;
namespace TheGame {
	public class AugurEggIcon : PocketIcon {
		public AugurEggIcon() : base(Path.Combine("Image", "market", "egg" ), null ) {
		}
		public override void StartState() {
			LyreGameState.Inst.StartExiting();
			EggGameState.Show();
		}
		public override void StopState() {
			EggGameState.Hide();
		}
		public override bool IsShowingState {
			get { return EggGameState.inst.IsOnStack; }
		}
		public override bool CanStopState {
			get { return EggGameState.inst.CanHide(); }
		}
	}
}
