using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Clunky
{
	/// <summary>
	/// Holds the spawn templates, keyed by template id.
	/// </summary>
	public class SpawnFactory
	{
		// Keys are the SpawnTemplate ids ...
		public Dictionary<string, SpawnTemplate> templatePalette = new Dictionary<string, SpawnTemplate>();
		
		public void AddTemplate(SpawnTemplate template)
		{
			// Adding a template with an existing id replaces the old one.
			templatePalette[template.templateID] = template;
		}
		
		public SpawnTemplate GetTemplate(string id)
		{
			SpawnTemplate template;
			// Throws on a null id.
			if (templatePalette.TryGetValue(id, out template))
			{
				return template;
			}
			
			return null;
		}
	}
}
