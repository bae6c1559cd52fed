/*
 * Checks two start-up paths: a normal start shows the loading window, then the main window with no
 * error; a start whose version check gets a different client version ends on the error and block
 * windows instead.
 */
using System;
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
			// The port is 18000 plus the process id modulo 1000, so an id of 4321 gives 18321 and
			// separate test processes tend to use separate ports.
			int port = 18000 + Environment.ProcessId % 1000;
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			// A background thread answers a single request with a client-version body. The
			// exception is ignored because stopping the listener aborts a pending GetContext.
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
			// GAME_URL_MAP points the game's client-version request at this listener; it is
			// cleared in finally so later tests use the usual address.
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
}
