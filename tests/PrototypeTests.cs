/*
 * Checks the prototype Player2 and PlayManager: walking and running distances, damage that counts
 * at most once a second, a faster speed while hurt, and the game-over and game-end screens, which
 * both leave time stopped.
 */
using UnityEngine;
using Xunit;

public class PrototypeTests : GameTest
{
    [Fact]
    public void ThePrototypePlayerMovesRunsAndLosesHpOncePerSecondUntilGameOver()
    {
        Load("PrototypeScene");
        var player = One<Player2>();
        float x = player.transform.position.x;
        Type("D 60");
        Assert.Equal(x + 8, player.transform.position.x, 0.2);
        x = player.transform.position.x;
        Type("LeftShift+D 60");
        Assert.Equal(x + 13, player.transform.position.x, 0.2);

        Type("wait 0.5");
        // Two hurts in the same frame lower hp by only one, and the hurt speed of 16 drops back to
        // 8 once 1.1 s have passed.
        player.HurtPlayer(1);
        player.HurtPlayer(1);
        Assert.Equal(2, player.playerHp);
        Assert.Equal(16, player.playerSpeed);
        Wait(1.1f);
        Assert.Equal(8, player.playerSpeed);
        player.HurtPlayer(1);
        Assert.Equal(1, player.playerHp);
        Wait(1.1f);
        player.HurtPlayer(1);
        Assert.Equal(0, player.playerHp);
        Assert.Equal(0, Time.timeScale);
        Assert.NotNull(GameObject.Find("GameOver"));

        PlayManager.instance.GameEnd();
        Assert.NotNull(GameObject.Find("GameEnd"));
        Assert.Equal(0, Time.timeScale);
    }
}
