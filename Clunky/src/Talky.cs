/*
 * Base for behaviour attached to a Dude: spawn stores it, despawn clears it, interaction ends at
 * once, and breaking is refused.
 */
namespace Clunky {
    public abstract class Talky {
        public Dude dude;

        public virtual void OnSpawn ( Dude d ) {
            dude = d;
        }
        public virtual void OnDespawn () {
            dude = null;
        }
        public virtual void OnInteract ( Player player ) {
            dude.EndInteract();
        }
        public virtual bool TryBreakInteract ( Player player ) {
            return false;
        }
    }
}
