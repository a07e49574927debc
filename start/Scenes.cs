// The host's part of the scenes: what the engine's scene files and prefabs would hold, built of the game's own classes.
using UnityEngine;
using UnityEngine.StandIn;

static class Scenes
{
	// The scene built first.
	internal const string Menu = "Menu";

	internal static void Register()
	{
		Host.RegisterScene(Menu, () => BuildCamera(true, false));
		Host.RegisterScene("Game", () => BuildCamera(false, false));
		Host.RegisterScene("MapEditor", () => BuildCamera(false, true));

		// The sound channels: CSoundEngine.Init instantiates it and takes its AudioSource.
		Host.RegisterPrefab("Env/AudioSource", go => go.AddComponent<AudioSource>());
		// The party: CParty puts a CToonTrigger on each child named Toon1..Toon4.
		Host.RegisterPrefab("Models/Party", go => {
			for (int i = 1; i <= 4; i++) new GameObject("Toon" + i).transform.parent = go.transform;
		});
	}

	// One camera object holding the game (CMap is added before CGame: its Start loads the
	// environments CGame.Start needs), and a child light that becomes the party light.
	static void BuildCamera(bool menuMode, bool editor)
	{
		GameObject cam = new GameObject("Main Camera");
		cam.AddComponent<Camera>();
		cam.AddComponent<CGammaCorrection>();
		GameObject light = new GameObject("Light");
		light.AddComponent<Light>();
		light.transform.parent = cam.transform;
		cam.AddComponent<CGui>().m_MenuMode = menuMode;
		cam.AddComponent<CMap>();
		cam.AddComponent<CGame>();
		cam.AddComponent<CInput>();
		cam.AddComponent<CCamera>();
		if (!editor) return;

		// The editor's preview camera and its panel; CMapEditor.Start reads both.
		GameObject editorCam = new GameObject("Editor Camera");
		editorCam.AddComponent<Camera>();
		editorCam.AddComponent<CCamera>();
		GameObject panel = new GameObject("Editor Panel");
		CMapEditor mapEditor = cam.AddComponent<CMapEditor>();
		mapEditor.s_EditorCamGui = editorCam.GetComponent<Camera>();
		mapEditor.PanelTexture = panel.AddComponent<GUITexture>();
	}
}
