/*
 * Builds dialogs from prefabs registered through ShopScenes.RegisterDialog or Host.Register, then
 * drives them by sending OnClick to their buttons and by advancing time with Host.Frame and
 * Host.Seconds. Each test checks what a dialog shows after it is constructed, what its buttons
 * change (callbacks, RateUsManager state, the LoadingIndicator singleton), and how it hides or is
 * destroyed. Children that the dialog code reads, such as labels or the swipe finger, are added to
 * the prefab before the dialog is created. The clock test instead builds its object directly and
 * calls Tick by hand.
 */
using Data;
using MainScreen;
using NGUIExtensions;
using UI.Dialogs;
using UnityEngine;
using Universal.Animation;
using Universal.NGUI;
using Xunit;

public class DialogTests : TestHost
{
    [Fact]
    public void QuestionDialogIsShownFromItsPrefabCallsBackAndIsHiddenThenKilled()
    {
        // The button names given after the prefab name are found as children of the shown dialog,
        // as error.transform.Find("Close") does further down.
        ShopScenes.RegisterDialog("QuestionDialog2", "YesButton", "NoButton");
        var dialog = new QuestionDialog("QuestionDialog2");
        Transform fade = dialog.RootGO.transform.Find("DialogFade");
        Assert.Same(ScreenPanel.Instance().Panel.transform, dialog.RootGO.transform.parent);
        Assert.True(dialog.Visible);
        // The fade sprite is 100 wider than the screen, so a screen 1280 wide gives a fade 1380
        // wide.
        Assert.Equal(Screen.width + 100, fade.GetComponent<UISprite>().width);

        bool yes = false, no = false;
        // Set takes a text key that shows its translation only after a frame, which is why
        // Host.Frame comes before the text check. The third argument runs on No and the fourth on
        // OK.
        dialog.Set("ui.question-message", null, () => no = true, () => yes = true);
        Host.Frame();
        Assert.Equal("Do you really want to leave the match?", dialog.Text.text);
        // OnClick sent to OkButton runs only the fourth argument's action: yes becomes true and no
        // stays false.
        dialog.OkButton.SendMessage("OnClick");
        Assert.True(yes);
        Assert.False(no);

        dialog.Visible = false;
        Assert.False(dialog.RootGO.activeSelf);
        Assert.False(fade.gameObject.activeSelf);
        dialog.Kill();
        Host.Frame();
        // The test uses == rather than Assert.Null so that a destroyed object counts as null, as
        // with UnityEngine.Object. The frame before it gives Kill's removal time to take effect.
        Assert.True(dialog.RootGO == null);
    }

    [Fact]
    public void SetVisibleActsAfterTheDelayAndOnlyOnAShownDialog()
    {
        ShopScenes.RegisterDialog("NotificationDialog1");
        var dialog = new NotificationDialog();
        // The hide takes effect only after the 1 second delay: at 0.9 s the dialog is still shown,
        // and at 0.9 + 0.2 = 1.1 s it is hidden.
        dialog.SetVisible(false, 1f);
        Host.Seconds(0.9f);
        Assert.True(dialog.Visible);
        Host.Seconds(0.2f);
        Assert.False(dialog.Visible);

        // Asking a hidden dialog to show does nothing, even 0.5 s later, which is five times the
        // 0.1 s delay.
        dialog.SetVisible(true, 0.1f);
        Host.Seconds(0.5f);
        Assert.False(dialog.Visible);
    }

    [Fact]
    public void RateUsAnswerIsRememberedAndHidesTheDialog()
    {
        ShopScenes.RegisterDialog("RateUsDialog", "YesButton", "NoButton", "LaterButton");
        var dialog = new RateUsDialog();
        // The Sure button stores Done in the RateUsManager singleton and also hides the dialog.
        dialog.SureButton.SendMessage("OnClick");
        Assert.Equal(RateUsManager.RateUsState.Done, RateUsManager.Instance.State);
        Assert.False(dialog.Visible);
    }

