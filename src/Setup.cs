/*
 * Runs the boot sequence as a fiber: it creates input, loads sound, resources and params, waits
 * for settings and a server login, and handles a version-up prompt. It then creates the hidden
 * gold and life UI, removes the splash and switches mode. LoadDataMan is a separate static step
 * that parses the param CSV and string ini into DataMan, whose strings ExecSetup reads for the
 * dialog texts.
 */
using UnityEngine;
using System.Collections;

public class Setup : ModeBase {
	public static void LoadDataMan() {
		//	シングルトンを作って、自分の子にする
		DataMan.CreateInstance().transform.parent = Main.Instance.transform;

		//	コンフィグファイルの読み込み
		DataMan.SetDebugOn(true);
		TextAsset param_file = ResourceManager.Load(Const.cPARAM_CSV) as TextAsset;
		DataMan.Parse(param_file.text);

		TextAsset str_ini = ResourceManager.Load(Const.cSTRING_INI) as TextAsset;
		DataMan.ParseStrIni(str_ini.text);

		Const.SetFitScreen(Const.mainCameraObject, true, DataMan.GetF(EId.InGameFieldWidth, 0));
	}

	IEnumerator ExecSetup() {
		InputMan.CreateInstance().transform.parent = Main.Instance.transform;

		InputMan.Setup(Const.mainCameraObject, new Plane(-Vector3.forward, Vector3.zero));
		Application.backgroundLoadingPriority = ThreadPriority.Low;
		IEnumerator sound_load = SoundMan.Load();
		while (sound_load.MoveNext()) {
			yield return null;
		}

		IEnumerator load_resource = GameResource.ExecSetupResource();
		while (load_resource.MoveNext()) {
			yield return null;
		}

		IEnumerator load_param = Params.LoadResource();
		while (load_param.MoveNext()) {
			yield return null;
		}
			
		yield return null;
		yield return null;
		yield return null;

		while (Main.IsLoadSetting()) {
			yield return null;
		}

		Const.cameraObject.transform.position = new Vector3(0, 0, -100f);
		// Login is only started here; the loop below polls HttpRequestIsBusy each frame until the
		// request is done.
		ServerManager.Instance.Login();
		while (ServerManager.Instance.HttpRequestIsBusy()) {
			yield return null;
		}

		//通常バージョンへのバージョンアップ処理
		switch (PrefsMan.isVersionUp()) {
			// FORCE never leaves this loop: any button press opens the store and shows the dialog
			// again, so setup does not continue past this point.
			case PrefsMan.VersionState.FORCE:
				NativeDialogObject.ShowDialog(PrefsMan.versionUpTitle, PrefsMan.versionUpMessage, DataMan.GetS(SId.Version_Up_OK));
				while (true) {
					if (NativeDialogObject.GetButton() >= 0) {
						Application.OpenURL(PrefsMan.versionUpStoreURL);
						NativeDialogObject.EndDialog();
						NativeDialogObject.ShowDialog(PrefsMan.versionUpTitle, PrefsMan.versionUpMessage, DataMan.GetS(SId.Version_Up_OK));
					}
					yield return null;
				}
			// With OPTION, button 0 opens the store and shows the dialog again, and button 1
			// leaves the loop so setup continues; any other value waits another frame.
			case PrefsMan.VersionState.OPTION:
				NativeDialogObject.ShowDialog(PrefsMan.versionUpTitle, PrefsMan.versionUpMessage, DataMan.GetS(SId.Version_Up_OK), DataMan.GetS(SId.Version_Up_Neutral));
				while (true) {
					if (NativeDialogObject.GetButton() == 0) {
						Application.OpenURL(PrefsMan.versionUpStoreURL);
						NativeDialogObject.EndDialog();
						NativeDialogObject.ShowDialog(PrefsMan.versionUpTitle, PrefsMan.versionUpMessage, DataMan.GetS(SId.Version_Up_OK), DataMan.GetS(SId.Version_Up_Neutral));
					}
					else if (NativeDialogObject.GetButton() == 1) {
						break;
					}
					yield return null;
				}
				NativeDialogObject.EndDialog();
				break;
		}

		// ゴールド操作UIの生成
		UIPartsGold.Create();
		UIPartsLife.Create();
		// Two frames pass after creation before the parts are hidden, and the hiding is done
		// before DeleteSplash.
		yield return null;
		yield return null;
		UIPartsGold.SetVisible(false, false, Const.cGUIUpperLayer); // スプラッシュ消去直後にチラ見えするのを防ぐ
		UIPartsLife.SetVisible(false, Const.cGUIUpperLayer);

		Const.DeleteSplash();

		GameEngine.Load();

		if(PrefsMan.isSolverMode) {
			Main.ChangeMode(Mode.DebugMenu);
		} else {
			Main.ChangeMode(Mode.SelectStage);
		}
	}

	void Start () {
        SetExec(ExecSetup());
	}
}
