/*
 * Holds a character's portrait sprites and picks one by name prefix and expression tags, falling
 * back to a base expression.
 */
using System.Collections.Generic;

using UnityEngine;



[CreateAssetMenu(menuName = "ScriptableObject/Portrait Container")]

public class PortraitContainer : ScriptableObject
{

	public List<Sprite> sprites;



	public Sprite FindPortrait(string characterName, List<string> tags)
	{

		Sprite sprite = null;



		string namePrefix = characterName + "_";



		for (int i = 0; i < sprites.Count; i++)
		{

			sprite = sprites[i];

			// Sprites must start with the name plus an underscore, except for ???, which tests
			// every sprite.
			if (!sprite.name.StartsWith(namePrefix) && characterName != "???")
				continue;


			if (tags != null)

			for (int j = 0; j < tags.Count; j++)
			{

				string tag = tags[j];

				if (tag == "trisoffice")

					tag = "trisofficebase";

				

				// Tags match case-insensitively, either as an underscore-led part of the sprite
				// name or as a prefix of the name with underscores removed. For character Guard
				// and tag angry, Guard_Angry matches.
				if (sprite.name.ToLower().Contains("_" + tag.ToLower()))

					return sprite;



				// try cutting the underscores out
				if (sprite.name.Replace("_",string.Empty).ToLower().StartsWith(tag.ToLower()))

					return sprite;

			}

		}




		string defaultExpression = "base";

		Sprite baseItem = sprites.Find(s => s.name.StartsWith(namePrefix) && s.name.ToLower().Contains("_" + defaultExpression));
        // For ??? with no prefixed base sprite, any base sprite is used when some tag starts with
        // this container's asset name.
        if (baseItem == null && characterName == "???" && tags != null && tags.Exists(t => t.ToLower().StartsWith(name.ToLower())))
            baseItem = sprites.Find(s => s.name.ToLower().Contains("_" + defaultExpression));

        return baseItem;

	}

}
