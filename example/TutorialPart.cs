using System;
using GamePlay;
using TiledObjects;
using TiledObjects.MovingObjects;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;

// The host's part for the tutorial: its scene (a level's objects, the tutorial's controller and hand) and a where-to-tap phase played by a tap on the hand.
public static class TutorialPart
{
    public static void Run()
    {
        Console.WriteLine("== Tutorial");
        LevelScene.RegisterPrefabs();
        TutorialController tutorial = Build();
        Unit unit = Game.Instance.ActiveUnit;
        TiledObject platform = Game.Instance.CurrentLevel.Platforms.GetAtWorldPos(new Vector3(6.5f, 0.5f, 0.5f));
        WhereToTap phase = new WhereToTap();
        phase.TapPlaces.Push(platform.transform);
        tutorial.Phases.Enqueue(phase);
        Host.Seconds(2f);
        Console.WriteLine("unit at " + unit.transform.position + "; hand shown " + tutorial.HandParent.gameObject.activeSelf + " at " + tutorial.HandParent.position + " on the UI, over the platform at x 6: " + Over(platform.transform));
        LevelScene.Tap(LevelScene.Front(9, 0, 0));
        Host.Frames(3);
        Console.WriteLine("tap beside the hand: unit at " + unit.transform.position + ", phase done " + phase.IsDone());
        tutorial.Hand.SendMessage("OnClick");
        Console.WriteLine("tap on the hand: hand shown " + tutorial.HandParent.gameObject.activeSelf + ", " + PathViewer.Instance.Balls.Count + " path balls");
        Host.RunUntil(() => phase.IsDone(), 10f);
        Console.WriteLine("phase done " + phase.IsDone() + ": unit at " + unit.transform.position + "; errors: " + Host.Exceptions.Count);
        Host.Quit();
    }

    // The Tutorial scene: the level's objects, and the tutorial's controller with its hand (a button over the place to tap) on the UI.
    public static TutorialController Build()
    {
        SceneManager.LoadScene(Scenes.Tutorial);
        Host.Frame();
        LevelScene.Build();
        GameObject handParent = new GameObject("HandParent");
        handParent.transform.SetParent(GameObject.Find("UIRoot").transform, false);
        handParent.SetActive(false);
        GameObject hand = new GameObject("Hand");
        hand.transform.SetParent(handParent.transform, false);
        hand.AddComponent<UISprite>();
        hand.AddComponent<BoxCollider>().enabled = false;
        hand.AddComponent<UIButton>();
        TutorialController tutorial = new GameObject("TutorialController").AddComponent<TutorialController>();
        tutorial.Hand = hand.transform;
        tutorial.HandParent = handParent.transform;
        Host.Frames(3);
        return tutorial;
    }

    // Where a world object is seen on the UI (its depth left out, as the hand's).
    public static Vector3 Over(Transform target)
    {
        Vector3 point = UnityEngine.Object.FindObjectOfType<UICamera>().GetComponent<Camera>().ScreenToWorldPoint(Camera.main.WorldToScreenPoint(target.position));
        return new Vector3(point.x, point.y, 0f);
    }
}
