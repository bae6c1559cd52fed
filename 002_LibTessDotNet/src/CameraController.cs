/*
 * Wraps the Camera component on this object, looked up once and then cached, and switches its
 * output between the screen and a serialized render texture.
 */
using UnityEngine;

public class CameraController : IWSingletonMonoBehaviour<CameraController>
{
	private const float BIG_SIZE = 552.5f;

	private Camera _camera;

	[SerializeField]
	public RenderTexture renderTexture;

	public Camera Camera
	{
		get
		{
			if (_camera == null)
			{
				_camera = GetComponent<Camera>();
			}
			return _camera;
		}
	}

	public void RenderTextureSetActive(bool val)
	{
		renderTexture.DiscardContents();
		// With val true the camera renders one frame into the texture at once; with false it goes
		// back to rendering to the screen.
		Camera.targetTexture = ((!val) ? null : renderTexture);
		if (val)
		{
			Camera.Render();
		}
	}

	public void SetBigSize()
	{
		Camera.orthographicSize = 552.5f;
	}
}
