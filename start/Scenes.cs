// The host's part of the scenes: what the engine's scene files and prefabs would hold, built of the game's own classes.
using UnityEngine;
using UnityEngine.StandIn;
using UnityStandardAssets.ImageEffects;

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
		// The party: CParty puts a CToonTrigger on each child named Toon1..Toon4; each is a trigger
		// the party's height on the layer rays ignore (clicks and projectiles' rays pass it).
		Host.RegisterPrefab("Models/Party", go => {
			for (int i = 1; i <= 4; i++) {
				GameObject toon = new GameObject("Toon" + i);
				toon.transform.parent = go.transform;
				toon.layer = LayerMask.NameToLayer("Ignore Raycast");
				BoxCollider box = toon.AddComponent<BoxCollider>();
				box.center = new Vector3(0f, 1f, 0f);
				box.size = new Vector3(1f, 2f, 1f);
				box.isTrigger = true;
			}
		});
		// The shipped projectile's model (CProjectileDesc.GetObj): a body on the projectiles' layer
		// and the sphere CProjectile sizes.
		Host.RegisterPrefab("Models/Item/Missile/Arrow", go => {
			go.layer = LayerMask.NameToLayer("Projectile");
			go.AddComponent<Rigidbody>().isKinematic = true;
			go.AddComponent<SphereCollider>();
		});
		// The shipped mob's model and its animation list (CMobDesc.GetObj): the body the entity
		// selects (Rigidbody), a trigger box whose top is the mob's height, legacy animation.
		Host.RegisterPrefab("Models/Mob/Rat", go => {
			Rigidbody body = go.AddComponent<Rigidbody>();
			body.isKinematic = true;
			BoxCollider box = go.AddComponent<BoxCollider>();
			box.center = new Vector3(0f, 0.5f, 0f);
			box.isTrigger = true;
			go.AddComponent<Animation>();
		});
		Host.RegisterPrefab("Models/MobAnimList/Rat", go => {
			CMobAnimList l = go.AddComponent<CMobAnimList>();
			l.A = Clip("Idle"); l.a = Clip("Run"); l.B = Clip("Walk"); l.b = Clip("Back"); l.C = Clip("Left"); l.c = Clip("Right");
			l.D = Clip("TurnLeft"); l.d = Clip("TurnRight"); l.E = Clip("IdleBattle"); l.e = Clip("Cast"); l.F = Clip("Attack");
			l.f = Clip("Attack2"); l.G = Clip("Attack3"); l.g = Clip("Attack4"); l.H = Clip("Hit"); l.h = Clip("Fall"); l.I = Clip("Die");
			l.i = Clip("Taunt"); l.J = Clip("Sleep"); l.j = Clip("GetUp"); l.K = Clip("Hide");
		});
		// The shipped items' models (CItemDesc.GetObj, Models/Item/<kind>/<model>): a body that
		// falls or is held (CItem.SetGravity, CGuiItem.SetColliding) and the collider the mouse
		// picks and a drag turns off (CGuiItem.StartDragging).
		foreach (string model in new[] { "Weapon/Longsword", "Gear/LeatherCap", "Consumable/HealthPotion", "Key/IronKey", "Generic/Bone" })
			Host.RegisterPrefab("Models/Item/" + model, go => {
				go.AddComponent<Rigidbody>().isKinematic = true;
				BoxCollider box = go.AddComponent<BoxCollider>();
				box.center = new Vector3(0f, 0.1f, 0f);
				box.size = new Vector3(0.4f, 0.2f, 0.4f);
			});
		// The kinds of asset a name makes (CLevel.GetWallTypeFromName, GetPropTypeFromName, GetFieldTypeFromName): a door,
		// a lever, a holder (an alcove), a trigger and a teleporter in the editor's environment "Default" and in "Stone",
		// which takes the ones it lacks from Default; each after its folder's plain asset, so the asset numbers of the
		// shipped levels stay. Then one blank asset for each other kind the names make, so that each can be painted.
		foreach (string env in new[] { "Default", "Stone" })
			foreach (string asset in new[] { "Wall/Wall", "Wall/Door", "Prop/Prop", "Prop/Lever", "Prop/Holder", "Field/Field", "Field/Trigger", "Field/Teleport",
				"Wall/Exit", "Wall/Grate", "Wall/FakeDoor", "Wall/Fake", "Wall/Bars", "Prop/Button", "Prop/Keyhole", "Field/Dialog",
				"Field/Generator", "Field/Barrier", "Field/Effect", "Field/Bridge", "Field/Lift", "Field/Message" })
				Host.RegisterPrefab("Env/" + env + "/" + asset, go => { });
	}

	static AnimationClip Clip(string name)
	{
		return new AnimationClip { name = name };
	}

	// One camera object holding the game (CMap is added before CGame: its Start loads the
	// environments CGame.Start needs), and a child light that becomes the party light.
	static void BuildCamera(bool menuMode, bool editor)
	{
		GameObject cam = new GameObject("Main Camera");
		cam.AddComponent<Camera>();
		cam.AddComponent<CGammaCorrection>();
		// The camera's image effects (the Video options turn them on and off; pausing sets the
		// motion blur's amount, which CGame reads without a check).
		cam.AddComponent<BloomOptimized>();
		cam.AddComponent<SSAOPro>();
		cam.AddComponent<Antialiasing>();
		cam.AddComponent<FrostEffect>();
		cam.AddComponent<AmplifyMotionEffect>();
		GameObject light = new GameObject("Light");
		light.AddComponent<Light>();
		light.transform.parent = cam.transform;
		cam.AddComponent<CGui>().m_MenuMode = menuMode;
		cam.AddComponent<CMap>();
		cam.AddComponent<CGame>();
		cam.AddComponent<CInput>();
		cam.AddComponent<CCamera>();
		if (!editor) return;

		// The editor looks straight down at the map (screen right = +x, screen up = +z): CMapEditor.SetCam
		// only moves it, and its grid maps columns to x and rows to z.
		cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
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
