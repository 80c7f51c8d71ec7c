/*
 * Saves and loads a list by running one shared member saver/loader over each element, optionally
 * inside a wrapping tag of its own.
 */
using System.Collections.Generic;

namespace Clunky
{
    public class ListSaverLoader<T> : SaverLoader
	{
		public List<T> members;
		public SaverLoader memberSL;

		public ListSaverLoader(string listTagName, SaverLoader msl) : base(listTagName)
		{
			memberSL = msl;
		}

        public override object GetLoadedData()
        {
            return members;
        }

        public override void SetDataToSave(object data)
        {
            var members = data as List<T>;
            if (members != null)
                this.members = members;
            else
                throw new System.Exception("bad value for SetDataToSave");
        }

		protected override bool IsRequired { get { return isRequired; } }
		public bool isRequired = true;

		/// <summary>
		/// When isRequired is false, a null or empty list writes nothing; otherwise members must be
		/// non-null. A null tagName writes the members straight into the current block.
		/// </summary>
		public override void Save(XmlSavey savey)
		{
			if (!isRequired)
			{
				if (members == null || members.Count == 0)
					return;
			}

			bool saveAsBlock = (tagName != null);

			XmlSavey.TagBlock listBlock = saveAsBlock ? savey.WriteBeginTag(tagName) : savey.CurrentTagBlock;
			foreach (var member in members)
			{
				// memberSL is shared, so its data is overwritten for each member in turn.
				memberSL.SetDataToSave(member);
				memberSL.Save(savey);
			}
			if (saveAsBlock)
				savey.WriteEndTag(listBlock);
		}

		public override void Load(XmlLoady loady)
		{
			members = new List<T>();
			// Every child must carry the member's tag name; the first stray tag or member error
			// ends the loop, leaving members with the elements read so far.
			foreach (var tb in loady)
			{
				if (tb.name != memberSL.tagName)
				{
					loady.Error("Found unexpected tag <" + tb.name + "> as child of " +GetParentTagName(loady));
					break;
				}
				memberSL.Load(loady);
				if (loady.HasFoundError())
					break;
				var member = (T)(memberSL.GetLoadedData());
				members.Add(member);
			}
		}

        public override void Clear()
        {
            members = null;
        }
	}
}
