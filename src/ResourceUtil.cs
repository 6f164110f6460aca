/*
 * Loads assets embedded in the mod's assembly as manifest resources: PNGs become sprites or arrays
 * of animation frames, WAV data becomes an AudioClip, and text is read into strings. Resource
 * names are built from a folder prefix, an optional AssetType segment and the file name; a missing
 * name throws FileNotFoundException except in the OrNull variants, which return null.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace PharloomFishing;

public static class ResourceUtil
{
	private const string SpritesPath = $"{nameof(PharloomFishing)}.Assets.Sprites.";
	private const string AnimationsPath = $"{nameof(PharloomFishing)}.Assets.Animations.";
	private const string AudioPath = $"{nameof(PharloomFishing)}.Assets.Audio.";
	public const string LanguagesPath = $"{nameof(PharloomFishing)}.Data.Languages.";
	public const string DataPath = $"{nameof(PharloomFishing)}.Data.";

	/// <summary>
	/// Selects an extra name segment: Default adds none, any other value inserts its own name, so
	/// UI gives ...Sprites.UI.file.png.
	/// </summary>
	public enum AssetType
	{
		Default,
		Fishes,
		Craw,
		UI
	}

	/// <summary>
	/// Example: ("lock_indicator", 100, UI) loads
	/// PharloomFishing.Assets.Sprites.UI.lock_indicator.png; the sprite is pivoted at its center
	/// and both sprite and texture are named after the resource path.
	/// </summary>
	public static Sprite LoadEmbeddedSprite(string file, float pixelsPerUnit,
		AssetType assetType = AssetType.Default)
	{
		string path = SpritesPath + (assetType == AssetType.Default ? "" : $"{assetType}.") + file + ".png";
		Texture2D texture = LoadEmbeddedTexture2D(path);
		var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f),
			pixelsPerUnit);
		sprite.name = sprite.texture.name = path;
		return sprite;
	}

	/// <summary>
	/// Frames are numbered 0 to frames - 1, each loaded from folder.i.png; the first missing frame
	/// throws, so no partial array is returned.
	/// </summary>
	public static Sprite[] LoadEmbeddedAnimation(string folder, int frames, float pixelsPerUnit,
		AssetType assetType = AssetType.Default)
	{
		var sprites = new Sprite[frames];
		for (int i = 0; i < frames; i++)
		{
			string path = $"{AnimationsPath}{(assetType == AssetType.Default ? "" : $"{assetType}.")}{folder}.{i}.png";
			Texture2D texture = LoadEmbeddedTexture2D(path);
			var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f),
				pixelsPerUnit);
			sprite.name = sprite.texture.name = path;
			sprites[i] = sprite;
		}

		return sprites;
	}

	private static Texture2D LoadEmbeddedTexture2D(string path)
	{
		using Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(path) ??
		                 throw new FileNotFoundException($"Embedded resource {path} not found");
		var streamBytes = new byte[s.Length];
		s.Read(streamBytes, 0, (int) s.Length);

		// The 1x1 size is only a starting point; LoadImage resizes the texture to the decoded PNG.
		// No mipmaps are made.
		var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
		texture.LoadImage(streamBytes);
		return texture;
	}

	public static AudioClip LoadEmbeddedAudioClip(string file, AssetType assetType = AssetType.Default)
	{
		string path = AudioPath + (assetType == AssetType.Default ? "" : $"{assetType}.") + file + ".wav";
		using Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(path) ??
		                 throw new FileNotFoundException($"Embedded resource {path} not found");
		var streamBytes = new byte[s.Length];
		s.Read(streamBytes, 0, streamBytes.Length);

		// Reads 16-bit PCM WAV data: channel count from byte 22 and sample rate from the
		// little-endian int at offset 24, so bytes 44 AC 00 00 give 44100.
		int channels = streamBytes[22];
		int sampleRate = BytesToInt(streamBytes, 24);

		int i = 12;
		int dataLength;

		// Chunks after the 12-byte RIFF header are skipped by their little-endian size until one
		// tagged "data"; the step below then moves past that tag and its size field.
		while (streamBytes[i + 0] != 'd' || streamBytes[i + 1] != 'a' || streamBytes[i + 2] != 't' ||
		       streamBytes[i + 3] != 'a')
		{
			i += 4;
			int chunkSize = streamBytes[i] + streamBytes[i + 1] * 256 + streamBytes[i + 2] * 65536 +
				streamBytes[i + 3] * 16777216;
			i += 4 + chunkSize;
		}

		i += 8;
		// The data chunk's size field gives the audio bytes; chunks after them are not read. Two
		// bytes per sample, and a stereo frame holds two samples, so 8000 data bytes give 4000
		// samples and 2000 frames; bytes past the last whole frame are left out.
		dataLength = BytesToInt(streamBytes, i - 4) / 2;

		if (channels == 2) dataLength /= 2;

		float[] left = new float[dataLength];
		float[] right = channels == 2 ? new float[dataLength] : null;

		int idx = 0;
		// Samples are stored interleaved left then right; they are split here and interleaved
		// again below because AudioClip.SetData expects interleaved channels.
		while (idx < dataLength)
		{
			left[idx] = BytesToFloat(streamBytes[i], streamBytes[i + 1]);
			i += 2;
			if (channels == 2)
			{
				if (right != null) right[idx] = BytesToFloat(streamBytes[i], streamBytes[i + 1]);
				i += 2;
			}

			idx++;
		}

		float[] data;
		if (channels == 2)
		{
			data = new float[dataLength * 2];
			for (int j = 0; j < dataLength; j++)
			{
				data[j * 2] = left[j];
				if (right != null) data[(j * 2) + 1] = right[j];
			}
		}
		else
		{
			data = left;
		}

		// Clip length is given in frames per channel, and the clip is not streamed.
		AudioClip audioClip = AudioClip.Create(file, dataLength, channels, sampleRate, false);
		audioClip.SetData(data, 0);
		return audioClip;
	}

	/// <summary>
	/// Overwrites the event's clip and pitch range, then plays it once at position; volume stays as
	/// it was.
	/// </summary>
	public static void SetAndSpawnOneShot(this AudioEvent audioEvent, AudioClip clip, Vector3 position,
		float pitchMin = 1f, float pitchMax = 1f)
	{
		audioEvent.Clip = clip;
		audioEvent.PitchMin = pitchMin;
		audioEvent.PitchMax = pitchMax;
		audioEvent.SpawnAndPlayOneShot(position, null);
	}

	/// <summary>
	/// Any exception, not only a missing resource, yields null.
	/// </summary>
	public static AudioClip LoadEmbeddedAudioClipOrNull(string file, AssetType assetType = AssetType.Default)
	{
		try
		{
			return LoadEmbeddedAudioClip(file, assetType);
		}
		catch (Exception)
		{
			// ignored :3
		}

		return null;
	}

	/// <summary>
	/// Little-endian signed 16-bit sample scaled to about -1..1: bytes 00 80 give -32768/32768 =
	/// -1, bytes FF 7F give 32767/32768.
	/// </summary>
	private static float BytesToFloat(byte firstByte, byte secondByte)
	{
		short s = (short) ((secondByte << 8) | firstByte);
		return s / 32768f;
	}

	private static int BytesToInt(byte[] bytes, int offset = 0)
	{
		int value = 0;
		for (int i = 0; i < 4; i++)
		{
			value |= bytes[offset + i] << (i * 8);
		}

		return value;
	}

	/// <summary>
	/// The whole resource is read into one string with StreamReader's default encoding handling.
	/// </summary>
	public static string LoadEmbeddedText(string path)
	{
		using Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(path) ??
		                 throw new FileNotFoundException($"Embedded resource {path} not found");
		return new StreamReader(s).ReadToEnd();
	}

	/// <summary>
	/// Any exception, not only a missing resource, yields null.
	/// </summary>
	public static string LoadEmbeddedTextOrNull(string path)
	{
		try
		{
			return LoadEmbeddedText(path);
		}
		catch (Exception)
		{
			// ignored :3
		}

		return null;
	}
}
