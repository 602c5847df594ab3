/*
 * Loads the demo scene, checks the game waits until the first emit, then that it runs and charges
 * echo.
 */
using UnityEngine;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void FirstEchoStartsTheRoundAndCharges()
    {
        Player player = Play.Start("DemoScene");
        Engine.Run(1.1f);
        Assert.Equal(GameManager.GAMESTATE.WAITING, GameManager.Instance.State);
        player.Execute("Emit 1");
        Assert.Equal(GameManager.GAMESTATE.RUNNING, GameManager.Instance.State);
        Engine.Run(0.5f);
        // The range brackets the 0.5 seconds just run, allowing slack for frame steps.
        Assert.InRange(Object.FindObjectOfType<PC_Movement>().EchoCharge, 0.4f, 0.6f);
    }
}
