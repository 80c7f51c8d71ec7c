/*
 * Serves as the base for per-type content caches that keep one shared instance per file location
 * and count references to it. Acquire returns a cached entry and bumps its count, or creates one
 * through CreateEmpty and loads it through the subclass's Load. Release and SetRef count down and
 * call Unload at zero. With isDelayingLoad set, Acquire caches unloaded entries marked pending,
 * and ProcessDelayedLoads or ProcessDelayedLoad load them later, dropping failures from the cache.
 * RefreshFileLocations builds the list that Exists checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Clunky
{
	public abstract class ContentDepot
	{
		protected List<string> fileLocationList = new List<string>();
		/// <summary>
		/// Entries here are added to the location list, and Release never unloads them.
		/// </summary>
		protected List<Content> unsavedContent = new List<Content>();
		protected Dictionary<string, Content> loaded = new Dictionary<string, Content>();
		protected string contentName = "";
		protected List<string> fileExtensions = new List<string>();
		public bool isDelayingLoad;

		protected abstract bool Load(Content content);

		protected abstract Content CreateEmpty(string fileLocation);

		protected abstract void Unload(Content content);

		public ContentDepot(string aContentName, string defaultFileExtension)
		{
			contentName = aContentName;
			fileExtensions.Add(defaultFileExtension);
		}

		public void RefreshFileLocations()
		{
			fileLocationList.Clear();

			string contentPath = FileSystem.GetContentFilePath(GetContentName());
			foreach (string fileExtension in fileExtensions)
			{
				// Searches the content directory recursively for every registered extension;
				// unsaved entries are appended afterwards so that Exists also finds them.
				FileSystem.GatherFileLocations(fileExtension, contentPath, FileFindMode.Recursive, fileLocationList);
			}
			foreach (Content c in unsavedContent)
			{
				fileLocationList.Add(c.fileLocation);
			}
		}

		public bool Exists(string fileLocation)
		{
			return fileLocationList.Contains(fileLocation);
		}

		public bool IsLoaded(string fileLocation)
		{
			return loaded.ContainsKey(fileLocation);
		}

		public string[] GetLoadedList()
		{
			return loaded.Keys.ToArray();
		}

		public virtual void Save(Content content)
		{
			Popup.OhShit("Save not implemented for this type of content.");
		}

		public Content Acquire(string fileLocation, bool onlyIfLoaded = false)
		{
			Content c = null;
			loaded.TryGetValue(fileLocation, out c);
			if (c == null)
			{
				// With onlyIfLoaded set, a cache miss returns null and creates nothing.
				if (onlyIfLoaded == false)
				{
					c = CreateEmpty(fileLocation);
					if (isDelayingLoad)
					{
						// The entry is cached before any data is loaded, so callers receive an
						// object that gets filled in later.
						c.isPendingLoad = true; // this flag was meant for asynchronous loads, but in this case it just means the game DOESN'T know the content has actually been loaded yet
						c.refCount = 1;
						loaded.Add(fileLocation, c);
					}
					else if (Load(c))
					{
						// A failed load is not cached and yields null, so the next Acquire tries
						// again.
						c.refCount = 1;
						loaded.Add(fileLocation, c);
					}
					else
						c = null;
				}
			}
			else
				c.refCount++;
			return c;
		}

		public void Release<T>(ref T content) where T : Content
		{
			Content c = null;
			if (loaded.TryGetValue(content.fileLocation, out c))
			{
				// Only the exact cached instance is counted down; a different object with the same
				// location is ignored, though the caller's reference is still set to null.
				if (Object.ReferenceEquals(content, c))
				{
					content.refCount--;
					if (content.refCount <= 0 && unsavedContent.Contains(content) == false)
					{
						Unload(content);
						loaded.Remove(content.fileLocation);
					}
				}
			}
			content = null;
		}

		public void SetRef<T>(ref T content, T newValue) where T : Content
		{
			if (Object.ReferenceEquals(content, newValue))
			{
				return; // same.
			}

			// The new reference is counted before the old one is released; the early return above
			// stops a single object from being both counted up and released in one call.
			if (newValue != null)
				newValue.refCount++;
			if (content != null)
				Release(ref content);
			content = newValue;
		}

		public virtual Content CreateNew(string fileLocation)
		{
			Popup.OhShit("Content creation not implemented for this content type: " + contentName);
			return null;
		}

		public virtual Content CreateNewUnnamed(string containingPath)
		{
			// Example: "Maps" with contentName "Image" is combined with "Some Image".
			return CreateNew(Path.Combine(containingPath, "Some " + contentName));
		}

		public XmlFiley BeginLoadXml(string fileLocation)
		{
			XmlFiley file = new XmlFiley(GetContentName(), GetFileExtension(), GetContentName());
			if (file.BeginLoad(fileLocation))
				return file;
			else
			{
				if (file.LastLoadError != null && file.LastLoadError != "")
					Popup.OhShit(file.LastLoadError);
			}
			return null;
		}

		public XmlFiley BeginSaveXml(string fileLocation)
		{
			XmlFiley file = new XmlFiley(GetContentName(), GetFileExtension(), GetContentName());
			if (file.BeginSave(fileLocation))
				return file;
			return null;
		}

		public List<string> GetFileLocationList()
		{
			return fileLocationList;
		}

		public string GetContentName()
		{
			return contentName;
		}

		public string GetFileExtension()
		{
			// The first extension is the default one passed to the constructor.
			return fileExtensions.FirstOrDefault();
		}

		public string GetFileExtension(int index)
		{
			return fileExtensions.ElementAt(index);
		}

		public void ProcessDelayedLoads(System.Action<string> loadMessageHandler)
		{
			// Failures are collected and removed after the loop, because removing from a
			// dictionary while enumerating its values throws.
			List<string> toRemove = new List<string>();
			foreach (Content content in loaded.Values)
			{
				if (content.isPendingLoad)
				{
					if (AsyncLoad.IsShuttingDown)
					{
						// Returns mid-loop, so later pending entries stay pending and the failures
						// collected so far stay cached.
						return;
					}

					if (loadMessageHandler != null)
					{
						loadMessageHandler("Loading " + content.fileLocation);
					}
					if (Load(content))
					{
						content.isPendingLoad = false;
					}
					else
					{
						toRemove.Add(content.fileLocation);
						if(loadMessageHandler != null)
						{
							loadMessageHandler("FAILED");
						}
					}
				}
			}
			foreach (var fileLoc in toRemove)
				loaded.Remove(fileLoc);
		}

		public void ProcessDelayedLoad(Content content)
		{
			if (content.isPendingLoad)
			{
				if (Load(content))
				{
					content.isPendingLoad = false;
				}
				else
					loaded.Remove(content.fileLocation);
			}
		}
	}
}