    [Fact]
    public void GrabTicketShowsTheCompetitionAndAnErrorWhenEnrollingFails()
    {
        // The constructor reads CompetitionData.Current, since the labels are checked right after
        // construction: "Starts: " is put before StartDate, and the prize is put after the fixed
        // text.
        CompetitionData.Current = new CompetitionData { StartDate = "1/5/2027", EndDate = "31/5/2027", Prize = "1000 coins" };
        GameObject prefab = ShopScenes.RegisterDialog("GrabTicketDialog", "YesButton", "NoButton");
        // These add label components to StartsGo/Label and EndsGo/Label so the dialog can write
        // its dates there.
        ShopScenes.Child(ShopScenes.Child(prefab, "StartsGo"), "Label").AddComponent<UILabel>();
        ShopScenes.Child(ShopScenes.Child(prefab, "EndsGo"), "Label").AddComponent<UILabel>();
        ShopScenes.RegisterDialog("ErrorDialog2", "Close");
        // Clicking OK goes through the LoadingIndicator singleton, so its prefab is registered
        // first, with a UISprite and the script.
        GameObject indicator = Host.NewPrefab("LoadingIndicator");
        indicator.AddComponent<UISprite>();
        indicator.AddComponent<LoadingIndicator>();
        Host.Register("LoadingIndicator", indicator);

        var dialog = new GrabTicketDialog();
        Assert.Equal("Starts: 1/5/2027", dialog.RootGO.transform.Find("StartsGo/Label").GetComponent<UILabel>().text);
        Assert.Equal("Grab a ticket and play for the prize: 1000 coins", dialog.Text.text);

        // After OK the dialog hides and enrolling fails. The indicator ends hidden at alpha 0, and
        // ErrorDialog2 takes its place.
        dialog.OkButton.SendMessage("OnClick");
        Assert.False(dialog.Visible);
        Assert.Equal(0f, LoadingIndicator.Instance().GetComponent<UISprite>().alpha);
        Assert.False(LoadingIndicator.Instance().Visible);
        // In Unity, GameObject.Find finds only active objects, so finding the dialog at all
        // already means it is shown.
        GameObject error = GameObject.Find("ErrorDialog2");
        Assert.True(error.activeSelf);
        error.transform.Find("Close").SendMessage("OnClick");
        Host.Frame();
        // Close destroys the error dialog; as above, this is seen with == null after a frame.
        Assert.True(error == null);
    }

    [Fact]
    public void SwipeDialogSwipesAcrossTheWidgetThreeTimesThenHides()
    {
        GameObject prefab = Host.NewPrefab("SwipeDialog");
        GameObject finger = ShopScenes.Child(prefab, "Finger");
        finger.AddComponent<UISprite>();
        // The finger's TweenPosition starts out disabled.
        finger.AddComponent<TweenPosition>().enabled = false;
        Host.Register("Prefabs/UITheme/Dialogs/SwipeDialog", prefab);
        UIWidget widget = new GameObject("Widget").AddComponent<UIWidget>();
        widget.width = 300;
        widget.transform.localPosition = new Vector3(10f, 20f, 0f);

        var swipe = new SwipeDialog(new GameObject("Parent"));
        swipe.ShowFor(widget, SwipeDialog.SwipeMode.Horizental);
        Assert.Equal(new Vector3(10f, 20f, 0f), widget.transform.localPosition);
        Transform fingerOnScreen = GameObject.Find("Finger").transform;
        // The finger starts at the widget's left edge: 10 - 300 / 2 = -140, at the widget's y of
        // 20. The widget itself is not moved.
        Assert.Equal(new Vector3(-140f, 20f, 0f), fingerOnScreen.localPosition);

        Host.Seconds(1.05f);
        // After 1.05 s the finger is at the right edge, 10 + 150 = 160.
        Assert.Equal(new Vector3(160f, 20f, 0f), fingerOnScreen.localPosition);
        Assert.True(swipe.Visible);
        // At 1.05 + 2.3 = 3.35 s the three swipes are over and the dialog has hidden itself.
        Host.Seconds(2.3f);
        Assert.False(swipe.Visible);
    }

    [Fact]
    public void ClockCountsDownTurnsRedAtFiveAndStartsOver()
    {
        var go = new GameObject("Clock");
        Transform arrow = ShopScenes.Child(go, "Arrow1").transform;
        UISprite fill = ShopScenes.Child(go, "Fill").AddComponent<UISprite>();
        UILabel text = ShopScenes.Child(go, "Text").AddComponent<UILabel>();
        Clock clock = go.AddComponent<Clock>();
        // A new clock shows 10 before any tick.
        Assert.Equal("10", text.text);

        for (int i = 0; i < 4; i++)
            clock.Tick();
        // Four ticks give 10 - 4 = 6, a fill of 6 / 10 = 0.6 and an arrow at 0.6 × 360 = 216
        // degrees. The last arguments are the decimal places to compare.
        Assert.Equal("6", text.text);
        Assert.Equal(Color.white, text.color);
        Assert.Equal(0.6f, fill.fillAmount, 3);
        Assert.Equal(216f, arrow.eulerAngles.z, 1);

        clock.Tick();
        // The fifth tick reaches 5, and at that point the text turns red.
        Assert.Equal(Color.red, text.color);
        for (int i = 0; i < 6; i++)
            clock.Tick();
        // Eleven ticks in all bring the clock back to 10, white and full again.
        Assert.Equal("10", text.text);
        Assert.Equal(Color.white, text.color);
        Assert.Equal(1f, fill.fillAmount);
    }
}
