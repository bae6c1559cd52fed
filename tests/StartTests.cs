using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstLaunchShowsLoadingThenMainWindow()
	{
		Scene scene = GameHost.Start();
		Assert.True(scene.Windows[WindowType.LoadingWindow].IsShown);
		GameHost.Until(() => scene.Windows[WindowType.MainWindow].IsShown, "main window");
		Assert.False(scene.Windows[WindowType.LoadingWindow].IsShown);
		Assert.False(scene.Windows[WindowType.ErrorWindow].IsShown);
	}

	[Fact]
	public void PublishedOtherVersionShowsOldVersionErrorAndBlocks()
	{
		using (HttpListener listener = new HttpListener())
		{
			int port = 18000 + Environment.ProcessId % 1000;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(() =>
			{
				try
				{
					HttpListenerContext context = listener.GetContext();
					byte[] body = Encoding.UTF8.GetBytes("{\"clientVersion\":\"1.1\"}");
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
				catch (HttpListenerException)
				{
				}
			}) { IsBackground = true }.Start();
			Environment.SetEnvironmentVariable("GAME_URL_MAP", "https://files.example/JigsawPuzzleOnline/clientVersion=http://127.0.0.1:" + port + "/clientVersion");
			try
			{
				Scene scene = GameHost.Start();
				GameHost.Until(() => scene.Windows[WindowType.BlockUIWindow].IsShown, "block window");
				Assert.True(scene.Windows[WindowType.ErrorWindow].IsShown);
				Assert.False(scene.Windows[WindowType.LoadingWindow].IsShown);
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_URL_MAP", null);
			}
		}
	}

	class Probe : MonoBehaviour
	{
		public int Waited;
		public int Invoked;
		public Probe Other;

		IEnumerator WaitTwoSeconds()
		{
			yield return new WaitForSeconds(2f);
			Waited++;
		}

		void Mark()
		{
			Invoked++;
		}

		public void Begin()
		{
			StartCoroutine(WaitTwoSeconds());
			Invoke("Mark", 1f);
		}
	}

	// The game's timers rest on these: coroutines waiting on WaitForSeconds and Invoke by name.
	[Fact]
	public void CoroutinesAndInvokesWaitTheirTime()
	{
		Engine.Reset();
		Probe probe = new GameObject("probe").AddComponent<Probe>();
		GameHost.Do(probe.Begin);
		Engine.RunFor(0.9f);
		Assert.Equal(0, probe.Invoked);
		Engine.RunFor(0.2f);
		Assert.Equal(1, probe.Invoked);
		Assert.Equal(0, probe.Waited);
		Engine.RunFor(1f);
		Assert.Equal(1, probe.Waited);
	}

	// Scroll lists clone their last item: references inside the clone point at the clone.
	[Fact]
	public void InstantiateRemapsReferencesInsideTheClone()
	{
		Engine.Reset();
		GameObject original = new GameObject("row");
		Probe a = original.AddComponent<Probe>();
		GameObject child = new GameObject("child");
		child.transform.SetParent(original.transform);
		a.Other = child.AddComponent<Probe>();
		GameObject clone = UnityEngine.Object.Instantiate(original);
		Probe cloned = clone.GetComponent<Probe>();
		Assert.NotSame(a.Other, cloned.Other);
		Assert.Same(clone.transform, cloned.Other.transform.parent);
	}

	// Storage slots and the image's placement use the orthographic viewport maths.
	[Fact]
	public void CameraViewportMapsToTheOrthographicRect()
	{
		Engine.Reset();
		Engine.SetScreenSize(1280, 720);
		Camera camera = new GameObject("cam").AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 100f;
		camera.transform.position = new Vector3(10f, 20f, -50f);
		Vector3 corner = camera.ViewportToWorldPoint(new Vector3(1f, 1f, 50f));
		Assert.Equal(10f + 100f * 1280f / 720f, corner.x, 3);
		Assert.Equal(120f, corner.y, 3);
		Vector3 back = camera.WorldToViewportPoint(corner);
		Assert.Equal(1f, back.x, 4);
		Assert.Equal(1f, back.y, 4);
	}
}
