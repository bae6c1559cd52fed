// Stand-in for the phone's camera and gallery (device): there is no camera here, so both picking
// from the gallery and taking a photo answer with the image file named by the setting
// GAME_PICKED_PHOTO (or a host's override); a missing or unreadable file answers a failed pick.
// The answer comes a frame later, as the plug-in's does.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class AndroidCamera : SA_Singleton<AndroidCamera>
{
	#region Fields
	private static string pickedPhotoOverride;

	public event Action<AndroidImagePickResult> OnImagePicked;
	#endregion

	#region Properties
	/// <summary>The file that a pick answers with: GAME_PICKED_PHOTO unless a host set it here (null goes back to the setting).</summary>
	public static string PickedPhotoPath
	{
		get { return pickedPhotoOverride ?? Environment.GetEnvironmentVariable("GAME_PICKED_PHOTO"); }
		set { pickedPhotoOverride = value; }
	}
	#endregion

	#region Methods
	public void GetImageFromGallery()
	{
		StartCoroutine(Picking());
	}

	public void GetImageFromCamera()
	{
		StartCoroutine(Picking());
	}

	private IEnumerator Picking()
	{
		yield return null;
		AndroidImagePickResult result = new AndroidImagePickResult(null);
		string path = PickedPhotoPath;
		if (!string.IsNullOrEmpty(path) && File.Exists(path))
		{
			Texture2D image = new Texture2D(2, 2);
			if (image.LoadImage(File.ReadAllBytes(path)))
			{
				result = new AndroidImagePickResult(image);
			}
		}
		if (!result.IsSucceeded)
		{
			Debug.Log("AndroidCamera: no picture at '" + path + "'");
		}
		if (OnImagePicked != null)
		{
			OnImagePicked(result);
		}
	}
	#endregion
}

/// <summary>The answer to a pick: the image, or a failure when there is none.</summary>
public class AndroidImagePickResult
{
	public readonly Texture2D image;

	public AndroidImagePickResult(Texture2D image)
	{
		this.image = image;
	}

	public bool IsSucceeded { get { return image != null; } }
}
