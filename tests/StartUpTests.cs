/*
 * Checks start-up state kept in PlayerPrefs across simulated restarts. Host.Quit separates the
 * runs, so each check after it reads back what the earlier run saved. The start-up screen applies
 * the stored sound settings and switches to MainMenu after four seconds. Credentials keeps the
 * login between runs and clears it on request. The rate-us check asks only after enough days of
 * use and remembers the answer.
 */
using System;
using MainScreen;
using Player;
using StartUp;
using UnityEngine;
using UnityEngine.SceneManagement;
using Universal.Sfx;
using Xunit;

public class StartUpTests : TestHost
{
    [Fact]
    public void StartUpReadsSettingsSetsTheKeyAndOpensMainMenuAfterFourSeconds()
    {
        // With sfx stored as 0, adding the screen turns sound effects off at once.
        PlayerPrefs.SetInt("sfx", 0);
        new GameObject("StartUpScreen").AddComponent<StartUpScreen>();
        Assert.False(Settings.IsSfxEnabled);

        Host.Seconds(3.9f);
        // The start-up key is already set at 3.9 seconds, while the scene switch comes between 3.9
        // and 4.1 seconds.
        Assert.Equal(1, PlayerPrefs.GetInt(StartUpScreen.StartUpKey));
        Assert.NotEqual("MainMenu", SceneManager.GetActiveScene().name);

        Host.Seconds(0.2f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(Settings.IsSfxEnabled);
        Assert.False(Settings.IsMusicEnabled);

        // On a second start the settings changed during the first run are kept: music stays on and
        // sound effects stay off.
        Host.Quit();
        Settings.IsMusicEnabled = true;
        Settings.IsSfxEnabled = false;
        new GameObject("StartUpScreen").AddComponent<StartUpScreen>();
        Host.Seconds(4.1f);
        Assert.True(Settings.IsMusicEnabled);
        Assert.False(Settings.IsSfxEnabled);
    }

    [Fact]
    public void CredentialsAreKeptOnTheDeviceAndClearedWithoutTheFacebookData()
    {
        Assert.False(Credentials.Instance.IsSavedBefore());
        Assert.True(Credentials.Instance.Set("login", "pw"));
        // Set returns true only when the stored pair changes, so setting the same pair again
        // returns false.
        Assert.False(Credentials.Instance.Set("login", "pw"));
        Credentials.Instance.FacebookUserId = "fb";
        Credentials.Instance.ChangeNickName("Nick");
        Credentials.Instance.Fresh = false;
        Host.Quit();

        Assert.True(Credentials.Instance.IsSavedBefore());
        Assert.Equal("login", Credentials.Instance.UserName);
        Assert.Equal("Nick", Credentials.Instance.DisplayName);
        Assert.False(Credentials.Instance.Fresh);

        // Clear(true) removes the login and marks the account cleared and fresh. The
        // FacebookUserId survives, and the display name becomes empty.
        Credentials.Instance.Clear(true);
        Host.Quit();
        Assert.False(Credentials.Instance.IsSavedBefore());
        Assert.True(Credentials.Instance.AccountCleared);
        Assert.True(Credentials.Instance.Fresh);
        Assert.True(Credentials.Instance.HasFaceBook());
        Assert.Equal(string.Empty, Credentials.Instance.DisplayName);
    }

    [Fact]
    public void RateUsAsksAfterThreeDaysAndRemembersTheAnswer()
    {
        Assert.False(RateUsManager.Instance.Check());
        Host.Quit();
        // Three stored days of use, with the last day set to yesterday as yyyyMMdd, make Check
        // return true. Later then silences it, and Done is saved so Check stays false after a
        // restart.
        PlayerPrefs.SetInt("pdKey", 3);
        PlayerPrefs.SetInt("dKey", int.Parse(DateTime.UtcNow.AddDays(-1).ToString("yyyyMMdd")));
        PlayerPrefs.Save();
        Host.Quit();

        Assert.True(RateUsManager.Instance.Check());
        RateUsManager.Instance.Later();
        Assert.False(RateUsManager.Instance.Check());

        RateUsManager.Instance.Done();
        Host.Quit();
        Assert.Equal(RateUsManager.RateUsState.Done, RateUsManager.Instance.State);
        Assert.False(RateUsManager.Instance.Check());
    }
}
