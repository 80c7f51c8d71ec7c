using System.Collections.Generic;

namespace Clunky
{
	/// <summary>
	/// Allows to keep track of simple strict trees, without having to type the cast syntax all the time.
	/// </summary>
	public abstract class Tree<T> where T : Tree<T>
	{
		T mama = null;
		public T Mama { get { return mama; } }
		
		List<T> babies;
		public T[] Babies
		{
			get
			{
				if ( babies == null )
					return new T[0];
				else
					return babies.ToArray();
			}
		}
		
		public int BabyCount { get { return babies == null ? 0 : babies.Count; } } 

		protected virtual bool CanAdopt(T baby) { return true; }
		protected virtual bool CanDisown(T baby) { return true; }
		protected virtual void OnAdopting(T baby) { }
		protected virtual void OnAdopted(T baby) { }
		protected virtual void OnDisowning(T baby) { }
		protected virtual void OnDisowned(T baby) { }

		public virtual void Adopt(T baby)
		{
			if (baby == null)
				return;
			// The already-adopted check only runs once the list exists. Adopting a node that has
			// another parent removes it from that parent's list.
			if (babies == null)
				babies = new List<T>();
			else if (baby.mama == this)
				return;

			if (!this.CanAdopt(baby))
				return;
			this.OnAdopting(baby);
			if (baby.mama != null && baby.mama.babies != null)
				baby.mama.babies.Remove(baby);
			babies.Add(baby);
			baby.mama = this as T;
			this.OnAdopted(baby);
		}

		public virtual void Disown(T baby)
		{
			// Unknown or null children are ignored, and CanDisown can veto the removal.
			if (babies == null || !babies.Contains(baby))
				return;
			if (!this.CanDisown(baby))
				return;

			this.OnDisowning(baby);
			babies.Remove(baby);
			baby.mama = null;
			this.OnDisowned(baby);
		}

		/// <summary>
		/// Skips CanDisown, and the list is cleared after the loop because it cannot change during
		/// enumeration.
		/// </summary>
		public virtual void ForceDisownAll()
		{
			if (babies == null)
				return;

			foreach ( T child in babies ) 
			{
				this.OnDisowning( child );
				child.mama = null;
				this.OnDisowned( child );
			}
			babies.Clear();
		}

		/// <summary>
		/// Checks only proper ancestors, so a node is never its own ancestor.
		/// </summary>
		public bool HasAncestor(Tree<T> ancestor)
		{
			if (ancestor == null)
				return false;

			Tree<T> p = mama;
			while (p != null)
			{
				if (p == ancestor)
					return true;
				p = p.mama;
			}
			return false;
		}
	}
}
