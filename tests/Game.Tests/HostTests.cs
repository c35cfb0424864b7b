using UnityEngine;
using Xunit;

/// <summary>
/// The example's levels played through the game's scripts
/// </summary>
public class HostTests
{
	[Fact]
	public void OfflineGameRunsItsFrames()
	{
		Engine.Quit();
		int exceptions = Engine.exceptionCount;
		Scene.Start("offline");
		string state = Commands.Execute("frames 30") + Commands.Execute("state");
		Assert.Contains("mode Build block Grass", state);
		Assert.Equal(exceptions, Engine.exceptionCount);
		Engine.Quit();
	}
}
