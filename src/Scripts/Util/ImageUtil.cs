using System.IO;
using UnityEngine;

/// <summary>
/// Makes textures and sprites from image bytes: those of a Resources asset (the image stored as bytes,
/// e.g. "Images/flags/flag_12") or of a file on disk.
/// </summary>
public static class ImageUtil
{
	/// <summary>The texture of the image asset at that Resources path, sized width x height before loading.</summary>
	public static Texture2D LoadTextureFromBytes(string resourcePath, int width, int height)
	{
		TextAsset asset = Resources.Load<TextAsset>(resourcePath);
		if (asset == null)
		{
			throw new UnityException("ImageUtil: no image at " + resourcePath);
		}
		return TextureFromBytes(asset.bytes, width, height, resourcePath);
	}

	public static Sprite LoadSpriteFromBytes(string resourcePath, int width, int height)
	{
		return SpriteFromTexture(LoadTextureFromBytes(resourcePath, width, height));
	}

	/// <summary>The sprite of the image file at that path, or null when there is no such file.</summary>
	public static Sprite LoadSpriteFromFile(string filePath)
	{
		if (!File.Exists(filePath))
		{
			return null;
		}
		return SpriteFromTexture(TextureFromBytes(File.ReadAllBytes(filePath), 2, 2, Path.GetFileNameWithoutExtension(filePath)));
	}

	private static Texture2D TextureFromBytes(byte[] bytes, int width, int height, string name)
	{
		Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
		texture.name = name;
		if (!texture.LoadImage(bytes))
		{
			// As the engine does with bytes that are no image: an 8x8 placeholder.
			texture.Resize(8, 8);
		}
		return texture;
	}

	private static Sprite SpriteFromTexture(Texture2D texture)
	{
		return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
	}
}
